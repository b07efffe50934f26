/*
 * Fills placeholder codes in a spreadsheet's cell grid with values from statement rows, chosen
 * goods rows and a document's shipping fields. Statement codes overwrite a whole column with one
 * item's field per row. Goods codes go through ReplaceItemCodesByCol, which uses IsCodeMatched to
 * find the cells that hold one of the code's bracketed tokens, and RepalceCellItemCodes to fill
 * that code's template for the item on that row. System switches in gVar.SysPara and the document
 * kind in msgId decide which placeholders are filled. Errors are shown in a message box, not
 * thrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using System.Windows;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        #region Statement

        /// <summary>
        /// Writes into column intCol of araryData, rows intFromRow to intToRow inclusive, one field
        /// of the statement item at the same offset; strCode decides which field. Row i reads
        /// colStatement[i - intFromRow], so the collection needs at least intToRow - intFromRow + 1
        /// items. A shorter one throws partway through, and rows already written stay written.
        /// Returns true once a known code is handled, and false for a null, empty or unknown code
        /// or after an exception. Unlike the goods path, the whole cell is overwritten, not a
        /// placeholder inside it.
        /// </summary>
        private static bool ReplaceStatementItemCodes(int msgId, ref object[,] araryData, ObservableCollection<StatementItemClass> colStatement, CurrencyClass moCurrency, int intCol, string strCode, int intFromRow, int intToRow)
        {
            // Becomes the result only when no branch returns true first, that is for an unknown
            // code or after an exception.
            bool isFound = false;
            try
            {
                // Codes that IsCode rejects skip every branch and end as false, leaving the grid
                // unchanged.
                if (strCode != null && strCode.Length > 0 && IsCode(strCode))
                {
                    int i;
                    string itemValue;
                    // The serial number matches the code exactly, so a code with other text around
                    // the SN placeholder falls through to the later branches.
                    if (strCode.Equals(FIELD_SN))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            if (colStatement[i - intFromRow].SN == null)
                            {
                                // An item without an SN gets an empty cell, but it still counts as
                                // a position, so the numbering of later rows skips a number.
                                araryData[i, intCol] = null;
                            }
                            else
                            {
                                // Numbers come from the row's position, not from the stored SN.
                                // With intFromRow 5, row 7 gets "3".
                                araryData[i, intCol] = (i - intFromRow + 1).ToString();
                            }
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_VOUCHER_DATE))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            // Plain fields are copied as they are. Only money fields below get a
                            // currency prefix.
                            araryData[i, intCol] = colStatement[i - intFromRow].VoucherDate;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_VOUCHER_NO))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            araryData[i, intCol] = colStatement[i - intFromRow].VoucherNo;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_VOUCHER_TYPE))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            araryData[i, intCol] = colStatement[i - intFromRow].VoucherTypeName;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_DEBIT))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            if (colStatement[i - intFromRow].Debit != null)
                            {
                                // Money fields join moCurrency.CurrencySymbol and the value as
                                // strings. A symbol "$" and a debit of 12.50 give "$12.50". A null
                                // value leaves the cell null, so no bare symbol appears.
                                itemValue = moCurrency.CurrencySymbol + colStatement[i - intFromRow].Debit;
                            }
                            else
                            {
                                itemValue = null;
                            }
                            araryData[i, intCol] = itemValue;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_CREDIT))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            if (colStatement[i - intFromRow].Credit != null)
                            {
                                itemValue = moCurrency.CurrencySymbol + colStatement[i - intFromRow].Credit;
                            }
                            else
                            {
                                itemValue = null;
                            }
                            araryData[i, intCol] = itemValue;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_BALANCE))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            if (colStatement[i - intFromRow].Balance != null)
                            {
                                itemValue = moCurrency.CurrencySymbol + colStatement[i - intFromRow].Balance;
                            }
                            else
                            {
                                itemValue = null;
                            }
                            araryData[i, intCol] = itemValue;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_DESC))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            araryData[i, intCol] = colStatement[i - intFromRow].Desc;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_CUSTOMER_PO_NO))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            araryData[i, intCol] = colStatement[i - intFromRow].CustomerPONO;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_GOODS_CODE))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            araryData[i, intCol] = colStatement[i - intFromRow].GoodsCode;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_BARCODE))
                    {
                        // With barcodes switched off, the column keeps its current contents, yet
                        // true is still returned, so the code counts as handled.
                        if (gVar.SysPara.EnabledBarcode)
                        {
                            for (i = intFromRow; i <= intToRow; i++)
                            {
                                araryData[i, intCol] = colStatement[i - intFromRow].Barcode;
                            }
                        }
                        // Returning here, outside the switch check, is what makes a disabled
                        // barcode code count as found.
                        return true;
                    }
                    else if (strCode.Equals(FIELD_BRAND))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            araryData[i, intCol] = colStatement[i - intFromRow].BrandName;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_MODEL))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            araryData[i, intCol] = colStatement[i - intFromRow].Model;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_SPEC))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            araryData[i, intCol] = colStatement[i - intFromRow].Spec;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_CATEGORY))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            araryData[i, intCol] = colStatement[i - intFromRow].Category;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_UNIT_PRICE))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            if (colStatement[i - intFromRow].UnitPrice != null)
                            {
                                itemValue = moCurrency.CurrencySymbol + colStatement[i - intFromRow].UnitPrice;
                            }
                            else
                            {
                                itemValue = null;
                            }
                            araryData[i, intCol] = itemValue;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_DISPLAYED_PRICE))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            if (colStatement[i - intFromRow].UnitPrice != null)
                            {
                                // The displayed price uses the same symbol prefix as the unit
                                // price, so both cells look alike apart from their numbers.
                                itemValue = moCurrency.CurrencySymbol + colStatement[i - intFromRow].DiplayedPrice;
                            }
                            else
                            {
                                itemValue = null;
                            }
                            araryData[i, intCol] = itemValue;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_AMOUNT))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            if (colStatement[i - intFromRow].Amount != null)
                            {
                                itemValue = moCurrency.CurrencySymbol + colStatement[i - intFromRow].Amount;
                            }
                            else
                            {
                                itemValue = null;
                            }
                            araryData[i, intCol] = itemValue;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_DISPLAYED_AMOUNT))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            if (colStatement[i - intFromRow].UnitPrice != null)
                            {
                                itemValue = moCurrency.CurrencySymbol + colStatement[i - intFromRow].DiplayedAmount;
                            }
                            else
                            {
                                itemValue = null;
                            }
                            araryData[i, intCol] = itemValue;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_AFTER_TAX_PRICE) ||
                             strCode.Equals(FIELD_TAX_INCLUSIVE_PRICE))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            if (colStatement[i - intFromRow].AfterTaxPrice != null)
                            {
                                itemValue = moCurrency.CurrencySymbol + colStatement[i - intFromRow].AfterTaxPrice;
                            }
                            else
                            {
                                itemValue = null;
                            }
                            araryData[i, intCol] = itemValue;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_AFTER_TAX_AMOUNT) ||
                             strCode.Equals(FIELD_TAX_INCLUSIVE_AMOUNT))
                    {
                        // Same as the price pair above: either name gives the after-tax amount
                        // with a currency prefix.
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            if (colStatement[i - intFromRow].AfterTaxAmount != null)
                            {
                                itemValue = moCurrency.CurrencySymbol + colStatement[i - intFromRow].AfterTaxAmount;
                            }
                            else
                            {
                                itemValue = null;
                            }
                            araryData[i, intCol] = itemValue;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_TAX_RATE_PER_ROW) ||
                             strCode.Equals(FIELD_ITEM_TAX_RATE))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            araryData[i, intCol] = colStatement[i - intFromRow].TaxRate;
                        }
                        return true;
                    }
                    else if (strCode.Equals(FIELD_TAX_PER_ROW) ||
                             strCode.Equals(FIELD_ITEM_TAX))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            if (colStatement[i - intFromRow].Tax != null)
                            {
                                itemValue = moCurrency.CurrencySymbol + colStatement[i - intFromRow].Tax;
                            }
                            else
                            {
                                itemValue = null;
                            }
                            araryData[i, intCol] = itemValue;
                        }
                        return true;
                    }
                    else if (strCode.Contains(FIELD_QTY))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            araryData[i, intCol] = colStatement[i - intFromRow].Qty;
                        }
                        return true;
                    }
                    else if (strCode.Contains(FIELD_UNIT))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            araryData[i, intCol] = colStatement[i - intFromRow].UnitName;
                        }
                        return true;
                    }
                    else if (strCode.Contains(FIELD_REMARK))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            araryData[i, intCol] = colStatement[i - intFromRow].Remark;
                        }
                        return true;
                    }
                    else if (strCode.Contains(FIELD_GOODS_NAME))
                    {
                        for (i = intFromRow; i <= intToRow; i++)
                        {
                            araryData[i, intCol] = colStatement[i - intFromRow].GoodsName;
                        }
                        return true;
                    }
                    else if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        if (strCode.Equals(FIELD_UDF1))
                        {
                            // A disabled single UDF still returns true and leaves the column
                            // unchanged, so the code is not treated as unknown.
                            if (gVar.SysPara.EnabledGoodsUDF1)
                            {
                                for (i = intFromRow; i <= intToRow; i++)
                                {
                                    araryData[i, intCol] = colStatement[i - intFromRow].UDF1;
                                }
                            }
                            return true;
                        }
                        else if (strCode.Equals(FIELD_UDF2))
                        {
                            if (gVar.SysPara.EnabledGoodsUDF2)
                            {
                                for (i = intFromRow; i <= intToRow; i++)
                                {
                                    araryData[i, intCol] = colStatement[i - intFromRow].UDF2;
                                }
                            }
                            return true;
                        }
                        else if (strCode.Equals(FIELD_UDF3))
                        {
                            if (gVar.SysPara.EnabledGoodsUDF3)
                            {
                                for (i = intFromRow; i <= intToRow; i++)
                                {
                                    araryData[i, intCol] = colStatement[i - intFromRow].UDF3;
                                }
                            }
                            return true;
                        }
                        else if (strCode.Equals(FIELD_UDF4))
                        {
                            if (gVar.SysPara.EnabledGoodsUDF4)
                            {
                                for (i = intFromRow; i <= intToRow; i++)
                                {
                                    araryData[i, intCol] = colStatement[i - intFromRow].UDF4;
                                }
                            }
                            return true;
                        }
                        else if (strCode.Equals(FIELD_UDF5))
                        {
                            if (gVar.SysPara.EnabledGoodsUDF5)
                            {
                                for (i = intFromRow; i <= intToRow; i++)
                                {
                                    araryData[i, intCol] = colStatement[i - intFromRow].UDF5;
                                }
                            }
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as an index past the end of colStatement or a null
                // moCurrency, is shown to the user and turns into a false result.
                MessageBox.Show(ex.Message);
            }
            // Reached only when no branch returned, so the result is false.
            return isFound;
        }

        #endregion

        #region GoodsImported

        private static bool found22(string strCode, object[,] araryData, int intRow, int intCol)
        {
            // Returns true whatever its arguments.
            return true;
        }

        /// <summary>
        /// intIndex index in colGoodsChose
        /// intRow index in araryData
        /// </summary>
        private static string RepalceCellItemCodes(int msgId, int intRow, int intCol, string strCode, ref object[,] araryData, ObservableCollection<GoodsChoseClass> colGoodsChose, int intIndex, int intFromRow, CurrencyClass moCSCurreny)
        {
            // The result starts from strCode, the template, not from the cell's current text, so
            // the cell ends up holding the template filled for item intIndex. Each check works on
            // the output of the checks before it. If one placeholder's text contains another's,
            // the order of these blocks decides which is replaced. A throwing step stops the
            // chain, and the partly replaced string is returned.
            string item_values = strCode;
            string itemValue;
            // These three are only used to work out the discount total further down.
            decimal priceFake;
            decimal price;
            decimal qty;
            try
            {
                if (item_values.Contains(FIELD_SN))
                {
                    int intSN;
                    // Document kind 9 uses two sheet rows per item, so the serial number rises
                    // every second row. With intFromRow 10, row 13 gives (3 / 2) + 1 = 2 through
                    // integer division.
                    if (msgId == 9)
                    {
                        intSN = (intRow - intFromRow) / 2 + 1;
                    }
                    else
                    {
                        intSN = intRow - intFromRow + 1;
                    }
                    // String.Replace swaps every copy of the placeholder, so a template can show
                    // the same field twice.
                    item_values = item_values.Replace(FIELD_SN, intSN.ToString());
                }
                if (item_values.Contains(FIELD_GOODS_CODE))
                {
                    item_values = item_values.Replace(FIELD_GOODS_CODE, colGoodsChose[intIndex].GoodsCode);
                }
                if (item_values.Contains(FIELD_BARCODE))
                {
                    item_values = item_values.Replace(FIELD_BARCODE, colGoodsChose[intIndex].Barcode);
                }
                if (item_values.Contains(FIELD_GOODS_NAME))
                {
                    item_values = item_values.Replace(FIELD_GOODS_NAME, colGoodsChose[intIndex].GoodsName);
                }
                if (item_values.Contains(FIELD_BRAND))
                {
                    item_values = item_values.Replace(FIELD_BRAND, colGoodsChose[intIndex].BrandName);
                }
                if (item_values.Contains(FIELD_MODEL))
                {
                    item_values = item_values.Replace(FIELD_MODEL, colGoodsChose[intIndex].Model);
                }
                if (item_values.Contains(FIELD_SPEC))
                {
                    item_values = item_values.Replace(FIELD_SPEC, colGoodsChose[intIndex].Spec);
                }
                if (item_values.Contains(FIELD_CATEGORY))
                {
                    item_values = item_values.Replace(FIELD_CATEGORY, colGoodsChose[intIndex].Category);
                }
                if (item_values.Contains(FIELD_WAREHOUSE))
                {
                    // The warehouse name is looked up by id each time a cell is filled, not cached
                    // for the item.
                    item_values = item_values.Replace(FIELD_WAREHOUSE, WarehouseUtil.GetWarehouseNameById(colGoodsChose[intIndex].WarehouseID));
                }
                if (item_values.Contains(FIELD_UNIT_PRICE))
                {
                    // For these document kinds the unit-price placeholder shows the discounted
                    // price. All other kinds show the list unit price.
                    if (msgId == 1 || msgId == 3 || msgId == 10 ||
                        msgId == 11 || msgId == 20 ||
                        msgId == 16 || msgId == 9)
                    {
                        itemValue = colGoodsChose[intIndex].DiscPrice;
                    }
                    else
                    {
                        itemValue = colGoodsChose[intIndex].UnitPrice;
                    }
                    // The symbol comes from GetCSCurrencySymbol with true. The goods money
                    // placeholders outside the freight block use the same call.
                    item_values = item_values.Replace(FIELD_UNIT_PRICE, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + itemValue);
                }
                if (item_values.Contains(FIELD_AMOUNT))
                {
                    item_values = item_values.Replace(FIELD_AMOUNT, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + colGoodsChose[intIndex].Amount);
                }
                if (item_values.Contains(FIELD_ORIGINAL_PRICE))
                {
                    // The original price always shows UnitPrice, even where the unit-price
                    // placeholder above shows DiscPrice.
                    item_values = item_values.Replace(FIELD_ORIGINAL_PRICE, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + colGoodsChose[intIndex].UnitPrice);
                }
                if (item_values.Contains(FIELD_OFF))
                {
                    // Off is parsed as a decimal, formatted to two places and given a "%" sign. A
                    // non-numeric or empty Off throws and ends the filling here.
                    item_values = item_values.Replace(FIELD_OFF, gFun.FormatDiscountRate(decimal.Parse(colGoodsChose[intIndex].Off), 2) + "%");
                }
                if (item_values.Contains(FIELD_DISCOUNT))
                {
                    // The discount total is (list price - discounted price) × quantity. With 100,
                    // 80 and 3 it is 60, formatted at AmountDP places after the currency symbol.
                    // Any of the three strings that does not parse throws.
                    priceFake = decimal.Parse(colGoodsChose[intIndex].UnitPrice);
                    price = decimal.Parse(colGoodsChose[intIndex].DiscPrice);
                    qty = decimal.Parse(colGoodsChose[intIndex].QTY);
                    item_values = item_values.Replace(FIELD_DISCOUNT, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + gFun.Thousands((priceFake - price) * qty, gVar.SysPara.AmountDP));
                }
                if (item_values.Contains(FIELD_QTY))
                {
                    // The plain quantity is placed as the stored string, with no formatting.
                    item_values = item_values.Replace(FIELD_QTY, colGoodsChose[intIndex].QTY);
                }
                if (item_values.Contains(FIELD_UNIT))
                {
                    item_values = item_values.Replace(FIELD_UNIT, colGoodsChose[intIndex].UnitName);
                }
                if (item_values.Contains(FIELD_REMARK))
                {
                    item_values = item_values.Replace(FIELD_REMARK, colGoodsChose[intIndex].Remark);
                }
                // When double units are switched off system-wide, the big-unit, small-unit and
                // conversion placeholders stay in the text as they are.
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    if (item_values.Contains(FIELD_BIG_UNIT))
                    {
                        item_values = item_values.Replace(FIELD_BIG_UNIT, colGoodsChose[intIndex].BigUnitName);
                    }
                    // Both flags are read before anything is replaced, and only one of the two
                    // placeholders is filled below.
                    bool contains_big_unit = item_values.Contains(FIELD_QTY_FOR_BIG_UNIT);
                    bool contains_qty_large_unit_not_show_unit = item_values.Contains(FIELD_QTY_LARGE_UNIT_NOT_SHOW_UNIT);
                    if (contains_big_unit || contains_qty_large_unit_not_show_unit)
                    {
                        // Stays empty for goods without double units, or with a zero conversion
                        // rate, so the placeholder is replaced by empty text.
                        string itemValueOfNormalQty = "";
                        if (colGoodsChose[intIndex].EnabledDoubleUnits)
                        {
                            if (colGoodsChose[intIndex].UsingSmallUnit)
                            {
                                decimal intSmallUnitQty = decimal.Parse(colGoodsChose[intIndex].QTY);
                                decimal intConversionRate = colGoodsChose[intIndex].UnitConversionRate;
                                // A zero rate leaves the value empty and avoids dividing by zero.
                                if (intConversionRate != 0)
                                {
                                    // The quantity is held in small units and converted to whole
                                    // big units by truncation. For 25 with a rate of 12 this gives
                                    // 2.
                                    int intBigUnitQty = (int)(intSmallUnitQty / intConversionRate);
                                    itemValueOfNormalQty = intBigUnitQty.ToString();
                                    // An exact multiple such as 24 gives "2". The big-unit name is
                                    // added only for the placeholder that shows units.
                                    if ((intSmallUnitQty % intConversionRate) == 0)
                                    {
                                        if (contains_big_unit)
                                        {
                                            itemValueOfNormalQty += colGoodsChose[intIndex].BigUnitName;
                                        }
                                    }
                                    else
                                    {
                                        // With a remainder, both unit names are always shown, even
                                        // for the placeholder that normally hides units. For 25 at
                                        // 12 the text is "2" + big unit + " + 1" + small unit,
                                        // with the 1 rounded to QtyDP.
                                        itemValueOfNormalQty += colGoodsChose[intIndex].BigUnitName;
                                        itemValueOfNormalQty = itemValueOfNormalQty + " + " + gFun.MyRound(intSmallUnitQty % intConversionRate, gVar.SysPara.QtyDP).ToString() + colGoodsChose[intIndex].SmallUnitName;
                                    }
                                }
                            }
                            else
                            {
                                // The quantity is already in big units and is used as stored.
                                itemValueOfNormalQty = colGoodsChose[intIndex].QTY;
                                if (contains_big_unit)
                                {
                                    itemValueOfNormalQty += colGoodsChose[intIndex].BigUnitName;
                                }
                            }
                        }
                        // When a template holds both big-unit placeholders, only the one that
                        // shows the unit is filled, and the other stays as it is.
                        if (contains_big_unit)
                        {
                            item_values = item_values.Replace(FIELD_QTY_FOR_BIG_UNIT, itemValueOfNormalQty);
                        }
                        else if (contains_qty_large_unit_not_show_unit)
                        {
                            item_values = item_values.Replace(FIELD_QTY_LARGE_UNIT_NOT_SHOW_UNIT, itemValueOfNormalQty);
                        }
                    }
                    if (item_values.Contains(FIELD_QTY_SMALL_UNIT))
                    {
                        string itemValueOfSmallUnitQty = "";
                        if (colGoodsChose[intIndex].EnabledDoubleUnits)
                        {
                            if (colGoodsChose[intIndex].UsingSmallUnit)
                            {
                                // The stored quantity is already in small units.
                                itemValueOfSmallUnitQty = colGoodsChose[intIndex].QTY;
                            }
                            else
                            {
                                decimal inputQty = decimal.Parse(colGoodsChose[intIndex].QTY);
                                decimal intConversionRate = colGoodsChose[intIndex].UnitConversionRate;
                                // A big-unit quantity is multiplied out. 3 at a rate of 12 gives
                                // 36, formatted through gFun.Thousands at QtyDP places.
                                decimal intSmallUnitQty = inputQty * intConversionRate;
                                itemValueOfSmallUnitQty = gFun.Thousands(intSmallUnitQty, gVar.SysPara.QtyDP);
                            }
                        }
                        else
                        {
                            // Goods with a single unit show their quantity unchanged.
                            itemValueOfSmallUnitQty = colGoodsChose[intIndex].QTY;
                        }
                        item_values = item_values.Replace(FIELD_QTY_SMALL_UNIT, itemValueOfSmallUnitQty);
                    }
                    if (item_values.Contains(FIELD_CONVERSION_RATE))
                    {
                        string itemValueOfConversionRate = "";
                        if (colGoodsChose[intIndex].EnabledDoubleUnits)
                        {
                            // Builds a conversion label such as "1" + "box" + "=" + "12" + "pcs",
                            // giving "1box=12pcs". Single-unit goods get empty text.
                            itemValueOfConversionRate = "1" + colGoodsChose[intIndex].BigUnitName + "=" + colGoodsChose[intIndex].UnitConversionRate.ToString() + colGoodsChose[intIndex].SmallUnitName;
                        }
                        item_values = item_values.Replace(FIELD_CONVERSION_RATE, itemValueOfConversionRate);
                    }
                }
                // A UDF placeholder is filled only when the master switch and its own switch are
                // both on. Otherwise it stays in the text as it is.
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1 && item_values.Contains(FIELD_UDF1))
                    {
                        item_values = item_values.Replace(FIELD_UDF1, colGoodsChose[intIndex].UDF1);
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2 && item_values.Contains(FIELD_UDF2))
                    {
                        item_values = item_values.Replace(FIELD_UDF2, colGoodsChose[intIndex].UDF2);
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3 && item_values.Contains(FIELD_UDF3))
                    {
                        item_values = item_values.Replace(FIELD_UDF3, colGoodsChose[intIndex].UDF3);
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4 && item_values.Contains(FIELD_UDF4))
                    {
                        item_values = item_values.Replace(FIELD_UDF4, colGoodsChose[intIndex].UDF4);
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5 && item_values.Contains(FIELD_UDF5))
                    {
                        item_values = item_values.Replace(FIELD_UDF5, colGoodsChose[intIndex].UDF5);
                    }
                }
                // The expiry date needs batch numbers and expiry dates both switched on, and uses
                // the display form of the date.
                if (gVar.SysPara.EnabledBatchNo)
                {
                    if (item_values.Contains(FIELD_BATCH_NO))
                    {
                        item_values = item_values.Replace(FIELD_BATCH_NO, colGoodsChose[intIndex].BatchNo);
                    }
                    if (gVar.SysPara.EnabledExpirationDate && item_values.Contains(FIELD_EXPIRATION_DATE))
                    {
                        item_values = item_values.Replace(FIELD_EXPIRATION_DATE, colGoodsChose[intIndex].DisplayedExpirationDate);
                    }
                }
                // The sales-order number is filled only for these document kinds. Elsewhere the
                // placeholder stays as it is.
                if (msgId == INDEX_CUSTOM_PRICE1_GOODS_IMPORT || msgId == 16 ||
                    msgId == 10 || msgId == 9)
                {
                    if (item_values.Contains(FIELD_SO_NO))
                    {
                        item_values = item_values.Replace(FIELD_SO_NO, colGoodsChose[intIndex].SONo);
                    }
                }
                // Tax placeholders are filled when taxed sales prices are switched on, or always
                // for document kinds 101, 105 and 106.
                if (gVar.SysPara.EnabledSalesTaxedPrice || msgId == 101 || msgId == 105 || msgId == 106)
                {
                    // Each group of other names is an else-if chain. If a template holds two names
                    // for the same value, only the first name checked is replaced.
                    if (item_values.Contains(FIELD_TAX_RATE_PER_ROW))
                    {
                        // The tax rate gets a "%" sign here, unlike the statement path, which
                        // copies it bare.
                        item_values = item_values.Replace(FIELD_TAX_RATE_PER_ROW, colGoodsChose[intIndex].TaxRate + "%");
                    }
                    else if (item_values.Contains(FIELD_ITEM_TAX_RATE))
                    {
                        item_values = item_values.Replace(FIELD_ITEM_TAX_RATE, colGoodsChose[intIndex].TaxRate + "%");
                    }
                    if (item_values.Contains(FIELD_TAX_PER_ROW))
                    {
                        item_values = item_values.Replace(FIELD_TAX_PER_ROW, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + colGoodsChose[intIndex].Tax);
                    }
                    else if (item_values.Contains(FIELD_ITEM_TAX))
                    {
                        item_values = item_values.Replace(FIELD_ITEM_TAX, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + colGoodsChose[intIndex].Tax);
                    }
                    // Three placeholder names all show the taxed price, and the first one found
                    // wins.
                    if (item_values.Contains(FIELD_TAXED_PRICE))
                    {
                        item_values = item_values.Replace(FIELD_TAXED_PRICE, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + colGoodsChose[intIndex].TaxedPrice);
                    }
                    else if (item_values.Contains(FIELD_AFTER_TAX_PRICE))
                    {
                        item_values = item_values.Replace(FIELD_AFTER_TAX_PRICE, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + colGoodsChose[intIndex].TaxedPrice);
                    }
                    else if (item_values.Contains(FIELD_TAX_INCLUSIVE_PRICE))
                    {
                        item_values = item_values.Replace(FIELD_TAX_INCLUSIVE_PRICE, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + colGoodsChose[intIndex].TaxedPrice);
                    }
                    // Three placeholder names all show the taxed discounted price, chosen in the
                    // same first-found order.
                    if (item_values.Contains(FIELD_TAXED_DISC_PRICE))
                    {
                        item_values = item_values.Replace(FIELD_TAXED_DISC_PRICE, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + colGoodsChose[intIndex].TaxedDiscPrice);
                    }
                    else if (item_values.Contains(FIELD_AFTER_TAX_DISC_PRICE))
                    {
                        item_values = item_values.Replace(FIELD_AFTER_TAX_DISC_PRICE, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + colGoodsChose[intIndex].TaxedDiscPrice);
                    }
                    else if (item_values.Contains(FIELD_TAX_INCLUSIVE_DISC_PRICE))
                    {
                        item_values = item_values.Replace(FIELD_TAX_INCLUSIVE_DISC_PRICE, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + colGoodsChose[intIndex].TaxedDiscPrice);
                    }

                    // Three placeholder names all show the taxed amount, chosen in the same
                    // first-found order.
                    if (item_values.Contains(FIELD_TAXED_AMOUNT))
                    {
                        item_values = item_values.Replace(FIELD_TAXED_AMOUNT, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + colGoodsChose[intIndex].TaxedAmount);
                    }
                    else if (item_values.Contains(FIELD_AFTER_TAX_AMOUNT))
                    {
                        item_values = item_values.Replace(FIELD_AFTER_TAX_AMOUNT, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + colGoodsChose[intIndex].TaxedAmount);
                    }
                    else if (item_values.Contains(FIELD_TAX_INCLUSIVE_AMOUNT))
                    {
                        item_values = item_values.Replace(FIELD_TAX_INCLUSIVE_AMOUNT, CurrencyClass.GetCSCurrencySymbol(moCSCurreny, true) + colGoodsChose[intIndex].TaxedAmount);
                    }
                }
                // Freight fields are filled only for document kind 105 with shipping in purchasing
                // switched on.
                if (msgId == 105 && gVar.SysPara.EnabledShippingInPurchasing)
                {
                    if (item_values.Contains(FIELD_CURRENCY_SYMBOL_OF_FREIGHT))
                    {
                        item_values = item_values.Replace(FIELD_CURRENCY_SYMBOL_OF_FREIGHT, colGoodsChose[intIndex].CurrencySymbolShipping);
                    }
                    if (item_values.Contains(FIELD_CURRENCY_CODE_OF_FREIGHT))
                    {
                        item_values = item_values.Replace(FIELD_CURRENCY_CODE_OF_FREIGHT, colGoodsChose[intIndex].CurrencyCodeShipping);
                    }
                    if (item_values.Contains(FIELD_UNIT_COST_OF_FRIGHT))
                    {
                        // Freight money uses the row's own shipping currency symbol, not
                        // moCSCurreny, because freight may be billed in another currency.
                        item_values = item_values.Replace(FIELD_UNIT_COST_OF_FRIGHT, colGoodsChose[intIndex].CurrencySymbolShipping + colGoodsChose[intIndex].UnitPriceFreight);
                    }
                    if (item_values.Contains(FIELD_AMOUNT_OF_FRIGHT))
                    {
                        item_values = item_values.Replace(FIELD_AMOUNT_OF_FRIGHT, colGoodsChose[intIndex].CurrencySymbolShipping + colGoodsChose[intIndex].AmountFreight);
                    }
                    if (item_values.Contains(FIELD_FRIGHT_PAID))
                    {
                        item_values = item_values.Replace(FIELD_FRIGHT_PAID, colGoodsChose[intIndex].CurrencySymbolShipping + colGoodsChose[intIndex].PaidFreight);
                    }
                    if (item_values.Contains(FIELD_TRACKING_NO))
                    {
                        item_values = item_values.Replace(FIELD_TRACKING_NO, colGoodsChose[intIndex].TrackingNo);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message is shown, and the string returned below keeps the
                // replacements made before the failure.
                MessageBox.Show(ex.Message);
            }
            return item_values;
        }

        public static bool IsCodeMatched(string cellValue, string strCode)
        {
            try
            {
                if (strCode == null)
                {
                    return false;
                }
                // Finds every bracketed token in the code, each with at least one character
                // inside. For "[A] x [B]" it yields "[A]" and "[B]", and "[]" is never matched.
                var reg = new System.Text.RegularExpressions.Regex(@"\[[^\]]+\]");
                var matches = reg.Matches(strCode);
                foreach (var match in matches)
                {
                    var item_code = ((System.Text.RegularExpressions.Match)match).Value;
                    // One shared token is enough. A null cellValue throws here, which is caught
                    // and gives false.
                    if (cellValue.Contains(item_code))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Goes down column intCol and fills each cell whose text shares a bracketed token with
        /// strCode. The matching cell is replaced by the filled template of strCode, not edited in
        /// place. Rows map to colGoodsChose by offset from intFromRow, so the collection must cover
        /// every matched row.
        /// </summary>
        private static bool ReplaceItemCodesByCol(int intCol, int msgId, ref object[,] araryData, ObservableCollection<GoodsChoseClass> colGoodsChose, string strCode, int intFromRow, int intToRow, CurrencyClass moCSCurreny)
        {
            int intRow, intIndex;
            string v;
            bool isFound = false;
            try
            {
                if (strCode != null && strCode.Length > 0 && IsCode(strCode))
                {
                    for (intRow = intFromRow; intRow <= intToRow; intRow++)
                    {
                        // Empty and null cells are skipped without touching colGoodsChose.
                        string itemValue = araryData[intRow, intCol]?.ToString();
                        if (!string.IsNullOrEmpty(itemValue) && IsCodeMatched(itemValue, strCode))
                        {
                            if (msgId == 9)
                            {
                                // Document kind 9 puts each item on two rows, so rows 10 and 11
                                // both read item 0 when intFromRow is 10.
                                intIndex = (intRow - intFromRow) / 2;
                            }
                            else
                            {
                                intIndex = intRow - intFromRow;
                            }
                            v = RepalceCellItemCodes(msgId, intRow, intCol, strCode, ref araryData, colGoodsChose, intIndex, intFromRow, moCSCurreny);
                            // If filling changed nothing, the scan stops for the whole column, so
                            // later rows keep their text even if they match.
                            if (v.Equals(strCode))
                            {
                                break;
                            }
                            else
                            {
                                // Only a changed result is written back, replacing the cell's
                                // whole text.
                                araryData[intRow, intCol] = v;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An index past the end of colGoodsChose or a failure in IsCode ends the scan
                // here, and rows already filled keep their new text.
                MessageBox.Show(ex.Message);
            }
            return isFound;
        }

        #endregion

        #region CommonCodes

        /// <summary>
        /// Fills the shipping placeholders in strCode from the first row of dtblDoc and returns the
        /// new text.
        /// </summary>
        private static string ReplaceCustomerShippingByCode(string strCode, DataTable dtblDoc)
        {
            try
            {
                if (strCode.Contains(FIELD_SHIPPING_ADDRESS))
                {
                    // Only row 0 is read, so dtblDoc needs at least one row and these named
                    // columns. A DBNull value becomes empty text through ToString.
                    strCode = strCode.Replace(FIELD_SHIPPING_ADDRESS, dtblDoc.Rows[0]["shipping_address"].ToString());
                }
                if (strCode.Contains(FIELD_SHIPPING_ATTN))
                {
                    strCode = strCode.Replace(FIELD_SHIPPING_ATTN, dtblDoc.Rows[0]["shipping_contact"].ToString());
                }
                if (strCode.Contains(FIELD_SHIPPING_MOBILE))
                {
                    // The mobile and telephone placeholders both read the shipping_tel column.
                    strCode = strCode.Replace(FIELD_SHIPPING_MOBILE, dtblDoc.Rows[0]["shipping_tel"].ToString());
                }
                if (strCode.Contains(FIELD_SHIPPING_TEL))
                {
                    strCode = strCode.Replace(FIELD_SHIPPING_TEL, dtblDoc.Rows[0]["shipping_tel"].ToString());
                }
                if (strCode.Contains(FIELD_SHIPPING_FAX))
                {
                    strCode = strCode.Replace(FIELD_SHIPPING_FAX, dtblDoc.Rows[0]["shipping_fax"].ToString());
                }
                if (strCode.Contains(FIELD_SHIPPING_EMAIL))
                {
                    strCode = strCode.Replace(FIELD_SHIPPING_EMAIL, dtblDoc.Rows[0]["shipping_email"].ToString());
                }
                if (strCode.Contains(FIELD_SHIPPING_REMARK))
                {
                    strCode = strCode.Replace(FIELD_SHIPPING_REMARK, dtblDoc.Rows[0]["shipping_remark"].ToString());
                }
            }
            catch (Exception ex)
            {
                // An empty table, a missing column or a null strCode is shown to the user. The
                // text with the replacements done so far is returned, or null for a null code.
                MessageBox.Show(ex.Message);
            }
            return strCode;
        }

        #endregion
    }
}
