/*
 * Fills an Excel worksheet opened through Office interop by swapping template field codes for the
 * values of one export, and puts the captions of a saved template file into the current language
 * through NPOI. Nearly every public method is a fixed list of Put calls, each replacing every
 * occurrence of one ExcelHelper field code on the whole sheet, so a code that no method fills
 * stays in the output as literal text. Several reports share one method by delegation, so changing
 * a shared method changes all of them. TranslateImportItems instead writes texts into fixed cells
 * by address, so it depends on the template's exact layout, and TranslateCustomTempalte works on a
 * file path rather than an open sheet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Microsoft.Office.Interop.Excel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace seltalor.Util
{
    /// <summary>
    /// Fills the header of an export or import template before or after its rows are written: the
    /// template field codes ([voucher_date_range], [current_warehouse], [total_records], ...) get
    /// the values of this export. The goods import template also gets its titles and column
    /// captions in the current language, as NPOIClass.TranslateImportItems writes them.
    /// </summary>
    class ExcelTranslateClass
    {
        /// <summary>
        /// Replaces every occurrence of strCode on the sheet with strValue through ExcelHelper; a
        /// null value becomes an empty string, so the field code is removed from its cell rather
        /// than left behind.
        /// </summary>
        private static void Put(Worksheet oSheet, string strCode, string strValue)
        {
            ExcelHelper.RepalceAllStrOnExcel(oSheet, strCode, strValue ?? "", true);
        }

        /// <summary>
        /// Writes a text to one cell addressed in A1 style, built as the column letters followed by
        /// the row number: row 8 and column "AJ" give "AJ8". The whole cell value is replaced.
        /// </summary>
        private static void SetCell(Worksheet oSheet, int intRow, string strCol, string strValue)
        {
            oSheet.Range[strCol + intRow].Value2 = strValue;
        }

        /// <summary>
        /// Puts the captions of a custom template just copied into the local folder into the current
        /// language: a text cell whose whole text is an English text (Resources\Lang\2.txt) gets the
        /// current language's text of the same key; field codes and other cells stay. The file is
        /// saved in place only when a caption changed.
        /// </summary>
        public static void TranslateCustomTempalte(int msgId, string strFilePath)
        {
            // Reverse lookup from English text to language key, so a cell is recognised by its
            // whole English text and then read back under the same key in the current language.
            Dictionary<string, string> dicKeyOfEnglishText = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kv in gFun.ReadLanguageFile(2))
            {
                // When two keys share one English text, the first key read wins; later ones are
                // skipped so Add cannot throw on a duplicate.
                if (!dicKeyOfEnglishText.ContainsKey(kv.Value))
                {
                    dicKeyOfEnglishText.Add(kv.Value, kv.Key);
                }
            }

            XSSFWorkbook workbook;
            // The workbook is loaded fully into memory and the read stream is closed at once, so
            // the same path can be opened again for writing below.
            using (FileStream fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Read))
            {
                workbook = new XSSFWorkbook(fs);
            }
            bool blnChanged = false;
            for (int intSheet = 0; intSheet < workbook.NumberOfSheets; intSheet++)
            {
                // NPOI enumerates only the rows and cells that exist in the file, so cells never
                // filled in are not visited.
                foreach (IRow row in workbook.GetSheetAt(intSheet))
                {
                    foreach (ICell cell in row)
                    {
                        string strKey;
                        // Only plain text cells count: formula cells are a different cell type and
                        // are skipped even when they show text. The match is on the whole cell
                        // text and is case-sensitive, and a cell whose current-language text
                        // already equals its English text is left as is and does not count as a
                        // change.
                        if (cell.CellType == NPOI.SS.UserModel.CellType.String && dicKeyOfEnglishText.TryGetValue(cell.StringCellValue, out strKey)
                            && gFun.ReadTextFromLanguage(strKey) != cell.StringCellValue)
                        {
                            cell.SetCellValue(gFun.ReadTextFromLanguage(strKey));
                            blnChanged = true;
                        }
                    }
                }
            }
            // When no caption differs, for example when every matched text reads the same in the
            // current language, the file is not opened for writing at all.
            if (blnChanged)
            {
                // FileMode.Create truncates the existing file, so the whole in-memory workbook is
                // written back over it.
                using (FileStream fs = new FileStream(strFilePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(fs);
                }
            }
        }

        /// <summary>
        /// Fills only the date range and record count codes; the count is written as a plain
        /// integer string, so 25 rows give "25".
        /// </summary>
        public static void TranslateInvoiceList(Worksheet oSheet, string strDateRange, int intRowCount)
        {
            Put(oSheet, ExcelHelper.FIELD_VOUCHER_DATE_RANGE, strDateRange);
            Put(oSheet, ExcelHelper.FIELD_TOTAL_RECORDS, intRowCount.ToString());
        }

        /// <summary>
        /// TranslateSoList, like TranslateQtnList, TranslatePoList and TranslateRiList below, fills
        /// exactly the invoice list's fields; a new field for only one of them needs its own code
        /// here instead of a change to TranslateInvoiceList.
        /// </summary>
        public static void TranslateSoList(Worksheet oSheet, string strDateRange, int intRowCount)
        {
            TranslateInvoiceList(oSheet, strDateRange, intRowCount);
        }

        public static void TranslateQtnList(Worksheet oSheet, string strDateRange, int intRowCount)
        {
            TranslateInvoiceList(oSheet, strDateRange, intRowCount);
        }

        public static void TranslatePoList(Worksheet oSheet, string strDateRange, int intRowCount)
        {
            TranslateInvoiceList(oSheet, strDateRange, intRowCount);
        }

        public static void TranslateRiList(Worksheet oSheet, string strDateRange, int intRowCount)
        {
            TranslateInvoiceList(oSheet, strDateRange, intRowCount);
        }

        /// <summary>
        /// TranslateCustomerAR, TranslateSupplierAP and TranslateNetProfit each fill only the date
        /// range code; any other field code in their templates stays as written.
        /// </summary>
        public static void TranslateCustomerAR(Worksheet oSheet, string strDateRange)
        {
            Put(oSheet, ExcelHelper.FIELD_VOUCHER_DATE_RANGE, strDateRange);
        }

        public static void TranslateSupplierAP(Worksheet oSheet, string strDateRange)
        {
            Put(oSheet, ExcelHelper.FIELD_VOUCHER_DATE_RANGE, strDateRange);
        }

        public static void TranslateNetProfit(Worksheet oSheet, string strDateRange)
        {
            Put(oSheet, ExcelHelper.FIELD_VOUCHER_DATE_RANGE, strDateRange);
        }

        /// <summary>
        /// These three reports fill only the record count code.
        /// </summary>
        public static void TranslateSalesOrderFollowUp(Worksheet oSheet, int intRowCount)
        {
            Put(oSheet, ExcelHelper.FIELD_TOTAL_RECORDS, intRowCount.ToString());
        }

        public static void TranslatePurchaseDetails(Worksheet oSheet, int intRowCount)
        {
            Put(oSheet, ExcelHelper.FIELD_TOTAL_RECORDS, intRowCount.ToString());
        }

        public static void TranslateSalesDetails(Worksheet oSheet, int intRowCount)
        {
            Put(oSheet, ExcelHelper.FIELD_TOTAL_RECORDS, intRowCount.ToString());
        }

        /// <summary>
        /// The stock in and stock out totals come in as ready-formatted strings and are written
        /// unchanged, so their number format is set by the caller.
        /// </summary>
        public static void TranslateInternalStockInOutDetails(Worksheet oSheet, int intRowCount, string strTotalQtyStockIn, string strTotalQtyStockOut)
        {
            Put(oSheet, ExcelHelper.FIELD_TOTAL_RECORDS, intRowCount.ToString());
            Put(oSheet, ExcelHelper.FIELD_TOTAL_STOCK_IN_QTY, strTotalQtyStockIn);
            Put(oSheet, ExcelHelper.FIELD_TOTAL_STOCK_OUT_QTY, strTotalQtyStockOut);
        }

        /// <summary>
        /// strTotalDoc is written as given, while the record count comes from intRowCount; the two
        /// are separate values.
        /// </summary>
        public static void TranslateGrossProfit(Worksheet oSheet, string strDateRange, string strTotalDoc, int intRowCount)
        {
            Put(oSheet, ExcelHelper.FIELD_VOUCHER_DATE_RANGE, strDateRange);
            Put(oSheet, ExcelHelper.FIELD_TOTAL_DOC, strTotalDoc);
            Put(oSheet, ExcelHelper.FIELD_TOTAL_RECORDS, intRowCount.ToString());
        }

        /// <summary>
        /// Header of a single document's detail: number, date and customer fields all come from the
        /// caller, and a null one clears its code through Put.
        /// </summary>
        public static void TranslateGrossProfitDetail(Worksheet oSheet, string strDocNo, string strDate, string strCustomerCode, string strCustomerName, int intRowCount)
        {
            Put(oSheet, ExcelHelper.FIELD_VOUCHER_NO, strDocNo);
            Put(oSheet, ExcelHelper.FIELD_VOUCHER_DATE, strDate);
            Put(oSheet, ExcelHelper.FIELD_CUSTOMER_CODE, strCustomerCode);
            Put(oSheet, ExcelHelper.FIELD_CUSTOMER_NAME, strCustomerName);
            Put(oSheet, ExcelHelper.FIELD_TOTAL_RECORDS, intRowCount.ToString());
        }

        /// <summary>
        /// No record count here; the currency code is written into the primary currency field as
        /// passed, not read from gVar.
        /// </summary>
        public static void TranslateSalesBySalesperson(Worksheet oSheet, string strDateRange, string strCurrencyCode)
        {
            Put(oSheet, ExcelHelper.FIELD_VOUCHER_DATE_RANGE, strDateRange);
            Put(oSheet, ExcelHelper.FIELD_PRIMARY_CURRENCY, strCurrencyCode);
        }

        public static void TranslateSalesQty(Worksheet oSheet, int intRowCount, string strDateRange, string strWarehouseName, string strCustomerName)
        {
            Put(oSheet, ExcelHelper.FIELD_TOTAL_RECORDS, intRowCount.ToString());
            Put(oSheet, ExcelHelper.FIELD_VOUCHER_DATE_RANGE, strDateRange);
            Put(oSheet, ExcelHelper.FIELD_CURRENT_WAREHOUSE, strWarehouseName);
            Put(oSheet, ExcelHelper.FIELD_CUSTOMER_NAME, strCustomerName);
        }

        public static void TranslateJournalAccount(Worksheet oSheet, string strDateRange, int intRowCount, string strCurrencyCode)
        {
            Put(oSheet, ExcelHelper.FIELD_VOUCHER_DATE_RANGE, strDateRange);
            Put(oSheet, ExcelHelper.FIELD_TOTAL_RECORDS, intRowCount.ToString());
            Put(oSheet, ExcelHelper.FIELD_PRIMARY_CURRENCY, strCurrencyCode);
        }

        /// <summary>
        /// strDate fills the date range code, so this report shows the single date the caller
        /// passes where list reports show a range.
        /// </summary>
        public static void TranslateInventoryReport(Worksheet oSheet, int intRowCount, string strWarehouseName, string strDate, string strCurrencyCode)
        {
            Put(oSheet, ExcelHelper.FIELD_TOTAL_RECORDS, intRowCount.ToString());
            Put(oSheet, ExcelHelper.FIELD_CURRENT_WAREHOUSE, strWarehouseName);
            Put(oSheet, ExcelHelper.FIELD_VOUCHER_DATE_RANGE, strDate);
            Put(oSheet, ExcelHelper.FIELD_PRIMARY_CURRENCY, strCurrencyCode);
        }

        /// <summary>
        /// The arguments are reordered for TranslateInventoryReport, which takes the warehouse
        /// before the date; swapping them here would put the warehouse name into the date field.
        /// </summary>
        public static void TranslateStockInOut(Worksheet oSheet, int intRowCount, string strDate, string strWarehouseName, string strCurrencyCode)
        {
            TranslateInventoryReport(oSheet, intRowCount, strWarehouseName, strDate, strCurrencyCode);
        }

        /// <summary>
        /// Each argument fills its own field code; strConversionRateNote is written as given into
        /// the conversion rate code.
        /// </summary>
        public static void TranslateInventoryReportDetail(Worksheet oSheet, string strGoodsCode, string strGoodsName, int intRowCount, string strModel,
            string strSpec, string strWarehouseName, string strDateRange, string strConversionRateNote)
        {
            Put(oSheet, ExcelHelper.FIELD_GOODS_CODE, strGoodsCode);
            Put(oSheet, ExcelHelper.FIELD_GOODS_NAME, strGoodsName);
            Put(oSheet, ExcelHelper.FIELD_TOTAL_RECORDS, intRowCount.ToString());
            Put(oSheet, ExcelHelper.FIELD_MODEL, strModel);
            Put(oSheet, ExcelHelper.FIELD_SPEC, strSpec);
            Put(oSheet, ExcelHelper.FIELD_CURRENT_WAREHOUSE, strWarehouseName);
            Put(oSheet, ExcelHelper.FIELD_VOUCHER_DATE_RANGE, strDateRange);
            Put(oSheet, ExcelHelper.FIELD_CONVERSION_RATE, strConversionRateNote);
        }

        public static void TranslateBatchNoList(Worksheet oSheet, string strDateRange, string strWarehouseName, int intRowCount)
        {
            Put(oSheet, ExcelHelper.FIELD_VOUCHER_DATE_RANGE, strDateRange);
            Put(oSheet, ExcelHelper.FIELD_CURRENT_WAREHOUSE, strWarehouseName);
            Put(oSheet, ExcelHelper.FIELD_TOTAL_RECORDS, intRowCount.ToString());
        }

        /// <summary>
        /// This template uses FIELD_WAREHOUSE rather than FIELD_CURRENT_WAREHOUSE, so the warehouse
        /// name lands only where the template carries that code.
        /// </summary>
        public static void TranslateInventoryCount(Worksheet oSheet, int intRowCount, string strWarehouseName, string strDeadline, string strDocNo, string strDesc)
        {
            Put(oSheet, ExcelHelper.FIELD_TOTAL_RECORDS, intRowCount.ToString());
            Put(oSheet, ExcelHelper.FIELD_WAREHOUSE, strWarehouseName);
            Put(oSheet, ExcelHelper.FIELD_DEADLINE, strDeadline);
            Put(oSheet, ExcelHelper.FIELD_VOUCHER_NO, strDocNo);
            Put(oSheet, ExcelHelper.FIELD_DESC, strDesc);
        }

        /// <summary>
        /// The cut-off text fills the same deadline code as the inventory count template.
        /// </summary>
        public static void TranslateImportInventoryAdjustment(Worksheet oSheet, string strWarehouseName, string strCutOff)
        {
            Put(oSheet, ExcelHelper.FIELD_WAREHOUSE, strWarehouseName);
            Put(oSheet, ExcelHelper.FIELD_DEADLINE, strCutOff);
        }

        /// <summary>
        /// blnIsImport: an empty import template; otherwise an export of intRowCount rows.
        /// </summary>
        public static void TranslateImportCustomer(Worksheet oSheet, bool blnIsImport, int intRowCount)
        {
            // An empty import template keeps its total records code untouched; only an export
            // replaces it with the row count.
            if (!blnIsImport)
            {
                Put(oSheet, ExcelHelper.FIELD_TOTAL_RECORDS, intRowCount.ToString());
            }
        }

        public static void TranslateImportSupplier(Worksheet oSheet, bool blnIsImport, int intRowCount)
        {
            // TranslateImportSupplier and TranslateExportGoods both reuse the customer rule, so
            // all three fill the same single field.
            TranslateImportCustomer(oSheet, blnIsImport, intRowCount);
        }

        public static void TranslateImportCustomerPersonalisedPrice(Worksheet oSheet)
        {
            // The currency code is read from gVar at call time, so the template follows the
            // primary currency in effect when it is filled.
            Put(oSheet, ExcelHelper.FIELD_PRIMARY_CURRENCY, gVar.PrimaryCurrency.CurrencyCode);
        }

        public static void TranslateExportGoods(Worksheet oSheet, bool blnIsImport, int intRowCount)
        {
            TranslateImportCustomer(oSheet, blnIsImport, intRowCount);
        }

        /// <summary>
        /// The goods import template ("V2.3"): the same texts in the same cells as
        /// NPOIClass.TranslateImportItems.
        /// </summary>
        public static void TranslateImportItems(Worksheet oSheet, bool blnIsImport, int intRowCount = 0)
        {
            // Any failure while writing, such as a COM error from Excel, jumps to the catch and
            // stops the method; cells already written keep their new text.
            try
            {
                // Purchase and sales prices each pick one of two language keys by their own
                // tax-inclusive setting, so the two groups of captions can differ.
                string strSalesTaxInclusive = gFun.ReadTextFromLanguage(gVar.SysPara.IsSalesPriceTaxInclusive ? "10571" : "10572");
                string strPurTaxInclusive = gFun.ReadTextFromLanguage(gVar.SysPara.IsPurchasePriceTaxInclusive ? "10571" : "10572");

                string strTemplateName;
                if (blnIsImport)
                {
                    strTemplateName = gFun.ReadTextFromLanguage("21450");
                }
                else
                {
                    // An export title is the export text, a space, then the count text followed by
                    // intRowCount in brackets; 12 rows end with the count text then "12)".
                    strTemplateName = gFun.ReadTextFromLanguage("10654") + " (" + gFun.ReadTextFromLanguage("10030") + intRowCount + ")";
                }
                // Rows 1 to 3 of column A hold the title, the version line and a note; the version
                // line replaces the version field code with the fixed text "V2.3".
                SetCell(oSheet, 1, "A", strTemplateName);
                SetCell(oSheet, 2, "A", gFun.ReadTextFromLanguage("11523").Replace(ExcelHelper.FIELD_VERSION_NO, "V2.3"));
                SetCell(oSheet, 3, "A", gFun.ReadTextFromLanguage("11524"));

                // Row 8 holds the group headings above the row 9 captions, upper-cased by the
                // current culture; their columns H, K, N, R, Z, AJ and AQ must match the
                // template's layout.
                SetCell(oSheet, 8, "H", gFun.ReadTextFromLanguage("20804").ToUpper());
                SetCell(oSheet, 8, "K", gFun.ReadTextFromLanguage("10016").ToUpper());
                // The purchase heading ends with a bracket holding the purchase tax-inclusive
                // text; the two sales headings bracket a text, the primary currency code, a comma
                // and the sales tax-inclusive text.
                SetCell(oSheet, 8, "N", gFun.ReadTextFromLanguage("11453").ToUpper() + "(" + strPurTaxInclusive + ")");
                SetCell(oSheet, 8, "R", gFun.ReadTextFromLanguage("11526").ToUpper()
                    + "(" + gFun.ReadTextFromLanguage("11380") + gVar.PrimaryCurrency.CurrencyCode + "," + strSalesTaxInclusive + ")");
                SetCell(oSheet, 8, "Z", gFun.ReadTextFromLanguage("11527").ToUpper() + "(" + gFun.ReadTextFromLanguage("11380") + gVar.PrimaryCurrency.CurrencyCode + "," + strSalesTaxInclusive + ")");
                SetCell(oSheet, 8, "AJ", gFun.ReadTextFromLanguage("21137").ToUpper());
                SetCell(oSheet, 8, "AQ", gFun.ReadTextFromLanguage("10911").ToUpper());

                // Row 9 holds one caption per column; a leading "*" is part of the caption text,
                // and "\n" breaks the caption onto a second line within the cell.
                SetCell(oSheet, 9, "A", "*" + gFun.ReadTextFromLanguage("10008") + "\n" + gFun.ReadTextFromLanguage("11528"));
                SetCell(oSheet, 9, "B", gFun.ReadTextFromLanguage("10010"));
                SetCell(oSheet, 9, "C", gFun.ReadTextFromLanguage("10011"));
                SetCell(oSheet, 9, "D", gFun.ReadTextFromLanguage("10012"));
                SetCell(oSheet, 9, "E", "*" + gFun.ReadTextFromLanguage("10013"));
                SetCell(oSheet, 9, "F", gFun.ReadTextFromLanguage("10014"));
                SetCell(oSheet, 9, "G", gFun.ReadTextFromLanguage("10015"));
                SetCell(oSheet, 9, "K", "*" + gFun.ReadTextFromLanguage("11529"));
                SetCell(oSheet, 9, "L", gFun.ReadTextFromLanguage("10021"));
                SetCell(oSheet, 9, "M", gFun.ReadTextFromLanguage("10023") + "\n" + gFun.ReadTextFromLanguage("11530"));
                SetCell(oSheet, 9, "N", "*" + gFun.ReadTextFromLanguage("11531"));

                string strText = gFun.ReadTextFromLanguage("11453") + "\n(" + strPurTaxInclusive;
                // With double units on, the first purchase price caption gets one more key's text
                // inside its bracket; the second one always carries its own extra key.
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    strText += "," + gFun.ReadTextFromLanguage("11482");
                }
                SetCell(oSheet, 9, "O", strText + ")");
                SetCell(oSheet, 9, "P", gFun.ReadTextFromLanguage("11453") + "\n(" + strPurTaxInclusive + "," + gFun.ReadTextFromLanguage("11483") + ")");

                // The Q9 caption replaces the primary currency field code inside its language text
                // with the currency code; Q5 gets the same first line with a different second
                // line.
                SetCell(oSheet, 9, "Q", "*" + gFun.ReadTextFromLanguage("11349") + "\n" + gFun.ReadTextFromLanguage("11534").Replace(ExcelHelper.FIELD_PRIMARY_CURRENCY, gVar.PrimaryCurrency.CurrencyCode));
                SetCell(oSheet, 5, "Q", "*" + gFun.ReadTextFromLanguage("11349") + "\n" + gFun.ReadTextFromLanguage("11533"));
                SetCell(oSheet, 9, "R", gFun.ReadTextFromLanguage("10017"));
                SetCell(oSheet, 9, "S", gFun.ReadTextFromLanguage("10018"));
                SetCell(oSheet, 9, "Y", gFun.ReadTextFromLanguage("11062"));
                // Z, AA and AG repeat the captions of R, S and Y, so the second price group
                // carries the same column names as the first.
                SetCell(oSheet, 9, "Z", gFun.ReadTextFromLanguage("10017"));
                SetCell(oSheet, 9, "AA", gFun.ReadTextFromLanguage("10018"));
                SetCell(oSheet, 9, "AG", gFun.ReadTextFromLanguage("11062"));
                SetCell(oSheet, 9, "AH", gFun.ReadTextFromLanguage("10027"));
                SetCell(oSheet, 9, "AI", gFun.ReadTextFromLanguage("11535"));
                SetCell(oSheet, 9, "AO", gFun.ReadTextFromLanguage("11049"));
                SetCell(oSheet, 9, "AP", gFun.ReadTextFromLanguage("11579"));
                SetCell(oSheet, 9, "AQ", gFun.ReadTextFromLanguage("10911") + "\n" + gFun.ReadTextFromLanguage("11536"));
                SetCell(oSheet, 9, "AR", gFun.ReadTextFromLanguage("10043") + "\n" + gFun.ReadTextFromLanguage("21161"));
                SetCell(oSheet, 9, "AS", gFun.ReadTextFromLanguage("21135") + "\n(" + gVar.PrimaryCurrency.CurrencyCode + ")");
                SetCell(oSheet, 9, "AT", gFun.ReadTextFromLanguage("10911") + "\n" + gFun.ReadTextFromLanguage("21161"));
            }
            catch (Exception e)
            {
                // The error is only shown, not rethrown, so the caller continues and may save a
                // partly translated header.
                MessageBox.Show(e.Message);
            }
        }
    }
}
