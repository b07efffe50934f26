/*
 * Reads goods records from an Excel import template into a collection of GoodsExcel items, and
 * returns null when any check fails, when the user cancels or when an exception is raised. It
 * opens the workbook through Excel interop and rejects the sheet unless it contains the marker
 * text. It then reads header rows 8 and 9, which decide the spec mode, resolve spec type IDs from
 * the database and map warehouse column groups. Data rows start at sheet row 10 and are read in
 * one block into a 1-based object array, so each array column number equals its sheet column
 * number. Settings in gVar.SysPara, the user's permissions and which template columns are hidden
 * decide which cells are read. The finally block releases the COM objects and passes the Excel
 * application to KillProcess on every exit path, including each early return.
 */
using seltalor.GoodsFolder;
using Microsoft.Office.Interop.Excel;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Items come back in sheet row order. A row whose goods code already appeared earlier in
        /// the file is dropped without a message, but a repeated barcode aborts the whole import.
        /// No partial list is ever returned: every failure path ends in null, so callers must treat
        /// null as nothing to import.
        /// </summary>
        public static async Task<ObservableCollection<GoodsExcel>> ReadGoodsDataFromExcelAsync(string strExcelFilePath)
        {
            ObservableCollection<GoodsExcel> goodsData = new ObservableCollection<GoodsExcel>();

            // The COM references are declared outside the try block so that finally can release
            // whichever of them were created before a failure.
            Microsoft.Office.Interop.Excel.Application xlApp = null;
            Workbook wb = null;
            Worksheet ws = null;
            Range excelRange = null;
            // Sheet-wide flags are kept as "0" or "1" strings because they are copied onto every
            // item as strings; later checks parse them with int.Parse and compare them with
            // gVar.YesNo.
            string IsMultiSpec = "0";
            string EnabledDoubleUnits = "0";
            // Missing.Value is passed as the second Range argument and to Workbook.Close, so
            // interop uses each optional parameter's default.
            Object Nothing = Missing.Value;
            // These hold the spec type IDs resolved from row 9. Each stays null when its column is
            // hidden or its row-9 header is empty.
            string selectedSpecTypeID1 = null, selectedSpecTypeID2 = null, selectedSpecTypeID3 = null;
            // The lookup is scoped to the current owner, so a spec type name that exists only for
            // another owner counts as not found.
            string strSpecTypeSQL = "select spec_type_id from goods_spec_type where spec_type_name=@spec_type_name and owner_id=@owner_id";

            try
            {
                // The warehouse total is fetched before Excel is opened. It is the upper bound on
                // the number of warehouse column groups scanned in row 8.
                int iWarehouseCount = await sysFun.GetTotalWarehouse();

                xlApp = new Microsoft.Office.Interop.Excel.Application();
                wb = xlApp.Workbooks.Open(strExcelFilePath);
                // Only the first worksheet is read. UsedRange supplies the row and column extent
                // used for the data block below.
                ws = wb.Sheets[1];
                excelRange = ws.UsedRange;

                // The sheet is refused before any data is read if FoundStrOnExcel returns false
                // for the text V2.3. Returning here still runs finally, so Excel is cleaned up.
                if (FoundStrOnExcel(ws, "V2.3") == false)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11020"));
                    return null;
                }

                // Single-spec mode is chosen when multi-spec is off in the settings, or the
                // single-spec column is visible, or all three multi-spec columns are hidden.
                // Multi-spec mode needs the setting on, the single-spec column hidden and at least
                // one multi-spec column visible. Example: setting on, single-spec hidden, only
                // spec column 1 visible gives "1".
                if (!gVar.SysPara.EnabledMultipleSpec || ws.Range[COLUMN_SINGLE_SPEC_RANGE_GOODS_IMPORT, Nothing].EntireColumn.Hidden == false || (ws.Range[COLUMN_MULTI_SPEC1_RANGE_GOODS_IMPORT, Nothing].EntireColumn.Hidden == true && ws.Range[COLUMN_MULTI_SPEC2_RANGE_GOODS_IMPORT, Nothing].EntireColumn.Hidden == true && ws.Range[COLUMN_MULTI_SPEC3_RANGE_GOODS_IMPORT, Nothing].EntireColumn.Hidden == true))
                {
                    //非多规格
                    IsMultiSpec = "0";
                }
                else
                {
                    //多规格
                    IsMultiSpec = "1";

                    if (ws.Range[COLUMN_MULTI_SPEC1_RANGE_GOODS_IMPORT, Nothing].EntireColumn.Hidden == false)
                    {
                        //红字规格1启用
                        if (excelRange.Cells[9, "H"].Value2 != null)
                        {
                            string specTypeName1 = excelRange.Cells[9, "H"].Value2.ToString();
                            // A null result from GetSingleValueAsync is treated as the spec type
                            // not existing.
                            string specTypeID1 = await MySqlUtil.GetSingleValueAsync(strSpecTypeSQL, null, null, new MySqlParameter("@spec_type_name", specTypeName1), new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                            if (specTypeID1 == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11104") + "\n(" + specTypeName1 + ")");
                                return null;
                            }
                            selectedSpecTypeID1 = specTypeID1;
                        }
                    }

                    // This is the same lookup for the second spec column, I.
                    if (ws.Range[COLUMN_MULTI_SPEC2_RANGE_GOODS_IMPORT, Nothing].EntireColumn.Hidden == false)
                    {
                        //红字规格2启用
                        if (excelRange.Cells[9, "I"].Value2 != null)
                        {
                            string specTypeName2 = excelRange.Cells[9, "I"].Value2.ToString();
                            string specTypeID2 = await MySqlUtil.GetSingleValueAsync(strSpecTypeSQL, null, null, new MySqlParameter("@spec_type_name", specTypeName2), new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                            if (specTypeID2 == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11104") + "\n(" + specTypeName2 + ")");
                                return null;
                            }
                            selectedSpecTypeID2 = specTypeID2;
                        }
                    }

                    // This is the same lookup for the third spec column, J.
                    if (ws.Range[COLUMN_MULTI_SPEC3_RANGE_GOODS_IMPORT, Nothing].EntireColumn.Hidden == false)
                    {
                        //红字规格3启用
                        if (excelRange.Cells[9, "J"].Value2 != null)
                        {
                            string specTypeName3 = excelRange.Cells[9, "J"].Value2.ToString();
                            string specTypeID3 = await MySqlUtil.GetSingleValueAsync(strSpecTypeSQL, null, null, new MySqlParameter("@spec_type_name", specTypeName3), new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                            if (specTypeID3 == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11104") + "\n(" + specTypeName3 + ")");
                                return null;
                            }
                            selectedSpecTypeID3 = specTypeID3;
                        }
                    }
                }

                // Big-unit data is read only when the double-units setting is on and the column
                // under COLUMN_RANGE_LU_GOODS_IMPORT is visible. Even then, each item's own flag
                // may be reset to "0" further down.
                if (!gVar.SysPara.EnabledDoubleUnits || ws.Range[COLUMN_RANGE_LU_GOODS_IMPORT, Nothing].EntireColumn.Hidden == true)
                {
                    EnabledDoubleUnits = "0";
                }
                else
                {
                    EnabledDoubleUnits = "1";
                }

                bool EnabledWarehouseAlert = false;
                // Per-warehouse minimum quantities are read only when the inventory alert can be
                // used and sub-warehouse alerts are on. The goods-level minimum stock below
                // requires IsSubWarehouseAlert to be off, so the two kinds of alert never apply
                // together.
                if (sysFun.CanUseInventoryAlert() && gVar.SysPara.IsSubWarehouseAlert)
                {
                    EnabledWarehouseAlert = true;
                }
                else
                {
                    EnabledWarehouseAlert = false;
                }

                //从第44列开始以后，检查列中文字，是否存在“仓库”列
                List<IDTextClass> arrWarehouse = new List<IDTextClass>();
                // Warehouse groups start at column 44 (AR) and take three columns each: initial
                // quantity, initial cost and minimum quantity. The warehouse name sits in row 8
                // above the first column of each group. Example: two warehouses have their names
                // at columns 44 and 47.
                int InitialColumnIndex = 44;
                // The scan stops at the first empty header cell or after iWarehouseCount groups,
                // whichever comes first.
                for (int j = 0; j < iWarehouseCount; j++)
                {
                    if (excelRange.Cells[8, InitialColumnIndex].Value2 != null)
                    {
                        string strWHName = excelRange.Cells[8, InitialColumnIndex].Value2.ToString();
                        // A header name that WarehouseUtil cannot resolve to an ID aborts the
                        // import. The resolved ID and name are kept as a pair for the per-row
                        // reading below.
                        string strWHID = WarehouseUtil.GetWarehouseIDByName(strWHName);
                        if (strWHID == null)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("10655"));
                            return null;
                        }
                        arrWarehouse.Add(new IDTextClass() { id = strWHID, text = strWHName });
                        InitialColumnIndex = InitialColumnIndex + 3;
                    }
                    else
                    {
                        break;
                    }
                }

                // Row and column counts come from UsedRange. They set the far corner of the block
                // read below and also serve as the divisor of the progress value.
                int rowCount = excelRange.Rows.Count;
                int colCount = excelRange.Columns.Count;

                // All data rows from row 10 to the last used row are read with one Value call
                // instead of cell by cell. The resulting array is 1-based in both dimensions, so
                // array row i is sheet row i+9. Example: i=1 is row 10, and messages print it as
                // i+10-1.
                Microsoft.Office.Interop.Excel.Range rang = ws.Range[ws.Cells[10, 1], ws.Cells[rowCount, colCount]];
                object[,] array = (object[,])rang.Value;

                // Each pass handles one sheet row. Any validation failure returns null at once,
                // discarding the rows already collected.
                for (int i = 1; i <= array.GetLength(0); i++)
                {
                    //如果用户按了取消，则不保存
                    if (gVar.gblnNeedToCancelImportGoods)
                    {
                        return null;
                    }

                    // A row is only looked at if the goods code (column 1), the name (column 5) or
                    // the small unit (column 11) has a value. Fully blank rows are skipped
                    // quietly, but a row with any one of them filled must have all three.
                    if ((array[i, 1] != null) || (array[i, 5] != null) || (array[i, 11] != null))
                    {
                        if (array[i, 1] == null || array[i, 1].ToString().Length <= 0)
                        {
                            // The message appends the sheet row number. Example: array row 3 is
                            // reported as row 12.
                            MessageBox.Show(gFun.ReadTextFromLanguage("30090") + "\n" + gFun.ReadTextFromLanguage("30106") + (i + 10 - 1));
                            return null;
                        }
                        if (array[i, 5] == null || array[i, 5].ToString().Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30088") + "\n" + gFun.ReadTextFromLanguage("30106") + (i + 10 - 1));
                            return null;
                        }
                        if (array[i, 11] == null || array[i, 11].ToString().Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30067") + "\n" + gFun.ReadTextFromLanguage("30106") + (i + 10 - 1));
                            return null;
                        }

                        // Rows whose code matches an item already collected from this file are
                        // skipped with no message and no further checks.
                        if (ExistGoodsCode(goodsData, array[i, 1].ToString()) == false)
                        {
                            GoodsExcel itemGoodsExcel = new GoodsExcel();
                            itemGoodsExcel.SmallUnitName = array[i, 11].ToString();
                            itemGoodsExcel.GoodsCode = array[i, 1].ToString();
                            itemGoodsExcel.GoodsName = array[i, 5].ToString();

                            // The barcode is read only when the barcode feature is on. A barcode
                            // already used by an earlier row of this file aborts the import.
                            if (gVar.SysPara.EnabledBarcode && (array[i, 2] != null))
                            {
                                itemGoodsExcel.Barcode = array[i, 2].ToString();
                                if (ExistBarcode(goodsData, itemGoodsExcel.Barcode) == true)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30080") + "\n" + gFun.ReadTextFromLanguage("30106") + (i + 10 - 1));
                                    return null;
                                }
                            }
                            // The brand cell is ignored while brands are disabled. Category and
                            // model below are read whatever the settings.
                            if (gVar.SysPara.EnabledBrand && (array[i, 4] != null))
                            {
                                itemGoodsExcel.BrandName = array[i, 4].ToString();
                            }
                            if (array[i, 3] != null)
                            {
                                itemGoodsExcel.CategoryName = array[i, 3].ToString();
                            }
                            if (array[i, 6] != null)
                            {
                                itemGoodsExcel.Model = array[i, 6].ToString();
                            }
                            itemGoodsExcel.IsMultiSpec = IsMultiSpec;

                            // In single-spec mode the free-text spec comes from column 7 (G).
                            // Otherwise it is built from the three spec name columns.
                            if (int.Parse(IsMultiSpec) == (int)gVar.YesNo.No)
                            {
                                //非多规格
                                if (array[i, 7] != null)
                                {
                                    itemGoodsExcel.Spec = array[i, 7].ToString();
                                }
                            }
                            else
                            {
                                //多规格
                                string strMultiSpec = null;
                                // Each spec name takes the type ID resolved from its row-9 header,
                                // and the Spec text joins the names with "/". Example: H "Red" and
                                // I "XL" give "Red/XL". If a column's header was empty its ID is
                                // null, so int.Parse fails for any value under it, and the outer
                                // catch ends the import with that exception's message.
                                if (array[i, 8] != null)
                                {
                                    itemGoodsExcel.SpecTypeID1 = int.Parse(selectedSpecTypeID1);
                                    itemGoodsExcel.SpecName1 = array[i, 8].ToString();
                                    strMultiSpec = itemGoodsExcel.SpecName1;
                                }
                                if (array[i, 9] != null)
                                {
                                    itemGoodsExcel.SpecTypeID2 = int.Parse(selectedSpecTypeID2);
                                    itemGoodsExcel.SpecName2 = array[i, 9].ToString();
                                    strMultiSpec = strMultiSpec + "/" + itemGoodsExcel.SpecName2;
                                }
                                if (array[i, 10] != null)
                                {
                                    itemGoodsExcel.SpecTypeID3 = int.Parse(selectedSpecTypeID3);
                                    itemGoodsExcel.SpecName3 = array[i, 10].ToString();
                                    strMultiSpec = strMultiSpec + "/" + itemGoodsExcel.SpecName3;
                                }
                                itemGoodsExcel.Spec = strMultiSpec;
                            }

                            // The remark is optional and is read from the column given by
                            // INDEX_REMARK_GOODS_IMPORT.
                            if (array[i, INDEX_REMARK_GOODS_IMPORT] != null)
                            {
                                itemGoodsExcel.Remark = array[i, INDEX_REMARK_GOODS_IMPORT].ToString();
                            }

                            // Each item starts with the sheet-wide double-units flag. The checks
                            // below may lower it to "0" for this item alone.
                            itemGoodsExcel.EnabledDoubleUnits = EnabledDoubleUnits;
                            // Big unit name (column 12) and conversion rate (column 13) are read
                            // only in double-units mode. Otherwise the else branch leaves both
                            // null.
                            if (gVar.SysPara.EnabledDoubleUnits && int.Parse(EnabledDoubleUnits) == (int)gVar.YesNo.Yes)
                            {
                                //启用辅助单位
                                if (array[i, 12] != null)
                                {
                                    itemGoodsExcel.BigUnitName = array[i, 12].ToString();
                                }
                                if (array[i, 13] != null)
                                {
                                    itemGoodsExcel.ConversionRate = array[i, 13].ToString();
                                }

                                //检查大小单位的正确性
                                if (itemGoodsExcel.BigUnitName != null)
                                {
                                    if ((itemGoodsExcel.ConversionRate == null) || (itemGoodsExcel.ConversionRate.Length <= 0))
                                    {
                                        goodsData = null;
                                        MessageBox.Show(gFun.ReadTextFromLanguage("30069") + "\n" + gFun.ReadTextFromLanguage("30100") + itemGoodsExcel.GoodsCode);
                                        return null;
                                    }
                                    else
                                    {
                                        if (gFun.IsDecimal(itemGoodsExcel.ConversionRate))
                                        {
                                            if (decimal.Parse(itemGoodsExcel.ConversionRate) == (decimal)0)
                                            {
                                                goodsData = null;
                                                MessageBox.Show(gFun.ReadTextFromLanguage("30070") + "\n" + gFun.ReadTextFromLanguage("30100") + itemGoodsExcel.GoodsCode);
                                                return null;
                                            }
                                        }
                                        else
                                        {
                                            goodsData = null;
                                            MessageBox.Show(gFun.ReadTextFromLanguage("30070") + "\n" + gFun.ReadTextFromLanguage("30100") + itemGoodsExcel.GoodsCode);
                                            return null;
                                        }
                                    }
                                }

                                // With neither big unit nor rate filled, this item falls back to a
                                // single unit by setting its own flag to "0". A rate without a big
                                // unit name aborts the import.
                                if ((itemGoodsExcel.BigUnitName == null) && (itemGoodsExcel.ConversionRate == null))
                                {
                                    itemGoodsExcel.EnabledDoubleUnits = "0";
                                }
                                else
                                {
                                    if ((itemGoodsExcel.BigUnitName == null) && (itemGoodsExcel.ConversionRate != null))
                                    {
                                        goodsData = null;
                                        MessageBox.Show(gFun.ReadTextFromLanguage("30070") + "\n" + gFun.ReadTextFromLanguage("30100") + itemGoodsExcel.GoodsCode);
                                        return null;
                                    }
                                }
                            }
                            else
                            {
                                // When the sheet is not in double-units mode, any big-unit cells
                                // are ignored for this item.
                                itemGoodsExcel.BigUnitName = null;
                                itemGoodsExcel.ConversionRate = null;
                            }

                            // Every item defaults to the primary currency with an exchange rate of
                            // 1. These defaults are kept unless a purchase price is present and
                            // multi-currency purchasing is on.
                            int iCurrencyIDPurchase = gVar.PrimaryCurrency.CurrencyID;
                            decimal decExRate = (decimal)1.0;
                            // The purchase price in column 15 is stored as text. Only its presence
                            // triggers the currency checks below; with no price, columns 14 and 17
                            // are not read.
                            if (array[i, 15] != null)
                            {
                                itemGoodsExcel.PurchasingPrice = array[i, 15].ToString();

                                if (gVar.SysPara.EnableMCurrencyPurchase == true)
                                {
                                    //启用了多种采购货币
                                    if (array[i, 14] == null)
                                    {
                                        MessageBox.Show(gFun.ReadTextFromLanguage("11455") + "\n" + gFun.ReadTextFromLanguage("30100") + itemGoodsExcel.GoodsCode);
                                        return null;
                                    }
                                    else
                                    {
                                        // The currency cell in column 14 is resolved by
                                        // CurrencyClass.GetCurrencyIDFromCol, and -1 is treated as
                                        // an unknown currency, which aborts the import.
                                        iCurrencyIDPurchase = CurrencyClass.GetCurrencyIDFromCol(array[i, 14].ToString());
                                        if (iCurrencyIDPurchase == -1)
                                        {
                                            MessageBox.Show(gFun.ReadTextFromLanguage("11456") + "\n" + gFun.ReadTextFromLanguage("30100") + itemGoodsExcel.GoodsCode);
                                            return null;
                                        }

                                        if (array[i, 17] == null)
                                        {
                                            MessageBox.Show(gFun.ReadTextFromLanguage("11403") + "\n" + gFun.ReadTextFromLanguage("30100") + itemGoodsExcel.GoodsCode);
                                            return null;
                                        }
                                        else
                                        {
                                            // The exchange rate in column 17 is converted straight
                                            // from the raw cell value. A non-numeric value throws
                                            // and ends in the outer catch, and a rate of zero is
                                            // rejected explicitly.
                                            decExRate = System.Convert.ToDecimal(array[i, 17]);
                                            if (decExRate == (decimal)0)
                                            {
                                                MessageBox.Show(gFun.ReadTextFromLanguage("11383") + "\n" + gFun.ReadTextFromLanguage("30100") + itemGoodsExcel.GoodsCode);
                                                return null;
                                            }
                                        }
                                    }
                                }
                            }

                            // Currency and rate are set on every item, including those that kept
                            // the defaults.
                            itemGoodsExcel.CurrencyIDPurchase = iCurrencyIDPurchase;
                            itemGoodsExcel.ExRate = decExRate;

                            // Retail price is column 18. Wholesale price comes from its index
                            // constant. Both stay null when blank.
                            if (array[i, 18] != null)
                            {
                                itemGoodsExcel.RetailPrice = array[i, 18].ToString();
                            }
                            if (array[i, INDEX_WHOLESALE_PRICE_GOODS_IMPORT] != null)
                            {
                                itemGoodsExcel.WholesalePrice = array[i, INDEX_WHOLESALE_PRICE_GOODS_IMPORT].ToString();
                            }

                            // Custom price types 1 to 5 follow one pattern. The small-unit price
                            // is read when that type is enabled, the big-unit price additionally
                            // needs the double-units setting (not the sheet flag), and anything
                            // still null or empty becomes "0".
                            if (gVar.SysPara.EnabledCustomPriceType1)
                            {
                                if (array[i, INDEX_CUSTOM_PRICE1_GOODS_IMPORT] != null)
                                {
                                    itemGoodsExcel.CustomPrice1 = array[i, INDEX_CUSTOM_PRICE1_GOODS_IMPORT].ToString();
                                }
                                if ((array[i, INDEX_CUSTOM_PRICE1_LU_GOODS_IMPORT] != null) && gVar.SysPara.EnabledDoubleUnits)
                                {
                                    itemGoodsExcel.CustomPrice1BigUnit = array[i, INDEX_CUSTOM_PRICE1_LU_GOODS_IMPORT].ToString();
                                }
                            }
                            // This default applies even when the price type is disabled, so every
                            // item carries "0" rather than null for all ten custom price fields.
                            if ((itemGoodsExcel.CustomPrice1 == null) || (itemGoodsExcel.CustomPrice1.Length <= 0))
                            {
                                itemGoodsExcel.CustomPrice1 = "0";
                            }
                            if ((itemGoodsExcel.CustomPrice1BigUnit == null) || (itemGoodsExcel.CustomPrice1BigUnit.Length <= 0))
                            {
                                itemGoodsExcel.CustomPrice1BigUnit = "0";
                            }

                            // This is custom price type 2, with the same rules as type 1.
                            if (gVar.SysPara.EnabledCustomPriceType2)
                            {
                                if (array[i, INDEX_CUSTOM_PRICE2_GOODS_IMPORT] != null)
                                {
                                    itemGoodsExcel.CustomPrice2 = array[i, INDEX_CUSTOM_PRICE2_GOODS_IMPORT].ToString();
                                }
                                if ((array[i, INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT] != null) && gVar.SysPara.EnabledDoubleUnits)
                                {
                                    itemGoodsExcel.CustomPrice2BigUnit = array[i, INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT].ToString();
                                }
                            }
                            if ((itemGoodsExcel.CustomPrice2 == null) || (itemGoodsExcel.CustomPrice2.Length <= 0))
                            {
                                itemGoodsExcel.CustomPrice2 = "0";
                            }
                            if ((itemGoodsExcel.CustomPrice2BigUnit == null) || (itemGoodsExcel.CustomPrice2BigUnit.Length <= 0))
                            {
                                itemGoodsExcel.CustomPrice2BigUnit = "0";
                            }

                            // This is custom price type 3, with the same rules as type 1.
                            if (gVar.SysPara.EnabledCustomPriceType3)
                            {
                                if (array[i, INDEX_CUSTOM_PRICE3_GOODS_IMPORT] != null)
                                {
                                    itemGoodsExcel.CustomPrice3 = array[i, INDEX_CUSTOM_PRICE3_GOODS_IMPORT].ToString();
                                }
                                if ((array[i, INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT] != null) && gVar.SysPara.EnabledDoubleUnits)
                                {
                                    itemGoodsExcel.CustomPrice3BigUnit = array[i, INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT].ToString();
                                }
                            }
                            if ((itemGoodsExcel.CustomPrice3 == null) || (itemGoodsExcel.CustomPrice3.Length <= 0))
                            {
                                itemGoodsExcel.CustomPrice3 = "0";
                            }
                            if ((itemGoodsExcel.CustomPrice3BigUnit == null) || (itemGoodsExcel.CustomPrice3BigUnit.Length <= 0))
                            {
                                itemGoodsExcel.CustomPrice3BigUnit = "0";
                            }

                            // This is custom price type 4, with the same rules as type 1.
                            if (gVar.SysPara.EnabledCustomPriceType4)
                            {
                                if (array[i, INDEX_CUSTOM_PRICE4_GOODS_IMPORT] != null)
                                {
                                    itemGoodsExcel.CustomPrice4 = array[i, INDEX_CUSTOM_PRICE4_GOODS_IMPORT].ToString();
                                }
                                if ((array[i, INDEX_CUSTOM_PRICE4_LU_GOODS_IMPORT] != null) && gVar.SysPara.EnabledDoubleUnits)
                                {
                                    itemGoodsExcel.CustomPrice4BigUnit = array[i, INDEX_CUSTOM_PRICE4_LU_GOODS_IMPORT].ToString();
                                }
                            }
                            if ((itemGoodsExcel.CustomPrice4 == null) || (itemGoodsExcel.CustomPrice4.Length <= 0))
                            {
                                itemGoodsExcel.CustomPrice4 = "0";
                            }
                            if ((itemGoodsExcel.CustomPrice4BigUnit == null) || (itemGoodsExcel.CustomPrice4BigUnit.Length <= 0))
                            {
                                itemGoodsExcel.CustomPrice4BigUnit = "0";
                            }

                            // This is custom price type 5, with the same rules as type 1.
                            if (gVar.SysPara.EnabledCustomPriceType5)
                            {
                                if (array[i, INDEX_CUSTOM_PRICE5_GOODS_IMPORT] != null)
                                {
                                    itemGoodsExcel.CustomPrice5 = array[i, INDEX_CUSTOM_PRICE5_GOODS_IMPORT].ToString();
                                }
                                if ((array[i, INDEX_CUSTOM_PRICE5_LU_GOODS_IMPORT] != null) && gVar.SysPara.EnabledDoubleUnits)
                                {
                                    itemGoodsExcel.CustomPrice5BigUnit = array[i, INDEX_CUSTOM_PRICE5_LU_GOODS_IMPORT].ToString();
                                }
                            }
                            if ((itemGoodsExcel.CustomPrice5 == null) || (itemGoodsExcel.CustomPrice5.Length <= 0))
                            {
                                itemGoodsExcel.CustomPrice5 = "0";
                            }
                            if ((itemGoodsExcel.CustomPrice5BigUnit == null) || (itemGoodsExcel.CustomPrice5BigUnit.Length <= 0))
                            {
                                itemGoodsExcel.CustomPrice5BigUnit = "0";
                            }

                            // The big-unit retail, wholesale and purchase prices depend only on
                            // the double-units setting. They can be filled even for an item whose
                            // own flag was reset to "0".
                            if ((array[i, INDEX_RETAIL_PRICE_LU_GOODS_IMPORT] != null) && gVar.SysPara.EnabledDoubleUnits)
                            {
                                itemGoodsExcel.RetailPriceBigUnit = array[i, INDEX_RETAIL_PRICE_LU_GOODS_IMPORT].ToString();
                            }

                            if ((array[i, INDEX_WHOLESALE_PRICE_LU_GOODS_IMPORT] != null) && gVar.SysPara.EnabledDoubleUnits)
                            {
                                itemGoodsExcel.WholesalePriceBigUnit = array[i, INDEX_WHOLESALE_PRICE_LU_GOODS_IMPORT].ToString();
                            }

                            // The big-unit purchase price comes from column 16, next to the
                            // small-unit price in column 15.
                            if ((array[i, 16] != null) && gVar.SysPara.EnabledDoubleUnits)
                            {
                                itemGoodsExcel.PurchasingPriceBigUnit = array[i, 16].ToString();
                            }

                            // Limit prices are read only for users allowed to view minimum prices.
                            // For other users, any values in the sheet are ignored and both fields
                            // become "0".
                            if (gVar.gUser.CanViewMinPrice())
                            {
                                if (array[i, INDEX_LIMIT_PRICE_GOODS_IMPORT] != null)
                                {
                                    itemGoodsExcel.LimitPriceSmallUnit = array[i, INDEX_LIMIT_PRICE_GOODS_IMPORT].ToString();
                                }
                                // The big-unit limit price also needs the sheet-wide double-units
                                // flag, unlike the other big-unit prices above.
                                if ((int.Parse(EnabledDoubleUnits) == (int)gVar.YesNo.Yes) && gVar.SysPara.EnabledDoubleUnits && (array[i, INDEX_LIMIT_PRICE_LU_GOODS_IMPORT] != null))
                                {
                                    itemGoodsExcel.LimitPriceBigUnit = array[i, INDEX_LIMIT_PRICE_LU_GOODS_IMPORT].ToString();
                                }
                            }
                            if ((itemGoodsExcel.LimitPriceSmallUnit == null) || (itemGoodsExcel.LimitPriceSmallUnit.Length <= 0))
                            {
                                itemGoodsExcel.LimitPriceSmallUnit = "0";
                            }
                            if ((itemGoodsExcel.LimitPriceBigUnit == null) || (itemGoodsExcel.LimitPriceBigUnit.Length <= 0))
                            {
                                itemGoodsExcel.LimitPriceBigUnit = "0";
                            }

                            //批次
                            int iEnableBatcnNo = 0;
                            // Batch numbers are enabled only by the exact, case-sensitive text
                            // "YES" while the batch setting is on. Any other text, a blank cell or
                            // the setting being off all give 0.
                            if (gVar.SysPara.EnabledBatchNo && array[i, INDEX_ENABLE_BATCH_NO] != null)
                            {
                                string strTemp = array[i, INDEX_ENABLE_BATCH_NO].ToString();
                                if ((strTemp != null) && (strTemp.Length > 0))
                                {
                                    if (strTemp.Equals("YES"))
                                    {
                                        iEnableBatcnNo = 1;
                                    }
                                    else
                                    {
                                        iEnableBatcnNo = 0;
                                    }
                                }
                            }
                            itemGoodsExcel.EnableBatcnNo = iEnableBatcnNo;

                            // Each user-defined field needs both the master switch and its own
                            // switch. UDF5 is read from the fixed column 40, while the others use
                            // index constants.
                            if (gVar.SysPara.EnabledGoodsUDF)
                            {
                                if (gVar.SysPara.EnabledGoodsUDF1 && (array[i, INDEX_UDF1_GOODS_IMPORT] != null))
                                {
                                    itemGoodsExcel.UDF1 = array[i, INDEX_UDF1_GOODS_IMPORT].ToString();
                                }
                                if (gVar.SysPara.EnabledGoodsUDF2 && (array[i, INDEX_UDF2_GOODS_IMPORT] != null))
                                {
                                    itemGoodsExcel.UDF2 = array[i, INDEX_UDF2_GOODS_IMPORT].ToString();
                                }
                                if (gVar.SysPara.EnabledGoodsUDF3 && (array[i, INDEX_UDF3_GOODS_IMPORT] != null))
                                {
                                    itemGoodsExcel.UDF3 = array[i, INDEX_UDF3_GOODS_IMPORT].ToString();
                                }
                                if (gVar.SysPara.EnabledGoodsUDF4 && (array[i, INDEX_UDF4_GOODS_IMPORT] != null))
                                {
                                    itemGoodsExcel.UDF4 = array[i, INDEX_UDF4_GOODS_IMPORT].ToString();
                                }
                                if (gVar.SysPara.EnabledGoodsUDF5 && (array[i, 40] != null))
                                {
                                    itemGoodsExcel.UDF5 = array[i, 40].ToString();
                                }
                            }

                            if (array[i, INDEX_ITEM_DETAIL_GOODS_IMPORT] != null)
                            {
                                itemGoodsExcel.ItemDetail = array[i, INDEX_ITEM_DETAIL_GOODS_IMPORT].ToString();
                            }

                            //是否跟踪库存
                            itemGoodsExcel.TrackInventory = (int)gVar.YesNo.Yes;
                            // Inventory tracking defaults to yes. It can only be turned off by
                            // "NO" in any letter case, and only while column AP is visible.
                            if (ws.Range["AP:AP", Nothing].EntireColumn.Hidden == false)
                            {
                                if (array[i, INDEX_TRACK_INVENTORY_GOODS_IMPORT] != null)
                                {
                                    string strTrackInventory = array[i, INDEX_TRACK_INVENTORY_GOODS_IMPORT].ToString().ToUpper();
                                    if ((strTrackInventory.Length > 0) && (strTrackInventory.Equals("NO"))) //跟踪库存为NO
                                    {
                                        itemGoodsExcel.TrackInventory = (int)gVar.YesNo.No;
                                    }
                                }
                            }

                            // Alert and minimum stock at goods level start off. They are set below
                            // only when a valid value is given.
                            itemGoodsExcel.IsEnabledInventoryAlert = 0;
                            string strGoodsMinStock = "0";
                            // A goods-level minimum stock is read only when the alert can be used,
                            // the goods are tracked and per-warehouse alerts are off. A filled
                            // value must pass IsDecimal or the import aborts, while a blank or
                            // whitespace value leaves the alert off.
                            if (sysFun.CanUseInventoryAlert() && (itemGoodsExcel.TrackInventory == (int)gVar.YesNo.Yes) && !gVar.SysPara.IsSubWarehouseAlert)
                            {
                                if (array[i, INDEX_MIN_STOCK_GOODS_IMPORT] != null)
                                {
                                    strGoodsMinStock = array[i, INDEX_MIN_STOCK_GOODS_IMPORT].ToString();
                                    if (strGoodsMinStock.Trim().Length > 0)
                                    {
                                        if (!gFun.IsDecimal(strGoodsMinStock))
                                        {
                                            MessageBox.Show(gFun.ReadTextFromLanguage("11047") + "\n" + gFun.ReadTextFromLanguage("30100") + itemGoodsExcel.GoodsCode);
                                            return null;
                                        }
                                        itemGoodsExcel.IsEnabledInventoryAlert = (int)gVar.YesNo.Yes;
                                        itemGoodsExcel.MinStock = strGoodsMinStock;
                                    }
                                }
                            }

                            // Initial stock per warehouse is read only for tracked goods, and only
                            // when row 8 mapped at least one warehouse. Untracked goods get no
                            // InitialData at all.
                            if ((arrWarehouse.Count > 0) && (itemGoodsExcel.TrackInventory == (int)gVar.YesNo.Yes))
                            {
                                // j is 1-based into arrWarehouse, and the column index restarts at
                                // 44 for each row. It walks the same three-column groups as the
                                // header scan. Example: j=2 reads columns 47, 48 and 49.
                                int j = 1;
                                InitialColumnIndex = 44;
                                bool blError = false;
                                string strInitQTY, strInitCost, strMinQty = "", strWarehouseID = null;
                                ObservableCollection<InitialData> arrInitialData = new ObservableCollection<InitialData>();
                                while (j <= arrWarehouse.Count)
                                {
                                    blError = false;
                                    bool blNeedAdd = false;
                                    strInitQTY = "";
                                    strInitCost = "";
                                    strMinQty = "";
                                    bool blNeedUpdateAlert = false;

                                    strWarehouseID = null;
                                    String strWarehouseName = null;
                                    // Every warehouse collected in the header scan has a non-null
                                    // name, so this branch runs for each group.
                                    if (arrWarehouse[j - 1].text != null)
                                    {
                                        strWarehouseName = arrWarehouse[j - 1].text;
                                        strWarehouseID = arrWarehouse[j - 1].id;
                                        if (array[i, InitialColumnIndex] != null)
                                        {
                                            // The quantity is trimmed here and only checked with
                                            // IsDecimal further down.
                                            strInitQTY = array[i, InitialColumnIndex].ToString().Trim();
                                        }
                                        InitialColumnIndex = InitialColumnIndex + 1;
                                        if (array[i, InitialColumnIndex] != null && array[i, InitialColumnIndex].ToString().Length > 0)
                                        {
                                            // The initial cost is parsed and rounded to
                                            // SysPara.PriceDP at once. A non-numeric cost throws
                                            // from decimal.Parse and ends the import through the
                                            // outer catch instead of the IsDecimal message.
                                            strInitCost = (gFun.MyRound(decimal.Parse(array[i, InitialColumnIndex].ToString()), gVar.SysPara.PriceDP)).ToString();
                                        }
                                        InitialColumnIndex = InitialColumnIndex + 1;
                                        // The third column of a group holds the minimum quantity.
                                        // It is read only when per-warehouse alerts are active and
                                        // is otherwise ignored.
                                        if (EnabledWarehouseAlert)
                                        {
                                            if (array[i, InitialColumnIndex] != null)
                                            {
                                                strMinQty = array[i, InitialColumnIndex].ToString().Trim();
                                            }
                                        }

                                        // A warehouse entry is made only if at least one of its
                                        // three cells has text. A group that is blank in this row
                                        // adds nothing for that warehouse.
                                        if ((strInitQTY.Length > 0) || (strInitCost.Length > 0) || (strMinQty.Length > 0))
                                        {
                                            // A non-numeric quantity, cost or minimum quantity
                                            // aborts the whole import, and the message names the
                                            // goods code.
                                            if ((strInitQTY.Length > 0) && (gFun.IsDecimal(strInitQTY) == false))
                                            {
                                                blError = true;
                                                goodsData = null;
                                                MessageBox.Show(gFun.ReadTextFromLanguage("30103") + "\n" + gFun.ReadTextFromLanguage("21500") + itemGoodsExcel.GoodsCode);
                                                return null;
                                            }
                                            if ((strInitCost.Length > 0) && (gFun.IsDecimal(strInitCost) == false))
                                            {
                                                blError = true;
                                                goodsData = null;
                                                MessageBox.Show(gFun.ReadTextFromLanguage("30103") + "\n" + gFun.ReadTextFromLanguage("21500") + itemGoodsExcel.GoodsCode);
                                                return null;
                                            }

                                            if (EnabledWarehouseAlert && strMinQty.Length > 0)
                                            {
                                                if (!gFun.IsDecimal(strMinQty))
                                                {
                                                    blError = true;
                                                    goodsData = null;
                                                    MessageBox.Show(gFun.ReadTextFromLanguage("10912") + "\n" + gFun.ReadTextFromLanguage("21500") + itemGoodsExcel.GoodsCode);
                                                    return null;
                                                }
                                                blNeedUpdateAlert = true;
                                            }
                                            blNeedAdd = true;
                                        }
                                    }

                                    if (blNeedAdd == true)
                                    {
                                        // Blank quantity or cost become "0". Example: a group with
                                        // only a minimum quantity of 5 gives quantity 0, cost 0
                                        // and an alert at 5.
                                        if (strInitQTY.Length <= 0)
                                        {
                                            strInitQTY = "0";
                                        }
                                        if (strInitCost.Length <= 0)
                                        {
                                            strInitCost = "0";
                                        }

                                        InitialData itemInitialData = new InitialData();
                                        itemInitialData.InitialQTY = strInitQTY;
                                        itemInitialData.InitialCost = strInitCost;
                                        itemInitialData.WarehouseName = strWarehouseName;
                                        itemInitialData.WarehouseID = strWarehouseID;
                                        if (itemInitialData.WarehouseID == null)
                                        {
                                            blError = true;
                                            goodsData = null;
                                            MessageBox.Show(gFun.ReadTextFromLanguage("10655") + "\n" + gFun.ReadTextFromLanguage("10656") + strWarehouseName);
                                            return null;
                                        }

                                        // The alert is switched on for a warehouse only when its
                                        // minimum quantity was given. Otherwise it stays off with
                                        // MinQty set to "0".
                                        if (blNeedUpdateAlert)
                                        {
                                            itemInitialData.EnabledInventoryAlert = (int)gVar.YesNo.Yes;
                                            itemInitialData.MinQty = strMinQty;
                                        }
                                        else
                                        {
                                            itemInitialData.EnabledInventoryAlert = (int)gVar.YesNo.No;
                                            itemInitialData.MinQty = "0";
                                        }

                                        arrInitialData.Add(itemInitialData);
                                    }
                                    j = j + 1;
                                    // This step moves past the third column. Together with the two
                                    // steps inside the loop it advances the index by three per
                                    // warehouse.
                                    InitialColumnIndex = InitialColumnIndex + 1;
                                }
                                if (blError == true)
                                {
                                    goodsData = null;
                                    return null;
                                }
                                else
                                {
                                    // The per-warehouse list is attached even when it is empty
                                    // because every group in this row was blank.
                                    itemGoodsExcel.InitialData = arrInitialData;
                                }
                            }

                            if (itemGoodsExcel.GoodsName != null)
                            {
                                // Items are added only after every check on the row has passed, so
                                // a failure never leaves a half-filled item in the result.
                                goodsData.Add(itemGoodsExcel);

                                //显示进度条
                                double dblProgress = ((double)(i + 1) / (double)rowCount) * (double)INDEX_CUSTOM_PRICE1_GOODS_IMPORT;
                                // The value goes to the first open GoodsImportWindow found. If
                                // none is open, no progress is shown and the import goes on.
                                foreach (System.Windows.Window win in System.Windows.Application.Current.Windows)
                                {
                                    if (win.GetType() == typeof(seltalor.GoodsFolder.GoodsImportWindow))
                                    {
                                        ((GoodsImportWindow)win).ShowProgressBar(dblProgress);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Any exception from Excel, parsing or the database is shown as its raw message.
                // The method then returns null after cleanup.
                MessageBox.Show(Ex.Message);
                goodsData = null;
            }
            finally
            {
                // The range, sheet, workbook and application are released in reverse order of
                // creation. Each null check covers a failure that happened before that object
                // existed.
                if (excelRange != null)
                {
                    Marshal.ReleaseComObject(excelRange);
                    excelRange = null;
                }
                if (ws != null)
                {
                    Marshal.ReleaseComObject(ws);
                    ws = null;
                }

                if (wb != null)
                {
                    ((_Workbook)wb).Close(Nothing, Nothing, Nothing);
                    Marshal.ReleaseComObject(wb);
                }

                if (xlApp != null)
                    KillProcess(xlApp);
            }

            // This returns the collected items, or null if an exception cleared the collection.
            return goodsData;
        }
    }
}
