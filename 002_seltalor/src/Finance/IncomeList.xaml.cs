/*
 * Lists the current owner's income vouchers in a paged, filterable grid shown inside the main
 * window's tabs. InitAsync must run first: InitCtrls fills the category and page-size combos and
 * sets the default start date, RefreshGrid queries every matching row into mDataTable, and
 * ShowCurPage copies one page of that table into the grid, filling per-row edit and delete flags
 * from the user's rights. Search, Enter in the keyword box and a flagged reload on Loaded all go
 * through RefreshGrid, which resets to page one; the paging buttons and the page-size combo only
 * re-slice the cached table. View, edit, add and double-click open tabs through
 * MainWindow.OpenTab.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace seltalor.Finance
{
    /// <summary>
    /// IncomeList.xaml 的交互逻辑
    /// </summary>
    public partial class IncomeList : UserControl
    {
        /// <summary>
        /// True until the first Loaded event finishes; on later Loaded events, when the control is
        /// shown again, a search may run instead.
        /// </summary>
        bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// Every row matching the last query, kept whole so paging can slice it without going back
        /// to the database. This field and the paging fields are static, so all IncomeList
        /// instances share them.
        /// </summary>
        private static DataTable mDataTable;
        /// <summary>
        /// 1-based page number; RefreshGrid and a page-size change reset it to 1.
        /// </summary>
        private static int mintCurPage = 1;
        /// <summary>
        /// Set by ShowCurPage from the row count and page size; it is at least 1 after any
        /// ShowCurPage.
        /// </summary>
        private static int mintTotalPage = 0;
        /// <summary>
        /// Page size last used by ShowCurPage, which grd_LoadingRow reads to number rows across
        /// pages.
        /// </summary>
        private static int mintPageSize = 10;
        /// <summary>
        /// income_id of the selected grid row, or null; grd_SelectionChanged keeps it for the
        /// double-click handler.
        /// </summary>
        private string mstrRowID;
        public IncomeList()
        {
            InitializeComponent();
        }
        public async Task InitAsync()
        {
            try
            {
                // Runs before RefreshGrid because the query reads the category and start date, and
                // ShowCurPage reads the page-size combo, all of which InitCtrls fills.
                await InitCtrls();
                await RefreshGrid();
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first Loaded follows InitAsync, which has already queried, so a pending
                // refresh flag is simply cleared.
                if(mblnIsFirstTimeLoading)
                {
                    gVar.NeedRefreshOtherIncomeQuery = false;
                }
                else if (gVar.NeedRefreshOtherIncomeQuery)
                {
                    // Raising Click reuses btnSearch_Click, so the reload shows the wait cursor
                    // and applies the current filters.
                    this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if(mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }
        private void Permission()
        {
            // Only the add button is handled here: it shows for the add right or an admin, while
            // edit and delete rights are set per row in ShowCurPage.
            if (gVar.gUser.IncomeAdd == 1 || gVar.gUser.IsAdmin == 1)
            {
                btnAddNew.Visibility = Visibility.Visible;
            }
            else
            {
                btnAddNew.Visibility = Visibility.Collapsed;
            }
        }
        private async Task InitCtrls()
        {
            try
            {
                // AddDays(1 - Day) moves to the 1st of the current month, then AddMonths(-6) goes
                // six months back: on the 17th of any month the default start becomes the 1st of
                // the month six months earlier. The end date stays empty, so there is no upper
                // bound.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddDays(1 - System.DateTime.Now.Day).AddMonths(-6);
                string strSQL = "";
                strSQL = "select category_id,category_name from income_category where owner_id="
                            + gVar.gstrOwnerID
                            + " order by category_name ";
                // Lists only this owner's categories, sorted by name; the category picked here
                // becomes a filter in LoadDataFromDB.
                await sysFun.cboLoadFromDB(cboCategory, strSQL, true, false, 0);
                // Restores the saved PAGE_SIZE value for 261, defaulting to 10;
                // cboPageSize_SelectionChanged writes the same key back.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(
                                    261
                                    , "PAGE_SIZE"
                                    , (10).ToString()), 500);
                // The total is labelled in the primary currency, and the query tags every row with
                // the same symbol.
                txtCurrencyCodeTotal.Text = gVar.PrimaryCurrency.CurrencyCode;
                txtSymbol.Text = gVar.PrimaryCurrency.CurrencySymbol;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public async Task RefreshGrid()
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                // Each new query starts from page one, since the old page number may exceed the
                // new page count.
                mintCurPage = 1;
                await LoadDataFromDB();
                ShowCurPage(mintCurPage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }
        private async Task LoadDataFromDB()
        {
            string strSQL;
            string strCondition = "";
            List<MySqlParameter> lstParams = new List<MySqlParameter>();
            try
            {
                string strKeywords = this.txtKeywords.Text.Trim();
                // has_right_edit and has_right_delete start as 0 and are overwritten by
                // ShowCurPage for the page shown. The join with money_io keeps only incomes that
                // have a money_io row with voucher_type_id 25, and distinct folds repeated rows
                // when an income has several such rows. The amount is formatted in SQL with
                // AmountDP decimals and the locale from gFun.GetMySQLLocale.
                strSQL = "select distinct income.* "
                        + ",DATE_FORMAT(income.voucher_date, '%Y-%m-%d')  as voucher_date_new "
                        + ",FORMAT(total_amount," + gVar.SysPara.AmountDP.ToString() + ","
                        + gFun.GetMySQLLocale() + ") as total_amount_new"
                        + ",  0 as has_right_edit,0 as has_right_delete"
                        + ",  prepare_person.fullname as prepared_by_name"
                        + ",  modify_person.fullname as modified_by_name"
                        + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new"
                        + "  from income "
                        + "  left join user as prepare_person on prepare_person.user_id=income.created_by"
                        + "  left join user as modify_person on modify_person.user_id=income.modified_by"
                        + "  left join money_io on money_io.voucher_id=income.income_id "
                        + "  where income.owner_id=" + gVar.gstrOwnerID
                        + "  and money_io.voucher_type_id=" + "25";

                // The keyword matches anywhere in voucher_no: typing A1 sends the parameter %A1%.
                if (strKeywords.Length > 0)
                {
                    strCondition = " and (income.voucher_no like @keywords)";
                    lstParams.Add(new MySqlParameter("@keywords", "%" + strKeywords + "%"));
                }
                // The category filter tests the category on money_io, not a column of income.
                if (cboCategory.SelectedValue != null)
                {
                    strCondition = strCondition + " and money_io.income_expense_category_id=@category_id";
                    lstParams.Add(new MySqlParameter("@category_id", cboCategory.SelectedValue.ToString()));
                }
                if (dateVoucherFrom.SelectedDate != null)
                {
                    // Dates are inlined as quoted strings rather than parameters; both bounds are
                    // inclusive.
                    strCondition = strCondition + " and income.voucher_date>="
                                + gFun.SngQuote(gFun.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }
                if (dateVoucherTo.SelectedDate != null)
                {
                    strCondition = strCondition + " and income.voucher_date<="
                                + gFun.SngQuote(gFun.FormatDate(dateVoucherTo.SelectedDate.Value));
                }
                if (strCondition.Length > 0)
                {
                    strSQL = strSQL + strCondition;
                }
                // Newest voucher date first, with income_id breaking ties so the row order, and so
                // each page, is deterministic.
                strSQL = strSQL + " order by income.voucher_date desc,income.income_id desc ";
                mDataTable = await MySqlUtil.GetDataTableAsync(strSQL, null, null, lstParams.ToArray());
                // The total covers every matching row, not only the page shown.
                sysFun.SummaryAmount(mDataTable, "total_amount_new", this.txtTotalAmount, true);
            }
            catch (Exception ex)
            {
                // On failure mDataTable keeps its previous contents, and RefreshGrid still calls
                // ShowCurPage on it.
                MessageBox.Show(ex.Message);
            }
        }
        private void ClearCtrls()
        {
            try
            {
                // The category and page size are left unchanged, and nothing is re-queried until
                // Search.
                this.txtKeywords.Text = "";
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages: the 5th row (index 4) of page 3 at 10 per page gets 4 + 1
            // + 2 * 10 = 25.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The clicked image's Tag supplies the income id passed to OpenTab in view-only
                // mode.
                string strId = (sender as Image).Tag.ToString();
                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                parentWindow.OpenTab(sender, e, 260, (int)seltalor.Util.gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, strId);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strId = (sender as Image).Tag.ToString();
                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                // Same as imgView, but the tab opens in edit mode.
                parentWindow.OpenTab(sender, e, 260, (int)seltalor.Util.gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, strId);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        async private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strId;
            string strVoucherNo;
            string strSQLCmd;
            try
            {
                strId = (sender as Image).Tag.ToString();
                strSQLCmd = "select voucher_no from income where income_id=@income_id";
                // The voucher number is fetched only to name the record in the confirmation text.
                strVoucherNo = await MySqlUtil.GetSingleValueAsync(strSQLCmd, null, null, new MySqlParameter[] { new MySqlParameter("@income_id", strId) });
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020")
                            + gFun.ReadTextFromLanguage("10405") + strVoucherNo, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (await DeleteClass.DeleteIncome(strId))
                    {
                        // The grid reloads only when DeleteIncome reports success, and it returns
                        // to page one.
                        await RefreshGrid();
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
            // Uses the page count from the last ShowCurPage.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage--;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                // Below 1 the page number is reset without redrawing.
                mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // At or beyond the last page the number is pulled back to the last page and nothing is
            // redrawn.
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

        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                await RefreshGrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                // No id is passed when adding.
                parentWindow.OpenTab(sender, e, 260, (int)seltalor.Util.gVar.ENUM_OP_TYPE.OP_TYPE_ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same search as the button.
            if (e.Key == Key.Return)
            {
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Decides whether voucher strId may be opened for editing: admins may; users with
        /// IncomeEdit may if they can edit others' vouchers or created this one; anyone else may
        /// not. Returns false if any check throws.
        /// </summary>
        private async Task<bool> HasRightModifyVoucher(string strId, bool blnShowMsg = true)
        {
            bool blnHasRight = false;
            try
            {
                if (gVar.gUser.IsAdmin == 1)//管理员
                {
                    blnHasRight = true;
                }
                else if (gVar.gUser.IncomeEdit == 1)//有修改收入记录的权限
                {
                    if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        blnHasRight = true;
                    }
                    else//判断是否为当前用户
                    {
                        int intCreatedBy;
                        // created_by is read from the database rather than from the grid row; if
                        // int.Parse fails, the catch leaves the result false.
                        intCreatedBy = int.Parse(await MySqlUtil.GetSingleValueAsync("select created_by from income where income_id=@income_id", null, null, new MySqlParameter[] { new MySqlParameter("@income_id", strId) }));
                        if (intCreatedBy != gVar.gUser.UserID)
                        {
                            // blnShowMsg only controls the not-the-creator message; the
                            // double-click handler passes false, so it falls back to view-only
                            // silently.
                            if (blnShowMsg)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                            }
                            blnHasRight = false;
                        }
                        else
                        {
                            blnHasRight = true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnHasRight;
        }

        async private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // mstrRowID comes from grd_SelectionChanged; with no selection the double-click
                // does nothing.
                if (mstrRowID == null)
                {
                    return;
                }
                else
                {
                    MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                    if (await HasRightModifyVoucher(mstrRowID, false))
                    {
                        parentWindow.OpenTab(sender, e,
                                 260,
                                 (int)seltalor.Util.gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, mstrRowID);
                    }
                    else
                    {
                        parentWindow.OpenTab(sender, e,
                                260,
                                (int)seltalor.Util.gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, mstrRowID);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // SmallTooltip is a shared global popup; it is closed when the pointer leaves the grid
            // or the selection changes.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void cboExpenceCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView rowSelected = (DataRowView)grd.SelectedItem;
                    // Reads income_id from the selected row view; the double-click handler opens
                    // this id.
                    this.mstrRowID = rowSelected["income_id"].ToString();
                }
                else
                {
                    this.mstrRowID = null;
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

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Does nothing until a query has filled mDataTable, so ShowCurPage is not reached with
            // no table, for example while InitCtrls fills the combo.
            if (mDataTable == null) return;
            mintCurPage = 1;
            if (cboPageSize.SelectedValue != null)
            {
                // The choice is saved so InitCtrls restores it next time.
                sysFun.WriteIniByMsgIDAndUser(261, "PAGE_SIZE",
                    cboPageSize.SelectedValue.ToString());
            }
            ShowCurPage(mintCurPage);
        }
        /// <summary>
        /// Shows page intCurPage of mDataTable: computes the page count, sets the paging buttons,
        /// copies that page's rows into a new table, fills its rights and date columns, and binds
        /// it to grd. An out-of-range page is clamped for display only; mintCurPage is not changed
        /// here.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int intStart;
                int intEnd;
                int intPageSize;
                if (cboPageSize.SelectedValue == null)
                {
                    intPageSize = 10;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }
                mintPageSize = intPageSize;
                int intRowCount = mDataTable.Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intRowCount);
                // Ceiling division: 23 rows at 10 per page give 23 / 10 = 2 with remainder 3, so 3
                // pages; zero rows give 0, which is raised to 1 below.
                mintTotalPage = intRowCount / intPageSize;
                if (intRowCount % intPageSize > 0)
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

                // With a single page all four buttons are hidden; the first page hides first and
                // previous, the last page hides next and last, and a middle page shows all four.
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

                DataTable targetTable = new DataTable();
                // Clone copies only the columns, so the page table starts empty.
                targetTable = mDataTable.Clone();
                // Row range for the page, clamped to the table: page 3 of 23 rows at 10 per page
                // gives start 20 and end 29, cut to 22. With no rows the end is -1, so the loop
                // copies nothing.
                intStart = intPageSize * (intCurPage - 1);
                if (intStart < 0)
                {
                    intStart = 0;
                }
                intEnd = intStart + intPageSize - 1;
                if (intEnd > intRowCount - 1)
                {
                    intEnd = intRowCount - 1;
                }
                for (int intLp = intStart; intLp <= intEnd; intLp++)
                {
                    targetTable.ImportRow(mDataTable.Rows[intLp]);
                }

                for (int intLp = 0; intLp < targetTable.Rows.Count; intLp++)
                {
                    int intHasRightEdit = 0;
                    int intHasRightDelete = 0;
                    int intCreatedBy;
                    intCreatedBy = int.Parse(targetTable.Rows[intLp]["created_by"].ToString());
                    // Rights per row: an admin gets both; the creator gets whichever of IncomeEdit
                    // and IncomeDelete they hold; another user gets the same only with
                    // EditOtherVoucher; otherwise both stay 0.
                    if (gVar.gUser.IsAdmin == 1)//管理员
                    {
                        intHasRightEdit = 1;
                        intHasRightDelete = 1;
                    }
                    else if (intCreatedBy == gVar.gUser.UserID)//收入记录由登陆录入
                    {
                        if (gVar.gUser.IncomeEdit == 1)
                        {
                            intHasRightEdit = 1;
                        }
                        if (gVar.gUser.IncomeDelete == 1)
                        {
                            intHasRightDelete = 1;
                        }
                    }
                    else if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        if (gVar.gUser.IncomeEdit == 1)
                        {
                            intHasRightEdit = 1;
                        }
                        if (gVar.gUser.IncomeDelete == 1)
                        {
                            intHasRightDelete = 1;
                        }
                    }
                    targetTable.Rows[intLp]["has_right_edit"] = intHasRightEdit;
                    targetTable.Rows[intLp]["has_right_delete"] = intHasRightDelete;
                    // Re-renders the yyyy-mm-dd date from the query in the current culture's short
                    // date format.
                    targetTable.Rows[intLp]["voucher_date_new"]
                        = gFun.StrToDate(targetTable.Rows[intLp]["voucher_date_new"].ToString()).ToShortDateString();
                }
                // Binding the page table's view replaces the previous page and raises LoadingRow
                // for each row, which numbers the row headers.
                grd.ItemsSource = targetTable.DefaultView;
                targetTable.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Clearing the flag here means any display, even by paging, counts as up to date,
                // so the next Loaded will not search again.
                gVar.NeedRefreshOtherIncomeQuery = false;
            }
        }
    }//class
}//namespace
