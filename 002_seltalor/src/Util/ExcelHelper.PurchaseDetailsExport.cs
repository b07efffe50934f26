/*
 * Fills a copy of the purchase-details Excel template with one row per purchase line from the
 * DataTable, then adds a totals row and an optional per-currency summary. It saves the workbook
 * and leaves Excel open for the user. Column visibility and which values are filled depend on the
 * global system settings and on whether the current user may view cost. The same flags decide both
 * the hidden columns and the array cells that get data. On any failure it shows the message and
 * kills the Excel instance so no process is left behind.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Returns true only when the workbook was saved and shown. It returns false when the user
        /// cancels the save dialog or an exception occurs. The total strings are written as given,
        /// so the caller formats them.
        /// </summary>
        public static bool ExportPurchaseDetails(System.Data.DataTable dataTable, string strDateFrom, string strDateTo, string strTotalQty, string strCurrencyCodeTotal, string strCurrencySymbolTotal, string strTotalAmount, string strTotalTax, bool blnShowCurrencySymbol, List<seltalor.Model.PurchaseSummaryModel> lstSummaryByCurrency)
        {
            Microsoft.Office.Interop.Excel.Application excelApp = null;
            Workbook workBook = null;
            Worksheet workSheet = null;
            int i;
            int iBeginRow;
            string strSaveFileName;
            string strDateRange = "";
            bool blnShowTips = false;

            try
            {
                // The localized text "11725" becomes the default file name prefix, followed by the
                // date range and ".xlsx".
                string strPath = gFun.ReadTextFromLanguage("11725");
                strDateRange = GetDateRange(strDateFrom, strDateTo);
                // A null result means the save dialog was cancelled, so the method returns false
                // before any file is copied or Excel is started.
                strSaveFileName = sysFun.SaveAsExcel(strPath + strDateRange + ".xlsx", null);
                if (strSaveFileName == null)
                    return false;

                // The wait cursor is always reset in the finally block, including on the cancel
                // path above.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // Copying with overwrite set to true replaces any existing file at the chosen path
                // with the template, which is then opened and edited in place.
                File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName(false) + "\\purchase_details.xlsx", strSaveFileName, true);
                excelApp = new Microsoft.Office.Interop.Excel.Application();
                workBook = excelApp.Workbooks.Open(strSaveFileName);
                // Interop sheet indexes are 1-based, so this is the first worksheet.
                workSheet = workBook.Sheets[1];
                // Data starts at row 7, and row 6 (iBeginRow - 1) is the header row, where the
                // custom field names are written.
                iBeginRow = 7;
                // Columns 8, 9, 11 and 12 receive barcode, brand, model and spec below (array
                // indexes 7, 8, 10 and 11).
                SetVisibleGridForItemBaseInfo(workSheet, 8, 9, 11, 12);

                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE3_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF1);
                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE4_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF2);
                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE5_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF3);
                ColumnVisibleByColNumber(workSheet, INDEX_LIMIT_PRICE_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF4);
                ColumnVisibleByColNumber(workSheet, INDEX_RETAIL_PRICE_LU_GOODS_IMPORT, gVar.SysPara.EnabledGoodsUDF5);

                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1) { workSheet.Cells[iBeginRow - 1, INDEX_CUSTOM_PRICE3_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName1; }
                    if (gVar.SysPara.EnabledGoodsUDF2) { workSheet.Cells[iBeginRow - 1, INDEX_CUSTOM_PRICE4_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName2; }
                    if (gVar.SysPara.EnabledGoodsUDF3) { workSheet.Cells[iBeginRow - 1, INDEX_CUSTOM_PRICE5_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName3; }
                    if (gVar.SysPara.EnabledGoodsUDF4) { workSheet.Cells[iBeginRow - 1, INDEX_LIMIT_PRICE_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName4; }
                    if (gVar.SysPara.EnabledGoodsUDF5) { workSheet.Cells[iBeginRow - 1, INDEX_RETAIL_PRICE_LU_GOODS_IMPORT].value = gVar.SysPara.GoodsUDFName5; }
                }

                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE1_LU_GOODS_IMPORT, gVar.SysPara.EnabledBatchNo);
                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT, gVar.SysPara.EnabledExpirationDate);

                bool blnMCurrency = false;
                // Multi-currency is on when the primary currency has a non-empty code, and this
                // controls the currency-code column 15.
                if (gVar.PrimaryCurrency.CurrencyCode != null && gVar.PrimaryCurrency.CurrencyCode.Length > 0)
                { blnMCurrency = true; }
                else { blnMCurrency = false; }

                ColumnVisibleByColNumber(workSheet, 15, blnMCurrency);
                ColumnVisibleByColNumber(workSheet, 16, gVar.SysPara.EnableMCurrencySales);

                bool blnShowAmtColumn = false;
                bool blnShowTaxColumn = false;

                //权限判断
                if (gVar.gUser.CanViewCost())
                {
                    // Amount columns need permission to view cost. Tax columns also need purchase
                    // tax enabled, so tax never shows without amounts.
                    blnShowAmtColumn = true;
                    // 金额列是否显示，目前一个列至少显示两个金额列
                    // 含税成本
                    if (gVar.SysPara.EnabledPurchaseTax == true)
                    {
                        blnShowTaxColumn = true;
                    }
                }
                ColumnVisibleByColNumber(workSheet, 17, blnShowAmtColumn);
                ColumnVisibleByColNumber(workSheet, 18, blnShowAmtColumn);
                ColumnVisibleByColNumber(workSheet, INDEX_WHOLESALE_PRICE_GOODS_IMPORT, blnShowTaxColumn);
                ColumnVisibleByColNumber(workSheet, INDEX_CUSTOM_PRICE1_GOODS_IMPORT, blnShowTaxColumn);
                // The translation step receives the row count, so it can work with rows that
                // depend on how many data rows follow.
                ExcelTranslateClass.TranslatePurchaseDetails(workSheet, dataTable.Rows.Count);

                int contentRowCount = dataTable.Rows.Count; // 内容行数
                int contentColCount = INDEX_CUSTOM_PRICE5_LU_GOODS_IMPORT; // 内容列数
                // Building one 2-D array and assigning it in a single Value2 call avoids a COM
                // round trip per cell. Array index [r, k] lands in worksheet row iBeginRow + r and
                // column k + 1.
                object[,] values = new object[contentRowCount, contentColCount]; // 内容数组
                string strCurrencySymbol;

                // 写入内容
                for (i = 0; i < dataTable.Rows.Count; i++)
                {
                    // When blnShowCurrencySymbol is false, the symbol becomes empty, so price,
                    // amount and tax are written as bare text.
                    strCurrencySymbol = dataTable.Rows[i]["currency_symbol_new"].ToString();
                    if (blnShowCurrencySymbol == false)
                    {
                        strCurrencySymbol = "";
                    }
                    string strAmt = dataTable.Rows[i]["currency_code_and_symbol"].ToString();
                    // The sequence number is 1-based, so the first data row shows "1".
                    values[i, 0] = (i + 1).ToString();
                    values[i, 1] = dataTable.Rows[i]["voucher_date_new"].ToString();
                    values[i, 3] = dataTable.Rows[i]["doc_no"].ToString();
                    values[i, 4] = dataTable.Rows[i]["cs_code"].ToString();
                    values[i, 5] = dataTable.Rows[i]["cs_name"].ToString();
                    values[i, 6] = dataTable.Rows[i]["goods_code"].ToString();
                    // Cells for disabled options stay null in the array and appear blank. Their
                    // columns are hidden by the visibility calls above.
                    if (gVar.SysPara.EnabledBarcode) { values[i, 7] = dataTable.Rows[i]["barcode"].ToString(); }
                    if (gVar.SysPara.EnabledBrand) { values[i, 8] = dataTable.Rows[i]["brand_name"].ToString(); }
                    values[i, 9] = dataTable.Rows[i]["goods_name"].ToString();
                    if (gVar.SysPara.EnabledModel) { values[i, 10] = dataTable.Rows[i]["model"].ToString(); }
                    if (gVar.SysPara.EnabledSpec) { values[i, 11] = dataTable.Rows[i]["spec"].ToString(); }

                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        if (gVar.SysPara.EnabledGoodsUDF1) { values[i, INDEX_CUSTOM_PRICE2_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf1"].ToString(); }
                        if (gVar.SysPara.EnabledGoodsUDF2) { values[i, INDEX_CUSTOM_PRICE3_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf2"].ToString(); }
                        if (gVar.SysPara.EnabledGoodsUDF3) { values[i, INDEX_CUSTOM_PRICE4_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf3"].ToString(); }
                        if (gVar.SysPara.EnabledGoodsUDF4) { values[i, INDEX_CUSTOM_PRICE5_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf4"].ToString(); }
                        if (gVar.SysPara.EnabledGoodsUDF5) { values[i, INDEX_LIMIT_PRICE_GOODS_IMPORT] = dataTable.Rows[i]["goods_udf5"].ToString(); }
                    }
                    values[i, INDEX_RETAIL_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["warehouse_name"].ToString();

                    if (gVar.SysPara.EnabledBatchNo == true)
                    {
                        values[i, INDEX_WHOLESALE_PRICE_LU_GOODS_IMPORT] = dataTable.Rows[i]["batch_no"].ToString();
                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            values[i, INDEX_CUSTOM_PRICE1_LU_GOODS_IMPORT] = dataTable.Rows[i]["displayed_expiration_date"].ToString();
                        }
                    }
                    values[i, 12] = dataTable.Rows[i]["unit_name_new"].ToString();
                    values[i, 13] = dataTable.Rows[i]["qty_new"].ToString();
                    // Index 14 lands in column 15, the column whose visibility follows
                    // blnMCurrency. Index 15 lands in column 16, which follows
                    // EnableMCurrencySales.
                    if (blnMCurrency) { values[i, 14] = dataTable.Rows[i]["currency_code_new"].ToString(); }
                    if (gVar.SysPara.EnableMCurrencySales) { values[i, 15] = dataTable.Rows[i]["ex_rate_new"].ToString(); }
                    if (blnShowAmtColumn)
                    {
                        // Indexes 16 and 17 land in columns 17 and 18, the columns shown only when
                        // blnShowAmtColumn is true.
                        values[i, 16] = strCurrencySymbol + dataTable.Rows[i]["price_new"].ToString();
                        values[i, 17] = strCurrencySymbol + dataTable.Rows[i]["amount_new"].ToString();
                    }

                    if (blnShowTaxColumn)
                    {
                        values[i, 18] = dataTable.Rows[i]["tax_rate_new"].ToString();
                        values[i, INDEX_WHOLESALE_PRICE_GOODS_IMPORT] = strCurrencySymbol + dataTable.Rows[i]["tax_new"].ToString();
                    }
                    values[i, INDEX_CUSTOM_PRICE1_GOODS_IMPORT] = dataTable.Rows[i]["remark"].ToString();

                    values[i, 2] = dataTable.Rows[i]["doc_type"].ToString();
                    values[i, INDEX_CUSTOM_PRICE2_LU_GOODS_IMPORT] = dataTable.Rows[i]["po_no"].ToString();
                    values[i, INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT] = dataTable.Rows[i]["purchaser"].ToString();
                    values[i, INDEX_CUSTOM_PRICE4_LU_GOODS_IMPORT] = dataTable.Rows[i]["prepared_by_name"].ToString();
                }

                // The target range spans contentRowCount rows from row 7 and columns 1 to
                // contentColCount, matching the array dimensions exactly.
                workSheet.Range[workSheet.Cells[iBeginRow, 1], workSheet.Cells[iBeginRow + contentRowCount - 1, contentColCount - 1 + 1]].Value2 = values;

                // The totals row comes directly after the last data row. For example, 3 data rows
                // occupy rows 7–9, so the totals go in row 10.
                int iTotalRow = iBeginRow + contentRowCount;
                SetRowBold(workSheet, iTotalRow, true);
                // The total currency code goes in column 15, under the per-row currency codes. The
                // localized label goes in column 13 and the quantity in column 14.
                workSheet.Cells[iTotalRow, 15].Value2 = strCurrencyCodeTotal;
                workSheet.Cells[iTotalRow, 13].Value2 = gFun.ReadTextFromLanguage("10131");
                HorizontalAlignment(workSheet, iTotalRow, 13, 3);
                workSheet.Cells[iTotalRow, 14].Value2 = strTotalQty;
                // The amount total sits in column 18, under the per-row amounts, and carries the
                // caller's total currency symbol.
                if (blnShowAmtColumn) { workSheet.Cells[iTotalRow, 18].Value2 = strCurrencySymbolTotal + strTotalAmount; }
                if (blnShowTaxColumn) { workSheet.Cells[iTotalRow, INDEX_CUSTOM_PRICE1_GOODS_IMPORT].Value2 = strCurrencySymbolTotal + strTotalTax; }
                SetRowBold(workSheet, iTotalRow, true);

                if (blnShowAmtColumn)
                { // 20220506 Purchase Details Excel Show Multi-Currency Summary
                    // lstSummaryByCurrency is read only when amounts are shown, and it must not be
                    // null then. With an empty list, no summary block is written.
                    if (lstSummaryByCurrency.Count > 0)
                    {
                        // The summary starts one row below the totals, with a localized heading.
                        // Each currency then takes its own row, for example heading in row 11 and
                        // currencies in rows 12 and 13 after totals in row 10.
                        iTotalRow = iTotalRow + 1;
                        workSheet.Cells[iTotalRow, 17].Value2 = gFun.ReadTextFromLanguage("11756");
                        HorizontalAlignment(workSheet, iTotalRow, 17, 3);
                        for (i = 0; i < lstSummaryByCurrency.Count; i++)
                        {
                            iTotalRow = iTotalRow + 1;
                            workSheet.Cells[iTotalRow, 17].Value2 = lstSummaryByCurrency[i].CurrencyCode;
                            HorizontalAlignment(workSheet, iTotalRow, 17, 3);
                            // The per-currency amount and tax are prefixed with that currency's
                            // own symbol, even when blnShowCurrencySymbol is false.
                            workSheet.Cells[iTotalRow, 18].Value2 = lstSummaryByCurrency[i].CurrencySymbol + lstSummaryByCurrency[i].TotalAmount;

                            if (blnShowTaxColumn)
                            {
                                workSheet.Cells[iTotalRow, INDEX_CUSTOM_PRICE1_GOODS_IMPORT].Value2 = lstSummaryByCurrency[i].CurrencySymbol + lstSummaryByCurrency[i].TotalTax;
                            }

                        }
                    }
                }

                // 保证定位到第一格
                SelectFirstCell(workSheet, 1);

                // The workbook is saved before Excel is made visible, so the file on disk matches
                // what the user sees.
                workBook.Save();
                excelApp.Visible = true;
                // Setting this flag just before returning tells the finally block to leave the
                // Excel process running for the user.
                blnShowTips = true;
                return true;



            }
            catch (Exception ex)
            {
                // The exception message is the only report the user gets, and control then falls
                // through to cleanup and the final return.
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (workSheet != null)
                {
                    // The worksheet COM reference is released on every path, including success,
                    // because the visible Excel instance keeps its own hold on the workbook.
                    Marshal.ReleaseComObject(workSheet);
                    workSheet = null;
                }
                // excel 打开失败时，关闭旧的进程，防止进程占用
                if (blnShowTips == false)
                {
                    if (excelApp != null)
                    {
                        // On failure, the half-built Excel instance is killed, since it was never
                        // made visible and would otherwise stay as a hidden process.
                        KillProcess(excelApp);
                    }
                }
                System.Windows.Input.Mouse.OverrideCursor = null;
            }


            // Reached only after an exception was caught, so blnShowTips is still false here and
            // the result is false.
            return blnShowTips;
        }
    }
}
