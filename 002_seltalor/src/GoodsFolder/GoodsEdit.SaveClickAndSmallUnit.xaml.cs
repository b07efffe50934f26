/*
 * Saves a goods record from the edit form. btnSave_Click first checks the name, units, conversion
 * rate and purchase currency. It then opens one MySQL connection and transaction and runs either
 * the single-spec path (goods row, detail text, picture, initial stock) or the multi-spec path. It
 * commits only when every step reports success and rolls back on any failed step or exception.
 * SaveInitDataMSpec writes per-warehouse initial-stock rows for multi-spec goods in batches of up
 * to 500 statements and recomputes each goods' summed initial quantity, average unit cost and
 * amount. After a successful save, shared gVar refresh flags are raised and the form is either
 * cleared for the next entry (mintOpType 1) or reloaded from the database (mintOpType 2).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySqlConnector;
using seltalor.Util;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsEdit.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsEdit : UserControl
    {
        /// <summary>
        /// Writes initial-stock rows to goods_initial for every spec in mlstSpecSource and
        /// refreshes the summary columns on goods, all inside the caller's transaction; it never
        /// commits or rolls back itself. Returns true only when every validation passes and every
        /// executed batch succeeds; on an exception it shows the message and returns false.
        /// </summary>
        private async Task<bool> SaveInitDataMSpec(MySqlTransaction tran, DataTable dtblAllGoods)
        {
            string strBatchNo = "";
            string strBatchID = "";
            string strGoodsID = "";

            // Comma-separated goods ids built from dtblAllGoods, e.g. rows with ids 5 and 9 give
            // "5,9", used to preload batch numbers in one call.
            string strAllGoodsID = "";
            // Set to 1 only when both the system batch option and this form's checkbox are on; it
            // gates batch-number validation, batch lookup and whether updates touch batch_id.
            int intEnableBatchNo = 0;

            decimal decTotalQTY = 0;
            decimal decAvgUnitCost = 0;
            decimal decTotalAmount = 0;

            string strQty = "0";
            string strUnitCost = "0";
            string strAmount = "0";

            bool success = false;

            int intCountInsert = 0;
            int intCountUpdate = 0;
            int intCountUpdateGoods = 0;

            string strSqlInsert = "";
            string strSqlUpdate = "";
            string strSqlDelete = "";
            string strSqlUpdateGoods = "";

            // Multi-row insert header; each new visible row appends one value tuple, and
            // initial_qty and initial_qty_small_unit both receive the same strQty.
            string strHeadInsert = "insert into goods_initial(owner_id,goods_id,warehouse_id,initial_qty,initial_qty_small_unit,initial_unit_cost,initial_amount,batch_id) values ";

            List<MySqlParameter> lstInsertParams = new List<MySqlParameter>();
            List<MySqlParameter> lstUpdateParams = new List<MySqlParameter>();
            // Shared counter that gives each warehouse parameter a unique name (@warehouse_id1,
            // @warehouse_id2, ...); it is not reset when a batch is flushed, so names never repeat
            // across the insert and update lists.
            int intParamNo = 0;

            try
            {
                // Batch numbers for all goods are loaded only when the system option and the form
                // checkbox are both enabled.
                if (gVar.SysPara.EnabledBatchNo)
                {
                    if (chkEnableBatchNo.IsChecked == true)
                    {
                        intEnableBatchNo = 1;
                        for (int intG = 0; intG < dtblAllGoods.Rows.Count; intG++)
                        {
                            if (strAllGoodsID.Length > 0)
                            {
                                strAllGoodsID += ",";
                            }
                            strAllGoodsID += dtblAllGoods.Rows[intG]["goods_id"].ToString();
                        }

                        await sysFun.GetDataTableAllBatchNo(strAllGoodsID);
                    }
                }

                // One pass per spec entry; each entry maps to one goods row, so the quantity and
                // amount totals restart for every entry.
                for (int intG = 0; intG < mlstSpecSource.Count; intG++)
                {
                    decTotalQTY = 0;
                    decTotalAmount = 0;

                    // The goods id is resolved from dtblAllGoods by the spec's goods code and is
                    // then spliced into the SQL text for this spec.
                    strGoodsID = GetGoodsIDFromDataTable(dtblAllGoods, mlstSpecSource[intG].GoodsCode);

                    for (int intI = 0; intI < mlstSpecSource[intG].colInitial.Count; intI++)
                    {
                        // Visible initial rows are inserted or updated; hidden rows that already
                        // exist in the table are queued for deletion instead.
                        if (mlstSpecSource[intG].colInitial[intI].IsVisible)
                        {
                            // Rows without a warehouse are skipped entirely: nothing is written
                            // for them and they add nothing to the goods totals.
                            if (mlstSpecSource[intG].colInitial[intI].WarehouseID == null)
                            {
                                //不需要验证仓库 20160801
                                continue;
                            }

                            if (intEnableBatchNo == 1)
                            {
                                // With batch tracking on, an empty batch number aborts the whole
                                // save; the message ends with the 1-based row number intI + 1.
                                strBatchNo = mlstSpecSource[intG].colInitial[intI].BatchNo;
                                if (strBatchNo == null || strBatchNo.Length <= 0)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("10691") + "\n" + gFun.ReadTextFromLanguage("30089") + (intI + 1).ToString());

                                    return false;
                                }

                                // The expiration date is checked only when the system expiration
                                // option is on, using the formatted date string.
                                if (gVar.SysPara.EnabledExpirationDate == true)
                                {
                                    string strExp = gFun.FormatDate(mlstSpecSource[intG].colInitial[intI].ExpirationDate);
                                    string strDispDate = mlstSpecSource[intG].colInitial[intI].DisplayedExpirationDate;
                                    if (strExp == null || strExp.Length <= 0)
                                    {
                                        MessageBox.Show(gFun.ReadTextFromLanguage("11688") + "\n" + gFun.ReadTextFromLanguage("10130") + (intI + 1).ToString());
                                        return false;
                                    }
                                }

                                string strGoodsIDTemp = strGoodsID;
                                Int32 intGoodsID = Int32.Parse(strGoodsIDTemp);
                                string strExpirationDate = gFun.FormatDate(mlstSpecSource[intG].colInitial[intI].ExpirationDate);
                                // Looks up or creates the batch inside the same transaction so a
                                // rollback also discards new batches; a null id aborts the save.
                                strBatchID = await sysFun.GetOrCreateBatchId(tran, strGoodsID, strBatchNo, true, strExpirationDate, mlstSpecSource[intG].colInitial[intI].DisplayedExpirationDate);
                                if (strBatchID == null)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                // "-1" is written as batch_id whenever batch numbers are off.
                                strBatchID = "-1";
                            }

                            // Blank quantity, cost and amount become "0"; other values are parsed
                            // and rounded to the configured QtyDP, PriceDP and AmountDP places,
                            // and non-numeric text throws into the outer catch, returning false.
                            if (mlstSpecSource[intG].colInitial[intI].InitialQty == null || mlstSpecSource[intG].colInitial[intI].InitialQty.Length <= 0)
                            {
                                strQty = "0";
                            }
                            else
                            {
                                strQty = gFun.MyRound(decimal.Parse(mlstSpecSource[intG].colInitial[intI].InitialQty), gVar.SysPara.QtyDP).ToString();
                            }

                            if (mlstSpecSource[intG].colInitial[intI].UnitCost == null || mlstSpecSource[intG].colInitial[intI].UnitCost.Length <= 0)
                            {
                                strUnitCost = "0";
                            }
                            else
                            {
                                strUnitCost = gFun.MyRound(decimal.Parse(mlstSpecSource[intG].colInitial[intI].UnitCost), gVar.SysPara.PriceDP).ToString();
                            }

                            if (mlstSpecSource[intG].colInitial[intI].Amount == null || mlstSpecSource[intG].colInitial[intI].Amount.Length <= 0)
                            {
                                strAmount = "0";
                            }
                            else
                            {
                                strAmount = gFun.MyRound(decimal.Parse(mlstSpecSource[intG].colInitial[intI].Amount), gVar.SysPara.AmountDP).ToString();
                            }

                            // The numbers are passed through gFun.StandardSQLNumber because they
                            // are spliced straight into the SQL text rather than sent as
                            // parameters.
                            strQty = gFun.StandardSQLNumber(strQty);
                            strUnitCost = gFun.StandardSQLNumber(strUnitCost);
                            strAmount = gFun.StandardSQLNumber(strAmount);

                            // Only the warehouse id travels as a parameter; the counter advances
                            // once per saved row, whichever statement it joins.
                            intParamNo++;
                            string strWarehouseParam = "@warehouse_id" + intParamNo.ToString();

                            // RowID <= 0 marks a row that is not yet in goods_initial, so it
                            // becomes an insert tuple; otherwise it is updated by row_id.
                            if (mlstSpecSource[intG].colInitial[intI].RowID <= 0)
                            {
                                intCountInsert++;
                                if (strSqlInsert.Length <= 0)
                                {
                                    strSqlInsert = strHeadInsert;
                                }
                                else
                                {
                                    strSqlInsert += ",";
                                }

                                lstInsertParams.Add(new MySqlParameter(strWarehouseParam, mlstSpecSource[intG].colInitial[intI].WarehouseID));
                                strSqlInsert += "(" + gVar.gstrOwnerID + "," + strGoodsID + "," + strWarehouseParam +
                                    "," + strQty + "," + strQty + "," + strUnitCost + "," + strAmount + "," + strBatchID + ")";

                                // Flushes every 500 tuples; the affected-row count must equal the
                                // tuple count (500 rows must report 500), otherwise the save
                                // fails. The SQL, counter and parameter list are then reset for
                                // the next batch.
                                if (intCountInsert >= 500)
                                {
                                    int intRet = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null, lstInsertParams.ToArray());
                                    if (intRet != intCountInsert)
                                    {
                                        return false;
                                    }

                                    intCountInsert = 0;
                                    strSqlInsert = "";
                                    lstInsertParams.Clear();
                                }
                            }
                            else
                            {
                                // Updates are joined with ";" and sent as one multi-statement
                                // command together with their parameter list.
                                intCountUpdate++;
                                if (strSqlUpdate.Length > 0)
                                {
                                    strSqlUpdate += ";";
                                }

                                lstUpdateParams.Add(new MySqlParameter(strWarehouseParam, mlstSpecSource[intG].colInitial[intI].WarehouseID));
                                strSqlUpdate = strSqlUpdate + "update goods_initial set  warehouse_id=" + strWarehouseParam +
                                    ", initial_qty=" + strQty +
                                    ", initial_qty_small_unit=" + strQty + ", initial_unit_cost=" + strUnitCost +
                                    ", initial_amount=" + strAmount;

                                // batch_id is only rewritten when batch numbers are enabled, so
                                // with batches off an existing row keeps its stored batch.
                                if (intEnableBatchNo == 1)
                                {
                                    strSqlUpdate += ",batch_id=" + strBatchID;
                                }

                                strSqlUpdate = strSqlUpdate + " where owner_id=" + gVar.gstrOwnerID + " and row_id=" + mlstSpecSource[intG].colInitial[intI].RowID.ToString()
                                    + " and goods_id=" + strGoodsID;
                                // Update batches also flush at 500, but here only a negative
                                // result counts as failure, unlike the exact count required for
                                // inserts.
                                if (intCountUpdate >= 500)
                                {
                                    int intRet = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran, null, lstUpdateParams.ToArray());
                                    if (intRet < 0)
                                    {
                                        return false;
                                    }

                                    intCountUpdate = 0;
                                    strSqlUpdate = "";
                                    lstUpdateParams.Clear();
                                }
                            }

                            // Totals are summed from the raw entered text, not from the rounded
                            // strQty and strAmount; a null value counts as 0.
                            decTotalQTY += decimal.Parse(mlstSpecSource[intG].colInitial[intI].InitialQty ?? "0");
                            decTotalAmount += decimal.Parse(mlstSpecSource[intG].colInitial[intI].Amount ?? "0");
                        }
                        else
                        {
                            // Hidden rows that were never saved need no SQL; saved ones get a
                            // delete scoped by owner, goods and row_id.
                            if (mlstSpecSource[intG].colInitial[intI].RowID <= 0)
                            {
                                continue;
                            }

                            if (strSqlDelete.Length > 0)
                            {
                                strSqlDelete += ";";
                            }

                            strSqlDelete = strSqlDelete + "delete from goods_initial  where owner_id=" + gVar.gstrOwnerID +
                                 " and goods_id=" + strGoodsID + " and row_id=" + mlstSpecSource[intG].colInitial[intI].RowID.ToString();
                        }
                    }

                    // Average unit cost is total amount divided by total quantity, e.g. 25 / 10 =
                    // 2.5; a zero total quantity gives 0 rather than dividing by zero.
                    if (decTotalQTY != 0)
                    {
                        decAvgUnitCost = decTotalAmount / decTotalQTY;
                    }
                    else
                    {
                        decAvgUnitCost = 0;
                    }

                    // One summary update per spec entry, flushed in groups of 500 like the row
                    // statements.
                    intCountUpdateGoods++;
                    if (strSqlUpdateGoods.Length > 0)
                    {
                        strSqlUpdateGoods += ";";
                    }

                    strSqlUpdateGoods = strSqlUpdateGoods + "update goods set initial_qty=" + gFun.StandardSQLNumber(decTotalQTY.ToString()) +
                        ",initial_unit_cost=" + gFun.StandardSQLNumber(decAvgUnitCost.ToString()) +
                        ",initial_amount=" + gFun.StandardSQLNumber(decTotalAmount.ToString()) + " where goods_id=" + strGoodsID;
                    if (intCountUpdateGoods >= 500)
                    {
                        int intRet = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdateGoods, tran);
                        if (intRet < 0)
                        {
                            return false;
                        }

                        intCountUpdateGoods = 0;
                        strSqlUpdateGoods = "";
                    }
                }

                // Remaining partial batches run after the loop in a fixed order: inserts, updates,
                // deletes, then goods summaries. Here a final insert batch fails only on a
                // negative result.
                if (strSqlInsert.Length > 0)
                {
                    int intRet = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null, lstInsertParams.ToArray());
                    if (intRet < 0)
                    {
                        return false;
                    }
                }

                if (strSqlUpdate.Length > 0)
                {
                    int intRet = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran, null, lstUpdateParams.ToArray());
                    if (intRet < 0)
                    {
                        return false;
                    }
                }

                if (strSqlDelete.Length > 0)
                {
                    int intRet = await MySqlUtil.ExecuteNonQueryAsync(strSqlDelete, tran);
                    if (intRet < 0)
                    {
                        return false;
                    }
                }

                //处理更新商品信息中的汇总期初数据
                if (strSqlUpdateGoods.Length > 0)
                {
                    int intRet = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdateGoods, tran);
                    if (intRet < 0)
                    {
                        return false;
                    }
                }

                // Reached only when every batch has run without a failure return.
                success = true;
            }
            catch (Exception e)
            {
                // Exceptions are shown to the user and leave success false, so the caller sees a
                // failed save.
                MessageBox.Show(e.Message);
            }

            return success;
        }

        /// <summary>
        /// Save button handler (async void). It validates the form, runs the single- or multi-spec
        /// save in one transaction, and on success refreshes shared state and the form. Every
        /// exception ends up in the outer catch as a message box, so nothing escapes the handler.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string strLargeUnitID = "-1";
            string strConversionRate = "1";
            string strBrandID = "-1";
            string strGoodsDetail = "";

            string sqlST = "";

            byte[] imagebyte_org = null;
            byte[] imagebyte_thu = null;
            FileStream oFS = null;
            System.Drawing.Image oImgFromFile = null;

            int intEnableBatchNo = 0;
            int intEnableDualUnits = 0;

            string strGoodsName;
            string strModel;
            string strSmallUnitID;

            string strCustomPropery1;
            string strCustomPropery2;
            string strCustomPropery3;
            string strCustomPropery4;
            string strCustomPropery5;

            string strGoodsID;

            bool success = false;

            try
            {
                // The wait cursor and the disabled button block a second click while the save is
                // running; the finally block restores both on every exit path, including early
                // returns.
                Mouse.OverrideCursor = Cursors.Wait;
                btnSave.IsEnabled = false;

                // For an expired online trial adding new goods, the limit is checked against 1 for
                // single spec or against the number of specs for multi spec, and the save stops if
                // the limit would be exceeded.
                if (gVar.gblnIsUsingOnlineTrial == true && gVar.gblnHasExpired == true && mintOpType == 1)
                {
                    //在线试用时，超出权限所能添加的新商品数量时，不允许修改。
                    if (rdoSingleSpec.IsChecked == true)
                    {
                        if (await sysFun.IsOverRestrictedQtyOfGoods(1, true))
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (await sysFun.IsOverRestrictedQtyOfGoods(mlstSpecSource.Count, true))
                        {
                            return;
                        }
                    }
                }

                //strGoodsName不允许使用分隔符，主要是有的单据，比如apply_stock之前的版本使用的组合显示字段中是使用竖线分隔的。
                //将strGoodsName修改为允许使用分隔符，只是同时将组合显示字段，改为使用：分隔
                strGoodsName = txtGoodsName.Text.Trim().ToString();
                // A goods name is required; the text is trimmed first, so whitespace alone counts
                // as empty.
                if (strGoodsName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30066"));
                    return;
                }

                strModel = txtModel.Text.Trim().ToString();

                // Brand is optional; a blank brand leaves strBrandID at "-1".
                if (cboBrand.Text.Trim().Length > 0)
                {
                    strBrandID = await GetBrandID(cboBrand);
                }

                // A small unit is required before its id is resolved through GetUnitID.
                if (cboSmallUnit.Text.Trim().ToString().Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30067"));
                    return;
                }

                strSmallUnitID = await GetUnitID(cboSmallUnit);
                // With dual units on, the large unit and rate are required, the rate must be
                // non-zero, and the two unit ids must differ. Otherwise the defaults "-1" and "1"
                // are kept. A non-numeric rate throws into the outer catch.
                if (chkEnabledDualUnits.IsChecked == true)
                {
                    if (cboLargeUnit.Text.Trim().Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30068"));
                        return;
                    }

                    if (txtConversionRate.Text.Trim().Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30069"));
                        return;
                    }

                    strLargeUnitID = await GetUnitID(cboLargeUnit);
                    strConversionRate = txtConversionRate.Text.Trim();

                    if (decimal.Parse(strConversionRate) == 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30070"));
                        return;
                    }

                    intEnableDualUnits = 1;

                    if (string.Compare(strSmallUnitID, strLargeUnitID) == 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30071"));
                        return;
                    }
                }

                // Checkbox states are converted to 0/1 flags for the save methods.
                int intNeedTrackInventory;

                if (chkTrackInventory.IsChecked == true)
                {
                    intNeedTrackInventory = 1;
                }
                else
                {
                    intNeedTrackInventory = 0;
                }

                if (chkEnableBatchNo.IsChecked == true)
                {
                    intEnableBatchNo = 1;
                }
                else
                {
                    intEnableBatchNo = 0;
                }

                // Purchase currency defaults to the primary currency at rate 1; it is only
                // overridden when multi-currency purchasing is enabled and the user can view cost.
                int intCurrrencyIDPurchase = gVar.PrimaryCurrency.CurrencyID;
                decimal decExRatePurchase = 1;
                if (gVar.SysPara.EnableMCurrencyPurchase && sysFun.CanViewCost())
                {
                    bool blnNeedCheck = true;
                    // A single-spec goods with a blank purchase price skips the currency check;
                    // the multi-spec path is always checked.
                    if (rdoSingleSpec.IsChecked == true && txtPurchasePriceSingleSpecSU.Text.Trim().Length <= 0)
                    {
                        blnNeedCheck = false;
                    }

                    if (blnNeedCheck)
                    {
                        if (cboCurrency.SelectedValue == null)
                        {
                            //不需要因为传入的是-1就默认为是本位币。因为这里需要对房东的所有用户开放，需要给出友好提示，并且强制换品种：20160311
                            MessageBox.Show(gFun.ReadTextFromLanguage("11379"));
                            cboCurrency.Focus();
                            return;
                        }

                        // Although named strPurchasePrice, this holds the exchange rate from
                        // txtExRate; it must be non-empty and pass gFun.IsDecimal before it is
                        // parsed.
                        intCurrrencyIDPurchase = int.Parse(cboCurrency.SelectedValue.ToString());
                        string strPurchasePrice = txtExRate.Text.Trim();
                        if (strPurchasePrice.Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11383"));
                            txtExRate.Focus();
                            return;
                        }

                        if (!gFun.IsDecimal(strPurchasePrice))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11404"));
                            txtExRate.Focus();
                            return;
                        }

                        decExRatePurchase = decimal.Parse(strPurchasePrice);
                    }
                }

                // The connection and transaction are disposed by using; each failure path below
                // also rolls back explicitly before returning.
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // The single-spec path saves the goods row, then the detail text, the
                            // picture and the initial stock, in that order, all in one
                            // transaction.
                            if (rdoSingleSpec.IsChecked == true)
                            {
                                strCustomPropery1 = txtCustomPropery1.Text.Trim();
                                strCustomPropery2 = txtCustomPropery2.Text.Trim();
                                strCustomPropery3 = txtCustomPropery3.Text.Trim();
                                strCustomPropery4 = txtCustomPropery4.Text.Trim();
                                strCustomPropery5 = txtCustomPropery5.Text.Trim();

                                success = await SaveSingleSpec(tran, strGoodsName, strModel, strBrandID, strCustomPropery1, strCustomPropery2,
                                    strCustomPropery3, strCustomPropery4, strCustomPropery5, intEnableBatchNo,
                                    strSmallUnitID, intEnableDualUnits, strLargeUnitID, strConversionRate,
                                    intCurrrencyIDPurchase, decExRatePurchase, intNeedTrackInventory);
                                if (!success)
                                {
                                    await tran.RollbackAsync();
                                    return;
                                }

                                // When adding, the new id comes from the last insert id, which
                                // depends on SaveSingleSpec's insert on this same transaction. Any
                                // other op type commits and returns with success still true, so
                                // the finally block still raises the refresh flags and calls
                                // ResetAfterSave.
                                if (mintOpType == 1)
                                {
                                    strGoodsID = await MySqlUtil.GetLastInsertIdAsync(tran);
                                }
                                else if (mintOpType == 2)
                                {
                                    strGoodsID = mstrCurGoodsID;
                                }
                                else
                                {
                                    await tran.CommitAsync();
                                    return;
                                }

                                //保存商品详情
                                strGoodsDetail = txtGoodsDetail.Text.Trim();

                                // goods_detail is upserted by hand: update if a row exists for the
                                // goods, otherwise insert, with the text passed as @detail.
                                sqlST = "select goods_id  from goods_detail where goods_id=" + strGoodsID;
                                if (await MySqlUtil.ExistsAsync(sqlST, tran))
                                {
                                    sqlST = "update goods_detail set detail=@detail where goods_id=" + strGoodsID;
                                }
                                else
                                {
                                    sqlST = "insert into goods_detail(goods_id,owner_id,detail) values(" + strGoodsID + "," + gVar.gstrOwnerID + ",@detail)";
                                }

                                int intRet = await MySqlUtil.ExecuteNonQueryAsync(sqlST, tran, null, new MySqlParameter("@detail", strGoodsDetail));
                                if (intRet < 0)
                                {
                                    success = false;
                                    await tran.RollbackAsync();
                                    return;
                                }

                                //保存图片信息
                                if (gVar.gLicense != null && gVar.gLicense.CanUseMultiProductPic == 1)
                                {
                                    //不管imgPic.Tag是否是空，都不处理。因为如果是空的话，表示允许有多个图片，就不能删除原始图片。并且这里也不保存单规格商品的图片信息，因为单规格商品的图片根保存在spec中的图片是一样的，这里保存会冗余。
                                }
                                else
                                {
                                    // A picture is saved when a file path is stored in imgPic.Tag
                                    // or the picture was removed. With a path, the file is loaded
                                    // and both original and thumbnail bytes are built; without
                                    // one, null arrays are passed. The last argument is always
                                    // true when adding and mblnAddNewPicSSpec when editing.
                                    if ((imgPic.Tag != null && imgPic.Tag.ToString().Length > 0) || mblnNeedToSavePicSingleSpec)
                                    {
                                        bool blnFileExist = true;
                                        if (imgPic.Tag != null && imgPic.Tag.ToString().Length > 0)
                                        {
                                            string strPathFile;
                                            int intWidth;
                                            int intHeight;

                                            strPathFile = imgPic.Tag.ToString();
                                            oImgFromFile = System.Drawing.Image.FromFile(strPathFile);
                                            intWidth = oImgFromFile.Width;
                                            intHeight = oImgFromFile.Height;
                                            imagebyte_org = gFun.GetPicData(oImgFromFile, strPathFile, true);  //原图

                                            imagebyte_thu = gFun.GetPicData(oImgFromFile, strPathFile, false);  //缩略图
                                        }
                                        else
                                        {
                                            blnFileExist = false;
                                            imagebyte_org = null;
                                            imagebyte_thu = null;
                                        }

                                        success = await SavePic(tran, mintOpType, strGoodsID, imagebyte_thu, imagebyte_org,
                                                                mintOpType == 1 ? true : mblnAddNewPicSSpec);
                                        if (!success)
                                        {
                                            await tran.RollbackAsync();
                                            return;
                                        }
                                    }
                                }

                                // Initial stock is written only when inventory tracking is on.
                                if (intNeedTrackInventory == 1)
                                {
                                    success = await SaveInitialDataSingleSpec(tran, strGoodsID, intEnableBatchNo);
                                    if (!success)
                                    {
                                        await tran.RollbackAsync();
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                // The multi-spec path delegates all of its writes to SaveMultiSpec
                                // within the same transaction.
                                success = await SaveMultiSpec(tran, strGoodsName, strModel, strBrandID, strSmallUnitID,
                                    intEnableDualUnits, strLargeUnitID, strConversionRate,
                                    intCurrrencyIDPurchase, decExRatePurchase, intNeedTrackInventory);
                                if (!success)
                                {
                                    await tran.RollbackAsync();
                                    return;
                                }
                            }

                            success = true;
                            // Commit happens only after every step above has succeeded.
                            await tran.CommitAsync();
                        }
                        catch
                        {
                            // Rolls back, then rethrows so the outer catch shows the message;
                            // success stays false, so the finally block skips the refresh logic.
                            success = false;
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
            finally
            {
                // Disposing the image releases the file loaded by Image.FromFile; this runs on
                // every exit, including early returns.
                if (oImgFromFile != null)
                {
                    oImgFromFile.Dispose();
                }

                if (oFS != null)
                {
                    oFS.Close();
                }

                // After a successful save, the pending-picture flag is cleared and the global
                // flags are set so goods lists and inventory views reload their data.
                if (success)
                {
                    mblnNeedToSavePicSingleSpec = false;
                    gVar.NeedRefreshGoods_Goods = true;
                    gVar.NeedRefresh_InventoryReport = true;
                    gVar.NeedRefresh_InventoryDetail = true;
                    gVar.NeedRefreshGoods_dtAllGoods = true;
                    ResetAfterSave();

                    // When adding, the form is cleared for the next entry. When editing single
                    // spec, the saved totals and purchase price become the new baseline and the
                    // initial data is reloaded. When editing multi spec, both spec lists are
                    // rebuilt from the database and CopySpecSource takes a fresh copy.
                    if (mintOpType == 1)
                    {
                        await ClearCtrlsAfterSave();
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }
                    else if (mintOpType == 2)
                    {
                        if (rdoSingleSpec.IsChecked == true)
                        {
                            mdecOldTotalInitQTY = mdecTotalInitQTY;
                            mdecOldTotalInitAmount = mdecTotalInitAmount;

                            if (txtPurchasePriceSingleSpecSU.Text.Length > 0)
                            {
                                mdecOldPurchasePrice = decimal.Parse(txtPurchasePriceSingleSpecSU.Text);
                            }

                            await LoadInitDataSSpec(mintOpType, mstrCurGoodsID, cboSmallUnit.Text);
                        }
                        else
                        {
                            mlstSpecSource.Clear();
                            mlstSpecSourceOldData.Clear();

                            await LoadMultiSpecsForEditFromDB(mstrCurGroupID, cboSmallUnit.Text);

                            await LoadInitialDataMultiSpec(mintOpType, mstrCurGroupID, cboSmallUnit.Text);
                            CopySpecSource();
                            SetCurrencyForPurchasePrice(mstrCurrencyCodeAndSymbolPurchae, mstrCurrencyCodePurchase, true);
                        }
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }
                }

                // Always runs, so the cursor and button are restored even after validation returns
                // or exceptions.
                Mouse.OverrideCursor = null;
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reports whether any purchase-type stock_io row exists for this owner and goods; limit
        /// 0,1 stops at the first match. The query runs outside any transaction, and on an
        /// exception it shows the message and returns false.
        /// </summary>
        private async Task<bool> ExistPurchaseData(string strGoodsID)
        {
            bool blnExist = false;

            try
            {
                string strSql;
                strSql = "select row_id from stock_io where owner_id=" + gVar.gstrOwnerID + " and voucher_type_id=" + (int)gVar.VoucherType.Purchase
                    + " and goods_id=" + strGoodsID + " limit 0,1";
                blnExist = await MySqlUtil.ExistsAsync(strSql);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnExist;
        }

        /// <summary>
        /// When editing single-spec goods as a user who can view cost, checks whether the purchase
        /// price differs from mdecOldPurchasePrice. If it does and no purchase records exist, it
        /// flags cost recalculation through CostClass with a list such as "(42)". A blank price,
        /// the multi-spec path and the add path all return true without writing anything.
        /// </summary>
        private async Task<bool> UpdateFlagOfCostWhenChangePurchasePriceForSingleSpec(MySqlTransaction tran)
        {
            bool success = false;
            string strPurchasePrice;
            string strGoodsIDs = "";

            try
            {
                if (mintOpType == 2 && gVar.gUser.CanViewCost()) //只在编辑商品时检查。
                {
                    if (rdoSingleSpec.IsChecked == true)
                    {
                        strPurchasePrice = txtPurchasePriceSingleSpecSU.Text.Trim();
                        if (strPurchasePrice.Length <= 0)
                        {
                            return true;
                        }

                        if (decimal.Parse(strPurchasePrice) != mdecOldPurchasePrice)
                        {
                            if (await ExistPurchaseData(mstrCurGoodsID) == false)
                            {
                                strGoodsIDs = "(" + mstrCurGoodsID + ")";
                                if (!await CostClass.UpdateFlagWhenChangeInitialData(tran, strGoodsIDs)) return false;
                            }
                        }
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
        /// Resets the entry fields after adding goods. For single spec it also fetches a new goods
        /// code, restores the placeholder picture and zeroes each initial row's quantity and cost.
        /// Both spec lists are emptied and the record count is reset to "0", while unit and
        /// category selections are left as they are.
        /// </summary>
        private async Task ClearCtrlsAfterSave()
        {
            txtGoodsName.Text = "";
            txtModel.Text = "";
            txtSingleSpec.Text = "";

            if (rdoSingleSpec.IsChecked == true)
            {
                txtGoodsCode.Text = await sysFun.GetNewGoodsCode();
                imgPic.Source = (System.Windows.Media.ImageSource)this.Resources["AddPic"];
                imgPic.Tag = null;
                imgRemovePic.Visibility = System.Windows.Visibility.Collapsed;
                for (int intI = 0; intI < mlstInitial.Count; intI++)
                {
                    mlstInitial[intI].InitialQty = "0";
                    mlstInitial[intI].UnitCost = "0";
                }
            }

            txtBarcode.Text = "";
            txtRemark.Text = "";
            txtCustomPropery1.Text = "";
            txtCustomPropery2.Text = "";
            txtCustomPropery3.Text = "";
            txtCustomPropery4.Text = "";
            txtCustomPropery5.Text = "";
            txtPurchasePriceSingleSpecSU.Text = "";

            txtRetailPrice.Text = "";
            txtWholesalePrice.Text = "";
            txtCustomPrice1.Text = "";
            txtCustomPrice2.Text = "";
            txtCustomPrice3.Text = "";
            txtCustomPrice4.Text = "";
            txtCustomPrice5.Text = "";
            txtLimitPrice.Text = "";

            txtPurchasePriceSUInPrimaryCurrency.Text = "";
            txtPurchasePriceLUInPrimaryCurrency.Text = "";

            txtPurchasePriceSingleSpecLU.Text = "";

            txtRetailPriceLU.Text = "";
            txtWholesalePriceLU.Text = "";
            txtCustomPrice1LU.Text = "";
            txtCustomPrice2LU.Text = "";
            txtCustomPrice3LU.Text = "";
            txtCustomPrice4LU.Text = "";
            txtCustomPrice5LU.Text = "";
            txtLimitPriceLU.Text = "";
            mlstSpecSource.Clear();
            mlstSpecSourceOldData.Clear();
            txtTotalRec.Text = "0";
        }

        /// <summary>
        /// Stores the chosen category in static fields, so the value is shared by every GoodsEdit
        /// instance rather than held per form.
        /// </summary>
        public static void FeedbackGoodsCategory(string strCategoryID, string strCategoryName, int intLevel)
        {
            mstrCurCategoryID = strCategoryID;
            mstrCurCategoryName = strCategoryName;
            mintCurCategoryLevel = intLevel;
        }

        /// <summary>
        /// Restores the placeholder picture and clears the stored file path. Setting
        /// mblnNeedToSavePicSingleSpec makes the next single-spec save call SavePic with null image
        /// bytes.
        /// </summary>
        private void imgRemovePic_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                imgPic.Source = (System.Windows.Media.ImageSource)this.Resources["AddPic"];
                imgPic.Tag = null;
                imgRemovePic.Visibility = System.Windows.Visibility.Collapsed;

                if (mblnNeedToSavePicSingleSpec == false)
                {
                    mblnNeedToSavePicSingleSpec = true;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Copies the small unit name to every label that shows it and to the initial data grid, so
        /// they stay in step with the combo box.
        /// </summary>
        private void UpdateSmallUnitName(string strSmallUnitName)
        {
            try
            {
                txtSmallUnit.Text = strSmallUnitName;
                txtUnitNameForMinStock.Text = strSmallUnitName;
                txtSmallUnitNamePurchasePrice.Text = strSmallUnitName;
                UpdateSmallUnitNameOnInitialDataGrid(strSmallUnitName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboSmallUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboSmallUnit.SelectedItem != null)
            {
                //必须要加上 as System.Data.DataRowView，否则：cboSmallUnit.SelectedItem as System.Data.DataRowView)["unit_name"]将返回null。暂不知原因。
                string strSmallUnitName = ((cboSmallUnit.SelectedItem as System.Data.DataRowView)["unit_name"].ToString());

                UpdateSmallUnitName(strSmallUnitName);
            }
        }

        /// <summary>
        /// On lost focus, the typed text is used, so a unit name entered without picking a list
        /// item still reaches the labels and grid.
        /// </summary>
        private void cboSmallUnit_LostFocus(object sender, RoutedEventArgs e)
        {
            string strSmallUnitName = cboSmallUnit.Text.ToString();
            UpdateSmallUnitName(strSmallUnitName);
        }

        private void cboSmallUnit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

        }
    }
}
