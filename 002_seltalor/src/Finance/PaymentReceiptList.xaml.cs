/*
 * Shows a paged, filterable list of payment receipts for the current owner, with totals and
 * per-row view, edit and delete actions. InitAsync prepares the filter controls, applies any
 * passed filters and calls RefreshGrid. RefreshGrid runs LoadDataFromDB, which builds one MySQL
 * query from the filters, loads every matching row into mDataTable and fills the totals through
 * ShowSummary and then SummaryByCurrency. ShowCurPage then works out each visible row's rights
 * once, cuts the current page into mdtblCurPage and binds it to grd. The page buttons only move
 * mintCurPage and call ShowCurPage without querying again. Flags in gVar link refreshes with other
 * screens.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MySqlConnector;
using seltalor.Model;
using seltalor.Util;

namespace seltalor.Finance
{
    /// <summary>
    /// PaymentReceiptList.xaml 的交互逻辑
    /// </summary>
    public partial class PaymentReceiptList : UserControl
    {
        /// <summary>
        /// Column positions in grd; each must match the column order of the grid.
        /// </summary>
        const int INDEX_CURRENCY = 6;
        /// <summary>
        /// Permission shows or hides this exchange-rate column.
        /// </summary>
        const int INDEX_EX_RATE = 7;
        const int INDEX_AMOUNT = 8;

        /// <summary>
        /// One-based page number. ShowCurPage limits only its own copy to the valid range and does
        /// not write it back here.
        /// </summary>
        int mintCurPage = 1;
        /// <summary>
        /// Updated by ShowCurPage from cboPageSize and read by grd_LoadingRow to number rows across
        /// pages.
        /// </summary>
        int mintPageSize = 10;
        /// <summary>
        /// Holds the full query result, so paging happens in memory. mdtblCurPage holds only the
        /// rows of the page on screen, and CanEdit searches only that page.
        /// </summary>
        private System.Data.DataTable mDataTable;
        private System.Data.DataTable mdtblCurPage;
        /// <summary>
        /// Set by ShowCurPage. It is always at least 1, even when there are no rows.
        /// </summary>
        private int mintTotalPage;
        /// <summary>
        /// These three fields cache the selected grid row. grd_SelectionChanged sets them and
        /// grd_MouseDoubleClick reads them.
        /// </summary>
        private string mstrRPID = null;
        private string mstrFromDocTypeID = null;
        private int mintIsReservedCustomer = 0;
        /// <summary>
        /// The local customer list bound to cboCustomer. LoadCustomers fills it from the global
        /// collection.
        /// </summary>
        ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();
        /// <summary>
        /// The last key event in cboCustomer, kept so a mouse click on the box can run that search
        /// again.
        /// </summary>
        System.Windows.Input.KeyEventArgs mLastKeyEventSearch = null;
        /// <summary>
        /// Filled by ShowSummary. In single-currency mode it is replaced by gVar.PrimaryCurrency.
        /// </summary>
        CurrencyClass moCurrency = new CurrencyClass();
        /// <summary>
        /// One entry per currency in the result. It is cleared at the start of each load.
        /// </summary>
        List<PaymentSummaryModel> mlstSummaryByCurrency = new List<PaymentSummaryModel>();
        /// <summary>
        /// ShowSummary sets this and SummaryByCurrency reads it, so ShowSummary must run first.
        /// </summary>
        bool mblnHasMultiCurrencyInDS = false;
        public PaymentReceiptList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Context-menu action that reloads the customer list from the database, showing the wait
        /// cursor.
        /// </summary>
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            await LoadCustomers(blnShowWaitCursors: true, blnReloadData: true);
        }
        //Filter by customer ID, keywords, or from date
        public async Task InitAsync(string strCustomerID, string strKeywords,string strFromDate)
        {
            // Order matters here. InitCtrls sets the default from-date before strFromDate is
            // compared with it, and the customers must be loaded before a customer can be
            // selected. Each null argument leaves its filter alone.
            try
            {
                await InitCtrls();
                Permission();
                if (strCustomerID != null)
                {
                    // Without the loaded items, setting SelectedValue would find no matching entry
                    // in the combo.
                    await LoadCustomers(false);
                    cboCustomer.SelectedValue = strCustomerID;
                }
                if (strKeywords != null)
                {
                    txtKeywords.Text = strKeywords;
                }
                if (strFromDate != null)
                {
                    DateTime dtFromDate = gFun.StrToDate(strFromDate);
                    // A passed date can only widen the range. If the default is 1 Feb and 15 Dec
                    // of the year before is passed, 15 Dec is used; a passed 1 Mar is ignored.
                    // This relies on InitCtrls having set a from-date.
                    if (dtFromDate < dateVoucherFrom.SelectedDate.Value)
                    {
                        dateVoucherFrom.SelectedDate = dtFromDate;
                    }
                }
                // Runs the query with all the filters just applied, starting at page 1.
                await RefreshGrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// The add button needs the add-receipt right or admin rights. The exchange-rate column
        /// appears only when multi-currency sales is enabled.
        /// </summary>
        private void Permission()
        {
            if (gVar.gUser.ReceivePaymentAdd == 1 || gVar.gUser.IsAdmin == 1)
            {
                btnAddNew.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnAddNew.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (gVar.SysPara.EnableMCurrencySales == true)
            {
                grd.Columns[INDEX_EX_RATE].Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                grd.Columns[INDEX_EX_RATE].Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Prepares the filter controls. The customer combo is not filled here; it is filled later
        /// on demand through LoadCustomers.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {
                // The check runs only while the flag is false, so a reload that is already pending
                // is never cleared here.
                if (!gVar.NeedReloadCustomerComboBox)
                {
                    gVar.NeedReloadCustomerComboBox = await sysFun.NeedReloadCS(true);
                }
                await PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, -1, null, true);
                await EmployeeClass.cboLoadEmployee(cboPayee, -1, null, true, true);
                // Sets the first day of the month six months back. For example, on 20 Aug,
                // AddMonths(-6) gives 20 Feb, and AddDays(-19) then gives 1 Feb.
                dateVoucherFrom.SelectedDate = (DateTime.Now.AddMonths(-6)).AddDays(-(DateTime.Now.Day - 1));
                // Restores the page size this user saved last time, defaulting to 10.
                // cboPageSize_SelectionChanged writes it back.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser((int)MsgId.ReceiptList, "PAGE_SIZE", Convert.ToString(10)), 500);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Any new search starts at page 1, so a page number from an older, longer result is not
        /// kept.
        /// </summary>
        public async Task RefreshGrid()
        {
            try
            {
                this.mintCurPage = 1;
                await LoadDataFromDB();
                ShowCurPage(this.mintCurPage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Builds the receipt query by joining text. Each filter adds an "and" condition after the
        /// owner restriction, and customer, payment mode and payee are passed as MySQL parameters.
        /// </summary>
        private async Task LoadDataFromDB()
        {
            string sql = "";
            string strCustomerIDS = "";
            string strWhere = "";
            string strKeywords;
            List<MySqlParameter> lstParams = new List<MySqlParameter>();
            try
            {

                // Clears the per-currency panel first, so old figures don't stay on screen if the
                // query fails or the new result has one currency.
                mlstSummaryByCurrency.Clear();
                itemsSummaryByCurrency.ItemsSource = null;
                itemsSummaryByCurrency.Visibility = Visibility.Collapsed;
                strKeywords = this.txtKeywords.Text.Trim().ToLower();
                if (strKeywords.Length > 0)
                {
                    // Finds customers whose address matches the keywords. Their ids are added as
                    // one more OR alternative below.
                    strCustomerIDS = await sysFun.GetCustomerIdsByAddr(strKeywords);
                }
                // The joins to the payment-invoice link and sb can return one row per linked
                // invoice. Since none of their columns is selected, those rows are identical and
                // distinct merges them into one row per receipt.
                sql = "select distinct receipt.*,receipt.description as desc_new,concat_ws('-', receipt_id,from_doc_type) as receipt_id_and_from_doc_type ";
                // source_from is a label chosen by from_doc_type: one text for SODeposit, the sb
                // name for Invoice, another text for Return, and an empty string for anything
                // else.
                sql += ",(case when receipt.from_doc_type=" + ((int)gVar.VoucherType.SODeposit).ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("20412")) + " when receipt.from_doc_type=" + ((int)gVar.VoucherType.Invoice).ToString() + " then " + gFun.SngQuote(sysFun.GetSBName()) + " when receipt.from_doc_type=" + ((int)gVar.VoucherType.Return).ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("20416")) + " else " + gFun.SngQuote("") + " end ) as source_from ";
                sql += ",DATE_FORMAT(receipt.voucher_date, '%Y-%m-%d')  as voucher_date_new ";
                sql += ",DATE_FORMAT(receipt.account_period, '%Y-%m') as account_period_new ";
                // payment_new is the amount as formatted text, rounded to AmountDP in the MySQL
                // locale. ShowSummary and SummaryByCurrency parse this text back to decimals.
                sql += ",FORMAT(receipt.total_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as payment_new";
                sql += ",settlement_account.account_name as payment_mode ";
                sql += ",customer_supplier.is_reserved ";
                sql += ",(case when customer_supplier.is_reserved=" + ((int)gVar.CS_Reserved_Type.CASH).ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10518")) + " when customer_supplier.is_reserved=" + ((int)gVar.CS_Reserved_Type.MEMBER).ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10519")) + " else customer_supplier.cs_name end) as customer_name ";
                sql += ",customer_supplier.cs_code ";
                // Placeholder rights with is_updated_right = 0. ShowCurPage replaces them with
                // real values the first time each row is displayed.
                sql += ",1 as has_right_view,0 as has_right_edit,0 as has_right_delete, 0 as is_updated_right ";
                sql += ",payee.fullname as payee_name,prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name,receipt.currency_id ";
                // With multi-currency on, the currency columns come from the currency table.
                // ex_rate_new is empty for the primary currency and otherwise reads like "1 USD =
                // 7.1000 CNY", with ExchangeRateDP decimals.
                if (gVar.SysPara.EnableMCurrencySales == true)
                {
                    sql += ",currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new ";
                    sql += ",if(receipt.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString() + ",''," + "Concat('1 ',currency.currency_code,' = ', FORMAT(receipt.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString() + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";
                    // STRCMP is non-zero when code and symbol differ, giving "code symbol". When
                    // they are equal, only "code " is shown.
                    sql += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    sql += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    sql += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    sql += ",1 as ex_rate_new ";
                    sql += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol";
                }
                sql += " from receipt ";
                sql += " left join customer_supplier on customer_supplier.row_id=receipt.customer_id ";
                sql += " left join employee as payee on payee.row_id=receipt.payee_id ";
                sql += " left join user as prepare_person on prepare_person.user_id=receipt.created_by ";
                sql += " left join user as modify_person on modify_person.user_id=receipt.modified_by ";
                // sb is joined so the keyword search can match invoice numbers and voucher numbers
                // of linked invoices.
                sql += " left join receive_payement_vs_invoice on receive_payement_vs_invoice.rpid=receipt.receipt_id ";
                sql += " left join sb on sb.sbid=receive_payement_vs_invoice.sbid ";
                sql += " left join settlement_account on settlement_account.account_id=receipt.payment_mode_id ";
                if (gVar.SysPara.EnableMCurrencySales == true)
                {
                    sql += " left join currency on receipt.currency_id=currency.row_id ";
                }
                // The owner restriction always applies, whatever other filters are set.
                sql += " where receipt.owner_id=" + gVar.gstrOwnerID;
                // The keyword alternatives are wrapped in parentheses so their ORs cannot get past
                // the owner filter or the AND filters that follow.
                if (strKeywords.Length > 0)
                {
                    strWhere = " and (receipt.voucher_no like " + gFun.SqlLike(strKeywords) + "";
                    strWhere = strWhere + " or  sb.invoice_no like " + gFun.SqlLike(strKeywords) + "";
                    strWhere = strWhere + " or  sb.voucher_no like " + gFun.SqlLike(strKeywords) + "";
                    strWhere = strWhere + " or receipt.description like " + gFun.SqlLike(strKeywords) + "";
                    strWhere = strWhere + " or customer_supplier.cs_code like " + gFun.SqlLike(strKeywords) + "";
                    strWhere = strWhere + " or customer_supplier.cs_name like " + gFun.SqlLike(strKeywords) + "";

                    if (strCustomerIDS.Length > 0)
                    {
                        strWhere = strWhere + " or receipt.customer_id in (" + strCustomerIDS + ")";
                    }
                    strWhere = strWhere + ")";
                }
                // The customer filter needs both a selected value and non-empty text, so clearing
                // the text removes the filter even if SelectedValue still holds an id.
                if (cboCustomer.SelectedValue != null && cboCustomer.Text.Trim().Length > 0)
                {
                    strWhere = strWhere + " and receipt.customer_id=@customer_id";
                    lstParams.Add(new MySqlParameter("@customer_id", cboCustomer.SelectedValue.ToString()));
                }
                if ((cboPaymentMode.SelectedValue != null))
                {
                    strWhere = strWhere + " and receipt.payment_mode_id=@payment_mode_id";
                    lstParams.Add(new MySqlParameter("@payment_mode_id", cboPaymentMode.SelectedValue.ToString()));
                }
                if ((cboPayee.SelectedValue != null))
                {
                    string strPayee = cboPayee.SelectedValue.ToString();
                    strWhere = strWhere + " and receipt.payee_id=@payee_id";
                    lstParams.Add(new MySqlParameter("@payee_id", strPayee));
                }
                // Both date limits are inclusive, and an empty date picker adds no limit.
                if ((dateVoucherFrom.SelectedDate != null))
                {
                    strWhere = strWhere + " and receipt.voucher_date>=" + gFun.SngQuote(gFun.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }
                if ((dateVoucherTo.SelectedDate != null))
                {
                    strWhere = strWhere + " and receipt.voucher_date<=" + gFun.SngQuote(gFun.FormatDate(dateVoucherTo.SelectedDate.Value));
                }
                if (strWhere.Length > 0)
                {
                    sql = sql + strWhere;
                }
                // Newest voucher date first. Receipts on the same date are ordered by descending
                // receipt_id.
                sql = sql + " order by receipt.voucher_date desc,receipt.receipt_id desc ";
                // Every matching row is loaded at once, and the pages are cut from mDataTable
                // later.
                mDataTable = await MySqlUtil.GetDataTableAsync(sql, null, null, lstParams.ToArray());
                // ShowSummary must run before SummaryByCurrency because it sets
                // mblnHasMultiCurrencyInDS.
                await ShowSummary();
                SummaryByCurrency();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows one total per currency, and only when the result holds more than one currency.
        /// Code, symbol and rate text come from the first row of each currency group. For example,
        /// rows A 100 and A 50 plus B 20 give two entries: 150 and 20.
        /// </summary>
        private void SummaryByCurrency()
        {
            try
            {
                if (mblnHasMultiCurrencyInDS == false)
                {
                    return;
                }
                var grouped = from o in mDataTable.Rows.Cast<DataRow>() group o by o["currency_id"];
                foreach (var group in grouped)
                {
                    string strCurrencyID = group.Key.ToString();
                    string strCurrencyCode = group.First()["currency_code_new"].ToString();
                    string strCurrencySymbol = group.First()["currency_symbol_new"].ToString();
                    string strExchangeRate = group.First()["ex_rate_new"].ToString();
                    decimal dclTotalInvoices = group.Sum(r => Convert.ToDecimal(r["payment_new"]));
                    mlstSummaryByCurrency.Add(new PaymentSummaryModel()
                    {
                        CurrencySymbol = strCurrencySymbol,
                        CurrencyCode = strCurrencyCode,
                        TotalPayment = gFun.Thousands(dclTotalInvoices, gVar.SysPara.AmountDP),
                        ExchangeRate = strExchangeRate
                    });
                }
                // The list is rebound after it is filled. ItemsSource was set to null during the
                // load, so the control shows the new entries.
                itemsSummaryByCurrency.ItemsSource = mlstSummaryByCurrency;
                itemsSummaryByCurrency.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Shows one grand total. With multi-currency on, GetUnifiedCurrencyFromDataSet picks the
        /// display currency and reports whether the rows mix currencies. Only mixed rows are
        /// multiplied by their ex_rate, rounded to ExchangeRateDP. For example, 100.00 at rate 7.1
        /// plus 50.00 at rate 1 gives 760.00.
        /// </summary>
        private async Task ShowSummary()
        {
            int i;
            decimal dclExRate = Decimal.Zero;
            decimal dclAmountConverted = Decimal.Zero;
            decimal dclTotalPaid = Decimal.Zero;
            try
            {
                string strCurrencySymbol;
                string strCurrencyCode;
                bool blnHasMultiCurrencyInDS;
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataTable);
                    blnHasMultiCurrencyInDS = moCurrency.HasMultiCurrenciesInQuery;
                    strCurrencySymbol = moCurrency.CurrencySymbol;
                    strCurrencyCode = moCurrency.CurrencyCode;
                }
                else
                {
                    moCurrency = gVar.PrimaryCurrency;
                    strCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    strCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    blnHasMultiCurrencyInDS = false;
                }
                // Saved for SummaryByCurrency, which runs right after this method.
                mblnHasMultiCurrencyInDS = blnHasMultiCurrencyInDS;
                for (i = 0; i < mDataTable.Rows.Count; i++)
                {
                    if (gVar.SysPara.EnableMCurrencySales)
                    {
                        // Reads the raw ex_rate column, not the formatted ex_rate_new text.
                        dclExRate = gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["ex_rate"].ToString()), gVar.SysPara.ExchangeRateDP);
                    }
                    else
                    {
                        dclExRate = Decimal.One;
                    }
                    dclAmountConverted = decimal.Parse(mDataTable.Rows[i]["payment_new"].ToString());
                    if(blnHasMultiCurrencyInDS)
                    {
                        dclAmountConverted *= dclExRate;
                    }
                    // Each row is rounded to AmountDP before it is added, so the total matches the
                    // sum of the rounded row amounts.
                    dclTotalPaid = dclTotalPaid + gFun.MyRound(dclAmountConverted, gVar.SysPara.AmountDP);
                }
                txtCurrencyCodeTotal.Text = strCurrencyCode;
                txtTotalPaid.Text = strCurrencySymbol + gFun.Thousands(dclTotalPaid, gVar.SysPara.AmountDP);
                // The balance-due panel appears only when a customer is selected. Any other
                // selection change hides it until the next search.
                SetVisibleBalanceDue();
                if (cboCustomer.SelectedValue != null)
                {
                    // If GetTotalDue returns null, only the currency symbol is shown.
                    txtBalanceDue.Text = strCurrencySymbol + (await CSClass.GetTotalDue(cboCustomer.SelectedValue.ToString()))?.ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Clears the keywords and both dates without querying again. With the dates empty, the
        /// next search has no date limit at all. The customer, payment mode and payee combos keep
        /// their values.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtKeywords.Text = "";
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void grd_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
        {
            // Numbers rows across pages. For example, on page 3 with 10 rows per page, the first
            // row gets 0 + 1 + 2 × 10 = 21.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }


        /// <summary>
        /// The image Tag holds the receipt id. The grid is disabled while the tab opens and enabled
        /// again in finally, so a repeated click cannot open it twice.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                grd.IsEnabled = false;
                string strRPID = (sender as Image).Tag.ToString();
                MainWindow window = (MainWindow)Window.GetWindow(this);
                window.OpenTab(sender, e, (int)MsgId.ReceivePayment, (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, strRPID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                grd.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same as the view icon, but opens the receipt in edit mode. No rights check is made here.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                grd.IsEnabled = false;
                string strRPID = (sender as Image).Tag.ToString();
                MainWindow window = (MainWindow)Window.GetWindow(this);
                window.OpenTab(sender, e, (int)MsgId.ReceivePayment, (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, strRPID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                grd.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reads the receipt's voucher number and source document first, for the confirmation text
        /// and for DeleteClass. If no row is found, the defaults (-1 and an empty voucher number)
        /// are passed on.
        /// </summary>
        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strVoucherNo = "";
            int intFromDocType = -1;
            int intFromDocID = -1;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                string strRpid = (sender as Image).Tag.ToString();
                string sql = "select from_doc_type,from_doc_id,voucher_no from receipt where receipt_id=@receipt_id";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@receipt_id", strRpid);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                strVoucherNo = dr["voucher_no"].ToString();
                                intFromDocType = int.Parse(dr["from_doc_type"].ToString());
                                intFromDocID = int.Parse(dr["from_doc_id"].ToString());
                            }
                        }
                    }
                }
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30053") + "\n" + gFun.ReadTextFromLanguage("10405") + strVoucherNo, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    // After a successful delete, sets flags so the invoice, payment,
                    // receive-items, statement and customer-due screens reload, then queries this
                    // list again.
                    if (await DeleteClass.DeleteReceivePayment(strRpid, intFromDocType, intFromDocID))
                    {
                        gVar.NeedRefreshInvoiceList = true;
                        gVar.NeedRefreshPaymentSB = true;
                        gVar.NeedRefreshReceiveItemsQuery = true;
                        gVar.NeedRefreshStatement_CustomerStatement = true;
                        gVar.NeedRefreshData_CustomerDue = true;
                        await this.RefreshGrid();
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Clears the wait cursor on every path, including a cancelled confirmation and an
                // exception.
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// The page buttons only change mintCurPage and redraw from mDataTable; none of them
        /// queries the database.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            this.mintCurPage = 1;
            ShowCurPage(this.mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            this.mintCurPage = this.mintTotalPage;
            ShowCurPage(this.mintCurPage);
        }

        /// <summary>
        /// On page 1 nothing is redrawn. A value below 1 is corrected silently.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (this.mintCurPage > 1)
            {
                this.mintCurPage = this.mintCurPage - 1;
                ShowCurPage(this.mintCurPage);
            }
            else
            {
                if (this.mintCurPage < 1)
                {
                    this.mintCurPage = 1;
                }
            }
        }

        /// <summary>
        /// On the last page nothing is redrawn. A value past the end is pulled back to
        /// mintTotalPage.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (this.mintCurPage < this.mintTotalPage)
            {
                this.mintCurPage = this.mintCurPage + 1;
                ShowCurPage(this.mintCurPage);
            }
            else
            {
                if (this.mintCurPage > this.mintTotalPage)
                {
                    this.mintCurPage = this.mintTotalPage;
                }
            }
        }

        /// <summary>
        /// Search always goes back to page 1 with a new query, because RefreshGrid resets
        /// mintCurPage.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                await this.RefreshGrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            this.ClearCtrls();
        }

        /// <summary>
        /// Opens an empty receipt in add mode, so no receipt id is passed.
        /// </summary>
        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow window = (MainWindow)Window.GetWindow(this);
                window.OpenTab(sender, e, (int)MsgId.ReceivePayment, (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Raising Click runs btnSearch_Click, so Enter gets the same wait cursor and error
            // handling as the button.
            if (e.Key == Key.Return)
            {
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
        /// <summary>
        /// Checks the has_right_edit value that ShowCurPage computed, searching only the rows of
        /// the current page. It returns false when the id is not on that page or when parsing
        /// fails; in that case a message is shown.
        /// </summary>
        private bool CanEdit(string strRowID, bool blnShowMsg = true)
        {
            bool blnCanEdit = false;
            try
            {
                int i;
                int intRowIndex = int.Parse(strRowID);
                for (i = 0; i < mdtblCurPage.Rows.Count; i++)
                {
                    if (int.Parse(mdtblCurPage.Rows[i]["receipt_id"].ToString()) == intRowIndex)
                    {
                        blnCanEdit = int.Parse(mdtblCurPage.Rows[i]["has_right_edit"].ToString()) == 1;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnCanEdit;
        }
        /// <summary>
        /// Double-click does nothing without a selection or for a reserved customer (is_reserved
        /// &gt; 0). Otherwise it opens edit mode when the row allows editing, and view mode when it
        /// does not.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            try
            {
                if (mstrRPID == null)
                {
                    return;
                }
                if (mintIsReservedCustomer > 0)
                {
                    return;
                }
                grd.IsEnabled = false;
                MainWindow window = (MainWindow)Window.GetWindow(this);
                if (CanEdit(mstrRPID, false))
                {
                    window.OpenTab(sender, e, (int)MsgId.ReceivePayment, (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, mstrRPID);
                }
                else
                {
                    window.OpenTab(sender, e, (int)MsgId.ReceivePayment, (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, mstrRPID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                grd.IsEnabled = true;
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Repeats the search only when another screen has set NeedRefreshReceivePaymentQuery.
        /// ShowCurPage clears that flag.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (gVar.NeedRefreshReceivePaymentQuery)
                {
                    this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

        }

        /// <summary>
        /// Caches the receipt id, source document type and reserved flag of the selected row. When
        /// nothing is selected they go back to null and 0, so double-click does nothing.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView dr;
                    dr = (DataRowView)grd.SelectedItem;
                    mstrRPID = dr.Row["receipt_id"].ToString();
                    mstrFromDocTypeID = dr.Row["from_doc_type"].ToString();
                    mintIsReservedCustomer = int.Parse(dr.Row["is_reserved"].ToString());
                }
                else
                {
                    mstrRPID = null;
                    mstrFromDocTypeID = null;
                    mintIsReservedCustomer = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }
        /// <summary>
        /// Fills the global customer collection, reloading it from the database when blnReloadData
        /// is true, then copies it into mcolCustomers and cboCustomer. The refresh flag is cleared
        /// only when the load succeeds.
        /// </summary>
        private async Task LoadCustomers(bool blnShowWaitCursors, bool blnReloadData=false)
        {
            try

            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                if (await sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    sysFun.CopyCSFromGlobal(cboCustomer, ref mcolCustomers, true,true,false,true);
                    gVar.NeedRefreshCustomer_ReceivePaymentQuery = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Enter with an exact match runs the search. Enter with no match or no selection runs a
        /// quick search on the combo, and so does an empty box. Other typing does nothing here,
        /// because PreviewTextInput opens the drop-down. Customers are loaded first if the local
        /// list is empty.
        /// </summary>
        private async void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnNeedQuickSearch = false;
            try
            {
                mLastKeyEventSearch = e;
                if (e.Key == System.Windows.Input.Key.Return)
                { //When return key, select item on combobox.
                    bool blnIsExactMatch = sysFun.cboCSTextMatch(sender, mcolCustomers);
                    if ((sender as ComboBox).SelectedValue == null || blnIsExactMatch == false)
                    {
                        blnNeedQuickSearch = true;
                    }
                    else if (blnIsExactMatch == true)
                    {
                        this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;
                    }
                }
                else if ((sender as ComboBox).Text.Trim().Length <= 0)
                {
                    blnNeedQuickSearch = true;
                }
                else
                {
                    blnNeedQuickSearch = false;
                }
                if (blnNeedQuickSearch)
                {
                    if (mcolCustomers.Count == 0)
                    {
                        await LoadCustomers(blnShowWaitCursors: true, blnReloadData: gVar.NeedReloadCustomerComboBox);
                    }
                    if (mcolCustomers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolCustomers);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reloads the customers when either list is empty or a refresh flag is set. It binds
        /// mcolCustomers only if the combo has no source, or has no items and no text. Because this
        /// is async void, the caller does not wait for the load to finish.
        /// </summary>
        private async void SetcboCustomerItemsSource()
        {
            try
            {
                if (gVar.gcolCustomers.Count == 0 || mcolCustomers.Count == 0 || gVar.NeedRefreshCustomer_ReceivePaymentQuery || gVar.NeedReloadCustomerComboBox)
                {
                    await LoadCustomers(true, blnReloadData: gVar.NeedReloadCustomerComboBox);
                }
                //When Selecting Customer/Supplier on ComboxBox to filter data, 1st load all customer/supplier records
                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                {
                    cboCustomer.ItemsSource = mcolCustomers;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Before the combo opens, makes sure it has items. If nothing is selected and the last key
        /// was not Enter, it runs that key's search again once and then forgets the event.
        /// </summary>
        private void cboCustomer_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                SetcboCustomerItemsSource();
                if (cboCustomer.SelectedValue == null)
                {
                    if (mLastKeyEventSearch != null)
                    {
                        if (mLastKeyEventSearch.Key != System.Windows.Input.Key.Return)
                        {
                            sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolCustomers);
                            mLastKeyEventSearch = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void SetVisibleBalanceDue()
        {
            if (cboCustomer.SelectedValue == null)
            {
                spBalanceDue.Visibility = Visibility.Collapsed;
            }
            else
            {
                spBalanceDue.Visibility = Visibility.Visible;
            }
        }

        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            spBalanceDue.Visibility = Visibility.Collapsed;
        }

        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if ((sender as ComboBox).IsDropDownOpen == false)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Ignored before the first load, which includes the moment InitCtrls fills this combo. A
        /// real change saves the size for the user and goes back to page 1.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mDataTable == null)
            {
                return;
            }
            mintCurPage = 1;
            if (cboPageSize.SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser((int)MsgId.ReceiptList, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }
            ShowCurPage(mintCurPage);
        }
        /// <summary>
        /// Draws one page from mDataTable. A missing page-size selection means 10. The page count
        /// is rounded up with a minimum of 1, so 23 rows at 10 per page give 3 pages and 0 rows
        /// give 1 page.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            int intPageSize;
            try
            {
                if (cboPageSize.SelectedValue == null)
                {
                    intPageSize = 10;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }
                this.mintPageSize = intPageSize;
                int intTotalRecords = this.mDataTable.Rows.Count;
                this.txtTotalRecords.Text = System.Convert.ToString(intTotalRecords);
                mintTotalPage = intTotalRecords / intPageSize;
                if (intTotalRecords % intPageSize > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }
                this.txtCurPageNo.Text = intCurPage.ToString() + " / " + this.mintTotalPage.ToString();
                // One page hides all four buttons. The first page hides First and Prev, a middle
                // page shows all four, and the last page hides Next and Last.
                if (this.mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Hidden;
                    btnNextPage.Visibility = System.Windows.Visibility.Hidden;
                    btnPrevPage.Visibility = System.Windows.Visibility.Hidden;
                    btnLastPage.Visibility = System.Windows.Visibility.Hidden;
                }
                else if (intCurPage == 1)
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Hidden;
                    btnPrevPage.Visibility = System.Windows.Visibility.Hidden;
                    btnNextPage.Visibility = System.Windows.Visibility.Visible;
                    btnLastPage.Visibility = System.Windows.Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < mintTotalPage)
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Visible;
                    btnPrevPage.Visibility = System.Windows.Visibility.Visible;
                    btnNextPage.Visibility = System.Windows.Visibility.Visible;
                    btnLastPage.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Visible;
                    btnPrevPage.Visibility = System.Windows.Visibility.Visible;
                    btnNextPage.Visibility = System.Windows.Visibility.Hidden;
                    btnLastPage.Visibility = System.Windows.Visibility.Hidden;
                }
                int intFromIndex;
                int intEndIndex;
                // Finds the row range of the page. Page 3 of 23 rows at size 10 gives 20 to 29,
                // cut down to 22. An empty table gives 0 to -1, so the loop below does not run.
                intFromIndex = intPageSize * (intCurPage - 1);
                if (intFromIndex < 0)
                {
                    intFromIndex = 0;
                }
                intEndIndex = intFromIndex + intPageSize - 1;
                if (intEndIndex > intTotalRecords - 1)
                {
                    intEndIndex = intTotalRecords - 1;
                }
                int intNewCanEdit = 1;
                int intNewCanDelete = 1;
                int intNewCanViewAndPrint = 1;
                int i;
                for (i = intFromIndex; i <= intEndIndex; i++)
                {
                    // Rights are worked out only once per row; after that is_updated_right is 1. A
                    // reserved customer gets no rights at all. Otherwise the row can be viewed,
                    // admins can do everything, the creator needs the receipt edit or delete
                    // right, and other users also need EditOtherVoucher.
                    if (int.Parse(mDataTable.Rows[i]["is_updated_right"].ToString()) == 0)
                    {
                        int intIsInvoiceType = int.Parse(mDataTable.Rows[i]["from_doc_type"].ToString());
                        int intIsReservedCS = int.Parse(mDataTable.Rows[i]["is_reserved"].ToString());
                        intNewCanEdit = 0;
                        intNewCanDelete = 0;
                        intNewCanViewAndPrint = 0;
                        if (intIsReservedCS == 0)
                        {
                            intNewCanViewAndPrint = 1;
                            if (gVar.gUser.IsAdmin == 1)
                            {
                                intNewCanEdit = 1;
                                intNewCanDelete = 1;
                            }
                            else
                            {
                                intNewCanEdit = 0;
                                intNewCanDelete = 0;
                                if (int.Parse(mDataTable.Rows[i]["created_by"].ToString()) == gVar.gUser.UserID)
                                {
                                    if (gVar.gUser.ReceivePaymentEdit == 1)
                                    {
                                        intNewCanEdit = 1;
                                    }
                                    if (gVar.gUser.ReceivePaymentDelete == 1)
                                    {
                                        intNewCanDelete = 1;
                                    }
                                }
                                else
                                {
                                    if (gVar.gUser.EditOtherVoucher == 1)
                                    {
                                        if (gVar.gUser.ReceivePaymentEdit == 1)
                                        {
                                            intNewCanEdit = 1;
                                        }
                                        if (gVar.gUser.ReceivePaymentDelete == 1)
                                        {
                                            intNewCanDelete = 1;
                                        }
                                    }
                                }
                            }
                        }
                        mDataTable.Rows[i]["has_right_view"] = intNewCanViewAndPrint;
                        mDataTable.Rows[i]["has_right_edit"] = intNewCanEdit;
                        mDataTable.Rows[i]["has_right_delete"] = intNewCanDelete;
                        mDataTable.Rows[i]["is_updated_right"] = 1;
                        // Converts the date text to the short date format. The is_updated_right
                        // guard keeps this to a single pass per row.
                        mDataTable.Rows[i]["voucher_date_new"] = ( gFun.StrToDate(mDataTable.Rows[i]["voucher_date_new"].ToString()).ToShortDateString());

                    }
                }
                // Only the current page is bound. With no rows the grid is cleared and
                // mdtblCurPage keeps its previous value.
                if (mDataTable.Rows.Count > 0)
                {
                    this.mdtblCurPage = gFun.DataTablePaging(this.mDataTable, intFromIndex, this.mintPageSize);
                    this.grd.ItemsSource = this.mdtblCurPage.DefaultView;
                }
                else
                {
                    this.grd.ItemsSource = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared even when drawing fails, so Loaded does not repeat the search for the
                // same request.
                gVar.NeedRefreshReceivePaymentQuery = false;
            }
        }
    }
}
