/*
 * Builds the data behind two Excel reports for customers (receivable) and suppliers (payable). The
 * monthly path first checks that the statement worksheet holds the January field for its side. It
 * then queries MySQL for the year of the statement's DateFrom and stores twelve formatted month
 * balances in the StatementClass, which the caller reads after awaiting the task.
 * GetFieldNameOfArApMonthly maps a month number and side to the matching template field name. The
 * export path copies a template workbook to a path the user picks, writes the summary rows in one
 * block from row 7, adds a totals row, saves, and leaves Excel open; both paths report errors only
 * by message box.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using MySqlConnector;

using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        #region Monthly Formatted Statement
        private static MySqlParameter[] GetCsOwnerParameters(string strCSID)
        {
            return new MySqlParameter[]
            {
                new MySqlParameter("@cs_id", strCSID),
                new MySqlParameter("@owner_id", gVar.gstrOwnerID)
            };
        }
        /// <summary>
        /// Fills oStatmentInfo.arrayMonthlyDue with 12 cells, one per month of the year of
        /// DateFrom. Each cell is that month's invoiced total minus its receipts (customer) or
        /// payments (supplier), or "-" when the month shows no business. Callers await the returned
        /// task before reading the array, and errors surface only as a message box.
        /// </summary>
        public static async System.Threading.Tasks.Task GetMonthlyArAp(Excel.Worksheet oSheet, int msgId, StatementClass oStatmentInfo)
        {
            try
            {
                bool blnNeverBiz = false;
                bool blnIsCustomer;

                // Any msgId other than the customer statement is treated as a supplier statement.
                // When the sheet lacks the January field, the method returns before
                // arrayMonthlyDue is touched, so the caller sees whatever the array held before
                // (for example null).
                if (msgId == (int)MsgId.CustomerStatement)
                {
                    blnIsCustomer = true;
                    if (!FoundStrOnExcel(oSheet, FIELD_AR_OF_JAN))
                    {
                        return;
                    }
                }
                else
                {
                    blnIsCustomer = false;
                    if (!FoundStrOnExcel(oSheet, FIELD_AP_OF_JAN))
                    {
                        return;
                    }
                }


                //This is for encode month field string value to Excel Template
                string strCSID = oStatmentInfo.CSID;
                DateTime dateFrom = gFun.StrToDate(oStatmentInfo.DateFrom);

                // Only the year of DateFrom matters below; it is padded to four digits, e.g. 2024
                // gives "2024", which is later glued into date strings such as "2024-03-01".
                string strYearOfStatement = String.Format("{0:D4}", dateFrom.Year);

                string strMonthOfStatement = String.Format("{0:D2}", dateFrom.Month);
                string strMonthOfNow = String.Format("{0:D2}", DateTime.Now.Month);

                // Stored on the statement object so the caller has the year next to the twelve
                // monthly cells.
                oStatmentInfo.Year = strYearOfStatement;

                // Earliest valid voucher date in money_io for this party and owner. MIN over no
                // rows yields NULL, which arrives here as null or an empty string and is treated
                // as "never had business".
                string strSql = @"select DATE_FORMAT(min(voucher_date),'%Y-%m-%d') from money_io where is_valid=1 and customer_supplier_id=@cs_id and owner_id=@owner_id";
                string strMinDateOfBiz = await MySqlUtil.GetSingleValueAsync(strSql, null, null, GetCsOwnerParameters(strCSID));

                DateTime dateMinDateOfBiz;

                // The 1900-01-01 placeholder only gives dateMinDateOfBiz a value; while
                // blnNeverBiz stays true, every month becomes "-" and the date is never compared.
                if (strMinDateOfBiz == null || strMinDateOfBiz.Length<=0)
                { //// There is no any business on this AR/AP customer/supplier
                    blnNeverBiz = true;
                    dateMinDateOfBiz = gFun.StrToDate("1900-01-01");
                }
                else
                {
                    blnNeverBiz = false;
                    dateMinDateOfBiz = gFun.StrToDate(strMinDateOfBiz);
                }

                // Also use debt/ credit notes minimum date to compare with MOI(money_io) due to never purchase/ return items
                strSql = @"select  DATE_FORMAT(min(account_period),'%Y-%m-%d') from ";
                // A second lookup takes the earliest account_period from receipts (customer) or
                // payment bills (supplier). This gives a start date to a party that only has
                // receipts or payments and no money_io rows.
                if (blnIsCustomer)
                {
                    strSql += @" receipt where customer_id=@cs_id";
                }
                else
                {
                    strSql += @" payment_bill where supplier_id=@cs_id";

                }
                strSql += @" and owner_id=@owner_id";
                string strMinDateOfNote = await MySqlUtil.GetSingleValueAsync(strSql, null, null, GetCsOwnerParameters(strCSID));
                // Merge rule: when both dates exist, the earlier one wins. When only the
                // receipt/payment date exists, it becomes the start and clears blnNeverBiz.
                // Example: money_io gives 2024-05-10 and receipts give 2024-03-01, so the start
                // becomes 2024-03-01.
                if (strMinDateOfNote != null && strMinDateOfNote.Length > 0)
                {
                    if (strMinDateOfBiz != null && strMinDateOfBiz.Length > 0)
                    {
                        if (gFun.StrToDate(strMinDateOfNote)< gFun.StrToDate(strMinDateOfBiz))
                        {
                            strMinDateOfBiz = strMinDateOfNote;
                            dateMinDateOfBiz = gFun.StrToDate(strMinDateOfBiz);
                        }
                    }
                    else
                    {
                        blnNeverBiz = false;
                        strMinDateOfBiz = strMinDateOfNote;
                        dateMinDateOfBiz = gFun.StrToDate(strMinDateOfBiz);
                    }
                }
                // A new 12-slot array replaces any earlier one; slot intI-1 holds month intI, so
                // January is index 0.
                oStatmentInfo.arrayMonthlyDue = new string[12];

                for (int intI = 1; intI <= 12; intI++)
                {
                    string strCellValue;
                    if (blnNeverBiz==true)
                    {
                        strCellValue = "-";
                    }
                    else
                    {
                        // Each month is a half-open window from the first of the month up to, but
                        // not including, the first of the next month. For example, intI=3 in 2024
                        // gives 2024-03-01 up to 2024-04-01.
                        string strDateFrom = strYearOfStatement + "-" + String.Format("{0:D2}", intI) + "-01";
                        string strDateTo;
                        // Months before the December member of monthOfYear end on the first of the
                        // next month in the same year. Otherwise the window ends on January 1 of
                        // the following year, e.g. 2024 gives "2025-01-01".
                        if (intI < (int)(ModuleClass.monthOfYear.msgi100669_December))
                        {
                            strDateTo = strYearOfStatement + "-" + String.Format("{0:D2}", intI + 1) + "-01";
                        }
                        else
                        {
                            int nextYear = (int.Parse(strYearOfStatement) + 1);
                            strDateTo = nextYear.ToString() + "-01-01";
                        }

                        // The last day of the month is strDateTo minus one day. A month ending
                        // before the first business date shows "-". Example: with a start of
                        // 2024-03-15, February ends 2024-02-29 and shows "-", while March ends
                        // 2024-03-31 and is computed.
                        if (gFun.StrToDate(strDateTo).AddDays(-1) < dateMinDateOfBiz)
                        {
                            strCellValue = "-";
                        }
                        else
                        {
                            string strTotalDebt;
                            string strTotalPaid;
                            if (blnIsCustomer)
                            {
                                // The invoiced side sums sb.total_amount_after_discount by
                                // voucher_date inside the window. The two dates are quoted with
                                // SngQuote and concatenated into the text, while the id and owner
                                // are bound as parameters.
                                strSql = "select sum(total_amount_after_discount) as total_debt from sb where customer_id=@cs_id and owner_id=@owner_id and voucher_date>=" + gFun.SngQuote(strDateFrom) + " and voucher_date<" + gFun.SngQuote(strDateTo);
                            }
                            else
                            {
                                string field_total;
                                // The supplier's invoiced column depends on the
                                // EnabledShippingInPurchasing setting: "total" when it is on,
                                // "total_amount" otherwise.
                                if (gVar.SysPara.EnabledShippingInPurchasing == true)
                                {
                                    field_total = "total";
                                }
                                else
                                {
                                    field_total = "total_amount";
                                }
                                strSql = "select sum(" + field_total + ") as total_debt from pi  where supplier_id=@cs_id and owner_id=@owner_id and voucher_date>=" + gFun.SngQuote(strDateFrom) + " and voucher_date<" + gFun.SngQuote(strDateTo);
                            }
                            strTotalDebt = await MySqlUtil.GetSingleValueAsync(strSql, null, null, GetCsOwnerParameters(strCSID));
                            decimal decTotalDebit;

                            // An empty result (no invoices, so SUM is NULL) counts as zero.
                            // Otherwise the sum is rounded to AmountDP decimal places before it is
                            // subtracted.
                            if (strTotalDebt == null || strTotalDebt.Length <= 0)
                            {
                                decTotalDebit = 0;
                            }
                            else
                            {
                                decTotalDebit = gFun.MyRound(decimal.Parse(strTotalDebt), gVar.SysPara.AmountDP);
                            }

                            if (blnIsCustomer)
                            {
                                // Unlike the invoice query, the paid side selects rows by the YEAR
                                // and MONTH of account_period rather than a voucher_date range.
                                // The number of the month is inserted as an unpadded integer.
                                strSql = "select sum(total_amount) as total_paid from receipt where customer_id=@cs_id and YEAR(account_period)=" + strYearOfStatement + " and MONTH(account_period)=" + intI.ToString() + " and owner_id=@owner_id";
                            }
                            else
                            {
                                strSql = "select sum(total_amount) as total_paid from payment_bill where supplier_id=@cs_id and YEAR(account_period)=" + strYearOfStatement + " and MONTH(account_period)=" + intI.ToString() + " and owner_id=@owner_id";

                            }
                            strTotalPaid = await MySqlUtil.GetSingleValueAsync(strSql, null, null, GetCsOwnerParameters(strCSID));
                            decimal decTotalPaid;

                            if (strTotalPaid == null || strTotalPaid.Length <= 0)
                            {
                                decTotalPaid = 0;
                            }
                            else
                            {
                                decTotalPaid = gFun.MyRound(decimal.Parse(strTotalPaid), gVar.SysPara.AmountDP);
                            }

                            decimal decRemainTotal = decTotalDebit - decTotalPaid;

                            // Cell rule: a non-zero balance is always shown. A zero balance is
                            // shown as a formatted zero when the month had an invoice sum, or when
                            // it had only a payment sum. It shows "-" only when both queries
                            // returned nothing. Example: invoiced 500 and paid 500 gives a
                            // formatted 0; no rows on either side gives "-".
                            if (decRemainTotal!=0)
                            {         
                                strCellValue = gFun.Thousands(decRemainTotal, gVar.SysPara.AmountDP);
                            }
                            else if(strTotalDebt!= null&&strTotalDebt.Length>0)
                            {         
                                strCellValue = gFun.Thousands(decRemainTotal, gVar.SysPara.AmountDP);
                            }
                            else  ///No Debt
                            {
                                if(strTotalPaid == null||strTotalPaid.Length <= 0)   ///And No Paid
                                {
                                   strCellValue = "-";
                                }
                                else////// views paid
                                {
                                    strCellValue = gFun.Thousands(decRemainTotal, gVar.SysPara.AmountDP);
                                }
                            }
                        }
                    }
                    oStatmentInfo.arrayMonthlyDue[intI-1] = strCellValue;
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop and only shows its message. Slots not yet reached
                // stay null, and the task still completes normally for the caller.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Fills the same 12 slots from two grouped queries for the whole calendar year instead of
        /// two queries per month, then matches rows to months in memory. It has no
        /// first-business-date check and never writes "-": a month with no rows shows a formatted
        /// zero. Sums are used as read, without MyRound, before formatting. As in GetMonthlyArAp,
        /// invoices are selected by voucher_date and payments by account_period.
        /// </summary>
        public static async System.Threading.Tasks.Task GetMonthlyArApNew(Excel.Worksheet oSheet, int msgId, StatementClass oStatmentInfo)
        {
            try
            {
                bool blnIsCustomer;

                if (msgId == (int)MsgId.CustomerStatement)
                {
                    blnIsCustomer = true;
                    if (!FoundStrOnExcel(oSheet, FIELD_AR_OF_JAN))
                    {
                        return;
                    }
                }
                else
                {
                    blnIsCustomer = false;
                    if (!FoundStrOnExcel(oSheet, FIELD_AP_OF_JAN))
                    {
                        return;
                    }
                }

                //This is for encode month field string value to Excel Template
                string strCSID = oStatmentInfo.CSID;
                string strSql;
                DateTime dateFrom = gFun.StrToDate(oStatmentInfo.DateFrom);

                int intYearOfStatement = dateFrom.Year;

                oStatmentInfo.Year = String.Format("{0:D4}", dateFrom.Year);

                if (blnIsCustomer)
                {
                    // GROUP BY MONTH returns at most one row per month that had invoices, keyed 1
                    // to 12 in month_of_statement; months without invoices have no row.
                    strSql = @"select distinct MONTH(voucher_date) as month_of_statement,sum(total_amount_after_discount) as total_debt " +
                            " from sb " +
                            " where customer_id=@cs_id" +
                            " and owner_id=@owner_id" +
                            " and YEAR(voucher_date)=" + intYearOfStatement.ToString() +
                            " group by MONTH(voucher_date) ";
                }
                else
                {
                    string field_total;
                    if (gVar.SysPara.EnabledShippingInPurchasing == true)
                    {
                        field_total = "total";
                    }
                    else
                    {
                        field_total = "total_amount";
                    }
                    strSql = @"select distinct MONTH(voucher_date) as month_of_statement,sum(" + field_total + ") as total_debt " +
                        " from pi " +
                        " where supplier_id=@cs_id" +
                        " and owner_id=@owner_id" +
                        " and YEAR(voucher_date)=" + intYearOfStatement.ToString() +
                        " group by MONTH(voucher_date)";
                }
                // Both tables are fetched once, and the loop below scans them for each of the
                // twelve months.
                DataTable dtblMonthlyDebt = await MySqlUtil.GetDataTableAsync(strSql, null, null, GetCsOwnerParameters(strCSID));

                if (blnIsCustomer)
                {
                    strSql = @"select MONTH(account_period) as month_of_statement,sum(total_amount) as total_paid from receipt" +
                    " where customer_id=@cs_id" +
                    " and YEAR(account_period)=" + intYearOfStatement.ToString() +
                    " and owner_id=@owner_id" +
                    " group by MONTH(account_period) ";
                }
                else
                {
                    strSql = @"select MONTH(account_period) as month_of_statement,sum(total_amount) as total_paid from payment_bill" +
                    " where supplier_id=@cs_id" +
                    " and YEAR(account_period)=" + intYearOfStatement.ToString() +
                    " and owner_id=@owner_id" +
                    " group by MONTH(account_period) ";
                }
                DataTable dtblMonthlyPaid = await MySqlUtil.GetDataTableAsync(strSql, null, null, GetCsOwnerParameters(strCSID));
                oStatmentInfo.arrayMonthlyDue = new string[12];

                for (int intI = 1; intI <= 12; intI++)
                {
                    // This is a linear scan over at most twelve rows, and the first row whose
                    // month equals intI supplies the value. When no row matches, the total keeps
                    // its 0.00 default; the paid side below works the same way.
                    decimal decTotalDebit = (decimal)0.00;
                    for (int j = 0; j < dtblMonthlyDebt.Rows.Count; j++)
                    {
                        if (int.Parse(dtblMonthlyDebt.Rows[j]["month_of_statement"].ToString()) == intI)
                        {
                            decTotalDebit = decimal.Parse(dtblMonthlyDebt.Rows[j]["total_debt"].ToString());
                            break;
                        }
                    }
                    decimal decTotalPaid = (decimal)0.00;
                    for (int j = 0; j < dtblMonthlyPaid.Rows.Count; j++)
                    {
                        if (int.Parse(dtblMonthlyPaid.Rows[j]["month_of_statement"].ToString()) == intI)
                        {
                            decTotalPaid = decimal.Parse(dtblMonthlyPaid.Rows[j]["total_paid"].ToString());
                            break;
                        }
                    }
                    // Balance is invoiced minus paid, formatted by gFun.Thousands with AmountDP
                    // decimals. For example, March invoiced 1200 and paid 200 gives 1000 in that
                    // format.
                    string strCellValue = gFun.Thousands(decTotalDebit - decTotalPaid, gVar.SysPara.AmountDP).ToString();

                    oStatmentInfo.arrayMonthlyDue[intI - 1] = strCellValue;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Returns the template field constant for month 1 to 12 on the receivable side
        /// (blnIsCustomer true) or the payable side. Any other month number matches no case and
        /// returns null.
        /// </summary>
        private static string GetFieldNameOfArApMonthly(int intI, bool blnIsCustomer)
        {
            string strFieldName = null;
            try
            {
                switch (intI)
                {
                    case 1: //January
                        if (blnIsCustomer)
                        {
                            strFieldName = FIELD_AR_OF_JAN;
                        }
                        else
                        {
                            strFieldName = FIELD_AP_OF_JAN;
                        }
                        break;
                    case 2: //Feb
                        if (blnIsCustomer)
                        {
                            strFieldName = FIELD_AR_OF_FEB;
                        }
                        else
                        {
                            strFieldName = FIELD_AP_OF_FEB;
                        }
                        break;
                    case 3://March
                        if (blnIsCustomer)
                        {
                            strFieldName = FIELD_AR_OF_MAR;
                        }
                        else
                        {
                            strFieldName = FIELD_AP_OF_MAR;
                        }
                        break;
                    case 4: //April
                        if (blnIsCustomer)
                        {
                            strFieldName = FIELD_AR_OF_APR;
                        }
                        else
                        {
                            strFieldName = FIELD_AP_OF_APR;
                        }
                        break;
                    case 5://May
                        if (blnIsCustomer)
                        {
                            strFieldName = FIELD_AR_OF_MAY;
                        }
                        else
                        {
                            strFieldName = FIELD_AP_OF_MAY;
                        }
                        break;
                    case 6://June
                        if (blnIsCustomer)
                        {
                            strFieldName = FIELD_AR_OF_JUN;
                        }
                        else
                        {
                            strFieldName = FIELD_AP_OF_JUN;
                        }
                        break;
                    case 7: //July
                        if (blnIsCustomer)
                        {
                            strFieldName = FIELD_AR_OF_JUL;
                        }
                        else
                        {
                            strFieldName = FIELD_AP_OF_JUL;
                        }
                        break;
                    case 8://August
                        if (blnIsCustomer)
                        {
                            strFieldName = FIELD_AR_OF_AUG;
                        }
                        else
                        {
                            strFieldName = FIELD_AP_OF_AUG;
                        }
                        break;
                    case 9://September
                        if (blnIsCustomer)
                        {
                            strFieldName = FIELD_AR_OF_SEP;
                        }
                        else
                        {
                            strFieldName = FIELD_AP_OF_SEP;
                        }
                        break;
                    case 10: //October
                        if (blnIsCustomer)
                        {
                            strFieldName = FIELD_AR_OF_OCT;
                        }
                        else
                        {
                            strFieldName = FIELD_AP_OF_OCT;
                        }
                        break;
                    case 11://November
                        if (blnIsCustomer)
                        {
                            strFieldName = FIELD_AR_OF_NOV;
                        }
                        else
                        {
                            strFieldName = FIELD_AP_OF_NOV;
                        }
                        break;
                    case 12: //December
                        if (blnIsCustomer)
                        {
                            strFieldName = FIELD_AR_OF_DEC;
                        }
                        else
                        {
                            strFieldName = FIELD_AP_OF_DEC;
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strFieldName;
        }
        #endregion
        #region Export ARAP to Excel
        /// <summary>
        /// Returns true only after the workbook has been saved and Excel made visible. It returns
        /// false when no save path is obtained or when any step throws. dataTable must carry the
        /// columns cs_code, cs_name, currency_code_new, currency_symbol_new, beginning, debit,
        /// credit and balance. The total strings are written to the sheet exactly as passed.
        /// </summary>
        public static bool ExportARAP(bool blnIsForCustomer, DataTable dataTable,
            string strDateFrom, string strDateTo,
            string strTotalBeginning, string strTotalDebit, string strTotalCredit, string strTotalBalance, string strCurrencyCode)
        {
            Excel.Application xlApp = null;
            Excel.Workbook xlWorkBook = null;
            Excel.Worksheet oSheet = null;

            MySqlDataReader mySqlDataReader = null;
            bool blnLaunchExcel = false;

            try
            {
                string strReportTitle, strTemplateFileName;
                // The report title comes from the language table and the template file from the
                // side. The customer and supplier reports use different workbooks under the same
                // template folder.
                if (blnIsForCustomer)
                {
                    strReportTitle = gFun.ReadTextFromLanguage("20429"); //default is usually for customer
                    strTemplateFileName = "account_receivable.xlsx";
                }
                else /// for supplier
                {
                    strReportTitle = gFun.ReadTextFromLanguage("20516");
                    strTemplateFileName = "accounts_payable.xlsx";
                }
                // The suggested file name is the title, then the date range text, then ".xlsx". A
                // null path from SaveAsExcel ends the export with false before any file is copied
                // or Excel is started.
                string strDateRange = GetDateRange(strDateFrom, strDateTo);
                strReportTitle = strReportTitle + strDateRange;
                strReportTitle = strReportTitle + ".xlsx";


                string strFilePath = sysFun.SaveAsExcel(strReportTitle);
                if (strFilePath == null)
                {
                    return false;
                }

                // The template under the application's Resources\Template folder is copied over
                // the chosen path, replacing an existing file. Excel then opens and edits the
                // copy, leaving the template itself unchanged.
                File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Template\"
                   + GetPrintTemplateFolderName(false) + @"\"
                   + strTemplateFileName, strFilePath, true);

                // Starts a new Excel instance and opens the copied file; Sheets[1] is the first
                // worksheet, since Excel collections are 1-based.
                xlApp = new Excel.Application();
                xlWorkBook = xlApp.Workbooks.Open(strFilePath);
                oSheet = xlWorkBook.Sheets[1];

                int intRecordCount = dataTable.Rows.Count;
                int columnNumber = 8;
                // One object array of rows by 8 columns holds the whole table, so it can be
                // written with a single Range assignment instead of one COM call per cell. Data
                // rows start at row 7 of the template.
                object[,] valueArray = new object[intRecordCount, columnNumber];

                // load data into valueArray
                int intBegin = 7;
                int intI;
                int intJ = 0;
                for (intI = 0; intI < dataTable.Rows.Count; intI++)
                {
                    // Column A gets a 1-based running number. The four money columns get the
                    // currency symbol glued to the value's string form, so those cells receive
                    // text rather than numbers.
                    valueArray[intJ, 0] = (intI + 1).ToString();
                    valueArray[intJ, 1] = dataTable.Rows[intI]["cs_code"].ToString();
                    valueArray[intJ, 2] = dataTable.Rows[intI]["cs_name"].ToString();
                    valueArray[intJ, 3] = dataTable.Rows[intI]["currency_code_new"].ToString();
                    valueArray[intJ, 4] = dataTable.Rows[intI]["currency_symbol_new"].ToString() + dataTable.Rows[intI]["beginning"].ToString();
                    valueArray[intJ, 5] = dataTable.Rows[intI]["currency_symbol_new"].ToString() + dataTable.Rows[intI]["debit"].ToString();
                    valueArray[intJ, 6] = dataTable.Rows[intI]["currency_symbol_new"].ToString() + dataTable.Rows[intI]["credit"].ToString();
                    valueArray[intJ, 7] = dataTable.Rows[intI]["currency_symbol_new"].ToString() + dataTable.Rows[intI]["balance"].ToString();

                    intJ++;
                }
               
                // Targets the block from row 7, column 1 to row 7+n-1, column 8; for example, 3
                // records fill A7:H9.
                oSheet.Range[oSheet.Cells[intBegin, 1], oSheet.Cells[intBegin + intRecordCount - 1, columnNumber]].Value2 = valueArray;

                //Translate the texts to expected language after multi rows were added into the template
                if (blnIsForCustomer)
                {
                    ExcelTranslateClass.TranslateCustomerAR(oSheet, strDateRange);
                }
                else
                {
                    ExcelTranslateClass.TranslateSupplierAP(oSheet, strDateRange);
                }
                /////You can insert any cell you want having found field,
                oSheet.Cells[intBegin + intRecordCount, 4].Value2 = gFun.ReadTextFromLanguage("10131") + " " + strCurrencyCode;
                // The totals row sits right under the last data row, at row 7+n (row 10 for 3
                // records). Column D holds the total label with the currency code, and columns E
                // to H hold the beginning, debit, credit and balance totals, in the same order as
                // the data columns.
                oSheet.Cells[intBegin + intRecordCount, 5].Value2 = strTotalBeginning;
                oSheet.Cells[intBegin + intRecordCount, 6].Value2 = strTotalDebit;
                oSheet.Cells[intBegin + intRecordCount, 7].Value2 = strTotalCredit;
                oSheet.Cells[intBegin + intRecordCount, 8].Value2 = strTotalBalance;


                // The workbook is saved before Excel is shown, so the file on disk already holds
                // the data and totals when the user sees it.
                SelectFirstCell(oSheet, 1);
                xlWorkBook.Save();
                xlApp.Visible = true;
                // This is the only place the flag turns true; it decides both the cleanup in
                // finally and the return value.
                blnLaunchExcel = true;

            }
            catch (Exception ex)
            {
                // On any error, only the message is shown. The flag stays false, so finally shuts
                // down the Excel instance and the method returns false.
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (mySqlDataReader != null)
                {
                    if (mySqlDataReader.IsClosed == false)
                    {
                        mySqlDataReader.Close();
                    }
                    mySqlDataReader = null;
                }

                if (oSheet != null)
                {
                    // The worksheet's COM reference is released whether the export succeeded or
                    // failed.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(oSheet);
                    oSheet = null;
                }
                // On failure, the Excel instance started here is ended through KillProcess, so no
                // hidden Excel process is left behind. On success it keeps running and visible
                // with the saved workbook for the user.
                if (blnLaunchExcel == false)
                {
                    if (xlApp != null)
                    {
                        ExcelHelper.KillProcess(xlApp);
                    }
                }
            }
            return blnLaunchExcel;
        }
        #endregion



    }
}
