/*
 * Lists the current owner's expense vouchers in a WPF grid, filtered by voucher-number keyword,
 * category and date range, and pages through the result in memory. InitAsync fills the filter
 * controls, runs the first query and applies the add-button permission. Each later search goes
 * through RefreshGrid, which resets to page 1, loads the whole result into the static mDataTable
 * and then calls ShowCurPage. ShowCurPage copies one page of rows into a new table, sets per-row
 * edit and delete flags from the current user's rights, and binds that table to the grid. The
 * paging buttons only change mintCurPage and redraw from the cached table, without querying again.
 */
using seltalor.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MySqlConnector;

namespace seltalor.Finance
{
    /// <summary>
    /// ExpenseList.xaml 的交互逻辑
    /// </summary>
    public partial class ExpenseList : UserControl
    {
        /// <summary>
        /// expense_id of the grid's selected row, kept by grd_SelectionChanged and null when
        /// nothing is selected; grd_MouseDoubleClick opens this id.
        /// </summary>
        private string mstrRowID;
        /// <summary>
        /// Full query result behind every page. Being static, it is shared by all instances of the
        /// control. cboPageSize_SelectionChanged does nothing while it is still null.
        /// </summary>
        static System.Data.DataTable mDataTable = null;
        /// <summary>
        /// Lets UserControl_Loaded tell its first Loaded event, whose data InitAsync supplies, from
        /// later ones that may need a refresh.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// Paging state, also static and shared. ShowCurPage recomputes mintTotalPage and
        /// mintPageSize on every redraw; grd_LoadingRow reads mintCurPage and mintPageSize to
        /// number the rows.
        /// </summary>
        static int mintCurPage = 1;
        static int mintTotalPage = 0;
        static int mintPageSize = 10;

