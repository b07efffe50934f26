/*
 * Exports an inventory count to an Excel workbook through COM interop, using a path chosen in a
 * save dialog, and reports progress to the calling adjustment control. The method opens the
 * workbook and hands the sheet to layout and translation helpers. It then reads the cell block
 * from A1 down to the totals row into one array, fills a row per goods item from row 8 and a
 * totals row, and writes the array back in a single call. On success Excel stays open and visible;
 * on failure the sheet is released and the Excel process is killed.
 */
using seltalor.Inventory;
using Microsoft.Office.Interop.Excel;
using Microsoft.VisualBasic;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Window = System.Windows.Window;
using System.Windows.Automation.Peers;
using NPOI.XWPF.UserModel;
using seltalor.Sales;
using seltalor.Purchase;
using MaterialDesignThemes.Wpf;
using System.Windows.Controls;
using NPOI.Util;
using ZXing;
using NPOI.Util.Collections;
using NPOI.SS.Formula;
using NPOI.XSSF;
using NPOI.XWPF;
using System.Windows.Automation;
using ComboBox = System.Windows.Controls.ComboBox;
using seltalor.Finance;
using NPOI.HPSF;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Returns true only after the workbook has been saved and Excel shown. It returns false
        /// when the dialog yields no path or when any step throws. The returned path is opened
        /// rather than created, so it must name an existing workbook.
        /// </summary>
        public static bool ExportInventoryCount(int msgId, seltalor.Inventory.InventoryAdjustment oUC, ObservableCollection<GoodsChoseClass> colGoodsChose, string strDocNo, string strWarehouse,
          string strDeadline, string strTotalInventory, string strTotalAcutalQty, string strTotalQtyOfPL, string strTotalAmount, string strDesc)
        {
            Microsoft.Office.Interop.Excel.Application excelApp = null;
            Microsoft.Office.Interop.Excel.Workbook workbook = null;
            Microsoft.Office.Interop.Excel.Worksheet excelWorksheet = null;
            object misValue = System.Reflection.Missing.Value;
            Microsoft.Office.Interop.Excel.Range excelCellRange = null;
            double progressValue = 0;
            int iRow;

            bool result = false;
            // Gates the unit price and amount columns (17 and 18) and the total amount cell.
            bool bIsViewCost = false;

            try
            {
                string strFileName = gFun.ReadTextFromLanguage("20605") + strDocNo;
                string strFilename = SaveFileDialogForExportExcel(msgId, strFileName);

                // A cancelled dialog returns before any Excel object exists, so the finally block
                // only resets the cursor.
                if (  strFilename == null) return false;

                Mouse.OverrideCursor = Cursors.Wait;

                Mouse.OverrideCursor = Cursors.Wait;
                oUC.SetProgressBarVisible(true);
                oUC.ShowProgressBar(5);

                excelApp = new Microsoft.Office.Interop.Excel.Application();
                workbook = excelApp.Workbooks.Open(strFilename, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                   Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                   Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                excelWorksheet = workbook.Sheets[1];
                oUC.ShowProgressBar(10);

                // Data rows start at row 8; the rows above are left to the template and the
                // translation helper.
                iRow = 8;

                bIsViewCost = gVar.gUser.CanViewCost();

                SetVisibleGridForItemBaseInfo(excelWorksheet, 3, 4, 6, 7);
                SetUDFOnExcel(excelWorksheet, 8, iRow);
                ColumnVisibleByColNumber(excelWorksheet, 17, bIsViewCost);
                ColumnVisibleByColNumber(excelWorksheet, 18, bIsViewCost);

                oUC.ShowProgressBar(15);

                // The totals row sits directly below the last item. For 3 items, maxRow = 8 - 1 +
                // 3 + 1 = 11, so rows 8 to 10 hold items and row 11 holds totals. With no items,
                // maxRow is 8 and only the totals row is written.
                int maxRow = iRow - 1 + colGoodsChose.Count + 1;
                int maxCol = INDEX_WHOLESALE_PRICE_GOODS_IMPORT;

                ExcelTranslateClass.TranslateInventoryCount(excelWorksheet, colGoodsChose.Count, strWarehouse, strDeadline, strDocNo, strDesc);

                // The range starts at A1 so that the 1-based array returned by Excel can be
                // indexed with real sheet row and column numbers.
                excelCellRange = excelWorksheet.Range[excelWorksheet.Cells[1, 1], excelWorksheet.Cells[maxRow, maxCol]];

                object[,] arr = excelCellRange.Value;
                for (int i = iRow; i < maxRow; i++)
                {
                    // j maps the sheet row back to a zero-based index into the goods collection.
                    int j = i - iRow;
                    arr[i, 1] = (j + 1).ToString();
                    arr[i, 2] = colGoodsChose[j].GoodsCode;
                    // A cell skipped here keeps the value read from the sheet, because the whole
                    // array is written back unchanged.
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        arr[i, 3] = colGoodsChose[j].Barcode;
                    }
                    arr[i, 4] = colGoodsChose[j].BrandName;
                    arr[i, 5] = colGoodsChose[j].GoodsName;
                    arr[i, 6] = colGoodsChose[j].Model;
                    arr[i, 7] = colGoodsChose[j].Spec;

                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        if (gVar.SysPara.EnabledGoodsUDF1)
                        {
                            arr[i, 8] = colGoodsChose[j].UDF1;
                        }
                        if (gVar.SysPara.EnabledGoodsUDF2)
                        {
                            arr[i, 9] = colGoodsChose[j].UDF2;
                        }
                        if (gVar.SysPara.EnabledGoodsUDF3)
                        {
                            arr[i, 10] = colGoodsChose[j].UDF3;
                        }
                        if (gVar.SysPara.EnabledGoodsUDF4)
                        {
                            arr[i, 11] = colGoodsChose[j].UDF4;
                        }
                        if (gVar.SysPara.EnabledGoodsUDF5)
                        {
                            arr[i, 12] = colGoodsChose[j].UDF5;
                        }
                    }

                    arr[i, 13] = colGoodsChose[j].UnitName;
                    arr[i, 14] = colGoodsChose[j].Inventory;
                    arr[i, 15] = colGoodsChose[j].QTYStockCount;
                    arr[i, 16] = colGoodsChose[j].QTY;

                    if (bIsViewCost)
                    {
                        // Prefixing the currency symbol makes these cells text rather than
                        // numbers.
                        arr[i, 17] = gVar.PrimaryCurrency.CurrencySymbol + colGoodsChose[j].UnitPrice;
                        arr[i, 18] = gVar.PrimaryCurrency.CurrencySymbol + colGoodsChose[j].Amount;
                    }

                    progressValue = 15 + (Convert.ToDouble(j + 1) / Convert.ToDouble(maxRow) * 100 * 50);
                    oUC.ShowProgressBar(progressValue);
                }
                oUC.ShowProgressBar(75);

                int j2 = maxRow;

                // The totals label goes in the unit column, just left of the quantity totals.
                arr[j2, 13] = gFun.ReadTextFromLanguage("11080");
                arr[j2, 14] = strTotalInventory;
                arr[j2, 15] = strTotalAcutalQty;
                arr[j2, 16] = strTotalQtyOfPL;
                if (bIsViewCost)
                {
                    arr[j2, 18] = strTotalAmount;
                }
                // One bulk write replaces the whole range, including header cells, with what was
                // read plus the filled rows.
                excelCellRange.Value2 = arr;

                oUC.ShowProgressBar(80);

                // Only item rows are auto-fitted; the totals row keeps its height.
                excelWorksheet.Range[excelWorksheet.Cells[iRow, 1], excelWorksheet.Cells[maxRow - 1, maxCol]].EntireRow.AutoFit();

                oUC.ShowProgressBar(85);

                excelWorksheet.Range[excelWorksheet.Cells[j2, 1], excelWorksheet.Cells[j2, maxCol]].Font.Bold = true;
                oUC.ShowProgressBar(90);

                SelectFirstCell(excelWorksheet, 1);

                workbook.Save();

                oUC.ShowProgressBar(100);

                // Excel is left running and visible for the user, so its COM objects are not
                // released on success.
                excelApp.Visible = true;
                result = true;

            }
            catch (Exception ex)
            {
                // The message is shown, and result stays false so that the finally block cleans
                // up.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;

                // Cleanup runs only on failure, because on success the Excel instance now belongs
                // to the user.
                if (!result)
                {
                    if (excelWorksheet != null)
                    {
                        Marshal.ReleaseComObject(excelWorksheet);
                        excelWorksheet = null;
                    }
                    if (excelApp != null)
                    {
                        KillProcess(excelApp);
                    }
                }
                else
                {
                    oUC.SetProgressBarVisible(false);
                }
            }

            return result;
        }
    }
}
