/*
 * Exports an inventory report by copying an xlsx template to a path the user picks and opening it
 * through Excel interop. Optional columns are shown or hidden from system settings, and the
 * DataTable rows are packed into a 2D object array that is written to the sheet in one range
 * assignment. A bold total row follows the data, then the workbook is saved and Excel is left
 * visible for the user. The InventoryReport control gets progress at fixed milestones and once per
 * row. Any exception shows a message box and passes the Excel application to KillProcess.
 */
namespace seltalor.Util;

using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Excel;
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Application = Microsoft.Office.Interop.Excel.Application;
using MySqlConnector;

internal partial class ExcelHelper
{
    /// <summary>
    /// Returns true only after the workbook is saved and Excel is made visible. It returns false
    /// when no save path comes back or when any step throws. strTotalCost is written only when
    /// blnNeedShowCost is true.
    /// </summary>
    public static bool ExportInventoryReport(Inventory.InventoryReport oUC, System.Data.DataTable dataTable, string strDate, string strCurWarehouseName, string strTotalQty, string strTotalQtyBeingPurchased, bool blnNeedShowCost, string strTotalCost = null)
    {
        Application oApp = null;
        Workbook oWBook = null;
        Microsoft.Office.Interop.Excel.Worksheet oSheet = null;
        // Missing.Value fills the optional second argument of Worksheet.Range in the column-hiding
        // calls below.
        object oMissig = Missing.Value;
        MySqlDataReader oReader = null;

        // Progress runs from 2 to 100. The row-filling phase is spread linearly between 10 and 95.
        double dblProgressValue;
        const int PROGRESS_VALUE_OPEN_FILE = 2;
        const int PROGRESS_VALUE_OPEN_FILE_SUCC = 5;
        const int PROGRESS_VALUE_FILL_DATA = 10;
        const int PROGRESS_VALUE_FILL_DATA_SUCC = 95;
        const int PROGRESS_VALUE_VISIBLE_APP = 100;

        int i, intColNum;

        bool blnIFExportSucc = false;
        try
        {
            // The suggested file name is a language text plus the current time string. A null
            // result ends the export before any file or Excel work.
            string strExportFilePath = sysFun.SaveAsExcel(gFun.ReadTextFromLanguage("20617") + gFun.GetCurTimeStr(false, false) + ".xlsx", null);

            if (strExportFilePath == null)
            {
                return false;
            }

            // The overwrite flag replaces an existing file at the chosen path. A failed copy
            // throws into the catch before any COM object exists.
            File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Template\" + GetPrintTemplateFolderName(false, 360) + @"\inventory_report.xlsx", strExportFilePath, true);

            oUC.ShowProgressBar(PROGRESS_VALUE_OPEN_FILE);
            // From here on, any exception leaves oApp set, so the finally block passes it to
            // KillProcess.
            oApp = new Application();

            oWBook = oApp.Workbooks.Open(strExportFilePath);
            oSheet = oWBook.Sheets[1];
            ExcelTranslateClass.TranslateInventoryReport(oSheet, dataTable.Rows.Count, strCurWarehouseName, strDate, gVar.PrimaryCurrency.CurrencyCode);

            oUC.ShowProgressBar(PROGRESS_VALUE_OPEN_FILE_SUCC);

            // Data rows start at row 7, and row 6 (intStartRow - 1) is the header row that
            // receives the configured UDF names.
            const int INDEX_OF_FIRST_ROW = 7;
            int intStartRow = INDEX_OF_FIRST_ROW;

            SetVisibleGridForItemBaseInfo(oSheet, 3, 4, 6, 7);

            // Columns 10 and 11 receive array indexes 9 and 10 (unit cost and cost amount),
            // because array index j lands in sheet column j + 1.
            ColumnVisibleByColNumber(oSheet, 10, blnNeedShowCost);
            ColumnVisibleByColNumber(oSheet, 11, blnNeedShowCost);

            string strGoodsSpecCol;
            string strGoodsFPath;
            
            #region 隐藏掉查看库存表里的全隐藏列

            strGoodsSpecCol = NumberToExcelColLetter(INDEX_CUSTOM_PRICE2_GOODS_IMPORT);

            strGoodsFPath = strGoodsSpecCol + ":" + strGoodsSpecCol;

            // Each optional column below is shown or hidden from its own setting. When shown, UDF
            // columns also get their configured name written into header row 6.
            if (gVar.SysPara.EnabledGoodsUDF1)
            {
                oSheet.Range[strGoodsFPath, oMissig].EntireColumn.Hidden = false;
                oSheet.Cells[intStartRow - 1, strGoodsSpecCol].value = gVar.SysPara.GoodsUDFName1;
            }
            else
            {
                oSheet.Range[strGoodsFPath, oMissig].EntireColumn.Hidden = true;
            }

            strGoodsSpecCol = NumberToExcelColLetter(INDEX_CUSTOM_PRICE3_GOODS_IMPORT);

            strGoodsFPath = strGoodsSpecCol + ":" + strGoodsSpecCol;
            if (gVar.SysPara.EnabledGoodsUDF2)
            {
                oSheet.Range[strGoodsFPath, oMissig].EntireColumn.Hidden = false;

                oSheet.Cells[intStartRow - 1, strGoodsSpecCol].value = gVar.SysPara.GoodsUDFName2;
            }
            else
            {
                oSheet.Range[strGoodsFPath, oMissig].EntireColumn.Hidden = true;
            }

            strGoodsSpecCol = NumberToExcelColLetter(INDEX_CUSTOM_PRICE4_GOODS_IMPORT);

            strGoodsFPath = strGoodsSpecCol + ":" + strGoodsSpecCol;
            if (gVar.SysPara.EnabledGoodsUDF3)
            {
                oSheet.Range[strGoodsFPath, oMissig].EntireColumn.Hidden = false;

                oSheet.Cells[intStartRow - 1, strGoodsSpecCol].value = gVar.SysPara.GoodsUDFName3;
            }
            else
            {
                oSheet.Range[strGoodsFPath, oMissig].EntireColumn.Hidden = true;
            }

            strGoodsSpecCol = NumberToExcelColLetter(INDEX_CUSTOM_PRICE5_GOODS_IMPORT);

            strGoodsFPath = strGoodsSpecCol + ":" + strGoodsSpecCol;
            if (gVar.SysPara.EnabledGoodsUDF4)
            {
                oSheet.Range[strGoodsFPath, oMissig].EntireColumn.Hidden = false;
                oSheet.Cells[intStartRow - 1, strGoodsSpecCol].value = gVar.SysPara.GoodsUDFName4;
            }
            else
            {
                oSheet.Range[strGoodsFPath, oMissig].EntireColumn.Hidden = true;
            }

            strGoodsSpecCol = NumberToExcelColLetter(INDEX_LIMIT_PRICE_GOODS_IMPORT);

            strGoodsFPath = strGoodsSpecCol + ":" + strGoodsSpecCol;
            if (gVar.SysPara.EnabledGoodsUDF5)
            {
                oSheet.Range[strGoodsFPath, oMissig].EntireColumn.Hidden = false;

                oSheet.Cells[intStartRow - 1, strGoodsSpecCol].value = gVar.SysPara.GoodsUDFName5;
            }
            else
            {
                oSheet.Range[strGoodsFPath, oMissig].EntireColumn.Hidden = true;
            }

            // Column 14 (N) receives array index 13, min_stock_new, which is filled only when
            // inventory alerts are usable.
            strGoodsSpecCol = NumberToExcelColLetter(14);

            strGoodsFPath = strGoodsSpecCol + ":" + strGoodsSpecCol;
            if (sysFun.CanUseInventoryAlert())
            {
                oSheet.Range[strGoodsFPath, oMissig].EntireColumn.Hidden = false;
            }
            else
            {
                oSheet.Range[strGoodsFPath, oMissig].EntireColumn.Hidden = true;
            }

            // Columns O through S are sheet columns 15 to 19, matching array indexes 14 to 18 that
            // hold the big-unit fields.
            if (gVar.SysPara.EnabledDoubleUnits)
            {
                oSheet.Range["O" + ":" + "S", oMissig].EntireColumn.Hidden = false;
            }
            else
            {
                oSheet.Range["O" + ":" + "S", oMissig].EntireColumn.Hidden = true;
            }

            #endregion

            oUC.ShowProgressBar(PROGRESS_VALUE_FILL_DATA);

            int intDTRow;
            // intDTColumn holds the number of data rows and sizes the first dimension of the array
            // and the target range.
            int intDTColumn = dataTable.Rows.Count;

            // intColNum is both the array width and the last sheet column written, so every column
            // index used below must stay under it.
            intColNum = INDEX_RETAIL_PRICE_LU_GOODS_IMPORT;

            // Cells never assigned stay null, so fields disabled by settings are written as empty
            // cells.
            object[,] objval = new object[intDTColumn, intColNum];
            intDTRow = 0;
            for (i = 0; i < dataTable.Rows.Count; i++)
            {
                // The serial number is 1-based text: the first row gets "1".
                objval[intDTRow, 0] = (i + 1).ToString();

                objval[intDTRow, 1] = dataTable.Rows[i]["goods_code"];

                if (gVar.SysPara.EnabledBarcode)
                    objval[intDTRow, 2] = dataTable.Rows[i]["barcode"];

                if (gVar.SysPara.EnabledBrand)
                    objval[intDTRow, 3] = dataTable.Rows[i]["brand_name"];
                
                objval[intDTRow, 4] = dataTable.Rows[i]["goods_name"];

                if (gVar.SysPara.EnabledModel)
                    objval[intDTRow, 5] = dataTable.Rows[i]["model"];

                if (gVar.SysPara.EnabledSpec)
                    objval[intDTRow, 6] = dataTable.Rows[i]["spec"];

                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                        objval[intDTRow, INDEX_CUSTOM_PRICE1_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf1"];

                    if (gVar.SysPara.EnabledGoodsUDF2)
                        objval[intDTRow, INDEX_CUSTOM_PRICE2_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf2"];

                    if (gVar.SysPara.EnabledGoodsUDF3)
                        objval[intDTRow, INDEX_CUSTOM_PRICE3_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf3"];

                    if (gVar.SysPara.EnabledGoodsUDF4)
                        objval[intDTRow, INDEX_CUSTOM_PRICE4_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf4"];

                    if (gVar.SysPara.EnabledGoodsUDF5)
                        objval[intDTRow, INDEX_CUSTOM_PRICE5_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf5"];
                }

                objval[intDTRow, INDEX_WHOLESALE_PRICE_GOODS_IMPORT] = dataTable.Rows[i]["category_name"];

                objval[intDTRow, 7] = dataTable.Rows[i]["small_unit_name"];

                // The quantity goes through decimal.Parse on the cell's text. A value that is not
                // a number throws, which aborts the export into the catch.
                objval[intDTRow, 8] = gFun.Thousands(decimal.Parse(dataTable.Rows[i]["inventory_qty_su"].ToString()), gVar.SysPara.QtyDP);

                if (blnNeedShowCost)
                {
                    // Only unit_cost treats an empty text as 0; cost_amount is parsed directly.
                    // Both become text made of the currency symbol plus the formatted amount.
                    objval[intDTRow, 9] = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(dataTable.Rows[i]["unit_cost"].ToString().Length > 0 ? decimal.Parse(dataTable.Rows[i]["unit_cost"].ToString()) : 0, gVar.SysPara.UnitCostDP);

                    objval[intDTRow, 10] = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decimal.Parse(dataTable.Rows[i]["cost_amount"].ToString()), gVar.SysPara.UnitCostDP);
                }

                objval[intDTRow, 11] = gFun.Thousands(decimal.Parse(dataTable.Rows[i]["in_transit_qty_su"].ToString()), gVar.SysPara.QtyDP);

                objval[intDTRow, 12] = gFun.Thousands(decimal.Parse(dataTable.Rows[i]["total_qty"].ToString()), gVar.SysPara.QtyDP);

                if (sysFun.CanUseInventoryAlert())
                {
                    objval[intDTRow, 13] = dataTable.Rows[i]["min_stock_new"];
                }

                // Big-unit fields need both the global double-units setting and a per-row flag
                // equal to 1. For other rows, indexes 14 to 18 stay empty.
                if (gVar.SysPara.EnabledDoubleUnits && int.Parse(dataTable.Rows[i]["enabled_double_units"].ToString()) == 1)
                {
                    objval[intDTRow, 14] = dataTable.Rows[i]["big_unit_name"];
                    objval[intDTRow, 15] = dataTable.Rows[i]["inventory_qty_lu"];
                    objval[intDTRow, 16] = dataTable.Rows[i]["in_transit_qty_lu"];
                    objval[intDTRow, 17] = dataTable.Rows[i]["total_qty_lu"];
                    objval[intDTRow, 18] = dataTable.Rows[i]["new_unit_conversion_rate"];
                }

                objval[intDTRow, INDEX_LIMIT_PRICE_GOODS_IMPORT] = dataTable.Rows[i]["goods_status_note"];

                intDTRow = intDTRow + 1;
                // With 4 rows, after i = 1 the value is 10 + (2 / 4) * 85 = 52.5. The last row
                // always reaches 95.
                dblProgressValue = PROGRESS_VALUE_FILL_DATA + (Convert.ToDouble(i + 1) / Convert.ToDouble(dataTable.Rows.Count)) * (double)(PROGRESS_VALUE_FILL_DATA_SUCC - PROGRESS_VALUE_FILL_DATA);
                oUC.ShowProgressBar(dblProgressValue);
            }

            // One Value2 assignment writes the whole block, spanning rows 7 to 7 + n - 1 and
            // columns 1 to intColNum.
            oSheet.Range[oSheet.Cells[intStartRow, 1], oSheet.Cells[(intStartRow + intDTColumn - 1), intColNum]].Value2 = objval;

            // The total row sits directly under the data. For example, 3 rows fill rows 7 to 9, so
            // the totals go on row 10.
            int intTotalRow = intStartRow + intDTColumn;
            SetRowBold(oSheet, intTotalRow, true);

            // The label goes in column 8. The totals line up with their data columns: quantity in
            // 9 (index 8), cost in 11 (index 10) and in-transit quantity in 12 (index 11).
            oSheet.Cells[intTotalRow, 8].Value2 = gFun.ReadTextFromLanguage("10131");


            oSheet.Cells[intTotalRow, 9].Value2 = strTotalQty;

            oSheet.Cells[intTotalRow, 12].Value2 = strTotalQtyBeingPurchased;

            if (blnNeedShowCost)
            {
                oSheet.Cells[intTotalRow, 11].Value2 = gVar.PrimaryCurrency.CurrencySymbol + strTotalCost;
            }

            SelectFirstCell(oSheet);

            // Save writes to the copied file at the chosen path. The workbook stays open so the
            // visible Excel shows it.
            oWBook.Save();

            oUC.ShowProgressBar(PROGRESS_VALUE_VISIBLE_APP);
            oApp.Visible = true;

            blnIFExportSucc = true;
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message);
        }
        finally
        {
            if (oReader != null)
            {
                if (!oReader.IsClosed)
                {
                    oReader.Close();
                }

                oReader = null;
            }

            // Only the sheet's COM reference is released here. On success, Excel keeps running
            // with the workbook open.
            if (oSheet != null)
            {
                Marshal.ReleaseComObject(oSheet);
                oSheet = null;
            }

            // KillProcess runs only when Excel was started and the export did not finish.
            if (!blnIFExportSucc && oApp != null)
            {
                KillProcess(oApp);
            }
        }

        return blnIFExportSucc;
    }

    /// <summary>
    /// 选中单元格
    /// </summary>
    /// <param name="intRow">第几行，默认第1行</param>
    public static void SelectFirstCell(Worksheet oSheet, int intRow = 1)
    {
        // The address is column A plus the row number, so intRow 7 selects A7.
        oSheet.Range["A" + intRow.ToString()].Select();
    }

    #region 通用函数

    /// <summary>
    /// 设置某行字体加粗
    /// </summary>
    /// <param name="oSheet">工作表</param>
    /// <param name="intRowNo">第几行</param>
    /// <param name="blnIsBold">是否加粗</param>
    private static void SetRowBold(Worksheet oSheet, int intRowNo, bool blnIsBold)
    {
        ((Range)oSheet.Rows[intRowNo]).Font.Bold = blnIsBold;
    }
    #endregion
}