        public ExpenseList()
        {
            InitializeComponent(); 
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        public async Task InitAsync()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // Cleared before loading, since the load below already shows current data and a
                // pending refresh request would only repeat it.
                gVar.NeedRefreshOtherExpenseQuery = false;
                // Must run before RefreshGrid: the query reads the start date and category set
                // here, and ShowCurPage reads the page-size combo filled here.
                await InitCtrls();
                await RefreshGrid();
                Permission();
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
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // On the first Loaded event nothing is queried here, because InitAsync does the
                // loading.
                if (!mblnIsFirstTimeLoading)
                {
                    if (gVar.NeedRefreshOtherExpenseQuery)
                    {
                        // Raising Click sends the request through btnSearch_Click, the same path
                        // as a real click, so cursor handling and errors behave alike.
                        btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Placed in finally so the first-load mark is dropped even when the block above
                // throws.
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }

                Mouse.OverrideCursor = null;
            }
        }
        void Permission()
        {
            // The add button appears for admins or users with ExpenseAdd set to 1. Collapsed also
            // removes it from the layout.
            if (gVar.gUser.ExpenseAdd ==1 || gVar.gUser.IsAdmin ==1)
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
                // Default start date is the first day of the month six months back. On the 15th,
                // AddDays(1 - 15) steps back 14 days to the 1st, and AddMonths(-6) then moves six
                // months earlier. The time of day is carried along.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-6);

                // Only the current owner's categories are listed, sorted by name.
                string strSql =  "select category_id,category_name from expense_category where owner_id=" + gVar.gstrOwnerID + " order by category_name ";
                await sysFun.cboLoadFromDB(cboExpenceCategory, strSql, true, false, 0);

                // Restores the user's last page size from the per-user setting 259 / PAGE_SIZE,
                // defaulting to "20"; cboPageSize_SelectionChanged writes the same key.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(259, "PAGE_SIZE", "20"), 500);

                // Totals are labelled in the primary currency, matching the symbol column the
                // query adds.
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
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // A new query can change the row count, so the page always returns to 1 before the
                // reload.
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
                Mouse.OverrideCursor = null;
            }

        }
        /// <summary>
        /// Builds the filtered query, stores the rows in mDataTable and writes the amount total. If
        /// the query throws, the assignment is skipped and mDataTable keeps its previous rows.
        /// </summary>
        private async Task LoadDataFromDB()
        {
            string strSql;
            string strCondition = "";
            List<MySqlParameter> lstParams = new List<MySqlParameter>();

            try
            {
                string strKeywords = txtKeywords.Text.Trim();

                // Only expense and user-name columns are selected. Several money_io rows for one
                // expense therefore produce identical rows, which DISTINCT merges. The condition
                // on money_io.voucher_type_id keeps only expenses that have a matching
                // expense-type money_io row. has_right_edit and has_right_delete start as 0
                // placeholders that ShowCurPage overwrites. Amounts come back as text formatted to
                // AmountDP decimals in the MySQL locale.
                strSql = "select distinct expense.* ,DATE_FORMAT(expense.voucher_date, '%Y-%m-%d')  as voucher_date_new " +
                            ",FORMAT(total_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_amount_new, " +
                            " 0 as has_right_edit,0 as has_right_delete, " +
                            " prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name" +
                            " ," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new " +
                            " from expense " +
                            " left join user as prepare_person on prepare_person.user_id=expense.created_by " +
                            " left join user as modify_person on modify_person.user_id=expense.modified_by " +
                            " left join money_io on money_io.voucher_id=expense.expense_id " +
                            " where expense.owner_id=" + gVar.gstrOwnerID +
                            " and money_io.voucher_type_id=" + ((int)gVar.VoucherType.Expense).ToString(); 

                if (strKeywords.Length > 0)
                {
                    // This is the first condition, so it assigns rather than appends. The keyword
                    // is matched only against voucher_no.
                    strCondition = " and (expense.voucher_no like " + gFun.SqlLike(strKeywords) + ")";
                }

                //条件过滤
                if (cboExpenceCategory.SelectedValue !=null)
                {
                    // The category id is the only value passed as a command parameter; it filters
                    // on the money_io line's category.
                    strCondition = strCondition + " and money_io.income_expense_category_id=@category_id";
                    lstParams.Add(new MySqlParameter("@category_id", cboExpenceCategory.SelectedValue.ToString()));
                }
                // Both date bounds are inclusive and each is applied only when a date is picked,
                // so clearing both removes the date filter.
                if (dateVoucherFrom.SelectedDate.HasValue)
                {
                    strCondition = strCondition + " and expense.voucher_date>=" + gFun.SngQuote(gFun.FormatDate((DateTime)dateVoucherFrom.SelectedDate));
                }
                if (dateVoucherTo.SelectedDate.HasValue)
                {
                    strCondition = strCondition + " and expense.voucher_date<=" + gFun.SngQuote(gFun.FormatDate((DateTime)dateVoucherTo.SelectedDate));
                }
                //条件过滤

                if (strCondition.Length > 0)
                {
                    strSql = strSql + strCondition;
                }

                // Newest vouchers first; expense_id descending orders vouchers that share a date.
                strSql = strSql + " order by expense.voucher_date desc,expense.expense_id desc ";

                mDataTable = await MySqlUtil.GetDataTableAsync(strSql, null, null, lstParams.ToArray());
                // The total covers the whole filtered result, not just the page shown.
                sysFun.SummaryAmount(mDataTable, "total_amount_new", txtTotalAmount, true);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Resets only the keyword and dates; category and page size stay as they are, and no
        /// search runs until the user asks.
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
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages: on page 3 with 10 per page, the first row gets 0 + 1 + (3
            // - 1) * 10 = 21.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The image's Tag carries the row's expense_id.
                string strId = (sender as Image).Tag.ToString();

                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                parentWindow.OpenTab(sender, e, (int)MsgId.Expense, (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, strId);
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
                parentWindow.OpenTab(sender, e, (int)MsgId.Expense, (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, strId);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reads the voucher number for the confirmation text, asks Yes/No, then deletes. The grid
        /// is reloaded and the success message shown only when DeleteExpense returns true; on No
        /// nothing changes.
        /// </summary>
        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strId;
            try
            {
                strId = (sender as Image).Tag.ToString();
                string strVoucherNo = await MySqlUtil.GetSingleValueAsync("select voucher_no from expense where expense_id=@expense_id", null, null, new MySqlParameter("@expense_id", strId));

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + gFun.ReadTextFromLanguage("10405")+  strVoucherNo, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (await DeleteClass.DeleteExpense(strId))
                    {
                        // Reloads from page 1 so the removed row and the new total and page count
                        // are reflected.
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
            // Jumps to mintTotalPage as computed by the last ShowCurPage call.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // On page 1 nothing is redrawn; the else branch only repairs a value below 1.
            if (mintCurPage > 1)
            {
                mintCurPage = mintCurPage - 1;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }

        }
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // At or past the last page the value is clamped and nothing is redrawn.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage = mintCurPage + 1;
                ShowCurPage(mintCurPage);
            }
        }
        /// <summary>
        /// Also reached by the simulated clicks from the Enter key and from UserControl_Loaded.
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
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }
        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                parentWindow.OpenTab(sender, e, (int)MsgId.Expense, (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the keyword box runs the same search as the button.
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
        /// <summary>
        /// Admins always pass. Otherwise ExpenseEdit must be 1. EditOtherVoucher = 1 then allows
        /// any voucher; without it the voucher's created_by must equal the current user. blnShowMsg
        /// only controls the message for another user's voucher. Without ExpenseEdit the result is
        /// false with no message. An exception, such as a failed int.Parse, is shown and returns
        /// false.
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
                else if (gVar.gUser.ExpenseEdit == 1)
                {
                    if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        blnHasRight = true;
                    }
                    else
                    {
                        int intCreatedBy = int.Parse(await MySqlUtil.GetSingleValueAsync("select created_by from expense where expense_id=@expense_id", null, null, new MySqlParameter("@expense_id", strId)));

                        if (intCreatedBy != gVar.gUser.UserID)
                        {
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
        /// <summary>
        /// Opens the selected row in edit mode when the user may modify it and in view-only mode
        /// otherwise. The rights message is suppressed, so denial quietly falls back to viewing.
        /// </summary>
        private async void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // No selected row means the double-click was not on a data row.
                if (mstrRowID == null)
                {
                    return;
                }

                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);

                if (await HasRightModifyVoucher(mstrRowID, false))
                {
                    parentWindow.OpenTab(sender, e, (int)MsgId.Expense, (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, mstrRowID);
                }
                else
                {
                    parentWindow.OpenTab(sender, e, (int)MsgId.Expense, (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, mstrRowID);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared tooltip when the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void cboExpenceCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }


        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Any open tooltip is closed when the selection changes.
                gVar.SmallTooltip.IsOpen = false;

                //选定行的键值字符串
                if (grd.SelectedItem !=null)
                {
                    DataRowView drv = (DataRowView)grd.SelectedItem;
                    // The grid is bound to a DataView, so each item is a DataRowView over the page
                    // table's row.
                    mstrRowID = drv.Row["expense_id"].ToString();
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
        /// Saves the new page size for this user and redraws from page 1 using the cached rows,
        /// without querying again.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the redraw while no result has been loaded, such as when InitCtrls fills the
            // combo on the first run.
            if (mDataTable == null)
            {
                return;
            }

            mintCurPage = 1;
            
            if (cboPageSize.SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser(259, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }

            ShowCurPage(mintCurPage);
        }
        /// <summary>
        /// Clamps the requested page, sets the pager text and buttons, copies that page's rows,
        /// fills rights and display dates, and binds the rows to the grid. The clamped page is not
        /// written back to mintCurPage.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int intIndex;
                int intFrom;
                int intTo;

                int intPageSize;

                if (cboPageSize.SelectedValue == null)
                {
                    // Without a selected size, 10 rows per page are used.
                    intPageSize = 10;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }
                mintPageSize = intPageSize;

                int intTotalRecords = mDataTable.Rows.Count;

                txtTotalRecords.Text = Convert.ToString(intTotalRecords);

                // Ceiling division: 25 rows at 10 per page gives 2 pages plus a remainder of 5, so
                // 3. An empty result gives 0, which is then raised to 1.
                mintTotalPage = intTotalRecords / intPageSize;

                if ((intTotalRecords % intPageSize) > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }

                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                // Keeps the page within 1..mintTotalPage; with 3 pages, a request for 5 shows page
                // 3.
                if ((intCurPage < 1))
                {
                    intCurPage = 1;
                }
                else if ((intCurPage > mintTotalPage))
                {
                    intCurPage = mintTotalPage;
                }

                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                //设置翻页按钮状态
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

                DataTable dtbDisplay = new DataTable();

                // Clone copies only the columns, so the page table starts empty with the same
                // schema.
                dtbDisplay = mDataTable.Clone();

                // Page 3 at 10 per page over 25 rows gives from 20 and to 29, clamped to 24, so 5
                // rows. With no rows, to becomes -1 and the loop does not run.
                intFrom = (intCurPage - 1) * intPageSize;

                if (intFrom < 0)
                {
                    intFrom = 0;
                }

                intTo = intFrom + intPageSize - 1;

                if (intTo > intTotalRecords - 1)
                {
                    intTo = intTotalRecords - 1;
                }

                for (intIndex = intFrom; intIndex <= intTo; intIndex++)
                {
                    dtbDisplay.ImportRow(mDataTable.Rows[intIndex]);
                }

                // Admins get both rights. Otherwise, on the user's own voucher or with
                // EditOtherVoucher = 1, edit follows ExpenseEdit and delete follows ExpenseDelete;
                // any other voucher gets neither.
                for (intIndex = 0; intIndex < dtbDisplay.Rows.Count; intIndex++)
                {
                    int intHasRightEdit = 0;
                    int intHasRightDelete = 0;

                    // created_by must hold an integer; a parse failure is caught below and the
                    // grid is left unbound.
                    int intCreatedBy = int.Parse(dtbDisplay.Rows[intIndex]["created_by"].ToString());

                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intHasRightEdit = 1;
                        intHasRightDelete = 1;
                    }
                    else
                    {
                        if (intCreatedBy == gVar.gUser.UserID)
                        {
                            if (gVar.gUser.ExpenseEdit == 1)
                            {
                                intHasRightEdit = 1;
                            }
                            if (gVar.gUser.ExpenseDelete == 1)
                            {
                                intHasRightDelete = 1;
                            }
                        }
                        else if(gVar.gUser.EditOtherVoucher == 1)
                        {
                            if (gVar.gUser.ExpenseEdit == 1)
                            {
                                intHasRightEdit = 1;
                            }
                            if (gVar.gUser.ExpenseDelete == 1)
                            {
                                intHasRightDelete = 1;
                            }
                        }
                    }

                    dtbDisplay.Rows[intIndex]["has_right_edit"] = intHasRightEdit;
                    dtbDisplay.Rows[intIndex]["has_right_delete"] = intHasRightDelete;

                    // Turns the query's year-month-day text into the current culture's short date
                    // format for display.
                    dtbDisplay.Rows[intIndex]["voucher_date_new"] = gFun.StrToDate(dtbDisplay.Rows[intIndex]["voucher_date_new"].ToString()).ToShortDateString();
                }

                // The grid gets a new view on every redraw, which calls grd_LoadingRow again to
                // renumber the rows.
                grd.ItemsSource = dtbDisplay.DefaultView;
                dtbDisplay.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Every redraw, including paging, counts as satisfying a pending refresh request.
                gVar.NeedRefreshOtherExpenseQuery = false;
            }
        }
    }
}
