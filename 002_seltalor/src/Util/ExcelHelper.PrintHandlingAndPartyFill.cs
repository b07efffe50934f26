using Microsoft.Office.Interop.Excel;
using MySqlConnector;
using System;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

namespace seltalor.Util
{
    /// <summary>
    /// This is the helper for Excel class
    /// </summary>
    partial class ExcelHelper
    {
        /// <summary>
        /// 打印收付款
        /// </summary>
        /// <param name="msgId">The ID of print message</param>
        /// <param name="intPrintType">print type,1=Auto Print,2=Print Preview,3=leave Excel open only</param>
        /// <param name="oPayment">收付款对象</param>
        /// <param name="moCSCurreny">The currency object from hidden money field</param>
        /// <returns>Print successful or not</returns>
        public static async Task<bool> PrintPayment(int msgId, int intPrintType, PaymentClass oPayment, CurrencyClass moCSCurreny)
        {
            //Initial variable
            bool result = false;
            string strPrinterName = "";
            // Every exception ends in a message box and a false result, so callers see only the
            // returned flag.
            try
            {
                //Get printer name from setting
                strPrinterName = gFun.GetPrinterNameFromSetting(msgId);
                //打开Excel进行打印
                result = await ExcelHelper.HandlePrint(msgId, intPrintType, oPayment, moCSCurreny);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            //Function finished
            return result;
        }

        /// <summary>
        /// Close Excel
        /// </summary>
        /// <param name="oExcel">The Excel object</param>
        /// <param name="oWorkbook">The work book</param>
        /// <param name="oSheet">The sheet</param>
        public static void KillExcel(Microsoft.Office.Interop.Excel.Application oExcel, Microsoft.Office.Interop.Excel.Workbook oWorkbook, Microsoft.Office.Interop.Excel.Worksheet oSheet)
        {
            // Any exception skips the remaining steps, so a failed Close also leaves the sheet and
            // Excel unreleased.
            try
            {
                //Close excel
                if (oWorkbook != null)
                {
                    // Closing with SaveChanges false leaves the template file on disk unchanged.
                    oWorkbook.Close(false, Type.Missing, Type.Missing);
                    // The workbook is closed before its reference is released, and before the
                    // sheet it contains is released.
                    Marshal.FinalReleaseComObject(oWorkbook);
                }
                if (oSheet != null)
                {
                    Marshal.ReleaseComObject(oSheet);
                    // Setting the parameter to null clears only this local copy; the caller's
                    // reference is unchanged.
                    oSheet = null;
                }
                if (oExcel != null)
                {
                    // Quit is asked first so Excel can shut down by itself before KillProcess
                    // runs.
                    oExcel.Quit();
                    //Kill Excel thread by force if needed
                    KillProcess(oExcel);
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Handle print action or print preview
        /// </summary>
        /// <param name="oExcel">The Excel object</param>
        /// <param name="oSheet">The sheet is to be printed</param>
        /// <param name="oWorkbook">The Excel object</param>
        /// <param name="msgId">The message id</param>
        /// <param name="intPrintType">The print type,1=Autmatic Print,2=Print preview,3=leave Excel open only</param>
        /// <param name="intCopies">number of copies for printing </param>
        /// <returns>Handle result</returns>
        private static bool HandlePrint(Microsoft.Office.Interop.Excel.Application oExcel, Microsoft.Office.Interop.Excel.Worksheet oSheet, Microsoft.Office.Interop.Excel.Workbook oWorkbook, int msgId, int intPrintType, int intCopies = 1, seltalor.Util.ExcelPerf.ExcelState state = null)
        {
            //Initial variable
            bool blnHandleResult = false;
            try
            {
                // Fast mode is ended before Excel is shown or printed, for every print type.
                seltalor.Util.ExcelPerf.ExcelPerformanceHelper.EndFastMode(oExcel, state);
                //Print Excel accordingly
                switch (intPrintType)
                {
                    case 2:
                        //Show Excel and maximize window
                        oExcel.Visible = true;
                        oExcel.WindowState = XlWindowState.xlMaximized;
                        // Excel is brought to the front so the preview is not hidden behind the
                        // calling window.
                        SetForegroundWindow(new IntPtr(oExcel.Hwnd));
                        oExcel.ActiveWindow.Activate();
                        //Show print preview
                        oSheet.PrintPreview();
                        //Finished data exporting,set mouse to default
                        System.Windows.Input.Mouse.OverrideCursor = null;
                        // The cursor is reset only after PrintPreview returns.
                        break;
                    // The printer is read from the active_printer section under the msgId key; an
                    // empty name stops printing and returns false.
                    case 1:
                        //Check printer name
                        string strPrinterName = gVar.giniLocal.ReadString("active_printer", msgId.ToString(), "");
                        //Print without preview,print all pages
                        if (strPrinterName.Length > 0)
                        {
                            //Print with chosen printer
                            oWorkbook.PrintOut(Type.Missing, Type.Missing, intCopies/*number of copies for printing*/, Type.Missing, strPrinterName, Type.Missing, Type.Missing, Type.Missing);
                        }
                        else
                            //If printer not found
                            if (strPrinterName.Length <= 0)
                        {
                            //No printer selected,show message
                            MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                            // This returns directly, so blnHandleResult is not used for the
                            // missing-printer case.
                            return false;
                        }
                        break;
                    // Unlike print preview, Excel is not forced to the foreground here.
                    case 3:
                        //Show Excel and maximize window
                        oExcel.Visible = true;
                        oExcel.WindowState = XlWindowState.xlMaximized;
                        oExcel.ActiveWindow.Activate();
                        // Any other intPrintType does nothing and still counts as success.
                        break;
                }
                //Process is OK
                blnHandleResult = true;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            //Return value
            return blnHandleResult;
        }

        /// <summary>
        /// To set page break on every group of data
        /// </summary>
        /// <param name="oSheet">The page to be set</param>
        /// <param name="intFromRow">The first row of data,beginning of first page</param>
        /// <param name="intToRow">The last row of data,end of last page,don't need break here</param>
        /// <param name="intIsFixRows">Should it fix rows or not,1=yes</param>
        /// <param name="intNumberOfRows">The number of rows to be fix,greter than 0</param>
        private static void PageBreak(Microsoft.Office.Interop.Excel.Worksheet oSheet, int intFromRow, int intToRow, int intIsFixRows, int intNumberOfRows)
        {
            // An exception from HPageBreaks.Add shows a message and stops adding the remaining
            // breaks.
            try
            {
                //Page break
                if ((intIsFixRows == 1) && (intNumberOfRows > 0))
                {
                    for (int i = intFromRow; i <= intToRow; i++)
                    {
                        // Worked example: intFromRow=5, intToRow=12, intNumberOfRows=3 puts breaks
                        // above rows 8 and 11, giving pages 5-7, 8-10 and 11-12. The i < intToRow
                        // test stops a break after the last row when a group ends exactly on
                        // intToRow.
                        if ((((i - intFromRow) + 1) % intNumberOfRows == 0) && (i < intToRow))
                        {
                            // HPageBreaks.Add places the break above the given cell, so row i+1
                            // starts the new page.
                            oSheet.HPageBreaks.Add(oSheet.get_Range("A" + (i + 1).ToString()));
                        }
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Get status of IsAutoFitRowHeight from memory
        /// </summary>
        /// <param name="msgId">The ID of print method</param>
        /// <returns>Should it Auto fit row height,true is Yes</returns>
        private static bool IsAutoFitRowHeight(int msgId)
        {
            // Auto fit stays on when no parameter set matches msgId or the lookup fails.
            bool isAutoFitRowHeight = true;
            try
            {
                //Search specific parameters
                for (int i = 0; i < gVar.gcolPrintParas.Count; i++)
                {
                    if (gVar.gcolPrintParas[i].MsgID == msgId)
                    {
                        // The first entry with this msgId decides; only the value 1 turns auto fit
                        // on.
                        isAutoFitRowHeight = (gVar.gcolPrintParas[i].IsAutoFitRowHeight == 1);
                        break;
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            return isAutoFitRowHeight;
        }

        /// <summary>
        /// 修正旧版软件客户端打印设置中打印机没有设置的问题
        /// </summary>
        /// <param name="msgId">The message ID</param>
        /// <param name="strPrinterName">打印机名称</param>
        /// <returns>Printer name</returns>
        public static String FixOldVersionPrinterName(int msgId, String strPrinterName)
        {
            try
            {
                //Check messge id
                if (strPrinterName.Length <= 0)
                {
                    // Only msgId 10 and INDEX_CUSTOM_PRICE1_GOODS_IMPORT get a fallback; for any
                    // other id the empty name is returned unchanged.
                    switch (msgId)
                    {
                        //送货单
                        case 10:
                            //Try to load delivery note printer and save it
                            strPrinterName = gVar.giniLocal.ReadString("active_printer", "sb", "");
                            //Check printer name
                            if (strPrinterName.Length > 0)
                            {
                                // The found name is saved under the msgId key, the same key
                                // HandlePrint reads for automatic printing, so the fallback is
                                // needed only once.
                                gVar.giniLocal.WriteString("active_printer", msgId.ToString(), strPrinterName);
                            }
                            break;
                        case INDEX_CUSTOM_PRICE1_GOODS_IMPORT:
                            //Try to load invoice printer and save it
                            strPrinterName = gVar.giniLocal.ReadString("active_printer", "invoice", "");
                            //If still can't find,then try other invoice
                            if (strPrinterName.Length <= 0)
                            {
                                // Used only when the invoice entry is empty as well.
                                strPrinterName = gVar.giniLocal.ReadString("active_printer", "sb", "");
                            }
                            //Check printer name
                            if (strPrinterName.Length > 0)
                            {
                                gVar.giniLocal.WriteString("active_printer", msgId.ToString(), strPrinterName);
                            }
                            break;
                    }
                    

                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            // This may still be empty when no fallback entry exists.
            return strPrinterName;
        }

        /// <summary>
        /// Set company information to replace strings inside templates
        /// </summary>
        /// <param name="oSheet">The sheet to be set</param>
        /// <param name="blnNeedReplaceBankAccount">The field need replace bank account</param>
        private static async Task SetCompanyOnExcel(Microsoft.Office.Interop.Excel.Worksheet oSheet, bool blnNeedReplaceBankAccount = false)
        {
            try
            {
                //Initial public variable
                if(gVar.gMyCompany == null)
                {
                    // Company details are loaded once and kept in gVar.gMyCompany for later calls.
                    await sysFun.LoadCompanyInfo();
                }
                //公司名称
                RepalceAllStrOnExcel(oSheet, FIELD_COMPANY_NAME, gVar.gMyCompany.CompanyName, true);
                //公司地址
                RepalceAllStrOnExcel(oSheet, FIELD_COMPANY_ADDRESS, gVar.gMyCompany.Address, true);
                //公司联系电话
                RepalceAllStrOnExcel(oSheet, FIELD_COMPANY_MOBILE, gVar.gMyCompany.Mobile, true);
                //公司电话
                RepalceAllStrOnExcel(oSheet, FIELD_COMPANY_TEL, gVar.gMyCompany.Tel, true);
                //公司传真
                RepalceAllStrOnExcel(oSheet, FIELD_COMPANY_FAX, gVar.gMyCompany.Fax, true);
                //邮箱
                RepalceAllStrOnExcel(oSheet, FIELD_COMPANY_EMAIL, gVar.gMyCompany.Email, true); 
                //银行账户
                if (blnNeedReplaceBankAccount)
                {
                    // Without blnNeedReplaceBankAccount the bank account placeholder stays in the
                    // sheet.
                    RepalceAllStrOnExcel(oSheet, FIELD_COMPANY_BANK_ACCOUNT, gVar.gMyCompany.CompanyBankAccount, true);
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Set supplier on excel
        /// </summary>
        /// <param name="oSheet">The sheet is to be set</param>
        /// <param name="strSupplierID">The ID of supplier</param>
        /// <param name="blnShowPaymentTerms">Does it need to replace payment terms</param>
        private static async void SetSupplierOnExcel(Microsoft.Office.Interop.Excel.Worksheet oSheet, string strSupplierID, bool blnShowPaymentTerms = false)
        {
            //供应商资料
            string sql = "select customer_supplier.cs_name" + ",customer_supplier.cs_code" + ",payment_terms.note as payment_terms_note" + ", customer_supplier_addr.address" + ",customer_supplier_addr.contact" + ",customer_supplier_addr.mobile" + ",customer_supplier_addr.tel" + ",customer_supplier_addr.fax" + ",customer_supplier_addr.is_default " + " from customer_supplier " + " left join payment_terms on payment_terms.row_id=customer_supplier.payment_terms_id " + " left join customer_supplier_addr on customer_supplier_addr.customer_supplier_id=customer_supplier.row_id " + " where customer_supplier.owner_id=" + gVar.gstrOwnerID + " and customer_supplier.row_id=@cs_id" + " order by customer_supplier_addr.is_default desc " + "  limit 0,1";
            try
            {
                // This method is async void, so the caller resumes at the first await and cannot
                // wait for the replacements or see their exceptions.
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        // MySqlConnector counts CommandTimeout in seconds.
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@cs_id", strSupplierID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            // Sorting by is_default desc with limit 0,1 picks the default address,
                            // or any one address if none is marked. With the left joins a supplier
                            // without an address still returns a row; the empty columns come back
                            // as DBNull, whose ToString gives an empty string.
                            if (await dr.ReadAsync())
                            {
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_SUPPLIER_NAME, dr["cs_name"].ToString(), true);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_SUPPLIER_CODE, dr["cs_code"].ToString(), true);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_SUPPLIER_ADDRESS, dr["address"].ToString(), false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_SUPPLIER_CONTACT, dr["contact"].ToString(), false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_SUPPLIER_MOBILE, dr["mobile"].ToString(), false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_SUPPLIER_TEL, dr["tel"].ToString(), false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_SUPPLIER_FAX, dr["fax"].ToString(), false);
                                // When blnShowPaymentTerms is false the payment terms placeholder
                                // is left in the sheet as it is.
                                if (blnShowPaymentTerms)
                                {
                                    RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_PAYMENT_TERMS, dr["payment_terms_note"].ToString(), true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        
        /// <summary>
        /// Set supplier address on excel
        /// </summary>
        /// <param name="oSheet">The sheet is to be set</param>
        /// <param name="strSupplierID">The ID of supplier</param>
        private static async void SetSupplierAddrOnExcel(Microsoft.Office.Interop.Excel.Worksheet oSheet, string strSupplierID)
        {
            //供应商资料
            string sql = "select * from customer_supplier_addr " + " where customer_supplier_id=@cs_id" + " order by is_default desc" + " limit 0,1";
            try
            {
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        // MySqlConnector counts CommandTimeout in seconds.
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@cs_id", strSupplierID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            // Unlike SetSupplierOnExcel, a missing row still clears these
                            // placeholders with empty strings, so no template markers stay on the
                            // page.
                            if (await dr.ReadAsync())
                            {
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_SUPPLIER_CONTACT, dr["contact"].ToString(), false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_SUPPLIER_MOBILE, dr["mobile"].ToString(), false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_SUPPLIER_TEL, dr["tel"].ToString(), false);
                            }
                            else
                            {
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_SUPPLIER_CONTACT, "", false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_SUPPLIER_MOBILE, "", false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_SUPPLIER_TEL, "", false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Set customer on excel
        /// </summary>
        /// <param name="oSheet">The sheet is to be set</param>
        /// <param name="strCustomerID">The ID of customer</param>
        /// <param name="blnShowPaymentTerms">Does it need to replace payment terms</param>
        private static async void SetDefaultCustomerOnExcel(Microsoft.Office.Interop.Excel.Worksheet oSheet, string strCustomerID, bool blnShowPaymentTerms = false)
        {
            //客户资料
            string sql = "select customer_supplier.cs_name " + ",customer_supplier.cs_code " + ",payment_terms.note as payment_terms_note " + " , customer_supplier_contact.* " + " from customer_supplier " + "  left join customer_supplier_contact on customer_supplier_contact.customer_supplier_id=customer_supplier.row_id " + " left join payment_terms on payment_terms.row_id=customer_supplier.payment_terms_id " + " where customer_supplier.owner_id=" + gVar.gstrOwnerID + " and customer_supplier.row_id=@cs_id" + " order by customer_supplier_contact.is_default desc " + " limit 0,1";
            try
            {
                // Async void like SetSupplierOnExcel: the caller carries on before these fields
                // are filled.
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        // MySqlConnector counts CommandTimeout in seconds.
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@cs_id", strCustomerID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_CUSTOMER_NAME, dr["cs_name"].ToString(), true);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_CUSTOMER_CODE, dr["cs_code"].ToString(), true);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_CUSTOMER_CONTACT, dr["contact"].ToString(), false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_CUSTOMER_ATTN, dr["contact"].ToString(), false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_CUSTOMER_MOBILE, dr["tel"].ToString(), false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_CUSTOMER_TEL, dr["tel"].ToString(), false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_CUSTOMER_FAX, dr["fax"].ToString(), false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_CUSTOMER_EMAIL, dr["email"].ToString(), false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_CUSTOMER_REMARK, dr["remark"].ToString(), false);
                                if (blnShowPaymentTerms)
                                {
                                    RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_PAYMENT_TERMS, dr["payment_terms_note"].ToString(), false);
                                }
                            }
                            else
                            {
                                // When the customer is not found only the contact fields are
                                // cleared; the name and code placeholders stay in the sheet.
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_CUSTOMER_CONTACT, "", false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_CUSTOMER_ATTN, "", false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_CUSTOMER_MOBILE, "", false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_CUSTOMER_TEL, "", false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_CUSTOMER_FAX, "", false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_CUSTOMER_EMAIL, "", false);
                                RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_CUSTOMER_REMARK, "", false);
                                if (blnShowPaymentTerms)
                                {
                                    RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_PAYMENT_TERMS, "", false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }

        }

        /// <summary>
        /// Try to find default customer contact information
        /// </summary>
        /// <param name="strCustomerID">The customer ID</param>
        /// <returns>Customer default contact information</returns>
        private static async Task<System.Data.DataTable> GetDataTableOfDefaultCustomerContact(string strCustomerID)
        {
            //Initial variable
            var dtblRows = default(System.Data.DataTable);
            //Create sql
            string strSQL = "select *  from customer_supplier_contact " + "  where owner_id=" + gVar.gstrOwnerID + " and customer_supplier_id=@cs_id" + " order by is_default desc " + " limit 0,1";
            // On failure the message is shown and null is returned, because dtblRows starts as
            // default(DataTable); callers must check for null. On success the table holds at most
            // one row, the default contact first.
            try
            {
                //Load data by SQL
                dtblRows = await MySqlUtil.GetDataTableAsync(strSQL, null, null, new MySqlParameter("@cs_id", strCustomerID));
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            //Function finished
            return dtblRows;
        }

        /// <summary>
        /// Try to get customer default address based on customer id
        /// </summary>
        /// <param name="intMsg">The id of process message</param>
        /// <param name="strCSID">The id of customer or supplier</param>
        /// <returns>customer detail address</returns>
        private static async Task<System.Data.DataTable> GetDataTableOfDefaultCSAddress(int intMsg, string strCSID)
        {
            //Initial variable
            var dtblRows = default(System.Data.DataTable);
            //Create sql
            string strSQL = "select *  from customer_supplier_addr " + "  where owner_id=" + gVar.gstrOwnerID + " and customer_supplier_id=@cs_id" + " order by is_default desc " + " limit 0,1";
            // On failure null is returned, as dtblRows starts as default(DataTable). On success
            // the table holds at most one row, the default address first.
            try
            {
                //Load data by SQL
                dtblRows = await MySqlUtil.GetDataTableAsync(strSQL, null, null, new MySqlParameter("@cs_id", strCSID));
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            //Function finished
            return dtblRows;
        }
    }
}
