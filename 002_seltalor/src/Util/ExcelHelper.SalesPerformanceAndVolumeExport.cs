/*
 * Exports two sales reports to Excel. Each exporter copies a bundled template workbook to a path
 * the user picks, opens the copy through Excel COM interop and translates its headers. It then
 * writes all data rows as one two-dimensional array starting at row 7, followed by a totals row.
 * Both exporters follow the same order: get a save path, returning false if none is given; show a
 * wait cursor; fill and save the copy; then make Excel visible and leave it open for the user. On
 * an exception the message is shown and KillProcess is called on the Excel instance. GetDateRange
 * builds the period label that both pass to the header translation helpers.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using MySqlConnector;
using seltalor.Sale;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using System.Collections.ObjectModel;
using System.Data;

namespace seltalor.Util
{
    internal partial class ExcelHelper
    {
        /// <summary>
        /// Returns true only once the workbook is saved and shown, and false if no path is chosen
        /// or any step throws. strTotalAmount is written exactly as passed and is not recomputed
        /// from col.
        /// </summary>
        public static bool ExportSalesPerformance(ObservableCollection<SalesPerformanceClass> col, string strDateFrom, string strDateTo, string strTotalAmount)
        {
            Microsoft.Office.Interop.Excel.Application xlApp = null;
            Workbook xlWorkBook = null;
            Microsoft.Office.Interop.Excel.Worksheet xlWorkSheet = null;

            object missing = Type.Missing;

            int i;
            int iStartRow;
            int iDataRows;
            int iColumns;
            string strFilePath;
            string strDateRange = "";
            string strTemplateFile;
            bool blSuccessful = false;

            try
            {
                var strFileName = gFun.ReadTextFromLanguage("20427") + gFun.GetCurTimeStr(false, false) + ".xlsx";
                strTemplateFile = "sales_performance.xlsx";

                strDateRange = GetDateRange(strDateFrom, strDateTo);

                // A null path means no file was chosen. The return still runs the finally block,
                // which finds nothing to release and just clears the cursor.
                strFilePath = sysFun.SaveAsExcel(strFileName);
                if (strFilePath == null)
                {
                    return false;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                // The template is copied over the chosen file with overwrite enabled, so only the
                // copy is opened and edited.
                System.IO.File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName(false, (int)MsgId.SalesPerformance) + "\\" + strTemplateFile, strFilePath, true);

                xlApp = new Microsoft.Office.Interop.Excel.Application();
                xlWorkBook = xlApp.Workbooks.Open(strFilePath);
                // Excel COM collections are 1-based, so index 1 is the first sheet.
                xlWorkSheet = xlWorkBook.Sheets[1];

                ExcelTranslateClass.TranslateSalesBySalesperson(xlWorkSheet, strDateRange, gVar.PrimaryCurrency.CurrencyCode);

                iDataRows = col.Count;
                iColumns = 3;
                // Rows above 7 are the template's title and header rows, filled in by the
                // translation call.
                iStartRow = 7;

                var data = new object[iDataRows, iColumns];

                for (i = 0; i < col.Count; i++)
                {
                    data[i, 0] = col[i].SN;
                    data[i, 1] = col[i].EmployeeName;
                    // Prefixing the currency symbol turns the amount into text. For example,
                    // symbol "$" and amount 12.5 give the string "$12.5", not a number.
                    data[i, 2] = gVar.PrimaryCurrency.CurrencySymbol + col[i].SalesAmount;
                }

                // Assigning the whole array in one step fills the block with a single COM call.
                // The range runs from row iStartRow to iStartRow + n - 1, so 4 rows fill A7:C10.
                xlWorkSheet.Range[xlWorkSheet.Cells[iStartRow, 1], xlWorkSheet.Cells[iStartRow + iDataRows - 1, iColumns]].Value2 = data;

                // The totals row sits directly below the data; with 4 rows that is row 11.
                int iSumRow = iStartRow + iDataRows;
                SetRowBold(xlWorkSheet, iSumRow, true);
                xlWorkSheet.Cells[iSumRow, 2].Value2 = gFun.ReadTextFromLanguage("10268");
                xlWorkSheet.Cells[iSumRow, 3].Value2 = strTotalAmount;

                SelectFirstCell(xlWorkSheet, 1);

                // Saving happens before Excel is made visible. On success the application is left
                // running for the user rather than closed.
                xlWorkBook.Save();
                xlApp.Visible = true;
                blSuccessful = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (xlWorkSheet != null)
                {
                    Marshal.ReleaseComObject(xlWorkSheet);
                    xlWorkSheet = null;
                }

                // KillProcess runs only on failure, because a successful export hands the open
                // Excel window to the user.
                if (!blSuccessful)
                {
                    if (xlApp != null)
                    {
                        KillProcess(xlApp);
                    }
                }

                // Resetting the cursor here clears it on every exit path, including the early
                // return and exceptions.
                Mouse.OverrideCursor = null;
            }

            return blSuccessful;
        }

        /// <summary>
        /// dataTable must contain every column name read in the loop below, or the indexer throws
        /// and the export fails with a message. oUC receives progress values from 5 to 100.
        /// </summary>
        public static bool ExportSalesVolume(SalesVolume oUC, System.Data.DataTable dataTable, string strDateFrom, string strDateTo, string strCurrencyCodeTotal, string strTotalQty, string strTotalAmount, string strCustomerName, string strWarehouseName)
        {
            Microsoft.Office.Interop.Excel.Application xlApp = null;
            Workbook xlWorkBook = null;
            Microsoft.Office.Interop.Excel.Worksheet xlWorkSheet = null;

            object missing = Type.Missing;
            MySqlDataReader oRs = null;

            int j;
            int iStartRow;
            int iDataRows;
            int iColumns;
            int iSumRow;
            string strFilePath;
            string strDateRange = "";
            string strTemplateFile;
            bool blSuccessful = false;

            try
            {
                var strFilename = gFun.ReadTextFromLanguage("20426") + gFun.GetCurTimeStr(true, false) + ".xlsx";
                strTemplateFile = "sales_volume.xlsx";

                strDateRange = GetDateRange(strDateFrom, strDateTo);

                strFilePath = sysFun.SaveAsExcel(strFilename);
                if (strFilePath == null)
                {
                    return false;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                System.IO.File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName(false, (int)MsgId.SalesVolume) + "\\" + strTemplateFile, strFilePath, true);

                xlApp = new Microsoft.Office.Interop.Excel.Application();
                xlWorkBook = xlApp.Workbooks.Open(strFilePath);
                xlWorkSheet = xlWorkBook.Sheets[1];
                iStartRow = 7;

                SetVisibleGridForItemBaseInfo(xlWorkSheet, 3, 4, 6, iStartRow);

                // Each enabled optional goods field shows its column (H through L) and writes the
                // configured name into the header row at iStartRow - 1, which is row 6. Disabled
                // fields hide their column. The data for hidden columns is still written into the
                // block.
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    xlWorkSheet.Range[COLUMN_MULTI_SPEC1_RANGE_GOODS_IMPORT, missing].EntireColumn.Hidden = false;
                    xlWorkSheet.Cells[iStartRow - 1, "H"].value = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    xlWorkSheet.Range[COLUMN_MULTI_SPEC1_RANGE_GOODS_IMPORT, missing].EntireColumn.Hidden = true;
                }

                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    xlWorkSheet.Range[COLUMN_MULTI_SPEC2_RANGE_GOODS_IMPORT, missing].EntireColumn.Hidden = false;
                    xlWorkSheet.Cells[iStartRow - 1, "I"].value = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    xlWorkSheet.Range[COLUMN_MULTI_SPEC2_RANGE_GOODS_IMPORT, missing].EntireColumn.Hidden = true;
                }

                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    xlWorkSheet.Range[COLUMN_MULTI_SPEC3_RANGE_GOODS_IMPORT, missing].EntireColumn.Hidden = false;
                    xlWorkSheet.Cells[iStartRow - 1, "J"].value = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    xlWorkSheet.Range[COLUMN_MULTI_SPEC3_RANGE_GOODS_IMPORT, missing].EntireColumn.Hidden = true;
                }

                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    xlWorkSheet.Range["K:K", missing].EntireColumn.Hidden = false;
                    xlWorkSheet.Cells[iStartRow - 1, "K"].value = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    xlWorkSheet.Range["K:K", missing].EntireColumn.Hidden = true;
                }

                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    xlWorkSheet.Range["L:L", missing].EntireColumn.Hidden = false;
                    xlWorkSheet.Cells[iStartRow - 1, "L"].value = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    xlWorkSheet.Range["L:L", missing].EntireColumn.Hidden = true;
                }

                // Q and R receive array columns 16 and 17, the big-unit quantity and the
                // conversion rate.
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    xlWorkSheet.Range["Q:R", missing].EntireColumn.Hidden = false;
                }
                else
                {
                    xlWorkSheet.Range["Q:R", missing].EntireColumn.Hidden = true;
                }

                // Progress starts at 5 and the row loop advances it to 95, leaving the final step
                // for the range write.
                oUC.ShowProgressBar(5);

                iDataRows = dataTable.Rows.Count;
                iColumns = 18;

                var data = new object[iDataRows, iColumns];

                // This runs before the rows are written and receives the row count along with the
                // report filters.
                ExcelTranslateClass.TranslateSalesQty(xlWorkSheet, iDataRows, strDateRange, strWarehouseName, strCustomerName);

                j = 0;
                for (int r = 0; r < dataTable.Rows.Count; r++)
                {
                    // The serial number is the row's 1-based position, stored as text.
                    data[j, 0] = (r + 1).ToString();
                    data[j, 1] = dataTable.Rows[r]["goods_code"];
                    data[j, 2] = dataTable.Rows[r]["barcode"];
                    data[j, 3] = dataTable.Rows[r]["brand_name"];
                    data[j, 4] = dataTable.Rows[r]["goods_name"];
                    data[j, 5] = dataTable.Rows[r]["model"];
                    data[j, 6] = dataTable.Rows[r]["spec"];
                    data[j, 7] = dataTable.Rows[r]["goods_udf1"];
                    data[j, 8] = dataTable.Rows[r]["goods_udf2"];
                    data[j, 9] = dataTable.Rows[r]["goods_udf3"];
                    data[j, 10] = dataTable.Rows[r]["goods_udf4"];
                    data[j, 11] = dataTable.Rows[r]["goods_udf5"];
                    data[j, 12] = dataTable.Rows[r]["category_name"];
                    data[j, 13] = dataTable.Rows[r]["small_unit_name"];
                    data[j, 14] = dataTable.Rows[r]["total_qty_small_unit"];
                    // A database null comes back as DBNull, whose ToString is empty, so a missing
                    // amount leaves only the currency symbol in the cell.
                    data[j, 15] = gVar.PrimaryCurrency.CurrencySymbol + dataTable.Rows[r]["total_amount"]?.ToString();

                    // When double units are off, array columns 16 and 17 stay null, so Q and R are
                    // written empty (and are hidden above).
                    if (gVar.SysPara.EnabledDoubleUnits)
                    {
                        data[j, 16] = dataTable.Rows[r]["total_qty_big_unit"];
                        data[j, 17] = dataTable.Rows[r]["conversion_rate_text"];
                    }

                    j++;

                    // The percentage is 5 + (r + 1) / n × 90. With n = 4 and r = 1 this gives 5 +
                    // 0.5 × 90 = 50, and the last row gives 95. The loop body only runs when n >
                    // 0, so the division never has a zero divisor.
                    var iPercent = Convert.ToDouble(5 + (Convert.ToDouble(r + 1) / Convert.ToDouble(iDataRows)) * 100 * 0.9);
                    oUC.ShowProgressBar(iPercent);
                }

                // The 18 array columns map to A through R, starting at row 7.
                xlWorkSheet.Range[xlWorkSheet.Cells[iStartRow, 1], xlWorkSheet.Cells[iStartRow + iDataRows - 1, iColumns]].Value2 = data;

                iSumRow = iStartRow + iDataRows;
                // Totals line up under their data columns: label and currency code in N, quantity
                // in O (small-unit quantity), amount in P.
                xlWorkSheet.Cells[iSumRow, 14].Value2 = gFun.ReadTextFromLanguage("10131") + " " + strCurrencyCodeTotal;
                xlWorkSheet.Cells[iSumRow, 15].Value2 = strTotalQty;
                xlWorkSheet.Cells[iSumRow, 16].Value2 = strTotalAmount;

                oUC.ShowProgressBar(100);
                SelectFirstCell(xlWorkSheet, 1);

                xlWorkBook.Save();
                xlApp.Visible = true;
                blSuccessful = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (oRs != null)
                {
                    if (!oRs.IsClosed)
                    {
                        oRs.Close();
                    }

                    oRs = null;
                }

                if (xlWorkSheet != null)
                {
                    Marshal.ReleaseComObject(xlWorkSheet);
                    xlWorkSheet = null;
                }

                if (!blSuccessful)
                {
                    if (xlApp != null)
                    {
                        KillProcess(xlApp);
                    }
                }

                Mouse.OverrideCursor = null;
            }

            return blSuccessful;
        }

        /// <summary>
        /// Each end has its slashes replaced by dashes, and the two ends are joined with " To ". A
        /// null end contributes nothing, so from "a/b" with a null end gives "a-b To ", and two
        /// nulls give " To ".
        /// </summary>
        private static string GetDateRange(string strDateFrom, string strDateTo)
        {
            string strDateRange = "";

            if (strDateFrom != null)
            {
                strDateRange = strDateFrom.Replace("/", "-");
            }

            strDateRange = strDateRange + " To ";

            if (strDateTo != null)
            {
                strDateRange += strDateTo.Replace("/", "-");
            }

            return strDateRange;
        }
    }
}
