/*
 * Fills purchase price, amount and tax text on GoodsChoseClass rows, writes items' latest purchase
 * prices back to goods, recomputes a purchase order's received quantities and status, and runs
 * supplier lookups and saves. Price loading runs ReadPurchasePriceFromDB or
 * ReadAllPurchasePriceFromDB into SetPurchasePrice, which fills the taxed and untaxed fields and
 * then copies one of those sets into the Displayed fields. The text-box handlers find the edited
 * row by the SN in the box's Tag and call UpdatePrice before UpdateAmount, because the amounts are
 * built from prices set in the same pass. Numbers are held as text formatted with the decimal
 * places in gVar.SysPara. Every method catches its own exceptions, shows the message in a
 * MessageBox and returns false, -1 or null instead of throwing.
 */
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.Util
{
    /// <summary>
    /// Holds only static methods and no fields; shared settings come from gVar.SysPara, and
    /// formatting and rounding come from gFun.
    /// </summary>
    class PurchaseClass
    {
        //检查该价格是否要更新
        static private bool NeedUpdatePurchasePrice(DataTable dtbl, int intGoodsID)
        {
            // Searches dtbl row by row for a goods_id equal to intGoodsID and stops at the first
            // hit. Callers pass only the goods whose stored purchase-price date allows an update,
            // so a hit means this item's price may be overwritten. A goods_id cell that is not an
            // integer raises an exception, shows its message and gives false.
            int i;
            bool blnExisted = false;

            try
            {
                for (i = 0; i < dtbl.Rows.Count; i++)
                {
                    if (intGoodsID == int.Parse(dtbl.Rows[i]["goods_id"].ToString()))
                    {
                        blnExisted = true;
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnExisted;
        }

        /// <summary>
        /// Fills the price, amount and tax text of oGoods from a raw purchase price and returns
        /// true on success. With multi-currency purchasing off, every price counts as the
        /// supplier's currency. With it on, the price is applied only if intCurrencyIDPurchase
        /// equals moCSCurreny.CurrencyID. Otherwise the existing values stay and only null taxed or
        /// tax fields are set to "0". In every case the Displayed fields are then copied from the
        /// taxed or untaxed set.
        /// </summary>
        static public bool SetPurchasePrice(GoodsChoseClass oGoods, CSClass moCS, CurrencyClass moCSCurreny,
           int intCurrencyIDPurchase, string strPurchasePrice, int intIsTaxInclusive)
        {
            bool blnIsTheSameCurrency;
            blnIsTheSameCurrency = false;
            decimal dblTax = 0;
            bool blnResult = false;
            decimal dblPrice;
            decimal dblTaxRate;
            decimal dblQty;
            string strAmount;
            try
            {
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    if (intCurrencyIDPurchase == moCSCurreny.CurrencyID)
                    {
                        blnIsTheSameCurrency = true;
                    }
                    else
                    {
                        blnIsTheSameCurrency = false;
                    }
                }
                else
                {
                    blnIsTheSameCurrency = true;
                }

                if (blnIsTheSameCurrency)
                {
                    // decimal.Parse throws on empty or non-numeric text, which ends in the catch
                    // with false. TaxRate is a percentage, so "13" means 13%.
                    dblPrice = decimal.Parse(strPurchasePrice);
                    dblTaxRate = decimal.Parse(oGoods.TaxRate);
                    dblQty = decimal.Parse(oGoods.QTY);
                    decimal dblUnitPrice;
                    string strUnitPrice;
                    if (gVar.SysPara.IsPurchasePriceTaxInclusive)
                    {
                        //采购价含税。
                        strUnitPrice = gFun.Thousands(dblPrice, gVar.SysPara.PriceDP);
                        strAmount = gFun.Thousands(dblPrice * dblQty, gVar.SysPara.AmountDP);
                        // Tax-inclusive entry: a price of 113 at rate 13 gives an untaxed unit
                        // price of 113 / 1.13 = 100, rounded to PriceDP. With qty 2 this gives a
                        // taxed amount of 226 and an untaxed amount of 200.
                        dblUnitPrice = gFun.MyRound(dblPrice / (1 + dblTaxRate / 100), gVar.SysPara.PriceDP);

                        oGoods.UnitPrice = gFun.Thousands(dblUnitPrice, gVar.SysPara.PriceDP);
                        oGoods.TaxedPrice = strUnitPrice;
                        oGoods.Amount = gFun.Thousands(dblUnitPrice * dblQty, gVar.SysPara.AmountDP);
                        oGoods.TaxedAmount = strAmount;

                    }
                    else
                    {
                        //采购价不含税。
                        dblUnitPrice = dblPrice;
                        // Tax-exclusive entry: the entered price is the unit price. TaxedPrice is
                        // set equal to it here and replaced a few lines below.
                        oGoods.UnitPrice = oGoods.TaxedPrice = gFun.Thousands(dblUnitPrice, gVar.SysPara.PriceDP);
                        oGoods.Amount = gFun.Thousands(dblUnitPrice * dblQty, gVar.SysPara.PriceDP);
                        if (gVar.SysPara.EnabledPurchaseTax)
                        {
                            // With purchase tax enabled, 100 at rate 13 gives a taxed price of 113
                            // and, for qty 2, a taxed amount of 226. With tax disabled, the taxed
                            // values just repeat the untaxed ones.
                            strUnitPrice = gFun.Thousands(dblUnitPrice * (1 + dblTaxRate / 100), gVar.SysPara.PriceDP);
                            strAmount = gFun.Thousands(dblUnitPrice * (1 + dblTaxRate / 100) * dblQty, gVar.SysPara.PriceDP);
                        }
                        else
                        {
                            strUnitPrice = oGoods.UnitPrice;
                            strAmount = oGoods.Amount;
                        }
                        oGoods.TaxedPrice = strUnitPrice;
                        oGoods.TaxedAmount = strAmount;
                    }


                    // Tax is computed from the fields written above, so it must run after them.
                    // With intIsTaxInclusive 1, tax is backed out of the taxed price: 113 / 1.13 *
                    // 2 * 0.13 = 26. Otherwise it is unit price * qty * rate: 100 * 2 * 0.13 = 26.
                    if (gVar.SysPara.EnabledPurchaseTax)
                    {
                        if (intIsTaxInclusive == 1)
                        {
                            dblTax = decimal.Parse(oGoods.TaxedPrice) / (1 + dblTaxRate / 100) * decimal.Parse(oGoods.QTY) * (dblTaxRate / 100);
                        }
                        else
                        {
                            dblTax = decimal.Parse(oGoods.UnitPrice) * decimal.Parse(oGoods.QTY) * (dblTaxRate / 100);
                        }
                        oGoods.Tax = gFun.Thousands(dblTax, gVar.SysPara.AmountDP);
                    }
                    else
                    {
                        // With purchase tax disabled, the row's rate is forced to 0, so later runs
                        // of UpdatePrice on this row add no tax.
                        oGoods.TaxRate = "0";
                        oGoods.Tax = "0";
                    }

                }
                else
                {
                    // A price held in another currency is not applied. The row keeps its own
                    // values, and nulls become "0" so the Displayed fields below receive numeric
                    // text.
                    if (oGoods.TaxedPrice == null) { oGoods.TaxedPrice = "0"; }
                    if (oGoods.TaxedAmount == null) { oGoods.TaxedAmount = "0"; }
                    if (oGoods.TaxRate == null) { oGoods.TaxRate = "0"; }
                    if (oGoods.Tax == null) { oGoods.Tax = "0"; }
                }


                // intIsTaxInclusive 1 shows the taxed amount, price and discounted price; any
                // other value shows the untaxed ones. DiscPrice and TaxedDiscPrice are copied as
                // they are, not computed here.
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
                blnResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        /// <summary>
        /// Loads one item's stored purchase price and passes it to SetPurchasePrice. Returns true
        /// when no goods row matches, leaving oGoods unchanged. Returns false only when
        /// SetPurchasePrice fails or an exception is caught.
        /// </summary>
        static public async Task<bool> ReadPurchasePriceFromDB(GoodsChoseClass oGoods, CSClass moCS, CurrencyClass moCSCurreny, int intIsTaxInclusive)
        {
            bool blnResult = false;
            string strSql;
            try
            {
                // The column list depends on settings: the currency columns are selected only with
                // multi-currency purchasing, and purchase_price_big_unit only with double units
                // enabled.
                strSql = "select goods_id,purchase_price ";
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSql = strSql + ",currency_id_purchase,ex_rate_purchase ";
                }
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    strSql = strSql + ",purchase_price_big_unit";
                }
                strSql = strSql + " from goods  where goods_id=@goods_id";
                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(strSql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@goods_id", oGoods.GoodsID);
                        using (var dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                int intCurrencyIDPurchase;
                                if (gVar.SysPara.EnableMCurrencyPurchase)
                                {
                                    // currency_id_purchase is read only when it was selected.
                                    // Otherwise the price counts as the primary currency, which
                                    // SetPurchasePrice then compares with the supplier's currency
                                    // only if multi-currency purchasing is on.
                                    intCurrencyIDPurchase = int.Parse(dr["currency_id_purchase"].ToString());
                                }
                                else
                                {
                                    intCurrencyIDPurchase = gVar.PrimaryCurrency.CurrencyID;
                                }

                                string strPurchasePrice;
                                // Rows flagged UsingSmallUnit take purchase_price. The others take
                                // purchase_price_big_unit, which the query includes only when
                                // EnabledDoubleUnits is on.
                                if (oGoods.UsingSmallUnit)
                                {
                                    strPurchasePrice = dr["purchase_price"].ToString();
                                }
                                else
                                {
                                    strPurchasePrice = dr["purchase_price_big_unit"].ToString();
                                }

                                if (!SetPurchasePrice(oGoods, moCS, moCSCurreny, intCurrencyIDPurchase, strPurchasePrice, intIsTaxInclusive))
                                {
                                    return blnResult;
                                }

                            }

                        }
                    }
                }

                blnResult = true;


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnResult;
        }

        /// <summary>
        /// Batch form of ReadPurchasePriceFromDB. One query returns every item in the collection,
        /// and each result row is matched to a collection entry and passed to SetPurchasePrice.
        /// Returns false when no ids can be gathered. It also stops with false at the first
        /// SetPurchasePrice failure; entries priced before that point stay changed.
        /// </summary>
        static public async Task<bool> ReadAllPurchasePriceFromDB(ObservableCollection<GoodsChoseClass> mcolGoodsChose,
            CSClass moCS, CurrencyClass moCSCurreny, int intIsTaxInclusive)
        {
            bool blnResult = false;
            string strSql;
            string strAllGoodsIDInCollection;
            try
            {
                int intCurrencyIDPurchase;
                // sysFun.GetAllGoodsIDFromCollection supplies the text placed inside IN (...). An
                // empty result means there is nothing to read.
                strAllGoodsIDInCollection = sysFun.GetAllGoodsIDFromCollection(mcolGoodsChose);
                if (strAllGoodsIDInCollection.Length <= 0)
                {
                    return blnResult;
                }

                strSql = "select goods_id,purchase_price ";
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSql = strSql + ",currency_id_purchase,ex_rate_purchase ";
                }
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    strSql = strSql + ",purchase_price_big_unit";
                }

                // One round trip covers all items, with the id list text forming the body of the
                // IN clause.
                strSql = strSql + " from goods  where goods_id in (" + strAllGoodsIDInCollection + ")";
                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(strSql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        using (var dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                if (gVar.SysPara.EnableMCurrencyPurchase)
                                {
                                    intCurrencyIDPurchase = int.Parse(dr["currency_id_purchase"].ToString());
                                }
                                else
                                {
                                    intCurrencyIDPurchase = gVar.PrimaryCurrency.CurrencyID;
                                }

                                string strPurchasePrice;
                                int intGoodsID = int.Parse(dr["goods_id"].ToString());
                                int i;
                                // The break after a success means only the first entry with that
                                // GoodsID is updated, so an item listed twice gets the price on
                                // its first occurrence only. Entries whose GoodsID is null are
                                // skipped.
                                for (i = 0; i < mcolGoodsChose.Count; i++)
                                {
                                    if (mcolGoodsChose[i].GoodsID != null && intGoodsID == int.Parse(mcolGoodsChose[i].GoodsID))
                                    {
                                        if (mcolGoodsChose[i].UsingSmallUnit)
                                        {
                                            strPurchasePrice = dr["purchase_price"].ToString();
                                        }
                                        else
                                        {
                                            strPurchasePrice = dr["purchase_price_big_unit"].ToString();
                                        }
                                        if (SetPurchasePrice(mcolGoodsChose[i], moCS, moCSCurreny, intCurrencyIDPurchase, strPurchasePrice, intIsTaxInclusive))
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            return blnResult;
                                        }
                                    }
                                }



                            }

                        }
                    }
                }



                blnResult = true;


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnResult;
        }

        /// <summary>
        /// Writes each item's current price back to goods as its latest purchase price inside tran.
        /// Only goods whose updated_datetime_purchase is null or not later than strVoucherDate are
        /// updated, so a voucher dated earlier than the stored price does not replace it. Returns 1
        /// when there is nothing to do, the ExecuteNonQueryAsync result after a batch runs, and -1
        /// on an exception or a zero conversion rate.
        /// </summary>
        static public async Task<int> UpdateLatestPurchasePrice(MySqlTransaction tran, ObservableCollection<GoodsChoseClass> mcolGoodsChose,
         string strVoucherDate, int intOpType, CurrencyClass moCSCurreny, bool blnIsReturn = false)
        {
            int i;
            int intResult = -1;
            int intGoodsID;
            int intCurrencyIDPurchase = -1;
            string strSqlBatch = "";
            string strTmp = "";
            decimal dblPrice;
            dblPrice = 0;
            decimal dblPriceBigUnit;
            dblPriceBigUnit = 0;
            decimal dblConversionRate;
            dblConversionRate = 0;
            decimal dblExRate = 1;
            bool blnIsUpdate = true;
            DataTable dtbl = null;

            try
            {

                // Returns never update purchase prices and report success.
                if (blnIsReturn)
                {
                    return 1;
                }

                // An empty collection, or a single row with no GoodsID, counts as success with
                // nothing written.
                if (mcolGoodsChose.Count <= 0 || (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null))
                {
                    return 1;
                }

                //先将所涉及的物品的全部ID读取出来，
                strTmp = sysFun.GetAllGoodsIDFromCollection(mcolGoodsChose);
                if (strTmp.Length <= 0)
                {
                    intResult = 1;
                    return intResult;
                }
                // Reads, inside the same transaction, which of the ids may be updated, comparing
                // against the voucher date quoted by gFun.SngQuote. If none qualify, the method
                // returns 1.
                dtbl = await MySqlUtil.GetDataTableAsync("select goods_id from goods  where owner_id=" + gVar.gstrOwnerID
                    + " and goods_id in (" + strTmp + ") and (updated_datetime_purchase<=" + gFun.SngQuote(strVoucherDate)
                    + " or updated_datetime_purchase is null)", tran);
                if (dtbl == null || dtbl.Rows.Count <= 0)
                {
                    return 1;
                }

                // With multi-currency purchasing, the price is stored with the supplier's currency
                // id and exchange rate. Otherwise currency -1 and rate 1 are written.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    intCurrencyIDPurchase = moCSCurreny.CurrencyID;
                    dblExRate = moCSCurreny.ExRate;
                }
                else
                {
                    intCurrencyIDPurchase = -1;
                    dblExRate = 1;
                }
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        intGoodsID = int.Parse(mcolGoodsChose[i].GoodsID);
                        if (NeedUpdatePurchasePrice(dtbl, intGoodsID) == true)
                        {
                            // blnIsUpdate false marks a double-unit item, which needs both a
                            // small-unit and a big-unit price. For other items the big-unit price
                            // is written as 0.
                            if (gVar.SysPara.EnabledDoubleUnits && mcolGoodsChose[i].EnabledDoubleUnits)
                            {
                                blnIsUpdate = false;
                            }
                            else
                            {
                                blnIsUpdate = true;
                            }

                            // The stored price follows the same tax convention that
                            // SetPurchasePrice uses when reading it back: taxed when purchase
                            // prices are tax-inclusive, untaxed otherwise.
                            if (gVar.SysPara.IsPurchasePriceTaxInclusive)
                            {
                                dblPrice = gFun.MyRound(decimal.Parse(mcolGoodsChose[i].TaxedPrice),
                                  gVar.SysPara.PriceDP);
                            }
                            else
                            {
                                dblPrice = gFun.MyRound(decimal.Parse(mcolGoodsChose[i].UnitPrice),
                                  gVar.SysPara.PriceDP);
                            }

                            // A zero price is never written, so a free line leaves the goods'
                            // previous purchase price in place.
                            if (dblPrice != 0)
                            {
                                if (blnIsUpdate == false)
                                {
                                    dblConversionRate = gFun.MyRound(mcolGoodsChose[i].UnitConversionRate, gVar.SysPara.ConversationRateDP);
                                    // Example with conversion rate 12: a small-unit price of 2
                                    // gives a big-unit price of 24. A big-unit price of 24 is kept
                                    // as entered and gives a small-unit price of 24 / 12 = 2.
                                    if (mcolGoodsChose[i].UsingSmallUnit == true)
                                    {
                                        dblPriceBigUnit = dblPrice * dblConversionRate;
                                    }
                                    else
                                    {
                                        dblPriceBigUnit = gFun.MyRound(dblPrice, gVar.SysPara.PriceDP);
                                        if (dblConversionRate != 0)
                                        {
                                            dblPrice = dblPriceBigUnit / dblConversionRate;
                                        }
                                        else
                                        {
                                            // A big-unit row with a zero conversion rate has no
                                            // small-unit price, so the method shows two language
                                            // texts plus the goods code and returns -1. Nothing
                                            // has been written yet, because the batch runs only
                                            // after the loop.
                                            MessageBox.Show(gFun.ReadTextFromLanguage("30070") + "\n" + gFun.ReadTextFromLanguage("30213") + mcolGoodsChose[i].GoodsCode);
                                            return -1;
                                        }
                                    }
                                }
                                else
                                {
                                    dblPriceBigUnit = 0;
                                }

                                // Statements are joined with ';' and sent in one
                                // ExecuteNonQueryAsync call; each also filters on owner_id.
                                if (strSqlBatch.Length > 0)
                                {
                                    strSqlBatch = strSqlBatch + ";";
                                }
                                strSqlBatch = strSqlBatch + "update goods set purchase_price="
                                    + gFun.StandardSQLNumber(dblPrice.ToString())
                                    + ",purchase_price_big_unit=" + gFun.StandardSQLNumber(dblPriceBigUnit.ToString())
                                    + ",currency_id_purchase=" + gFun.StandardSQLNumber(intCurrencyIDPurchase.ToString())
                                    + ",ex_rate_purchase=" + gFun.StandardSQLNumber(dblExRate.ToString())
                                    + ",updated_datetime_purchase=" + gFun.SngQuote(strVoucherDate)
                                    + " where goods_id=" + mcolGoodsChose[i].GoodsID + " and owner_id=" + gVar.gstrOwnerID;
                            }
                        }
                    }
                }
                // If every item was skipped, because it was not eligible or had a zero price, the
                // result is 1 and the database is not touched.
                if (strSqlBatch.Length > 0)
                {

                    intResult = await MySqlUtil.ExecuteNonQueryAsync
                        (strSqlBatch, tran);


                }
                else
                {
                    intResult = 1;
                }
            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return intResult;

        }

        /// <summary>
        /// Fills cbo with the current owner's suppliers that have status_id 1, ordered by name. It
        /// selects row_id as supplier_id and cs_name as supplier_name, and passes blnAddEmptyItem
        /// on to sysFun.cboLoadFromDB. The method is async void, so callers cannot await it, and
        /// the combo may fill after the call returns.
        /// </summary>
        static public async void cboLoadSupplier(ComboBox cbo, bool blnAddEmptyItem = true)
        {
            try
            {
                string strSql = "select row_id as supplier_id,cs_name as supplier_name "
                    + " from customer_supplier "
                    + " where owner_id=" + gVar.gstrOwnerID
                    + " and type=" + Convert.ToInt32(gVar.CustomerSupplierType.CSUPPLIER).ToString()
                    + " and status_id=1 ";

                strSql = strSql + " order by cs_name";
                await sysFun.cboLoadFromDB(cbo, strSql, blnAddEmptyItem, false);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Reports whether the supplier appears in po, in pi rows with is_valid=1, in payment_bill
        /// or in money_io. The tables are probed in that order, each probe fetches at most one row,
        /// and the first hit returns true. conn is handed to every MySqlUtil.ExistsAsync call.
        /// After an exception the result is false, since any hit has already returned.
        /// </summary>
        static public async Task<bool> IsTransactedSupplier(string strSupplierID, MySqlConnection conn = null)
        {
            bool blnExisted = false;
            try
            {
                blnExisted = await MySqlUtil.ExistsAsync("select owner_id from po where supplier_id=@supplier_id limit 0,1 ", null, conn,
                    new MySqlParameter("@supplier_id", strSupplierID));
                if (blnExisted)
                {
                    return blnExisted;
                }

                blnExisted = await MySqlUtil.ExistsAsync("select owner_id from pi where is_valid=1 and supplier_id=@supplier_id limit 0,1 ", null, conn,
                    new MySqlParameter("@supplier_id", strSupplierID));
                if (blnExisted)
                {
                    return blnExisted;
                }

                blnExisted = await MySqlUtil.ExistsAsync("select owner_id from payment_bill where supplier_id=@supplier_id limit 0,1 ", null, conn,
                    new MySqlParameter("@supplier_id", strSupplierID));
                if (blnExisted)
                {
                    return blnExisted;
                }

                blnExisted = await MySqlUtil.ExistsAsync("select owner_id from money_io where customer_supplier_id=@supplier_id limit 0,1 ", null, conn,
                    new MySqlParameter("@supplier_id", strSupplierID));
                if (blnExisted)
                {
                    return blnExisted;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnExisted;
        }
        /// <summary>
        /// True when the current owner already has a supplier-type customer_supplier row with
        /// exactly this cs_name. The name is bound as a parameter, and an exception gives false.
        /// </summary>
        static public async Task<bool> ExistedSupplierName(string strSupplierName)
        {
            bool blnExisted = false;
            try
            {
                blnExisted = await MySqlUtil.ExistsAsync("select row_id  from customer_supplier "
                    + " where cs_name=@cs_name"
                    + " and owner_id = " + gVar.gstrOwnerID
                    + " and type=" + Convert.ToInt32(gVar.CustomerSupplierType.CSUPPLIER).ToString()
                    + " limit 0,1 ", null, null, new MySqlParameter("@cs_name", strSupplierName));
                if (blnExisted)
                {
                    return blnExisted;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnExisted;
        }

        /// <summary>
        /// Returns the row_id of the current owner's supplier with this name, as
        /// MySqlUtil.GetSingleValueAsync gives it, or null if an exception was caught.
        /// </summary>
        static public async Task<string> GetSupplierID(string strSupplierName)
        {
            string strId = null;
            try
            {
                strId = await MySqlUtil.GetSingleValueAsync("select row_id from customer_supplier where cs_name=@cs_name"
                    + " and owner_id=" + gVar.gstrOwnerID
                    + " and type=" + Convert.ToInt32(gVar.CustomerSupplierType.CSUPPLIER).ToString(),
                    null, null, new MySqlParameter("@cs_name", strSupplierName));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strId;
        }

        /// <summary>
        /// Same lookup pattern for supplier_category, but run inside tran, so a category inserted
        /// earlier in that transaction can be found.
        /// </summary>
        static public async Task<string> GetSupplierCategoryID(string strCategoryName, MySqlTransaction tran)
        {
            string strId = null;
            try
            {
                strId = await MySqlUtil.GetSingleValueAsync("select category_id from supplier_category where category_name=@category_name"
                    + " and owner_id=" + gVar.gstrOwnerID, tran, null, new MySqlParameter("@category_name", strCategoryName));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strId;
        }

        /// <summary>
        /// Returns the poid stored on the pi row with this piid for the current owner, or null if
        /// an exception was caught.
        /// </summary>
        static public async Task<string> GetPOIDByPIID(string strPIID)
        {
            string strPOID = null;
            try
            {
                strPOID = await MySqlUtil.GetSingleValueAsync("select poid from pi where piid=@piid and owner_id=" + gVar.gstrOwnerID,
                    null, null, new MySqlParameter("@piid", strPIID));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strPOID;
        }

        /// <summary>
        /// Builds a parenthesised, comma-separated list of the gVar.VoucherType numbers for
        /// purchase, PO deposit, freight, payment and purchase return, ready to follow an SQL IN.
        /// The text follows whatever values that enum holds.
        /// </summary>
        static public string GetAllVoucherTypeForSupplierStatement()
        {
            string GetAllVoucherTypeForSupplierStatement = null;
            try
            {
                GetAllVoucherTypeForSupplierStatement = "("
                   + Convert.ToInt32(gVar.VoucherType.Purchase).ToString()
                   + "," + Convert.ToInt32(gVar.VoucherType.PODeposit).ToString()
                   + "," + Convert.ToInt32(gVar.VoucherType.Freight).ToString()
                   + "," + Convert.ToInt32(gVar.VoucherType.Payment).ToString()
                   + "," + Convert.ToInt32(gVar.VoucherType.PurchaseReturn).ToString()
                   + ")";

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return GetAllVoucherTypeForSupplierStatement;
        }

        /// <summary>
        /// Recomputes one purchase order's received quantities inside tran from its purchase
        /// stock_io rows, then the order's total and status. The steps must run in this order.
        /// First every po_detail rec_qty is zeroed, so lines with no receipts end at 0. Then each
        /// received line is written, then po.total_rec_qty, then status_id from a fresh read of
        /// po_detail. A negative result at any step returns false without running the later steps.
        /// </summary>
        static public async Task<bool> UpdateRecQty(MySqlTransaction tran, string strPOID)
        {
            //通过出库单更新采购单明细的 已发货数量  和已发货的列表。不过，退货=出库 但数量在数据库中是负的。

            bool blnResult = false;
            string strSql, strSqlBatch, strQty, strShippedRowID, strTotalShippedQty, strGoodsID, strUnitID, strPrice;
            int intResult;
            int intI;
            int intStatus = 0;
            int intCount = 0;
            int intCountOfShipped;

            ObservableCollection<ShippedQtyClass> colUpdateShipQty = new ObservableCollection<ShippedQtyClass>();

            decimal dblTotalRecQty;
            dblTotalRecQty = 0;


            try
            {
                colUpdateShipQty.Clear();
                //下面更新 po_detail中的已发货数量rec_qty
                strSql = "update po_detail set rec_qty=0,rec_qty_small_unit=0  where poid=@poid and owner_id=" + gVar.gstrOwnerID;
                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, null, new MySqlParameter("@poid", strPOID));
                if (intResult < 0)
                {
                    return blnResult;
                }


                // Groups the PO's purchase stock_io rows by goods, po_detail row and unit, summing
                // abs(qty) so rows stored as negative still add positively. The join to po_detail
                // keeps only receipts tied to an existing detail row of the same goods. The join
                // to goods supplies the unit data.
                strSql = "SELECT stock_io.goods_id,stock_io.unit_id,stock_io.row_id_of_po_detail,sum(abs(stock_io.qty)) as total_shipped,"
                  + "goods.enabled_double_units,goods.unit_conversion_rate,goods.small_unit_id,goods.big_unit_id "
                  + " FROM stock_io "
                  + " inner join po_detail on po_detail.goods_id=stock_io.goods_id "
                  + " and po_detail.row_id=stock_io.row_id_of_po_detail "
                  + " inner join goods on goods.goods_id = stock_io.goods_id "
                  + " where stock_io.poid = @poid and stock_io.owner_id=" + gVar.gstrOwnerID + " and stock_io.voucher_type_id = "
                  + Convert.ToInt32(gVar.VoucherType.Purchase).ToString() + " group by stock_io.goods_id,stock_io.row_id_of_po_detail,stock_io.unit_id "
                  + " order by stock_io.goods_id ";

                colUpdateShipQty.Clear();
                using (MySqlCommand cmd = new MySqlCommand(strSql, tran.Connection, tran))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@poid", strPOID);
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            strGoodsID = dr["goods_id"].ToString();
                            strTotalShippedQty = dr["total_shipped"].ToString();
                            strUnitID = dr["unit_id"].ToString();
                            strPrice = dr["small_unit_id"].ToString();
                            ShippedQtyClass oShip = new ShippedQtyClass();

                            oShip.GoodsID = strGoodsID;
                            oShip.RowIDOfPODetail = dr["row_id_of_po_detail"].ToString();
                            oShip.UnitID = strUnitID;
                            oShip.ShippedQty = strTotalShippedQty;
                            // A receipt counts in small units when the goods has double units
                            // disabled or was received in its small unit. Otherwise the quantity
                            // is multiplied by unit_conversion_rate and rounded to QtyDP; for
                            // example, 3 big units at rate 12 give 36.
                            if (int.Parse(dr["enabled_double_units"].ToString()) == 0 || strUnitID == dr["small_unit_id"].ToString())
                            {
                                oShip.IsSmallUnit = 1;
                                oShip.ShippedQtySmallUnit = oShip.ShippedQty;
                            }
                            else
                            {
                                oShip.IsSmallUnit = 0;
                                oShip.ShippedQtySmallUnit = gFun.MyRound(decimal.Parse(oShip.ShippedQty)
                                    * decimal.Parse(dr["unit_conversion_rate"].ToString()), gVar.SysPara.QtyDP).ToString();
                            }

                            colUpdateShipQty.Add(oShip);

                        }
                    }
                }

                if (colUpdateShipQty.Count > 0)
                {
                    strSqlBatch = "";
                    dblTotalRecQty = 0;
                    for (intI = 0; intI < colUpdateShipQty.Count; intI++)
                    {
                        if (strSqlBatch.Length > 0)
                        {
                            strSqlBatch = strSqlBatch + ";";
                        }
                        // Writes one update per grouped receipt, all sharing the single @poid
                        // parameter. A detail row received in two different units yields two
                        // statements, and the values of the later statement remain.
                        strSqlBatch = strSqlBatch + "update po_detail set " +
                                 " rec_qty=" + gFun.StandardSQLNumber(colUpdateShipQty[intI].ShippedQty)
                                 + ",rec_qty_small_unit=" + gFun.StandardSQLNumber(colUpdateShipQty[intI].ShippedQtySmallUnit)
                                + " where goods_id=" + colUpdateShipQty[intI].GoodsID
                                + " and  poid=@poid"
                                + " and row_id=" + colUpdateShipQty[intI].RowIDOfPODetail + " and owner_id=" + gVar.gstrOwnerID;
                        // The header total adds each group's ShippedQty in that group's own unit,
                        // not the small-unit figure.
                        dblTotalRecQty = dblTotalRecQty + gFun.MyRound(decimal.Parse(colUpdateShipQty[intI].ShippedQty), gVar.SysPara.QtyDP);
                    }
                    if (strSqlBatch.Length > 0)
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlBatch, tran, null, new MySqlParameter("@poid", strPOID));
                        if (intResult < 0)
                        {
                            return blnResult;
                        }
                    }
                }

                //更新 采购订单表头的 已发货数量等字段。

                strSql = "update po set "
                        + " total_rec_qty=" + gFun.StandardSQLNumber(dblTotalRecQty.ToString())
                        + " where  poid=@poid";
                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, null, new MySqlParameter("@poid", strPOID));
                if (intResult < 0)
                {
                    return blnResult;
                }


                //智能判断一下，发货数量为负，说明建红字出库单；此时直接置为0。
                if (dblTotalRecQty <= 0)
                {
                    intStatus = 0;
                }
                else
                {
                    // status_id stays 0 when the net total is zero or less. Otherwise each
                    // po_detail row counts as covered when rec_qty is at least qty; here
                    // strShippedRowID holds the rec_qty text. Example: rows with qty 10 and 5 and
                    // rec_qty 10 and 2 give 1 covered out of 2, so status 1. All rows covered
                    // gives 3.
                    strSql = "SELECT * FROM po_detail  where  poid = @poid order by row_id ";
                    using (MySqlCommand cmd = new MySqlCommand(strSql, tran.Connection, tran))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@poid", strPOID);
                        using (var dr = await cmd.ExecuteReaderAsync())
                        {
                            intCount = 0;
                            intCountOfShipped = 0;
                            while (await dr.ReadAsync())
                            {
                                intCount = intCount + 1;
                                strQty = dr["qty"].ToString();
                                strShippedRowID = dr["rec_qty"].ToString();

                                if (decimal.Parse(strShippedRowID) >= decimal.Parse(strQty))
                                {
                                    intCountOfShipped = intCountOfShipped + 1;
                                }

                            }

                        }
                    }


                    if (intCountOfShipped >= intCount)
                    {
                        intStatus = 3;
                    }
                    else
                    {
                        intStatus = 1;
                    }
                }

                strSql = "update po set "
                        + " status_id=" + intStatus.ToString()
                        + " where poid=@poid";
                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, null, new MySqlParameter("@poid", strPOID));
                if (intResult < 0)
                {
                    return blnResult;
                }

                blnResult = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;


        }

        /// <summary>
        /// Recomputes price text for row intI in a fixed order, each step enabled by its flag:
        /// taxed price from taxed amount, unit price from amount, unit price from taxed price, then
        /// taxed price from unit price. A later step sees the value an earlier step just set. A
        /// zero quantity returns at once and skips the remaining steps, while null or blank inputs
        /// skip only their own step. Rows are changed in place.
        /// </summary>
        static public void UpdatePrice(ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intI,
            bool blnUpdateTaxedPriceFromTaxedAmount, bool blnUpdateUnitPriceFromAmount,
            bool blnUpdateUnitPriceFromTaxedPrice, bool blnUpdateTaxedPriceFromUnitPrice)
        {


            try
            {
                //计算单价或含税单价
                decimal dblUnitPrice, dblTaxedPrice, dblTaxRate, dblQty, dblAmount, dblTaxedAmount;
                if (blnUpdateTaxedPriceFromTaxedAmount == true)
                {
                    if (mcolGoodsChose[intI].QTY != null && mcolGoodsChose[intI].QTY.Trim().Length > 0)
                    {
                        if (mcolGoodsChose[intI].TaxedAmount != null && mcolGoodsChose[intI].TaxedAmount.Trim().Length > 0)
                        {
                            dblQty = decimal.Parse(mcolGoodsChose[intI].QTY);
                            if (dblQty == 0)
                            {
                                return;
                            }
                            dblTaxedAmount = decimal.Parse(mcolGoodsChose[intI].TaxedAmount);
                            // Example: a taxed amount of 226 over qty 2 gives a taxed price of
                            // 113, formatted to PriceDP by gFun.Thousands.
                            mcolGoodsChose[intI].TaxedPrice = gFun.Thousands(dblTaxedAmount / dblQty, gVar.SysPara.PriceDP);
                        }
                    }
                }

                if (blnUpdateUnitPriceFromAmount == true)
                {
                    if (mcolGoodsChose[intI].QTY != null && mcolGoodsChose[intI].QTY.Trim().Length > 0)
                    {
                        if (mcolGoodsChose[intI].Amount != null && mcolGoodsChose[intI].Amount.Trim().Length > 0)
                        {
                            dblQty = decimal.Parse(mcolGoodsChose[intI].QTY);
                            if (dblQty == 0)
                            {
                                return;
                            }
                            dblAmount = decimal.Parse(mcolGoodsChose[intI].Amount);
                            mcolGoodsChose[intI].UnitPrice = gFun.Thousands(dblAmount / dblQty, gVar.SysPara.PriceDP);
                        }
                    }
                }

                if (blnUpdateUnitPriceFromTaxedPrice == true)
                {
                    if (mcolGoodsChose[intI].TaxRate != null && mcolGoodsChose[intI].TaxRate.Trim().Length > 0)
                    {
                        if (mcolGoodsChose[intI].TaxedPrice != null && mcolGoodsChose[intI].TaxedPrice.Trim().Length > 0)
                        {
                            dblTaxRate = decimal.Parse(mcolGoodsChose[intI].TaxRate) / 100;
                            // Math.Abs makes the derived unit price non-negative even when a row
                            // carries negative values. For example, 113 at rate 13 gives 113 /
                            // 1.13 = 100.
                            dblTaxedPrice = Math.Abs(decimal.Parse(mcolGoodsChose[intI].TaxedPrice));
                            mcolGoodsChose[intI].UnitPrice = gFun.Thousands(dblTaxedPrice / (1 + dblTaxRate), gVar.SysPara.PriceDP);
                        }
                    }
                }

                if (blnUpdateTaxedPriceFromUnitPrice == true)
                {
                    if (mcolGoodsChose[intI].UnitPrice != null && mcolGoodsChose[intI].UnitPrice.Trim().Length > 0)
                    {
                        if (mcolGoodsChose[intI].TaxRate != null && mcolGoodsChose[intI].TaxRate.Trim().Length > 0)
                        {
                            // A unit price of 100 at rate 13 gives a taxed price of 113; the
                            // result is again non-negative because of Math.Abs.
                            dblUnitPrice = Math.Abs(decimal.Parse(mcolGoodsChose[intI].UnitPrice));

                            dblTaxRate = decimal.Parse(mcolGoodsChose[intI].TaxRate) / 100;
                            mcolGoodsChose[intI].TaxedPrice = gFun.Thousands(dblUnitPrice * (1 + dblTaxRate), gVar.SysPara.PriceDP);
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
        /// Recomputes the amounts from quantity and prices, then tax as taxed amount minus amount,
        /// each part enabled by its flag. The amount steps need a quantity, but the tax step does
        /// not: it uses whatever Amount and TaxedAmount the row holds. Example: qty 2, unit price
        /// 100 and taxed price 113 give amount 200, taxed amount 226 and tax 26.
        /// </summary>
        static public void UpdateAmount(ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intI,
            bool blnNeedUpdateAmount = true, bool blnNeedUpdateTaxedAmount = true,
            bool blnNeedUpdateTax = true)
        {
            try
            {
                decimal dblAmount, dblTaxedAmount, dblQty, dblUnitPrice, dblTaxedPrice, dblTax;
                //计算合计金额或含税合计金额
                if (mcolGoodsChose[intI].QTY != null && mcolGoodsChose[intI].QTY.Trim().Length > 0)
                {
                    dblQty = decimal.Parse(mcolGoodsChose[intI].QTY);
                    if (blnNeedUpdateAmount == true)
                    {
                        if (mcolGoodsChose[intI].UnitPrice != null && mcolGoodsChose[intI].UnitPrice.Trim().Length > 0)
                        {
                            dblUnitPrice = decimal.Parse(mcolGoodsChose[intI].UnitPrice);
                            mcolGoodsChose[intI].Amount = gFun.Thousands(dblQty * dblUnitPrice, gVar.SysPara.AmountDP);
                        }
                    }
                    if (blnNeedUpdateTaxedAmount == true)
                    {
                        if (mcolGoodsChose[intI].TaxedPrice != null && mcolGoodsChose[intI].TaxedPrice.Trim().Length > 0)
                        {
                            dblTaxedPrice = decimal.Parse(mcolGoodsChose[intI].TaxedPrice);
                            mcolGoodsChose[intI].TaxedAmount = gFun.Thousands(dblQty * dblTaxedPrice, gVar.SysPara.AmountDP);
                        }
                    }
                }
                //计算税额
                if (blnNeedUpdateTax == true)
                {
                    if (mcolGoodsChose[intI].Amount != null && mcolGoodsChose[intI].Amount.Trim().Length > 0)
                    {
                        if (mcolGoodsChose[intI].TaxedAmount != null && mcolGoodsChose[intI].TaxedAmount.Trim().Length > 0)
                        {
                            dblAmount = decimal.Parse(mcolGoodsChose[intI].Amount);
                            dblTaxedAmount = decimal.Parse(mcolGoodsChose[intI].TaxedAmount);
                            // Tax is the difference of the two rounded amounts, so it always
                            // agrees with the figures the row shows.
                            dblTax = dblTaxedAmount - dblAmount;
                            mcolGoodsChose[intI].Tax = gFun.Thousands(dblTax, gVar.SysPara.AmountDP);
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
        /// Inserts a supplier row when intOpType is OP_TYPE_ADD, and otherwise updates the row
        /// whose row_id is strSupplierID. Returns the ExecuteNonQueryAsync result, or -1 if an
        /// exception was caught. Name, code, description, category, shipping flag and payment terms
        /// are bound as parameters. Owner, type, user id, initial due and exchange rate are written
        /// into the SQL text. The update also sets modified_by and modified_datetime.
        /// </summary>
        static public async Task<int> SaveSupplier(MySqlTransaction tran, int intOpType, string strCode, string strSupplierName, string strCategoryID,
        string strDesc, string strInitialDue, string strSupplierID, string strPaymentTermsID, string strIsShippingCompany = "0",
        int intCurrencyID = -1, decimal decExRate = 1)
        {
            int intResult = -1;
            string strSql;
            try
            {
                // A missing category becomes "-1" and a null description becomes an empty string
                // before they are bound.
                if (strCategoryID == null || strCategoryID.Length <= 0)
                {
                    strCategoryID = "-1";
                }
                if (strDesc == null || strDesc.Length <= 0)
                {
                    strDesc = "";
                }

                if (intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    strSql = "insert into customer_supplier(owner_id,cs_name,type,supplier_category_id,description,"
                        + "initial_due,created_by,cs_code,is_shipping_company,payment_terms_id,currency_id,initial_ex_rate"
                        + ")value(" + gVar.gstrOwnerID + ",@cs_name"
                        + "," + Convert.ToInt32(gVar.CustomerSupplierType.CSUPPLIER).ToString() + ",@supplier_category_id,@description"
                        + "," + gFun.StandardSQLNumber(strInitialDue) + "," + gVar.gUser.UserID.ToString() + ",@cs_code"
                        + ",@is_shipping_company"
                        + ",@payment_terms_id," + intCurrencyID.ToString() + "," + gFun.StandardSQLNumber(decExRate.ToString()) + ")";
                }
                else
                {
                    strSql = "update customer_supplier set supplier_category_id=@supplier_category_id"
                        + ",description=@description,initial_due=" + gFun.StandardSQLNumber(strInitialDue)
                        + ",modified_by=" + gVar.gUser.UserID.ToString() + ",modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime())
                        + ",cs_name=@cs_name"
                        + ",cs_code=@cs_code"
                        + ",is_shipping_company=@is_shipping_company"
                        + ",payment_terms_id=@payment_terms_id"
                        + ",initial_ex_rate=" + gFun.StandardSQLNumber(decExRate.ToString())
                        + " where row_id =@row_id";
                }
                // The same seven parameters are bound for both statements; the insert has no
                // @row_id in its text.
                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, null,
                    new MySqlParameter("@cs_name", strSupplierName),
                    new MySqlParameter("@description", strDesc),
                    new MySqlParameter("@cs_code", strCode),
                    new MySqlParameter("@supplier_category_id", strCategoryID),
                    new MySqlParameter("@is_shipping_company", strIsShippingCompany),
                    new MySqlParameter("@payment_terms_id", strPaymentTermsID),
                    new MySqlParameter("@row_id", strSupplierID));

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }

        /// <summary>
        /// Handles edits in an amount box whose Tag holds the row's SN; empty text does nothing.
        /// When blnIsReturn is true and the text has no '-', a minus sign is prefixed to the local
        /// copy rgstrTmp. The first row with a non-null GoodsID and a matching SN is recomputed,
        /// and the loop then stops.
        /// </summary>
        static public void txtAmount_TextChanged(object sender, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose
            , bool blnIsReturn = false)
        {
            try
            {
                int intI;
                TextBox txtTmp = sender as TextBox;
                string rgstrTmp = txtTmp.Text.Trim().ToString();
                if (rgstrTmp.Length <= 0)
                {
                    return;
                }
                if (blnIsReturn && !rgstrTmp.Contains("-"))
                {
                    rgstrTmp = "-" + rgstrTmp;
                }
                string strSN = txtTmp.Tag.ToString();
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].SN.Equals(strSN))
                    {

                        // decimal.Parse throws on a blank quantity, which lands in the catch. A
                        // zero quantity stops here, because prices cannot be derived from an
                        // amount divided by it.
                        if (decimal.Parse(mcolGoodsChose[intI].QTY) == 0)
                        {
                            return;
                        }

                        // The unit price is derived from the typed Amount, then the taxed price
                        // from that unit price. UpdateAmount then refreshes only the taxed amount
                        // and tax, leaving Amount as typed. Example: amount 200 and qty 2 give
                        // unit price 100, taxed price 113 at rate 13, taxed amount 226 and tax 26.
                        UpdatePrice(ref mcolGoodsChose, intI, false, true, false, true);
                        UpdateAmount(ref mcolGoodsChose, intI, false, true);

                        break;

                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Handles edits in a unit-price box. It finds the first row whose SN matches the box's
        /// Tag, derives the taxed price from the unit price, then lets UpdateAmount with its
        /// defaults recompute amount, taxed amount and tax. There is no zero-quantity check here; a
        /// quantity of 0 simply gives zero amounts.
        /// </summary>
        static public void txtUnitPrice_TextChanged(object sender, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            try
            {
                int intI;
                TextBox txtTmp = sender as TextBox;
                if (txtTmp.Text.Trim().ToString().Length <= 0)
                {
                    return;
                }

                string strSN = txtTmp.Tag.ToString();
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].SN.Equals(strSN))
                    {
                        UpdatePrice(ref mcolGoodsChose, intI, false, false, false, true);
                        UpdateAmount(ref mcolGoodsChose, intI);
                        break;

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
