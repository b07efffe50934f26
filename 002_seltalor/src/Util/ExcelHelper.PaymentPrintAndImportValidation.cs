/*
 * Fills an Excel print template with payment data, and prepares the sales and purchase import
 * sheets. HandlePrint picks a file path, opens it in a new Excel instance in fast mode and reads
 * the used range into a 2D array. It replaces each placeholder cell with a company or payment
 * value, writes the array back, saves, then passes the open objects to an overload that prints.
 * The two Prepare methods set column visibility from system parameters, attach drop-down lists and
 * replace the primary currency placeholder. All three methods show errors in a message box instead
 * of throwing them.
 */
using seltalor.Util.ExcelPerf;
using seltalor.Util;
using Microsoft.Office.Interop.Excel;
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DataTable = System.Data.DataTable;
using MessageBox = System.Windows.MessageBox;

namespace seltalor.Util
{
    internal partial class ExcelHelper
    {
        /// <summary>
        /// Returns false when no file path is obtained or when an exception occurs; otherwise it
        /// returns the result of the printing overload, which also decides whether the Excel
        /// instance is closed in the finally block.
        /// </summary>
        async public static Task<bool> HandlePrint(int msgId, int intPrintType, PaymentClass oPayment, CurrencyClass moCSCurreny)
        {
            Microsoft.Office.Interop.Excel.Application app = null;
            Microsoft.Office.Interop.Excel.Workbook workBook = null;
            Microsoft.Office.Interop.Excel.Worksheet workSheet = null;

            object nullObj = Missing.Value;
            bool blnRet = false;

            string file_path = null;
            int cellRow = 0;

            ExcelState excelState = null;
            try
            {
                #region  File Path
                // Print type 3 asks the user where to save the export, and the wait cursor is set
                // only once a path has been chosen.
                if (intPrintType == 3)
                {
                    file_path = SaveFileDialogForExportExcel(msgId, oPayment.DocNo);
                    
                    if (file_path != null)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                    }
                }
                else
                {
                    string templateFileName;
                    templateFileName = GetPrintTemplateName(msgId);
                    // Other print types look up the template name for msgId and get a new file
                    // path built from it.
                    file_path = GetNewTempalteFilePath(msgId, templateFileName);
                }
                // A null path returns false before any Excel application is created.
                if (file_path == null)
                {
                    return false;
                }
                #endregion

                #region
                app = new Microsoft.Office.Interop.Excel.Application();
                // The returned state is kept so the finally block can restore the application
                // settings even after an error.
                excelState = ExcelPerformanceHelper.BeginFastMode(app);

                workBook = app.Workbooks.Open(file_path);

                workSheet = workBook.Sheets[1];
                // UsedRange need not start at A1, so the last column is its first column minus one
                // plus its width; for a used range C2:F10 that gives 3 - 1 + 4 = 6. Placeholders
                // beyond column 40 are never scanned because of the cap below.
                int endColumn = workSheet.UsedRange.Column - 1 + workSheet.UsedRange.Columns.Count;
                if(endColumn>40)
                {
                    endColumn = 40;
                }
                int endRow = workSheet.UsedRange.Row - 1 + workSheet.UsedRange.Rows.Count;
                endRow = workSheet.UsedRange.Row - 1 + workSheet.UsedRange.Rows.Count;
                
                // The range starts at A1, so the 1-based indexes of the returned array match sheet
                // rows and columns directly.
                Microsoft.Office.Interop.Excel.Range range = workSheet.Range[workSheet.Cells[1, 1], workSheet.Cells[endRow, endColumn]];
                object[,] arryv = range.Value;

                // Company information is loaded first if it is not yet present, before the
                // company-code replacement below runs.
                if (gVar.gMyCompany == null) { await sysFun.LoadCompanyInfo(); };
                // lishCol walks rows and cellRow walks columns, the reverse of what their names
                // suggest.
                for (int lishCol = 1; lishCol <= endRow; lishCol++)
                {
                    cellRow = 1;
                    while (cellRow <= endColumn)
                    {
                        if (arryv[lishCol, cellRow] != null)
                        {
                            string scvl = arryv[lishCol, cellRow].ToString().Trim();
                            if (scvl != null && scvl.Length > 0 && IsCode(scvl))
                            {
                                // Company replacement is tried first. If it leaves the text
                                // unchanged, the cell is treated as a payment code instead, so a
                                // cell never gets both replacements.
                                string strCodeWithValue = ReplaceCodeCompany(scvl);
                                if (scvl.Equals(strCodeWithValue))
                                {
                                    scvl = ReplaceCodePayment(scvl, oPayment, moCSCurreny);
                                }
                                else
                                {
                                    scvl = strCodeWithValue;
                                }
                                // Only changed cells are written back into the array; other values
                                // keep their original types.
                                if (!scvl.Equals(arryv[lishCol, cellRow].ToString().Trim())) { arryv[lishCol, cellRow] = scvl; };

                            }

                        }
                        cellRow++;
                    }
                }

                // The whole array is written back in one call rather than cell by cell, keeping
                // the cross-process Excel calls to one.
                workSheet.Range[workSheet.Cells[1, 1], workSheet.Cells[endRow, endColumn]].Value2 = arryv;

                #endregion


                #region Save
                // Saving to file_path means an exported file (type 3) holds the filled-in values.
                workBook.Save();                            //保存当前的文件      
                #endregion

                #region print

                // The overload does the actual printing or export with the already open objects.
                // Its result decides the cleanup in the finally block.
                blnRet = HandlePrint(app, workSheet, workBook, msgId, intPrintType, 1, excelState);
                
                arryv = null;
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Fast mode is ended on every path, including the early return and any exception.
                ExcelPerformanceHelper.EndFastMode(app, excelState);

                // The instance is closed after print type 1 or any failure; other types leave it
                // running after success.
                if (intPrintType == 1 || blnRet == false)
                {
                    KillExcel(app, workBook, workSheet);
                }
            }


