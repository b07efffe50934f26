/*
 * Lists inventory count vouchers for the current owner in a paged grid, with optional cost totals.
 * InitAsync sets up the filter controls and permissions, then queues RefreshGrid on the
 * dispatcher. RefreshGrid calls LoadDataFromDB, which builds one SQL query from the filters and
 * stores the full result in the static mDataTable. ShowCurPage then copies only the current page
 * into a new table for the grid, filling in per-row edit and delete rights and display dates.
 * Paging, page-size changes and deletes work on mDataTable in memory and only call ShowCurPage;
 * within this class the database is queried again only through RefreshGrid.
 */
using seltalor.Class;
using seltalor.Util;
using seltalor.Inventory;
using MySqlConnector;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace seltalor.Inventory
{
    /// <summary>
    /// InventoryAdjustmentList.xaml 的交互逻辑
    /// </summary>
    public partial class InventoryAdjustmentList : UserControl
    {
        /// <summary>
        /// Full result of the last query, used by every paging call and by RemoveData. It is
        /// static, so all instances of this control share it, along with the page state below.
        /// </summary>
        private static DataTable mDataTable;
        /// <summary>
        /// Current page, starting at 1. ShowCurPage clamps it to the range 1..mintTotalPage and
        /// writes it back.
        /// </summary>
        private static int mintCurPage = 1;
        /// <summary>
        /// Page count, computed by ShowCurPage. It stays 0 until the first page is shown, and after
        /// that it is at least 1.
        /// </summary>
        private static int mintTotalPage = 0;
        /// <summary>
        /// Page size used by the last ShowCurPage call. grd_LoadingRow uses it to number rows
        /// across pages.
        /// </summary>
        private static int mintPageSize = 10;
        /// <summary>
        /// row_id of the selected grid row, or null when nothing is selected. grd_SelectionChanged
        /// keeps it current and grd_MouseDoubleClick reads it.
        /// </summary>
        private string mstrRowID;
        /// <summary>
        /// Position of the cost column in grd.Columns. It must match the column order of the grid,
        /// or the wrong column is shown or hidden.
        /// </summary>
        private const int INDEX_COST = 5;
        /// <summary>
        /// Set in InitCtrls to the progress bar's SetValue, so ShowProgressBar only works after
        /// InitCtrls has run. Because it is static, it points at the progress bar of whichever
        /// instance ran InitCtrls last.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;

        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        public InventoryAdjustmentList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Despite its name this method is synchronous. The refresh only starts later, once
        /// BeginThreadDelegate's dispatcher call runs.
        /// </summary>
        public void InitAsync()
        {
            
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Cleared here because the refresh queued below loads fresh data anyway.
                gVar.NeedRefreshStockCountQuery = false;
                InitCtrls();
                Permission();
                // Keeps the grid and totals hidden until RefreshGrid has loaded a page.
                SetVisible(false);
                BeginThreadDelegate();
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

        private bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// The first Loaded event never queries, because InitAsync has already queued a refresh.
        /// Later Loaded events, for example when the tab is shown again, query only if another view
        /// has set gVar.NeedRefreshStockCountQuery.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mblnIsFirstTimeLoading && gVar.NeedRefreshStockCountQuery)
                {
                    await  RefreshGrid();
                }
                 
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared in finally so it is reset even if the refresh throws. Until then,
                // cboPageSize_SelectionChanged ignores page-size changes.
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }

                Mouse.OverrideCursor = null;
            }
        }

        private void Permission()
        {
            // The add button shows for users with the count-add right or for admins. Edit and
            // delete rights are worked out per row in ShowCurPage.
            if (gVar.gUser.StockCountAdd == 1 || gVar.gUser.IsAdmin == 1)
            {
                btnAddNew.Visibility = Visibility.Visible;
            }
            else
            {
                btnAddNew.Visibility = Visibility.Collapsed;
            }
            
            if(sysFun.CanViewCost())
            {
                chkShowAmount.Visibility = Visibility.Visible;
            }
            else
            {
                chkShowAmount.Visibility = Visibility.Collapsed;
                
            }
            // Applies the cost-column rule right away, so a user who cannot view cost never sees
            // the column, even before the first load.
            SetVisibleForAmount();
        }

        /// <summary>
        /// Cost data is shown only when the user may view cost and the checkbox is ticked. The
        /// other three combinations hide both the total panel and the grid's cost column.
        /// </summary>
        private void SetVisibleForAmount()
        {
            if (sysFun.CanViewCost())
            {
                if (chkShowAmount.IsChecked == true)
                {
                    spTotalAmount.Visibility = Visibility.Visible;
                    grd.Columns[INDEX_COST].Visibility = Visibility.Visible;
                }
                else
                {
                    spTotalAmount.Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_COST].Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                spTotalAmount.Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_COST].Visibility = Visibility.Collapsed;
            }            
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the layout keeps its space while data is loading.
        /// </summary>
        private void SetVisible(bool blnVisible)
        {
            if(blnVisible)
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

        public void ShowProgressBar(double dblProgress)
        {
            // Invoke is synchronous, so the bar value is set before the caller goes on. Background
            // priority places the update below input and rendering in the dispatcher queue.
            this.Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background,
            RangeBase.ValueProperty, dblProgress);
        }

        private void InitCtrls()
        {
            try
            {
                mDelegateProgressBar = progressBar.SetValue;
                // Defaults the from-date to the first day of the month twelve months back. For
                // example, on the 15th, AddDays(-14) moves back to the 1st, and AddMonths(-12)
                // then moves back a year.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-12);
        
                // Fills the page-size box using the saved PAGE_SIZE setting, with "10" as the
                // default. This runs while mblnIsFirstTimeLoading is still true, so the resulting
                // selection change does not re-page or rewrite the setting.
                sysFun.cboLoadPaging(cboPageSize,sysFun.ReadIniByMsgIDAndUser(353, "PAGE_SIZE", 10.ToString()));
                WarehouseUtil.cboLoadWarehouse(cboWarehouse);
                txtSymbol.Text = gVar.PrimaryCurrency.CurrencySymbol;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public async Task RefreshGrid()
        {
            // Every refresh returns to page 1, since the result set may have a different size.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                mintCurPage = 1;
                // Disabled until finally, so repeated clicks cannot start overlapping loads that
                // would replace mDataTable while it is being paged.
                btnSearch.IsEnabled = false;
                SetVisible(false);
                // LoadDataFromDB catches its own errors and may return early. In that case
                // mDataTable keeps its earlier contents, and the steps below still run on that
                // table.
                await LoadDataFromDB();
                ShowCurPage(InventoryAdjustmentList.mintCurPage);
                SetVisible(true);
                ShowProgressBar(100);
                // Cleared only after a successful page display. If an exception jumps to catch,
                // the flag stays set, so the next Loaded event tries again.
                gVar.NeedRefreshStockCountQuery = false;
                progressBar.Visibility = Visibility.Hidden;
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

        /// <summary>
        /// Builds and runs the list query. If cost is shown, it first recalculates costs for the
        /// goods involved. Progress goes 0, 10, 20, 80, 85, 90, and RefreshGrid sets 100 at the
        /// end.
        /// </summary>
        private async Task LoadDataFromDB()
        {
            String strWhere = "";
            String strDateFrom = null;
            try
            {
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);
                SetVisibleForAmount();
                ShowProgressBar(10);

                if (dateVoucherFrom.SelectedDate != null)
                {
                    // The second argument is false here, while the list filter below uses
                    // FormatDate. The cost calculation and the list filter therefore use different
                    // text forms of the same date.
                    strDateFrom = gFun.FormatDateTime(dateVoucherFrom.SelectedDate.Value, false);
                }

                // Costs are recalculated only when they will be shown, so plain listing skips this
                // step.
                if (chkShowAmount.IsChecked == true && sysFun.CanViewCost())
                {
                 
                    // GROUP_CONCAT returns one comma-separated string of every distinct goods id
                    // on stock_io lines of voucher type 31 for this owner, for example "4,7,12".
                    string strSQL = "select GROUP_CONCAT(distinct goods_id SEPARATOR ',') from stock_io  where owner_id=" + gVar.gstrOwnerID
                        + " and voucher_type_id="
                        + 31.ToString()
                        + "";
                    if (strDateFrom != null)
                    {
                        strSQL += " and voucher_date>=" + gFun.SngQuote(strDateFrom);
                    }

                    // Extra commas are stripped, so an empty or malformed concat does not produce
                    // a bad IN list.
                    string strGoodsIDList = gFun.RemoveExtraChar(await MySqlUtil.GetSingleValueAsync(strSQL),",");

                    // If no goods match, the cost step is skipped. Otherwise the list is wrapped
                    // as "(4,7,12)" for use in an IN clause.
                    if (strGoodsIDList != null && strGoodsIDList.Length >0)
                    {
                        strGoodsIDList = "(" + strGoodsIDList + ")";
                        // A false result ends the load before the list query runs, so mDataTable
                        // and the totals keep their earlier values.
                        if ( ! await CostClass.CaculateAllCost(353, this, true, strGoodsIDList))
                        {
                            return;
                        }
                    }
                }
          

                // DISTINCT over stock_count columns collapses the extra rows that the stock_io and
                // goods joins create for multi-line vouchers. is_updated_date, has_right_edit and
                // has_right_delete are zero placeholders that ShowCurPage fills in for each
                // displayed row. The three *_new date columns are fixed-format text that
                // ShowCurPage reformats for display. total_qty_new uses MySQL FORMAT with the
                // configured quantity decimals and locale, so it is text, not a number.
                string strSQLx = "select distinct stock_count.* ,0 as is_updated_date"
            + ",DATE_FORMAT(stock_count.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new "
            + ",DATE_FORMAT(stock_count.modified_datetime,'%Y-%m-%d %H:%i:%s') as modified_datetime_new "
            + ",DATE_FORMAT(stock_count.created_datetime,'%Y-%m-%d %H:%i:%s') as created_datetime_new "
       
           + ",warehouse.warehouse_name"
           + ",0 as has_right_edit,0 as has_right_delete"
            + ",prepare_person.fullname as prepared_by_name"
           + ",modify_person.fullname as modified_by_name"
            + ", format(stock_count.total_qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as total_qty_new"
            ;
                if (sysFun.CanViewCost())
                {
                    if (chkShowAmount.IsChecked == true)
                    {
                        // A correlated subquery sums avg_unit_cost_su times qty_small_unit over
                        // the voucher's stock_io lines, formatted as text with the amount
                        // decimals. Its date filter matches the one used for the goods list above.
                        strSQLx += ",(select format(sum(avg_unit_cost_su*qty_small_unit)," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") from stock_io  where owner_id=" + gVar.gstrOwnerID
                        + " and voucher_type_id="
                        + 31.ToString()
                        + " and voucher_id=stock_count.row_id";
                        if (strDateFrom != null)
                        {
                            strSQLx += " and voucher_date>=" + gFun.SngQuote(strDateFrom);
                        }

                        strSQLx += ") as cost_new ";
                        // The currency symbol is added as a literal column, so each row can show
                        // it next to the cost.
                        strSQLx += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new";
                    }
                }
                strSQLx += " from stock_count "
             + " left join user as prepare_person on prepare_person.user_id=stock_count.created_by"
             + " left join user as modify_person on modify_person.user_id=stock_count.modified_by"
             + " left join stock_io on stock_io.voucher_id=stock_count.row_id"
             + " left join goods on goods.goods_id=stock_io.goods_id"
             + " left join warehouse on warehouse.warehouse_id=stock_count.warehouse_id"
             ;

                if (gVar.SysPara.EnabledBatchNo)
                {
                    // Joined only when batch numbers are enabled, because only then does the
                    // keyword filter refer to goods_batch_no.
                    strSQLx += " left join goods_batch_no on goods_batch_no.batch_id=stock_io.batch_id ";
                }
                // This condition is on the left-joined stock_io, so rows with no stock_io line of
                // type 31 are excluded, and the left join behaves like an inner join.
                strSQLx += "  where stock_count.owner_id=" + gVar.gstrOwnerID
              + "  and stock_io.voucher_type_id="
              + 31.ToString();

                // The keyword is trimmed and lowercased once. An empty keyword adds no filter at
                // all.
                string strKeyword = txtKeywords.Text.Trim().ToLower();
                if (strKeyword.Length > 0)
                {
                    // All keyword matches form one OR group inside parentheses, closed after the
                    // optional columns, so that the date and warehouse conditions are ANDed with
                    // the whole group.
                    strWhere = " and (goods.goods_name like " + gFun.SqlLike(strKeyword)
                        + " or goods.goods_code like " + gFun.SqlLike(strKeyword)
                        + " or stock_io.remark like " + gFun.SqlLike(strKeyword)
                        + " or stock_count.voucher_no like " + gFun.SqlLike(strKeyword) + " or stock_count.description like " + gFun.SqlLike(strKeyword);
                    if (gVar.SysPara.EnabledBatchNo)
                    {
                        strWhere += " or goods_batch_no.batch_no like " + gFun.SqlLike(strKeyword);
                    }
                    if (gVar.SysPara.enabledGs1DatabarExpandedComposite)
                    {
                        // When GS1 parsing is enabled and the keyword parses as a GS1 code, its
                        // GTIN is also matched against goods.barcode. A null parse result adds
                        // nothing.
                        GS1Class objGS1 = sysFun.ParseGS1(strKeyword);
                         
                        if(objGS1!=null)
                        {
                            strWhere += " or goods.barcode like " + gFun.SqlLike(objGS1.GTIN);
                        } 
                    }
                    if (gVar.SysPara.EnabledModel)
                    {
                        strWhere += " or goods.model like " + gFun.SqlLike(strKeyword);
                    }
                    if (gVar.SysPara.EnabledSpec)
                    {
                        strWhere += " or goods.spec like " + gFun.SqlLike(strKeyword);
                    }
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        strWhere += " or goods.barcode like " + gFun.SqlLike(strKeyword);
                    }
                    strWhere += ")";
                }

                if (dateVoucherFrom.SelectedDate != null)
                {
                    strWhere += " and stock_count.voucher_date>=" + gFun.SngQuote(gFun.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }
                if (cboWarehouse.SelectedValue != null)
                {
                    // SelectedValue is appended as a bare value. No warehouse selected means no
                    // warehouse filter.
                    strWhere += " and stock_count.warehouse_id=" + cboWarehouse.SelectedValue;
                }
                if (strWhere.Length > 0)
                {
                    strSQLx += strWhere;
                }

                // Newest vouchers come first. row_id breaks ties so that vouchers with the same
                // date keep a stable order across pages.
                strSQLx += " order by stock_count.voucher_date desc, stock_count.row_id desc ";

                ShowProgressBar(20);
                mDataTable = await MySqlUtil.GetDataTableAsync(strSQLx);
                ShowProgressBar(80);
                // Totals are computed over the whole result, not just the current page.
                sysFun.SummaryAmount(mDataTable, "total_qty_new", txtTotalQty,true);
                ShowProgressBar(85);
                if (sysFun.CanViewCost())
                {
                    if (chkShowAmount.IsChecked == true)
                    {
                        sysFun.SummaryAmount(mDataTable, "cost_new", txtTotalAmount,true);
                    }
                }
                ShowProgressBar(90);
            }
            catch (Exception ex)
            {
                // Errors are shown and swallowed, so RefreshGrid goes on to show whatever
                // mDataTable holds.
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Only resets the keyword and date pickers. The warehouse filter and the grid stay
        /// unchanged until the next search.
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
            // Row headers show the record's position in the whole result. For example, on page 3
            // with 10 rows per page, grid index 0 gets 0 + 1 + 2 * 10 = 21.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The grid is disabled while the tab opens and re-enabled in finally, even if
                // OpenTab throws.
                grd.IsEnabled = false;
                string strId;
                // The image's Tag carries the row_id of its row. A missing Tag throws and is
                // reported through the catch.
                strId = (sender as Image).Tag.ToString();
                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                parentWindow.OpenTab(sender, e, 352,
                      (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, strId);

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

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                grd.IsEnabled = false;
                string strId;
                // This opens the edit tab without checking rights itself. Compare
                // grd_MouseDoubleClick, which calls HasRightModifyVoucher first.
                strId = (sender as Image).Tag.ToString();
                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                parentWindow.OpenTab(sender, e, 352,
                     (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, strId);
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
        /// Removes only the first row whose row_id matches, from the full table. The next
        /// ShowCurPage call then reflects the delete without a new query.
        /// </summary>
        private void RemoveData(string strId)
        {
            try
            {

                for (int i = 0; i < mDataTable.Rows.Count; i++)
                {
                    if (mDataTable.Rows[i]["row_id"].ToString().Equals(strId))
                    {
                        mDataTable.Rows.RemoveAt(i);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            string strVoucherNo = null;
            string strVoucherDate = null;
            string sql;

            try
            {
                string strId;
                strId = (sender as Image).Tag.ToString();

                // Reads the voucher number and a fixed-format date before asking the user. The
                // number appears in the confirmation text and the date is passed to
                // DeleteStockCount. If no row matches, both stay null.
                sql = " select voucher_no,DATE_FORMAT(voucher_date, '%Y-%m-%d %H:%i:%s') as voucher_date_new  from stock_count where row_id=" + strId;

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                strVoucherDate = dr["voucher_date_new"].ToString();
                                strVoucherNo = dr["voucher_no"].ToString();
                            }
                        }
                    }
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30293") + "\n" + gFun.ReadTextFromLanguage("10405") + strVoucherNo,
                    gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo)
                      == MessageBoxResult.Yes)
                {
                    if (await DeleteClass.DeleteStockCount(strId, strVoucherDate))
                    {

                        // A deleted count changes stock, so these flags make the related views
                        // reload when they are next shown.
                        gVar.NeedRefreshGoods_Goods = true;
                        gVar.NeedRefresh_InventoryReport = true;
                        gVar.NeedRefresh_InventoryDetail = true;
                        gVar.NeedRefresh_BatchNoList = true;
                        RemoveData(strId);
                        // ShowCurPage clamps the page if it is now past the end. For example, with
                        // 21 rows and a page size of 10, deleting the only row on page 3 leaves 2
                        // pages, and page 2 is shown.
                        ShowCurPage(mintCurPage);
                        MessageBox.Show(seltalor.Util.gFun.ReadTextFromLanguage("30018"));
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
            // Relies on mintTotalPage from the last ShowCurPage call. Before any page has been
            // shown it is 0, and ShowCurPage then clamps it to 1.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {

            // This moves back only from page 2 or higher. A value below 1 is reset without
            // redrawing.
            if (mintCurPage > 1)
            {
                mintCurPage -= 1;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On the last page, or past it, this only clamps the counter and does not redraw.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
                return;
            }
            mintCurPage++;

            ShowCurPage(mintCurPage);


        }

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

        private void imgShip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }


        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter in the keyword box raises the search button's Click, so it follows the
                // same RefreshGrid path as a click.
                btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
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
                parentWindow.OpenTab(sender, e, 352,
                     (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region has_right_modify method

        /// <summary>
        /// 获取是否有修改该凭证的权限
        /// </summary>
        /// <param name="strId"></param>
        /// <returns></returns>
        private async Task<bool> HasRightModifyVoucher(string strId, bool blnShowMsg = true)
        {
            // Stays false for non-admins without the count-edit right, and also after an
            // exception, so an error always means no right.
            bool blnHasRight = false;
            try
            {
                //as Admin
                if (gVar.gUser.IsAdmin == 1)
                {
                    return true;
                }

                if (gVar.gUser.StockCountEdit == 1)
                {
                    if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        return true;
                    }
                    // Users who may edit only their own vouchers are checked against the voucher's
                    // creator. If the query returns nothing or a non-number, int.Parse throws, the
                    // message is shown, and the result is false.
                    string strUserID = await MySqlUtil.GetSingleValueAsync("select created_by from stock_count where row_id=" + strId);
                    if (int.Parse(strUserID) != gVar.gUser.UserID)
                    {
                        // Callers pass blnShowMsg = false when they will fall back to view-only
                        // instead of refusing.
                        if (blnShowMsg)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                        }
                        return false;
                    }

                    blnHasRight = true;
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnHasRight;
        }

        #endregion
        private async void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Uses the row recorded by grd_SelectionChanged. With no selection, the
                // double-click does nothing.
                if (mstrRowID == null)
                {
                    return;
                }
                grd.IsEnabled = false;
                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                // Opens in edit mode when the user may modify the voucher, and otherwise in
                // view-only mode, with no refusal message.
                if (await HasRightModifyVoucher(mstrRowID, false))
                {
                    parentWindow.OpenTab(sender, e, 352,
                    (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, mstrRowID);
                }
                else
                {
                    parentWindow.OpenTab(sender, e, 352,
                         (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, mstrRowID);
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

        private delegate void ThreadDelegate();

        /// <summary>
        /// Runs DoBackgroudWork through the delegate's asynchronous BeginInvoke, so InitAsync
        /// returns before the load starts.
        /// </summary>
        private void BeginThreadDelegate()
        {
            try
            {
                ThreadDelegate myDelegate = new ThreadDelegate(DoBackgroudWork);
                myDelegate.BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void DoBackgroudWork()
        {
            try
            {

                // This lambda is async void. Errors from RefreshGrid are handled inside
                // RefreshGrid itself, not by the catch around it here.
                ThreadDelegate myDelegate = new ThreadDelegate(async delegate
                {
                    
                    await RefreshGrid();

                });
                // Queues the refresh on the UI thread, because RefreshGrid reads and updates
                // controls.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, myDelegate);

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
                    DataRowView dr = (DataRowView)grd.SelectedItem;
                    // The selected item is a DataRowView over the page table that ShowCurPage
                    // bound to the grid.
                    mstrRowID = dr.Row["row_id"].ToString();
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

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores the selection made while InitCtrls loads the combo box, so startup neither
            // writes the setting nor pages an empty table.
            if (mblnIsFirstTimeLoading)
            {
                return;
            }
            mintCurPage = 1;
            if (cboPageSize.SelectedValue != null)
            {
                // The chosen size is saved per user, so InitCtrls restores it next time.
                sysFun.WriteIniByMsgIDAndUser(353, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }

            ShowCurPage(mintCurPage);
        }

       
        /// <summary>
        /// Recomputes the page count from mDataTable, clamps the requested page, sets the
        /// navigation buttons, and binds a new table holding just that page's rows.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int intBeginIndex;
                int intEndIndex;


                //caculate page size
                int intPageSize;
                if (cboPageSize.SelectedValue == null)
                {
                    // Falls back to 10 when no size is selected. A non-numeric value would make
                    // int.Parse throw, and the error is reported through the catch.
                    intPageSize = 10;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }
                mintPageSize = intPageSize;

                //caclaute cur page no and total pages
                int intDataLength = mDataTable.Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intDataLength);
                // The page count is the ceiling of the division. For example, 23 rows with a page
                // size of 10 gives 2, plus 1 for the remainder of 3, so 3 pages. An empty table
                // gives 0, raised to 1 so that "1 / 1" is shown.
                mintTotalPage = intDataLength / intPageSize;
                if (intDataLength % intPageSize > 0)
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
                mintCurPage = intCurPage;

                txtCurPageNo.Text = intCurPage + " / " + mintTotalPage;

                // Buttons are hidden rather than disabled. A single page hides all four, the first
                // page hides First and Prev, and the last page hides Next and Last.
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

                DataTable dt = new DataTable();
                //set the source
                dt = mDataTable.Clone();

                // 计算每一页的最小记录号和最大记录号
                intBeginIndex = intPageSize * (intCurPage - 1); // index为：begin-1 因为我们的数组是从0开始的
                if (intBeginIndex < 0)
                {
                    intBeginIndex = 0;
                }
                // For 23 rows on page 3 of size 10, the start index is 20, and the end index 29 is
                // clamped to 22. An empty table gives an end index of -1, so no rows are copied.
                intEndIndex = intBeginIndex + intPageSize - 1;
                if (intEndIndex > intDataLength - 1)
                {
                    intEndIndex = intDataLength - 1;
                }


                //add rows to data
                for (int i = intBeginIndex; i <= intEndIndex; i++)
                {
                    dt.ImportRow(mDataTable.Rows[i]);

                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    int intHasRightEdit = 0;
                    int intHasRightDelete = 0;
                    // created_by must hold an integer, or int.Parse throws and the page is not
                    // bound.
                    int intUserID = int.Parse(dt.Rows[i]["created_by"].ToString());
                    // Admins get both rights. The creator gets each right that their count-edit
                    // and count-delete flags grant. Other users get those rights only when
                    // EditOtherVoucher is set, and otherwise none.
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intHasRightEdit = 1;
                        intHasRightDelete = 1;
                    }
                    else if (intUserID == gVar.gUser.UserID)
                    {
                        if (gVar.gUser.StockCountEdit == 1)
                        {
                            intHasRightEdit = 1;
                        }
                        if (gVar.gUser.StockCountDelete == 1)
                        {
                            intHasRightDelete = 1;
                        }
                    }
                    else if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        if (gVar.gUser.StockCountEdit == 1)
                        {
                            intHasRightEdit = 1;
                        }
                        if (gVar.gUser.StockCountDelete == 1)
                        {
                            intHasRightDelete = 1;
                        }
                    }
                    dt.Rows[i]["has_right_edit"] = intHasRightEdit;
                    dt.Rows[i]["has_right_delete"] = intHasRightDelete;
                    // The rows imported from mDataTable still hold the placeholder 0, so every
                    // shown row has its three dates reformatted to the system display format, and
                    // the flag is then set on the copy.
                    if (int.Parse(dt.Rows[i]["is_updated_date"].ToString()) == 0)
                    {
                        dt.Rows[i]["voucher_date_new"] = gFun.FoarmatDateTimeWithSysFormat(dt.Rows[i]["voucher_date_new"].ToString());
                        dt.Rows[i]["modified_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(dt.Rows[i]["modified_datetime_new"].ToString());
                        dt.Rows[i]["created_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(dt.Rows[i]["created_datetime_new"].ToString());
                        dt.Rows[i]["is_updated_date"] = 1;
                    }



                }
                // The grid binds to the page copy's DefaultView, so sorting or editing in the grid
                // works on that copy, not on mDataTable.
                grd.ItemsSource = dt.DefaultView;
                dt.Dispose();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


    }
}
