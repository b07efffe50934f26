/*
 * Shows a paged accounts-receivable summary per customer for a chosen date range, with opening
 * balance, debits, credits and closing balance. InitAsync prepares the controls and permissions,
 * then raises the Search button's click, which runs RefreshGrid. LoadDataFromDB builds one MySQL
 * query and keeps every matching row in mDataTable, and ShowCurPage slices that table client-side
 * into the grid by mintCurPage and mintPageSize. The customer combo box loads its list lazily into
 * mcolCustomers and filters it as the user types. Page size and the hide-no-arrears choice are
 * saved per user and read back when the control starts.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Windows.Threading;
using seltalor.Util;

namespace seltalor.Finance
{
    public partial class CustomerAR : UserControl
    {
        /// <summary>
        /// Current page, 1-based; grd_LoadingRow uses it to number rows across pages, and
        /// ShowCurPage clamps the page it is given into 1..mintTotalPage.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// Rows per page; starts at 10 and is replaced by the saved or selected value of
        /// cboPageSize.
        /// </summary>
        private int mintPageSize = 10;
        /// <summary>
        /// Position in grd.Columns of the view-statement column whose visibility Permission sets;
        /// it must match where that column actually sits in the grid.
        /// </summary>
        private const int COL_INDEX_VIEW = 0;

        /// <summary>
        /// Every row returned by the last successful query, across all pages; paging, export and
        /// the total bar all read this table rather than querying again.
        /// </summary>
        private DataTable mDataTable;
        /// <summary>
        /// Page count worked out in ShowCurPage from mintTotal and mintPageSize; the last-page and
        /// next-page buttons rely on it.
        /// </summary>
        private int mintTotalPage;
        /// <summary>
        /// Row count of mDataTable, set after each load and shown as the record total.
        /// </summary>
        private int mintTotal;
        /// <summary>
        /// row_id of the grid's selected row as a string, or null when nothing is selected; the
        /// double-click handler opens the statement for it.
        /// </summary>
        private string mstrCustomerID;

        /// <summary>
        /// Last key event from the customer combo box; a later mouse press on the combo box replays
        /// it to filter the list if no customer got selected.
        /// </summary>
        private System.Windows.Input.KeyEventArgs mLastKeyEventSearch;
        /// <summary>
        /// Local copy of the customer list bound to cboCustomer, filled by LoadCustomers and empty
        /// until first needed.
        /// </summary>
        private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();
        /// <summary>
        /// True until UserControl_Loaded first runs; while set, the check box and page-size
        /// handlers ignore changes, so values set by InitCtrls are not written back or acted on.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;

        /// <summary>
        /// Static, so shared by all instances: it targets the SetValue of the progress bar in
        /// whichever instance last ran InitCtrls, and is null before that.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;
        /// <summary>
        /// Matches DependencyObject.SetValue(DependencyProperty, object), so the progress bar's
        /// setter can be wrapped and invoked through the Dispatcher.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);

        public CustomerAR()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called once after construction; the order matters because ShowProgressBar needs the
        /// delegate InitCtrls creates, and the grid stays hidden until LoadDataFromDB has checked
        /// the dates and shown it.
        /// </summary>
        public async Task InitAsync()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                await InitCtrls();

                SetProgressBarVisible(false);

                Permission();

                SetCtrlsVisible(false);
                // Raising the click runs the first search through the same handler the user
                // triggers, so its button disabling, wait cursor and flag clearing also apply.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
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
        /// 手动刷新客户缓存
        /// </summary>
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            // Passes true as the reload flag to LoadCSToCollectionFromDB, while the combo box
            // handlers pass gVar.NeedReloadCustomerComboBox instead.
            await LoadCustomers(true, true);
        }

        public void ShowProgressBar(double dblProgress)
        {
            // Dispatcher.Invoke runs the SetValue call synchronously on the UI thread at
            // Background priority, so a caller on another thread can update the bar;
            // mDelegateProgressBar must already have been set by InitCtrls.
            this.Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background,
                ProgressBar.ValueProperty, dblProgress);
        }

        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible)
            {
                progressBar.Visibility = Visibility.Visible;
                // Showing the bar also resets it to zero, so progress from a previous run does not
                // appear.
                ShowProgressBar(0.0);
            }
            else
            {
                // Collapsed frees the bar's layout space, unlike the Hidden state InitCtrls first
                // sets.
                progressBar.Visibility = Visibility.Collapsed;
            }
        }


        private void SetCtrlsVisible(bool blnVisible)
        {
            try
            {
                if (blnVisible)
                {
                    grd.Visibility = Visibility.Visible;
                    spBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed keeps the space of the grid and bottom bar
                    // reserved, so the layout does not shift when they appear.
                    grd.Visibility = Visibility.Hidden;
                    spBottom.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //自动生成行标题
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages: with 10 rows per page on page 3, the first row (index 0)
            // gets 0 + 1 + 2 * 10 = 21.
            e.Row.Header = e.Row.GetIndex() + 1 + ((mintCurPage - 1) * mintPageSize);
        }

        //用户权限及isadmin判断
        private void Permission()
        {
            try
            {
                // Export is offered only to admins or users with the customer-due export right;
                // for anyone else the button is Collapsed and takes no space.
                if (gVar.gUser.CustomerDueExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CustomerStatementView == 1)
                {
                    // ViewDetail repeats this same rights check, so hiding the column and refusing
                    // a double-click follow one rule.
                    grd.Columns[COL_INDEX_VIEW].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[COL_INDEX_VIEW].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async Task InitCtrls()
        {
            try
            {
                // Asks sysFun.NeedReloadCS only when the flag is not already set, so a pending
                // reload request from elsewhere is never cleared here.
                if (!gVar.NeedReloadCustomerComboBox)
                {
                    gVar.NeedReloadCustomerComboBox = await sysFun.NeedReloadCS(true);
                }

                // Fills the page-size choices, preselecting the per-user PAGE_SIZE value or 10
                // when none is saved; the selection is then parsed into mintPageSize.
                sysFun.cboLoadPaging(cboPageSize,
                    sysFun.ReadIniByMsgIDAndUser((int)MsgId.CustomerAR, "PAGE_SIZE", "10"), 500);
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());

                // AddDays(1 - Day) moves back to the first of the current month: on day 17 it adds
                // -16 and gives day 1, keeping the current time of day.
                dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                dateTo.SelectedDate = DateTime.Now;

                //隐藏无欠款数据
                if (int.Parse(sysFun.ReadIniByMsgIDAndUser((int)MsgId.CustomerAR, "HIDE_NO_ARREARS", "1")) == 1)
                {
                    // A missing HIDE_NO_ARREARS value defaults to 1, so the box starts checked;
                    // any other number unchecks it, and a non-numeric value makes int.Parse throw,
                    // which the catch reports.
                    chkHideNoArrears.IsChecked = true;
                }
                else
                {
                    chkHideNoArrears.IsChecked = false;
                }

                // Wraps this instance's progressBar.SetValue; from now on ShowProgressBar on any
                // instance goes through it.
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                progressBar.Visibility = Visibility.Hidden;
                ShowProgressBar(0.0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabling the button while the query runs stops a second click from starting an
                // overlapping RefreshGrid.
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                await RefreshGrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Clearing the flag in finally means a failed search also counts as done, so
                // UserControl_Loaded will not rerun it until the flag is set again.
                gVar.NeedRefreshData_CustomerDue = false;
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // There is nothing to export when no search has run or it returned no rows; a
                // message from the language table is shown instead.
                if (mDataTable == null || mDataTable.Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }
                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                // SelectedDate.Value throws if a date picker was cleared after the search; the
                // catch shows that as a message.
                string strDateFrom = gFun.FormatDate(dateFrom.SelectedDate.Value);
                string strDateTo = gFun.FormatDate(dateTo.SelectedDate.Value);

                // Exports the whole mDataTable, not just the visible page, together with the total
                // bar's current texts; the leading true is the same literal this file passes to
                // the FinanceClass calls.
                ExcelHelper.ExportARAP(true, mDataTable, strDateFrom, strDateTo,
                    txtTotalBeginningBalance.Text, txtTotalDebit.Text, txtTotalCredit.Text, txtTotalClosingBalance.Text,
                    txtCurrencyCodeTotal.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void OpenTab(object sender, RoutedEventArgs e, int msgId)
        {
            // The cast expects the control to sit inside a MainWindow; any other host window
            // throws InvalidCastException, and with no window GetWindow returns null and the call
            // below throws. Neither is caught here.
            MainWindow objMainWin = (MainWindow)Window.GetWindow(this);
            objMainWin.OpenTab(sender, e, msgId);
        }


        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared global tooltip so it does not stay open once the pointer leaves
            // the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // With no selected row the double-click does nothing.
                if (mstrCustomerID == null)
                {
                    return;
                }
                ViewDetail(sender, e, mstrCustomerID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Checks the date range, builds one SQL statement with correlated subqueries per customer,
        /// runs it, and stores every row in mDataTable and its count in mintTotal. On an invalid
        /// range it shows a message and returns early, leaving the previous mDataTable and
        /// mintTotal, which RefreshGrid then pages and totals again. Errors are reported here and
        /// not rethrown, so RefreshGrid carries on after a failed query.
        /// </summary>
        private async Task LoadDataFromDB(bool blnNeedGetTotalRec = true)
        {
            string strSQL;
            string strWhere = null;
            string strJoin = null;
            string strPagingSQL = null;

            string strStartDate = null;
            string strEndDate = null;

            try
            {
                // Both dates are required, and each missing one gets its own message.
                if (dateFrom.SelectedDate != null)
                {
                    strStartDate = gFun.FormatDate(dateFrom.SelectedDate.Value);
                }
                else
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30016"));
                    return;
                }
                if (dateTo.SelectedDate != null)
                {
                    strEndDate = gFun.FormatDate(dateTo.SelectedDate.Value);
                }
                else
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30017"));
                    return;
                }
                if (dateFrom.SelectedDate != null && dateTo.SelectedDate != null)
                {
                    // A start date after the end date is refused rather than run as an empty
                    // range.
                    if (dateFrom.SelectedDate > dateTo.SelectedDate)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30023"));
                        return;
                    }
                }

                // The grid appears only once the dates pass the checks; InitAsync hid it.
                SetCtrlsVisible(true);
                // Opening balance is initial_due plus all valid due_added before the start date;
                // debit sums due_added of invoices and returns in the range; credit sums the
                // negated due_added of receipts in the range. For example, initial_due 100,
                // earlier vouchers adding 50, an invoice of 30 and a receipt with due_added -20
                // give beginning 150, debit 30 and credit 20. MySQL FORMAT turns each sum into a
                // locale-formatted string with AmountDP decimals, so these columns hold text.
                strSQL = "select distinct customer_supplier.row_id,customer_supplier.cs_code,customer_supplier.cs_name,customer_supplier.is_reserved,customer_supplier.currency_id";

                //期初
                strSQL += ",FORMAT((select customer_supplier.initial_due"
                        + "+ ifnull(sum(money_io.due_added),0) from money_io "
                        + "where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id "
                        + "and  DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<" + gFun.SngQuote(strStartDate) + "),"
                        + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as  beginning ";

                //借
                strSQL += ", FORMAT((select ifnull(sum(money_io.due_added),0) from money_io "
                        + "where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id "
                        + "and  money_io.voucher_type_id in (" + (int)gVar.VoucherType.Invoice + "," + (int)gVar.VoucherType.Return + ") "
                        + "and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=" + gFun.SngQuote(strStartDate)
                        + " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=" + gFun.SngQuote(strEndDate) + "),"
                        + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as  debit ";

                //贷
                strSQL += ", FORMAT((select ifnull(sum(-money_io.due_added),0) from money_io "
                        + "where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id "
                        + "and money_io.voucher_type_id=" + (int)gVar.VoucherType.Receipt
                        + " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=" + gFun.SngQuote(strStartDate)
                        + " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=" + gFun.SngQuote(strEndDate) + "),"
                        + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as  credit ";

                //余额
                strSQL += ", '' balance ";

                // In multi-currency mode each amount is repeated as a _pri column, with every
                // due_added multiplied by its voucher's ex_rate and initial_due by
                // initial_ex_rate; balance and balance_pri stay empty placeholders that the query
                // does not compute.
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                    // STRCMP is nonzero when the code and symbol differ, so both are joined with a
                    // space; when they are equal, only the code and a trailing space are used.
                    strSQL += ",if(STRCMP(currency.currency_code,currency.currency_symbol), "
                                + "Concat(currency.currency_code, ' ',currency.currency_symbol),"
                                + "Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";

                    //原币原始期初
                    strSQL += ",FORMAT((select customer_supplier.initial_due*customer_supplier.initial_ex_rate"
                        + " + ifnull(sum(money_io.due_added*money_io.ex_rate), 0) from money_io "
                        + "where money_io.is_valid = 1 and money_io.customer_supplier_id = customer_supplier.row_id "
                        + "and  DATE_FORMAT(money_io.voucher_date, '%Y-%m-%d') < " + gFun.SngQuote(strStartDate) + "),"
                        + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as beginning_pri ";
                    //原币借
                    strSQL += ",FORMAT((select ifnull(sum(money_io.due_added*money_io.ex_rate),0) "
                        + "from money_io "
                        + "where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id "
                        + "and  money_io.voucher_type_id in (" + (int)gVar.VoucherType.Invoice + "," + (int)gVar.VoucherType.Return + ") "
                        + "and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=" + gFun.SngQuote(strStartDate)
                        + " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=" + gFun.SngQuote(strEndDate) + "),"
                        + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as  debit_pri ";

                    //原币贷
                    strSQL += ",FORMAT((select ifnull(sum(-money_io.due_added*money_io.ex_rate),0) "
                        + "from money_io "
                        + "where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id "
                        + "and money_io.voucher_type_id=" + (int)gVar.VoucherType.Receipt + " "
                        + "and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=" + gFun.SngQuote(strStartDate)
                        + " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=" + gFun.SngQuote(strEndDate) + "),"
                        + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") "
                        + " as credit_pri ";

                    //原币余额
                    strSQL += ",'' balance_pri ";
                }
                else
                {
                    //币种
                    strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    // Without multi-currency, every row gets the primary currency as quoted
                    // literal columns, so the grid and total bar find the same column names in
                    // both modes.
                    strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSQL += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol());
                    strSQL += " as currency_code_and_symbol ";
                }

                // The currency table is joined only in multi-currency mode, because only that
                // branch selects currency columns.
                strJoin = " from customer_supplier ";
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strJoin += " left join currency on customer_supplier.currency_id=currency.row_id ";
                }

                strSQL += strJoin;

                // Limits rows to the current owner and to customers that are not reserved.
                strWhere = "  where customer_supplier.owner_id=" + gVar.gstrOwnerID + "  and customer_supplier.is_reserved=0 "
                    + "  and (type=" + (int)gVar.CustomerSupplierType.CCUSTOMER + " or type=" + (int)gVar.CustomerSupplierType.CCUSTOMER + ")";
                // The chosen customer filters only while the combo box still shows text, so
                // clearing the text drops the filter even if a SelectedValue remains.
                if (cboCustomer.SelectedValue != null && cboCustomer.Text.Trim().Length > 0)
                {
                    strWhere += " and customer_supplier.row_id=" + cboCustomer.SelectedValue.ToString();
                }
                string strText = txtKeywords.Text.Trim();
                if (strText.Length > 0)
                {
                    // A keyword matches the name, code, invoice tax number or description, using
                    // the same gFun.SqlLike pattern for all four.
                    strWhere += " and (customer_supplier.cs_name like " + gFun.SqlLike(strText) + " or customer_supplier.cs_code like "
                        + gFun.SqlLike(strText) + " or customer_supplier.invoice_tax_no like "
                        + gFun.SqlLike(strText) + " or customer_supplier.description like " + gFun.SqlLike(strText) + ")";
                }

                strSQL += strWhere;

                //是否隐藏“无欠款”的数据
                if (chkHideNoArrears.IsChecked == true)
                {
                    // HAVING refers to the beginning, debit and credit aliases, so a customer is
                    // dropped only when all three are zero; the GROUP BY on row_id is added just
                    // for this filter.
                    strSQL += " group by customer_supplier.row_id";
                    strSQL += " having beginning!=0 || debit!=0 || credit!=0";
                }

                // ShowCurPage slices pages from this customer-code order.
                strSQL += " order by customer_supplier.cs_code asc ";

                //计算余额
                mDataTable = await MySqlUtil.GetDataTableAsync(strSQL);
                // Runs on the full table before counting and paging, so every page shows rows
                // already passed through it.
                FinanceClass.CalculateBalanceARAP(true, mDataTable);

                // The count is taken after the HAVING filter, and both the record total and the
                // page count use it.
                mintTotal = mDataTable.Rows.Count;

                // The bar is hidden only on success; an early return or an error leaves it as it
                // was.
                SetProgressBarVisible(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the customer statement tab for one customer with the current date range; users
        /// without admin or statement-view rights get no response. The -1 is handed to
        /// MainWindow.OpenTab as it stands.
        /// </summary>
        private void ViewDetail(object sender, MouseButtonEventArgs e, string strCustomerSupplierID)
        {
            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CustomerStatementView == 1)
                {
                    if (dateFrom.SelectedDate == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30016"));
                        return;
                    }
                    string strDateFrom = gFun.FormatDate(dateFrom.SelectedDate.Value);
                    if (dateTo.SelectedDate == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30017"));
                        return;
                    }
                    string strDateTo = gFun.FormatDate(dateTo.SelectedDate.Value);

                    MainWindow objMainWin = (MainWindow)Window.GetWindow(this);
                    objMainWin.OpenTab(sender, e, (int)MsgId.CustomerStatement, -1, strCustomerSupplierID, strDateFrom, strDateTo);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The image's Tag carries the customer id given to ViewDetail; an image without a Tag
            // is ignored.
            if ((sender as Image).Tag != null)
            {
                string strTag = (sender as Image).Tag.ToString();
                ViewDetail(sender, e, strTag);
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to mintTotalPage as last worked out by ShowCurPage.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage -= 1;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                // Below page 1 the page is only reset to 1, with no redraw.
                mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage >= mintTotalPage)
            {
                // On or past the last page the value is clamped and nothing is redrawn.
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage += 1;
                ShowCurPage(mintCurPage);
            }
        }

        /// <summary>
        /// Loads the shared customer collection through sysFun and, only when that reports success,
        /// copies it into cboCustomer and mcolCustomers and clears the flag asking this view to
        /// refresh customers. The wait cursor is set and reset only when blnShowWaitCursors is
        /// true, so a caller passing false keeps its own cursor state.
        /// </summary>
        private async Task LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                if (await sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    sysFun.CopyCSFromGlobal(cboCustomer, ref mcolCustomers, true, false, false, true);
                    gVar.NeedRefreshCustomer_CustomerDue = false;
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

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                    // Focus moves to the start date only on the first load.
                    dateFrom.Focus();
                }

                if (gVar.NeedRefreshData_CustomerDue)
                {
                    // Reruns the search whenever NeedRefreshData_CustomerDue has been set;
                    // btnSearch_Click clears it again.
                    btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// On Enter, a typed text that matches with a customer selected runs the search at once;
        /// otherwise the list is filtered. An empty text also filters the list. Any other key only
        /// records the event for cboCustomer_PreviewMouseLeftButtonDown.
        /// </summary>
        private async void cboCustomer_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            bool blnSearch = false;
            try
            {
                mLastKeyEventSearch = e;
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    bool isMatch = sysFun.cboCSTextMatch(sender, mcolCustomers);
                    if ((sender as ComboBox).SelectedValue == null || isMatch == false)
                    {
                        blnSearch = true;
                    }
                    else if (isMatch == true)
                    {
                        btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;
                    }
                }
                else if ((sender as ComboBox).Text.Trim().Length <= 0)
                {
                    blnSearch = true;
                }
                else
                {
                    blnSearch = false;
                }

                if (blnSearch)
                {
                    if (mcolCustomers.Count == 0)
                    {
                        // Loads customers the first time a list search needs them.
                        await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                    }
                    // If the list is still empty after loading, there are no customers or the load
                    // failed, so there is nothing to filter.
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

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private async void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Reloads when either customer list is empty or a global flag asks for it, so
                // opening the list shows changes made elsewhere.
                if (gVar.gcolCustomers.Count==0 || mcolCustomers.Count == 0 || gVar.NeedRefreshCustomer_CustomerDue || gVar.NeedReloadCustomerComboBox)
                {
                    await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }

                // Rebinds to mcolCustomers when nothing is bound, or when the list is empty and no
                // text has been typed.
                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                {
                    cboCustomer.ItemsSource = mcolCustomers;
                }
                // Replays the last non-Enter key event, so text typed without picking a customer
                // filters the list when it is opened by mouse; the event is cleared so it is
                // replayed once.
                if (cboCustomer.SelectedValue == null && mLastKeyEventSearch != null && mLastKeyEventSearch.Key != Key.Return)
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolCustomers);
                    mLastKeyEventSearch = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    // The cast holds because ShowCurPage binds the grid to a DataView, whose items
                    // are DataRowView.
                    DataRowView row = (DataRowView)grd.SelectedItem;
                    mstrCustomerID = row.Row["row_id"].ToString();
                }
                else
                {
                    mstrCustomerID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkHideNoArrears_Checked(object sender, RoutedEventArgs e)
        {
            // Skips saving while InitCtrls sets the box from the saved value during the first
            // load.
            if (mblnIsFirstTimeLoading)
            {
                return;
            }
            sysFun.WriteIniByMsgIDAndUser((int)MsgId.CustomerAR, "HIDE_NO_ARREARS", "1");
        }

        private void chkHideNoArrears_Unchecked(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
            {
                return;
            }
            // Saves 0 so the next start leaves the box unchecked.
            sysFun.WriteIniByMsgIDAndUser((int)MsgId.CustomerAR, "HIDE_NO_ARREARS", "0");
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the keyword box runs the same search as the button.
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Opens the drop-down as soon as text is typed, so filtered matches are visible.
            if (!(sender as ComboBox).IsDropDownOpen)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only after the first load and once a search has produced mDataTable; it then
            // restarts at page 1 with the new size.
            if (!mblnIsFirstTimeLoading)
            {
                if (mDataTable != null)
                {
                    mintCurPage = 1;
                    if (cboPageSize.SelectedValue == null)
                    {
                        // A null selection falls back to 10 rows without saving anything.
                        mintPageSize = 10;
                    }
                    else
                    {
                        mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                        // Saved per user and read back by InitCtrls on the next start.
                        sysFun.WriteIniByMsgIDAndUser((int)MsgId.CustomerAR, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                    }

                    // Re-slices the existing table, and no new query runs.
                    ShowCurPage(mintCurPage);
                }
            }
        }

        /// <summary>
        /// Always restarts at page 1, then shows that page and the totals of the whole table.
        /// Because LoadDataFromDB reports its own errors, the paging and totals still run
        /// afterwards on whatever mDataTable holds.
        /// </summary>
        private async Task RefreshGrid(bool blnNeedGetTotalRec = true)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                mintCurPage = 1;
                await LoadDataFromDB(blnNeedGetTotalRec);
                ShowCurPage(mintCurPage);

                //显示汇总
                FinanceClass.ShowTotalBarOnARAP(true, mDataTable, txtTotalBeginningBalance, txtTotalDebit,
                    txtTotalCredit, txtTotalClosingBalance, txtCurrencyCodeTotal);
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
        /// Works out the page count from mintTotal and mintPageSize, clamps the requested page,
        /// updates the page label and navigation buttons, and binds the grid to a slice of
        /// mDataTable.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                txtTotalRecords.Text = Convert.ToString(mintTotal);
                // Ceiling division: 23 rows at 10 per page gives 23 / 10 = 2 with remainder 3, so
                // 3 pages.
                mintTotalPage = (mintTotal / mintPageSize);
                if ((mintTotal % mintPageSize) > 0)
                {
                    mintTotalPage += 1;
                }

                //如果总页数小于1,则强制显示总页数为1.
                if (mintTotalPage <= 0)
                {
                    // With no rows, 0 pages becomes 1, so the label reads 1 / 1.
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
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // A single page hides every navigation button; the first page hides only First and
                // Prev, and the last page only Next and Last.
                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPage == 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else if ((intCurPage > 1) && (intCurPage < mintTotalPage))
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }

                if (mDataTable != null && mDataTable.Rows.Count > 0)
                {
                    // Zero-based start row: page 3 at 10 per page starts at row 20.
                    int intBeginRec = mintPageSize * (intCurPage - 1);
                    if (intBeginRec < 0)
                    {
                        intBeginRec = 0;
                    }
                    // The DataTable that gFun.DataTablePaging returns for this start row and size
                    // is bound through its DefaultView.
                    DataTable tbl = gFun.DataTablePaging(mDataTable, intBeginRec, mintPageSize);
                    grd.ItemsSource = tbl.DefaultView;
                }
                else
                {
                    // With no rows the grid is unbound rather than left showing old rows.
                    grd.ItemsSource = null;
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
    }
}