            return blnRet;

        }

        /// <summary>
        /// Shows or hides optional sales columns, adds drop-down lists and inserts the primary
        /// currency code.
        /// </summary>
        async public static Task PrepareValidationForSales(Microsoft.Office.Interop.Excel.Worksheet oSheet, bool blnIsExport)
        {
            try
            {
                #region visible
                string allCol;
                string strWithAllrow;
                string strPriceTypeSource;

                int PriceTypesCol;
                int PriceCol;

                #region Column D # Currency Sales=4
                allCol = NumberToExcelColLetter(4);
                strWithAllrow = allCol + ":" + allCol;
                // Both branches hide column D. Its final visibility is set again from
                // EnableMCurrencySales in the validation section below.
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    oSheet.Columns[strWithAllrow].Hidden = true;
                }
                else
                {
                    oSheet.Columns[strWithAllrow].Hidden = true;
                }
                #endregion

                #region Column H # Sales Payment Terms =8
                allCol = NumberToExcelColLetter(8);
                strWithAllrow = allCol + ":" + allCol;
                // Payment terms (H), delivery way (R) and picking (S) are each shown only when
                // their system parameter is enabled.
                if (gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    oSheet.Columns[strWithAllrow].Hidden = false;
                }
                else
                {
                    oSheet.Columns[strWithAllrow].Hidden = true;
                }
                #endregion

                #region Column R # Delivery Way =17
                allCol = NumberToExcelColLetter(17);
                strWithAllrow = allCol + ":" + allCol;
                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    oSheet.Columns[strWithAllrow].Hidden = false;
                }
                else
                {
                    oSheet.Columns[strWithAllrow].Hidden = true;
                }
                #endregion

                #region Column S # Picking =18
                allCol = NumberToExcelColLetter(18);
                strWithAllrow = allCol + ":" + allCol;
                if (gVar.SysPara.EnabledPicking)
                {
                    oSheet.Columns[strWithAllrow].Hidden = false;
                }
                else
                {
                    oSheet.Columns[strWithAllrow].Hidden = true;
                }
                #endregion

                #endregion

                #region Validation
                #region C='PriceTypesCol'#=3
                strPriceTypeSource = ExcelHelper.GetDataSourceOfPriceTypeForValidation();
                PriceTypesCol = 9;
                // Column 3 (C) gets the price type list, with 9 passed as the last argument.
                ExcelHelper.AddValidation(oSheet, strPriceTypeSource, 3, PriceTypesCol);
                #endregion

