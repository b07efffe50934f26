/*
 * Lists internal goods issue vouchers in a paged grid. InitAsync fills the filter combos and sets
 * permissions, then queues RefreshGrid on the dispatcher. RefreshGrid resets to page one, runs
 * LoadDataFromDB and shows the result through ShowCurPage. LoadDataFromDB builds one SQL query
 * from the keyword, date, handler, department and warehouse filters, and when costs are shown it
 * first recalculates costs for the goods in the date range. All matching rows are kept in the
 * static mDataTable, which every instance of this control shares, so paging, page-size changes and
 * the row removal after a delete never go back to the database.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Threading.Tasks;
using MySqlConnector;
using seltalor.Util;

namespace seltalor.Inventory
{
    public partial class InternalGoodsIssueList : UserControl
    {
        #region Global variables

        /// <summary>
        /// Message ID of this list. It keys the stored page size and is passed to the cost
        /// recalculation.
        /// </summary>
        private const int InternalGoodsIssueListMsgID = 357;
        /// <summary>
        /// Message ID passed to OpenTab to open the voucher form in view, edit or add mode.
        /// </summary>
        private const int InternalGoodsIssueMsgID = 356;
        /// <summary>
        /// Voucher type of the stock_io rows that belong to these vouchers; every query here
        /// filters stock_io by it.
        /// </summary>
        private const int InternalGoodsIssueVoucherType = 15;

        /// <summary>
        /// All rows of the last search. ShowCurPage pages through it and RemoveData edits it; being
        /// static, it is shared by every instance.
        /// </summary>
        private static DataTable mDataTable = null;
        /// <summary>
        /// row_id of the selected grid row, or null when nothing is selected. It is set in
        /// grd_SelectionChanged and read on double-click.
        /// </summary>
        private string mstrRowID;
        /// <summary>
        /// True until the first Loaded event ends. It blocks the Loaded reload and the page-size
        /// handler during start-up.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// Index of the grid column that holds the cost; SetVisibleForCost shows or hides it.
        /// </summary>
        private static int INDEX_COST = 6;
        /// <summary>
        /// Current page, starting at 1. ShowCurPage clamps it into 1..mintTotalPage.
        /// </summary>
        private static int mintCurPage = 1;
        /// <summary>
        /// Page count worked out by the last ShowCurPage, which never leaves it below 1.
        /// </summary>
        private static int mintTotalPage = 0;
        /// <summary>
        /// Page size that grd_LoadingRow uses to number rows across pages. ShowCurPage overwrites
        /// it from cboPageSize.
        /// </summary>
        private static int mintPageSize = 10;

        #endregion

        #region Delegate definition

        private delegate void ThreadDelegate();

        /// <summary>
        /// Matches DependencyObject.SetValue, so the progress bar's SetValue can be invoked through
        /// the dispatcher.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);

        /// <summary>
        /// Bound in InitCtrls to this control's progressBar.SetValue, so InitCtrls must run before
        /// any ShowProgressBar call.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar = null;

        #endregion

        #region Background thread

        /// <summary>
        /// Starts DoBackgroudWork through the delegate's BeginInvoke, so InitAsync returns without
        /// waiting for the first load.
        /// </summary>
        private void BeginThreadDelegate()
        {
            try
            {
                ThreadDelegate MyThreadDelegate = new ThreadDelegate(DoBackgroudWork);
                MyThreadDelegate.BeginInvoke(null, null);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Does no UI work itself. It queues RefreshGrid on the dispatcher at Normal priority,
        /// where the controls may be touched.
        /// </summary>
        private void DoBackgroudWork()
        {
            try
            {
                // The async lambda returns void, so the queued call does not wait for RefreshGrid;
                // RefreshGrid shows its own errors.
                ThreadDelegate MyDelegate = new ThreadDelegate(async () =>
                {
                    await RefreshGrid();
                });
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, MyDelegate);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        #endregion
        public InternalGoodsIssueList()
        {
            InitializeComponent();
        }

        #region Initialize Task

        /// <summary>
        /// Entry point after construction. Order matters: InitCtrls binds the progress delegate and
        /// fills the combos that LoadDataFromDB reads, so it must finish before the background
        /// refresh is queued.
        /// </summary>
        public async Task InitAsync()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Cleared because the refresh queued below loads fresh data.
                gVar.NeedRefreshInternalStockoutQuery = false;
                await InitCtrls();
                this.Permission();
                // Grid and totals stay hidden until RefreshGrid has rows to show.
                this.SetVisible(false);
                this.SetVisibleForCost();
                BeginThreadDelegate();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                // Resets only this method's wait cursor. RefreshGrid sets its own when it later
                // runs on the dispatcher.
                Mouse.OverrideCursor = null;
            }
        }

        #endregion
        /// <summary>
        /// The first Loaded event reloads nothing, since InitAsync has already queued the first
        /// load. Later Loaded events reload only when the shared NeedRefreshInternalStockoutQuery
        /// flag is set.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.mblnIsFirstTimeLoading == false)
                {
                    if (gVar.NeedRefreshInternalStockoutQuery)
                    {
                        await this.RefreshGrid();
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared after the check above, so the first Loaded event never reloads. From
                // then on cboPageSize_SelectionChanged also reacts.
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the grid and totals keep their layout space while
        /// data loads.
        /// </summary>
        private void SetVisible(bool blnVisible)
        {
            if (blnVisible)
            {
                grd.Visibility = Visibility.Visible;
                spTotal.Visibility = Visibility.Visible;
            }
            else
            {
                grd.Visibility = Visibility.Hidden;
                spTotal.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Sets the progress bar value through Dispatcher.Invoke at Background priority, so the
        /// value is always set on the UI thread whichever thread calls this.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            this.Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background, ProgressBar.ValueProperty, dblProgress);
        }

        /// <summary>
        /// Only the add button depends on rights here. Per-row edit and delete rights are worked
        /// out in ShowCurPage and HasRightModifyVoucher.
        /// </summary>
        private void Permission()
        {
            if (gVar.gUser.InternalStockOutAdd == 1 || gVar.gUser.IsAdmin == 1)
            {
                this.btnAddNew.Visibility = Visibility.Visible;
            }
            else
            {
                this.btnAddNew.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Prepares the filter controls and the progress delegate. Errors are shown but not
        /// rethrown, so InitAsync carries on with whatever has loaded.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {
                // Must be set before any ShowProgressBar call; Dispatcher.Invoke cannot run a null
                // delegate.
                mDelegateProgressBar = new UpdateProgressBarDelegate(this.progressBar.SetValue);

                await EmployeeClass.cboLoadEmployee(cboHandledBy, -1, null, true, true, false, false, false, false, false);
                // First day of the month three months back, for example 17 May gives 1 May and
                // then 1 Feb.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-3);
                // The page size comes from this user's stored setting under this list's message
                // ID, with "20" as the default.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(InternalGoodsIssueListMsgID, "PAGE_SIZE", "20"), 500);
                await sysFun.cboLoadDept(this.cboDept);
                WarehouseUtil.cboLoadWarehouse(this.cboWarehouse, true, false, 0);

                // The total captions use the primary currency, the same currency the cost query
                // gives every row.
                txtCurrencyCodeTotal.Text = gVar.PrimaryCurrency.CurrencyCode;
                txtCurrencyCodeAndSymbolTotalAmount.Text = gVar.PrimaryCurrency.CurrencySymbol;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Cost column and cost totals appear only when the user may view cost and chkShowCost is
        /// checked; either condition alone hides them.
        /// </summary>
        private void SetVisibleForCost()
        {
            try
            {
                if (sysFun.CanViewCost() && chkShowCost.IsChecked == true)
                {
                    grd.Columns[INDEX_COST].Visibility = Visibility.Visible;
                    spCurrency.Visibility = Visibility.Visible;
                    spTotalAmount.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_COST].Visibility = Visibility.Collapsed;
                    spCurrency.Visibility = Visibility.Collapsed;
                    spTotalAmount.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Always restarts at page one, since a new search may have fewer pages than the current
        /// page number.
        /// </summary>
        public async Task RefreshGrid()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                mintCurPage = 1;
                // Search is disabled during the load so a second click cannot start an overlapping
                // query; finally enables it again.
                this.btnSearch.IsEnabled = false;
                this.SetVisible(false);
                await LoadDataFromDB();
                ShowCurPage(mintCurPage);
                // Clearing the flag stops the next Loaded event from loading again.
                gVar.NeedRefreshInternalStockoutQuery = false;
                this.SetVisible(true);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                this.btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }

        }

        /// <summary>
        /// Builds and runs the list query and stores the result in mDataTable. Errors are shown
        /// here and not rethrown, so RefreshGrid then pages whatever mDataTable already holds.
        /// </summary>
        private async Task LoadDataFromDB()
        {
            string strWhere = "";
            string strDateFrom = null;
            string strDateTo = null;
            try
            {
                this.progressBar.Visibility = Visibility.Visible;
                this.ShowProgressBar(0);
                // The from date is formatted with false and the to date with true as the second
                // argument. Both strings feed the cost pre-query and the main filter.
                if (dateVoucherFrom.SelectedDate != null)
                {
                    strDateFrom = gFun.FormatDateTime(dateVoucherFrom.SelectedDate.Value, false);
                }
                if (dateVoucherTo.SelectedDate != null)
                {
                    strDateTo = gFun.FormatDateTime(dateVoucherTo.SelectedDate.Value, true);
                }
                // Applied again on every load, so a change to chkShowCost takes effect at the next
                // search.
                SetVisibleForCost();
                string strSql;
                string strIDs;
                // When costs are shown, costs are first recalculated for the distinct goods issued
                // in the date range. A false result from CaculateAllCost ends the load here and
                // leaves mDataTable unchanged.
                if (chkShowCost.IsChecked == true && sysFun.CanViewCost())
                {
                    strSql = "select GROUP_CONCAT(distinct goods_id SEPARATOR ',') from stock_io " +
                             " where owner_id=" + gVar.gstrOwnerID +
                             " and voucher_type_id=" + InternalGoodsIssueVoucherType.ToString();
                    if (strDateFrom != null)
                    {
                        strSql = strSql + " and voucher_date>=" + gFun.SngQuote(strDateFrom);
                    }
                    if (strDateTo != null)
                    {
                        strSql = strSql + " and voucher_date<=" + gFun.SngQuote(strDateTo);
                    }
                    // GROUP_CONCAT returns one comma list such as "12,15,40". It goes through
                    // RemoveExtraChar with "," and is then wrapped as "(12,15,40)" for
                    // CaculateAllCost.
                    strIDs = gFun.RemoveExtraChar(await MySqlUtil.GetSingleValueAsync(strSql), ",");
                    // With no matching goods nothing is recalculated, and the list still loads.
                    if (strIDs != null && strIDs.Length > 0)
                    {
                        strIDs = "(" + strIDs + ")";
                        bool blnResult = await CostClass.CaculateAllCost(InternalGoodsIssueListMsgID, this, true, strIDs);
                        if (!blnResult)
                        {
                            return;
                        }
                    }
                }

                // distinct collapses the repeated voucher rows caused by joining one voucher to
                // its many stock_io lines. is_updated_date, has_right_edit and has_right_delete
                // start at 0 and are filled per row in ShowCurPage. total_qty_new is a MySQL
                // FORMAT string: for example 1234.5 with two decimals becomes 1,234.50 in an en_US
                // locale.
                strSql = "select distinct internal_stockout.*,dept.dept_name " +
                        ",0 as is_updated_date" +
                        ",DATE_FORMAT(internal_stockout.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new " +
                        ",DATE_FORMAT(internal_stockout.modified_datetime,'%Y-%m-%d %H:%i:%s') as modified_datetime_new " +
                        ",0 as has_right_edit,0 as has_right_delete " +
                        ",tbl_handled_by.fullname as handled_by_name " +
                        ",prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name " +
                        ",FORMAT(internal_stockout.total_qty," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_qty_new";
                // The cost column depends on CanViewCost alone, not on chkShowCost. It is a
                // correlated subquery, so it sums every line of the voucher whatever the keyword
                // or warehouse filters match. For example, lines of 3 units at 2.50 and 1 unit at
                // 4 give 11.50, rounded to AmountDP; abs makes negative quantities count as
                // positive.
                if (sysFun.CanViewCost())
                {
                    strSql = strSql + ",(select round(sum(avg_unit_cost_su*abs(qty_small_unit))," + gVar.SysPara.AmountDP.ToString() + ") from stock_io " +
                               " where stock_io.owner_id=" + gVar.gstrOwnerID +
                               " and voucher_type_id=" + InternalGoodsIssueVoucherType.ToString() +
                               " and stock_io.voucher_id=internal_stockout.row_id) as cost_new ";

                    // Every row is labelled with the primary currency and an exchange rate of 1.
                    strSql = strSql + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ,1 as ex_rate_new " +
                           "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new " +
                           "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                }
                // stock_io is joined to reach goods, brand and warehouse for filtering. Because
                // the WHERE below tests stock_io.voucher_type_id, a voucher with no stock_io line
                // of that type drops out despite the left join.
                strSql = strSql + " from internal_stockout " +
                " left join employee as tbl_handled_by on tbl_handled_by.row_id=internal_stockout.handled_by " +
                " left join user as prepare_person on prepare_person.user_id=internal_stockout.created_by " +
                " left join user as modify_person on modify_person.user_id=internal_stockout.modified_by " +
                " left join stock_io on stock_io.voucher_id=internal_stockout.row_id " +
                " left join dept on dept.dept_id=internal_stockout.dept_id " +
                " left join goods on goods.goods_id=stock_io.goods_id " +
                " left join brand on brand.brand_id=goods.brand_id ";

                // The batch table is joined only when batch numbers are enabled, and the keyword
                // filter searches it under the same setting, so the two checks must stay in step.
                if (gVar.SysPara.EnabledBatchNo)
                {
                    strSql = strSql + " left join goods_batch_no on goods_batch_no.batch_id=stock_io.batch_id ";
                }

                strSql = strSql + " where internal_stockout.owner_id=" + gVar.gstrOwnerID +
                " and stock_io.voucher_type_id=" + InternalGoodsIssueVoucherType.ToString();

                // The keyword is trimmed and lowercased. An empty keyword adds no OR group at all.
                string strKeyWord = txtKeywords.Text.Trim().ToLower();
                if (strKeyWord.Length > 0)
                {
                    strWhere = " and (" +
                    "goods.goods_name like " + gFun.SqlLike(strKeyWord) +
                    " or brand.brand_name like " + gFun.SqlLike(strKeyWord) +
                    " or goods.goods_code like " + gFun.SqlLike(strKeyWord) +
                    " or goods.barcode like " + gFun.SqlLike(strKeyWord) +
                    " or goods.model like " + gFun.SqlLike(strKeyWord) +
                    " or goods.spec like " + gFun.SqlLike(strKeyWord) +
                    " or stock_io.remark like " + gFun.SqlLike(strKeyWord) +
                    " or internal_stockout.voucher_no like " + gFun.SqlLike(strKeyWord) +
                    " or internal_stockout.description like " + gFun.SqlLike(strKeyWord);

                    if (gVar.SysPara.EnabledBatchNo)
                    {
                        strWhere = strWhere + " or goods_batch_no.batch_no like " + gFun.SqlLike(strKeyWord);
                    }

                    // When GS1 parsing is enabled and the keyword parses, its GTIN is also matched
                    // against goods.barcode, so a full GS1 string still finds goods by their plain
                    // barcode.
                    if (gVar.SysPara.enabledGs1DatabarExpandedComposite)
                    {
                        GS1Class gs1 = sysFun.ParseGS1(strKeyWord);
                        if (gs1 != null)
                        {
                            strWhere = strWhere + " or goods.barcode like " + gFun.SqlLike(gs1.GTIN);
                        }
                    }

                    // Closes the OR group, so the date and combo conditions that follow are ANDed
                    // with the whole keyword test.
                    strWhere = strWhere + ")";
                }

                // Tests SelectedDate again rather than strDateFrom. The two agree, because
                // strDateFrom is set exactly when SelectedDate is not null.
                if (dateVoucherFrom.SelectedDate != null)
                {
                    strWhere = strWhere + " and internal_stockout.voucher_date>=" + gFun.SngQuote(strDateFrom);
                }

                if (dateVoucherTo.SelectedDate != null)
                {
                    strWhere = strWhere + " and internal_stockout.voucher_date<=" + gFun.SngQuote(strDateTo);
                }

                // Each combo adds a condition only when it has a selected value.
                if (cboHandledBy.SelectedValue != null)
                {
                    strWhere = strWhere + " and internal_stockout.handled_by=" + cboHandledBy.SelectedValue.ToString();
                }

                if (cboDept.SelectedValue != null)
                {
                    strWhere = strWhere + " and internal_stockout.dept_id=" + cboDept.SelectedValue.ToString();
                }

                if (cboWarehouse.SelectedValue != null)
                {
                    strWhere = strWhere + " and stock_io.warehouse_id=" + cboWarehouse.SelectedValue.ToString();
                }

                if (strWhere.Length > 0)
                {
                    strSql = strSql + strWhere;
                }

                // Newest first. row_id orders vouchers that share a date, so the contents of each
                // page stay stable.
                strSql = strSql + " order by internal_stockout.voucher_date desc, internal_stockout.row_id desc ";
                // Replaces the whole cached table; paging never queries again.
                mDataTable = await MySqlUtil.GetDataTableAsync(strSql);

                this.ShowProgressBar(90);

                // Totals cover every matching row, not just the current page.
                sysFun.SummaryAmount(mDataTable, "total_qty_new", txtTotalQty);
                if (sysFun.CanViewCost())
                {
                    sysFun.SummaryAmount(mDataTable, "cost_new", txtTotalAmount, true);
                }
                this.ShowProgressBar(100);

                this.progressBar.Visibility = Visibility.Hidden;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Clears only the keyword and dates. The combos keep their selection, and the grid is not
        /// reloaded until the next search.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtKeywords.Text = "";
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers show the absolute row number. For example, the third row on page 2 with
            // page size 10 shows 2 + 1 + 10 = 13, because GetIndex counts from 0.
            e.Row.Header = e.Row.GetIndex() + 1 + ((mintCurPage - 1) * mintPageSize);
        }

        /// <summary>
        /// Opens the voucher form read-only for the row_id held in the image's Tag. The grid is
        /// disabled meanwhile to block repeated clicks.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                grd.IsEnabled = false;
                string strID;
                strID = ((Image)sender).Tag.ToString();
                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                parentWindow.OpenTab(sender, e, InternalGoodsIssueMsgID, (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, strID, null, null, null, null, null);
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
        /// Same as imgView_MouseLeftButtonDown, but opens the form in edit mode.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                grd.IsEnabled = false;
                string strID;
                strID = ((Image)sender).Tag.ToString();
                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                parentWindow.OpenTab(sender, e, InternalGoodsIssueMsgID, (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, strID, null, null, null, null, null);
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
        /// Removes the first row of mDataTable whose row_id equals strId. If no row matches,
        /// nothing changes.
        /// </summary>
        private void RemoveData(string strId)
        {
            int x;
            try
            {
                x = 0;
                while (x < mDataTable.Rows.Count)
                {
                    if (mDataTable.Rows[x]["row_id"].ToString().Equals(strId))
                    {
                        mDataTable.Rows.RemoveAt(x);
                        break;
                    }
                    x = x + 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the voucher number and date through a parameter, asks for confirmation showing the
        /// number, then deletes through DeleteClass with that date. On success it removes the row
        /// from mDataTable and redraws the current page without a new query.
        /// </summary>
        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strVoucherNo = null;
            string strVoucherDate = null;
            string strSql;
            try
            {
                string strId;
                strId = ((Image)sender).Tag.ToString();
                strSql = " select voucher_no,DATE_FORMAT(voucher_date, '%Y-%m-%d %H:%i:%s') as voucher_date_new " +
                            " from internal_stockout where row_id=@row_id";

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                using (var cmd = new MySqlCommand(strSql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@row_id", strId);
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        // If no row is found, the number and date stay null and the prompt shows
                        // no number.
                        if (await dr.ReadAsync())
                        {
                            strVoucherDate = dr["voucher_date_new"].ToString();
                            strVoucherNo = dr["voucher_no"].ToString();
                        }
                    }
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30293") + "\n" +
                                gFun.ReadTextFromLanguage("10405") + strVoucherNo,
                                gFun.ReadTextFromLanguage("30021"),
                               MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    bool blnResult = await DeleteClass.DeleteInternalStockOut(strId, strVoucherDate);
                    if (blnResult)
                    {
                        // These shared flags mark the goods, inventory report, inventory detail
                        // and batch list screens for reloading.
                        gVar.NeedRefreshGoods_Goods = true;
                        gVar.NeedRefresh_InventoryReport = true;
                        gVar.NeedRefresh_InventoryDetail = true;
                        gVar.NeedRefresh_BatchNoList = true;

                        this.RemoveData(strId);
                        // ShowCurPage clamps the page. For example, with 11 rows and page size 10,
                        // deleting the only row on page 2 leaves 1 page, so page 1 is shown.
                        ShowCurPage(mintCurPage);

                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // ShowCurPage clamps this value, so a 0 here before any load still shows page 1.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// At page 1 or below, the else branch only repairs the value and does not redraw.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage--;
                ShowCurPage(mintCurPage);
            }
            else
            {
                if (mintCurPage < 1)
                {
                    mintCurPage = 1;
                }
            }
        }

        /// <summary>
        /// On the last page, the value is only reset to mintTotalPage, with no redraw.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage < mintTotalPage)
            {
                mintCurPage++;
                ShowCurPage(mintCurPage);
            }
            else
            {
                mintCurPage = mintTotalPage;
            }
        }

        /// <summary>
        /// Sets the cursor here as well as in RefreshGrid; RefreshGrid's finally resets it before
        /// this finally runs.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                await RefreshGrid();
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
        /// Enter in the keyword box raises the search button's Click, so it follows the same path
        /// as a click.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }

        /// <summary>
        /// Opens an empty voucher form in add mode; no row id is passed.
        /// </summary>
        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                parentWindow.OpenTab(sender, e, InternalGoodsIssueMsgID, (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD, null, null, null, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns true for admins, and for users with InternalStockOutEdit who either may edit
        /// other users' vouchers or created this voucher; every other case returns false. A user
        /// without InternalStockOutEdit gets false with no message. Errors, such as a created_by
        /// value that is null or not a number, are shown and also give false.
        /// </summary>
        private async Task<bool> HasRightModifyVoucher(string strId, bool blnShowMsg = true)
        {
            bool blnHasRight = false;
            try
            {
                if (gVar.gUser.IsAdmin == 1)
                {
                    blnHasRight = true;
                }
                else
                {
                    if (gVar.gUser.InternalStockOutEdit == 1)
                    {
                        if (gVar.gUser.EditOtherVoucher == 1)
                        {
                            blnHasRight = true;
                        }
                        else
                        {
                            string strSql;
                            // Compares the voucher's creator with the current UserID. blnShowMsg
                            // controls only the message for this not-the-creator case.
                            strSql = "select created_by from internal_stockout where row_id=" + strId;
                            string strCreatedBy;
                            strCreatedBy = await MySqlUtil.GetSingleValueAsync(strSql);
                            int intCreatedBy;
                            intCreatedBy = int.Parse(strCreatedBy);
                            if (intCreatedBy != gVar.gUser.UserID)
                            {
                                if (blnShowMsg)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                                }
                                blnHasRight = false;
                                return blnHasRight;

                            }
                            else
                            {
                                blnHasRight = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return blnHasRight;
        }

        /// <summary>
        /// Opens the selected voucher for editing when HasRightModifyVoucher allows it, and
        /// read-only otherwise. Passing false keeps the refusal message quiet, because view mode is
        /// the fallback. With no selection it does nothing.
        /// </summary>
        private async void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrRowID == null)
                {
                    return;
                }
                grd.IsEnabled = false;

                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                if (await HasRightModifyVoucher(mstrRowID, false))
                {
                    parentWindow.OpenTab(sender, e, InternalGoodsIssueMsgID, (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, mstrRowID, null, null, null, null, null);
                }
                else
                {
                    parentWindow.OpenTab(sender, e, InternalGoodsIssueMsgID, (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, mstrRowID, null, null, null, null, null);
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

        /// <summary>
        /// Closes the shared tooltip when the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Keeps mstrRowID in step with the selection. Grid items are DataRowViews of the page
        /// table built in ShowCurPage.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    System.Data.DataRowView item = (System.Data.DataRowView)(grd.SelectedItem);
                    mstrRowID = item.Row["row_id"].ToString();
                }
                else
                {
                    mstrRowID = null;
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
        /// Ignored during start-up, so filling the combo in InitCtrls neither writes the setting
        /// nor pages before any data exists. After that, the new size is saved for this user and
        /// paging restarts at page one.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
            {
                return;
            }
            mintCurPage = 1;
            if (cboPageSize.SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser(InternalGoodsIssueListMsgID, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Shows one page of mDataTable. It counts the pages, clamps the requested page, sets the
        /// navigation buttons, then copies that page's rows into a new table and binds it. Errors,
        /// including a null mDataTable, are caught and shown.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int fromR;
                int toR;
                int intPageSize;

                if (cboPageSize.SelectedValue == null)
                {
                    intPageSize = 10;
                }
                else
                {
                    // The combo's selected value must parse as an int.
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }
                mintPageSize = intPageSize;

                int intTotalRecord = mDataTable.Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intTotalRecord);
                // Division rounded up, with a floor of 1. For example, 25 rows at size 10 give 2 +
                // 1 = 3 pages, and 0 rows give 1 page.
                mintTotalPage = intTotalRecord / intPageSize;
                if (intTotalRecord % intPageSize > 0)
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
                mintCurPage = intCurPage;

                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // A single page shows no navigation buttons. Page one shows only next and last,
                // the last page shows only first and previous, and pages in between show all four.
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
                else if (intCurPage > 1 && intCurPage < mintTotalPage)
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

                int i;
                // Clone copies only the schema. Imported rows are copies, so the rights and date
                // values written below change only this page table, not mDataTable.
                DataTable dt = new DataTable();
                dt = mDataTable.Clone();
                // For example, page 3 at size 10 covers rows 20..29, cut to 20..24 when there are
                // 25 rows. With no rows, toR becomes -1 and nothing is copied.
                fromR = intPageSize * (intCurPage - 1);
                if (fromR < 0)
                {
                    fromR = 0;
                }
                toR = fromR + intPageSize - 1;
                if (toR > intTotalRecord - 1)
                {
                    toR = intTotalRecord - 1;
                }
                for (i = fromR; i <= toR; i++)
                {
                    dt.ImportRow(mDataTable.Rows[i]);
                }
                for (i = 0; i < dt.Rows.Count; i++)
                {
                    // Row rights: admins get edit and delete. The creator gets them from
                    // InternalStockOutEdit and InternalStockOutDelete, and other users get them
                    // only when EditOtherVoucher is also set.
                    int nHasRightEdit = 0;
                    int nHasRightRemove = 0;
                    int intCreatedBy;
                    intCreatedBy = int.Parse(dt.Rows[i]["created_by"].ToString());

                    if (gVar.gUser.IsAdmin == 1)
                    {
                        nHasRightEdit = 1;
                        nHasRightRemove = 1;
                    }
                    else
                    {
                        if (intCreatedBy == gVar.gUser.UserID)
                        {
                            if (gVar.gUser.InternalStockOutEdit == 1)
                            {
                                nHasRightEdit = 1;
                            }
                            if (gVar.gUser.InternalStockOutDelete == 1)
                            {
                                nHasRightRemove = 1;
                            }
                        }
                        else
                        {
                            if (gVar.gUser.EditOtherVoucher == 1)
                            {
                                if (gVar.gUser.InternalStockOutEdit == 1)
                                {
                                    nHasRightEdit = 1;
                                }
                                if (gVar.gUser.InternalStockOutDelete == 1)
                                {
                                    nHasRightRemove = 1;
                                }
                            }
                        }
                    }
                    dt.Rows[i]["has_right_edit"] = nHasRightEdit;
                    dt.Rows[i]["has_right_delete"] = nHasRightRemove;
                    // is_updated_date keeps a row's dates from being formatted twice. Each page
                    // copy starts from mDataTable, where the flag is still 0, so the raw dates are
                    // formatted again each time a page is shown.
                    if (int.Parse(dt.Rows[i]["is_updated_date"].ToString()) == 0)
                    {
                        dt.Rows[i]["voucher_date_new"] = gFun.FoarmatDateTimeWithSysFormat(dt.Rows[i]["voucher_date_new"].ToString());
                        dt.Rows[i]["modified_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(dt.Rows[i]["modified_datetime_new"].ToString());
                        dt.Rows[i]["is_updated_date"] = 1;
                    }
                }
                // The grid keeps the DefaultView. Disposing the DataTable does not clear its rows,
                // so the bound view still shows them.
                grd.ItemsSource = dt.DefaultView;
                dt.Dispose();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}
