/*
 * Exports the rows of the sales invoice list to an Excel workbook through Office COM interop. The
 * method copies an xlsx template to the path the user picks and opens that copy in a new Excel
 * instance. It shows or hides template columns to match system settings, then fills a 2D object
 * array from the DataTable and writes it to the sheet in one range assignment starting at row 7. A
 * grand total row and optional per-currency total rows go below the data. The workbook is then
 * saved and Excel is made visible. Progress is reported to the control at 2, 5 and 10, then rises
 * to 95 over the rows, then reaches 100.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using seltalor.Model;
using Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;
using Window = System.Windows.Window;

namespace seltalor.Util
{
    internal partial class ExcelHelper
    {
        /// <summary>
        /// Returns true only after the workbook is saved and Excel is shown. It returns false if
        /// the save dialog is cancelled or any step throws. The total strings arrive already
        /// formatted and are written as they are, each prefixed with oCurrency's symbol.
        /// lstSummaryByCurrency is dereferenced, so a null list ends in the catch block.
        /// </summary>
        public static bool ExportInvoiceList(seltalor.Sale.InvoiceList oUC, System.Data.DataTable dataTable, CurrencyClass oCurrency, string strDateFrom, string strDateTo, string strTotalQty
            , string strSalesQty, string strReturnQty, string strTotalTax, string strTotalShipping, string strTotalOtherFees, string strTotalAdjustment, string strTotalAmount, string strTotalPaid, bool blnShowCurrencySymbol
            , List<SalesSummaryModel> lstSummaryByCurrency)
        {
            Microsoft.Office.Interop.Excel.Application xlApp = null;
            Microsoft.Office.Interop.Excel.Workbook xlWorkBook = null;
            Microsoft.Office.Interop.Excel.Worksheet xlWorkSheet = null;
            object oMissing = System.Reflection.Missing.Value;
            MySqlDataReader MySqlReader = null;

            // The finally block uses this flag to decide whether Excel must be shut down. It is
            // set only after Save and Visible have both succeeded.
            bool blnIsExportSuccess = false;
            double dblProgress;
            int iDataRow, iRow, iColumnIndex;
            int iFirstRow, iFirstColumn;
            string strFilePath, strTitle, strCellText, strCurrencySymbol, strLocalCurrencyCode, strDateRange;
            bool blnShowSoNo = false;
            try
            {
                if (gVar.gblnIsInstalledInternationalSW) strTitle = gFun.ReadTextFromLanguage("11751");   // Check the Sales List in international version that has the different name.
                else strTitle = gFun.ReadTextFromLanguage("11752");    // "Check the Sales List ";
                // The file name offered in the save dialog is the localized title, then the
                // current time string, then the .xlsx extension.
                strTitle += gFun.GetCurTimeStr(false, false);
                strTitle += ".xlsx";

                strFilePath = sysFun.SaveAsExcel(strTitle);
                // A null path means the user cancelled the dialog. The method returns before any
                // file is copied, the progress bar is shown or Excel is started.
                if (strFilePath == null) return false;

                // The template is copied over the chosen path, with overwrite set to true, so an
                // existing file there is replaced. The workbook opened below is this copy, so the
                // template itself never changes.
                File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName(false, 12) + "\\invoice_list.xlsx", strFilePath, true);

                oUC.SetProgressBarVisible(true);
                oUC.ShowProgressBar(2);

                // A fresh Excel instance is started for each export. If a later step throws, the
                // finally block deals with this instance.
                xlApp = new Microsoft.Office.Interop.Excel.Application();
                xlWorkBook = xlApp.Workbooks.Open(strFilePath);
                xlWorkSheet = xlWorkBook.Sheets[1];
                oUC.ShowProgressBar(5);

                // Data rows start at Excel row 7; the rows above come from the template's header.
                iFirstRow = 7;
                // show_so_no is read only from the first row, and that value decides the column
                // for the whole export. An empty table leaves it false. A value that is not an
                // integer makes int.Parse throw, which lands in the catch block.
                if (dataTable.Rows.Count > 0 && int.Parse(dataTable.Rows[0]["show_so_no"].ToString()) == 1) blnShowSoNo = true;
                // These are 1-based Excel column numbers, and each one maps to array index minus
                // one in recordArr, so column 4 holds recordArr[, 3]. Change both together when
                // moving a column. Column 14 (pre-tax subtotal) and column 17 (taxed subtotal) are
                // mutually exclusive. Column 15 shows only when tax is on and taxed price is off.
                ColumnVisibleByColNumber(xlWorkSheet, 4, gVar.SysPara.EnabledDeliveryStatus);
                ColumnVisibleByColNumber(xlWorkSheet, 7, gVar.SysPara.EnabledCustomerPONo);
                ColumnVisibleByColNumber(xlWorkSheet, 8, gVar.SysPara.EnabledSalesPaymentTerms);
                ColumnVisibleByColNumber(xlWorkSheet, 9, gVar.SysPara.EnabledDeliveryWay);
                ColumnVisibleByColNumber(xlWorkSheet, 15, gVar.SysPara.EnabledSalesTax && !gVar.SysPara.EnabledSalesTaxedPrice);
                ColumnVisibleByColNumber(xlWorkSheet, 16, gVar.SysPara.EnabledSalesTax);
                ColumnVisibleByColNumber(xlWorkSheet, 14, !gVar.SysPara.EnabledSalesTaxedPrice);
                ColumnVisibleByColNumber(xlWorkSheet, 17, gVar.SysPara.EnabledSalesTaxedPrice);
                ColumnVisibleByColNumber(xlWorkSheet, 18, gVar.SysPara.EnabledShippingInSales);
                ColumnVisibleByColNumber(xlWorkSheet, 19, gVar.SysPara.EnabledOtherFeesSales);
                ColumnVisibleByColNumber(xlWorkSheet, 20, gVar.SysPara.EnabledAdjustment);
                ColumnVisibleByColNumber(xlWorkSheet, 13, gVar.SysPara.EnableMCurrencySales);
                ColumnVisibleByColNumber(xlWorkSheet, 24, gVar.SysPara.EnabledSbCustomFileds && gVar.SysPara.EnabledSbCustomFiled1);
                ColumnVisibleByColNumber(xlWorkSheet, 25, gVar.SysPara.EnabledSbCustomFileds && gVar.SysPara.EnabledSbCustomFiled2);
                ColumnVisibleByColNumber(xlWorkSheet, 26, gVar.SysPara.EnabledSbCustomFileds && gVar.SysPara.EnabledSbCustomFiled3);
                ColumnVisibleByColNumber(xlWorkSheet, 27, gVar.SysPara.EnabledSbCustomFileds && gVar.SysPara.EnabledSbCustomFiled4);
                ColumnVisibleByColNumber(xlWorkSheet, 28, gVar.SysPara.EnabledSbCustomFileds && gVar.SysPara.EnabledSbCustomFiled5);
                ColumnVisibleByColNumber(xlWorkSheet, 29, gVar.SysPara.EnabledPicking);
                ColumnVisibleByColNumber(xlWorkSheet, 30, gVar.SysPara.EnabledDeliveryDateOnInvoice);
                ColumnVisibleByColNumber(xlWorkSheet, 31, blnShowSoNo);

                oUC.ShowProgressBar(10);
                int iRowCount = dataTable.Rows.Count;
                // The array and the target range are both 36 columns wide, while the loop fills
                // indices 0 to 34. Index 35 and any index skipped by a disabled setting stay null
                // and write empty cells.
                int iColumnCount = 36;
                // Collecting all values first and assigning them once avoids a separate COM call
                // for every cell.
                object[,] recordArr = new object[iRowCount, iColumnCount];
                // iRow moves in step with iDataRow, because every table row produces exactly one
                // array row.
                iRow = 0;
                for (iDataRow = 0; iDataRow < dataTable.Rows.Count; iDataRow++)
                {
                    // Money cells get this per-row symbol prepended as text, so the cell holds a
                    // string such as "$" + "12.50", giving "$12.50", not a number.
                    strCurrencySymbol = dataTable.Rows[iDataRow]["currency_symbol_new"].ToString();

                    strLocalCurrencyCode = dataTable.Rows[iDataRow]["currency_code_and_symbol"].ToString();

                    // The first column holds a 1-based running number, stored as a string.
                    recordArr[iRow, 0] = (iDataRow + 1).ToString();
                    recordArr[iRow, 1] = dataTable.Rows[iDataRow]["voucher_date_new"];
                    recordArr[iRow, 2] = dataTable.Rows[iDataRow]["doc_no"];
                    // When an optional setting is off, its array slot stays null and the matching
                    // column was hidden above, so nothing shows.
                    if (gVar.SysPara.EnabledDeliveryStatus)
                    {
                        recordArr[iRow, 3] = dataTable.Rows[iDataRow]["delivery_status_note"];
                    }
                    recordArr[iRow, 4] = dataTable.Rows[iDataRow]["cs_code"];
                    recordArr[iRow, 5] = dataTable.Rows[iDataRow]["customer_name"];
                    if (gVar.SysPara.EnabledCustomerPONo)
                    {
                        recordArr[iRow, 6] = dataTable.Rows[iDataRow]["customer_po_no"];
                    }
                    if (gVar.SysPara.EnabledSalesPaymentTerms)
                    {
                        recordArr[iRow, 7] = dataTable.Rows[iDataRow]["payment_terms_note"];
                    }
                    if (gVar.SysPara.EnabledDeliveryWay)
                    {
                        recordArr[iRow, 8] = dataTable.Rows[iDataRow]["delivery_way_note"];
                    }
                    recordArr[iRow, 9] = dataTable.Rows[iDataRow]["desc_new"];

                    strCellText = dataTable.Rows[iDataRow]["total_qty_new"].ToString();
                    recordArr[iRow, 10] = strCellText;

                    // The currency code is written whatever the settings, into index 11, which is
                    // Excel column 12.
                    recordArr[iRow, 11] = dataTable.Rows[iDataRow]["currency_code_new"].ToString();
                    if (gVar.SysPara.EnableMCurrencySales)
                    {
                        recordArr[iRow, 12] = dataTable.Rows[iDataRow]["ex_rate_new"].ToString();
                    }

                    if (!gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        strCellText = dataTable.Rows[iDataRow]["subtotal_new"].ToString();
                        recordArr[iRow, 13] = strCurrencySymbol + strCellText;
                    }
                    if (gVar.SysPara.EnabledSalesTax)
                    {
                        recordArr[iRow, 14] = dataTable.Rows[iDataRow]["tax_rate_note"];

                        strCellText = dataTable.Rows[iDataRow]["tax_new"].ToString();
                        recordArr[iRow, 15] = strCurrencySymbol + strCellText;
                    }
                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        strCellText = dataTable.Rows[iDataRow]["taxed_subtotal_new"].ToString();
                        recordArr[iRow, 16] = strCurrencySymbol + strCellText;
                    }

                    if (gVar.SysPara.EnabledShippingInSales)
                    {
                        strCellText = dataTable.Rows[iDataRow]["shipping_new"].ToString();
                        recordArr[iRow, 17] = strCurrencySymbol + strCellText;
                    }

                    // Other fees are filled whatever the setting. Only the visibility of column 19
                    // depends on EnabledOtherFeesSales.
                    strCellText = dataTable.Rows[iDataRow]["other_fees_new"].ToString();
                    recordArr[iRow, 18] = strCurrencySymbol + strCellText;

                    if (gVar.SysPara.EnabledAdjustment)
                    {
                        recordArr[iRow, 19] = strCurrencySymbol + dataTable.Rows[iDataRow]["adjustment_new"].ToString();
                    }

                    strCellText = dataTable.Rows[iDataRow]["total_amount_after_discount_new"].ToString();
                    recordArr[iRow, 20] = strCurrencySymbol + strCellText;

                    strCellText = dataTable.Rows[iDataRow]["total_paid_new"].ToString();
                    recordArr[iRow, 21] = strCurrencySymbol + strCellText;
                    recordArr[iRow, 22] = dataTable.Rows[iDataRow]["status_new"].ToString();

                    if (gVar.SysPara.EnabledSbCustomFileds)
                    {
                        if (gVar.SysPara.EnabledSbCustomFiled1) recordArr[iRow, 23] = dataTable.Rows[iDataRow]["custom_field1"];
                        if (gVar.SysPara.EnabledSbCustomFiled2) recordArr[iRow, 24] = dataTable.Rows[iDataRow]["custom_field2"];
                        if (gVar.SysPara.EnabledSbCustomFiled3) recordArr[iRow, 25] = dataTable.Rows[iDataRow]["custom_field3"];
                        if (gVar.SysPara.EnabledSbCustomFiled4) recordArr[iRow, 26] = dataTable.Rows[iDataRow]["custom_field4"];
                        if (gVar.SysPara.EnabledSbCustomFiled5) recordArr[iRow, 27] = dataTable.Rows[iDataRow]["custom_field5"];
                    }

                    if (gVar.SysPara.EnabledPicking)
                    {
                        recordArr[iRow, 28] = dataTable.Rows[iDataRow]["route_note"];
                    }
                    if (gVar.SysPara.EnabledDeliveryDateOnInvoice)
                    {
                        recordArr[iRow, 29] = dataTable.Rows[iDataRow]["delivery_date_new"];
                    }
                    if (blnShowSoNo)
                    {
                        recordArr[iRow, 30] = dataTable.Rows[iDataRow]["so_no"];
                    }
                    recordArr[iRow, 31] = dataTable.Rows[iDataRow]["sales_name"];
                    recordArr[iRow, 32] = dataTable.Rows[iDataRow]["prepared_by_name"];
                    recordArr[iRow, 33] = dataTable.Rows[iDataRow]["created_datetime_new"];
                    recordArr[iRow, 34] = dataTable.Rows[iDataRow]["doc_type"];

                    iRow += 1;
                    // This maps the loop onto the 10 to 95 part of the bar. With 10 rows, after
                    // the fifth row the value is 10 + 5/10*100*0.85 = 52.5, and after the last row
                    // it is 95. The loop only runs when iRowCount > 0, so the division is never by
                    // zero.
                    dblProgress = 10 + System.Convert.ToDouble(iDataRow + 1) / System.Convert.ToDouble(iRowCount) * 100 * 0.85;
                    oUC.ShowProgressBar(dblProgress);
                }

                // The range covers rows iFirstRow to iFirstRow + iRowCount - 1 and columns 1 to
                // 36, matching the array's dimensions. For example, 3 rows fill A7:AJ9.
                xlWorkSheet.Range[xlWorkSheet.Cells[iFirstRow, 1], xlWorkSheet.Cells[iFirstRow + iRowCount - 1, iColumnCount]].Value2 = recordArr;

                strDateRange = GetDateRange(strDateFrom, strDateTo);
                // The translation step gets the date range text and the row count along with the
                // sheet.
                ExcelTranslateClass.TranslateInvoiceList(xlWorkSheet, strDateRange, iRowCount);

                // Total
                iRow = iFirstRow + iRowCount;

                //bold
                SetRowBold(xlWorkSheet, iRow, true);

                // The total row sits right below the last data row; with 3 data rows that is row
                // 10. The label goes in column 10, the quantity in column 11 and the currency code
                // in column 12.
                iFirstColumn = 10;
                xlWorkSheet.Cells[iRow, iFirstColumn].Value2 = gFun.ReadTextFromLanguage("10131");  // "Total :";
                HorizontalAlignment(xlWorkSheet, iRow, iFirstColumn, 3);
                xlWorkSheet.Cells[iRow, 12].Value2 = oCurrency.CurrencyCode;
                xlWorkSheet.Cells[iRow, 11].Value2 = strTotalQty;

                // This picks the column for the per-currency labels, checking adjustment, other
                // fees, shipping, taxed price and tax in that order. For example, with adjustment
                // off and other fees on, the labels go in column 19.
                if (gVar.SysPara.EnabledAdjustment) iColumnIndex = 20;
                else if (gVar.SysPara.EnabledOtherFeesSales) iColumnIndex = 19;
                else if (gVar.SysPara.EnabledShippingInSales) iColumnIndex = 18;
                else if (gVar.SysPara.EnabledSalesTaxedPrice) iColumnIndex = 14;
                else if (gVar.SysPara.EnabledSalesTax && !gVar.SysPara.EnabledSalesTaxedPrice) iColumnIndex = 16;
                else iColumnIndex = 14;

                // Grand totals use oCurrency's symbol, while data rows use each row's own symbol.
                // Every amount column is written only when its setting is on, except total and
                // paid.
                if (gVar.SysPara.EnabledSalesTax) xlWorkSheet.Cells[iRow, 16].Value2 = oCurrency.CurrencySymbol + strTotalTax;
                if (gVar.SysPara.EnabledShippingInSales) xlWorkSheet.Cells[iRow, 18].Value2 = oCurrency.CurrencySymbol + strTotalShipping;
                if (gVar.SysPara.EnabledOtherFeesSales) xlWorkSheet.Cells[iRow, 19].Value2 = oCurrency.CurrencySymbol + strTotalOtherFees;
                if (gVar.SysPara.EnabledAdjustment) xlWorkSheet.Cells[iRow, 20].Value2 = oCurrency.CurrencySymbol + strTotalAdjustment;
                xlWorkSheet.Cells[iRow, 21].Value2 = oCurrency.CurrencySymbol + strTotalAmount;
                xlWorkSheet.Cells[iRow, 22].Value2 = oCurrency.CurrencySymbol + strTotalPaid;

                // Each currency gets its own row below a heading row: the code goes in the chosen
                // column and the symbol plus amount in column 21. With 3 data rows and two
                // currencies, the heading is row 11 and the currencies are rows 12 and 13.
                if (lstSummaryByCurrency.Count > 0)
                {
                    iRow++;
                    xlWorkSheet.Cells[iRow, iColumnIndex].Value2 = gFun.ReadTextFromLanguage("11756"); // "Currency Total :";
                    HorizontalAlignment(xlWorkSheet, iRow, iColumnIndex, 3);
                    for (iDataRow = 0; iDataRow < lstSummaryByCurrency.Count; iDataRow++)
                    {
                        iRow++;
                        xlWorkSheet.Cells[iRow, iColumnIndex].Value2 = lstSummaryByCurrency[iDataRow].CurrencyCode;
                        HorizontalAlignment(xlWorkSheet, iRow, iColumnIndex, 3);
                        xlWorkSheet.Cells[iRow, 21].Value2 = lstSummaryByCurrency[iDataRow].CurrencySymbol + lstSummaryByCurrency[iDataRow].TotalAmount;
                    }
                }

                // back to first cell
                SelectFirstCell(xlWorkSheet, 1);

                // Save writes to strFilePath, because the workbook was opened from that copied
                // file.
                xlWorkBook.Save();
                oUC.ShowProgressBar(100);
                // Excel is left open and visible for the user. The flag set next keeps the finally
                // block from closing it.
                xlApp.Visible = true;
                blnIsExportSuccess = true;
            }
            catch (Exception ex)
            {
                // The error text is shown to the user, and the method returns false because the
                // flag is still unset.
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (MySqlReader != null)
                {
                    if (MySqlReader.IsClosed == false)
                    {
                        MySqlReader.Close();
                    }
                    MySqlReader = null;
                }

                // Only the worksheet's COM reference is released here. On success the application
                // and workbook stay open in the now-visible Excel.
                if (xlWorkSheet != null)
                {
                    Marshal.ReleaseComObject(xlWorkSheet);
                    xlWorkSheet = null;
                }
                // After a failure the Excel instance was never made visible, so it is passed to
                // KillProcess instead of being left running in the background.
                if (blnIsExportSuccess == false)
                {
                    if (xlApp != null)
                    {
                        KillProcess(xlApp);
                    }
                }
            }
            // The result is true only if the whole try block finished; a cancelled dialog has
            // already returned false above.
            return blnIsExportSuccess;

        }
    }

}
