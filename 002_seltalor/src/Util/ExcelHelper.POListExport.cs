/*
 * Exports a purchase-order list to an Excel workbook through Office interop. The user picks a save
 * path, a bundled po_list.xlsx template is copied there and opened, and the DataTable rows are
 * packed into one object array that is written to the sheet in a single range assignment starting
 * at row 7. Column visibility and the array slots that get filled both follow the same system
 * flags (multi-currency, purchase tax, custom fields), so the two must stay in step. A bold totals
 * row and an optional per-currency summary follow the data. The workbook is then saved and Excel
 * is left visible, or on an exception the message is shown and Excel is killed.
 */
using seltalor.Model;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Returns true only when the workbook was saved and shown, and false when no path was
        /// chosen or any step throws. Totals arrive as preformatted strings, while row values are
        /// read from named DataTable columns, so a missing column throws and goes down the failure
        /// path.
        /// </summary>
        public static bool ExportPOList(Purchase.POList oUC, DataTable dataTable, CurrencyClass oCurrency, String strDateFrom, String strDateTo,
            String strTotalQty, String strTotalQtyReceived, string strTotalQtyUnreceived, String strTotalAmount, String strTotalDeposit, String strTotalTax,
            bool blnHasMultiCurrencyInDS, System.Collections.Generic.List<PurchaseSummaryModel> lstSummaryByCurrency)
        {
            Excel.Application excelapp = null;
            Excel.Workbook workBook = null;
            Excel.Worksheet workSheet = null;
            object misValue = System.Reflection.Missing.Value;
            int i;
            object thisItem;
            // Set only after Save and showing Excel succeed; the finally block reads it to decide
            // whether to kill the Excel process.
            bool blnSuccess = false;
            try
            {
                // The suggested name is a language-resource text followed by the current time
                // string; a null result means no path was chosen, and nothing has been started
                // yet.
                string excelpath1 = sysFun.SaveAsExcel(gFun.ReadTextFromLanguage("11776") + gFun.GetCurTimeStr(false, false) + ".xlsx");           //Get File Name

                if (excelpath1 == null)
                {
                    return false;
                }

                //Copy File
                string filename1 = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\"
                    + GetPrintTemplateFolderName(false) + "\\po_list.xlsx";

                // Overwrite is true, so an existing file at the chosen path is replaced; all later
                // edits go to this copy and never to the template itself.
                File.Copy(filename1, excelpath1, true);

                excelapp = new Excel.Application();
                workBook = excelapp.Workbooks.Open(excelpath1);
                // Interop collections are 1-based, so this is the template's first sheet.
                workSheet = workBook.Sheets[1];

                //Set Header
                int intStartRowInExcel = 7;

                // These are 1-based Excel columns: 14 holds the exchange rate (array index 13) and
                // 16 holds tax (array index 15), each shown only when its feature flag is on.
                ColumnVisibleByColNumber(workSheet, 14, gVar.SysPara.EnableMCurrencyPurchase);
                ColumnVisibleByColNumber(workSheet, 16, gVar.SysPara.EnabledPurchaseTax);

                // custom field
                ColumnVisibleByColNumber(workSheet, ExcelHelper.INDEX_WHOLESALE_PRICE_GOODS_IMPORT, gVar.SysPara.EnabledPoCustomFileds && gVar.SysPara.EnabledPoCustomFiled1);
                ColumnVisibleByColNumber(workSheet, ExcelHelper.INDEX_CUSTOM_PRICE1_GOODS_IMPORT, gVar.SysPara.EnabledPoCustomFileds && gVar.SysPara.EnabledPoCustomFiled2);
                ColumnVisibleByColNumber(workSheet, ExcelHelper.INDEX_CUSTOM_PRICE2_GOODS_IMPORT, gVar.SysPara.EnabledPoCustomFileds && gVar.SysPara.EnabledPoCustomFiled3);
                ColumnVisibleByColNumber(workSheet, ExcelHelper.INDEX_CUSTOM_PRICE3_GOODS_IMPORT, gVar.SysPara.EnabledPoCustomFileds && gVar.SysPara.EnabledPoCustomFiled4);
                ColumnVisibleByColNumber(workSheet, ExcelHelper.INDEX_CUSTOM_PRICE4_GOODS_IMPORT, gVar.SysPara.EnabledPoCustomFileds && gVar.SysPara.EnabledPoCustomFiled5);

                //Set Value
                int intItemCount = dataTable.Rows.Count;

                // The array width comes from this constant, so every index written below must be
                // smaller than it; buyer and prepared-by use the custom price 4 and 5 constants as
                // their slots.
                int intColumns = ExcelHelper.INDEX_LIMIT_PRICE_GOODS_IMPORT;

                // Filling one array and sending it in a single assignment avoids a cross-process
                // COM call for each cell.
                object[,] objData = new object[intItemCount, intColumns];

                int intIndexRow = 0;

                String strCurrencySymbol, strCurrency;

                for (i = 0; i < dataTable.Rows.Count; i++)
                {
                    strCurrencySymbol = dataTable.Rows[i]["currency_symbol_new"].ToString();
                    strCurrency = dataTable.Rows[i]["currency_code_and_symbol"].ToString();

                    // The first column is a 1-based sequence number, so the first data row shows
                    // "1".
                    objData[intIndexRow, 0] = (i + 1).ToString();
                    objData[intIndexRow, 1] = dataTable.Rows[i]["voucher_date_new"];
                    objData[intIndexRow, 2] = dataTable.Rows[i]["voucher_no"];
                    objData[intIndexRow, 3] = dataTable.Rows[i]["cs_code"];
                    objData[intIndexRow, 4] = dataTable.Rows[i]["supplier_name"];
                    objData[intIndexRow, 5] = dataTable.Rows[i]["payment_terms_note"];
                    objData[intIndexRow, 6] = dataTable.Rows[i]["ship_date_new"];
                    objData[intIndexRow, 7] = dataTable.Rows[i]["desc_new"];
                    objData[intIndexRow, 8] = dataTable.Rows[i]["status_name"].ToString();
                    thisItem = dataTable.Rows[i]["total_qty_new"].ToString();
                    objData[intIndexRow, 9] = thisItem;
                    objData[intIndexRow, 10] = dataTable.Rows[i]["total_rec_qty_new"].ToString();
                    objData[intIndexRow, 11] = dataTable.Rows[i]["total_un_rec_qty_new"].ToString();
                    objData[intIndexRow, 12] = dataTable.Rows[i]["currency_code_new"].ToString();
                    // When the flag is off the slot stays null, so the matching hidden column is
                    // left blank.
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        objData[intIndexRow, 13] = dataTable.Rows[i]["ex_rate_new"].ToString();
                    }

                    thisItem = dataTable.Rows[i]["subtotal_new"].ToString();
                    // Money values are symbol plus text, e.g. symbol "$" and subtotal "120.50"
                    // give "$120.50". Each row uses its own currency symbol.
                    objData[intIndexRow, 14] = strCurrencySymbol + thisItem;
                    if (gVar.SysPara.EnabledPurchaseTax)
                    {
                        thisItem = dataTable.Rows[i]["tax_new"].ToString();
                        objData[intIndexRow, 15] = strCurrencySymbol + thisItem;
                    }
                    thisItem = dataTable.Rows[i]["total_amount_new"].ToString();
                    objData[intIndexRow, 16] = strCurrencySymbol + thisItem;

                    thisItem = dataTable.Rows[i]["deposit_new"].ToString();
                    objData[intIndexRow, 17] = strCurrencySymbol + thisItem;

                    // Custom fields need both the master flag and their own flag, as the column
                    // visibility above does. With the +1 shift, the column hidden for field N
                    // equals the array index used for field N + 1.
                    if (gVar.SysPara.EnabledPoCustomFileds)
                    {
                        if (gVar.SysPara.EnabledPoCustomFiled1)
                        {
                            objData[intIndexRow, 18] = dataTable.Rows[i]["custom_field1"];
                        }
                        if (gVar.SysPara.EnabledPoCustomFiled2)
                        {
                            objData[intIndexRow, ExcelHelper.INDEX_WHOLESALE_PRICE_GOODS_IMPORT] = dataTable.Rows[i]["custom_field2"];
                        }
                        if (gVar.SysPara.EnabledPoCustomFiled3)
                        {
                            objData[intIndexRow, ExcelHelper.INDEX_CUSTOM_PRICE1_GOODS_IMPORT] = dataTable.Rows[i]["custom_field3"];
                        }
                        if (gVar.SysPara.EnabledPoCustomFiled4)
                        {
                            objData[intIndexRow, ExcelHelper.INDEX_CUSTOM_PRICE2_GOODS_IMPORT] = dataTable.Rows[i]["custom_field4"];
                        }
                        if (gVar.SysPara.EnabledPoCustomFiled5)
                        {
                            objData[intIndexRow, ExcelHelper.INDEX_CUSTOM_PRICE3_GOODS_IMPORT] = dataTable.Rows[i]["custom_field5"];
                        }
                    }

                    // Buyer and prepared-by are written on every row, whatever the custom-field
                    // flags are.
                    objData[intIndexRow, ExcelHelper.INDEX_CUSTOM_PRICE4_GOODS_IMPORT] = dataTable.Rows[i]["buyer_name"];

                    objData[intIndexRow, ExcelHelper.INDEX_CUSTOM_PRICE5_GOODS_IMPORT] = dataTable.Rows[i]["prepared_by_name"];

                    intIndexRow++;
                }

                // The range runs from row 7 to row 7 + count - 1 and from column 1 to intColumns,
                // matching the array's shape; e.g. 3 rows fill rows 7 to 9.
                workSheet.Range[workSheet.Cells[intStartRowInExcel, 1], workSheet.Cells[(intStartRowInExcel + intItemCount - 1), 
                    intColumns]].Value2 = objData;

                String strDateRange = GetDateRange(strDateFrom, strDateTo);

                // Receives the sheet, the combined from/to date text and the number of data rows
                // written.
                ExcelTranslateClass.TranslatePoList(workSheet, strDateRange, intItemCount);
                
                // The totals row sits directly below the last data row; with 3 data rows that is
                // row 10.
                int intRow = intStartRowInExcel + intItemCount;

                SetRowBold(workSheet, intRow, true);

                int intColumn = 8;

                workSheet.Cells[intRow, intColumn].Value2 = gFun.ReadTextFromLanguage("10131");
                HorizontalAlignment(workSheet, intRow, intColumn, 3);

                // Totals line up with the data columns: 10 to 12 are the quantity columns (indices
                // 9 to 11), 13 is the currency code and 17 is the total amount (index 16).
                workSheet.Cells[intRow, 13].Value2 = oCurrency.CurrencyCode;
                
                workSheet.Cells[intRow, 10].Value2 = strTotalQty;
                workSheet.Cells[intRow, 11].Value2 = strTotalQtyReceived;
                workSheet.Cells[intRow, 12].Value2 = strTotalQtyUnreceived;

                int intColumn1;
                // Column 16 is the tax column, and its visibility follows the same flag. Without
                // tax, the currency-summary labels move to column 15 so they stay in a visible
                // column next to the amounts in column 17.
                if (gVar.SysPara.EnabledPurchaseTax)
                {
                    intColumn1 = 16;
                    workSheet.Cells[intRow, 16].Value2 = oCurrency.CurrencySymbol + strTotalTax;
                }
                else
                {
                    intColumn1 = 15;
                }

                workSheet.Cells[intRow, 17].Value2 = oCurrency.CurrencySymbol + strTotalAmount;

                // Each currency gets its own row after a heading row. E.g. with totals on row 10
                // and two currencies, the heading goes on row 11 and the currencies on rows 12 and
                // 13.
                if (lstSummaryByCurrency.Count > 0)
                {
                    intRow++;
                    workSheet.Cells[intRow, intColumn1].Value2 = gFun.ReadTextFromLanguage("11756");
                    HorizontalAlignment(workSheet, intRow, intColumn1, 3);

                    for (i = 0; i < lstSummaryByCurrency.Count; i++)
                    {
                        intRow++;
                        workSheet.Cells[intRow, intColumn1].Value2 = lstSummaryByCurrency[i].CurrencyCode;
                        HorizontalAlignment(workSheet, intRow, intColumn1, 3);

                        // Each summary amount uses that currency's own symbol rather than the
                        // overall currency used on the totals row.
                        workSheet.Cells[intRow, 17].Value2 = lstSummaryByCurrency[i].CurrencySymbol + lstSummaryByCurrency[i].TotalAmount;
                    }
                }

                SelectFirstCell(workSheet);

                // The file is saved before Excel is shown, so the export is on disk even if the
                // user closes Excel without saving.
                workBook.Save();
                excelapp.Visible = true;

                blnSuccess = true;

            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown; blnSuccess stays false, so the
                // method returns false.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Only the worksheet reference is released here; on success the application and
                // workbook stay open for the user to work in.
                if (workSheet != null)
                {
                    Marshal.ReleaseComObject(workSheet);
                    workSheet = null;
                }

                // After a failure the Excel instance started above would otherwise keep running
                // with no visible window, so it is ended here.
                if (blnSuccess == false)
                {
                    if (excelapp != null)
                    {
                        ExcelHelper.KillProcess(excelapp);
                    }
                }
            }

            return blnSuccess;
        }
    }
}
