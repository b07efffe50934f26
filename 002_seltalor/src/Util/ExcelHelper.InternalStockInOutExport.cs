/*
 * Exports internal stock-in/out detail rows into a copy of an Excel template and leaves the saved
 * workbook open in a visible Excel window. The user first picks a save path, and the template is
 * copied there. The copy is opened through COM interop, and its optional columns are shown or
 * hidden from the system parameters. Every row is packed into one object array and written to the
 * sheet in a single range assignment. On any exception the message is shown, the Excel process is
 * ended, and the method returns false; the wait cursor is cleared in every case.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Office.Interop.Excel;

namespace seltalor.Util
{
    internal partial class ExcelHelper
    {
        /// <summary>
        /// Returns true only after the workbook has been saved and made visible. The date strings
        /// only shape the file name, and the two totals are handed to the sheet translation.
        /// </summary>
        public static bool ExportInternalStockInOutDetails(System.Data.DataTable dataTable, string strDateFrom, string strDateTo, string strTotalQtyStockIn, string strTotalQtyStockOut)
        {
            Microsoft.Office.Interop.Excel.Application oXL = null;
            Microsoft.Office.Interop.Excel.Workbook oWB = null;
            Microsoft.Office.Interop.Excel.Worksheet oSheet = null;
            object misValue = System.Reflection.Missing.Value;

            string strDateRange = "";
            bool isSucceed = false;

            try
            {
                string strTitle = gFun.ReadTextFromLanguage("11852");

                strDateRange = GetDateRange(strDateFrom, strDateTo);

                // The default file name is the localized title, then the date range, then the
                // .xlsx extension. It is passed through sysFun.ToSafeFileName before being offered
                // in the save dialog.
                string filename = strTitle + " " + strDateRange + ".xlsx";
                filename = sysFun.ToSafeFileName(filename, " ");
                string saveAsFilename = sysFun.SaveAsExcel(filename, null);

                // A null path from the save dialog means the user cancelled. The early return
                // still runs the finally block, which clears the cursor.
                if (saveAsFilename == null)
                {
                    return isSucceed;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                // Overwrites any existing file at the chosen path. Excel then edits and saves that
                // copy, so the template itself stays unchanged.
                File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName(false, 358) + "\\internal_stock_in_out_details.xlsx", saveAsFilename, true);

                oXL = new Microsoft.Office.Interop.Excel.Application();
                oWB = oXL.Workbooks.Open(saveAsFilename);
                oSheet = oWB.Sheets[1];

                // Data starts on sheet row 7. The header cells filled below sit on row 6 (indexRow
                // - 1).
                int indexRow = 7;
                // Sets both the width of the data array and the last column of the target range.
                int columnCount = 24;

                // 调整表格可见列
                SetVisibleGridForItemBaseInfo(oSheet, 10, 11, 13, 14);
                ColumnVisibleByColNumber(oSheet, 18, gVar.SysPara.EnabledGoodsUDF1);
                ColumnVisibleByColNumber(oSheet, INDEX_WHOLESALE_PRICE_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF2);
                ColumnVisibleByColNumber(oSheet, INDEX_CUSTOM_PRICE1_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF3);
                ColumnVisibleByColNumber(oSheet, INDEX_CUSTOM_PRICE2_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF4);
                ColumnVisibleByColNumber(oSheet, INDEX_CUSTOM_PRICE3_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF5);

                // Header labels for the user-defined fields need both the master flag and each
                // field's own flag. Column visibility above checks only the field's own flag.
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        oSheet.Cells[indexRow - 1, 18].value = gVar.SysPara.GoodsUDFName1;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        oSheet.Cells[indexRow - 1, INDEX_WHOLESALE_PRICE_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName2;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        oSheet.Cells[indexRow - 1, INDEX_CUSTOM_PRICE1_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName3;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        oSheet.Cells[indexRow - 1, INDEX_CUSTOM_PRICE2_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName4;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        oSheet.Cells[indexRow - 1, INDEX_CUSTOM_PRICE3_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName5;
                    }
                }

                ColumnVisibleByColNumber(oSheet, INDEX_CUSTOM_PRICE4_GOODS_IMPORT, gVar.SysPara.EnabledBatchNo);
                ColumnVisibleByColNumber(oSheet, INDEX_CUSTOM_PRICE5_GOODS_IMPORT, gVar.SysPara.EnabledExpirationDate);

                // Receives the row count and the stock-in and stock-out totals before any data
                // rows are written.
                ExcelTranslateClass.TranslateInternalStockInOutDetails(
                    oSheet,
                    dataTable.Rows.Count,
                    strTotalQtyStockIn,
                    strTotalQtyStockOut);

                int RecordCount = dataTable.Rows.Count;
                int ColumnCount = columnCount;
                // Filling one block array lets a single COM call write the whole grid instead of
                // one call per cell. Array index k lands in sheet column k + 1, so index 17
                // (goods_udf1) fills column 18, whose header is set above.
                object[,] myArray = new object[RecordCount, ColumnCount];

                for (var i = 0; i < dataTable.Rows.Count; ++i)
                {
                    // The first column is a 1-based running number stored as text, so row i = 0
                    // shows "1".
                    myArray[i, 0] = (i + 1).ToString();
                    myArray[i, 1] = dataTable.Rows[i]["doc_date_new"].ToString();
                    myArray[i, 2] = dataTable.Rows[i]["doc_type_note"].ToString();
                    myArray[i, 3] = dataTable.Rows[i]["doc_no"].ToString();
                    myArray[i, 4] = dataTable.Rows[i]["dept_name"].ToString();
                    myArray[i, 5] = dataTable.Rows[i]["received_by_name"].ToString();
                    myArray[i, 6] = dataTable.Rows[i]["recipient_name"].ToString();
                    myArray[i, 7] = dataTable.Rows[i]["warehouse_name"].ToString();
                    myArray[i, 8] = dataTable.Rows[i]["goods_code"].ToString();

                    // When an optional field is disabled, its array element stays null and the
                    // matching cell is left without a value.
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        myArray[i, 9] = dataTable.Rows[i]["barcode"].ToString();      
                    }

                    if (gVar.SysPara.EnabledBrand)
                    {
                        myArray[i, 10] = dataTable.Rows[i]["brand_name"].ToString();      
                    }

                    myArray[i, 11] = dataTable.Rows[i]["goods_name"].ToString();

                    if (gVar.SysPara.EnabledModel)
                    {
                        myArray[i, 12] = dataTable.Rows[i]["model"].ToString();      
                    }

                    if (gVar.SysPara.EnabledSpec)
                    {
                        myArray[i, 13] = dataTable.Rows[i]["spec"].ToString();    
                    }

                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        if (gVar.SysPara.EnabledGoodsUDF1)
                        {
                            myArray[i, 17] = dataTable.Rows[i]["goods_udf1"].ToString();
                        }

                        if (gVar.SysPara.EnabledGoodsUDF2)
                        {
                            myArray[i, 18] = dataTable.Rows[i]["goods_udf2"].ToString();
                        }

                        if (gVar.SysPara.EnabledGoodsUDF3)
                        {
                            myArray[i, INDEX_WHOLESALE_PRICE_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf3"].ToString();
                        }

                        if (gVar.SysPara.EnabledGoodsUDF4)
                        {
                            myArray[i, INDEX_CUSTOM_PRICE1_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf4"].ToString();
                        }

                        if (gVar.SysPara.EnabledGoodsUDF5)
                        {
                            myArray[i, INDEX_CUSTOM_PRICE2_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf5"].ToString();
                        }
                    }

                    myArray[i, 14] = dataTable.Rows[i]["unit_name"].ToString();
                    myArray[i, 15] = dataTable.Rows[i]["qty_new"].ToString();
                    myArray[i, 16] = dataTable.Rows[i]["remark"].ToString();

                    // The expiration date is written only when batch numbers are also enabled. Its
                    // column's visibility, however, depends only on the expiration flag.
                    if (gVar.SysPara.EnabledBatchNo)
                    {
                        myArray[i, INDEX_CUSTOM_PRICE3_GOODS_IMPORT] = dataTable.Rows[i]["batch_no"].ToString();

                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            myArray[i, INDEX_CUSTOM_PRICE4_GOODS_IMPORT] = dataTable.Rows[i]["displayed_expiration_date"].ToString();
                        }
                    }
                }

                ((Microsoft.Office.Interop.Excel.Range)oSheet.Range[
                    oSheet.Cells[indexRow, 1],
                    oSheet.Cells[indexRow + RecordCount - 1, ColumnCount]
                ]).Value2 = myArray;

                SelectFirstCell(oSheet, 1);

                // Saves to saveAsFilename, because that is the path the workbook was opened from.
                oWB.Save();

                // Excel is shown only after the save, so the user sees the finished file.
                oXL.Visible = true;
                isSucceed = true;
            }
            catch (Exception ex)
            {
                // The error is reported here and not rethrown, so isSucceed stays false and the
                // method returns false.
                _ = MessageBox.Show(ex.Message);
            }
            finally
            {
                if (oSheet != null)
                {
                    // Only the worksheet reference is released here. On success the workbook and
                    // application objects are left to the open Excel window.
                    _ = System.Runtime.InteropServices.Marshal.ReleaseComObject(oSheet);
                    oSheet = null;
                }

                // Only a failed export ends the Excel process. A successful one keeps Excel
                // running for the user.
                if (!isSucceed)
                {
                    if (oXL != null)
                    {
                        KillProcess(oXL);
                    }
                }

                // Runs on success, failure and cancel, so the wait cursor never stays behind.
                Mouse.OverrideCursor = null;
            }

            return isSucceed;
        }
    }
}
