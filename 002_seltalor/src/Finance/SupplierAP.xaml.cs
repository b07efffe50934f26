/*
 * Lists supplier payables for a chosen date range. One MySQL query works out, for each supplier,
 * the amount due before the start date, purchase-type movements in the range and payments in the
 * range. The whole result is loaded into an in-memory DataTable and shown in the grid one page at
 * a time. InitAsync must run first: it prepares the controls, the progress bar delegate and
 * permission-based visibility, then raises the search click, which runs RefreshGrid,
 * LoadDataFromDB, ShowCurPage and the totals bar in that order. Paging buttons and page-size
 * changes reuse the stored DataTable through the shared page fields without querying again. The
 * supplier combo box fills its local list from a global cache on demand, and the selected grid
 * row's id opens a statement tab.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace seltalor.Finance
{
    /// <summary>
    /// Interaction logic for SupplierAP.xaml
    /// </summary>
    public partial class SupplierAP : UserControl
    {
        /// <summary>
        /// Full result of the last successful search. Paging slices it, and export and the totals
        /// bar read all of it. It is null until the first load.
        /// </summary>
        private DataTable mDataTable;
        /// <summary>
        /// mintTotal is the row count of mDataTable and mintTotalPage is derived from it in
        /// ShowCurPage. mintCurPage is 1-based and mintPageSize comes from cboPageSize, falling
        /// back to 10.
        /// </summary>
        private int mintTotalPage = 0;
        private int mintTotal = 0;
        private int mintCurPage = 1;
        private int mintPageSize = 10;
        /// <summary>
        /// Grid column that holds the view-statement image; Permission shows or collapses it.
        /// </summary>
        private const int COL_INDEX_VIEW = 0;
        /// <summary>
        /// Stays true until UserControl_Loaded first runs. While it is true, the checkbox and
        /// page-size handlers do nothing, so values set during InitCtrls are not written back to
        /// the saved settings.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// Row id of the selected grid row, or null when nothing is selected; the double-click
        /// handler reads it.
        /// </summary>
        private string mstrSupplierID;

        /// <summary>
        /// Matches the signature of DependencyObject.SetValue, so the progress bar's SetValue can
        /// be queued on the Dispatcher.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);

        /// <summary>
        /// Last key event seen by cboSupplier_KeyUp. The mouse-down handler replays it once to
        /// rerun a combo search after the supplier list has been loaded.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearch = null;
        /// <summary>
        /// Static, so every instance of this control shares it; each InitCtrls call rebinds it to
        /// that instance's progressBar.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;

        /// <summary>
        /// Local supplier list bound to cboSupplier, copied from the global cache by LoadSuppliers.
        /// </summary>
        private ObservableCollection<CSClass> mcolSuppliers = new ObservableCollection<CSClass>();

        public SupplierAP()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order of steps matters. Controls and the progress delegate are set up before
        /// Permission reads grd columns, and the grid is hidden until a query succeeds.
        /// SetProgressBarVisible(false) can run before InitCtrls because only its visible branch
        /// uses the delegate.
        /// </summary>
        public async Task InitAsync()
        {
            try
            {

                SetProgressBarVisible(false);
                await InitCtrls();
                Permission();
                SetCtrlsVisible(false);
                // RaiseEvent runs btnSearch_Click, which is async void, so InitAsync returns once
                // that handler reaches its first await, without waiting for the data.
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Refreshes the supplier list with a wait cursor, passing true for blnReloadData.
        /// </summary>
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            await LoadSuppliers(true, true);
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the caller waits until the UI thread has run
        /// SetValue at Background priority. InitCtrls must create mDelegateProgressBar before any
        /// call.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            this.Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background, System.Windows.Controls.ProgressBar.ValueProperty, dblProgress);
        }

        /// <summary>
        /// Showing the bar also resets it to 0. Hiding it uses Collapsed, so the bar gives up its
        /// layout space.
        /// </summary>
        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible == true)
            {
                progressBar.Visibility = System.Windows.Visibility.Visible;
                this.ShowProgressBar(0);
            }
            else
            {
                progressBar.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the grid and bottom bar keep their layout space
        /// while invisible. LoadDataFromDB makes them visible once both dates pass validation.
        /// </summary>
        private void SetCtrlsVisible(bool blnVisible)
        {
            try
            {
                if (blnVisible == true)
                {
                    grd.Visibility = System.Windows.Visibility.Visible;
                    spBottom.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    grd.Visibility = System.Windows.Visibility.Hidden;
                    spBottom.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Asks sysFun to load the global customer/supplier cache, then copies the suppliers into
        /// mcolSuppliers and cboSupplier. NeedRefreshSupplier_SupplierDue is cleared only when the
        /// load reports true; otherwise the flag stays set and the combo's mouse-down handler loads
        /// again. The cursor is reset in finally even after an exception.
        /// </summary>
        private async Task LoadSuppliers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                }

                if (await sysFun.LoadCSToCollectionFromDB(false, blnReloadData))
                {
                    sysFun.CopyCSFromGlobal(cboSupplier, ref mcolSuppliers, false, false, false, true);
                    gVar.NeedRefreshSupplier_SupplierDue = false;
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
        /// Admins see both the export button and the view column. Other users need
        /// SupplierDueExport or SupplierStatementView equal to 1, and any other value hides the
        /// item. ViewDetail checks the same rule again.
        /// </summary>
        private void Permission()
        {
            try
            {

                if (gVar.gUser.SupplierDueExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.SupplierStatementView == 1)
                {
                    grd.Columns[COL_INDEX_VIEW].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    grd.Columns[COL_INDEX_VIEW].Visibility = System.Windows.Visibility.Collapsed;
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
                // Asks the database only when no reload is already pending, so a pending true is
                // never replaced by false.
                if (gVar.NeedReloadSupplier == false)
                {
                    gVar.NeedReloadSupplier = await sysFun.NeedReloadCS(false);
                }

                // Fills the page-size choices using the saved PAGE_SIZE value, which defaults to
                // "10". If nothing ends up selected, 10 is used; a non-numeric value makes
                // Int32.Parse throw into the catch.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(272, "PAGE_SIZE", "10"), 500);

                if (cboPageSize.SelectedValue == null)
                {
                    mintPageSize = 10;
                }
                else
                {
                    mintPageSize = Int32.Parse(cboPageSize.SelectedValue.ToString());
                }
                // First day of the current month, keeping the current time of day. For example, on
                // the 17th, AddDays(1 - 17) goes back 16 days to the 1st. The default range runs
                // from the 1st to today.
                dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                dateTo.SelectedDate = DateTime.Now;
                // HIDE_NO_ARREARS defaults to "1". Setting IsChecked here fires the
                // Checked/Unchecked handlers, which do not write while mblnIsFirstTimeLoading is
                // still true.
                if (Int32.Parse(sysFun.ReadIniByMsgIDAndUser(272, "HIDE_NO_ARREARS", "1")) == 1)
                {
                    chkHideNoArrears.IsChecked = true;
                }
                else
                {
                    chkHideNoArrears.IsChecked = false;
                }

                // Binds the static delegate to this instance's bar; it must come before the
                // ShowProgressBar call below.
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);

                // Hidden here keeps the bar's space, whereas SetProgressBarVisible(false)
                // collapses it.
                progressBar.Visibility = System.Windows.Visibility.Hidden;
                this.ShowProgressBar(0);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Disabling the button prevents a second search from starting while the load is awaited.
        /// The finally block re-enables it, resets the cursor and clears
        /// NeedRefreshData_SupplierDue even when the load failed.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                await RefreshGrid(true);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                gVar.NeedRefreshData_SupplierDue = false;
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }

        }

        /// <summary>
        /// Exports the whole DataTable, not just the visible page, together with the totals texts
        /// and the date range. With no rows it shows language text 30022 and returns before
        /// disabling anything.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mDataTable.Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                string strDateFrom = gFun.FormatDate(dateFrom.SelectedDate.Value);
                string strDateTo = gFun.FormatDate(dateTo.SelectedDate.Value);

                ExcelHelper.ExportARAP(false, mDataTable, strDateFrom, strDateTo, txtTotalBeginning.Text, txtTotalDebit.Text,
                                       txtTotalCredit.Text, txtTotalBalance.Text, txtCurrencyCodeTotal.Text);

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


        /// <summary>
        /// Opens a tab in the host MainWindow for msgId, passing -1 and nulls for every other
        /// argument.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int msgId)
        {
            MainWindow mainWindow = Window.GetWindow(this) as MainWindow;

            mainWindow.OpenTab(sender, e, msgId, -1, null, null, null, null, null, null);
        }


        /// <summary>
        /// Closes the shared small tooltip when the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Relies on grd_SelectionChanged having stored the id; with no selected row it does
        /// nothing.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrSupplierID == null) return;
                ViewDetail(sender, e, mstrSupplierID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Pressing Enter in the keywords box runs the same search as the button.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
            }
        }
        /// <summary>
        /// Both dates are required and from must not be later than to. Otherwise a language message
        /// is shown and the method returns, leaving mDataTable and mintTotal from the previous
        /// search. On any exception the message is shown and the old table is also kept.
        /// </summary>
        private async Task LoadDataFromDB(bool blnNeedGetTotalRec = true)
        {
            string strCmd;

            string strCondition = null;
            string strTable = null;
            string strDateFrom = null;
            string strDateTo = null;




            try
            {

                if (dateFrom.SelectedDate != null)
                {
                    strDateFrom = gFun.FormatDate(dateFrom.SelectedDate.Value);
                }
                else
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30016"));
                    return;
                }


                if (dateTo.SelectedDate != null)
                {
                    strDateTo = gFun.FormatDate(dateTo.SelectedDate.Value);
                }
                else
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30017"));
                    return;
                }
                // Begin checking date valid
                if ((dateFrom.SelectedDate != null && dateTo.SelectedDate != null))
                {
                    if ((dateFrom.SelectedDate > dateTo.SelectedDate))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30023"));
                        return;
                    }
                }
                // End checking date valid

                SetCtrlsVisible(true);
                // Each amount comes from a subquery over valid money_io rows of one supplier,
                // compared by day only. For example, with initial_due 100 and due_added 50 before
                // the start, beginning is 150. Purchase, return and freight rows of 30 and 20 in
                // range give debit 50, and a payment row of -40 gives credit 40 because its sign
                // is flipped. FORMAT returns text rounded to AmountDP places, and balance is
                // selected as an empty string.
                strCmd = "select distinct customer_supplier.row_id,customer_supplier.cs_code,customer_supplier.cs_name,customer_supplier.currency_id "
                        + " ,FORMAT((select customer_supplier.initial_due+ ifnull(sum(money_io.due_added),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id and  DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<" + gFun.SngQuote(strDateFrom) + ")," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as  beginning "
                        + " ,FORMAT((select ifnull(sum(money_io.due_added),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id and money_io.voucher_type_id in (" + ((int)gVar.VoucherType.Purchase).ToString() + "," + ((int)gVar.VoucherType.PurchaseReturn).ToString() + "," + ((int)gVar.VoucherType.Freight).ToString() + ") and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=" + gFun.SngQuote(strDateFrom) + " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=" + gFun.SngQuote(strDateTo) + ")," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as  debit "
                        + " ,FORMAT((select ifnull(sum(-money_io.due_added),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id and  money_io.voucher_type_id=" + ((int)gVar.VoucherType.Payment).ToString() + " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=" + gFun.SngQuote(strDateFrom) + " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=" + gFun.SngQuote(strDateTo) + ")," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as  credit "
                        + " ,'' balance ";
                // In multi-currency mode, currency columns come from the joined currency table.
                // The _pri columns scale each amount by its exchange rate; for example, due_added
                // 10 at ex_rate 3 adds 30 to debit_pri. STRCMP is nonzero when code and symbol
                // differ, giving "code symbol"; otherwise the result is the code followed by a
                // space.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strCmd += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                    strCmd += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                    strCmd += ",FORMAT((select customer_supplier.initial_due*customer_supplier.initial_ex_rate + ifnull(sum(money_io.due_added*money_io.ex_rate), 0) from money_io where money_io.is_valid = 1 and money_io.customer_supplier_id = customer_supplier.row_id and  DATE_FORMAT(money_io.voucher_date, '%Y-%m-%d') < " + gFun.SngQuote(strDateFrom) + ")," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as beginning_pri";
                    strCmd += ",FORMAT((select ifnull(sum(money_io.due_added*money_io.ex_rate),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id and  money_io.voucher_type_id in (" + ((int)gVar.VoucherType.Purchase).ToString() + ", " + ((int)gVar.VoucherType.PurchaseReturn).ToString() + "," + ((int)gVar.VoucherType.Freight).ToString() + ") and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=" + gFun.SngQuote(strDateFrom) + " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=" + gFun.SngQuote(strDateTo) + ")," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as  debit_pri";
                    strCmd += ",FORMAT((select ifnull(sum(-money_io.due_added*money_io.ex_rate),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id and  money_io.voucher_type_id=" + ((int)gVar.VoucherType.Payment).ToString() + " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=" + gFun.SngQuote(strDateFrom) + " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=" + gFun.SngQuote(strDateTo) + ")," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ")  as credit_pri,'' balance_pri ";
                }
                else
                {
                    // Otherwise every row gets the primary currency's symbol, code and combined
                    // text as quoted constants, and no _pri columns are selected.
                    strCmd += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strCmd += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strCmd += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol());
                    strCmd += " as currency_code_and_symbol ";
                }


                strTable = " from customer_supplier ";

                strCmd += strTable;
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    // A left join keeps suppliers without a matching currency row; their currency
                    // columns are null.
                    strCmd += " left join currency on customer_supplier.currency_id=currency.row_id ";
                }

                // Limits the rows to the current owner and the supplier type.
                strCondition = "  where customer_supplier.owner_id=" + gVar.gstrOwnerID + "  and (type=" + ((int)gVar.CustomerSupplierType.CSUPPLIER).ToString() + " or type=" + ((int)gVar.CustomerSupplierType.CSUPPLIER).ToString() + ")";

                // A selected item filters by exact row id. Otherwise any typed text filters by
                // name through gFun.SqlLike.
                if (cboSupplier.SelectedValue != null)
                {
                    strCondition += " and customer_supplier.row_id=" + cboSupplier.SelectedValue.ToString();
                }
                else if (cboSupplier.Text.Trim().Length > 0)
                {
                    strCondition += " and customer_supplier.cs_name like " + gFun.SqlLike(cboSupplier.Text.Trim());
                }


                // key word
                string strKeywords = txtKeywords.Text.Trim();
                // A keyword matches if it appears in the name, code, tax number or description.
                if (strKeywords.Length > 0)
                {
                    strCondition += " and (customer_supplier.cs_name like " + gFun.SqlLike(strKeywords) + " or customer_supplier.cs_code like " + gFun.SqlLike(strKeywords) + " or customer_supplier.invoice_tax_no like " + gFun.SqlLike(strKeywords) + " or customer_supplier.description like " + gFun.SqlLike(strKeywords) + ")";
                }


                strCmd += strCondition;
                // The grouping lets HAVING drop suppliers whose beginning, debit and credit are
                // all 0. These are the formatted text values, which MySQL converts to numbers for
                // the comparison.
                if (chkHideNoArrears.IsChecked == true)
                {
                    strCmd += " group by customer_supplier.row_id";
                    strCmd += " having beginning!=0 || debit!=0 || credit!=0";
                }

                strCmd += " order by customer_supplier.cs_code asc ";
                // Rows are ordered by supplier code. The table is then passed to
                // FinanceClass.CalculateBalanceARAP before its row count becomes mintTotal.
                mDataTable = await MySqlUtil.GetDataTableAsync(strCmd);
                FinanceClass.CalculateBalanceARAP(false, mDataTable);
                mintTotal = mDataTable.Rows.Count;
                gVar.NeedRefreshData_SupplierDue = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Without admin or statement-view rights this does nothing and shows no message. Both
        /// dates must be set, but unlike LoadDataFromDB it does not check their order. It then
        /// opens the supplier statement tab with the id and both formatted dates.
        /// </summary>
        private void ViewDetail(object sender, MouseButtonEventArgs e, string strSupplierID)
        {
            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.SupplierStatementView == 1)
                {
                    string strDateFrom = null;
                    string strDateTo = null;

                    if (dateFrom.SelectedDate == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30016"));
                        return;
                    }
                    strDateFrom = gFun.FormatDate(dateFrom.SelectedDate.Value);


                    if (dateTo.SelectedDate == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30017"));
                        return;
                    }
                    strDateTo = gFun.FormatDate(dateTo.SelectedDate.Value);




                    MainWindow mainWindow = Window.GetWindow(this) as MainWindow;
                    mainWindow.OpenTab(sender, e, (int)MsgId.SupplierStatement, -1, strSupplierID, strDateFrom, strDateTo, null, null, null);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Uses the clicked image's Tag as the supplier id and does nothing when Tag is null.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((sender as Image).Tag != null)
            {
                ViewDetail(sender, e, (sender as Image).Tag.ToString());
            }
        }

        /// <summary>
        /// Pressing Enter in the supplier box runs the search.
        /// </summary>
        private void cboSupplier_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
            }
        }

        /// <summary>
        /// The paging handlers only move mintCurPage; ShowCurPage redraws from the stored table.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Jumps to the page count that ShowCurPage last computed.
        /// </summary>
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Moves back only above page 1; a value below 1 is reset without redrawing.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage--;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        /// <summary>
        /// At or past the last page it clamps to the last page without redrawing.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage++;
                ShowCurPage(mintCurPage);
            }
        }


        /// <summary>
        /// Loaded can fire each time the control re-enters the visual tree. Focus is set only the
        /// first time, and a new search runs whenever another part has set
        /// NeedRefreshData_SupplierDue. The finally block clears the first-load flag even after an
        /// exception.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                    dateFrom.Focus();
                }

                if (gVar.NeedRefreshData_SupplierDue)
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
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

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copies the cell under the context menu to the clipboard via sysFun.
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Numbers rows across pages. For example, on page 3 with page size 10, the first row gets
        /// 0 + 1 + 20 = 21.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // No number increase at first column
            e.Row.Header = e.Row.GetIndex() + 1 + ((mintCurPage - 1) * mintPageSize);
        }

        /// <summary>
        /// On Enter, typed text is matched against the supplier list, and a match with a selected
        /// value starts the search at once. If there is no match, or the text has been emptied by
        /// another key, the list is loaded when empty and the combo search runs with this key
        /// event. Other keys with text present do nothing here.
        /// </summary>
        private async void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnIsNeedCheck = false;
            try
            {
                mLastKeyEventSearch = e;
                if (e.Key == Key.Return)
                {
                    bool blnResult = sysFun.cboCSTextMatch(sender, mcolSuppliers);

                    if (((ComboBox)sender).SelectedValue == null || blnResult == false)
                    {
                        blnIsNeedCheck = true;
                    }
                    else if (blnResult == true)
                    {
                        btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                        return;
                    }
                }
                else
                {
                    if (((ComboBox)sender).Text.Trim().Length <= 0)
                    {
                        blnIsNeedCheck = true;
                    }
                    else
                    {
                        blnIsNeedCheck = false;
                    }
                }

                if (blnIsNeedCheck)
                {
                    if (mcolSuppliers.Count == 0)
                    {
                        await LoadSuppliers(true, gVar.NeedReloadSupplier);
                    }

                    if (mcolSuppliers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolSuppliers);
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads suppliers when either list is empty or a refresh flag is set. It binds
        /// ItemsSource when it is missing, or when the combo is empty and has no text. When nothing
        /// is selected, it replays the last non-Enter key search once, then clears the stored
        /// event.
        /// </summary>
        private async void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (gVar.gcolSuppliers.Count == 0 || mcolSuppliers.Count == 0 || gVar.NeedRefreshSupplier_SupplierDue == true || gVar.NeedReloadSupplier == true)
                {
                    await LoadSuppliers(true, gVar.NeedReloadSupplier);
                }

                if (cboSupplier.ItemsSource == null || (cboSupplier.Items.Count == 0 && cboSupplier.Text.Trim().Length <= 0))
                {
                    cboSupplier.ItemsSource = mcolSuppliers;
                }

                if (cboSupplier.SelectedValue == null && !(mLastKeyEventSearch == null) && mLastKeyEventSearch.Key != Key.Return)
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolSuppliers);
                    mLastKeyEventSearch = null;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closes the tooltip and records the selected row's row_id for double-click and
        /// ViewDetail.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView selectRow = (DataRowView)grd.SelectedItem;
                    mstrSupplierID = selectRow.Row["row_id"].ToString();
                }
                else
                {
                    mstrSupplierID = null;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Saves the checkbox state only; the list is not re-queried until the next search.
        /// </summary>
        private void chkHideNoArrears_Checked(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading) return;
            sysFun.WriteIniByMsgIDAndUser(272, "HIDE_NO_ARREARS", "1");
        }

        private void chkHideNoArrears_Unchecked(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading) return;
            sysFun.WriteIniByMsgIDAndUser(272, "HIDE_NO_ARREARS", "0");
        }

        /// <summary>
        /// Opening the drop-down on typed input lets the user see matching suppliers.
        /// </summary>
        private void cboSupplier_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (((ComboBox)sender).IsDropDownOpen == false)
            {
                ((ComboBox)sender).IsDropDownOpen = true;

            }
        }

        /// <summary>
        /// Ignored during first loading or before any data has been loaded. Resets to page 1 and
        /// redraws from the stored table. A null selection falls back to 10 without saving; any
        /// other value is saved.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mblnIsFirstTimeLoading && mDataTable != null)
            {
                mintCurPage = 1;
                if (cboPageSize.SelectedValue == null)
                {
                    mintPageSize = 10;
                }
                else
                {
                    mintPageSize = Int32.Parse(cboPageSize.SelectedValue.ToString());
                    sysFun.WriteIniByMsgIDAndUser(272, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                }

                ShowCurPage(mintCurPage);
            }
        }

        /// <summary>
        /// Always starts at page 1, loads the data, then draws the page and the totals bar. If
        /// LoadDataFromDB returns early on a date check, the previous table and totals are drawn
        /// again.
        /// </summary>
        private async Task RefreshGrid(bool blnNeedGetTotalRec = true)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                mintCurPage = 1;
                await LoadDataFromDB(blnNeedGetTotalRec);
                ShowCurPage(mintCurPage);
                FinanceClass.ShowTotalBarOnARAP(false, mDataTable, txtTotalBeginning,
                                            txtTotalDebit, txtTotalCredit, txtTotalBalance,
                                            txtCurrencyCodeTotal);

                SetProgressBarVisible(false);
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
        /// The page count is rounded up and is at least 1. For example, 23 rows at size 10 give 23
        /// / 10 = 2, and remainder 3 adds one page, making 3. Zero rows still give 1. intCurPage is
        /// clamped locally only, so mintCurPage itself is left unchanged.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                txtTotalRecords.Text = Convert.ToString(mintTotal);
                mintTotalPage = mintTotal / mintPageSize;
                if ((mintTotal % mintPageSize) > 0)
                {
                    mintTotalPage++;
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
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // With one page all navigation is hidden. Otherwise First/Prev are hidden on page
                // 1 and Next/Last on the last page.
                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (intCurPage == 1)
                    {
                        btnFirstPage.Visibility = Visibility.Hidden;
                        btnPrevPage.Visibility = Visibility.Hidden;
                        btnNextPage.Visibility = Visibility.Visible;
                        btnLastPage.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (intCurPage > 1 && intCurPage < mintTotalPage)
                        {
                            btnFirstPage.Visibility = Visibility.Visible;
                            btnPrevPage.Visibility = Visibility.Visible;
                            btnNextPage.Visibility = Visibility.Visible;
                            btnLastPage.Visibility = Visibility.Visible;
                        }
                        else if (intCurPage == mintTotalPage)
                        {
                            btnFirstPage.Visibility = Visibility.Visible;
                            btnPrevPage.Visibility = Visibility.Visible;
                            btnNextPage.Visibility = Visibility.Hidden;
                            btnLastPage.Visibility = Visibility.Hidden;
                        }
                    }

                }

                if (mDataTable.Rows.Count > 0)
                {
                    // The slice starts at (page - 1) * size. For example, page 3 at size 10 passes
                    // start 20 and size 10 to DataTablePaging.
                    int lngStartRecNo = (int)(mintPageSize * (intCurPage - 1));

                    if (lngStartRecNo < 0) lngStartRecNo = 0;

                    grd.ItemsSource = gFun.DataTablePaging(mDataTable, lngStartRecNo, mintPageSize).DefaultView;
                }
                else
                {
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
