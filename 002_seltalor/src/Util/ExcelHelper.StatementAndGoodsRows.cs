/*
 * Builds the text and sheet layout of exported or printed Excel documents for statements and goods
 * rows. ReplaceCodeStatement turns placeholder text from a template cell into final text, using
 * the global company record, the first row of the document table, the currency and the statement
 * totals. SaveFileDialogForExportExcel asks for a target path and copies the right template file
 * there for later filling. GetPrintParaOfPage reads per-document-type paging settings.
 * InsertGoodsRows and InsertGoodsRowsForPos grow a one-row or two-row detail template to fit the
 * item count, and SetVisibleColumneStatement hides columns by document type and system settings.
 * Every method catches its own exceptions, shows the message in a MessageBox and returns a
 * fallback value: the partly replaced string, null, false, or default parameters.
 */
using System;
using System.Linq;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;
using System.Data;
using Microsoft.Win32;
using System.Windows;


namespace seltalor.Util
{
    partial class ExcelHelper
    {

        /// <summary>
        /// Runs a chain of Contains/Replace steps over strCode and returns the result. Each step
        /// replaces every occurrence of its placeholder. The steps run in a fixed order, so text
        /// inserted by an earlier step, such as a company name, is searched again by all later
        /// steps. msgId picks which monthly block runs. dtblDoc needs at least one row, and only
        /// row 0 is read.
        /// </summary>
        private static string ReplaceCodeStatement(int msgId, string strCode, StatementClass oStatementInfo, CurrencyClass moCurrency, DataTable dtblDoc)
        {
            // If any step throws, for example because dtblDoc has no rows or a balance string is
            // not a number, the catch shows the message. The string is then returned with only the
            // replacements done before the failure.
            try
            {

                #region company
                // Company placeholders come from the global gVar.gMyCompany object, not from the
                // parameters, so they do not depend on the document being printed.
                if (strCode.Contains(FIELD_COMPANY_NAME))
                {
                    strCode = strCode.Replace(FIELD_COMPANY_NAME, gVar.gMyCompany.CompanyName);
                }
                if (strCode.Contains(FIELD_COMPANY_CONTACT))
                {
                    strCode = strCode.Replace(FIELD_COMPANY_CONTACT, gVar.gMyCompany.Contact);
                }
                if (strCode.Contains(FIELD_COMPANY_ADDRESS))
                {
                    strCode = strCode.Replace(FIELD_COMPANY_ADDRESS, gVar.gMyCompany.Address);
                }
                if (strCode.Contains(FIELD_COMPANY_MOBILE))
                {
                    strCode = strCode.Replace(FIELD_COMPANY_MOBILE, gVar.gMyCompany.Mobile);
                }
                if (strCode.Contains(FIELD_COMPANY_TEL))
                {
                    strCode = strCode.Replace(FIELD_COMPANY_TEL, gVar.gMyCompany.Tel);
                }
                if (strCode.Contains(FIELD_COMPANY_FAX))
                {
                    strCode = strCode.Replace(FIELD_COMPANY_FAX, gVar.gMyCompany.Fax);
                }
                if (strCode.Contains(FIELD_COMPANY_EMAIL))
                {
                    strCode = strCode.Replace(FIELD_COMPANY_EMAIL, gVar.gMyCompany.Email);
                }
                if (strCode.Contains(FIELD_COMPANY_BANK_ACCOUNT))
                {
                    strCode = strCode.Replace(FIELD_COMPANY_BANK_ACCOUNT, gVar.gMyCompany.CompanyBankAccount);
                }
                #endregion


                #region supplier / customer

                // Customer and supplier placeholders read named columns of the first document row;
                // a template using one of them needs that column in dtblDoc, or the lookup throws.
                if (strCode.Contains(FIELD_CUSTOMER_CODE))
                {
                    strCode = strCode.Replace(FIELD_CUSTOMER_CODE, dtblDoc.Rows[0]["customer_code"].ToString());
                }
                if (strCode.Contains(FIELD_CUSTOMER_NAME))
                {
                    strCode = strCode.Replace(FIELD_CUSTOMER_NAME, dtblDoc.Rows[0]["customer_name"].ToString());
                }

                if (strCode.Contains(FIELD_SUPPLIER_CODE))
                {
                    strCode = strCode.Replace(FIELD_SUPPLIER_CODE, dtblDoc.Rows[0]["supplier_code"].ToString());
                }
                if (strCode.Contains(FIELD_SUPPLIER_NAME))
                {
                    strCode = strCode.Replace(FIELD_SUPPLIER_NAME, dtblDoc.Rows[0]["supplier_name"].ToString());
                }

                if (strCode.Contains(FIELD_PAYMENT_TERMS))
                {
                    strCode = strCode.Replace(FIELD_PAYMENT_TERMS, dtblDoc.Rows[0]["payment_terms_note"].ToString());
                }
                // The currency code comes from moCurrency, while the symbol used below is prefixed
                // to each money string as it is. For example, symbol "$" and ClosingBalance
                // "120.50" give "$120.50", with no formatting added here.
                if (strCode.Contains(FIELD_CURRENCY_CODE))
                {
                    strCode = strCode.Replace(FIELD_CURRENCY_CODE, moCurrency.CurrencyCode);
                }

                #endregion

                #region header-expresss

                if (strCode.Contains(FIELD_STATEMENT_DATE))
                {
                    // Joins both statement dates with the literal " To ", for example DateFrom
                    // "2020-01-01" and DateTo "2020-01-31" give "2020-01-01 To 2020-01-31".
                    strCode = strCode.Replace(FIELD_STATEMENT_DATE, oStatementInfo.DateFrom + " To " + oStatementInfo.DateTo);
                }
                if (strCode.Contains(FIELD_BEGINNING_BALANCE))
                {
                    strCode = strCode.Replace(FIELD_BEGINNING_BALANCE, moCurrency.CurrencySymbol + oStatementInfo.OpenningBalance);
                }
                if (strCode.Contains(FIELD_TOTAL_DEBIT))
                {
                    strCode = strCode.Replace(FIELD_TOTAL_DEBIT, moCurrency.CurrencySymbol + oStatementInfo.TotalDebit);
                }
                if (strCode.Contains(FIELD_TOTAL_CREDIT))
                {
                    strCode = strCode.Replace(FIELD_TOTAL_CREDIT, moCurrency.CurrencySymbol + oStatementInfo.TotalCredit);
                }
                if (strCode.Contains(FIELD_CLOSING_BALANCE))
                {
                    strCode = strCode.Replace(FIELD_CLOSING_BALANCE, moCurrency.CurrencySymbol + oStatementInfo.ClosingBalance);
                }
                // ClosingBalance is parsed with decimal.Parse under the current culture, and a
                // non-numeric value throws into the catch. Because of the else-if, when a template
                // holds both words placeholders only FIELD_AMOUNT_IN_WORDS is replaced and the
                // other stays in the text. The two branches differ only in the last argument
                // passed to GetWordsFromNumber.
                if (strCode.Contains(FIELD_AMOUNT_IN_WORDS))
                {
                    strCode = strCode.Replace(FIELD_AMOUNT_IN_WORDS, GetWordsFromNumber(decimal.Parse(oStatementInfo.ClosingBalance), moCurrency.CurrencyCode, false));
                }
                else if (strCode.Contains(FIELD_AMOUNT_IN_WORDS_EN))
                {
                    strCode = strCode.Replace(FIELD_AMOUNT_IN_WORDS_EN, GetWordsFromNumber(decimal.Parse(oStatementInfo.ClosingBalance), moCurrency.CurrencyCode, true));
                }
                if (strCode.Contains(FIELD_YEAR))
                {
                    strCode = strCode.Replace(FIELD_YEAR, oStatementInfo.Year);
                }
                #endregion

                #region header-detail

                // Only msgId 264 and 120 fill monthly amounts, 264 the FIELD_AR_OF_* set and 120
                // the FIELD_AP_OF_* set. Both map January to December onto indexes 0 to 11 of
                // arrayMonthlyDue. That array needs twelve entries whenever a month placeholder is
                // present, or the index throws into the catch.
                if (msgId == 264)
                {
                    if (strCode.Contains(FIELD_AR_OF_JAN))
                    {
                        strCode = strCode.Replace(FIELD_AR_OF_JAN, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[0]);
                    }
                    if (strCode.Contains(FIELD_AR_OF_FEB))
                    {
                        strCode = strCode.Replace(FIELD_AR_OF_FEB, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[1]);
                    }
                    if (strCode.Contains(FIELD_AR_OF_MAR))
                    {
                        strCode = strCode.Replace(FIELD_AR_OF_MAR, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[2]);
                    }
                    if (strCode.Contains(FIELD_AR_OF_APR))
                    {
                        strCode = strCode.Replace(FIELD_AR_OF_APR, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[3]);
                    }
                    if (strCode.Contains(FIELD_AR_OF_MAY))
                    {
                        strCode = strCode.Replace(FIELD_AR_OF_MAY, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[4]);
                    }
                    if (strCode.Contains(FIELD_AR_OF_JUN))
                    {
                        strCode = strCode.Replace(FIELD_AR_OF_JUN, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[5]);
                    }
                    if (strCode.Contains(FIELD_AR_OF_JUL))
                    {
                        strCode = strCode.Replace(FIELD_AR_OF_JUL, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[6]);
                    }
                    if (strCode.Contains(FIELD_AR_OF_AUG))
                    {
                        strCode = strCode.Replace(FIELD_AR_OF_AUG, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[7]);
                    }
                    if (strCode.Contains(FIELD_AR_OF_SEP))
                    {
                        strCode = strCode.Replace(FIELD_AR_OF_SEP, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[8]);
                    }
                    if (strCode.Contains(FIELD_AR_OF_OCT))
                    {
                        strCode = strCode.Replace(FIELD_AR_OF_OCT, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[9]);
                    }
                    if (strCode.Contains(FIELD_AR_OF_NOV))
                    {
                        strCode = strCode.Replace(FIELD_AR_OF_NOV, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[10]);
                    }
                    if (strCode.Contains(FIELD_AR_OF_DEC))
                    {
                        strCode = strCode.Replace(FIELD_AR_OF_DEC, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[11]);
                    }
                }
                else if (msgId == 120)
                {
                    // Same month-to-index mapping as the 264 branch, using the FIELD_AP_OF_*
                    // placeholder names instead.
                    if (strCode.Contains(FIELD_AP_OF_JAN))
                    {
                        strCode = strCode.Replace(FIELD_AP_OF_JAN, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[0]);
                    }
                    if (strCode.Contains(FIELD_AP_OF_FEB))
                    {
                        strCode = strCode.Replace(FIELD_AP_OF_FEB, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[1]);
                    }
                    if (strCode.Contains(FIELD_AP_OF_MAR))
                    {
                        strCode = strCode.Replace(FIELD_AP_OF_MAR, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[2]);
                    }
                    if (strCode.Contains(FIELD_AP_OF_APR))
                    {
                        strCode = strCode.Replace(FIELD_AP_OF_APR, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[3]);
                    }
                    if (strCode.Contains(FIELD_AP_OF_MAY))
                    {
                        strCode = strCode.Replace(FIELD_AP_OF_MAY, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[4]);
                    }
                    if (strCode.Contains(FIELD_AP_OF_JUN))
                    {
                        strCode = strCode.Replace(FIELD_AP_OF_JUN, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[5]);
                    }
                    if (strCode.Contains(FIELD_AP_OF_JUL))
                    {
                        strCode = strCode.Replace(FIELD_AP_OF_JUL, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[6]);
                    }
                    if (strCode.Contains(FIELD_AP_OF_AUG))
                    {
                        strCode = strCode.Replace(FIELD_AP_OF_AUG, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[7]);
                    }
                    if (strCode.Contains(FIELD_AP_OF_SEP))
                    {
                        strCode = strCode.Replace(FIELD_AP_OF_SEP, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[8]);
                    }
                    if (strCode.Contains(FIELD_AP_OF_OCT))
                    {
                        strCode = strCode.Replace(FIELD_AP_OF_OCT, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[9]);
                    }
                    if (strCode.Contains(FIELD_AP_OF_NOV))
                    {
                        strCode = strCode.Replace(FIELD_AP_OF_NOV, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[10]);
                    }
                    if (strCode.Contains(FIELD_AP_OF_DEC))
                    {
                        strCode = strCode.Replace(FIELD_AP_OF_DEC, moCurrency.CurrencySymbol + oStatementInfo.arrayMonthlyDue[11]);
                    }
                }
                #endregion




            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // The input string is returned unchanged when it holds no known placeholder.
            return strCode;
        }



        /// <summary>
        /// 弹出另存为窗口
        /// </summary>
        /// <param name="msgId">单据类型</param>
        /// <param name="strFielName">导出的文件名</param>
        /// <returns>返回文件路径</returns>
        public static string SaveFileDialogForExportExcel(int msgId, string strFielName)
        {
            // strReturn holds the chosen target path, and blnPass is set only after the final copy
            // succeeds. The finally block uses it to clear strReturn on any failure. The early
            // returns inside the try already yield null.
            string strReturn = null;
            bool blnPass = false;
            string strTemplatePath;
            string strLocalTemplatePath;
            string strLocalTemplatePath2;
            string code;
            string strFileName = null;

            try
            {
                // The template file name is looked up before the dialog opens, so the same name is
                // used for the bundled path and the local path.
                code = GetPrintTemplateName(msgId);

                // A null or empty strFielName leaves the dialog with no suggested name; otherwise
                // ".xlsx" is appended.
                if (strFielName != null && strFielName.Length > 0)
                {
                    strFileName = strFielName + ".xlsx";

                }

                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Title = gFun.ReadTextFromLanguage("10002");
                sfd.FileName = strFileName;
                sfd.DefaultExt = ".xlsx";
                sfd.Filter = "Excel|*.xlsx";
                // ShowDialog returns a nullable bool, so both cancel (false) and null end the
                // method with null.
                if (sfd.ShowDialog() == true)
                {
                    strReturn = sfd.FileName.ToString();
                    if (strReturn == null || strReturn.Length <= 0)
                        return null;
                }
                else
                {
                    return null;
                }

                // For msgId 352 only the bundled template under the application's
                // Resources\Template folder is used, and the local directory is skipped entirely.
                if (msgId == 352)
                {
                    strTemplatePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName(false, msgId) + "\\" + code;
                    if (!File.Exists(strTemplatePath))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30104") + "\n" + code);
                        return null;
                    }

                }
                else
                {
                    // For other types the copy in the local directory comes first. The two
                    // GetPrintTemplateFolderName calls differ only in their first argument, true
                    // for this local folder and false for the bundled folder.
                    strLocalTemplatePath = sysFun.GetLocalDir() + GetPrintTemplateFolderName(true, msgId) + "\\" + code;
                    if (!File.Exists(strLocalTemplatePath))
                    {
                        // When no local copy exists, the bundled template is the fallback; if that
                        // is missing too, a language-table message plus the template name is shown
                        // and null is returned.
                        strLocalTemplatePath2 = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName(false, msgId) + "\\" + code;
                        if (!File.Exists(strLocalTemplatePath2))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30104") + "\n" + code);
                            return null;
                        }
                        else
                        {
                            // The bundled template is copied into the local path, overwriting, so
                            // later exports find it there. Translation runs only right after this
                            // copy. A local file that already exists is used as it is and is not
                            // translated again.
                            File.Copy(strLocalTemplatePath2, strLocalTemplatePath, true);

                            // Templates that IsFixedTemplate reports as fixed are copied without
                            // being passed through ExcelTranslateClass.
                            if (!IsFixedTemplate(msgId))
                            {
                                ExcelTranslateClass.TranslateCustomTempalte(msgId, strLocalTemplatePath);

                            }
                        }
                    }
                    strTemplatePath = strLocalTemplatePath;
                }


                // Overwrites any existing file at the chosen path. The caller then gets a workbook
                // that is a fresh copy of the template, ready to be filled.
                File.Copy(strTemplatePath, strReturn, true);
                blnPass = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs after the early returns too. On those paths the return value is already
                // null, so this only matters after an exception in the try.
                if (blnPass == false)
                {
                    strReturn = null;
                }
            }
            return strReturn;
        }

