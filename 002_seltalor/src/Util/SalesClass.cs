/*
 * Handles shipment bookkeeping and price work for sales documents against a MySQL database.
 * Recomputing shipped quantities runs three batched steps inside the caller's transaction. First
 * it resets the listed orders, then writes per-line totals summed from stock_io, then writes
 * per-order totals and a status found by re-reading the detail rows. Price lookup goes from a
 * customer's price level to either an exclusive per-customer price or a goods column picked by
 * level, scaled by a discount rate, then divided by an exchange rate and split into taxed and
 * untaxed fields of a GoodsChoseClass row. Every public method catches its own exceptions and
 * shows the message in a MessageBox instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MySqlConnector;

namespace seltalor.Util
{
/// <summary>
/// Static helpers only; no state is kept between calls apart from what is written back onto the
/// GoodsChoseClass rows passed in.
/// </summary>
internal class SalesClass
    {
        /// <summary>
        /// Rebuilds so_detail.shipped_qty, so.total_shiped_qty and so.status_id for a
        /// comma-separated list of order ids, using only the supplied transaction's connection.
        /// Returns true on success or on an empty list. Returns false if a batch reports a negative
        /// count or an exception is caught. Nothing is committed or rolled back here; that is left
        /// to the owner of the transaction.
        /// </summary>
        public static async Task<bool> UpdateSalesShippedQtyMultipleSO(MySqlTransaction tran, string strAllSOID)
        {
            var strSqlBatch = "";
            var strPrevSOID = "-1";
            bool success = false;
            // Set on the final grouped row so that the running total of the last order gets
            // flushed.
            var blnOnlyOneOrLast = false;

            try
            {
                // A null or empty list means there is nothing to recompute, so it counts as
                // success with no database work.
                if ((strAllSOID == null) || (strAllSOID.Length <= 0))
                {
                    return true;
                }

                // Holds one entry per (order, goods, unit, detail row) group read from stock_io,
                // kept as strings as read.
                var colUpdateShipQty = new ObservableCollection<UpdateShipQtyClass>();
                colUpdateShipQty.Clear();

                // Holds one entry per order with its summed shipped quantity, built from the list
                // above.
                var colTotalShipQty = new ObservableCollection<TotalShipQtyClass>();
                colTotalShipQty.Clear();

                var lstParams = new List<MySqlParameter>();
                // Turns "12, 15" into the text "@id0,@id1" and appends parameters @id0="12" and
                // @id1="15" for the IN clause.
                var strSOIDIn = AddInListParameters(strAllSOID, lstParams);
                lstParams.Add(new MySqlParameter("@owner_id", gVar.gstrOwnerID));

                // Resets everything to zero and the orders to OPEN first. Lines with no invoice or
                // return movements are never touched by the later updates, so without this reset
                // they would keep stale totals.
                strSqlBatch = "update so_detail set shipped_qty=0 where soid in (" + strSOIDIn + ") and owner_id=@owner_id";
                strSqlBatch += ";";
                strSqlBatch = strSqlBatch + "update so set total_shiped_qty=0,status_id=" + EnumSalesOrderStatus.OPEN + " where soid in (" + strSOIDIn + ") and owner_id=@owner_id";

                if (await ExecuteBatchAsync(tran, strSqlBatch, lstParams) < 0)
                {
                    return false;
                }

                // The select gets its own parameter list, built with the same @id names, rather
                // than reusing the one handed to the batch command.
                var lstSelectParams = new List<MySqlParameter>();
                var strSelectSOIDIn = AddInListParameters(strAllSOID, lstSelectParams);

                // Sums the negated qty of invoice and return movements per order, goods, unit and
                // detail row. The ORDER BY on soid keeps each order's groups adjacent, and the
                // grouping loop below depends on that.
                var strSql = "SELECT soid,goods_id,unit_id,row_id_of_so_detail,sum(-qty) as total_shipped " +
                         " FROM stock_io " +
                         " where soid in (" + strSelectSOIDIn + ") and voucher_type_id in " + " (" + gVar.VoucherType.Invoice + "," + gVar.VoucherType.Return + ")" +
                         " group by soid,goods_id,unit_id,row_id_of_so_detail " +
                         " order by soid,goods_id,row_id_of_so_detail ";

                using (MySqlCommand cmd = new MySqlCommand(strSql, tran.Connection, tran))
                {
                    cmd.CommandTimeout = 100;
                    foreach (var oParam in lstSelectParams)
                    {
                        cmd.Parameters.Add(oParam);
                    }
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            var strSOIDTemp = dr["soid"].ToString();
                            var strGoodsIDTemp = dr["goods_id"].ToString();
                            var strShippedQty = dr["total_shipped"].ToString();
                            // A missing total is stored as "0" so the later decimal.Parse calls
                            // see a number.
                            if ((strShippedQty == null) || (strShippedQty.Length <= 0))
                            {
                                strShippedQty = "0";
                            }

                            var strUnitIDTemp = dr["unit_id"].ToString();
                            var strRowIDTemp = dr["row_id_of_so_detail"].ToString();

                            var colTemp = new UpdateShipQtyClass();
                            colTemp.SOID = strSOIDTemp;
                            colTemp.RowIDOfSoDetail = strRowIDTemp;
                            colTemp.GoodsID = strGoodsIDTemp;
                            colTemp.UnitID = strUnitIDTemp;
                            colTemp.ShippedQty = strShippedQty;
                            colUpdateShipQty.Add(colTemp);
                        }
                    }
                }

                // With no stock_io rows for these orders, only the reset above stays in effect.
                if (colUpdateShipQty.Count > 0)
                {
                    strSqlBatch = "";
                    lstParams = new List<MySqlParameter>();
                    // A fresh list is started here because each parameter name carries the loop
                    // index, e.g. @soid0 and @soid1, so every update can sit in one
                    // multi-statement batch.
                    lstParams.Add(new MySqlParameter("@owner_id", gVar.gstrOwnerID));

                    decimal decShippedQtyTemp = 0;

                    int intI;

                    // Builds one update per grouped row while also summing quantities per order.
                    // Worked example with rows (SO 5, 2), (SO 5, 3), (SO 7, 4): index 0 sets the
                    // previous order to 5 and the sum to 2; index 1 is the same order, so the sum
                    // becomes 5; index 2 has a new order, so (5, 5) is stored and the sum restarts
                    // at 4; index 2 is also the last row, so (7, 4) is stored.
                    for (intI = 0; intI < colUpdateShipQty.Count; intI++)
                    {
                        if (strSqlBatch.Length > 0)
                        {
                            strSqlBatch += ";";
                        }

                        lstParams.Add(new MySqlParameter("@shipped_qty" + intI, gFun.StandardSQLNumber(colUpdateShipQty[intI].ShippedQty)));
                        lstParams.Add(new MySqlParameter("@goods_id" + intI, colUpdateShipQty[intI].GoodsID));
                        lstParams.Add(new MySqlParameter("@soid" + intI, colUpdateShipQty[intI].SOID));
                        lstParams.Add(new MySqlParameter("@unit_id" + intI, colUpdateShipQty[intI].UnitID));

                        strSqlBatch = strSqlBatch + "update so_detail set shipped_qty=@shipped_qty" + intI +
                                     " where goods_id=@goods_id" + intI + " and soid=@soid" + intI +
                                     " and owner_id=@owner_id";

                        // The unit filter is added only when the group has a unit id, so rows
                        // grouped with an empty unit match any unit of that goods.
                        if (colUpdateShipQty[intI].UnitID.Length > 0)
                        {
                            strSqlBatch = strSqlBatch + " and unit_id=@unit_id" + intI;
                        }

                        // The row filter is added only when the stock movement names a detail row
                        // id of zero or more. Without it the update hits every line of that goods
                        // and unit in the order.
                        if ((colUpdateShipQty[intI].RowIDOfSoDetail != null) && (int.Parse(colUpdateShipQty[intI].RowIDOfSoDetail) >= 0))
                        {
                            lstParams.Add(new MySqlParameter("@row_id" + intI, colUpdateShipQty[intI].RowIDOfSoDetail));
                            strSqlBatch = strSqlBatch + " and row_id=@row_id" + intI;
                        }

                        // The first row seeds the running order id and its rounded quantity.
                        if (intI == 0)
                        {
                            strPrevSOID = colUpdateShipQty[intI].SOID;
                            decShippedQtyTemp = gFun.MyRound(decimal.Parse(colUpdateShipQty[intI].ShippedQty), gVar.SysPara.QtyDP);
                        }
                        else
                        {
                            // Order ids are compared as integers, so "05" and "5" count as the
                            // same order.
                            if (int.Parse(strPrevSOID) != int.Parse(colUpdateShipQty[intI].SOID))
                            {
                                var colTotalShipQtyTemp = new TotalShipQtyClass();
                                colTotalShipQtyTemp.SOID = strPrevSOID;
                                colTotalShipQtyTemp.TotalShippedQty = decShippedQtyTemp;
                                colTotalShipQty.Add(colTotalShipQtyTemp);

                                strPrevSOID = colUpdateShipQty[intI].SOID;
                                decShippedQtyTemp = gFun.MyRound(decimal.Parse(colUpdateShipQty[intI].ShippedQty), gVar.SysPara.QtyDP);
                            }
                            else
                            {
                                decShippedQtyTemp += gFun.MyRound(decimal.Parse(colUpdateShipQty[intI].ShippedQty), gVar.SysPara.QtyDP);
                            }
                        }

                        // Both branches mark only the final index. A single-row list is just the
                        // case where the final index is 0.
                        if (colUpdateShipQty.Count == 1)
                        {
                            blnOnlyOneOrLast = true;
                        }
                        else
                        {
                            if (intI == colUpdateShipQty.Count - 1)
                            {
                                blnOnlyOneOrLast = true;
                            }
                        }

                        if (blnOnlyOneOrLast)
                        {
                            var colTotalShipQtyTemp = new TotalShipQtyClass();
                            colTotalShipQtyTemp.SOID = colUpdateShipQty[intI].SOID;
                            colTotalShipQtyTemp.TotalShippedQty = decShippedQtyTemp;
                            colTotalShipQty.Add(colTotalShipQtyTemp);
                        }
                    }

                    // Runs the per-line updates before the status pass, because that pass re-reads
                    // so_detail.shipped_qty in the same transaction and needs the new values.
                    if (strSqlBatch.Length > 0)
                    {
                        if (await ExecuteBatchAsync(tran, strSqlBatch, lstParams) < 0)
                        {
                            return false;
                        }
                    }

                    // A third batch carries each order's total and status; @owner_id is added once
                    // and shared by every statement.
                    strSqlBatch = "";
                    lstParams = new List<MySqlParameter>();
                    lstParams.Add(new MySqlParameter("@owner_id", gVar.gstrOwnerID));

                    var intStatusID = 0;
                    for (intI = 0; intI < colTotalShipQty.Count; intI++)
                    {
                        if (strSqlBatch.Length > 0)
                        {
                            strSqlBatch += ";";
                        }

                        // Index-suffixed names again keep each order's values apart inside the one
                        // batch.
                        lstParams.Add(new MySqlParameter("@total_shipped" + intI, colTotalShipQty[intI].TotalShippedQty));
                        lstParams.Add(new MySqlParameter("@soid" + intI, colTotalShipQty[intI].SOID));

                        strSqlBatch = strSqlBatch + "Update so set " +
                                     " total_shiped_qty=@total_shipped" + intI +
                                     " where soid=@soid" + intI;

                        // A total of zero or less gives status 0 without reading any detail rows.
                        if (colTotalShipQty[intI].TotalShippedQty <= 0)
                        {
                            intStatusID = 0;
                        }
                        else
                        {
                            // Reads every detail line of this order to decide between fully and
                            // partly shipped; this query uses plain @soid because it is a separate
                            // command.
                            strSql = "SELECT row_id,order_qty,shipped_qty FROM so_detail " +
                                            " where soid = @soid and owner_id=@owner_id" +
                                            " order by row_id ";

                            int intCount = 0;
                            int intCountOfShipped = 0;
                            using (MySqlCommand cmd = new MySqlCommand(strSql, tran.Connection, tran))
                            {
                                cmd.CommandTimeout = 100;
                                cmd.Parameters.AddWithValue("@soid", colTotalShipQty[intI].SOID);
                                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                                using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                                {
                                    while (await dr.ReadAsync())
                                    {
                                        intCount++;

                                        var strOrderQty = dr["order_qty"].ToString();
                                        var strShippedQty = dr["shipped_qty"].ToString();
                                        // Absolute values are compared, so a line counts as fully
                                        // shipped whatever sign the quantities carry, e.g. shipped
                                        // -10 against order 10.
                                        if (Math.Abs(decimal.Parse(strShippedQty)) >= Math.Abs(decimal.Parse(strOrderQty)))
                                        {
                                            intCountOfShipped++;
                                        }
                                    }
                                }
                            }

                            // For example, 3 lines with 2 fully shipped gives status 1, and 3 of 3
                            // gives status 3. An order with no detail rows has both counts at 0
                            // and also gets 3.
                            if (intCountOfShipped >= intCount)
                            {
                                intStatusID = 3;
                            }
                            else
                            {
                                intStatusID = 1;
                            }
                        }

                        if (strSqlBatch.Length > 0)
                        {
                            strSqlBatch += ";";
                        }
                        // The status is written straight into the SQL text as an integer, next to
                        // the total update built above for the same @soid index.
                        strSqlBatch = strSqlBatch + "update so set  status_id=" + intStatusID +
                            " where soid=@soid" + intI + " and owner_id=@owner_id";
                    }

                    if (strSqlBatch.Length > 0)
                    {
                        if (await ExecuteBatchAsync(tran, strSqlBatch, lstParams) < 0)
                        {
                            return false;
                        }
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

        private static string AddInListParameters(string strIDList, List<MySqlParameter> lstParams)
        {
            var arrID = strIDList.Split(',');
            var strIn = "";
            for (var intI = 0; intI < arrID.Length; intI++)
            {
                var strName = "@id" + intI;
                if (strIn.Length > 0)
                {
                    strIn += ",";
                }
                strIn += strName;
                lstParams.Add(new MySqlParameter(strName, arrID[intI].Trim()));
            }
            return strIn;
        }

        /// <summary>
        /// Runs a command text that may hold several statements separated by ';' on the
        /// transaction's connection and returns the affected-row count. Callers treat a negative
        /// result as failure.
        /// </summary>
        private static async Task<int> ExecuteBatchAsync(MySqlTransaction tran, string strSql, List<MySqlParameter> lstParams)
        {
            using (MySqlCommand cmd = new MySqlCommand(strSql, tran.Connection, tran))
            {
                cmd.CommandTimeout = 100;
                foreach (var oParam in lstParams)
                {
                    cmd.Parameters.Add(oParam);
                }
                return await cmd.ExecuteNonQueryAsync();
            }
        }


        /// <summary>
        /// Reprices every row that holds goods at a new exchange rate; rows with a null GoodsID are
        /// skipped. Errors inside a row are caught and shown by the callee, so the loop goes on and
        /// this still returns true.
        /// </summary>
        public static async Task<bool> UpdateAllPricesByExRate(ObservableCollection<GoodsChoseClass> mcolGoodsChose, CSClass oCS, decimal decNewExRate, int intIsTaxInclusive)
        {
            var bln = false;

            try
            {
                for (var lngI = 0; lngI < mcolGoodsChose.Count; lngI++)
                {
                    if (mcolGoodsChose[lngI].GoodsID != null)
                    {
                        await UpdateCurGoodsPricesByExRate(mcolGoodsChose[lngI], oCS, decNewExRate, intIsTaxInclusive);
                    }
                }

                bln = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return bln;
        }

        /// <summary>
        /// Sets a row's untaxed, taxed, tax and displayed fields from its primary-currency price at
        /// the given exchange rate. A cached price for the row's current unit is used when its
        /// ready flag is set. Otherwise the price is read from the database but not cached here.
        /// </summary>
        public static async Task UpdateCurGoodsPricesByExRate(GoodsChoseClass oGoods, CSClass oCS, decimal decExRate, int intIsTaxInclusive)
        {
            decimal decTax = 0;
            try
            {
                if (oGoods.GoodsID == null)
                {
                    return;
                }

                decimal decTaxRate;

                decimal decPriCurrencyPrice;
                if (oGoods.UsingSmallUnit)
                {
                    if (oGoods.IsReadySalesPriceSUPriCurrency)
                    {
                        decPriCurrencyPrice = oGoods.SalesPriceSUPriCurrency;
                    }
                    else
                    {
                        decPriCurrencyPrice = await SalesClass.ReadPricesInPriCurrencyFromDB(oCS.id, oGoods.GoodsID, oGoods.UnitID, oGoods.UsingSmallUnit,
                            oCS.price_level_id, oCS.price_level_for_not_set, oCS.discount_rate);
                    }
                }
                else
                {
                    if (oGoods.IsReadySalesPriceLUPriCurrency)
                    {
                        decPriCurrencyPrice = oGoods.SalesPriceLUPriCurrency;
                    }
                    else
                    {
                        decPriCurrencyPrice = await SalesClass.ReadPricesInPriCurrencyFromDB(oCS.id, oGoods.GoodsID, oGoods.UnitID, oGoods.UsingSmallUnit,
                            oCS.price_level_id, oCS.price_level_for_not_set, oCS.discount_rate);
                    }
                }

                decimal decSaleCurrencyPrice;
                // With multi-currency sales on, a primary price of 100 at rate 4 becomes 25,
                // rounded to the price decimals. A zero rate, or multi-currency off, keeps the
                // primary price unchanged.
                if (gVar.SysPara.EnableMCurrencySales && (decExRate != 0))
                {
                    decSaleCurrencyPrice = gFun.MyRound(decPriCurrencyPrice / decExRate, gVar.SysPara.PriceDP);
                }
                else
                {
                    decSaleCurrencyPrice = decPriCurrencyPrice;
                }

                // TaxRate is a percent string, so "13" becomes 0.13.
                decTaxRate = decimal.Parse(oGoods.TaxRate) / 100;

                // When prices are entered tax-inclusive, the converted price is the taxed price
                // and the untaxed price is backed out of it. For example, 113 at 13% gives a unit
                // price of 100, and with qty 2 the tax is 113*2/1.13*0.13 = 26.
                if (gVar.SysPara.IsSalesPriceTaxInclusive && gVar.SysPara.EnabledSalesTaxedPrice)
                {
                    oGoods.TaxedPrice = gFun.Thousands(decSaleCurrencyPrice, gVar.SysPara.PriceDP).ToString();
                    oGoods.TaxedDiscPrice = oGoods.TaxedPrice;
                    // The amount is computed from the just-stored formatted price reparsed, not
                    // from the unrounded value.
                    oGoods.TaxedAmount = gFun.Thousands(decimal.Parse(oGoods.TaxedDiscPrice) * decimal.Parse(oGoods.QTY), gVar.SysPara.AmountDP).ToString();

                    oGoods.UnitPrice = gFun.Thousands(decSaleCurrencyPrice / (1 + decTaxRate), gVar.SysPara.PriceDP);
                    oGoods.DiscPrice = oGoods.UnitPrice;
                    oGoods.Amount = gFun.Thousands(decimal.Parse(oGoods.DiscPrice) * decimal.Parse(oGoods.QTY), gVar.SysPara.AmountDP).ToString();

                    decTax = decimal.Parse(oGoods.TaxedPrice) * decimal.Parse(oGoods.QTY) / (1 + decTaxRate) * decTaxRate;

                }
                else
                {
                    // Otherwise the converted price is the untaxed unit price; the taxed fields
                    // and tax are filled only when taxed prices are enabled, and tax stays 0 when
                    // they are not.
                    oGoods.UnitPrice = gFun.Thousands(decSaleCurrencyPrice, gVar.SysPara.PriceDP).ToString();
                    oGoods.DiscPrice = oGoods.UnitPrice;
                    oGoods.Amount = gFun.Thousands(decimal.Parse(oGoods.DiscPrice) * decimal.Parse(oGoods.QTY), gVar.SysPara.AmountDP).ToString();

                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        // For example, 100 at 13% gives a taxed price of 113, and with qty 2 the
                        // taxed amount is 226 and the tax 26.
                        oGoods.TaxedPrice = gFun.Thousands(decimal.Parse(oGoods.UnitPrice) * (1 + decTaxRate), gVar.SysPara.PriceDP);
                        oGoods.TaxedDiscPrice = oGoods.TaxedPrice;
                        oGoods.TaxedAmount = gFun.Thousands(decimal.Parse(oGoods.DiscPrice) * decimal.Parse(oGoods.QTY) * (1 + decTaxRate), gVar.SysPara.AmountDP);
                        decTax = decimal.Parse(oGoods.DiscPrice) * decimal.Parse(oGoods.QTY) * decTaxRate;
                    }
                }

                oGoods.Tax = gFun.Thousands(decTax, gVar.SysPara.AmountDP);

                // Only a value of 1 shows the taxed figures; any other value shows the untaxed
                // ones.
                if (intIsTaxInclusive == 1)
                {
                    oGoods.DisplayedAmount = oGoods.TaxedAmount;
                    oGoods.DisplayedPrice = oGoods.TaxedPrice;
                    oGoods.DisplayedDiscPrice = oGoods.TaxedDiscPrice;
                }
                else
                {
                    oGoods.DisplayedAmount = oGoods.Amount;
                    oGoods.DisplayedPrice = oGoods.UnitPrice;
                    oGoods.DisplayedDiscPrice = oGoods.DiscPrice;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Re-reads prices from the database for every row that holds goods and stops with false at
        /// the first row that fails.
        /// </summary>
        public static async Task<bool> ReadAllPricesFromDB(ObservableCollection<GoodsChoseClass> mcolGoodsChose, CSClass moCS, CurrencyClass moCSCurreny, int intIsTaxInclusive)
        {
            var success = false;

            try
            {
                for (var lngI = 0; lngI < mcolGoodsChose.Count; lngI++)
                {
                    if (mcolGoodsChose[lngI].GoodsID != null)
                    {
                        if (!await ReadCurrentGoodsPricesFromDB(mcolGoodsChose[lngI], moCS, moCSCurreny, intIsTaxInclusive))
                        {
                            return false;
                        }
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
        /// Always fetches a fresh primary-currency price for the row's current unit. It stores the
        /// price in that unit's cache with its ready flag, then reprices and sets the currency
        /// fields. The cache is filled first so that UpdateCurGoodsPricesByExRate reads it instead
        /// of querying again.
        /// </summary>
        public static async Task<bool> ReadCurrentGoodsPricesFromDB(GoodsChoseClass oGoods, CSClass moCS, CurrencyClass moCSCurreny, int intIsTaxInclusive)
        {
            var success = false;

            try
            {
                if (oGoods.GoodsID == null)
                {
                    return false;
                }

                // The price goes through a decimal-to-string-to-decimal round trip before it is
                // cached.
                var strCurrencyPrice = decimal.Parse((await SalesClass.ReadPricesInPriCurrencyFromDB(moCS.id, oGoods.GoodsID, oGoods.UnitID, oGoods.UsingSmallUnit,
                    moCS.price_level_id, moCS.price_level_for_not_set, moCS.discount_rate)).ToString()).ToString();

                if (oGoods.UsingSmallUnit)
                {
                    oGoods.SalesPriceSUPriCurrency = decimal.Parse(strCurrencyPrice);
                    oGoods.IsReadySalesPriceSUPriCurrency = true;
                }
                else
                {
                    oGoods.SalesPriceLUPriCurrency = decimal.Parse(strCurrencyPrice);
                    oGoods.IsReadySalesPriceLUPriCurrency = true;
                }

                await SalesClass.UpdateCurGoodsPricesByExRate(oGoods, moCS, moCSCurreny.ExRate, intIsTaxInclusive);

                // The first argument 1 is passed through unchanged.
                CurrencyClass.SetCurrencyToGoodsObject(1, oGoods, moCSCurreny);

                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Price level 3 takes the per-customer exclusive price path; every other level reads a
        /// goods price column directly. Any error yields 0.
        /// </summary>
        public static async Task<decimal> ReadPricesInPriCurrencyFromDB(string strCustomerID, string strGoodsID, string strUnitID, bool blnIsSmallUnit, int intPriceLevelID, int intPriceLevelIDForNotSet, decimal decDiscountRate)
        {
            decimal decPrice = 0;
            try
            {
                if (intPriceLevelID == 3)
                {
                    // The per-customer path gets the fallback level to use when the customer has
                    // no exclusive price row.
                    decPrice = await ReadPeronalizedPriceFromDB(strGoodsID, strCustomerID, blnIsSmallUnit, intPriceLevelIDForNotSet, decDiscountRate);
                }
                else
                {
                    decPrice = await SalesClass.ReadStandardPriceInPriCurrencyFromDB(null, intPriceLevelID, decDiscountRate, strGoodsID, blnIsSmallUnit);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return decPrice;
        }

        /// <summary>
        /// Opens its own connection, outside any caller transaction, and reads the first
        /// customer_exclusive_price row for the customer and goods. With no row it falls back to
        /// the standard price at intPriceLevelIDForNotSet on the same connection. A row with an
        /// empty price column gives 0 instead of the fallback.
        /// </summary>
        public static async Task<decimal> ReadPeronalizedPriceFromDB(string strGoodsID, string strCustomerID, bool blnIsSmallUnit,
                                                               int intPriceLevelIDForNotSet, decimal decDiscountRate)
        {
            string strPrice = null;
            decimal decPrice = 0;

            bool blnFound = false;

            string strSql;

            try
            {
                strSql = "select exclusive_price_small_unit,exclusive_price_big_unit from customer_exclusive_price " +
                           " where customer_id=@customer_id and goods_id=@goods_id";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(strSql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@customer_id", strCustomerID);
                        cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                // The exclusive price column is picked by unit: small-unit price
                                // for the small unit, big-unit price otherwise.
                                if (blnIsSmallUnit)
                                {
                                    strPrice = dr["exclusive_price_small_unit"].ToString();
                                }
                                else
                                {
                                    strPrice = dr["exclusive_price_big_unit"].ToString();
                                }
                                blnFound = true;
                            }
                        }
                    }

                    if (!blnFound)
                    {
                        decPrice = await SalesClass.ReadStandardPriceInPriCurrencyFromDB(conn, intPriceLevelIDForNotSet, decDiscountRate, strGoodsID, blnIsSmallUnit);
                    }
                    else
                    {
                        if ((strPrice == null) || (strPrice.Length <= 0))
                        {
                            strPrice = "0";
                        }
                        // The exclusive price is rounded to the price decimals but not multiplied
                        // by decDiscountRate; the discount applies only on the fallback path.
                        decPrice = gFun.MyRound(decimal.Parse(strPrice), gVar.SysPara.PriceDP);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return decPrice;
        }

        /// <summary>
        /// Maps a price level to the goods column for one unit, e.g. level 2 with the big unit
        /// gives "wholesale_price_big_unit". Levels 3 and any unlisted value give "".
        /// </summary>
        private static string GetFieldNameOfPrice(int intPriceLevelID, bool blnIsSmallUnit)
        {
            string strField = "";
            try
            {
                switch (intPriceLevelID)
                {
                    case 1:
                        if (blnIsSmallUnit)
                            strField = "retail_price";
                        else
                            strField = "retail_price_big_unit";
                        break;
                    case 2:
                        if (blnIsSmallUnit)
                            strField = "wholesale_price";
                        else
                            strField = "wholesale_price_big_unit";
                        break;
                    case 4:
                        if (blnIsSmallUnit)
                            strField = "udf_price1";
                        else
                            strField = "udf_price1_big_unit";
                        break;
                    case 5:
                        if (blnIsSmallUnit)
                            strField = "udf_price2";
                        else
                            strField = "udf_price2_big_unit";
                        break;
                    case 6:
                        if (blnIsSmallUnit)
                            strField = "udf_price3";
                        else
                            strField = "udf_price3_big_unit";
                        break;
                    case 7:
                        if (blnIsSmallUnit)
                            strField = "udf_price4";
                        else
                            strField = "udf_price4_big_unit";
                        break;
                    case 8:
                        if (blnIsSmallUnit)
                            strField = "udf_price5";
                        else
                            strField = "udf_price5_big_unit";
                        break;
                    default:
                        return "";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strField;
        }

        /// <summary>
        /// Maps a price level to a select list that fetches both unit prices in one query, aliased
        /// price_su and price_lu. Level 3 and unlisted levels give "".
        /// </summary>
        public static string GetFieldNamesOfPriceSULU(int intPriceLevelID)
        {
            string strField = "";
            try
            {
                switch (intPriceLevelID)
                {
                    case 1:
                        strField = "retail_price as price_su,retail_price_big_unit as price_lu";
                        break;
                    case 2:
                        strField = "wholesale_price as price_su,wholesale_price_big_unit as price_lu";
                        break;
                    case 4:
                        strField = "udf_price1 as price_su,udf_price1_big_unit as price_lu";
                        break;
                    case 5:
                        strField = "udf_price2 as price_su,udf_price2_big_unit as price_lu";
                        break;
                    case 6:
                        strField = "udf_price3 as price_su,udf_price3_big_unit as price_lu";
                        break;
                    case 7:
                        strField = "udf_price4 as price_su,udf_price4_big_unit as price_lu";
                        break;
                    case 8:
                        strField = "udf_price5 as price_su,udf_price5_big_unit as price_lu";
                        break;
                    default:
                        return "";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strField;
        }

        /// <summary>
        /// Reads one price column of a goods row and scales it by the discount rate. The column
        /// name comes from a fixed set, so it is concatenated into the SQL while goods_id stays a
        /// parameter.
        /// </summary>
        private static async Task<decimal> ReadStandardPriceInPriCurrencyFromDB(MySqlConnection conn, int intPriceLevelID, decimal decDiscountRate, string strGoodsID, bool blnIsSmallUnit)
        {
            string strSql;
            string strFieldName;

            string strPrice = null;

            decimal decPrice = 0;
            try
            {
                strSql = "select " ;
                strFieldName = SalesClass.GetFieldNameOfPrice(intPriceLevelID, blnIsSmallUnit);
                // A level with no price column ends here with 0 and no query.
                if (strFieldName.Length <= 0)
                {
                    return 0;
                }
                strSql += strFieldName + " from goods where goods_id=@goods_id";

                strPrice = await MySqlUtil.GetSingleValueAsync(strSql, null, conn, new MySqlParameter("@goods_id", strGoodsID));
                if ((strPrice != null) && (strPrice.Length > 0))
                {
                    // The discount rate is a multiplier: a stored price of 50 at rate 0.9 gives
                    // 45, and a rate of 1 leaves it at 50.
                    decPrice = gFun.MyRound(decimal.Parse(strPrice) * decDiscountRate, gVar.SysPara.PriceDP);
                }
                else
                {
                    decPrice = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return decPrice;
        }

        /// <summary>
        /// Toggles the unit of the row whose SN matches the clicked Image's Tag, then refreshes
        /// that row's price and inventory. Only the first matching row is changed. A sender that is
        /// not an Image ends in the catch and returns false.
        /// </summary>
        public static async Task<bool> HandleSwitchUnit(object sender, ObservableCollection<GoodsChoseClass> mcolGoodsChose, CSClass moCS, CurrencyClass moCurrency, int intIsTaxInclusive)
        {
            var intI = 0;
            var success = false;

            try
            {
                if ((sender as Image).Tag == null)
                {
                    return false;
                }

                var strSN = (sender as Image).Tag.ToString();
                sysFun.GetGoodsIDFromSN(mcolGoodsChose, strSN);

                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if ((mcolGoodsChose[intI].GoodsID != null) && (mcolGoodsChose[intI].SN.Equals(strSN)))
                    {
                        var strCurUnitID = mcolGoodsChose[intI].UnitID;

                        var strSmallUnitID = mcolGoodsChose[intI].SmallUnitID;
                        var strSmallUnitName = mcolGoodsChose[intI].SmallUnitName;

                        // A row on its small unit switches to the big unit; any other unit id
                        // switches to the small unit.
                        if (strCurUnitID.Equals(strSmallUnitID))
                        {
                            mcolGoodsChose[intI].UnitID = mcolGoodsChose[intI].BigUnitID;
                            mcolGoodsChose[intI].UnitName = mcolGoodsChose[intI].BigUnitName;
                            mcolGoodsChose[intI].UsingSmallUnit = false;
                        }
                        else
                        {
                            mcolGoodsChose[intI].UnitID = strSmallUnitID;
                            mcolGoodsChose[intI].UnitName = strSmallUnitName;
                            mcolGoodsChose[intI].UsingSmallUnit = true;
                        }

                        // Prices are re-read after the unit changes, so the read targets the new
                        // unit and fills that unit's cache.
                        if (!await ReadCurrentGoodsPricesFromDB(mcolGoodsChose[intI], moCS, moCurrency, intIsTaxInclusive))
                        {
                            return false;
                        }
                        await InventoryClass.ReadInventoryForChoseGoods(mcolGoodsChose[intI], true);
                        break;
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
        /// Returns true as soon as a row that holds goods has a null DetailID; blank rows with no
        /// goods are ignored.
        /// </summary>
        public static bool ExistNullRowIDOfDocDetail(ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            var bln = false;
            try
            {
                for (var intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if ((mcolGoodsChose[intI].GoodsID != null) && (mcolGoodsChose[intI].DetailID == null))
                    {
                        bln = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return bln;
        }

        /// <summary>
        /// Looks the price type up by parsing each list entry's id as an integer. Returns "" when
        /// nothing matches.
        /// </summary>
        public static string GetPriceTypeName(int intPriceType)
        {
            var strName = "";
            try
            {
                int intI;
                for (intI = 0; intI < gVar.lstPriceType.Count; intI++)
                {
                    if ((gVar.lstPriceType[intI].id != null) && ((int.Parse(gVar.lstPriceType[intI].id) == intPriceType)))
                    {
                        strName = gVar.lstPriceType[intI].text;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strName;
        }

        /// <summary>
        /// Recomputes related price fields of row intI, depending on which flags are set. The steps
        /// run in a fixed order, so a later step works from values an earlier one just wrote. A
        /// zero quantity in either of the first two steps returns at once and skips all later
        /// steps.
        /// </summary>
        public static void UpdatePrice(ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intI, bool blnUpdateTaxedPriceFromTaxedAmount,
        bool blnUpdateDiscPriceFromAmount, bool blnUpdateDiscPriceFromTaxedPrice, bool blnUpdateDiscPriceFromUnitPrice, bool blnUpdateTaxedPriceFromDiscPrice)
        {
            try
            {
                decimal decTransDiscFactor;
                decimal decTaxRate;

                decimal decInputedUnitPrice;

                decimal decQty;

                if (blnUpdateTaxedPriceFromTaxedAmount)
                {
                    if ((mcolGoodsChose[intI].QTY != null) && (mcolGoodsChose[intI].QTY.Trim().Length > 0) &&
                        (mcolGoodsChose[intI].TaxedAmount != null) && (mcolGoodsChose[intI].TaxedAmount.Trim().Length > 0))
                    {
                        decQty = decimal.Parse(mcolGoodsChose[intI].QTY);
                        if (decQty == 0)
                        {
                            return;
                        }

                        var decTaxedAmount = decimal.Parse(mcolGoodsChose[intI].TaxedAmount);

                        // For example, a taxed amount of 226 over qty 2 gives a taxed discounted
                        // price of 113.
                        mcolGoodsChose[intI].TaxedDiscPrice = gFun.Thousands(decTaxedAmount / decQty, gVar.SysPara.PriceDP);
                    }
                }

                if (blnUpdateDiscPriceFromAmount)
                {
                    if ((mcolGoodsChose[intI].QTY != null) && (mcolGoodsChose[intI].QTY.Trim().Length > 0) &&
                      (mcolGoodsChose[intI].Amount != null) && (mcolGoodsChose[intI].Amount.Trim().Length > 0))
                    {
                        decQty = decimal.Parse(mcolGoodsChose[intI].QTY);
                        if (decQty == 0)
                        {
                            return;
                        }

                        var decAmount = decimal.Parse(mcolGoodsChose[intI].Amount);

                        mcolGoodsChose[intI].DiscPrice = gFun.Thousands(decAmount / decQty, gVar.SysPara.PriceDP);
                        // Without per-row discount, the list price is kept equal to the discounted
                        // price.
                        if (!gVar.SysPara.EnabledSingleRowDiscount)
                        {
                            mcolGoodsChose[intI].UnitPrice = mcolGoodsChose[intI].DiscPrice;
                        }
                    }
                }

                if (blnUpdateDiscPriceFromTaxedPrice)
                {
                    if ((mcolGoodsChose[intI].TaxRate != null) && (mcolGoodsChose[intI].TaxRate.Trim().Length > 0) &&
                       (mcolGoodsChose[intI].TaxedDiscPrice != null) && (mcolGoodsChose[intI].TaxedDiscPrice.Trim().Length > 0))
                    {

                        decTaxRate = decimal.Parse(mcolGoodsChose[intI].TaxRate) / 100;
                        decInputedUnitPrice = Math.Abs(decimal.Parse(mcolGoodsChose[intI].TaxedDiscPrice));
                        // The entered taxed price is made positive and the tax backed out: 113 at
                        // 13% gives 100.
                        mcolGoodsChose[intI].DiscPrice = gFun.Thousands(decInputedUnitPrice / (1 + decTaxRate), gVar.SysPara.PriceDP);
                        if (!gVar.SysPara.EnabledSingleRowDiscount)
                        {
                            mcolGoodsChose[intI].UnitPrice = mcolGoodsChose[intI].DiscPrice;
                        }
                    }
                }

                if (blnUpdateDiscPriceFromUnitPrice)
                {
                    if (gVar.SysPara.EnabledSingleRowDiscount)
                    {
                        if ((mcolGoodsChose[intI].UnitPrice != null) && (mcolGoodsChose[intI].UnitPrice.Trim().Length > 0) &&
                       (mcolGoodsChose[intI].Off != null) && (mcolGoodsChose[intI].Off.Trim().Length > 0))
                        {
                            decInputedUnitPrice = Math.Abs(decimal.Parse(mcolGoodsChose[intI].UnitPrice));
                            var decTransDisc = decimal.Parse(mcolGoodsChose[intI].Off);

                            // Off is a percent discount, so "10" gives a factor of 0.9 and a unit
                            // price of 200 becomes 180.
                            decTransDiscFactor = (100 - decTransDisc) / 100;

                            mcolGoodsChose[intI].DiscPrice = gFun.Thousands(decInputedUnitPrice * decTransDiscFactor, gVar.SysPara.PriceDP);
                        }

                    }
                    else
                    {
                        // Without per-row discount, the discounted price just mirrors the unit
                        // price, even when that is empty.
                        mcolGoodsChose[intI].DiscPrice = mcolGoodsChose[intI].UnitPrice;
                    }
                }

                if (blnUpdateTaxedPriceFromDiscPrice)
                {
                    if ((mcolGoodsChose[intI].DiscPrice != null) && (mcolGoodsChose[intI].DiscPrice.Trim().Length > 0) &&
                        (mcolGoodsChose[intI].TaxRate != null) && (mcolGoodsChose[intI].TaxRate.Trim().Length > 0))
                    {

                        decInputedUnitPrice = Math.Abs(decimal.Parse(mcolGoodsChose[intI].DiscPrice));
                        decTaxRate = decimal.Parse(mcolGoodsChose[intI].TaxRate) / 100;

                        // A discounted price of 100 at 13% gives a taxed discounted price of 113;
                        // the sign of the discounted price is dropped first.
                        mcolGoodsChose[intI].TaxedDiscPrice = gFun.Thousands(decInputedUnitPrice * (1 + decTaxRate), gVar.SysPara.PriceDP);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Recomputes the amount, taxed amount and tax of row intI from its discounted price and
        /// quantity; each output can be switched off. Nothing changes if the quantity is empty. For
        /// example, qty 3 at a price of 10 and a rate of "6" gives 30, 31.8 and 1.8.
        /// </summary>
        public static void UpdateAmount(ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intI, bool blnNeedUpdateAmount = true, bool blnNeedUpdateAmountIncludeTax = true, bool blnNeedUpdateTax = true)
        {
            try
            {
                decimal decTaxRate;
                decimal decUnitPrice;

                decimal decQty;

                if ((mcolGoodsChose[intI].QTY != null) && (mcolGoodsChose[intI].QTY.Trim().Length > 0))
                {
                    decQty = decimal.Parse(mcolGoodsChose[intI].QTY);

                    if (blnNeedUpdateAmount)
                    {
                        if ((mcolGoodsChose[intI].DiscPrice != null) && (mcolGoodsChose[intI].DiscPrice.Trim().Length > 0))
                        {
                            decUnitPrice = decimal.Parse(mcolGoodsChose[intI].DiscPrice);
                            mcolGoodsChose[intI].Amount = gFun.Thousands(decQty * decUnitPrice, gVar.SysPara.AmountDP);
                        }
                    }

                    if (blnNeedUpdateAmountIncludeTax)
                    {
                        if ((mcolGoodsChose[intI].DiscPrice != null) && (mcolGoodsChose[intI].DiscPrice.Trim().Length > 0) &&
                            (mcolGoodsChose[intI].TaxRate != null) && (mcolGoodsChose[intI].TaxRate.Trim().Length > 0))
                        {
                            decUnitPrice = decimal.Parse(mcolGoodsChose[intI].DiscPrice);
                            decTaxRate = decimal.Parse(mcolGoodsChose[intI].TaxRate) / 100;
                            mcolGoodsChose[intI].TaxedAmount = gFun.Thousands(decUnitPrice * decQty * (1 + decTaxRate), gVar.SysPara.AmountDP);
                        }
                    }

                    if (blnNeedUpdateTax)
                    {
                        if ((mcolGoodsChose[intI].DiscPrice != null) && (mcolGoodsChose[intI].DiscPrice.Trim().Length > 0) &&
                            (mcolGoodsChose[intI].TaxRate != null) && (mcolGoodsChose[intI].TaxRate.Trim().Length > 0))
                        {
                            decUnitPrice = decimal.Parse(mcolGoodsChose[intI].DiscPrice);
                            decTaxRate = decimal.Parse(mcolGoodsChose[intI].TaxRate) / 100;
                            mcolGoodsChose[intI].Tax = gFun.Thousands(decUnitPrice * decQty * decTaxRate, gVar.SysPara.AmountDP);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies one tax rate to every row that holds goods, then refreshes only the figures that
        /// depend on it: the taxed price from the discounted price, the taxed amount and the tax.
        /// The untaxed amount is left alone because the rate does not change it.
        /// </summary>
        public static void UpdateAllTaxRate(string strTaxRate, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            try
            {
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        mcolGoodsChose[intI].TaxRate = strTaxRate;
                        UpdatePrice(ref mcolGoodsChose, intI, false, false, false, false, true);
                        UpdateAmount(ref mcolGoodsChose, intI, false, true, true);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
