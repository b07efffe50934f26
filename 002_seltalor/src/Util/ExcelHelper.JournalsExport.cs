/*
 * Exports a list of running-account rows to an Excel workbook copied from a template, and sets up
 * user-defined goods columns on a sheet. The export copies the template to the chosen path and
 * opens it through Excel interop. It fills a row-by-column array, writes the array in one range
 * assignment, adds a totals row and saves. Progress goes to the calling control from 5 to 100. On
 * success Excel is left visible with the workbook open; on any exception the error is shown and
 * the Excel instance is killed.
 */
using Microsoft.Office.Interop.Excel;
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Input;
using DataTable = System.Data.DataTable;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        #region Channel Actuals
        /// <summary>
        /// Returns true only after the workbook is saved and shown; false if no save path is given
        /// or any step throws.
        /// </summary>
        public static bool ExportJournals(seltalor.Finance.Journals oUC, System.Collections.ObjectModel.ObservableCollection<RunningAccountClass> col, string strDateFrom, string strDateTo, String strTotalIncome,
            String strTotalExpense, String strTotalClosingBalance)
        {
            Microsoft.Office.Interop.Excel.Application excelObj = null;
            Microsoft.Office.Interop.Excel.Workbook workbook = null;
            Microsoft.Office.Interop.Excel.Worksheet workSheet = null;

            MySqlDataReader dReader = null;

            Int32 nLoop;
            int intStartRow;
            string strFilePathAndName;
            string strDateRange = "";
            string strTemplateFile;
            bool boolExportToExcel = false;

            try
            {
                strDateRange = GetDateRange(strDateFrom, strDateTo);

                String strDownloadFileName = gFun.ReadTextFromLanguage("20717") + strDateRange + ".xlsx";
                strTemplateFile = "journal_account.xlsx";
                // A null path ends the export with false before Excel is started or any file is
                // copied.
                strFilePathAndName = sysFun.SaveAsExcel(strDownloadFileName, null);

                if (strFilePathAndName == null)
                {
                    return false;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                // The template overwrites any existing file at the chosen path, so the workbook
                // opened next is always a fresh copy.
                System.IO.File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName(false, 273) + "\\" + strTemplateFile, strFilePathAndName, true);

                //use template file
                excelObj = new Microsoft.Office.Interop.Excel.Application();
                workbook = excelObj.Workbooks.Open(strFilePathAndName);
                workSheet = workbook.Sheets[1];
                // Fills the template's translated headings, date range, row count and currency
                // code before any data is written.
                ExcelTranslateClass.TranslateJournalAccount(workSheet, strDateRange, col.Count, gVar.PrimaryCurrency.CurrencyCode);//multiple language                
                oUC.ShowProgressBar(5);

                //Write List
                var nRows = col.Count;
                var nCols = 10;
                double nPercentCompleted;
                int nRow;
                object[,] myData = new object[nRows, nCols];

                // Data starts at sheet row 7, below the template heading rows.
                intStartRow = 7;

                nRow = 0;
                for (nLoop = 0; nLoop < col.Count; nLoop++)
                {
                    myData[nRow, 0] = (nLoop + 1).ToString();
                    myData[nRow, 1] = col[nLoop].VoucherDate;
                    myData[nRow, 2] = col[nLoop].Brief;
                    myData[nRow, 3] = col[nLoop].VoucherNo;
                    myData[nRow, 4] = col[nLoop].RelatedUnit;
                    myData[nRow, 5] = col[nLoop].PaymentType;
                    // Null amounts leave the cell empty; otherwise the currency symbol is
                    // prefixed, so the cell holds text rather than a number.
                    if (col[nLoop].Income != null)
                    {
                        myData[nRow, 6] = col[nLoop].CurrencySymbol + col[nLoop].Income;
                    }
                    if (col[nLoop].Expense != null)
                    {
                        myData[nRow, 7] = col[nLoop].CurrencySymbol + col[nLoop].Expense;
                    }
                    if (col[nLoop].Balance != null)
                    {
                        myData[nRow, 8] = col[nLoop].CurrencySymbol + col[nLoop].Balance;
                    }
                    myData[nRow, 9] = col[nLoop].Remark;
                    nRow++;

                    // Scales the row loop into the 5–95 range: with 4 rows, the second row gives 5
                    // + (2/4·100)·0.9 = 50, and the last gives 95.
                    nPercentCompleted = 5 + (Convert.ToDouble(nLoop + 1) / Convert.ToDouble(nRows) * 100) * 0.9;
                    oUC.ShowProgressBar(nPercentCompleted);


                }

                // One bulk Value2 assignment instead of cell-by-cell writes. With 3 rows this
                // fills rows 7–9, columns 1–10.
                workSheet.Range[workSheet.Cells[intStartRow, 1], workSheet.Cells[intStartRow + nRows - 1, nCols]].Value2 = myData;

                // The totals row sits directly under the data (row 10 for 3 rows), with the label
                // in column 6 and the totals in columns 7–9, under the income, expense and balance
                // columns.
                workSheet.Cells[intStartRow + nRows, 6] = gFun.ReadTextFromLanguage("10131") + " " + gVar.PrimaryCurrency.CurrencyCode;
                workSheet.Cells[intStartRow + nRows, 7] = strTotalIncome;
                workSheet.Cells[intStartRow + nRows, 8] = strTotalExpense;
                workSheet.Cells[intStartRow + nRows, 9] = strTotalClosingBalance;


                oUC.ShowProgressBar(100);
                SelectFirstCell(workSheet, 1);

                workbook.Save();


                excelObj.Visible = true;
                boolExportToExcel = true;
            }
            catch (System.Exception ex)
            {
                // The finally block still runs after this return, and since the flag is still
                // false it kills the Excel process.
                System.Windows.MessageBox.Show(ex.Message);

                return false;
            }
            finally
            {
                if (dReader != null)
                {
                    if (!dReader.IsClosed)
                    {
                        dReader.Close();
                    }
                    dReader = null;
                }
                // Only the worksheet's COM object is released here; the workbook and application
                // objects are not released in this block.
                if (workSheet != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(workSheet);
                    workSheet = null;
                }
                // On success the Excel instance is deliberately kept alive so the user can see the
                // exported workbook.
                if (boolExportToExcel == false)
                {
                    if (excelObj != null)
                    {
                        KillProcess(excelObj);
                    }
                }
            }

            return boolExportToExcel;
        }        

        #endregion


        #region User Define Field for Excel

        /// <summary>
        /// Shows or hides five consecutive columns starting at intColUDF1, one per goods UDF flag,
        /// and writes each enabled field's name in the header row just above intStartRowOfData.
        /// </summary>
        private static void SetUDFOnExcel(Microsoft.Office.Interop.Excel.Worksheet oSheet, Int32 intColUDF1, Int32 intStartRowOfData)
        {
            try
            {
                // Column visibility follows each individual UDF flag, whether or not the master
                // EnabledGoodsUDF flag is set.
                ColumnVisibleByColNumber(oSheet, (Int32)intColUDF1, gVar.SysPara.EnabledGoodsUDF1);
                ColumnVisibleByColNumber(oSheet, (Int32)intColUDF1 + 1, gVar.SysPara.EnabledGoodsUDF2);
                ColumnVisibleByColNumber(oSheet, (Int32)intColUDF1 + 2, gVar.SysPara.EnabledGoodsUDF3);
                ColumnVisibleByColNumber(oSheet, (Int32)intColUDF1 + 3, gVar.SysPara.EnabledGoodsUDF4);
                ColumnVisibleByColNumber(oSheet, (Int32)intColUDF1 + 4, gVar.SysPara.EnabledGoodsUDF5);

                // Header names are written only when both the master flag and that field's own
                // flag are enabled.
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        oSheet.Cells[intStartRowOfData - 1, intColUDF1].value = gVar.SysPara.GoodsUDFName1;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        oSheet.Cells[intStartRowOfData - 1, intColUDF1 + 1].value = gVar.SysPara.GoodsUDFName2;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        oSheet.Cells[intStartRowOfData - 1, intColUDF1 + 2].value = gVar.SysPara.GoodsUDFName3;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        oSheet.Cells[intStartRowOfData - 1, intColUDF1 + 3].value = gVar.SysPara.GoodsUDFName4;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        oSheet.Cells[intStartRowOfData - 1, intColUDF1 + 4].value = gVar.SysPara.GoodsUDFName5;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is shown and not rethrown, so the caller continues and any
                // remaining columns or headers are left unset.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        #endregion
    }
}
