/*
 * Keeps the average unit cost per small unit (avg_unit_cost_su) on stock_io rows up to date,
 * driven by flags stored on those rows. The UpdateFlag… methods run inside a caller's transaction
 * and mark rows from a given date onward with need_update_purchase_avg_cost,
 * need_update_cost_after_now and is_new. CaculateAllCost later turns these flags into costs in one
 * transaction. It first calls UpdateFlagForNewOrChangedDoc, then re-averages each flagged Purchase
 * or PurchaseReturn row in goods, date and row order, copies each result onto the outgoing rows up
 * to the next purchase, and lets UpdateOutCostIfDonotExistAnyPI price any rows still flagged.
 * GetAvgUnitCost reads one goods' cost and starts that recalculation for the goods when needed.
 * Goods ID lists move between methods as bracketed comma strings rebuilt by BuildIDList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Data;
using MySqlConnector;
using System.Data.Common;
using seltalor.Finance;
using seltalor.Settings;
using seltalor.Inventory;

namespace seltalor.Util
{
    /// <summary>
    /// All members are static, so the class holds no state of its own. Work is shared through the
    /// stock_io flag columns, the transaction passed in, and the gVar settings that choose taxed or
    /// untaxed amounts, currency conversion and freight.
    /// </summary>
    class CostClass
    {
        #region  计算成本
        /// <summary>
        /// Returns true only when every step succeeded and the transaction was committed. On false
        /// or on an exception the transaction is rolled back, and any exception is shown in a
        /// message box instead of being thrown. intMsg, oUC and oWindow only drive ShowProgress.
        /// When blnSpecifySomeGoods is set, strSepcifyGoodsIDsWithBracket must be a bracketed list
        /// such as "(3,8)" and only those goods are processed.
        /// </summary>
        public static async Task<bool> CaculateAllCost(int intMsg, UserControl oUC, bool blnSpecifySomeGoods = false, string strSepcifyGoodsIDsWithBracket = null, Window oWindow = null,
            MySqlConnection conn = null)
        {
            string strSqlPurchase;
            string strAmountNew = "";
            string strPriceNew = "";
            string strGoodsID;
            string strVoucherDate;
            string field_name;
            int intGoodsID;
            int intIsSmallUnit;
            int intRowID;
            int intNeedUpdatePurchaseAvgCost;
            int intNeedUpdateOutCost;
            decimal decQtySmallUnit;
            decimal decAmountNew;
            decimal decConversationRate;
            decimal decAvgUnitCostSU = 0;
            decimal decAvgUnitCostLastPurchase = 0;
            DateTime dateVoucher;

            bool success = false;
            string strAllGoodsIDs = "";
            ObservableCollection<GoodsClass> colAllGoodsID = new ObservableCollection<GoodsClass>();
            int intCountUpdate = 0;
            string strSqlUpdateInBatch = "";
            DataTable dtPurchaseNoNeedUpdateCost = null;

            MySqlConnection useConn = null;
            bool needDispose = false;

            try
            {
                // Rebuilds the list from parsed integers, so text that does not parse throws here
                // and the outer catch returns false before any connection is opened.
                if (blnSpecifySomeGoods)
                {
                    strSepcifyGoodsIDsWithBracket = BuildIDList(strSepcifyGoodsIDsWithBracket);
                }

                // A connection passed in belongs to the caller and is not disposed. Otherwise a
                // new one is opened here and disposed in the finally block. In both cases a
                // transaction is started on it, so a passed connection must not already have one
                // open.
                if (conn != null)
                {
                    useConn = conn;
                    needDispose = false;
                }
                else
                {
                    useConn = await MySqlUtil.GetOpenConnectionAsync();
                    needDispose = true;
                }

                // All reads and writes below use this one transaction, so the flag changes made by
                // UpdateFlagForNewOrChangedDoc and the cost writes are committed or rolled back
                // together.
                using (MySqlTransaction tran = useConn.BeginTransaction())
                {
                    try
                    {
                        ShowProgress(intMsg, oUC, 2, oWindow);

                        // Must run first: it turns is_new outgoing rows into
                        // need_update_cost_after_now flags on the purchase row before them, and
                        // the select below reads exactly those flags. If it returns false, success
                        // stays false and everything rolls back.
                        if (await UpdateFlagForNewOrChangedDoc(tran, blnSpecifySomeGoods, strSepcifyGoodsIDsWithBracket))
                        {
                            bool blnBatchFailed = false;

                            ShowProgress(intMsg, oUC, 5, oWindow);

                            // The purchase value is the taxed amount when purchase tax is enabled
                            // and the plain amount otherwise. Under multi-currency purchasing it
                            // is multiplied by ex_rate so it is in the base currency.
                            // GetDataTableOfInOutData builds the same expression, and the two have
                            // to agree.
                            if (gVar.SysPara.EnabledPurchaseTax)
                            {
                                field_name = "taxed_amount";
                            }
                            else
                            {
                                field_name = "amount";
                            }

                            if (gVar.SysPara.EnableMCurrencyPurchase)
                            {
                                strAmountNew = ",ex_rate*" + field_name;
                            }
                            else
                            {
                                strAmountNew = "," + field_name;
                            }
                            strAmountNew += " as amount_new";

                            // DISTINCT over row_id keeps each stock_io row once.
                            // unit_cost_small_unit is a constant 0 column and is not read in this
                            // method.
                            strSqlPurchase = "select DISTINCT stock_io.row_id,stock_io.goods_id,voucher_id,voucher_type_id,qty_small_unit";
                            strSqlPurchase += strAmountNew;
                            strSqlPurchase += ",stock_io.is_small_unit,stock_io.voucher_date,DATE_FORMAT(stock_io.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new,avg_unit_cost_su,need_update_purchase_avg_cost,need_update_cost_after_now,goods.unit_conversion_rate,goods.initial_unit_cost,0 as unit_cost_small_unit ";

                            // Freight is selected as its own column. The loop adds it to
                            // amount_new only when the same setting is on, so the column and its
                            // use go together.
                            if (gVar.SysPara.EnabledShippingInPurchasing)
                            {
                                if (gVar.SysPara.EnableMCurrencyPurchase)
                                {
                                    strPriceNew = ",ex_rate*amount_freight";
                                }
                                else
                                {
                                    strPriceNew = ",amount_freight";
                                }
                                strPriceNew += " as amount_freight_new";
                                strSqlPurchase += strPriceNew;
                            }
                            // Selects only Purchase and PurchaseReturn rows that carry either
                            // flag. Rows with need_update_purchase_avg_cost=1 get a new average,
                            // and rows with only need_update_cost_after_now=1 keep their stored
                            // average but pass it on to the outgoing rows after them.
                            strSqlPurchase += " from stock_io  inner join goods on goods.goods_id=stock_io.goods_id  where stock_io.owner_id=" +
                                gVar.gstrOwnerID + " and stock_io.voucher_type_id in (" + (int)gVar.VoucherType.Purchase + "," + (int)gVar.VoucherType.PurchaseReturn + ") and (stock_io.need_update_purchase_avg_cost=1 or stock_io.need_update_cost_after_now=1) ";

                            // The goods list was already rebuilt by BuildIDList above, so it is
                            // appended as it stands.
                            if (blnSpecifySomeGoods)
                            {
                                strSqlPurchase += " and stock_io.goods_id in " + strSepcifyGoodsIDsWithBracket;
                            }

                            // This order is what the loop depends on. Rows of one goods are
                            // contiguous and in time order, so row intI-1 is the previous purchase
                            // of the same goods and row intI+1 is the next one.
                            strSqlPurchase += " order by stock_io.goods_id,stock_io.voucher_date asc,stock_io.row_id asc ";

                            // The returned table is also working memory: each new average is
                            // written back into avg_unit_cost_su so the next row of the same goods
                            // starts from it.
                            DataTable dtPurchaseToUpdate = await MySqlUtil.GetDataTableAsync(strSqlPurchase, tran);

                            colAllGoodsID.Clear();
                            if (dtPurchaseToUpdate.Rows.Count > 0)
                            {
                                // With a specified list the goods set is known already. Otherwise
                                // it is collected from the rows, keeping first-seen order and
                                // dropping repeats. For example, rows for goods 7, 7, 9 give
                                // "(7,9)".
                                if (blnSpecifySomeGoods)
                                {
                                    strAllGoodsIDs = strSepcifyGoodsIDsWithBracket;
                                }
                                else
                                {
                                    // ExsitGoodsID scans the collection for each row, so this step
                                    // grows with rows times distinct goods.
                                    strAllGoodsIDs = "";
                                    for (int intI = 0; intI < dtPurchaseToUpdate.Rows.Count; intI++)
                                    {
                                        int intCurGoodsID;

                                        intCurGoodsID = int.Parse(dtPurchaseToUpdate.Rows[intI]["goods_id"].ToString());
                                        if (!ExsitGoodsID(colAllGoodsID, intCurGoodsID))
                                        {
                                            GoodsClass oGoods = new GoodsClass();
                                            oGoods.GoodsID = intCurGoodsID;
                                            colAllGoodsID.Add(oGoods);
                                            if (strAllGoodsIDs.Length > 0)
                                            {
                                                strAllGoodsIDs += ",";
                                            }
                                            strAllGoodsIDs += intCurGoodsID.ToString();
                                        }
                                    }
                                    if (strAllGoodsIDs.Length > 0)
                                    {
                                        strAllGoodsIDs = "(" + strAllGoodsIDs + ")";
                                    }
                                }
                            }

                            // When there are no flagged rows the loop is skipped. Control then
                            // goes straight to the final flush and to
                            // UpdateOutCostIfDonotExistAnyPI, which still prices outgoing rows
                            // flagged for goods without purchases.
                            if (dtPurchaseToUpdate.Rows.Count > 0)
                            {
                                // Both tables are loaded once for all goods and passed into
                                // CaculateAvgUnitCostForPurchase. The in/out table covers the
                                // earliest to the latest voucher date among the rows to update.
                                DataTable dtblInitData = await GetDataTableOfInitData(tran, strAllGoodsIDs);
                                DataTable dtblInOutData = await GetDataTableOfInOutData(tran, strAllGoodsIDs, dtPurchaseToUpdate);
                                bool blnIsNewGoods = true;

                                // Each pass queues SQL text into strSqlUpdateInBatch instead of
                                // writing at once. intCountUpdate counts the queued statements so
                                // the batch can be flushed.
                                for (int intI = 0; intI < dtPurchaseToUpdate.Rows.Count; intI++)
                                {
                                    intRowID = int.Parse(dtPurchaseToUpdate.Rows[intI]["row_id"].ToString());
                                    strGoodsID = dtPurchaseToUpdate.Rows[intI]["goods_id"].ToString();
                                    intGoodsID = int.Parse(strGoodsID);

                                    strVoucherDate = dtPurchaseToUpdate.Rows[intI]["voucher_date_new"].ToString();
                                    dateVoucher = Convert.ToDateTime(dtPurchaseToUpdate.Rows[intI]["voucher_date"]);

                                    intIsSmallUnit = int.Parse(dtPurchaseToUpdate.Rows[intI]["is_small_unit"].ToString());
                                    if (intIsSmallUnit != 1)
                                    {
                                        decConversationRate = decimal.Parse(dtPurchaseToUpdate.Rows[intI]["unit_conversion_rate"].ToString());
                                    }
                                    intNeedUpdatePurchaseAvgCost = int.Parse(dtPurchaseToUpdate.Rows[intI]["need_update_purchase_avg_cost"].ToString());
                                    intNeedUpdateOutCost = int.Parse(dtPurchaseToUpdate.Rows[intI]["need_update_cost_after_now"].ToString());

                                    // Rows flagged for a new average are re-averaged from the
                                    // previous average of the same goods. Other rows keep their
                                    // stored average, which is only reused below.
                                    if (intNeedUpdatePurchaseAvgCost == 1)//incoming
                                    {
                                        decQtySmallUnit = decimal.Parse(dtPurchaseToUpdate.Rows[intI]["qty_small_unit"].ToString());
                                        decAmountNew = decimal.Parse(dtPurchaseToUpdate.Rows[intI]["amount_new"].ToString());
                                        if (gVar.SysPara.EnabledShippingInPurchasing)
                                        {
                                            decAmountNew += decimal.Parse(dtPurchaseToUpdate.Rows[intI]["amount_freight_new"].ToString());
                                        }

                                        // -1 tells CaculateAvgUnitCostForPurchase that no earlier
                                        // average is known in this pass, for the first row and for
                                        // the first row of each new goods, and makes it look one
                                        // up. Otherwise the previous row's avg_unit_cost_su is
                                        // used, and that value was already rewritten if the row
                                        // was recalculated in this pass.
                                        if (intI == 0)
                                        {
                                            decAvgUnitCostLastPurchase = -1;
                                        }
                                        else
                                        {
                                            if (intGoodsID == int.Parse(dtPurchaseToUpdate.Rows[intI - 1]["goods_id"].ToString()))
                                            {
                                                decAvgUnitCostLastPurchase = decimal.Parse(dtPurchaseToUpdate.Rows[intI - 1]["avg_unit_cost_su"].ToString());
                                            }
                                            else
                                            {
                                                decAvgUnitCostLastPurchase = -1;
                                            }
                                        }

                                        // The conversion-rate argument is the literal 1.
                                        decAvgUnitCostSU = await CaculateAvgUnitCostForPurchase(tran, strGoodsID, strVoucherDate,
                                                                           dateVoucher, intI, intRowID, decAvgUnitCostLastPurchase, decQtySmallUnit, decAmountNew, 1, strAllGoodsIDs,
                                                                           dtPurchaseToUpdate, dtPurchaseNoNeedUpdateCost, dtblInitData, dtblInOutData);
                                        // Writing the result back into the table makes it the
                                        // "last purchase" average for the next row of the same
                                        // goods in this loop.
                                        dtPurchaseToUpdate.Rows[intI]["avg_unit_cost_su"] = decAvgUnitCostSU;

                                        intCountUpdate++;
                                        if (strSqlUpdateInBatch.Length > 0)
                                        {
                                            strSqlUpdateInBatch += ";";
                                        }
                                        // Updating by row_id and owner_id sets the new average and
                                        // clears both flags on this purchase row.
                                        strSqlUpdateInBatch += "update stock_io set avg_unit_cost_su=" + gFun.StandardSQLNumber(decAvgUnitCostSU.ToString()) +
                                            ",need_update_purchase_avg_cost=0,need_update_cost_after_now=0 where row_id=" + intRowID.ToString() + " and owner_id=" + gVar.gstrOwnerID;
                                    }
                                    else//outgoing
                                    {
                                        // The stored average is rounded to UnitCostDP before it is
                                        // copied to outgoing rows.
                                        decAvgUnitCostSU = gFun.MyRound(decimal.Parse(dtPurchaseToUpdate.Rows[intI]["avg_unit_cost_su"].ToString()), gVar.SysPara.UnitCostDP);
                                        // The row keeps its average, so only its flag is cleared.
                                        // The cost spread happens in the block below, which also
                                        // runs for these rows.
                                        if (intNeedUpdateOutCost == 1)
                                        {
                                            intCountUpdate++;
                                            if (strSqlUpdateInBatch.Length > 0)
                                            {
                                                strSqlUpdateInBatch += ";";
                                            }
                                            strSqlUpdateInBatch += "update stock_io set  need_update_cost_after_now=0 where row_id=" + intRowID.ToString() + " and owner_id=" + gVar.gstrOwnerID;
                                        }
                                    }

                                    // The average of this purchase row applies to all outgoing
                                    // rows of the goods from its date until the next flagged
                                    // purchase row of the same goods in this table.
                                    if (intNeedUpdateOutCost == 1)
                                    {
                                        decConversationRate = decimal.Parse(dtPurchaseToUpdate.Rows[intI]["unit_conversion_rate"].ToString());

                                        if (intI > 0)
                                        {
                                            if (strGoodsID.Equals(dtPurchaseToUpdate.Rows[intI - 1]["goods_id"].ToString()))
                                            {
                                                blnIsNewGoods = false;
                                            }
                                            else
                                            {
                                                blnIsNewGoods = true;
                                            }
                                        }

                                        // strEndDate stays null for the last row of a goods, so
                                        // the update then reaches every later outgoing row. For
                                        // example, if purchase rows P1 and P2 of goods 7 are
                                        // adjacent in the table, rows dated from P1 up to but not
                                        // including P2's date get P1's average.
                                        string strStartDate = strVoucherDate;
                                        string strEndDate = null;
                                        if ((intI + 1) <= (dtPurchaseToUpdate.Rows.Count - 1) && strGoodsID.Equals(dtPurchaseToUpdate.Rows[intI + 1]["goods_id"].ToString()))
                                        {
                                            strEndDate = dtPurchaseToUpdate.Rows[intI + 1]["voucher_date_new"].ToString();
                                        }

                                        // The range update is appended to the batch text already
                                        // built, then stored back as the batch. Both flags are
                                        // cleared on the outgoing rows it touches, and Purchase
                                        // and PurchaseReturn rows are left alone.
                                        intCountUpdate++;
                                        if (strSqlUpdateInBatch.Length > 0)
                                        {
                                            strSqlUpdateInBatch += ";";
                                        }
                                        //update the stockiodata 
                                        string cmd = strSqlUpdateInBatch + "update stock_io set avg_unit_cost_su=" + gFun.StandardSQLNumber(decAvgUnitCostSU.ToString()) +
                                      ",need_update_cost_after_now=0 ,need_update_purchase_avg_cost=0  where owner_id=" + gVar.gstrOwnerID + " and goods_id=" + strGoodsID + " and voucher_type_id not in (" + (int)gVar.VoucherType.Purchase + "," + (int)gVar.VoucherType.PurchaseReturn +
                                        ") and voucher_date>=" + gFun.SngQuote(strStartDate);
                                        if (strEndDate != null)
                                        {
                                            cmd += " and voucher_date<" + gFun.SngQuote(strEndDate);
                                        }

                                        // The batch is checked for size only after a range update
                                        // is appended. Statements queued by the other branches
                                        // wait until the next flush here or the final flush after
                                        // the loop.
                                        strSqlUpdateInBatch = cmd;

                                        // Runs the queued statements as one multi-statement
                                        // command once 500 or more are queued. A negative result
                                        // stops the loop, skips the final flush, and leaves
                                        // success false.
                                        if (intCountUpdate >= 500)
                                        {
                                            if (await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdateInBatch, tran) < 0)
                                            {
                                                blnBatchFailed = true;
                                                break;
                                            }

                                            intCountUpdate = 0;
                                            strSqlUpdateInBatch = "";
                                        }
                                    }

                                    // (intI+1)*100/count is integer division before the 0.7 scale,
                                    // so progress moves from about 5 to 75. For example, with 3
                                    // rows the values are 5+33*0.7=28.1, 5+66*0.7=51.2 and
                                    // 5+100*0.7=75.
                                    ShowProgress(intMsg, oUC, 5 + (intI + 1) * 100 / dtPurchaseToUpdate.Rows.Count * 0.7, oWindow);
                                }
                            }

                            // Sends the statements left over after the loop, or all of them when
                            // no batch reached 500.
                            if (!blnBatchFailed && strSqlUpdateInBatch.Length > 0)
                            {
                                if (await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdateInBatch, tran) < 0)
                                {
                                    blnBatchFailed = true;
                                }
                            }

                            // Runs last, so it only sees outgoing rows still flagged after the
                            // purchase-driven updates. These are rows of goods with no purchase
                            // row to take a cost from.
                            if (!blnBatchFailed && await UpdateOutCostIfDonotExistAnyPI(tran, blnSpecifySomeGoods, strSepcifyGoodsIDsWithBracket))
                            {
                                ShowProgress(intMsg, oUC, 80, oWindow);
                                success = true;
                            }
                        }

                        // success is true only if every step above succeeded, so partial work is
                        // never committed.
                        if (success)
                        {
                            await tran.CommitAsync();
                        }
                        else
                        {
                            await tran.RollbackAsync();
                        }
                    }
                    catch
                    {
                        // Rolls back and rethrows. The outer catch then shows the message, and the
                        // method returns false.
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                // Only connections opened by this method are disposed, so a connection passed in
                // stays usable for its caller.
                if (needDispose && useConn != null)
                {
                    useConn.Dispose();
                }
            }

            return success;
        }

        /// <summary>
        /// Reads the settled Purchase rows (flag 0) of the listed goods, newest first within each
        /// goods, which is the order GetUnitCostOfLastPurchase scans. strAllGoodsIDs is used as
        /// given and must already be bracketed. Returns null if the query throws.
        /// </summary>
        private static async Task<DataTable> GetDataTableNoNeedUpdateAvgUnitCostOfPurchase(MySqlTransaction tran, string strAllGoodsIDs)
        {
            DataTable dt = null;
            try
            {
                string strSql = "select DISTINCT goods_id,voucher_date,avg_unit_cost_su from stock_io " +
                    " where owner_id=" + gVar.gstrOwnerID + " and voucher_type_id =" + (int)gVar.VoucherType.Purchase + " and need_update_purchase_avg_cost=0 " +
                    " and goods_id in " + strAllGoodsIDs + " order by goods_id,voucher_date desc";
                dt = await MySqlUtil.GetDataTableAsync(strSql, tran);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return dt;
        }

        /// <summary>
        /// Loads initial quantity, unit cost and amount for each listed goods from the goods table.
        /// GetInitialDataFromDataTable searches this table. A list that BuildIDList rejects, such
        /// as an empty one, ends in the catch and a null result.
        /// </summary>
        public static async Task<DataTable> GetDataTableOfInitData(MySqlTransaction tran, string strAllGoodsIDs)
        {
            DataTable dtbl = null;
            try
            {
                strAllGoodsIDs = BuildIDList(strAllGoodsIDs);
                string strSql = "select goods_id,initial_qty,initial_unit_cost,initial_amount from goods " +
                    " where goods_id in " + strAllGoodsIDs + " and owner_id=" + gVar.gstrOwnerID;
                dtbl = await MySqlUtil.GetDataTableAsync(strSql, tran);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return dtbl;
        }

        /// <summary>
        /// Loads every stock_io row except StockCount for the listed goods whose date lies between
        /// the earliest and latest voucher_date in dtPurchaseToUpdate, inclusive.
        /// CaculateAvgUnitCostForPurchase replays these rows to rebuild running balances, so they
        /// are sorted by goods, date and row like the purchase query.
        /// </summary>
        public static async Task<DataTable> GetDataTableOfInOutData(MySqlTransaction tran, string strAllGoodsIDs, DataTable dtPurchaseToUpdate)
        {
            string strSql;
            string strAmountNew = "";
            string strPriceNew = "";
            string field_name;

            DataTable dtInOutData = null;
            try
            {
                strAllGoodsIDs = BuildIDList(strAllGoodsIDs);
                // Reading row 0 needs at least one row. An empty table throws, and the catch
                // returns null.
                DateTime startdate = DateTime.Parse(dtPurchaseToUpdate.Rows[0]["voucher_date"].ToString());
                DateTime enddate = startdate;
                int i;
                if (gVar.SysPara.EnabledPurchaseTax)
                {
                    field_name = "taxed_amount";
                }
                else
                {
                    field_name = "amount";
                }

                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strAmountNew = ",ex_rate*" + field_name;
                }
                else
                {
                    strAmountNew = "," + field_name;
                }
                strAmountNew += " as amount_new";

                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        strPriceNew = ",ex_rate*amount_freight";
                    }
                    else
                    {
                        strPriceNew = ",amount_freight";
                    }
                    strPriceNew += " as amount_freight_new";
                }

                // One pass over the rows finds the earliest and latest voucher dates. For example,
                // purchase dates in the order mid, early, late give start=early and end=late.
                for (i = 0; i < dtPurchaseToUpdate.Rows.Count; i++)
                {
                    DateTime date = DateTime.Parse(dtPurchaseToUpdate.Rows[i]["voucher_date"].ToString());
                    if (i == 0)
                    {
                        startdate = date;
                        enddate = date;
                    }
                    else
                    {
                        if (date < startdate)
                        {
                            startdate = date;
                        }
                        if (date > enddate)
                        {
                            enddate = date;
                        }
                    }
                }
                string strStartDate = gFun.FormatDateTime(startdate, false, false);
                string strEndDate = gFun.FormatDateTime(enddate, false, false);

                // The amount expressions are built the same way as in CaculateAllCost, so replayed
                // purchases are valued in the same way as the rows being updated.
                strSql = "select goods_id,row_id,voucher_id,voucher_date,voucher_type_id,is_small_unit,  qty_small_unit";
                strSql += strAmountNew;
                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    strSql += strPriceNew;
                }
                // balance_qty is a scratch column set to 0 here. The replay loop in
                // CaculateAvgUnitCostForPurchase writes the running quantity into it and reads
                // back the previous row's value.
                strSql += ",0 as balance_qty";

                strSql += " from stock_io  where goods_id in " + strAllGoodsIDs + " and owner_id=" + gVar.gstrOwnerID + " and voucher_date>=" +
                    gFun.SngQuote(strStartDate) + " and voucher_date<=" + gFun.SngQuote(strEndDate) + " and voucher_type_id!=" + (int)gVar.VoucherType.StockCount + " order by goods_id,voucher_date asc,row_id asc";

                dtInOutData = await MySqlUtil.GetDataTableAsync(strSql, tran);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return dtInOutData;
        }

        /// <summary>
        /// Normalises a bracketed ID list. It strips the outer brackets, parses each
        /// comma-separated item as an invariant-culture integer and rejoins the items. For example,
        /// " (12, 007)" becomes "(12,7)". int.Parse accepts spaces around digits and a leading
        /// sign. An empty item, as in "()" or "(1,,2)", or a non-integer throws FormatException,
        /// and a null input throws before parsing. Each caller catches these and reports failure.
        /// </summary>
        private static string BuildIDList(string strIDsWithBracket)
        {
            string[] arrIDs = strIDsWithBracket.Trim().TrimStart('(').TrimEnd(')').Split(',');
            return "(" + string.Join(",", arrIDs.Select(s => int.Parse(s, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture))) + ")";
        }

        /// <summary>
        /// Linear search for a goods ID in the collection. It returns false for an empty
        /// collection.
        /// </summary>
        static bool ExsitGoodsID(ObservableCollection<GoodsClass> colAllGoodsID, int intCurGoodsID)
        {
            bool blnExist = false;
            try
            {
                for (int intI = 0; intI < colAllGoodsID.Count; intI++)
                {
                    if (intCurGoodsID == colAllGoodsID[intI].GoodsID)
                    {
                        blnExist = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return blnExist;
        }

        /// <summary>
        /// Shows progress only when a control or window is given. The caller's GetAvgUnitCost
        /// passes both as null and so does nothing here. intMsg picks which control type oUC or
        /// oWindow is cast to, and codes not listed are ignored. A mismatched type makes the "as"
        /// cast null, and the resulting exception is shown as a message.
        /// </summary>
        static void ShowProgress(int intMsg, UserControl oUC, double dblProgress, Window oWindow = null)
        {
            try
            {
                if (oUC == null && oWindow == null)
                {
                    return;
                }

                switch (intMsg)
                {
                    case 281:
                        GrossProfit oGrossProfit = oUC as GrossProfit;
                        oGrossProfit.ShowProgressBar(dblProgress);
                        break;
                    case 280:
                        NetProfit oNetProfit = oUC as NetProfit;
                        oNetProfit.ShowProgressBar(dblProgress);
                        break;
                    case 357:
                        InternalGoodsIssueList oInternalGoodsIssue = oUC as InternalGoodsIssueList;
                        oInternalGoodsIssue.ShowProgressBar(dblProgress);
                        break;
                    case 353:
                        InventoryAdjustmentList oInventoryAdjustment = oUC as InventoryAdjustmentList;
                        oInventoryAdjustment.ShowProgressBar(dblProgress);
                        break;
                    case 360:
                        InventoryReport oInventoryReport = oUC as InventoryReport;
                        oInventoryReport.ShowProgressBar(dblProgress);
                        break;
                    case 361:
                        InventoryDetails oInventoryDetails = oUC as InventoryDetails;
                        oInventoryDetails.ShowProgressBar(dblProgress);
                        break;
                    case 362:
                        StockInOutSummary oStockSummary = oUC as StockInOutSummary;
                        oStockSummary.ShowProgressBar(dblProgress);
                        break;

                    case 401:
                        RecalculateCostWindow oRecalculateCostWindow = oWindow as RecalculateCostWindow;
                        oRecalculateCostWindow.ShowProgressBar(dblProgress);
                        break;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Returns the row_id and formatted date of the first row for the goods, or null when there
        /// is none. The caller's table is sorted by voucher_date descending, so this is the latest
        /// matching purchase.
        /// </summary>
        private static RowIDAndDateClass GetRowIDAndDateFromDataTableReceiveItems(DataTable dtReceiveItems, int intCurGoodsID)
        {
            string strRowID;
            string strDate;
            RowIDAndDateClass oRowIDAndDate = null;
            try
            {
                for (int intI = 0; intI < dtReceiveItems.Rows.Count; intI++)
                {
                    if (int.Parse(dtReceiveItems.Rows[intI]["goods_id"].ToString()) == intCurGoodsID)
                    {
                        strRowID = dtReceiveItems.Rows[intI]["row_id"].ToString();
                        strDate = dtReceiveItems.Rows[intI]["voucher_date_new"].ToString();
                        oRowIDAndDate = new RowIDAndDateClass();
                        oRowIDAndDate.RowID = strRowID;
                        oRowIDAndDate.Date = strDate;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return oRowIDAndDate;
        }
        #endregion

        /// <summary>
        /// Converts is_new marks on outgoing rows into cost flags. For each goods with new outgoing
        /// rows, it takes the earliest such date and finds the latest Purchase row at or before it.
        /// That purchase row gets need_update_cost_after_now=1. The goods' other rows dated from
        /// that purchase onward get need_update_cost_after_now=1 and is_new=0. Returns true when
        /// nothing is new, and false if any update reports a negative count or an exception occurs.
        /// </summary>
        public static async Task<bool> UpdateFlagForNewOrChangedDoc(MySqlTransaction tran, bool blnSpecifyGoods = false, string strSepcifyGoodsID = null)
        {
            DataTable dtReceiveItems = null;
            string cmd;
            string strComd;
            string strGoodsID;
            string strVoucherDate;
            string strRowID;
            string strWhereGoods;
            int intCount = 0;

            bool success = false;
            string strSqlHeaderPurcahse;
            string strSqlHeaderNew;
            string strWhereNew;
            string strSelect;
            DataTable dtNewGoodsIDs;

            try
            {
                if (blnSpecifyGoods)
                {
                    strSepcifyGoodsID = BuildIDList(strSepcifyGoodsID);
                }
                // Groups the new, non-purchase rows by goods and keeps each goods' earliest date.
                // For example, goods 7 with new rows at times t3 and t5 yields one row (7, t3).
                strSelect = "select distinct goods_id,DATE_FORMAT(min(voucher_date),'%Y-%m-%d %H:%i:%s') as voucher_date_new " +
                                     " from stock_io where owner_id=" + gVar.gstrOwnerID +
                                     " and voucher_type_id not in (" + (int)gVar.VoucherType.Purchase + "," + (int)gVar.VoucherType.PurchaseReturn + ") and is_new=1 ";
                if (blnSpecifyGoods)
                {
                    strSelect += " and goods_id in " + strSepcifyGoodsID;
                }
                strSelect += " group by goods_id order by goods_id ";
                dtNewGoodsIDs = await MySqlUtil.GetDataTableAsync(strSelect, tran);
                // No new outgoing rows means no flags to add. This counts as success, and no
                // further query runs.
                if (dtNewGoodsIDs.Rows.Count == 0)
                {
                    return true;
                }

                // Builds "(goods_id=7 and voucher_date<=t3) or (…)" so that one query finds, for
                // every goods, the purchase rows that could be the cost source for its earliest
                // new row.
                strWhereGoods = "";
                for (int intI = 0; intI < dtNewGoodsIDs.Rows.Count; intI++)
                {
                    strGoodsID = dtNewGoodsIDs.Rows[intI]["goods_id"].ToString();
                    strVoucherDate = dtNewGoodsIDs.Rows[intI]["voucher_date_new"].ToString();
                    if (intI > 0)
                    {
                        strWhereGoods += " or ";
                    }
                    strWhereGoods += " (goods_id=" + strGoodsID + " and voucher_date<=" + gFun.SngQuote(strVoucherDate) + ")";
                }

                if (dtNewGoodsIDs.Rows.Count > 0)
                {
                    // Sorting newest first lets GetRowIDAndDateFromDataTableReceiveItems take the
                    // first match per goods as that goods' latest qualifying purchase.
                    cmd = "select row_id,DATE_FORMAT(voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new,goods_id " +
                        " from stock_io  where owner_id=" + gVar.gstrOwnerID + " and voucher_type_id=" + (int)gVar.VoucherType.Purchase;

                    cmd += " and (" + strWhereGoods + ")";
                    cmd += " order by voucher_date desc ";
                    dtReceiveItems = await MySqlUtil.GetDataTableAsync(cmd, null);
                }

                intCount = 0;
                // strSqlHeaderPurcahse only raises need_update_cost_after_now on the chosen
                // purchase row. strSqlHeaderNew also clears is_new, so the same outgoing rows are
                // not converted again on the next run.
                strSqlHeaderPurcahse = "update stock_io set need_update_cost_after_now=1  where owner_id=" + gVar.gstrOwnerID;
                strSqlHeaderNew = "update stock_io set  need_update_cost_after_now=1,is_new=0 where owner_id=" + gVar.gstrOwnerID;
                strComd = "";
                strWhereNew = "";

                // Both WHERE fragments grow by one OR term per goods and are sent in batches of
                // 500 goods.
                for (int intI = 0; intI < dtNewGoodsIDs.Rows.Count; intI++)
                {
                    strGoodsID = dtNewGoodsIDs.Rows[intI]["goods_id"].ToString();

                    // When a goods has no purchase on or before its earliest new row, row ID and
                    // date stay null. Both filters then shrink to goods_id alone, so every row of
                    // that goods is flagged and has is_new cleared.
                    RowIDAndDateClass newIDandDate = GetRowIDAndDateFromDataTableReceiveItems(dtReceiveItems, int.Parse(strGoodsID));
                    if (newIDandDate != null)
                    {
                        strRowID = newIDandDate.RowID;
                        strVoucherDate = newIDandDate.Date;
                    }
                    else
                    {
                        strRowID = null;
                        strVoucherDate = null;
                    }

                    if (strComd.Length <= 0)
                    {
                        strComd = " and (";
                    }
                    else
                    {
                        strComd += " or ";
                    }
                    strComd += " (goods_id=" + strGoodsID;
                    // Limits the first update to the selected purchase row, so that in
                    // CaculateAllCost the row passes its stored average on to the outgoing rows
                    // after it.
                    if (strRowID != null)
                    {
                        strComd += " and row_id=" + strRowID;
                    }
                    strComd += ")";

                    if (strWhereNew.Length <= 0)
                    {
                        strWhereNew = " and (";
                    }
                    else
                    {
                        strWhereNew += " or ";
                    }

                    strWhereNew += " (goods_id=" + strGoodsID;
                    // Excludes the purchase row itself and every row before its date. Rows from
                    // the purchase date onward are flagged and lose is_new.
                    if (strRowID != null && strVoucherDate != null)
                    {
                        strWhereNew += " and row_id!=" + strRowID + " and voucher_date>=" + gFun.SngQuote(strVoucherDate);
                    }
                    strWhereNew += ")";

                    intCount++;

                    // After 500 goods both statements are closed with ")", run, and the fragments
                    // are reset. A negative count stops the method and returns false.
                    if (intCount >= 500)
                    {
                        if (strComd.Length > 0)
                        {
                            strComd += ")";

                            if (await MySqlUtil.ExecuteNonQueryAsync(strSqlHeaderPurcahse + strComd, tran) < 0)
                            {
                                return false;
                            }
                        }
                        if (strWhereNew.Length > 0)
                        {
                            strWhereNew += ")";
                            if (await MySqlUtil.ExecuteNonQueryAsync(strSqlHeaderNew + strWhereNew, tran) < 0)
                            {
                                return false;
                            }
                        }

                        intCount = 0;
                        strComd = "";
                        strWhereNew = "";
                    }

                }//batch

                // Sends the last, partly filled batch in the same way as above.
                if (strComd.Length > 0)
                {
                    strComd += ")";

                    if (await MySqlUtil.ExecuteNonQueryAsync(strSqlHeaderPurcahse + strComd, tran) < 0)
                    {
                        return false;
                    }
                }
                if (strWhereNew.Length > 0)
                {
                    strWhereNew += ")";
                    if (await MySqlUtil.ExecuteNonQueryAsync(strSqlHeaderNew + strWhereNew, tran) < 0)
                    {
                        return false;
                    }
                }
                success = true;

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return success;
        }

        /// <summary>
        /// Marks every stock_io row of the listed goods dated on or after strVoucherDate for
        /// recalculation. Later rows depend on the running average through that date, so they are
        /// marked too. intVoucherTypeID and strVoucherID are not used in the body. Returns false on
        /// a negative update count or an exception.
        /// </summary>
        public static async Task<bool> UpdateFlagAfterDateWhenSave(MySqlTransaction tran, string strAllGoodsIDs, string strVoucherDate, int intVoucherTypeID, string strVoucherID)
        {
            bool success = false;
            try
            {
                strAllGoodsIDs = BuildIDList(strAllGoodsIDs);
                // Sets both cost flags only on rows where at least one flag is 0, so rows already
                // fully flagged are not written again.
                int result1 = await MySqlUtil.ExecuteNonQueryAsync("update stock_io set need_update_purchase_avg_cost=1,need_update_cost_after_now=1 " +
                   " where owner_id=" + gVar.gstrOwnerID + " and goods_id in " + strAllGoodsIDs + " and voucher_date>=" + gFun.SngQuote(strVoucherDate) +
                   " and (need_update_purchase_avg_cost=0 || need_update_cost_after_now=0) ", tran);
                if (result1 < 0)
                {
                    return false;
                }

                // Non-purchase rows in the same range also get is_new=1, so
                // UpdateFlagForNewOrChangedDoc later finds the purchase each one depends on.
                int result2 = await MySqlUtil.ExecuteNonQueryAsync("update stock_io set is_new = 1 " +
                  " where owner_id=" + gVar.gstrOwnerID + " and goods_id in " + strAllGoodsIDs + " and voucher_type_id!=" + (int)gVar.VoucherType.Purchase +
                  " and voucher_type_id!=" + (int)gVar.VoucherType.PurchaseReturn + " and voucher_date>=" + gFun.SngQuote(strVoucherDate) + " and is_new=0", tran);
                if (result2 < 0)
                {
                    return false;
                }

                success = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return success;
        }

        /// <summary>
        /// A change to initial data affects the whole history of the goods, so all its rows get
        /// both flags, with no date limit. is_new is cleared because the full flags already cover
        /// every row.
        /// </summary>
        public static async Task<bool> UpdateFlagWhenChangeInitialData(MySqlTransaction tran, string strAllGoodsIDs)
        {
            bool success = false;
            try
            {
                strAllGoodsIDs = BuildIDList(strAllGoodsIDs);
                int result = await MySqlUtil.ExecuteNonQueryAsync("update stock_io set need_update_purchase_avg_cost=1,need_update_cost_after_now=1,is_new = 0 " +
                " where owner_id=" + gVar.gstrOwnerID + " and goods_id in " + strAllGoodsIDs, tran);
                if (result < 0)
                {
                    return false;
                }

                success = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return success;
        }

        /// <summary>
        /// Reads the voucher's goods from stock_io and flags rows from the voucher date, so it has
        /// to run before the voucher's stock_io rows are removed. If the rows are already gone, the
        /// goods list comes back null and the method returns true without flagging anything.
        /// </summary>
        public static async Task<bool> UpdateFlagWhenDeleteVoucher(MySqlTransaction tran, string strVoucherDate, int intVoucherTypeID, string strVoucherID)
        {
            bool success = false;
            try
            {
                // A null list means the voucher has no stock_io rows, and nothing needs flagging.
                string strAllGoodsIDs = await GetAllGoodsIDWhenDeleteVoucher(tran, intVoucherTypeID, strVoucherID);
                if (strAllGoodsIDs == null)
                {
                    return true;
                }

                success = await UpdateFlagAfterDateWhenSave(tran, strAllGoodsIDs, strVoucherDate, intVoucherTypeID, strVoucherID);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return success;
        }

        /// <summary>
        /// Returns the voucher's distinct goods IDs as "(a,b)", or null when none are found. The
        /// voucher ID is passed as a parameter, while the type ID and owner ID are numbers written
        /// into the SQL text.
        /// </summary>
        public static async Task<string> GetAllGoodsIDWhenDeleteVoucher(MySqlTransaction tran, int intVoucherTypeID, string strVoucherID)
        {
            string sql;
            string strAllGoodsIDs = "";
            try
            {
                // GROUP_CONCAT gives a single comma-joined value. Its result is cleaned by
                // gFun.RemoveExtraChar before the brackets are added.
                sql = "select GROUP_CONCAT(distinct goods_id SEPARATOR ',') from stock_io " +
                        " where owner_id=" + gVar.gstrOwnerID + " and voucher_type_id=" + intVoucherTypeID + " and voucher_id =@voucher_id";
                strAllGoodsIDs = gFun.RemoveExtraChar(await MySqlUtil.GetSingleValueAsync(sql, tran, null, new MySqlParameter("@voucher_id", strVoucherID)), ",");

                if (strAllGoodsIDs != null && strAllGoodsIDs.Length > 0)
                {
                    strAllGoodsIDs = "(" + strAllGoodsIDs + ")";
                    return strAllGoodsIDs;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return strAllGoodsIDs;
        }

        /// <summary>
        /// Prices outgoing rows still flagged after the purchase pass. Each such row gets the
        /// goods' initial unit cost, or, when that is 0, purchase_price times ex_rate_purchase, and
        /// both flags are cleared. strSepcifyGoodsID must already be a bracketed list. Returns
        /// false only on a negative count or an exception.
        /// </summary>
        private static async Task<bool> UpdateOutCostIfDonotExistAnyPI(MySqlTransaction tran, bool blnSpecifyGoods = false, string strSepcifyGoodsID = null)
        {
            bool success = false;
            try
            {
                // A LIMIT 1 existence check comes first, so the join update runs only when at
                // least one flagged outgoing row exists.
                string strComd = "select distinct stock_io.goods_id " +
                    "from stock_io  inner join goods on goods.goods_id=stock_io.goods_id  where stock_io.owner_id=" + gVar.gstrOwnerID +
                    " and stock_io.voucher_type_id !=" + (int)gVar.VoucherType.Purchase + " and stock_io.voucher_type_id !=" + (int)gVar.VoucherType.PurchaseReturn +
                    " and stock_io.need_update_cost_after_now=1";
                if (blnSpecifyGoods)
                {
                    strComd += " and stock_io.goods_id in " + strSepcifyGoodsID;
                }

                strComd += " limit 0,1";
                if (await MySqlUtil.ExistsAsync(strComd, tran))
                {
                    // The cost comes from the goods table, not from any stock_io history. For
                    // example, initial_unit_cost=0, purchase_price=4 and ex_rate_purchase=1.5 give
                    // 6.
                    strComd = "update stock_io  inner join goods on stock_io.goods_id=goods.goods_id  set stock_io.avg_unit_cost_su=if(goods.initial_unit_cost!=0,goods.initial_unit_cost,goods.purchase_price*goods.ex_rate_purchase) " +
                       ",stock_io.need_update_cost_after_now=0,stock_io.need_update_purchase_avg_cost=0  where stock_io.owner_id=" + gVar.gstrOwnerID +
                       " and stock_io.need_update_cost_after_now=1  and voucher_type_id !=" + (int)gVar.VoucherType.Purchase + " and voucher_type_id !=" + (int)gVar.VoucherType.PurchaseReturn;

                    if (blnSpecifyGoods)
                    {
                        strComd += " and stock_io.goods_id in " + strSepcifyGoodsID;
                    }

                    if (await MySqlUtil.ExecuteNonQueryAsync(strComd, tran) < 0)
                    {
                        return false;
                    }
                }
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Returns the goods' initial_unit_cost rounded to UnitCostDP. It returns 0 when the goods
        /// is not found or on error, so callers read 0 as "no initial cost" and fall back.
        /// </summary>
        public static async Task<decimal> GetInitUnitCost(string strGoodsID, MySqlTransaction tran = null, MySqlConnection conn = null)
        {
            decimal decUnitCost;
            string strCmd;
            string strValue;
            decUnitCost = 0;

            try
            {
                strCmd = "select initial_unit_cost from goods " +
                     " where owner_id= " + gVar.gstrOwnerID + " and goods_id=@goods_id";
                strValue = await MySqlUtil.GetSingleValueAsync(strCmd, tran, conn, new MySqlParameter("@goods_id", strGoodsID));
                if (strValue != null)
                {
                    decUnitCost = gFun.MyRound(decimal.Parse(strValue), gVar.SysPara.UnitCostDP);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            return decUnitCost;
        }

        /// <summary>
        /// Gives the unit cost per small unit of the goods' earliest Purchase row, ordered by date
        /// then row_id. The price uses the same tax and currency choices as the amount columns.
        /// Returns 0 when there is no purchase row or on error. tran must not be null, because its
        /// connection runs the query.
        /// </summary>
        private static async Task<decimal> GetFistPurchasePrice(MySqlTransaction tran, string strGoodsID, decimal decConverationRate)
        {
            decimal decFirstPurchaseUnitCost;
            string strPriceNew = "";
            decFirstPurchaseUnitCost = 0;

            try
            {
                string strCmd;
                if (gVar.SysPara.EnabledPurchaseTax)
                {
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        strPriceNew += " taxed_price*ex_rate";
                    }
                    else
                    {
                        strPriceNew += " taxed_price";
                    }
                }
                else
                {
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        strPriceNew += " price_after_discount*ex_rate";
                    }
                    else
                    {
                        strPriceNew += " price_after_discount";
                    }
                }
                strPriceNew += " as price_new";

                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        strPriceNew += ",unit_price_freight*ex_rate_shipping ";
                    }
                    else
                    {
                        strPriceNew += ",unit_price_freight ";
                    }
                    strPriceNew += " as price_for_shipping";
                }

                // Selects one row, the oldest purchase, along with is_small_unit so the price can
                // be brought to the small unit.
                strCmd = "select " + strPriceNew + ",is_small_unit from stock_io  where owner_id= " + gVar.gstrOwnerID + " and goods_id=" + strGoodsID + " and voucher_type_id=" + (int)gVar.VoucherType.Purchase + " order by voucher_date asc,row_id asc limit 0,1";

                using (MySqlCommand cmd = new MySqlCommand(strCmd, tran.Connection, tran))
                {
                    cmd.CommandTimeout = 100;
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            // A price entered in the large unit is divided by the conversion rate.
                            // For example, 120 per large unit at rate 12 gives 10 per small unit.
                            // With a rate of 0 the division is skipped and the price part stays 0.
                            if (int.Parse(dr["is_small_unit"].ToString()) == 1)
                            {
                                decFirstPurchaseUnitCost = decimal.Parse(dr["price_new"].ToString());
                            }
                            else
                            {
                                if (decConverationRate != 0)
                                {
                                    decFirstPurchaseUnitCost = decimal.Parse(dr["price_new"].ToString()) / decConverationRate;
                                }
                            }

                            // Freight is added per unit as stored, without the conversion-rate
                            // division. For example, 10 plus 0.5 freight gives 10.5 before
                            // rounding.
                            if (gVar.SysPara.EnabledShippingInPurchasing)
                            {
                                decFirstPurchaseUnitCost += decimal.Parse(dr["price_for_shipping"].ToString());
                            }

                            decFirstPurchaseUnitCost = gFun.MyRound(decFirstPurchaseUnitCost, gVar.SysPara.UnitCostDP);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return decFirstPurchaseUnitCost;
        }

        /// <summary>
        /// Falls back to the goods' catalogue purchase price, converted by ex_rate_purchase under
        /// multi-currency purchasing and rounded to UnitCostDP. It returns 0 when the value is
        /// empty or the query fails.
        /// </summary>
        private static async Task<decimal> GetLatestPurchasePrice(string strGoodsID, MySqlTransaction tran = null, MySqlConnection conn = null)
        {
            decimal decLatestPurchasePrice;
            string strSql;
            string strValue;

            decLatestPurchasePrice = 0;
            try
            {
                strSql = "select ";
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSql += " purchase_price*ex_rate_purchase";
                }
                else
                {
                    strSql += " purchase_price";
                }
                strSql += " as purchase_price_new from goods where goods_id=@goods_id";
                strValue = await MySqlUtil.GetSingleValueAsync(strSql, tran, conn, new MySqlParameter("@goods_id", strGoodsID));

                if (strValue != null && strValue.Length > 0)
                {
                    decLatestPurchasePrice = gFun.MyRound(decimal.Parse(strValue), gVar.SysPara.UnitCostDP);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return decLatestPurchasePrice;
        }

        /// <summary>
        /// Returns the goods' stock quantity just before the given stock_io row, as computed by
        /// InventoryClass.ReadInventory with an extra WHERE filter. Rows with exactly the same
        /// voucher_date are ordered by row_id, so a smaller row_id counts as earlier.
        /// </summary>
        private static async Task<decimal> GetOldQty(MySqlTransaction tran, string strGoodsID, string strVoucherDate, int intRowIDOfStockIO)
        {
            string strSql;
            string strSqlWhere;
            string strExclusiveRowIDs = "";
            decimal decOldQty;
            int intCount = 0;
            bool blnFound;
            decOldQty = 0;

            try
            {
                // Lists all rows of the goods at exactly this timestamp, highest row_id first, to
                // decide which same-time rows count as before the target.
                strSql = "select row_id from stock_io  where owner_id=" + gVar.gstrOwnerID +
                            " and goods_id=" + strGoodsID + " and voucher_date=" + gFun.SngQuote(strVoucherDate) + " order by row_id desc";

                blnFound = false;
                using (MySqlCommand cmd = new MySqlCommand(strSql, tran.Connection, tran))
                {
                    cmd.CommandTimeout = 100;
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        // Rows are added to the exclusion list until the target row is reached,
                        // and the target itself is added too. For example, at one timestamp with
                        // rows 30, 25 and 18 and target 25, the list is (30,25), so row 18 still
                        // counts as earlier.
                        while (await dr.ReadAsync())
                        {
                            intCount++;

                            if (int.Parse(dr["row_id"].ToString()) == intRowIDOfStockIO)
                            {
                                blnFound = true;
                                if (strExclusiveRowIDs.Length > 0)
                                {
                                    strExclusiveRowIDs += ",";
                                }
                                strExclusiveRowIDs += dr["row_id"].ToString();
                            }
                            else if (!blnFound)
                            {
                                if (strExclusiveRowIDs.Length > 0)
                                {
                                    strExclusiveRowIDs += ",";
                                }
                                strExclusiveRowIDs += dr["row_id"].ToString();
                            }
                        }
                    }
                }

                // With several rows at the timestamp, the query includes the timestamp and
                // excludes the collected rows. With one row (count 1), or none, a strict "before
                // the date" filter gives the same result.
                if (intCount > 1)
                {
                    strExclusiveRowIDs = "(" + strExclusiveRowIDs + ")";
                    strSqlWhere = " and voucher_date<=" + gFun.SngQuote(strVoucherDate) + " and row_id not in  " + strExclusiveRowIDs;
                }
                else
                {
                    strSqlWhere = " and voucher_date<" + gFun.SngQuote(strVoucherDate);
                }

                // ReadInventory returns the quantity as text, and it is parsed here. A value that
                // does not parse ends in the catch, and the quantity is returned as 0.
                string strComd = await InventoryClass.ReadInventory(strGoodsID, null, true, null, strSqlWhere, null, tran);
                decOldQty = decimal.Parse(strComd);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            return decOldQty;
        }

        /// <summary>
        /// Finds the goods' row in the initial-data table and returns its quantity, unit cost and
        /// amount, each rounded to its own precision setting. Returns null when the goods is
        /// absent.
        /// </summary>
        private static InitialCostClass GetInitialDataFromDataTable(DataTable dtblInitData, int intCurGoodsID)
        {
            InitialCostClass initData = null;
            try
            {
                for (int intI = 0; intI < dtblInitData.Rows.Count; intI++)
                {
                    if (intCurGoodsID == int.Parse(dtblInitData.Rows[intI]["goods_id"].ToString()))
                    {
                        initData = new InitialCostClass();
                        initData.Qty = gFun.MyRound(decimal.Parse(dtblInitData.Rows[intI]["initial_qty"].ToString()), gVar.SysPara.QtyDP);
                        initData.UnitCost = gFun.MyRound(decimal.Parse(dtblInitData.Rows[intI]["initial_unit_cost"].ToString()), gVar.SysPara.UnitCostDP);
                        initData.Amount = gFun.MyRound(decimal.Parse(dtblInitData.Rows[intI]["initial_amount"].ToString()), gVar.SysPara.AmountDP);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return initData;
        }

        /// <summary>
        /// Scans a table sorted by goods and then date descending. The first row of the goods dated
        /// on or before dateVoucher is its latest settled purchase, and that row's cost text is
        /// returned. The scan stops on leaving the goods' block, and the method returns null when
        /// nothing qualifies.
        /// </summary>
        private static string GetUnitCostOfLastPurchase(DataTable dtPurchaseNoNeedUpdateCost, string strGoodsID, DateTime dateVoucher)
        {
            string strAvgUnitCost = null;
            try
            {
                int intI;
                bool blnFound = false;
                int intGoodsID = int.Parse(strGoodsID);
                for (intI = 0; intI < dtPurchaseNoNeedUpdateCost.Rows.Count; intI++)
                {
                    if (intGoodsID == int.Parse(dtPurchaseNoNeedUpdateCost.Rows[intI]["goods_id"].ToString()))
                    {
                        if (!blnFound)
                        {
                            blnFound = true;
                        }

                        if (Convert.ToDateTime(dtPurchaseNoNeedUpdateCost.Rows[intI]["voucher_date"]) <= dateVoucher)
                        {
                            strAvgUnitCost = dtPurchaseNoNeedUpdateCost.Rows[intI]["avg_unit_cost_su"].ToString();
                            break;
                        }
                    }
                    else
                    {
                        if (blnFound)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return strAvgUnitCost;
        }

        /// <summary>
        /// Computes the new average unit cost per small unit for one purchase row. When a previous
        /// average is known or can be found, it does a weighted average on top of the stock
        /// quantity before the row. Otherwise it replays the goods' in/out rows from initial data
        /// up to this row. decPurchaseQty and decPurchaseAmount are the row's signed small-unit
        /// quantity and its value, freight included. Returns 0 if an exception is caught.
        /// </summary>
        private static async Task<decimal> CaculateAvgUnitCostForPurchase(MySqlTransaction tran, string strGoodsID, string strVoucherDate,
            DateTime dateVoucher, int intIndex, int intRowIDOfStockIO, decimal decAvgUnitCostLastPurchase, decimal decPurchaseQty, decimal decPurchaseAmount,
            decimal decConversationRate, string strAllGoodsIDs,
            DataTable dtPurchaseToUpdate, DataTable dtPurchaseNoNeedUpdateCost, DataTable dtblInitData, DataTable dtblInOutData)
        {
            string sql = null;
            decimal decAvgUnitCostSU;
            decAvgUnitCostSU = 0;
            int intVoucherTypeID;
            int intIsSmallUnit;
            decimal decInitQty;
            decimal decInitUnitCost;
            decimal decInitAmount;
            decimal decQtyOld;
            decimal decTotalQtyOld;
            decimal decTotalAmountOld;
            decimal decFormulaQty;
            decimal decFormulaAmount;
            string strAvgUnitCost = null;
            bool blnFound = false;
            decimal decTotalQtyAvg;
            decimal decTotalAmountAvg;
            decimal decBalanceQtyOld;

            try
            {
                // For -1, the last settled Purchase or PurchaseReturn average at or before this
                // date is fetched (latest date and row first) and used as the previous average.
                if (decAvgUnitCostLastPurchase == -1)
                {
                    sql = "select avg_unit_cost_su from stock_io  where goods_id=" + strGoodsID +
                        " and owner_id=" + gVar.gstrOwnerID + " and need_update_purchase_avg_cost=0  and (voucher_type_id= "
                        + (int)gVar.VoucherType.Purchase + " or voucher_type_id=" + (int)gVar.VoucherType.PurchaseReturn + ") and voucher_date<=" +
                        gFun.SngQuote(strVoucherDate) + " order by voucher_date desc,row_id desc  limit 0,1";

                    strAvgUnitCost = await MySqlUtil.GetSingleValueAsync(sql, tran);
                    if (strAvgUnitCost != null && strAvgUnitCost.Length > 0)
                    {
                        blnFound = true;
                        decAvgUnitCostLastPurchase = decimal.Parse(strAvgUnitCost);
                    }
                    else //Itial Data
                    {
                        // Only the very first row of the whole table (intIndex 0) falls back to
                        // the goods' initial unit cost here. Other rows with no settled average
                        // take the replay branch below.
                        if (intIndex == 0)
                        {
                            blnFound = true;
                            InitialCostClass oInitialData = GetInitialDataFromDataTable(dtblInitData, int.Parse(strGoodsID));
                            if (oInitialData != null)
                            {
                                decAvgUnitCostLastPurchase = oInitialData.UnitCost;
                            }
                        }
                    }
                }
                else
                {
                    blnFound = true;
                }

                // Weighted-average path. It needs the quantity on hand before this row, which
                // GetOldQty gives with same-timestamp rows ordered by row_id.
                if (blnFound)
                {
                    decQtyOld = await GetOldQty(tran, strGoodsID, strVoucherDate, intRowIDOfStockIO);

                    // When earlier stock is negative, or the new total is zero or negative, the
                    // old balance is ignored and the row's own unit price is used. For example, 20
                    // for 4 units gives 5. A zero purchase quantity makes the division throw, and
                    // the catch returns 0.
                    if (decQtyOld < 0 || (decQtyOld + decPurchaseQty) <= 0)
                    {
                        decAvgUnitCostSU = gFun.MyRound(decPurchaseAmount / decPurchaseQty, gVar.SysPara.PriceDP);
                        // A zero unit price falls back first to the earliest purchase price and
                        // then to the initial unit cost, loading the initial-data table if it was
                        // not passed in.
                        if (decAvgUnitCostSU == 0)
                        {
                            decAvgUnitCostSU = await GetFistPurchasePrice(tran, strGoodsID, decConversationRate);
                            if (decAvgUnitCostSU == 0)
                            {
                                if (dtblInitData == null)
                                {
                                    dtblInitData = await GetDataTableOfInitData(tran, strAllGoodsIDs);
                                }
                                InitialCostClass oInitialData = GetInitialDataFromDataTable(dtblInitData, int.Parse(strGoodsID));
                                if (oInitialData != null)
                                {
                                    decAvgUnitCostSU = oInitialData.UnitCost;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Standard weighted average. For example, 10 units on hand at 5.00 plus a
                        // purchase of 10 units for 70 gives (50+70)/20 = 6.00.
                        decTotalAmountAvg = gFun.MyRound(decQtyOld * decAvgUnitCostLastPurchase + decPurchaseAmount, gVar.SysPara.AmountDP);
                        decTotalQtyAvg = gFun.MyRound(decQtyOld + decPurchaseQty, gVar.SysPara.QtyDP);
                        decAvgUnitCostSU = gFun.MyRound(decTotalAmountAvg / decTotalQtyAvg, gVar.SysPara.UnitCostDP);
                    }
                    return decAvgUnitCostSU;
                }
                else
                {
                    // Replay path. It starts from the initial quantity, amount and unit cost and
                    // walks the goods' rows in date and row order up to this row.
                    int intCurGoodsID = int.Parse(strGoodsID);

                    decInitQty = 0;
                    decInitUnitCost = 0;
                    decInitAmount = 0;

                    if (dtblInitData == null)
                    {
                        dtblInitData = await GetDataTableOfInitData(tran, strAllGoodsIDs);
                    }
                    InitialCostClass oInitData = GetInitialDataFromDataTable(dtblInitData, intCurGoodsID);
                    if (oInitData != null)
                    {
                        decInitQty = oInitData.Qty;
                        decInitUnitCost = oInitData.UnitCost;
                        decInitAmount = oInitData.Amount;
                    }
                    // With no initial unit cost, the starting cost is the earliest purchase price,
                    // or the catalogue purchase price if that is 0 too. Outgoing rows before any
                    // purchase are valued at this cost.
                    if (decInitUnitCost == 0)
                    {
                        decInitUnitCost = await GetFistPurchasePrice(tran, strGoodsID, decConversationRate);
                        if (decInitUnitCost == 0)
                        {
                            decInitUnitCost = await GetLatestPurchasePrice(strGoodsID, tran);
                        }
                    }
                    decTotalQtyOld = decInitQty;
                    decTotalAmountOld = decInitAmount;
                    decAvgUnitCostSU = decInitUnitCost;

                    DateTime dateInOut = DateTime.Parse(strVoucherDate);
                    bool blnFound2 = false;

                    // dtblInOutData is sorted by goods, so the loop skips other goods, runs
                    // through this goods' block, and leaves at the first row of a different goods
                    // after it.
                    for (int intJ = 0; intJ < dtblInOutData.Rows.Count; intJ++)
                    {
                        if (intCurGoodsID == int.Parse(dtblInOutData.Rows[intJ]["goods_id"].ToString()))
                        {
                            if (!blnFound2)
                            {
                                blnFound2 = true;
                            }

                            // Only rows dated on or before this purchase are replayed. Because of
                            // the sort order, the first later row ends the loop.
                            if (DateTime.Parse(dtblInOutData.Rows[intJ]["voucher_date"].ToString()) <= dateInOut)
                            {
                                intVoucherTypeID = int.Parse(dtblInOutData.Rows[intJ]["voucher_type_id"].ToString());
                                intIsSmallUnit = int.Parse(dtblInOutData.Rows[intJ]["is_small_unit"].ToString());

                                decFormulaQty = decimal.Parse(dtblInOutData.Rows[intJ]["qty_small_unit"].ToString());
                                // The quantity is added as stored for every row type, so the sign
                                // of qty_small_unit decides whether a row adds or removes stock.
                                decTotalQtyOld += decFormulaQty;
                                if (intVoucherTypeID == (int)gVar.VoucherType.Purchase || intVoucherTypeID == (int)gVar.VoucherType.PurchaseReturn)
                                {
                                    decFormulaAmount = gFun.MyRound(decimal.Parse(dtblInOutData.Rows[intJ]["amount_new"].ToString()), gVar.SysPara.AmountDP);

                                    if (gVar.SysPara.EnabledShippingInPurchasing)
                                    {
                                        decimal decFormulaAmountShip = gFun.MyRound(decimal.Parse(dtblInOutData.Rows[intJ]["amount_freight_new"].ToString()), gVar.SysPara.AmountDP);
                                        decFormulaAmount += decFormulaAmountShip;
                                    }
                                    decTotalAmountOld += decFormulaAmount;

                                    // The balance is read from the previous table row's scratch
                                    // column, which may belong to another goods or may not have
                                    // been written in this call.
                                    if (intJ > 0)
                                    {
                                        decBalanceQtyOld = decimal.Parse(dtblInOutData.Rows[intJ - 1]["balance_qty"].ToString());
                                    }
                                    else
                                    {
                                        decBalanceQtyOld = 0;
                                    }
                                    // After a negative balance the running totals are not trusted,
                                    // so the average restarts from this purchase's own unit price.
                                    // For example, amount 30 and quantity 3 give 10, and Math.Abs
                                    // also makes a return positive.
                                    if (decBalanceQtyOld < 0 || decTotalQtyOld < 0)
                                    {
                                        decAvgUnitCostSU = gFun.MyRound(Math.Abs(decFormulaAmount / decFormulaQty), gVar.SysPara.PriceDP);
                                    }
                                    else if (decTotalQtyOld != 0)
                                    {
                                        // Otherwise the running average is total amount over total
                                        // quantity, rounded to PriceDP. A total quantity of 0
                                        // leaves the previous average unchanged.
                                        decAvgUnitCostSU = Math.Abs(gFun.MyRound(decTotalAmountOld / decTotalQtyOld, gVar.SysPara.PriceDP));
                                    }
                                }
                                else
                                {
                                    // Outgoing and other non-purchase rows change the running
                                    // value at the current average, so the average itself stays
                                    // the same. For example, -2 units at 6 subtract 12.
                                    decFormulaAmount = decAvgUnitCostSU * decFormulaQty;
                                    decTotalAmountOld += decFormulaAmount;
                                }

                                // Stores the running quantity in the scratch column so the next
                                // purchase row can check whether the balance went negative.
                                dtblInOutData.Rows[intJ]["balance_qty"] = decTotalQtyOld;

                                // The walk ends at this purchase row itself, so rows after it with
                                // the same timestamp are not counted.
                                if (int.Parse(dtblInOutData.Rows[intJ]["row_id"].ToString()) == intRowIDOfStockIO)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            if (blnFound2)
                            {
                                break;
                            }
                        }
                    }

                    // A zero or negative result falls back to the catalogue purchase price.
                    if (decAvgUnitCostSU <= 0)
                    {
                        decAvgUnitCostSU = await GetLatestPurchasePrice(strGoodsID, tran);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return decAvgUnitCostSU;
        }

        /// <summary>
        /// Returns the goods' average unit cost as of strVoucherDate, per small unit, or per large
        /// unit when blnIsUsingSmallUnit is false. It uses its own connection, not a caller's
        /// transaction. intRowIDOfStockIO is not used in the body. Returns 0 when the recalculation
        /// fails or on error.
        /// </summary>
        public static async Task<decimal> GetAvgUnitCost(string strGoodsID, string strVoucherDate, int intRowIDOfStockIO = -1, bool blnIsUsingSmallUnit = true,
            decimal decUnitConversionRate = 1)
        {
            decimal decAvgUnitCost;
            decAvgUnitCost = 0;
            bool blnFound = false;
            try
            {
                string sql;
                sql = "select avg_unit_cost_su,need_update_purchase_avg_cost from stock_io " +
                    "where owner_id=" + gVar.gstrOwnerID + " and goods_id=@goods_id" +
                    " and voucher_type_id =" + (int)gVar.VoucherType.Purchase + " and voucher_date<=@voucher_date" +
                    " order by voucher_date desc  limit 0,1";

                // This connection is opened here and disposed at the end of the using block. It is
                // also passed to CaculateAllCost, which starts and ends its own transaction on it.
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                        cmd.Parameters.AddWithValue("@voucher_date", strVoucherDate);
                        // The reader is closed by this using block before CaculateAllCost runs on
                        // the same connection, because a MySqlConnector connection can have only
                        // one open reader at a time.
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                if (await dr.ReadAsync())
                                {
                                    if (int.Parse(dr["need_update_purchase_avg_cost"].ToString()) == 0)
                                    {
                                        decAvgUnitCost = gFun.MyRound(decimal.Parse(dr["avg_unit_cost_su"].ToString()), gVar.SysPara.UnitCostDP);
                                        blnFound = true;
                                    }
                                }
                            }
                        }
                    }

                    // If no settled purchase cost was taken from the reader, the cost is
                    // recomputed for this single goods before it is read again.
                    if (!blnFound)
                    {
                        // intMsg -1 and null controls mean no progress is shown. "(id)" is rebuilt
                        // by BuildIDList inside, so a non-numeric goods ID makes the call return
                        // false, and this method then returns 0.
                        if (await CaculateAllCost(-1, null, true, "(" + strGoodsID + ")", null, conn))
                        {
                            // After the recalculation, the latest row of any voucher type at or
                            // before the date supplies the cost, because outgoing rows carry the
                            // average too.
                            sql = "select avg_unit_cost_su from stock_io " +
                            "where owner_id=" + gVar.gstrOwnerID + " and goods_id=@goods_id" +
                             " and voucher_date<=@voucher_date order by voucher_date desc  limit 0,1";
                            string dryConn = await MySqlUtil.GetSingleValueAsync(sql, null, conn,
                                new MySqlParameter("@goods_id", strGoodsID), new MySqlParameter("@voucher_date", strVoucherDate));
                            if (dryConn != null && dryConn.Length > 0)
                            {
                                decAvgUnitCost = gFun.MyRound(decimal.Parse(dryConn), gVar.SysPara.UnitCostDP);
                                blnFound = true;
                            }
                            else
                            {
                                // With no stock_io row at or before the date, the initial unit
                                // cost is used, then the catalogue purchase price if that is 0.
                                decAvgUnitCost = await GetInitUnitCost(strGoodsID, null, null);
                                if (decAvgUnitCost == 0)
                                {
                                    decAvgUnitCost = await GetLatestPurchasePrice(strGoodsID, null, conn);
                                }
                            }
                        }
                        else
                        {
                            return 0;
                        }
                    }
                }

                // Converts to the large unit. For example, 2.50 per small unit at a conversion
                // rate of 12 gives 30.00.
                if (!blnIsUsingSmallUnit)
                {
                    decAvgUnitCost = gFun.MyRound(decAvgUnitCost * decUnitConversionRate, gVar.SysPara.UnitCostDP);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return decAvgUnitCost;
        }

        /// <summary>
        /// For a new voucher every line with a goods ID affects cost, so all of them are returned.
        /// A goods on several lines appears more than once, which an IN list accepts.
        /// </summary>
        public static List<string> GetAllGoodsIDForAdd(ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            string strGoodsID;
            List<string> colGoodsChange = new List<string>();
            try
            {
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    strGoodsID = mcolGoodsChose[intI].GoodsID;
                    if (strGoodsID != null)
                    {
                        colGoodsChange.Add(strGoodsID);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return colGoodsChange;
        }

        /// <summary>
        /// Lists the goods whose cost history is affected by editing a voucher without changing its
        /// date. These are removed lines that had been saved (they have a DetailID), newly added
        /// lines, and existing lines whose quantity, unit, taxed price (Purchase and PurchaseReturn
        /// only) or freight (only with shipping enabled) differs from the original. A parse failure
        /// ends in the catch, and the goods collected so far are returned.
        /// </summary>
        public static List<string> GetAllGoodsIDEdit(int intVoucherTypeID, ObservableCollection<GoodsChoseClass> mcolGoodsChose, ObservableCollection<GoodsChoseClass> mcolGoodsRemove
            , ObservableCollection<GoodsChoseClass> mcolGoodsOriginal)
        {
            string strGoodsID;
            string strDetailID;
            int intI;
            int intJ;
            string strOldGoodsID;
            bool blnIsPriceChanged = false;
            bool blnIsPriceFreightChanged = false;

            List<string> colGoodsChange = new List<string>();
            try
            {
                // Removed lines without a DetailID were never saved, so they have no stock_io rows
                // to recalculate.
                for (intI = 0; intI < mcolGoodsRemove.Count; intI++)
                {
                    strGoodsID = mcolGoodsRemove[intI].GoodsID;
                    strDetailID = mcolGoodsRemove[intI].DetailID;
                    if (strGoodsID != null && strDetailID != null)
                    {
                        colGoodsChange.Add(strGoodsID);
                    }
                }

                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        strGoodsID = mcolGoodsChose[intI].GoodsID;
                        int intGoodsID = int.Parse(strGoodsID);

                        // An existing line is compared with each original line that has the same
                        // goods ID. It is added at the first one that differs, so a goods that
                        // appears twice in the original can match either line.
                        if (mcolGoodsChose[intI].IsNewAdded)
                        {
                            colGoodsChange.Add(strGoodsID);
                        }
                        else
                        {
                            for (intJ = 0; intJ < mcolGoodsOriginal.Count; intJ++)
                            {
                                strOldGoodsID = mcolGoodsOriginal[intJ].GoodsID;

                                if (intGoodsID == int.Parse(strOldGoodsID))
                                {
                                    // Freight is compared only when shipping-in-purchasing is on.
                                    // A null new freight counts as unchanged.
                                    if (gVar.SysPara.EnabledShippingInPurchasing)
                                    {
                                        if (mcolGoodsChose[intI].UnitPriceFreight != null && decimal.Parse(mcolGoodsChose[intI].UnitPriceFreight) != decimal.Parse(mcolGoodsOriginal[intJ].UnitPriceFreight))
                                        {
                                            blnIsPriceFreightChanged = true;
                                        }
                                    }
                                    else
                                    {
                                        blnIsPriceFreightChanged = false;
                                    }

                                    // Price affects cost only on purchase-type vouchers. For other
                                    // types only quantity and unit changes count.
                                    if (intVoucherTypeID == (int)gVar.VoucherType.Purchase || intVoucherTypeID == (int)gVar.VoucherType.PurchaseReturn)
                                    {
                                        if (mcolGoodsChose[intI].TaxedPrice != null && decimal.Parse(mcolGoodsChose[intI].TaxedPrice) != decimal.Parse(mcolGoodsOriginal[intJ].TaxedPrice))
                                        {
                                            blnIsPriceChanged = true;
                                        }
                                        else
                                        {
                                            blnIsPriceChanged = false;
                                        }
                                    }
                                    else
                                    {
                                        blnIsPriceChanged = false;
                                    }

                                    // A unit change counts even when the quantity is the same,
                                    // because the small-unit quantity depends on the unit.
                                    if ((decimal.Parse(mcolGoodsChose[intI].QTY) != decimal.Parse(mcolGoodsOriginal[intJ].QTY)
                                        || int.Parse(mcolGoodsChose[intI].UnitID) != int.Parse(mcolGoodsOriginal[intJ].UnitID))
                                        || blnIsPriceChanged || blnIsPriceFreightChanged)
                                    {
                                        colGoodsChange.Add(mcolGoodsChose[intI].GoodsID);
                                        break;
                                    }
                                }//same goods
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return colGoodsChange;
        }

        /// <summary>
        /// When the voucher's date or currency changes, every line moves or changes value, so all
        /// current goods and all saved removed lines are returned without comparison.
        /// </summary>
        public static List<string> GetAllGoodsIDDateChanged(ObservableCollection<GoodsChoseClass> mcolGoodsChose, ObservableCollection<GoodsChoseClass> mcolGoodsRemove)
        {
            string strGoodsID;
            int intI;
            List<string> colGoodsChange = new List<string>();
            try
            {
                for (intI = 0; intI < mcolGoodsRemove.Count; intI++)
                {
                    if (mcolGoodsRemove[intI].GoodsID != null && mcolGoodsRemove[intI].DetailID != null)
                    {
                        strGoodsID = mcolGoodsRemove[intI].GoodsID;
                        colGoodsChange.Add(strGoodsID);
                    }
                }

                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        strGoodsID = mcolGoodsChose[intI].GoodsID;
                        colGoodsChange.Add(strGoodsID);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            return colGoodsChange;
        }

        /// <summary>
        /// Works out which goods a saved voucher affects and flags their stock_io rows from the
        /// relevant date through UpdateFlagAfterDateWhenSave, inside the caller's transaction. Only
        /// the ADD and EDIT operation types do any work. Other types return true at once. Returns
        /// false on a failed update or an exception.
        /// </summary>
        public static async Task<bool> UpdateFlagWhenSave(MySqlTransaction tran, int intVoucherTypeID, string strVoucherID, string strVoucherDate, string strOldDate,
            int intOpType, ObservableCollection<GoodsChoseClass> mcolGoodsChose, ObservableCollection<GoodsChoseClass> mcolGoodsRemove, ObservableCollection<GoodsChoseClass> mcolGoodsOriginal
            , int intOldCurrencyID = -1, int intNewCurrencyID = -1)
        {
            string sql;
            bool success = true;
            bool blnNeedUpdateFlag = true;
            string strAllGoodsIDs = "";
            List<string> colGoodsChange = null;
            try
            {
                switch (intOpType)
                {
                    case (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD:
                        colGoodsChange = GetAllGoodsIDForAdd(mcolGoodsChose);
                        break;
                    case (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT:
                        // The dates are compared as strings to detect a change. When both are
                        // parsed, the earlier of the old and new dates is used as the start, so
                        // rows between them are flagged as well. For example, moving a voucher
                        // later flags from its old date.
                        if (strOldDate != strVoucherDate || intOldCurrencyID != intNewCurrencyID)
                        {
                            DateTime dt1 = gFun.StrToDateTime(strOldDate);
                            DateTime dt2 = gFun.StrToDateTime(strVoucherDate);
                            if (dt1 < dt2)
                            {
                                strVoucherDate = strOldDate;
                            }
                            colGoodsChange = GetAllGoodsIDDateChanged(mcolGoodsChose, mcolGoodsRemove);
                        }
                        else
                        {
                            colGoodsChange = GetAllGoodsIDEdit(intVoucherTypeID, mcolGoodsChose, mcolGoodsRemove, mcolGoodsOriginal);
                        }
                        break;
                    default:
                        return true;
                }

                if (colGoodsChange == null || colGoodsChange.Count <= 0)
                {
                    return true;
                }

                // Joins the collected IDs and normalises them. A non-numeric ID throws in
                // BuildIDList, and the catch returns false.
                for (int intI = 0; intI < colGoodsChange.Count; intI++)
                {
                    if (intI > 0)
                    {
                        strAllGoodsIDs += ",";
                    }
                    strAllGoodsIDs += colGoodsChange[intI];
                }
                strAllGoodsIDs = BuildIDList("(" + strAllGoodsIDs + ")");
                

                // Transfer vouchers are checked for any row of these goods on or after the date.
                if (intVoucherTypeID == (int)gVar.VoucherType.Transfer)//调拨单
                {
                    sql = "select row_id from stock_io where goods_id in " + strAllGoodsIDs + " and voucher_date>=" + gFun.SngQuote(strVoucherDate);
                    if (strVoucherID != null)
                    {
                        // With a voucher ID, the check skips rows that are of the Transfer type or
                        // belong to this voucher ID. The parameter is still passed when the ID is
                        // null.
                        sql += " and (voucher_type_id!=" + (int)gVar.VoucherType.Transfer + " and voucher_id!=@voucher_id)";
                    }
                    sql += " limit 0,1";

                    // When such later rows exist, the flags on this transfer voucher's own rows
                    // are cleared first, and a negative count returns false. blnNeedUpdateFlag is
                    // then set back to true, so the date-range flagging below still runs.
                    if (await MySqlUtil.ExistsAsync(sql, tran, null, new MySqlParameter("@voucher_id", strVoucherID)))
                    {
                        blnNeedUpdateFlag = false;
                        // Only ADD and EDIT reach this point, so this condition holds whenever it
                        // is checked.
                        if (intOpType != (int)gVar.ENUM_OP_TYPE.OP_TYPE_DELETE)
                        {
                            sql = "update stock_io set need_update_purchase_avg_cost=0,need_update_cost_after_now=0,is_new=0 " +
                         " where owner_id=" + gVar.gstrOwnerID + " and voucher_type_id=" + (int)gVar.VoucherType.Transfer + " and voucher_id=@voucher_id";

                            if (await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null, new MySqlParameter("@voucher_id", strVoucherID)) < 0)
                            {
                                return false;
                            }
                            blnNeedUpdateFlag = true;
                        }
                    }
                }
                
                // The goods' rows on or after the chosen date are flagged, and outgoing rows get
                // is_new so that CaculateAllCost picks them up.
                if (blnNeedUpdateFlag)
                {
                    success = await UpdateFlagAfterDateWhenSave(tran, strAllGoodsIDs, strVoucherDate, intVoucherTypeID, strVoucherID);
                }
            }
            catch (Exception e)
            {
                success = false;
                MessageBox.Show(e.Message);
            }
            return success;
        }
    }
}