        /// <summary>
        /// Returns true only for msgId 264 and 120, the same two ids that ReplaceCodeStatement and
        /// SetVisibleColumneStatement treat specially.
        /// </summary>
        private static bool IsStatement(int msgId)
        {
            if (msgId == 264 || msgId == 120)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a PrintParaClass from the global print-parameter list. The first entry whose
        /// MsgID equals msgId is used, and later duplicates are ignored. With no match, the
        /// defaults set below are returned.
        /// </summary>
        private static async System.Threading.Tasks.Task<PrintParaClass> GetPrintParaOfPage(int msgId)
        {
            PrintParaClass para = new PrintParaClass();

            try
            {

                // Both flags start at 0, so a missing entry, an entry without AllowFixRows, or an
                // exception before the loop all yield "no fixed rows".
                para.IsFixRows = 0;
                para.AllowFixRows = 0;


                // The list is loaded lazily the first time it is found empty. The await lets the
                // load finish before the loop reads the list.
                if (gVar.gcolPrintParas.Count <= 0)
                {
                    await sysFun.LoadSysParaPrint();
                }

                for (int i = 0; i < gVar.gcolPrintParas.Count; i++)
                {
                    if (gVar.gcolPrintParas[i].MsgID == msgId)
                    {
                        // The fixed-row settings (IsFixRows, NumberOfRowsOrginal,
                        // IsInsertBlankRows) are copied only when the matching entry allows fixed
                        // rows. Otherwise they keep their default values.
                        if (gVar.gcolPrintParas[i].AllowFixRows == 1)
                        {
                            para.AllowFixRows = 1;
                            para.IsFixRows = gVar.gcolPrintParas[i].IsFixRows;
                            para.NumberOfRowsOrginal = gVar.gcolPrintParas[i].NumberOfRowsOrginal;
                            para.IsInsertBlankRows = gVar.gcolPrintParas[i].IsInsertBlankRows;
                        }
                        // IsAutoFitRowHeight is copied from the matching entry whether or not
                        // fixed rows are allowed.
                        para.IsAutoFitRowHeight = gVar.gcolPrintParas[i].IsAutoFitRowHeight;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
            return para;
        }

        /// <summary>
        /// Expands the single template detail row intFromRow so it fills down to intToRow, adding
        /// blank filler rows when a fixed page size is set. Returns true on success, including when
        /// nothing needs to be done, and false after an exception. Worked example: rows 10 to 14
        /// for 5 items, fixed size 8 with blank insertion. 5 % 8 = 5 gives 3 blank rows and
        /// intCount = 14 + 3 - 10 = 7, so rows 11:17 are inserted and filled from row 10. Rows 15
        /// to 17 are then emptied, leaving 8 rows in total.
        /// </summary>
        private static bool InsertGoodsRows(Excel.Worksheet oSheet, int intTotalItems, int intIsFixRows,
            int intIsInsertBlankRows, int intNumberOfRows, int intColumnCount, int intFromRow, int intToRow)
        {
            int intRowCount;
            int intModuleCount;
            int intBlankRows = 0;

            bool blnPass = false;
            try
            {
                // Work is skipped for zero or one item unless fixed rows with blank insertion and
                // a positive row count are all set.
                if (intTotalItems > 1 || (intIsFixRows == 1 && intIsInsertBlankRows == 1 && intNumberOfRows > 0))
                {

                    string endCell = NumberToExcelColLetter(intColumnCount);

                    intRowCount = oSheet.UsedRange.Rows.Count;

                    // The blank count tops the item count up to the next multiple of
                    // intNumberOfRows; an exact multiple (e.g. 16 items, size 8) adds none. The
                    // intNumberOfRows > 0 check keeps the modulo from dividing by zero.
                    if (intIsFixRows == 1 && intIsInsertBlankRows == 1 && intNumberOfRows > 0)
                    {
                        intModuleCount = intTotalItems % intNumberOfRows;

                        if (intModuleCount != 0)
                        {
                            intBlankRows = intNumberOfRows - intModuleCount;
                        }
                    }

                    // intCount is how many rows follow the template row: the item rows after the
                    // first plus any blank rows.
                    int intCount = intToRow + intBlankRows - intFromRow;
                    // Checked again because the outer condition can pass with one item and zero
                    // blanks, for example when the item count is already a multiple of the page
                    // size.
                    if (intTotalItems > 1 || intBlankRows > 0)
                    {
                        // Rows are inserted first so the content below the detail area, such as
                        // totals, shifts down instead of being overwritten by the paste.
                        oSheet.Rows[string.Format("{0}:{1}", intFromRow + 1, intFromRow + intCount), Type.Missing]
                          .Insert(Excel.XlInsertShiftDirection.xlShiftDown, Type.Missing);


                        // The template row is copied with everything in it, its formatting and
                        // cell content alike, and pasted into every new row. The new rows
                        // therefore carry the same placeholders, to be filled per item.
                        oSheet.Rows[intFromRow, Type.Missing].Copy(Type.Missing);


                        oSheet.Rows[string.Format("{0}:{1}", intFromRow + 1, intFromRow + intCount), Type.Missing]
                                       .PasteSpecial(Excel.XlPasteType.xlPasteAll, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);
                    }


                    // The blank rows sit right after intToRow and were filled by the paste above.
                    // Assigning an array of nulls empties their values but leaves the pasted
                    // formatting, so they keep the detail row's look.
                    if (intBlankRows > 0)
                    {
                        int intStartBlankRows = intToRow + 1;
                        int intEndBlankRows = intStartBlankRows + intBlankRows - 1;

                        Excel.Range oRang = oSheet.Range[oSheet.Cells[intStartBlankRows, 1], oSheet.Cells[intEndBlankRows, intColumnCount]];
                        object[,] arrayBlankRows = new object[intBlankRows, intColumnCount];
                        oRang.Value2 = arrayBlankRows;

                    }


                }
                blnPass = true;
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
            return blnPass;
        }

        /// <summary>
        /// Variant for two-row item templates: the pair at intFromRow and intFromRow + 1 is copied
        /// into rows intFromRow + 2 through intToRow. Excel repeats a copied block when the target
        /// is a whole multiple of its height. For example, fromRow 10 and toRow 15 give three
        /// items, rows 12:15 inserted, and the pair 10:11 pasted twice.
        /// </summary>
        private static bool InsertGoodsRowsForPos(Excel.Worksheet oSheet, int intTotalItems, int intColumnCount, int intFromRow, int intToRow)
        {
            bool blnPass = false;
            try
            {
                // With zero or one item nothing is inserted and true is returned.
                if (intTotalItems > 1)
                {


                    // Inserting before pasting pushes the rows below the detail area down.
                    // intToRow is expected to mark the last row of the last item's pair.
                    oSheet.Rows[string.Format("{0}:{1}", intFromRow + 2, intToRow), Type.Missing]
                     .Insert(Excel.XlInsertShiftDirection.xlShiftDown, Type.Missing);


                    oSheet.Rows[string.Format("{0}:{1}", intFromRow, intFromRow + 1), Type.Missing].Copy(Type.Missing);



                    oSheet.Rows[string.Format("{0}:{1}", intFromRow + 2, intToRow), Type.Missing]
                                   .PasteSpecial(Excel.XlPasteType.xlPasteAll, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);

                }


                blnPass = true;
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
            return blnPass;
        }


        /// <summary>
        /// Hides or shows statement detail columns through ColumnVisible, located by their
        /// placeholder names. Almost every column follows blnShowDocomentDetail, and several also
        /// need their matching system option. Tax columns additionally need the tax option for the
        /// document type.
        /// </summary>
        private static void SetVisibleColumneStatement(Excel.Worksheet oSheet, int msgId, bool blnShowDocomentDetail)
        {
            bool blnEnabledTax = false;
            try
            {
                // Only 264 reads the sales tax option and only 120 the purchase tax option; any
                // other msgId leaves blnEnabledTax false, so the tax columns are hidden.
                if (msgId == 264)
                {
                    blnEnabledTax = gVar.SysPara.EnabledSalesTax;
                }
                else if (msgId == 120)
                {
                    blnEnabledTax = gVar.SysPara.EnabledPurchaseTax;
                }
                //set visible column
                //column normol
                ColumnVisible(oSheet, FIELD_GOODS_CODE, blnShowDocomentDetail);
                // Optional goods attributes such as brand, model, spec and UDF1 to UDF5 show only
                // when details are shown and their system option is on.
                ColumnVisible(oSheet, FIELD_BRAND, blnShowDocomentDetail && gVar.SysPara.EnabledBrand);
                ColumnVisible(oSheet, FIELD_GOODS_NAME, blnShowDocomentDetail);
                ColumnVisible(oSheet, FIELD_MODEL, blnShowDocomentDetail && gVar.SysPara.EnabledModel);
                ColumnVisible(oSheet, FIELD_SPEC, blnShowDocomentDetail && gVar.SysPara.EnabledSpec);
                ColumnVisible(oSheet, FIELD_UDF1, blnShowDocomentDetail && gVar.SysPara.EnabledGoodsUDF1);
                ColumnVisible(oSheet, FIELD_UDF2, blnShowDocomentDetail && gVar.SysPara.EnabledGoodsUDF2);
                ColumnVisible(oSheet, FIELD_UDF3, blnShowDocomentDetail && gVar.SysPara.EnabledGoodsUDF3);
                ColumnVisible(oSheet, FIELD_UDF4, blnShowDocomentDetail && gVar.SysPara.EnabledGoodsUDF4);
                ColumnVisible(oSheet, FIELD_UDF5, blnShowDocomentDetail && gVar.SysPara.EnabledGoodsUDF5);
                // UDF column titles are updated only when the UDF columns can be visible, so a
                // hidden sheet area keeps its template titles.
                if (blnShowDocomentDetail && gVar.SysPara.EnabledGoodsUDF)
                {
                    UpdateUDFTitle(oSheet);
                }
                ColumnVisible(oSheet, FIELD_REMARK, blnShowDocomentDetail);
                ColumnVisible(oSheet, FIELD_UNIT, blnShowDocomentDetail);

                ColumnVisible(oSheet, FIELD_QTY, blnShowDocomentDetail);
                ColumnVisible(oSheet, FIELD_UNIT_PRICE, blnShowDocomentDetail);

                ColumnVisible(oSheet, FIELD_AMOUNT, blnShowDocomentDetail);

                ColumnVisible(oSheet, FIELD_DISPLAYED_PRICE, blnShowDocomentDetail);

                ColumnVisible(oSheet, FIELD_DISPLAYED_AMOUNT, blnShowDocomentDetail);

                ColumnVisible(oSheet, FIELD_AFTER_TAX_PRICE, blnShowDocomentDetail);

                ColumnVisible(oSheet, FIELD_TAX_INCLUSIVE_PRICE, blnShowDocomentDetail);

                ColumnVisible(oSheet, FIELD_AFTER_TAX_AMOUNT, blnShowDocomentDetail);

                ColumnVisible(oSheet, FIELD_TAX_INCLUSIVE_AMOUNT, blnShowDocomentDetail);

                //column tax
                ColumnVisible(oSheet, FIELD_TAX_RATE_PER_ROW, blnShowDocomentDetail & blnEnabledTax);
                // Uses the non-short-circuit & on bools, which gives the same result as && here
                // because both operands are plain values.
                ColumnVisible(oSheet, FIELD_ITEM_TAX_RATE, blnShowDocomentDetail & blnEnabledTax);
                ColumnVisible(oSheet, FIELD_TAX_PER_ROW, blnShowDocomentDetail & blnEnabledTax);
                ColumnVisible(oSheet, FIELD_ITEM_TAX, blnShowDocomentDetail & blnEnabledTax);
            }
            catch (Exception ex)
            {
                // A failure partway leaves the columns handled before it already changed; the rest
                // keep their template visibility.
                MessageBox.Show(ex.Message);
            }
        }

    }
}
