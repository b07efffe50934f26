/*
 * Shows a running cash journal: a grid whose first row is the balance carried in from before the
 * start date, followed by each money movement in the chosen date range and settlement account,
 * each with the balance after it. InitAsync sets up the date-range and payment-mode combos,
 * applies the export permission, hides the results and raises a search click. btnSearch_Click then
 * runs LoadDataFromDB, which calls LoadBeginningBalance to seed mcol, reads the movements into
 * mcol while adding up totals, and calls UpdateVoucherInfo to fill in voucher numbers and parties
 * with one lookup per row. The shared mcol collection is both the grid source and what export
 * reads. Flags in gVar tell later Loaded events whether to reload data or the payment-mode list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MySqlConnector;
using System.Data.SqlClient;
using seltalor.Util;
using System.Collections.ObjectModel;

namespace seltalor.Finance
{
    /// <summary>
    /// 流水账
    /// </summary>
    public partial class Journals : UserControl
    {
        /// <summary>
        /// Rows shown in the grid and passed to export; after a successful load, index 0 is always
        /// the beginning-balance row and each later row's balance is derived from the row before
        /// it.
        /// </summary>
        ObservableCollection<RunningAccountClass> mcol = new ObservableCollection<RunningAccountClass>();
        /// <summary>
        /// Lets UserControl_Loaded skip its first firing, because InitAsync already raises the
        /// first search itself.
        /// </summary>
        bool mblnIsFirstTimeLoading = true;
        public Journals()
        {
            InitializeComponent();
        }
        ///<summary>
        ///on window_load
        ///</summary>
        public async Task InitAsync()
        {

            // The wait cursor covers control setup; the search raised below runs through
            // btnSearch_Click, which sets and clears its own wait cursor and disables the button.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // InitCtrls has to run before the search because it fills the date pickers and
                // payment-mode combo that the queries read, and it creates the progress-bar
                // delegate.
                await InitCtrls();
                Permission();
                // Grid and bottom panel stay collapsed until LoadDataFromDB finishes and shows
                // them; the search click raised next starts that load.
                SetVisible(false);

                //auto load at first time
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
        async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first Loaded event only flips the flag, so opening the control does not
                // trigger a second search on top of the one InitAsync raises.
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                    return;
                }

                // On a later Loaded event, such as when the control is shown again, data is
                // reloaded only when other code has set this global flag; LoadDataFromDB clears it
                // after a successful load.
                if (gVar.NeedRefreshRunningAccount) //need refresh
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                //check payment mode is need refresh
                if (gVar.NeedRefreshPaymentMode_RunningAccount)
                {
                    // Reloads the payment-mode list with arguments that differ from the ones
                    // InitCtrls uses, then clears the flag so the reload happens once per request.
                    await PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, 273, "PAYMENT_MODE", true, true);
                    gVar.NeedRefreshPaymentMode_RunningAccount = false;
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
        /// Toggles the grid and the bottom totals panel together; Collapsed also removes them from
        /// layout rather than just hiding them.
        /// </summary>
        private void SetVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    spBottom.Visibility = System.Windows.Visibility.Visible;
                    grd.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spBottom.Visibility = System.Windows.Visibility.Collapsed;
                    grd.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void Permission()
        {
            try
            {
                // Export is offered when either the per-user export flag or the admin flag equals
                // 1; any other value hides the button.
                if (gVar.gUser.RunningAccountExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Fills the filter controls from stored settings; any exception is shown in a message box
        /// and not passed on, so InitAsync still continues with Permission and the search.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {
                sysFun.cboLoadDateRangeForStatement(cboDateRangeType, 1);
                // The stored date-range type defaults to "8" when nothing is saved; int.Parse
                // throws on a non-numeric stored value, which the catch below reports.
                int intType=int.Parse(sysFun.ReadIniByMsgIDAndUser(273, "DATE_RANGE_TYPE", 8.ToString()));
                cboDateRangeType.SelectedValue = intType.ToString();
                // A stored value that matches no item in the combo leaves SelectedValue null, so
                // the code falls back to type 8 and keeps intType in step with it for the date
                // calculation.
                if (cboDateRangeType.SelectedValue == null)
                {
                    cboDateRangeType.SelectedValue = 8;
                    intType=8;
                }
                // Sets dateFrom and dateTo from the chosen range type; the pickers end up holding
                // the dates that the search uses.
                sysFun.GetDateRangeByTypeForStatement(273, intType, dateFrom, dateTo);
                await PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, -1, null, true, false);
                
                // Binds the static delegate to this control's progress bar; because the field is
                // static, the most recent InitCtrls call decides which bar ShowProgressBar
                // updates, and ShowProgressBar needs this to have run first.
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                progressBar.Visibility = System.Windows.Visibility.Hidden;
                ShowProgressBar(0);
                txtCurrencyCodeTotal.Text =seltalor.Util.gVar.PrimaryCurrency.CurrencyCode;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// progressbar
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;
        /// <summary>
        /// Matches the signature of DependencyObject.SetValue, so progressBar.SetValue can be
        /// stored in it and run through the dispatcher.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(
                    System.Windows.DependencyProperty dp, Object value);
        /// <summary>
        /// Sets the progress bar's Value through Dispatcher.Invoke at Background priority, which
        /// waits for the update to run on the UI thread; for example ShowProgressBar(50) sets
        /// RangeBase.ValueProperty to 50.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            this.Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background,
                new object[] { System.Windows.Controls.Primitives.RangeBase.ValueProperty, dblProgress });
        }
        //---------------------------
        public void SetProgressBarVisible(bool blnIsVisible)
        {
            // Showing the bar also resets it to 0, so each new run starts from an empty bar.
            if (blnIsVisible)
            {
                progressBar.Visibility = System.Windows.Visibility.Visible;
                ShowProgressBar(0);
            }
            else
            {
                progressBar.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                await LoadDataFromDB();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDateFrom = null;
            string strDateTo = null;
            // Starts true so the bar is collapsed in the finally block after a normal export or an
            // exception; it stays visible only when ExportJournals returns false.
            bool blnExportResult = true;
            try
            {
                // An empty collection means no search has filled it yet; after a successful load
                // it always holds at least the beginning-balance row, so this check passes then.
                if (mcol.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }
                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                progressBar.Visibility = System.Windows.Visibility.Visible;
                ShowProgressBar(0);
                //
                if (dateFrom.SelectedDate.HasValue)
                {
                    // Dates are sent as local short date strings and stay null when a picker is
                    // empty.
                    strDateFrom = dateFrom.SelectedDate.Value.ToShortDateString();
                }
                if (dateTo.SelectedDate.HasValue)
                {
                    strDateTo = dateTo.SelectedDate.Value.ToShortDateString();
                }
                // The totals sent are the display texts, including the currency symbol, that
                // LoadDataFromDB wrote into the summary boxes.
                blnExportResult = ExcelHelper.ExportJournals(this, mcol, strDateFrom, strDateTo, txtTotalIncome.Text, txtTotalExpense.Text, txtTotalClosingBalance.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnExportResult)
                {
                    progressBar.Visibility = System.Windows.Visibility.Collapsed;//progressBar internal
                }
                btnExport.IsEnabled = true;
                //
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// open tabitem win
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenTab(object sender, RoutedEventArgs e, int msgId)
        {
            // Throws if the hosting window is not a MainWindow, or if the control is not attached
            // to a window.
            MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
            parentWindow.OpenTab(sender, e, msgId, -1, null, null, null, null, null, null);
        }
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared small tooltip when the pointer leaves the grid.
            seltalor.Util.gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            
        }
        private MySqlParameter[] GetBeginningBalanceParameters()
        {
            List<MySqlParameter> lstParameters = new List<MySqlParameter>();
            lstParameters.Add(new MySqlParameter("@owner_id", gVar.gstrOwnerID));
            if (dateFrom.SelectedDate.HasValue)
            {
                lstParameters.Add(new MySqlParameter("@date_from", gFun.FormatDate(dateFrom.SelectedDate.Value)));
            }
            if (cboPaymentMode.SelectedValue != null)
            {
                lstParameters.Add(new MySqlParameter("@account_id", cboPaymentMode.SelectedValue.ToString()));
            }
            return lstParameters.ToArray();
        }
        /// <summary>
        /// Works out the balance carried in before the start date and adds it to mcol as the first
        /// row; callers rely on this row being at index 0.
        /// </summary>
        private async Task<bool> LoadBeginningBalance()
        {
            bool success = false;

            string strSqlPublic;
            string strTotalIncome;
            string strTotalExpense;
            decimal decBeginningBalance;
            try
            {
                // Amounts are multiplied by ex_rate so every sum is in the primary currency; SUM
                // over no matching rows gives SQL NULL.
                strSqlPublic = "select sum(paid*ex_rate) as beginning_balance from money_io ";
                strSqlPublic = strSqlPublic + " where owner_id=@owner_id and is_valid=1 and voucher_type_id not in (12,13,3,4)";
                // Only movements dated before the start date count; with no start date the filter
                // is left out and every valid record is summed.
                if (dateFrom.SelectedDate.HasValue)
                {
                    strSqlPublic = strSqlPublic + " and voucher_date<@date_from";
                }
                if (cboPaymentMode.SelectedValue != null)
                {
                    strSqlPublic = strSqlPublic + " and settlement_account_id=@account_id";
                }
                ///////////voucher_type_id in (3,23,20,25,13)///////////INCOME
                strTotalIncome = await MySqlUtil.GetSingleValueAsync(strSqlPublic + " and voucher_type_id in (3,23,20,25,13)", null, null, GetBeginningBalanceParameters());//income
                // A NULL or empty sum is treated as zero, so an account with no earlier movements
                // opens at 0.
                if (strTotalIncome == null || strTotalIncome.Length <= 0)
                {
                    strTotalIncome = "0";
                }
                ///////////voucher_type_id not in (3,23,20,25,13)///////////OUTPUT
                strTotalExpense = await MySqlUtil.GetSingleValueAsync(strSqlPublic + " and voucher_type_id not in (3,23,20,25,13)", null, null, GetBeginningBalanceParameters());//expense
                // Same zero fallback for the expense sum.
                if (strTotalExpense == null || strTotalExpense.Length <= 0)
                {
                    strTotalExpense = "0";
                }
                // Each side is rounded to AmountDP places before subtracting; for example income
                // 1500 and expense 400 give a beginning balance of 1100.
                decBeginningBalance = gFun.MyRound(decimal.Parse(strTotalIncome), gVar.SysPara.AmountDP) - gFun.MyRound(decimal.Parse(strTotalExpense), gVar.SysPara.AmountDP);
                //
                RunningAccountClass BeginningBalance = new RunningAccountClass();
                // The date column holds a localized label instead of a date for this row, and the
                // account name is shown only when one account is selected.
                BeginningBalance.VoucherDate = gFun.ReadTextFromLanguage("10545"); //"期初余额"
                if (cboPaymentMode.SelectedValue != null)
                {
                    BeginningBalance.PaymentType = cboPaymentMode.Text.ToString();
                }
                BeginningBalance.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                BeginningBalance.CurrencySymbolBalance = gVar.PrimaryCurrency.CurrencySymbol;
                BeginningBalance.Balance = gFun.Thousands(decBeginningBalance, gVar.SysPara.AmountDP);
                // Balance is stored as thousands-formatted text; LoadDataFromDB parses it back
                // with decimal.Parse, whose default number style accepts group separators.
                mcol.Add(BeginningBalance);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }
        /// <summary>
        /// Clears mcol, saves the chosen range, seeds the beginning balance, streams movements into
        /// mcol while keeping a running balance and totals, fills in voucher details, then binds
        /// the grid and writes the summary boxes.
        /// </summary>
        private async Task LoadDataFromDB()
        {
            string strWhere = "";
            string strDateFrom=null;
            string strDateTo=null;
            string strSql = null;
            string strBrief=null;
            int intI;
            decimal decTotalIncome = 0;
            decimal decTotalExpense = 0;
            decimal decIncome;
            decimal decExpense;
            decimal decClosingBalance = 0;
            try
            {
                // Clearing first matters because the beginning-balance row must land at index 0
                // for the running-balance lookups below.
                mcol.Clear();
                if (dateFrom.SelectedDate.HasValue)
                {
                    strDateFrom = gFun.FormatDateTime(dateFrom.SelectedDate.Value, false, false);
                }
                if (dateTo.SelectedDate.HasValue)
                {
                    strDateTo = gFun.FormatDateTime(dateTo.SelectedDate.Value, true, false);
                }
                //write 
                sysFun.WriteIniDateRange(273, cboDateRangeType.SelectedValue.ToString(),strDateFrom,strDateTo);
                //
                await LoadBeginningBalance();
                //
                strSql = "SELECT distinct money_io.row_id,money_io.voucher_type_id,money_io.voucher_id,money_io.remark, money_io.due_added*ex_rate as due_added_pri,money_io.paid*ex_rate as paid_pri, money_io.voucher_date,"
                        +"DATE_FORMAT(money_io.voucher_date, '%Y-%m-%d')  as voucher_date_new, settlement_account.account_name,"
                    + "expense_category.category_name as expense_category_name,"
                    + " income_category.category_name as income_category_name "
                        + " from money_io "
                        + " left join settlement_account on settlement_account.account_id=money_io.settlement_account_id"
                        + " left join expense_category on expense_category.category_id=money_io.income_expense_category_id"
                        + " left join income_category on income_category.category_id=money_io.income_expense_category_id"
                        + " where money_io.owner_id=@owner_id"
                        + " and money_io.paid!=0 "//订金是不想影响流水帐的，那是正常情况，因为结账日期是实际交易的帐
                        + " and money_io.voucher_type_id not in ("
                    + "12,13,3,4"
                    +")";
                // Each condition is added together with its parameter further down; the two blocks
                // must stay in step or the command will lack a parameter for a placeholder.
                if (dateFrom.SelectedDate.HasValue)
                {
                    strWhere = strWhere + " and money_io.voucher_date>=@date_from";
                }
                if (dateTo.SelectedDate.HasValue)
                {
                    strWhere = strWhere + " and money_io.voucher_date<=@date_to";
                }
                if (cboPaymentMode.SelectedValue != null)
                {
                    strWhere = strWhere + " and money_io.settlement_account_id=@account_id";
                }
                // strWhere stays empty when no filter is set, and then the base query is used as
                // it is.
                if (strWhere.Length > 0)
                {
                    strSql = strSql + strWhere;
                }
                // Sorting by date, then voucher type, then row id gives a fixed order, which the
                // running balance depends on.
                strSql = strSql + " order by voucher_date asc,money_io.voucher_type_id asc,money_io.row_id asc";
                //
                intI = 1;
                // intI counts rows already in mcol; it starts at 1 because index 0 is the
                // beginning-balance row, so mcol[intI-1] is always the row just before the one
                // being built.
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(strSql, conn))
                    {
                        // Allows up to 100 seconds for a long date range instead of the 30-second
                        // default.
                        cmd.CommandTimeout = 100;//the default is 30s
                        // The same date formatting is used here as for the saved range above, so
                        // the query matches the stored dates.
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        if (dateFrom.SelectedDate.HasValue)
                        {
                            cmd.Parameters.AddWithValue("@date_from", gFun.FormatDateTime(dateFrom.SelectedDate.Value, false, false));
                        }
                        if (dateTo.SelectedDate.HasValue)
                        {
                            cmd.Parameters.AddWithValue("@date_to", gFun.FormatDateTime(dateTo.SelectedDate.Value, true, false));
                        }
                        if (cboPaymentMode.SelectedValue != null)
                        {
                            cmd.Parameters.AddWithValue("@account_id", cboPaymentMode.SelectedValue.ToString());
                        }
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            // Every row is read into a new RunningAccountClass and added in query
                            // order.
                            while (await dr.ReadAsync())
                            {
                                RunningAccountClass mRunningAccount = new RunningAccountClass();
                                mRunningAccount.SN = dr["row_id"].ToString();
                                // The date comes back as yyyy-mm-dd text and is reformatted to the
                                // local short date.
                                mRunningAccount.VoucherDate = gFun.StrToDate(dr["voucher_date_new"].ToString()).ToShortDateString();
                                mRunningAccount.PaymentType = dr["account_name"].ToString();
                                int intVoucherType = int.Parse(dr["voucher_type_id"].ToString());
                                mRunningAccount.VoucherType = intVoucherType;
                                int intVoucherID= int.Parse(dr["voucher_id"].ToString());
                                mRunningAccount.VoucherID = intVoucherID;
                                //
                                mRunningAccount.DueAdded = gFun.MyRound(decimal.Parse(dr["due_added_pri"].ToString()), gVar.SysPara.AmountDP);
                                // paid_pri is the amount in the primary currency and decides both
                                // the income or expense column and the change in balance.
                                decimal decPaid = decimal.Parse(dr["paid_pri"].ToString());
                                mRunningAccount.Remark = dr["remark"].ToString();
                                mRunningAccount.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;//
                                mRunningAccount.CurrencySymbolBalance = gVar.PrimaryCurrency.CurrencySymbol;//
                                //
                                if (intVoucherType == 20 || intVoucherType == 25 || intVoucherType == 23)//"以下都是income:减去("
                                {
                                    // Types 20, 25 and 23 add to the balance; for example a
                                    // previous balance of 1,100.00 and paid 250 give 1,350.00.
                                    decIncome = gFun.MyRound(decPaid, gVar.SysPara.AmountDP);
                                    decTotalIncome = decTotalIncome + decIncome;
                                    //
                                    mRunningAccount.CurrencySymbolIncome = gVar.PrimaryCurrency.CurrencySymbol;
                                    mRunningAccount.Income = gFun.Thousands(decIncome, gVar.SysPara.AmountDP);
                                    // The previous row's formatted balance is parsed back and the
                                    // amount added; the new balance is stored as formatted text
                                    // for the next row to read.
                                    mRunningAccount.Balance = gFun.Thousands((decimal.Parse(mcol[intI-1].Balance)+ decIncome), gVar.SysPara.AmountDP);
                                }
                                else//"以下都是expense：加上("
                                {
                                    // Every other type is an expense and lowers the balance; for
                                    // example 1,350.00 with paid 100 gives 1,250.00.
                                    decExpense = gFun.MyRound(decPaid, gVar.SysPara.AmountDP);
                                    decTotalExpense = decTotalExpense + decExpense;
                                    //
                                    mRunningAccount.CurrencySymbolExpense = gVar.PrimaryCurrency.CurrencySymbol;
                                    mRunningAccount.Expense = gFun.Thousands(decExpense, gVar.SysPara.AmountDP);
                                    mRunningAccount.Balance = gFun.Thousands((decimal.Parse(mcol[intI-1].Balance)- decExpense), gVar.SysPara.AmountDP);
                                }

                                // Brief is a localized label chosen by voucher type; types with no
                                // case get a null brief.
                                switch (intVoucherType)
                                {
                                    case 25:
                                        // For types 25 and 24 the label is followed by the
                                        // category name in parentheses, from the income or expense
                                        // category join.
                                        strBrief = gFun.ReadTextFromLanguage("20704") + "(" + dr["income_category_name"].ToString() + ")";
                                        break;
                                    case 24:
                                        strBrief = gFun.ReadTextFromLanguage("20706") + "(" + dr["expense_category_name"].ToString() + ")";//"支出单_分类("
                                        break;
                                    //salesvouj+return
                                    case 23:
                                        // For types 23 and 22 the remark read from the database is
                                        // replaced by a localized text.
                                        strBrief = gFun.ReadTextFromLanguage("20412");//"销售单";
                                        mRunningAccount.Remark = gFun.ReadTextFromLanguage("10152");
                                        break;
                                    case 3:
                                        strBrief = gFun.ReadTextFromLanguage("20414");//"销售收款";
                                        break;
                                    case 4:
                                        strBrief = gFun.ReadTextFromLanguage("20416");//"销售退货收款";
                                        break;

                                    case 22:
                                        strBrief = gFun.ReadTextFromLanguage("20504");//"购货单";
                                        mRunningAccount.Remark = gFun.ReadTextFromLanguage("10152");
                                        break;
                                    case 12:
                                        strBrief = gFun.ReadTextFromLanguage("20506");//"购货_付款";
                                        break;
                                    case 13:
                                        strBrief = gFun.ReadTextFromLanguage("20508");//"退货_退款";
                                        break;

                                    case 20:
                                        strBrief = gFun.ReadTextFromLanguage("20700"); //"财务收入单";
                                        break;
                                    case 21:
                                        strBrief = gFun.ReadTextFromLanguage("20702"); //"财务支出单";
                                        break;
                                    case 16:
                                        strBrief = gFun.ReadTextFromLanguage("10776"); //"账户调整";
                                        break;
                                    default:
                                        strBrief = null;
                                        break;
                                }
                                mRunningAccount.Brief = strBrief;
                                mcol.Add(mRunningAccount);
                                // Keeps intI equal to mcol.Count so the next row reads this one's
                                // balance.
                                intI = intI + 1;
                            }
                        }
                    }
                }
                // Runs after all rows exist, since it walks mcol by index and fills in voucher
                // numbers and parties.
                await UpdateVoucherInfo();     
                //
                SetVisible(true);
                // The grid is bound to the same collection that export reads.
                grd.ItemsSource = mcol;
                // The row count includes the beginning-balance row.
                txtTotalRows.Text = mcol.Count.ToString();
                // Beginning balance text is taken from row 0, which LoadBeginningBalance placed
                // there.
                txtBeginningBalance.Text = gVar.PrimaryCurrency.CurrencySymbol+  gFun.Thousands(decimal.Parse(mcol[0].Balance), gVar.SysPara.AmountDP);
                txtTotalIncome.Text = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decTotalIncome, gVar.SysPara.AmountDP);
                txtTotalExpense.Text = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decTotalExpense, gVar.SysPara.AmountDP);
                //
                decClosingBalance = (gFun.MyRound(decimal.Parse(mcol[0].Balance), gVar.SysPara.AmountDP) + decTotalIncome - decTotalExpense);
                // Closing balance is beginning plus income minus expense; with 1,100.00, 250 and
                // 100 it is 1,250.00, the same as the last row's running balance.
                txtTotalClosingBalance.Text = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decClosingBalance, gVar.SysPara.AmountDP);
                //
                gVar.NeedRefreshRunningAccount = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private MySqlParameter[] GetVoucherParameters(int intVoucherID, string strRowID)
        {
            List<MySqlParameter> lstParameters = new List<MySqlParameter>();
            lstParameters.Add(new MySqlParameter("@owner_id", gVar.gstrOwnerID));
            lstParameters.Add(new MySqlParameter("@voucher_id", intVoucherID));
            // A null row id leaves @row_id out, so queries without that placeholder are not given
            // an unused parameter.
            if (strRowID != null)
            {
                lstParameters.Add(new MySqlParameter("@row_id", strRowID));
            }
            return lstParameters.ToArray();
        }
        /// <summary>
        /// update voucher info 
        /// </summary>
        private async Task UpdateVoucherInfo()
        {
            // Holds the lookup chosen for the current row; every case sets it, and null means the
            // generic lookup below is skipped.
            string sql = null;
            try
            {
                // Each row is handled on its own, with a separate connection per query, so the
                // number of round trips grows with the number of rows.
                for (int intI = 0; intI < mcol.Count; intI++)
                {
                    int intVoucherType = mcol[intI].VoucherType;
                    int intVoucherID= mcol[intI].VoucherID;
                    // The voucher type picks which source table and id column to look up; types
                    // with no case keep an empty voucher number and party.
                    switch (intVoucherType)
                    {
                        case 3:
                        case 4:
                        ///////////sales voucher
                        sql = "select sb.voucher_no ,customer_supplier.cs_name as party from sb " 
                            + " inner join customer_supplier on customer_supplier.row_id=sb.customer_id "
                            + " where sb.sbid=@voucher_id"
                            + " and sb.owner_id=@owner_id";
                        break;
                        case 23:
                        sql = "select so.voucher_no,customer_supplier.cs_name as party from so "
                            + " inner join customer_supplier on customer_supplier.row_id=so.customer_id "
                            + " where so.soid=@voucher_id"
                            + " and so.owner_id=@owner_id";
                        break;
                        case 20: //receipts
                        sql = "select receipt.voucher_no,customer_supplier.cs_name as party from receipt "
                            + " inner join customer_supplier on customer_supplier.row_id=receipt.customer_id "
                            + " where receipt.receipt_id=@voucher_id"
                            + " and receipt.owner_id=@owner_id";
                        break;

                        case 25: //income
                        // Income and expense vouchers have no party, so an empty string is
                        // returned under the party alias so the reader below can still read that
                        // column.
                        sql = "select income.voucher_no,CAST('' AS CHAR(50)) as party from income "
                            + " where income.income_id=@voucher_id"
                            + " and income.owner_id=@owner_id";
                        break;

                        case 22:
                        ////////////buy voucher
                        sql = "select po.voucher_no,customer_supplier.cs_name as party from po " 
                            + " inner join customer_supplier on customer_supplier.row_id=po.supplier_id "
                            + " where po.poid=@voucher_id"
                            + " and po.owner_id=@owner_id";
                        break;
                        case 12:
                        case 13:
                        sql = "select pi.voucher_no,customer_supplier.cs_name as party from pi " 
                            + " inner join customer_supplier on customer_supplier.row_id=pi.supplier_id "
                            + " where pi.piid=@voucher_id"
                            + " and pi.owner_id=@owner_id";
                        break;
                        // Type 16 is handled here in full: the voucher number and party come from
                        // two single-value queries, and the remark is replaced by a localized
                        // text.
                        case 16: //adjust
                        sql = "select voucher_no from pi "
                            + " where piid=@voucher_id"
                            + " and owner_id=@owner_id";
                        mcol[intI].VoucherNo=await MySqlUtil.GetSingleValueAsync(sql, null, null, GetVoucherParameters(intVoucherID, null));
                        mcol[intI].Remark = gFun.ReadTextFromLanguage("10750");
                        //get party
                        sql = "select customer_supplier.cs_name as party from money_io "
                            + " inner join customer_supplier on customer_supplier.row_id=money_io.customer_supplier_id "
                            + " where money_io.owner_id=@owner_id"
                            + " and money_io.voucher_id=@voucher_id"
                            + " and money_io.voucher_type_id=16"
                            + " and money_io.row_id=@row_id";
                        // The party lookup is narrowed to this row's own row id because several
                        // money_io rows can share the voucher id.
                        mcol[intI].RelatedUnit = await MySqlUtil.GetSingleValueAsync(sql, null, null, GetVoucherParameters(intVoucherID, mcol[intI].SN));
                        //
                        sql = null;
                        // sql is set to null just before this, so the generic lookup below does
                        // not run for type 16.
                        break;

                        case 24: //expense
                        sql = "select voucher_no,CAST('' AS CHAR(50)) as party from expense "
                            + " where expense_id=@voucher_id"
                            + " and owner_id=@owner_id";
                        break;

                        case 21:
                        sql = "select payment_bill.voucher_no,customer_supplier.cs_name as party from payment_bill "
                            + " inner join customer_supplier on customer_supplier.row_id=payment_bill.supplier_id "
                            + " where payment_bill.payment_id=@voucher_id"
                            + " and payment_bill.owner_id=@owner_id";
                        break;

                        default:
                        //
                        sql = null;
                        break;
                    }
                    //
                    if (sql != null)
                    {
                        // Only the first result row is used; if nothing matches, the row's voucher
                        // number and party stay unset.
                        using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                        {
                            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                            {
                                cmd.CommandTimeout = 100;//the default is 30s
                                cmd.Parameters.AddRange(GetVoucherParameters(intVoucherID, null));
                                using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                                {
                                    if (await dr.ReadAsync())
                                    {
                                        mcol[intI].RelatedUnit = dr["party"].ToString();//往来单位
                                        mcol[intI].VoucherNo = dr["voucher_no"].ToString();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strDateFrom=null;
            string strDateTo=null;;
            try
            {
                // The clicked image's Tag is passed as the search keywords for the goods tab, and
                // a null Tag throws, which the catch reports.
                String strKeywords = (sender as Image).Tag.ToString();
                if (dateFrom.SelectedDate.HasValue)
                {
                    strDateFrom = gFun.FormatDate(dateFrom.SelectedDate.Value);
                }
                if (dateTo.SelectedDate.HasValue)
                {
                    strDateTo = gFun.FormatDate(dateTo.SelectedDate.Value);
                }
                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                // Opens the goods tab with the keywords and the current date range formatted as
                // dates only; empty pickers send null.
                parentWindow.OpenTab(sender, e, MsgId.Goods, -1, strKeywords, strDateFrom, strDateTo, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// cbocategory
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboGoodsCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any change in this combo re-runs the search through the button's Click handler.
            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key starts a search; other keys are ignored.
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// grd
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers are 1-based, so the beginning-balance row is numbered 1.
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        /// <summary>
        /// menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copies the clicked cell of grd through the shared helper.
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Recomputes the date pickers when the range type changes; it does not start a search by
        /// itself.
        /// </summary>
        private void cboDateRangeType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int intType;
            try
            {
                if (cboDateRangeType.SelectedValue == null)
                {
                    return;
                }
                intType = int.Parse(cboDateRangeType.SelectedValue.ToString());
                //calender
                if (intType != 20)
                {
                    // Type 20 leaves the pickers as they are so the user can set the dates by
                    // hand; every other type fills them in automatically.
                    sysFun.GetDateRangeByTypeForStatement(273, intType, dateFrom, dateTo);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
