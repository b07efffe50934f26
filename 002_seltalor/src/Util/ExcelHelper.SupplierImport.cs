/*
 * Reads supplier rows from the first sheet of an Excel workbook through Excel COM interop and
 * saves them to MySQL inside a single transaction. The sheet is checked for a version marker
 * first. Each non-blank row from row 9 on is validated, looked up against existing suppliers and
 * inserted, together with its category, payment terms and an optional address record. Any
 * validation failure, failed insert or user cancel rolls back every row of the file. A failure
 * also shows a message and makes the method return false, and the Excel objects are released on
 * every exit path.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Range = Microsoft.Office.Interop.Excel.Range;
using System.Data;
using System.Printing;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Windows.Xps;
using NPOI.HSSF.UserModel;
using System.Windows.Media.Media3D;
using MySqlConnector;
using System.Windows.Controls;
using NPOI.XSSF.UserModel;
using seltalor.Purchase;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        #region Import Data

        #region ImportSupplier

        /// <summary>
        /// Imports suppliers from the workbook at strExcelFilePath and returns true only when every
        /// data row passed validation and the transaction was committed. Rows whose code or name
        /// already exists are skipped without error. Each problem found in a row is reported with a
        /// MessageBox naming the row, and then the whole import is abandoned.
        /// </summary>
        public async static System.Threading.Tasks.Task<bool> ImportSupplier(string strExcelFilePath)
        {
            // intSucceedRow counts only rows actually inserted, so skipped duplicates do not
            // appear in the final total shown to the user.
            int i, j, intSucceedRow = 0;
            Microsoft.Office.Interop.Excel.Application oExlApp = null;
            Microsoft.Office.Interop.Excel.Workbook oWorkbook = null;
            Microsoft.Office.Interop.Excel.Worksheet oSheet = null;
            Microsoft.Office.Interop.Excel.Range oRange = null;
            object missing = System.Reflection.Missing.Value;
            MySqlConnection conn;
            MySqlTransaction tran;
            bool blnSuccessful = false, blnEmpty;
            // intCurrencyID, decExRate and strCategoryID are shared across loop iterations, but
            // every data row reassigns each of them before SaveSupplier uses them, so no value
            // leaks from one row into the next.
            int intCurrencyID = -1;
            decimal decExRate = decimal.One;
            string strCategoryID = "";
            SupplierImportWindow oImportWindow = null;
            DataTable dtblAllCurrencyCode = null;

            try
            {
                #region get the progress bar from window

                // Takes the first open SupplierImportWindow, if any, so that progress can be
                // shown. When none is open, oImportWindow stays null and the per-row progress
                // updates are skipped.
                foreach (System.Windows.Window singleWindow in System.Windows.Application.Current.Windows)
                {
                    if (singleWindow.GetType() == typeof(SupplierImportWindow))
                    {
                        oImportWindow = (SupplierImportWindow)singleWindow;
                        break;
                    }
                }

                #endregion

                #region 读取Excel文件

                oExlApp = new Microsoft.Office.Interop.Excel.Application();
                // Every optional parameter of Workbooks.Open is passed as Missing.Value, so Excel
                // applies its own defaults for format, password and read-only mode.
                oWorkbook = oExlApp.Workbooks.Open(strExcelFilePath, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing);

                //use the first sheet
                oSheet = oWorkbook.Sheets[1];

                //Excel 内容
                oRange = oSheet.UsedRange;
                // Cells are addressed through oRange below, so row and column indices count from
                // the top-left cell of the used range, and rowCount is the last row index the loop
                // will visit.
                int rowCount = (int)oRange.Rows.Count;
                // Only columns 1 to 12 decide whether a row is blank; columns 13 and 14 are still
                // read for every row that counts as data.
                int colCount = 12;

                #endregion

                #region check version information 2018-02-05

                // If the version marker is not found, the method returns false before any database
                // connection is opened, and the finally block still releases Excel.
                if (!FoundStrOnExcel(oSheet, "V2.2"))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11020"));
                    return blnSuccessful;
                }

                #endregion

                // The connection is disposed when this block ends, after the transaction has been
                // committed or rolled back.
                using (conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    #region 读取所有的货币代码信息

                    // The currency table is loaded only when multi-currency purchasing is on, and
                    // it is used only under the same flag further down, so it may stay null
                    // otherwise.
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        dtblAllCurrencyCode = await CurrencyClass.GetDataTableOfAllCurrencyCode(conn);
                    }

                    #endregion

                    #region Get Data Table Of Old Suppliers 2017-05-11

                    // Existing suppliers are read once, before the transaction starts, and each
                    // saved row is added to this table, so the duplicate check below also catches
                    // a code or name repeated in the file.
                    DataTable dtblOldSuppliers = await sysFun.GetDataTableOfAllCS(conn, 2);

                    #endregion

                    // All inserts for the file, including new categories, share this one
                    // transaction, so a failure at any row leaves the database unchanged.
                    using (tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // Rows before 9 are never read as supplier data.
                            i = 9;
                            #region 判断是否是有效行

                            while (i <= rowCount)
                            {
                                // Despite its name, blnEmpty becomes true as soon as any of
                                // columns 1 to 12 holds a value with a non-empty string form, and
                                // only such rows are processed.
                                blnEmpty = false;

                                #region 判断有无非空的单元格

                                for (j = 1; j <= colCount; j++)
                                {
                                    if ((oRange.Cells[i, j] as Range).Value2 != null && (oRange.Cells[i, j] as Range).Value2.ToString().Length > 0)
                                    {
                                        blnEmpty = true;
                                        break;
                                    }
                                }

                                #endregion

                                #region blnEmpty 有效行

                                if (blnEmpty)
                                {
                                    #region 供应商编号

                                    string strCode;
                                    // A row that has other values but no code in column 1 aborts
                                    // the import. It is not skipped.
                                    if ((oRange.Cells[i, 1] as Range).Value2 == null || (oRange.Cells[i, 1] as Range).Value2.ToString().Length <= 0)
                                    {
                                        MessageBox.Show(gFun.ReadTextFromLanguage("10635") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                        goto FuncExit;
                                    }
                                    strCode = (oRange.Cells[i, 1] as Range).Value2.ToString();

                                    // The code length is compared with
                                    // INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT, and a longer code
                                    // aborts the import with a message naming the row.
                                    if (strCode.Length > INDEX_CUSTOM_PRICE3_LU_GOODS_IMPORT)
                                    {
                                        MessageBox.Show(gFun.ReadTextFromLanguage("10634") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                        goto FuncExit;
                                    }

                                    #endregion

                                    #region 供应商名字 2017-02-16

                                    string strSupplierName;
                                    if ((oRange.Cells[i, 2] as Range).Value2 == null || (oRange.Cells[i, 2] as Range).Value2.ToString().Length <= 0)
                                    {
                                        MessageBox.Show(gFun.ReadTextFromLanguage("30105") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                        goto FuncExit;
                                    }
                                    strSupplierName = (oRange.Cells[i, 2] as Range).Value2.ToString();

                                    // Names longer than 100 characters abort the import rather
                                    // than being truncated.
                                    if (strSupplierName.Length > 100)
                                    {
                                        MessageBox.Show(gFun.ReadTextFromLanguage("10923") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                        goto FuncExit;
                                    }

                                    #endregion

                                    #region 是否已经存在该编码及名称

                                    // A code or name that matches an existing or already imported
                                    // supplier jumps to EndFor. The row is neither saved nor
                                    // counted, and no progress update is made for it.
                                    if (sysFun.ExistCSCodeOrName(dtblOldSuppliers, strCode, strSupplierName)) goto EndFor;

                                    #endregion

                                    #region 货币代码

                                    if (gVar.SysPara.EnableMCurrencyPurchase)
                                    {
                                        string strCurrencyCode;

                                        #region 货币代码不能为空 2017-03-28

                                        // With multi-currency on, column 3 must hold a currency
                                        // code.
                                        if ((oRange.Cells[i, 3] as Range).Value2 == null || (oRange.Cells[i, 3] as Range).Value2.ToString().Length <= 0)
                                        {
                                            MessageBox.Show(gFun.ReadTextFromLanguage("11399") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                            goto FuncExit;
                                        }

                                        strCurrencyCode = (oRange.Cells[i, 3] as Range).Value2.ToString();
                                        // The code is upper-cased before validation, so "usd" in
                                        // the sheet is looked up and compared as "USD".
                                        strCurrencyCode = strCurrencyCode.ToUpper();
                                        if (!CurrencyClass.IsValidCurrencyCodeInDataTable(dtblAllCurrencyCode, strCurrencyCode))
                                        {
                                            MessageBox.Show(gFun.ReadTextFromLanguage("11400") + "\n" + strCurrencyCode + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                            goto FuncExit;
                                        }
                                        intCurrencyID = CurrencyClass.GetCurrencyIDFromDataTable(dtblAllCurrencyCode, strCurrencyCode);
                                        #endregion

                                        #region 汇率

                                        // The primary currency always gets a rate of 1, and any
                                        // value in column 5 is ignored for it.
                                        if (strCurrencyCode.Equals(gVar.PrimaryCurrency.CurrencyCode))
                                        {
                                            decExRate = decimal.One;
                                        }
                                        else
                                        {
                                            string strExRate = null;
                                            // For other currencies, column 5 must be present, must
                                            // pass gFun.IsDecimal and must not be zero. For
                                            // example, "0.5" is stored as 0.5, while "0" aborts
                                            // the import.
                                            if ((oRange.Cells[i, 5] as Range).Value2 != null)
                                            {
                                                strExRate = (oRange.Cells[i, 5] as Range).Value2.ToString();
                                            }
                                            if (strExRate == null || strExRate.Length <= 0)
                                            {
                                                MessageBox.Show(gFun.ReadTextFromLanguage("11403") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                                goto FuncExit;
                                            }
                                            if (!gFun.IsDecimal(strExRate))
                                            {
                                                MessageBox.Show(gFun.ReadTextFromLanguage("11404") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                                goto FuncExit;
                                            }

                                            decExRate = decimal.Parse(strExRate);
                                            if (decExRate == 0)
                                            {
                                                MessageBox.Show(gFun.ReadTextFromLanguage("11383") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                                goto FuncExit;
                                            }
                                        }

                                        #endregion
                                    }
                                    else
                                    {
                                        // With multi-currency off, column 3 and column 5 are not
                                        // read at all, and every supplier gets the primary
                                        // currency at rate 1.
                                        intCurrencyID = gVar.PrimaryCurrency.CurrencyID;
                                        decExRate = decimal.One;
                                    }

                                    #endregion

                                    #region 欠款

                                    string strInitialDue;

                                    // An empty column 4 becomes "0". The value stays a string and
                                    // is passed to SaveSupplier as is, after the decimal check.
                                    if ((oRange.Cells[i, 4] as Range).Value2 != null)
                                    {
                                        strInitialDue = (oRange.Cells[i, 4] as Range).Value2.ToString();
                                    }
                                    else
                                    {
                                        strInitialDue = "0";
                                    }

                                    if (!gFun.IsDecimal(strInitialDue))
                                    {
                                        MessageBox.Show(gFun.ReadTextFromLanguage("30107") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString() + ")");
                                        goto FuncExit;
                                    }

                                    #endregion
                                    #region 联系人

                                    string strContact;

                                    // Optional text columns (9 contact, 10 tel, 14 address, 8
                                    // description, 12 email, 11 fax, 13 address remark) become
                                    // null when the cell is empty.
                                    if ((oRange.Cells[i, 9] as Range).Value2 != null)
                                    {
                                        strContact = (oRange.Cells[i, 9] as Range).Value2.ToString();
                                    }
                                    else
                                    {
                                        strContact = null;
                                    }

                                    #endregion

                                    #region 电话

                                    string strTel;

                                    if ((oRange.Cells[i, 10] as Range).Value2 != null)
                                    {
                                        strTel = (oRange.Cells[i, 10] as Range).Value2.ToString();
                                    }
                                    else
                                    {
                                        strTel = null;
                                    }

                                    #endregion

                                    #region 地址

                                    string strAddr;

                                    if ((oRange.Cells[i, 14] as Range).Value2 != null)
                                    {
                                        strAddr = (oRange.Cells[i, 14] as Range).Value2.ToString();
                                    }
                                    else
                                    {
                                        strAddr = null;
                                    }

                                    #endregion

                                    #region 种类 2017-02-16

                                    string strCategory;

                                    if ((oRange.Cells[i, 6] as Range).Value2 != null)
                                    {
                                        strCategory = (oRange.Cells[i, 6] as Range).Value2.ToString();
                                    }
                                    else
                                    {
                                        strCategory = null;
                                    }

                                    // A category name present in column 6 is resolved to an ID
                                    // within the transaction. An empty category name is stored as
                                    // "-1".
                                    if (strCategory != null && strCategory.Length > 0)
                                    {
                                        #region 读取供应商分类ID 2017-02-16

                                        strCategoryID = await PurchaseClass.GetSupplierCategoryID(strCategory, tran);
                                        if (strCategoryID == null)
                                        {
                                            #region 供应商分类信息不存在，先插入该记录

                                            // An unknown category is inserted for the current
                                            // owner and then read back by name. Because this runs
                                            // on the same transaction, it is rolled back with
                                            // everything else on failure.
                                            if (await MySqlUtil.ExecuteNonQueryAsync(
                                                "INSERT INTO supplier_category(category_name, owner_id) VALUES (@category_name, @owner_id)", tran, null,
                                                new MySqlParameter[] { new MySqlParameter("@category_name", strCategory), new MySqlParameter("@owner_id", gVar.gstrOwnerID) }) <= 0)
                                                goto FuncExit;

                                            strCategoryID = await PurchaseClass.GetSupplierCategoryID(strCategory, tran);
                                            #endregion
                                        }
                                        #endregion
                                    }
                                    else
                                    {
                                        #region 2017-05-22 供应商的分类为空 需要保存为 -1

                                        strCategoryID = "-1";
                                        #endregion
                                    }

                                    #endregion

                                    #region 备注 2017-06-14

                                    string strDesc;

                                    if ((oRange.Cells[i, 8] as Range).Value2 != null)
                                    {
                                        strDesc = (oRange.Cells[i, 8] as Range).Value2.ToString();
                                    }
                                    else
                                    {
                                        strDesc = null;
                                    }

                                    #endregion

                                    #region 邮箱 2017-06-15

                                    string strEmail;

                                    if ((oRange.Cells[i, 12] as Range).Value2 != null)
                                    {
                                        strEmail = (oRange.Cells[i, 12] as Range).Value2.ToString();
                                    }
                                    else
                                    {
                                        strEmail = null;
                                    }

                                    #endregion

                                    #region 传真 2017-06-15

                                    string strFax;

                                    if ((oRange.Cells[i, 11] as Range).Value2 != null)
                                    {
                                        strFax = (oRange.Cells[i, 11] as Range).Value2.ToString();
                                    }
                                    else
                                    {
                                        strFax = null;
                                    }

                                    #endregion

                                    #region 地址备注 2017-06-15

                                    string strAddrRemark;

                                    if ((oRange.Cells[i, 13] as Range).Value2 != null)
                                    {
                                        strAddrRemark = (oRange.Cells[i, 13] as Range).Value2.ToString();
                                    }
                                    else
                                    {
                                        strAddrRemark = null;
                                    }

                                    #endregion

                                    #region 结算方式  paymentterms id 2017-06-05

                                    string strPaymentTermsID;

                                    // A payment-terms value in column 7 is resolved through
                                    // GetPaymentTermsID within the transaction. An empty cell
                                    // becomes "-1".
                                    if ((oRange.Cells[i, 7] as Range).Value2 != null)
                                    {
                                        strPaymentTermsID = await sysFun.GetPaymentTermsID((oRange.Cells[i, 7] as Range).Value2.ToString(), tran);
                                    }
                                    else
                                    {
                                        strPaymentTermsID = "-1";
                                    }
                                    #endregion

                                    #region 如果需要取消导入，返回。

                                    // The cancel flag is checked once per data row, just before
                                    // the supplier is saved. Jumping to FuncExit with
                                    // blnSuccessful still false rolls back rows already inserted
                                    // from this file.
                                    if (gVar.gblnNeedToCancelImportSupplier) goto FuncExit;

                                    #endregion

                                    #region 保存 供应商信息 2017-03-29

                                    // A result of zero or less from SaveSupplier abandons the
                                    // whole import.
                                    if (await PurchaseClass.SaveSupplier(tran,
                                        1, strCode, strSupplierName, strCategoryID, strDesc, strInitialDue, null, strPaymentTermsID, "0", intCurrencyID, decExRate) <= 0)
                                        goto FuncExit;

                                    #endregion

                                    #region 读取最新的供应商编号2017-02-16

                                    string strCorpID;
                                    // The new supplier's ID is read straight after SaveSupplier on
                                    // the same transaction. An empty result aborts the import.
                                    strCorpID = await MySqlUtil.GetLastInsertIdAsync(tran);
                                    if (strCorpID.Length == 0)
                                    {
                                        MessageBox.Show(gFun.ReadTextFromLanguage("30108") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                        goto FuncExit;
                                    }

                                    // The address record is written only when at least one of
                                    // contact, tel, fax, email or address remark is non-null. A
                                    // zero or negative result aborts the import.
                                    if (strContact != null || strTel != null || strFax != null || strEmail != null
                                                || strAddrRemark != null)
                                    {
                                        if (await SaveCustomerSupplierAddr(tran, strCorpID, strContact, strTel, strFax, strEmail, strAddr, strAddrRemark) <= 0)
                                        {
                                            goto FuncExit;
                                        }
                                    }

                                    #endregion

                                    // The row is added to the duplicate table only after its
                                    // supplier and address saves have succeeded.
                                    dtblOldSuppliers.Rows.Add(strCode, strSupplierName);
                                    intSucceedRow++;
                                    #region update progress bar

                                    if (oImportWindow != null)
                                    {
                                        // Progress is (i - 3) / (rowCount - 3) * 100. For example,
                                        // with rowCount 20, row 9 gives 6 / 17 * 100, about 35.3.
                                        double dblPercentage = i - 3;
                                        if (rowCount - 3 > 0)
                                        {
                                            dblPercentage = dblPercentage / Convert.ToDouble(rowCount - 3) * 100;
                                        }
                                        else
                                        {
                                            dblPercentage = 100;
                                        }
                                        oImportWindow.ShowProgressBar(dblPercentage);
                                    }
                                    #endregion
                                }

                                #endregion

                            EndFor:
                                i++;
                            }

                            #endregion
                            // This line is reached only when the loop finishes; every goto
                            // FuncExit arrives with blnSuccessful still false.
                            blnSuccessful = true;
                        FuncExit:
                            #region commit

                            if (blnSuccessful)
                                await tran.CommitAsync();
                            else
                                await tran.RollbackAsync();

                            #endregion
                        }
                        catch
                        {
                            // An exception from any step rolls back and is rethrown to the outer
                            // catch, which shows the message and leaves the result false.
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }

                if (blnSuccessful)
                {
                    #region make progress bar 100%
                    // After a commit, the bar is set to 100 and the user is told how many rows
                    // were inserted.
                    oImportWindow.ShowProgressBar(100);
                    #endregion
                    MessageBox.Show(gFun.ReadTextFromLanguage("30109") + "(" + gFun.ReadTextFromLanguage("10065") + intSucceedRow.ToString() + ")");
                }
            }
            catch (Exception eErr)
            {
                MessageBox.Show(eErr.Message);
            }
            finally
            {
                #region release com resource
                // COM objects are released from the innermost to the outermost. The workbook is
                // closed before it is released, and the Excel process is ended last through
                // KillProcess.
                if (oRange != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(oRange);
                    oRange = null;
                }
                if (oSheet != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(oSheet);
                    oSheet = null;
                }
                if (oWorkbook != null)
                {
                    oWorkbook.Close(missing, missing, missing);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(oWorkbook);
                    oWorkbook = null;
                }
                if (oExlApp != null)
                {
                    KillProcess(oExlApp); //关闭Excel 进程  
                    oExlApp = null;
                }
                #endregion
            }

            // False on a failed version check, a validation failure, a user cancel, a failed save
            // or an exception. True only after a commit.
            return blnSuccessful;
        }
        #endregion

        #endregion

    }
}
