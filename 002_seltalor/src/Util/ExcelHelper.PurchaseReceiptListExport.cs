/*
 * Exports a purchase receipt list to Excel through Office interop. A bundled template is copied to
 * a path the user picks, then opened. Columns are shown or hidden with ColumnVisibleByColNumber
 * according to system settings. Each DataTable row goes into a 2-D array that is written to the
 * sheet in one range assignment from row 7, followed by label translation, a totals row and an
 * optional per-currency summary. On success the workbook is saved and Excel is left visible; on
 * any failure the message is shown and the Excel instance is ended.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using seltalor.Model;
using seltalor.Purchase;
using seltalor.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Path = System.IO.Path;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;

namespace seltalor.Util
{
    internal partial class ExcelHelper
    {
        /// <summary>
        /// Returns true only when every step through saving completes; false when no save path is
        /// chosen or when any exception is caught.
        /// </summary>
        public static bool ExportRiList(PurchaseReceiptList oUC, DataTable dataTable, CurrencyClass oCurrency,
            string strDateFrom, string strDateTo, string strTotalQty, string strPurchaseQty, string strReturnQty,
            string strTotalTax, string strTotalAmount, bool blnHasMultiCurrencyInDS, List<PurchaseSummaryModel> lstSummaryByCurrency)
        {
            Microsoft.Office.Interop.Excel.Application excelAppExport = null;
            Microsoft.Office.Interop.Excel.Workbook excelAppWorkBook = null;
            Microsoft.Office.Interop.Excel.Worksheet excelAppWorkSheet = null;

            object misValue = System.Reflection.Missing.Value;

            int i, startRow, enumColCount;
            string strExcelSaveAsFilePath, strtemp, strDateRange, strCur, strCu2;
            bool blnTranslateSuccess = false;

            try
            {
                // A null path from the save dialog means nothing was chosen, so the method returns
                // false before any file copy or Excel start.
                strExcelSaveAsFilePath = sysFun.SaveAsExcel(gFun.ReadTextFromLanguage("11764") + gFun.GetCurTimeStr(false, false) + ".xlsx");
                if (strExcelSaveAsFilePath == null)
                { return false; }

                // The template is copied over the chosen file (overwrite true), so the opened
                // workbook starts from the template's layout rather than a blank sheet.
                File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Template\" + GetPrintTemplateFolderName(false, 107) + @"\" + "purchase_receipt_list.xlsx", strExcelSaveAsFilePath, true);

                excelAppExport = new Microsoft.Office.Interop.Excel.Application();
                excelAppWorkBook = excelAppExport.Workbooks.Open(strExcelSaveAsFilePath);
                // Interop sheet collections are 1-based, so index 1 is the first sheet.
                excelAppWorkSheet = excelAppWorkBook.Sheets[1];

                // Data rows begin at sheet row 7; the rows above belong to the template and the
                // later translation step.
                startRow = 7;

                // These are 1-based sheet columns, one higher than the 0-based array index of the
                // same data: tax lands at array index 12 and shows in column 13, exchange rate at
                // index 10 in column 11.
                ColumnVisibleByColNumber(excelAppWorkSheet, 13, gVar.SysPara.EnabledPurchaseTax);
                ColumnVisibleByColNumber(excelAppWorkSheet, 11, gVar.SysPara.EnableMCurrencyPurchase);

                /* belows are screen list setting items */
                ColumnVisibleByColNumber(excelAppWorkSheet, INDEX_CUSTOM_PRICE2_GOODS_IMPORT, gVar.SysPara.EnabledRiCustomFileds && gVar.SysPara.EnabledRiCustomFiled1); // custom 1
                ColumnVisibleByColNumber(excelAppWorkSheet, INDEX_CUSTOM_PRICE3_GOODS_IMPORT, gVar.SysPara.EnabledRiCustomFileds && gVar.SysPara.EnabledRiCustomFiled2); // custom 2
                ColumnVisibleByColNumber(excelAppWorkSheet, INDEX_CUSTOM_PRICE4_GOODS_IMPORT, gVar.SysPara.EnabledRiCustomFileds && gVar.SysPara.EnabledRiCustomFiled3); // custom 3
                ColumnVisibleByColNumber(excelAppWorkSheet, INDEX_CUSTOM_PRICE5_GOODS_IMPORT, gVar.SysPara.EnabledRiCustomFileds && gVar.SysPara.EnabledRiCustomFiled4); // custom 4
                ColumnVisibleByColNumber(excelAppWorkSheet, INDEX_LIMIT_PRICE_GOODS_IMPORT, gVar.SysPara.EnabledRiCustomFileds && gVar.SysPara.EnabledRiCustomFiled5); // custom 5

                int enumRowCount = dataTable.Rows.Count;
                // The array is enumColCount wide, so array index k maps to sheet column k + 1, and
                // every index written below must stay under this value.
                enumColCount = INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT;
                // Entries left unset stay null and come out as empty cells, which is how disabled
                // tax, shipping or custom values stay blank.
                object[,] valueArray = new object[enumRowCount, enumColCount];

                int j = 0;
                // i and j advance together, so j always equals i.
                for (i = 0; i < dataTable.Rows.Count; i++, j++)
                {
                    // The receipt's currency symbol is prefixed to each money amount of this row.
                    strCu2 = dataTable.Rows[i]["currency_symbol_new"].ToString();
                    strCur = dataTable.Rows[i]["currency_code_and_symbol"].ToString();

                    // 1-based running number, e.g. the third row gets "3".
                    valueArray[j, 0] = (i + 1).ToString();
                    valueArray[j, 1] = dataTable.Rows[i]["voucher_date_new"];
                    valueArray[j, 3] = dataTable.Rows[i]["voucher_no"];

                    valueArray[j, 4] = dataTable.Rows[i]["cs_code"];
                    valueArray[j, 5] = dataTable.Rows[i]["supplier_name"];

                    valueArray[j, 6] = dataTable.Rows[i]["payment_terms_note"];
                    valueArray[j, 7] = dataTable.Rows[i]["desc_new"];
                    strtemp = dataTable.Rows[i]["total_qty_new"].ToString();
                    valueArray[j, 8] = strtemp;

                    valueArray[j, 9] = dataTable.Rows[i]["currency_code_new"].ToString();
                    // Exchange rate is filled only when multi-currency purchasing is on, the same
                    // flag that controls sheet column 11.
                    if(gVar.SysPara.EnableMCurrencyPurchase) { valueArray[j, 10] = dataTable.Rows[i]["ex_rate_new"].ToString(); }
                    strtemp = dataTable.Rows[i]["subtotal_new"].ToString();
                    // Amounts become text, e.g. "$" + "12.50" gives "$12.50", so Excel stores them
                    // as strings, not numbers.
                    valueArray[j, 11] = strCu2 + strtemp;

                    if(gVar.SysPara.EnabledPurchaseTax)
                    {
                        strtemp = dataTable.Rows[i]["tax_new"].ToString();
                        valueArray[j, 12] = strCu2 + strtemp;
                    }

                    strtemp = dataTable.Rows[i]["total_amount_new"].ToString();
                    valueArray[j, 13] = strCu2 + strtemp;
                    strtemp = dataTable.Rows[i]["amount_paid_new"].ToString();
                    valueArray[j, 14] = strCu2 + strtemp;

                    strtemp = dataTable.Rows[i]["balance_due_new"].ToString();
                    valueArray[j, 15] = strCu2 + strtemp;

                    valueArray[j, 16] = dataTable.Rows[i]["status_new"].ToString();

                    if(gVar.SysPara.EnabledShippingInPurchasing)
                    {
                        valueArray[j, 17] = dataTable.Rows[i]["currency_code_shipping"].ToString();
                        strCur = dataTable.Rows[i]["currency_symbol_shipping"].ToString();
                        // Freight amounts use the shipping currency symbol read just above, not
                        // the receipt's symbol.
                        valueArray[j, 18] = strCur + dataTable.Rows[i]["total_freight_new"].ToString(); 
                        valueArray[j, INDEX_WHOLESALE_PRICE_GOODS_IMPORT] = strCur + dataTable.Rows[i]["paid_freight_new"].ToString();
                    }

                    /* belows are screen list setting items */
                    if(gVar.SysPara.EnabledRiCustomFileds)
                    { /* filed should be exported only if it is visible  */
                        // A custom field is copied only when both the master flag and its own flag
                        // are on, the same conditions used for the column visibility calls.
                        if (gVar.SysPara.EnabledRiCustomFiled1) { valueArray[j, INDEX_CUSTOM_PRICE1_GOODS_IMPORT] = dataTable.Rows[i]["custom_field1"]; }
                        if (gVar.SysPara.EnabledRiCustomFiled2) { valueArray[j, INDEX_CUSTOM_PRICE2_GOODS_IMPORT] = dataTable.Rows[i]["custom_field2"]; }
                        if (gVar.SysPara.EnabledRiCustomFiled3) { valueArray[j, INDEX_CUSTOM_PRICE3_GOODS_IMPORT] = dataTable.Rows[i]["custom_field3"]; }
                        if (gVar.SysPara.EnabledRiCustomFiled4) { valueArray[j, INDEX_CUSTOM_PRICE4_GOODS_IMPORT] = dataTable.Rows[i]["custom_field4"]; }
                        if (gVar.SysPara.EnabledRiCustomFiled5) { valueArray[j, INDEX_CUSTOM_PRICE5_GOODS_IMPORT] = dataTable.Rows[i]["custom_field5"]; }
                    }

                    valueArray[j, INDEX_LIMIT_PRICE_GOODS_IMPORT] = dataTable.Rows[i]["po_no"];
                    valueArray[j, INDEX_RETAIL_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["buyer_name"];
                    valueArray[j, INDEX_WHOLESALE_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["prepared_by_name"];
                    valueArray[j, INDEX_CUSTOM_PRICE1_LU_GOODS_IMPORT] = dataTable.Rows[i]["created_datetime_new"];

                    /* UD Columns - Doc type */
                    valueArray[j, 2] = dataTable.Rows[i]["doc_type"];
                }

                // One bulk write covers rows startRow to startRow + count - 1 and columns 1 to
                // enumColCount; 5 data rows fill rows 7 to 11.
                excelAppWorkSheet.Range[excelAppWorkSheet.Cells[startRow, 1], excelAppWorkSheet.Cells[startRow + enumRowCount - 1, enumColCount]].Value2 = valueArray;

                strDateRange = GetDateRange(strDateFrom, strDateTo);
                // Translation receives the formatted date range and the data row count.
                ExcelTranslateClass.TranslateRiList(excelAppWorkSheet, strDateRange, enumRowCount);

                /* 1. belows are labels */
                /* 2. I use col 8 for qty label and col 10 for currency label to translate as they are not one of export data */
                i = startRow + enumRowCount;
                // The totals row is directly below the last data row; with 5 data rows it is row
                // 12.
                SetRowBold(excelAppWorkSheet, i, true);
                // The label goes in column 8 so it sits left of the total quantity in column 9.
                excelAppWorkSheet.Cells[i, 8].Value2 = gFun.ReadTextFromLanguage("10131");
                HorizontalAlignment(excelAppWorkSheet, i, 8, 3);

                excelAppWorkSheet.Cells[i, 10].Value2 = oCurrency.CurrencyCode;

                excelAppWorkSheet.Cells[i, 9].Value2 = strTotalQty;
                // When tax is on, column 13 is visible and directly left of the amount column 14;
                // when it is off, column 13 is hidden, so summary labels move to column 12.
                int iTaxColIndex = gVar.SysPara.EnabledPurchaseTax ? 13 : 12;
                if (gVar.SysPara.EnabledPurchaseTax) { excelAppWorkSheet.Cells[i, 13].Value2 = oCurrency.CurrencySymbol + strTotalTax; }
                // Column 14 matches array index 13, the per-row total amount.
                excelAppWorkSheet.Cells[i, 14].Value2 = oCurrency.CurrencySymbol + strTotalAmount;
                // The summary is one header row followed by one row per currency; with 2
                // currencies and totals on row 12, the header is row 13 and the currencies rows 14
                // and 15.
                if (lstSummaryByCurrency.Count > 0)
                {
                    i++;
                    excelAppWorkSheet.Cells[i, iTaxColIndex].Value2 = gFun.ReadTextFromLanguage("11756");
                    HorizontalAlignment(excelAppWorkSheet, i, iTaxColIndex, 3);
                    for (int n = 0; n < lstSummaryByCurrency.Count; n++)
                    {
                        i++;
                        excelAppWorkSheet.Cells[i, iTaxColIndex].Value2 = lstSummaryByCurrency[n].CurrencyCode;
                        HorizontalAlignment(excelAppWorkSheet, i, iTaxColIndex, 3);

                        excelAppWorkSheet.Cells[i, 14].Value2 = lstSummaryByCurrency[n].CurrencySymbol + lstSummaryByCurrency[n].TotalAmount;
                    }
                }

                SelectFirstCell(excelAppWorkSheet, 1);
                // The workbook is saved before Excel is shown, and the success flag is set only
                // after both, so any earlier failure leaves it false.
                excelAppWorkBook.Save();
                excelAppExport.Visible = true;
                blnTranslateSuccess = true;
            }
            catch (Exception e)
            {
                // The error is reported to the user and the method falls through to return false.
                MessageBox.Show(e.Message);
            }
            finally
            {
                // The worksheet COM reference is released on both success and failure.
                if (excelAppWorkSheet != null)
                {
                    Marshal.ReleaseComObject(excelAppWorkSheet);
                    excelAppWorkSheet = null;
                }

                // On success Excel stays open for the user; on failure it was never made visible,
                // so the instance is ended through KillProcess.
                if (blnTranslateSuccess == false && excelAppExport != null)
                {
                    KillProcess(excelAppExport);
                }
            }
            return blnTranslateSuccess;
        }
    }
}