                #region Column D # Currency Sales=4
                allCol = NumberToExcelColLetter(4);
                strWithAllrow = allCol + ":" + allCol;

                oSheet.Columns[strWithAllrow].Hidden = !gVar.SysPara.EnableMCurrencySales;

                #endregion

                #region Column F # Exchange Rate=6
                allCol = NumberToExcelColLetter(6);
                strWithAllrow = allCol + ":" + allCol;
                // Exchange rate column F is always hidden for export sheets; otherwise it follows
                // the multi-currency setting like column D.
                if (blnIsExport)
                {
                    oSheet.Columns[strWithAllrow].Hidden = true;
                }
                else
                {
                    oSheet.Columns[strWithAllrow].Hidden = !gVar.SysPara.EnableMCurrencySales;
                }
                #endregion


                // The currency list is attached to column D only when multi-currency sales is
                // enabled and the source string is non-empty.
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strPriceTypeSource = await ExcelHelper.GetDataSourceOfCurrenciesForValidation();
                    if (strPriceTypeSource != null && strPriceTypeSource.Length > 0)
                    {
                        PriceCol = 9;
                        ExcelHelper.AddValidation(oSheet, strPriceTypeSource, 4, PriceCol);
                    }
                }
                #endregion

                #region replace

                string value;
                // An empty or null primary currency code falls back to language text 11389, so the
                // placeholder is always replaced with some text.
                if (gVar.PrimaryCurrency.CurrencyCode != null && gVar.PrimaryCurrency.CurrencyCode.Length > 0)
                {
                    value = gVar.PrimaryCurrency.CurrencyCode;
                }
                else
                {
                    value = gFun.ReadTextFromLanguage("11389");
                }
                // Every FIELD_PRIMARY_CURRENCY placeholder on the sheet is replaced with this
                // value.
                ExcelHelper.RepalceAllStrOnExcel(oSheet, FIELD_PRIMARY_CURRENCY, value, false);

                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prepares the purchase import sheet: sets the currency column's visibility, adds a
        /// currency drop-down and inserts the primary currency code.
        /// </summary>
        async public static Task PrepareValidationForPurchase(Microsoft.Office.Interop.Excel.Worksheet oSheet, bool blnIsExport)
        {
            try
            {
                #region visibel
                string allCol;
                string strWithAllrow;
                string strPriceTypeSource;

                int PriceCol;
                #region #Currency Sales=5
                allCol = NumberToExcelColLetter(5);
                strWithAllrow = allCol + ":" + allCol;

                // Column E is always shown for export sheets; for import it is shown only when
                // multi-currency purchase is enabled.
                if (blnIsExport)
                {
                    oSheet.Columns[strWithAllrow].Hidden = false;
                }
                else
                {
                    oSheet.Columns[strWithAllrow].Hidden = !gVar.SysPara.EnableMCurrencyPurchase;
                }
                #endregion


                // The currency drop-down is added only with multi-currency purchase enabled and a
                // non-empty source. It targets column 3, with 9 again as the last argument.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strPriceTypeSource = await ExcelHelper.GetDataSourceOfCurrenciesForValidation();
                    if (strPriceTypeSource != null && strPriceTypeSource.Length > 0)
                    {
                        PriceCol = 9;
                        ExcelHelper.AddValidation(oSheet, strPriceTypeSource, 3, PriceCol);
                    }
                }
                #endregion

                #region replace

                string value;
                // The primary currency fallback matches the sales version: language text 11389
                // when the code is null or empty.
                if (gVar.PrimaryCurrency.CurrencyCode != null && gVar.PrimaryCurrency.CurrencyCode.Length > 0)
                {
                    value = gVar.PrimaryCurrency.CurrencyCode;
                }
                else
                {
                    value = gFun.ReadTextFromLanguage("11389");
                }
                ExcelHelper.RepalceAllStrOnExcel(oSheet, FIELD_PRIMARY_CURRENCY, value, false);

                #endregion
            }
            catch (Exception ex)
            {
                // The exception is shown and swallowed, so the awaiting caller carries on with a
                // partly prepared sheet.
                MessageBox.Show(ex.Message);
            }
        }
    }

}
