/*
 * Reads customer rows from the first worksheet of an Excel workbook through Office Interop and
 * inserts them into MySQL inside one transaction. It first checks that the sheet carries the
 * "V2.2" marker. It then walks rows from 9 to the last row of the used range, skipping blank rows
 * and customers whose code or name already exists. For each remaining row it validates the columns
 * and resolves price level, currency, region, payment terms and delivery way to IDs, then saves
 * the customer, its contact and its address. Any validation failure, save failure or cancel
 * request ends the loop early and rolls back every row, and only a loop that passes the last row
 * commits. The finally block releases the COM objects and passes the Excel application to
 * KillProcess on every path out of the method.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using seltalor.Sales;
using MySqlConnector;
using System.Data;
using System.Management;

namespace seltalor.Util
{
    partial class ExcelHelper
    {


        /// <summary>
        /// Validation problems are reported to the user in message boxes built from language text
        /// IDs rather than thrown, and any exception is shown by its message. The return value is
        /// the same flag that decides commit or rollback.
        /// </summary>
        public static async Task<bool> ImportCustomer(string strExcelFilePath)
        {

            // The COM references are declared outside the try so the finally block can release
            // whichever ones were acquired before a failure. They stay null when Excel or the
            // workbook could not be opened, and the null checks below skip them.
            Microsoft.Office.Interop.Excel.Application oExlApp = null;
            Microsoft.Office.Interop.Excel.Workbook oWorkbook = null;
            Microsoft.Office.Interop.Excel.Worksheet oSheet = null;

            Microsoft.Office.Interop.Excel.Range oRange = null;

            // oMissing is passed for every optional argument of Workbook.Close in the finally
            // block, so the close uses Excel's defaults.
            Object oMissing = System.Reflection.Missing.Value;

            // booSuccess is both the return value and the flag that decides, after the transaction
            // block, whether the summary message is shown.
            bool booSuccess = false;
            bool IsBreak = false;
            bool blnExistedCustomerCode = false;
            // intSucceedRow counts only rows actually saved. Skipped duplicates and blank rows do
            // not add to it.
            int intSucceedRow = 0;

            string strTaxNo = "";
            // strPaymentTermsID and strTaxNo are declared outside the loop but reassigned on every
            // imported row, so no value carries from one row to the next.
            string strPaymentTermsID = "-1";

            try
            {

                //Start Excel and get Application object
                oExlApp = new Microsoft.Office.Interop.Excel.Application();

                //Get a new workbook
                oWorkbook = oExlApp.Workbooks.
                    Open(strExcelFilePath, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing);

                // Only the first sheet in the workbook is read, because Sheets is 1-based in Excel
                // interop.
                oSheet = (Microsoft.Office.Interop.Excel.Worksheet)oWorkbook.Sheets[1];

                oRange = oSheet.UsedRange;

                // Cells are read through oRange, so row and column indexes count from the top-left
                // cell of the used range. intRowCount is the last row index the loop visits.
                int intRowCount = oRange.Rows.Count;

                // intColCount limits only the blank-row test, to the first 17 columns. Column 18
                // is still read later, but a row whose only content is in column 18 counts as
                // blank.
                int intColCount = 17;


                //检测最低版本
                if (!FoundStrOnExcel(oSheet, "V2.2"))
                {
                    // If the sheet lacks the "V2.2" text, the user is told and the method returns
                    // false before any connection is opened. The finally block still releases
                    // Excel.
                    MessageBox.Show(gFun.ReadTextFromLanguage("11020"));
                    return false;
                }

                // One connection and one transaction cover the whole import, including region
                // categories created on the fly. A rollback therefore also undoes those inserts.
                using (var conn = await seltalor.Util.MySqlUtil.GetOpenConnectionAsync())
                using (MySqlTransaction tran = conn.BeginTransaction())
                {
                    try
                    {

                        // The first open CustomerImportWindow found, if any, receives progress
                        // updates. When none is open, the import runs without a progress bar.
                        CustomerImportWindow oImportWindow = null;

                        foreach (Window oActiveWindow in Application.Current.Windows)
                        {
                            if (oActiveWindow.GetType() == typeof(CustomerImportWindow))
                            {
                                oImportWindow = (CustomerImportWindow)oActiveWindow;
                                break;
                            }
                        }

                        //开启多币制时，将填入的ISO Code转换为CurrencyID
                        int intCurrencyID = -1;
                        // The currency table is loaded once, before the loop, and only when
                        // multi-currency sales are enabled. Otherwise it stays null and columns 4
                        // and 6 are never read.
                        DataTable dtblAllCurrencyCode = null;
                        if (gVar.SysPara.EnableMCurrencySales)
                        {
                            dtblAllCurrencyCode = await CurrencyClass.GetDataTableOfAllCurrencyCode();
                        }


                        // Data rows start at row 9, and the rows above are never read as
                        // customers. The loop advances i itself, at the bottom and on the
                        // duplicate-skip path.
                        int i = 9;
                        intSucceedRow = 0;
                        // These sets hold the codes and names saved earlier in this same run. A
                        // later row repeating one of them is skipped just like one already in the
                        // database.
                        HashSet<string> setImportedCodes = new HashSet<string>();
                        HashSet<string> setImportedNames = new HashSet<string>();

                        // Every validation or save failure below uses break, which leaves i at or
                        // below intRowCount. The success test after the loop relies on this to
                        // roll back.
                        while (i <= intRowCount)
                        {
                            //空行跳过
                            IsBreak = false;
                            // A row counts as non-blank as soon as one of its first 17 cells has a
                            // non-empty text form. Blank rows fall straight through to the
                            // increment and are skipped silently.
                            for (int j = 1; j <= intColCount; j++)
                            {
                                if (oRange.Cells[i, j].Value2 != null &&
                                    oRange.Cells[i, j].Value2.ToString().Length > 0)
                                {
                                    IsBreak = true;
                                    break;
                                }
                            }
                            if (IsBreak == true)
                            {
                                //1 1 编码
                                if (oRange.Cells[i, 1].Value2 == null ||
                                    oRange.Cells[i, 1].Value2.ToString().Length <= 0)
                                {
                                    // Each error message ends with a row label and the sheet row
                                    // number i. For example, a missing code on row 12 ends with
                                    // "12".
                                    MessageBox.Show(gFun.ReadTextFromLanguage("10630") + "\n" +
                                                      gFun.ReadTextFromLanguage("30106") + i.ToString());

                                    break;
                                }

                                // Value2 of a numeric cell is a double, so a code typed as a
                                // number is read as its ToString text; for example, 1001 becomes
                                // "1001".
                                string strCustomerCode = oRange.Cells[i, 1].Value2.ToString();
                                // The code length is compared against the
                                // INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT constant. A longer code
                                // stops the whole import and rolls it back.
                                if (strCustomerCode.Length > INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("10633") + "\n" +
                                                      gFun.ReadTextFromLanguage("30106") + i.ToString());
                                    break;
                                }

                                //检测是否重复
                                blnExistedCustomerCode = await sysFun.ExistCSCode(true, strCustomerCode) || setImportedCodes.Contains(strCustomerCode);


                                //2 2 名称
                                if (oRange.Cells[i, 2].Value2 == null ||
                                    oRange.Cells[i, 2].Value2.ToString().Length <= 0)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30110") + "\n" +
                                                    gFun.ReadTextFromLanguage("30106") + i.ToString());
                                    break;
                                }
                                string strCustomerName = oRange.Cells[i, 2].Value2.ToString();
                                // Names longer than 100 characters stop the import. This check
                                // runs before the duplicate skip, so an over-long name stops the
                                // import even when its code already exists.
                                if (strCustomerName.Length > 100)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("10922") + "\n" +
                                                   gFun.ReadTextFromLanguage("30106") + i.ToString());
                                    break;
                                }

                                //重复的客户跳过
                                if (await CSClass.ExistedCustomerName(strCustomerName) || setImportedNames.Contains(strCustomerName) || blnExistedCustomerCode)
                                {
                                    // A row whose name exists in the database or earlier in the
                                    // file, or whose code was found to exist above, is skipped
                                    // with no message and no count. Because code existence is
                                    // checked before name validation, a duplicate-code row with an
                                    // empty name still stops the import.
                                    i = i + 1;
                                    continue;
                                }

                                //3 3 分类
                                string strCategory;
                                // Column 3 is required. Its text is turned into strPriceLevelID by
                                // CSClass.GetPriceLevelID, and an unknown value stops the import
                                // with that text in the message.
                                if (oRange.Cells[i, 3].Value2 != null)
                                {
                                    strCategory = oRange.Cells[i, 3].Value2.ToString();
                                }
                                else
                                {
                                    strCategory = null;
                                }

                                if (strCategory == null || strCategory.Length <= 0)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30111") + "\n" +
                                                   gFun.ReadTextFromLanguage("30106") + i.ToString());
                                    break;
                                }

                                string strPriceLevelID = CSClass.GetPriceLevelID(strCategory);
                                if (strPriceLevelID == null || strPriceLevelID.Length <= 0)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("11167") +
                                                    strCategory + "\n" +
                                                    gFun.ReadTextFromLanguage("11168") + "\n" +
                                                   gFun.ReadTextFromLanguage("30106") + i.ToString());
                                    break;
                                }


                                //4 ISO CODE
                                //6 汇率
                                decimal decExRate;
                                // With multi-currency on, column 4 must hold a code found in
                                // dtblAllCurrencyCode, and that code's ID replaces intCurrencyID.
                                // With it off, every customer gets the primary currency at rate 1.
                                if (gVar.SysPara.EnableMCurrencySales)
                                {
                                    string strCode = null;
                                    if (oRange.Cells[i, 4].Value2 != null)
                                    {
                                        strCode = oRange.Cells[i, 4].Value2.ToString();
                                    }
                                    if (strCode == null || strCode.Length <= 0)
                                    {
                                        MessageBox.Show(gFun.ReadTextFromLanguage("11399") + "\n" +
                                                   gFun.ReadTextFromLanguage("30106") + i.ToString());

                                        break;
                                    }

                                    if (!CurrencyClass.IsValidCurrencyCodeInDataTable(dtblAllCurrencyCode, strCode))
                                    {
                                        MessageBox.Show(gFun.ReadTextFromLanguage("11400") + "\n" + strCode + "\n" +
                                                   gFun.ReadTextFromLanguage("30106") + i.ToString());

                                        break;
                                    }

                                    intCurrencyID = CurrencyClass.GetCurrencyIDFromDataTable(dtblAllCurrencyCode, strCode);

                                    // A customer in the primary currency always gets rate 1, and
                                    // column 6 is ignored. Any other currency needs column 6 to
                                    // pass gFun.IsDecimal and to be non-zero; for example, "7.25"
                                    // gives 7.25, while "0" stops the import.
                                    if (strCode.Equals(gVar.PrimaryCurrency.CurrencyCode))
                                    {
                                        decExRate = decimal.One;
                                    }
                                    else
                                    {

                                        string strExRate = null;
                                        if (oRange.Cells[i, 6].Value2 != null)
                                        {
                                            strExRate = oRange.Cells[i, 6].Value2.ToString();
                                        }

                                        if (strExRate == null || strExRate.Length <= 0)
                                        {
                                            MessageBox.Show(gFun.ReadTextFromLanguage("11403") + "\n" +
                                                       gFun.ReadTextFromLanguage("30106") + i.ToString());
                                            break;
                                        }

                                        if (!gFun.IsDecimal(strExRate))
                                        {
                                            MessageBox.Show(gFun.ReadTextFromLanguage("11404") + "\n" +
                                                       gFun.ReadTextFromLanguage("30106") + i.ToString());

                                            break;
                                        }

                                        // decimal.Parse runs only after gFun.IsDecimal accepted
                                        // the text, and it parses using the current culture.
                                        decExRate = decimal.Parse(strExRate);

                                        if (decExRate == decimal.Zero)
                                        {
                                            MessageBox.Show(gFun.ReadTextFromLanguage("11383") + "\n" +
                                                       gFun.ReadTextFromLanguage("30106") + i.ToString());
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    intCurrencyID = gVar.PrimaryCurrency.CurrencyID;
                                    decExRate = decimal.One;
                                }

                                //5 5 初始欠款
                                string strInitialDue;
                                // An empty initial-due cell defaults to "0". The value is kept as
                                // text and passed to SaveCustomer as a string once it passes
                                // gFun.IsDecimal.
                                if (oRange.Cells[i, 5].Value2 != null)
                                {
                                    strInitialDue = oRange.Cells[i, 5].Value2.ToString();
                                }
                                else
                                {
                                    strInitialDue = "0";
                                }

                                if (!gFun.IsDecimal(strInitialDue))
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30112") + "\n" +
                                                   gFun.ReadTextFromLanguage("30106") + i.ToString());
                                    break;
                                }

                                //7 7 区域

                                string strCategoryID;
                                // strCategory is reused here to hold column 7, the region name;
                                // the price level lookup above no longer needs it.
                                if (oRange.Cells[i, 7].Value2 != null)
                                {
                                    strCategory = oRange.Cells[i, 7].Value2.ToString();
                                }
                                else
                                {
                                    strCategory = null;
                                }
                                if (strCategory != null && strCategory.Length > 0)
                                {
                                    // Both the lookup and the insert run on tran. After inserting,
                                    // the name is looked up again to get the new ID. An insert
                                    // that affects no rows stops the import with no message.
                                    strCategoryID = await CSClass.GetCustomerCategoryID(strCategory, tran);

                                    if (strCategoryID == null) {
                                        if (await seltalor.Util.MySqlUtil.ExecuteNonQueryAsync("INSERT INTO customer_category(category_name, owner_id) " +
                                                "VALUES (@category_name, @owner_id)", tran, null,
                                                new MySqlParameter("@category_name", strCategory),
                                                new MySqlParameter("@owner_id", gVar.gstrOwnerID)) <= 0)
                                        {
                                            break;
                                        }
                                        strCategoryID = await CSClass.GetCustomerCategoryID(strCategory, tran);
                                    }
                                }
                                else
                                {
                                    // An empty region cell leaves strCategoryID null.
                                    strCategoryID = null;
                                }

                                //8 8 付款条件
                                if (oRange.Cells[i, 8].Value2 != null)
                                {
                                    // Column 8 is resolved to a payment terms ID by
                                    // sysFun.GetPaymentTermsID inside the transaction. An empty
                                    // cell uses "-1".
                                    strPaymentTermsID = await sysFun.GetPaymentTermsID(oRange.Cells[i, 8].Value2.ToString(), tran);
                                }
                                else
                                {
                                    strPaymentTermsID = "-1";
                                }

                                //9 9 税号
                                if (oRange.Cells[i, 9].Value2 != null)
                                {
                                    // The tax number is stored as the cell's text, or null when
                                    // the cell is empty.
                                    strTaxNo = oRange.Cells[i, 9].Value2.ToString();
                                }
                                else
                                {
                                    strTaxNo = null;
                                }


                                //10 备注
                                string strDesc;
                                if (oRange.Cells[i, 10].Value2 != null)
                                {
                                    strDesc = oRange.Cells[i, 10].Value2.ToString();
                                }
                                else
                                {
                                    strDesc = null;
                                }

                                //11 联系人
                                string strContact;
                                if (oRange.Cells[i, 11].Value2 != null)
                                {
                                    strContact = oRange.Cells[i, 11].Value2.ToString();
                                    // Full-width semicolons (；) are turned into ASCII ';' in the
                                    // contact, phone, fax, email, address-note, address and
                                    // picking-note columns, so either separator is stored as ';'.
                                    strContact = strContact.Replace('；', ';');
                                }
                                else
                                {
                                    strContact = null;
                                }

                                //12 电话
                                string strTel;
                                if (oRange.Cells[i, 12].Value2 != null)
                                {
                                    strTel = oRange.Cells[i, 12].Value2.ToString();
                                    strTel = strTel.Replace('；', ';');
                                }
                                else
                                {
                                    strTel = null;
                                }

                                //13 传真
                                string strFax;
                                if (oRange.Cells[i, 13].Value2 != null)
                                {
                                    strFax = oRange.Cells[i, 13].Value2.ToString();
                                    strFax = strFax.Replace('；', ';');
                                }
                                else
                                {
                                    strFax = null;
                                }


                                //14 EMAIL
                                string strEmail;
                                if (oRange.Cells[i, 14].Value2 != null)
                                {
                                    strEmail = oRange.Cells[i, 14].Value2.ToString();
                                    strEmail = strEmail.Replace('；', ';');
                                }
                                else
                                {
                                    strEmail = null;
                                }


                                //15 地址备注
                                string strRemark;
                                if (oRange.Cells[i, 15].Value2 != null)
                                {
                                    strRemark = oRange.Cells[i, 15].Value2.ToString();
                                    strRemark = strRemark.Replace('；', ';');
                                }
                                else
                                {
                                    strRemark = null;
                                }


                                //16 送货地址
                                string strAddr;
                                if (oRange.Cells[i, 16].Value2 != null)
                                {
                                    strAddr = oRange.Cells[i, 16].Value2.ToString();
                                    strAddr = strAddr.Replace('；', ';');
                                }
                                else
                                {
                                    strAddr = null;
                                }

                                //17 送货方式
                                int x = -1;
                                // x stays -1 unless delivery ways are enabled and column 17 has
                                // text. The text is mapped by sysFun.GetDeliveryWayIDFromText and
                                // parsed with int.Parse. A result that is not an integer throws,
                                // and the inner catch rolls back before the outer catch shows the
                                // message.
                                if (gVar.SysPara.EnabledDeliveryWay)
                                {
                                    if (oRange.Cells[i, 17].Value2 != null)
                                    {
                                        string s = oRange.Cells[i, 17].Value2.ToString();

                                        if (s.Length > 0)
                                        {
                                            x = int.Parse(await sysFun.GetDeliveryWayIDFromText(s)); 
                                        }
                                    }
                                }

                                //18 拣货单备注
                                string strRouteNote = null;
                                // Column 18 is read only when picking is enabled; otherwise
                                // strRouteNote stays null.
                                if (gVar.SysPara.EnabledPicking)
                                {
                                    if (oRange.Cells[i, 18].Value2 != null)
                                    {
                                        strRouteNote = oRange.Cells[i, 18].Value2.ToString();
                                        strRouteNote = strRouteNote.Replace('；', ';');
                                    }
                                }

                                // The cancel flag is checked once per row, just before the save. A
                                // cancel stops the loop, and the whole import is rolled back,
                                // including rows already saved.
                                if (gVar.gblnNeedToCancelImportCustomer)
                                {
                                    break;
                                }

                                // A SaveCustomer result of zero or less ends the import and rolls
                                // it back, with no message shown here.
                                if (await CSClass.SaveCustomer(tran, 1, strCustomerCode, strCustomerName, strCategoryID,
                                                                          strPriceLevelID, (int)gVar.CS_Reserved_Type.NONE + "", "100", strDesc, strInitialDue,
                                                                          strTaxNo, strPaymentTermsID, null, x, intCurrencyID, decExRate) <= 0)
                                {
                                    break;
                                }

                                // The new customer's ID is read on the same transaction right
                                // after the insert. It links the contact and address rows saved
                                // below.
                                string strNewCustomerID = await MySqlUtil.GetLastInsertIdAsync(tran);
                                if (strNewCustomerID.Length < 0)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30113") + "\n" +
                                                    gFun.ReadTextFromLanguage("30106") + i.ToString());
                                    break;
                                }

                                // A contact row is written when any of the five contact columns
                                // held a value, even an empty string. A negative result from
                                // SaveCSContact stops the import.
                                if (strContact != null || strTel != null || strFax != null || strEmail != null || strRemark != null)
                                {
                                    if (await SaveCSContact(tran, strNewCustomerID, strContact, strTel, strFax, strEmail, strRemark) < 0)
                                    {
                                        break;
                                    }
                                }

                                // An address row is written only when the address or the picking
                                // note is non-empty. A negative result from SaveCustomerAddr stops
                                // the import.
                                if ((strAddr != null && strAddr.Length > 0) ||
                                    (strRouteNote != null && strRouteNote.Length > 0))
                                {
                                    if (await SaveCustomerAddr(tran, strNewCustomerID, strAddr, strRouteNote) < 0)
                                    {
                                        break;
                                    }
                                }


                                // Only after all saves succeed does the row count as imported and
                                // its code and name enter the duplicate sets.
                                intSucceedRow++;
                                setImportedCodes.Add(strCustomerCode);
                                setImportedNames.Add(strCustomerName);

                                //显示进度条
                                if (oImportWindow != null)
                                {
                                    // Progress is (i - 3) over (intRowCount - 3), as a percentage;
                                    // for example, row 9 of 13 gives 6 / 10 * 100 = 60. When
                                    // intRowCount is 3 or less, it shows 100.
                                    double percentage = (i - 3);

                                    if (intRowCount - 3 > 0)
                                        percentage = (percentage / Convert.ToDouble(intRowCount - 3)) * 100;
                                    else
                                        percentage = 100;


                                    oImportWindow.ShowProgressBar(percentage);
                                }

                            }

                            // Blank rows and saved rows both reach this increment. The duplicate
                            // path increments on its own before continue.
                            i = i + 1;
                        }

                        // The loop ends with i > intRowCount only when no break occurred, so only
                        // a fully processed sheet is committed. A sheet with no rows from 9 onward
                        // also commits, with zero rows imported.
                        booSuccess = i > intRowCount;
                        if (booSuccess == true)
                        {
                            await tran.CommitAsync();
                        }
                        else
                        {
                            await tran.RollbackAsync();
                        }
                    }
                    catch
                    {
                        // An exception inside the transaction block is rolled back here and
                        // rethrown to the outer catch, which shows its message.
                        await tran.RollbackAsync();
                        throw;
                    }
                }


                if (booSuccess == true)
                {
                    // The summary appears only after commit and reports the count of saved rows;
                    // skipped duplicates are not included.
                    MessageBox.Show(gFun.ReadTextFromLanguage("30313") + "(" + gFun.ReadTextFromLanguage("10065") + intSucceedRow.ToString() + ")");
                }
            }
            catch (Exception ex)
            {
                // Errors thrown by Excel, the database or parsing are shown as their raw message,
                // and the method continues to the finally block.
                MessageBox.Show(ex.Message);
            }
            finally
            {

                //***注意、千萬別省略、否則會有一個excel執行緒遲遲停滯在那無法自行關閉、因而拖累到以後的功能***
                if (oRange != null)
                {
                    // COM objects are released from the innermost outward: the range, then the
                    // sheet, then the workbook after it is closed, and finally the application is
                    // passed to KillProcess.
                    Marshal.ReleaseComObject(oRange);
                    oRange = null;
                }
                if (oSheet != null)
                {
                    Marshal.ReleaseComObject(oSheet);
                    oSheet = null;
                }
                if (oWorkbook != null)
                {
                    oWorkbook.Close(oMissing, oMissing, oMissing);
                    Marshal.ReleaseComObject(oWorkbook);
                }
                if (oExlApp != null)
                {
                    KillProcess(oExlApp);
                };
            }


            // booSuccess reflects the end-of-loop test. It is false after a failed version check,
            // any row-level stop, or an exception raised before that test.
            return booSuccess;
        }

    }
}
