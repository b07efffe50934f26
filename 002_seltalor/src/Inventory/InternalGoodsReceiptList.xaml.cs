/*
 * Lists the owner's internal stock-in vouchers in a paged grid, with filters for keyword, date
 * range, handler, department and warehouse. InitAsync fills the filter controls, then RefreshGrid
 * runs one query through LoadDataFromDB and caches the whole result in mDataTable. ShowCurPage
 * copies one page of that cache into a new table, fills in per-row rights and display dates, and
 * binds it to grd. Paging, page-size changes and deletes work only on the cache; only RefreshGrid
 * queries again. The view, edit, add and double-click actions open a MainWindow tab with an
 * operation type and a voucher row id.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace seltalor.Inventory
{
    /// <summary>
    /// InternalGoodsReceiptList.xaml 的交互逻辑
    /// </summary>
    public partial class InternalGoodsReceiptList : UserControl
    {
        /// <summary>
        /// The paging state and the cached table are static, so every instance of this control
        /// shares them; ShowCurPage and the paging buttons keep them consistent.
        /// </summary>
        private static int mintCurPage = 1;
        private static int mintTotalPage = 0;
        private static int mintPageSize = 10;
        /// <summary>
        /// Holds every row from the last query across all pages; ShowCurPage, RemoveData and
        /// cboPageSize_SelectionChanged all read it.
        /// </summary>
        private static DataTable mDataTable;
        /// <summary>
        /// Set by grd_SelectionChanged and read by grd_MouseDoubleClick; it is null when no row is
        /// selected.
        /// </summary>
        private string mstrRowID;

        /// <summary>
        /// Lets UserControl_Loaded skip reloading on the first Loaded event, since InitAsync loads
        /// the grid at that point.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;

        public InternalGoodsReceiptList()
        {
            InitializeComponent();
        }

        public async Task InitAsync()
        {
            // The wait cursor stays until the finally block, which covers the awaited control
            // setup and query.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {

                gVar.NeedRefreshInternalStockinQuery = false;
                // InitCtrls must finish before RefreshGrid, because the query reads the filter
                // controls and ShowCurPage reads cboPageSize.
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

        /// <summary>
        /// WPF can raise Loaded again each time the control re-enters the visual tree, for example
        /// when its tab is shown again; this reloads only when another screen has set the refresh
        /// flag.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading == false)
                {
                    if (gVar.NeedRefreshInternalStockinQuery == true)
                    {
                        await RefreshGrid();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The first-load flag is cleared in finally, so it is cleared even when the first
                // Loaded event throws.
                if (mblnIsFirstTimeLoading == true)
                {
                    mblnIsFirstTimeLoading = false;
                }
                Mouse.OverrideCursor = null;
            }
        }

        //判断权限
        private void Permission()
        {
            // The add button is shown to administrators and to users with the internal stock-in
            // add right; everyone else gets it collapsed.
            if (gVar.gUser.InternalStockInAdd == 1 || gVar.gUser.IsAdmin == 1)
            {
                btnAddNew.Visibility = Visibility.Visible;
            }
            else
            {
                btnAddNew.Visibility = Visibility.Collapsed;
            }

        }

        //初始化下拉选项
        private async Task InitCtrls()
        {
            try
            {
                // 经手人
                await EmployeeClass.cboLoadEmployee(cboHandledBy);

                // Starts the range on the first day of the month three months back: on the 15th of
                // May, (1 - 15) days gives 1 May and three months back gives 1 Feb.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-3);
                // Restores the page size that cboPageSize_SelectionChanged saved under the same ID
                // and key, with "20" used when nothing has been saved yet.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(355, "PAGE_SIZE", "20"), 500);

                //部门
                await sysFun.cboLoadDept(cboDept);

                // The warehouse list loads synchronously, unlike the employee and department lists
                // above it.
                WarehouseUtil.cboLoadWarehouse(cboWarehouse);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public async Task RefreshGrid()
        {
            try
            {
                // A new result always starts on page 1, whatever page the previous result was on.
                mintCurPage = 1;
                await LoadDataFromDB();
                ShowCurPage(mintCurPage);
                // Clearing the flag after the reload keeps the next Loaded event from querying
                // again for the same change.
                gVar.NeedRefreshInternalStockinQuery = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async Task LoadDataFromDB()
        {
            string strSQL, strCondition = "";
            List<MySqlParameter> lstParams = new List<MySqlParameter>();
            try
            {
                // The stock_io, goods, brand and batch joins exist so the keyword filter can match
                // line items. The selected columns come only from the voucher and its department
                // and person lookups, so DISTINCT folds the repeated rows from multi-line vouchers
                // back to one row each. The constant 0 columns are placeholders that ShowCurPage
                // fills in later.
                strSQL = "select distinct internal_stockin.*,dept.dept_name "
                    + " ,0 as is_updated_date"
                    + " ,DATE_FORMAT(internal_stockin.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new "
                    + " ,DATE_FORMAT(internal_stockin.modified_datetime,'%Y-%m-%d %H:%i:%s') as modified_datetime_new "
                    + " ,0 as has_right_edit,0 as has_right_delete"
                    + " , tbl_handled_by.fullname as handled_by_name"
                    + " , prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name"
                    + " , FORMAT(internal_stockin.total_qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as total_qty_new "
                    + " from internal_stockin "
                    + " left join employee as tbl_handled_by on tbl_handled_by.row_id=internal_stockin.handled_by"
                    + " left join user as prepare_person on prepare_person.user_id=internal_stockin.created_by"
                    + " left join user as modify_person on modify_person.user_id=internal_stockin.modified_by"
                    + " left join stock_io on stock_io.voucher_id=internal_stockin.row_id"
                    + " left join dept on dept.dept_id=internal_stockin.dept_id"
                    + " left join goods on goods.goods_id=stock_io.goods_id"
                    + " left join brand on brand.brand_id=goods.brand_id"
                    + " left join goods_batch_no on goods_batch_no.batch_id=stock_io.batch_id"
                    + " where internal_stockin.owner_id=@owner_id " 
                    + " and stock_io.voucher_type_id=" + (int)gVar.VoucherType.StockInInternal;
                // The voucher_type_id test in the WHERE clause needs a matching stock_io row, so
                // only vouchers with at least one line of the internal stock-in type are listed.
                lstParams.Add(new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                // The keyword is trimmed and lower-cased before it is matched; an empty or blank
                // box adds no keyword condition.
                string strKeywords = txtKeywords.Text.Trim().ToLower();
                if (strKeywords.Length > 0)
                {
                    // The keyword alternatives are joined with OR inside one parenthesis group, so
                    // the group as a whole is ANDed with the date and combo filters added after
                    // it.
                    strCondition = " and (goods.goods_name like " + gFun.SqlLike(strKeywords) + " or brand.brand_name like " + gFun.SqlLike(strKeywords) + " or goods.goods_code like " + gFun.SqlLike(strKeywords) + " "
                        + " or goods.barcode like " + gFun.SqlLike(strKeywords) + " or goods.model like " + gFun.SqlLike(strKeywords) + ""
                        + " or goods.spec like " + gFun.SqlLike(strKeywords) + "  or stock_io.remark like " + gFun.SqlLike(strKeywords) + ""
                        + " or internal_stockin.voucher_no like " + gFun.SqlLike(strKeywords) + " or internal_stockin.description like " + gFun.SqlLike(strKeywords) + "";
                    // Batch numbers are searched only when the system setting enables them.
                    if (gVar.SysPara.EnabledBatchNo == true)
                    {
                        strCondition += " or goods_batch_no.batch_no like " + gFun.SqlLike(strKeywords) + "";
                    }
                    if (gVar.SysPara.enabledGs1DatabarExpandedComposite == true)
                    {
                        // When the keyword parses as a GS1 code, its GTIN is also matched against
                        // goods barcodes, so a scanned composite code still finds the item.
                        GS1Class gs1Class = sysFun.ParseGS1(strKeywords);
                        if (gs1Class != null)
                        {
                            strCondition += " or goods.barcode like " + gFun.SqlLike(gs1Class.GTIN) + "";
                        }
                    }
                    // Closes the group opened at the start of the keyword condition; it must come
                    // after every optional OR term above.
                    strCondition += ")";
                }
                if (dateVoucherFrom.SelectedDate != null)
                {
                    strCondition += " and internal_stockin.voucher_date>=" + gFun.SngQuote(gFun.FormatDate(dateVoucherFrom.SelectedDate.Value) + "");
                }
                if (dateVoucherTo.SelectedDate != null)
                {
                    // Appending 23:59:59 makes the end date inclusive: a To date of the 10th
                    // includes vouchers timed up to the last second of the 10th.
                    strCondition += " and internal_stockin.voucher_date<=" + gFun.SngQuote(gFun.FormatDate(dateVoucherTo.SelectedDate.Value) + " 23:59:59");
                }
                // Each combo filter is added only when a value is selected, and it is bound as a
                // parameter alongside @owner_id.
                if (cboHandledBy.SelectedValue != null)
                {
                    strCondition += " and internal_stockin.handled_by=@handled_by";
                    lstParams.Add(new MySqlParameter("@handled_by", cboHandledBy.SelectedValue.ToString()));
                }
                if (cboDept.SelectedValue != null)
                {
                    strCondition += " and internal_stockin.dept_id=@dept_id";
                    lstParams.Add(new MySqlParameter("@dept_id", cboDept.SelectedValue.ToString()));
                }
                if (cboWarehouse.SelectedValue != null)
                {
                    strCondition += " and stock_io.warehouse_id=@warehouse_id";
                    lstParams.Add(new MySqlParameter("@warehouse_id", cboWarehouse.SelectedValue.ToString()));
                }

                if (strCondition.Length > 0)
                {
                    strSQL = strSQL + strCondition;
                }

               mDataTable = await MySqlUtil.GetDataTableAsync(strSQL, null, null, lstParams.ToArray());
                // The total quantity is summed over the whole result, not just the page being
                // shown.
                sysFun.SummaryAmount(mDataTable, "total_qty_new", txtTotalQty, false);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Clears only the keyword and the two dates; the combo selections stay, and the grid is
        /// not queried again until the user searches.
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
            // Gives each row its number across all pages: on page 3 with a page size of 10, the
            // first row shows 21. This relies on mintPageSize having been set by ShowCurPage.
            e.Row.Header = e.Row.GetIndex() + 1 + ((mintCurPage - 1) * mintPageSize);
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The grid is disabled while the tab opens so repeated clicks are ignored; finally
                // re-enables it even if opening fails.
                grd.IsEnabled = false;
                // The image's Tag carries the voucher's row_id, which is passed to the tab as its
                // id.
                string id = (sender as Image).Tag.ToString();
                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                parentWindow.OpenTab(sender, e, Convert.ToInt32(MsgId.EmployeeReturnsGoods), (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, id);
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
                string id = (sender as Image).Tag.ToString();
                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                // Opens the same tab as the view image but in edit mode; this handler does no
                // rights check of its own.
                parentWindow.OpenTab(sender, e, Convert.ToInt32(MsgId.EmployeeReturnsGoods), (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, id);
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
        /// Removes the first cached row whose row_id matches and stops there; the caller redraws
        /// the page afterwards.
        /// </summary>
        private void RemoveData(string strId)
        {
            int intI;
            try
            {
                for (intI = 0; intI < mDataTable.Rows.Count; intI++)
                {
                    if (mDataTable.Rows[intI]["row_id"].ToString().Equals(strId))
                    {
                        mDataTable.Rows.RemoveAt(intI);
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
            string strVoucherNo = null, strVoucherDate = null, strSQL = null;
            try
            {
                string strId = (sender as Image).Tag.ToString();

                // 查询凭证信息
                strSQL = " select voucher_no,DATE_FORMAT(voucher_date, '%Y-%m-%d %H:%i:%s') as voucher_date_new " +
                         " from internal_stockin " +
                         " where row_id=@row_id";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(strSQL, conn)
                    {
                        CommandTimeout = 100
                    })
                    {
                        cmd.Parameters.AddWithValue("@row_id", strId);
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

                if (MessageBox.Show(
                        gFun.ReadTextFromLanguage("30293") + "\n" +
                        gFun.ReadTextFromLanguage("10405") + strVoucherNo,
                        gFun.ReadTextFromLanguage("30021"),
                        MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (await DeleteClass.DeleteInternalStockIn(strId, strVoucherDate))
                    {
                        // After a successful delete, these flags make the goods, inventory and
                        // batch screens reload the next time they check them.
                        gVar.NeedRefreshGoods_Goods = true;
                        gVar.NeedRefresh_InventoryReport = true;
                        gVar.NeedRefresh_InventoryDetail = true;
                        gVar.NeedRefresh_BatchNoList = true;

                        // Removes the row from the cache instead of querying again. ShowCurPage
                        // then clamps the page, so deleting the only row on page 3 of 3 moves the
                        // view to page 2.
                        RemoveData(strId);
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
            // Uses the page count from the last ShowCurPage call, so it is current only after a
            // redraw.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // On page 1 nothing is redrawn; the else branch only repairs a page number that has
            // fallen below 1.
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

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On the last page the page number is clamped without redrawing.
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

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising the Click event runs btnSearch_Click, so pressing Enter and clicking
                // Search take the same path, including the wait cursor.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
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
                // A null id opens the tab in add mode for a new voucher.
                parentWindow.OpenTab(sender, e, Convert.ToInt32(MsgId.EmployeeReturnsGoods), (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //检查单据修改权限
        private async Task<bool> HasRightModifyVoucher(string strId, bool blnShowMsg = true)
        {
            // Starts false, so a user without the edit right, or a failed lookup, ends with no
            // edit permission.
            bool Result = false;
            try
            {
                // Administrators may always edit. Other users need the internal stock-in edit
                // right, and without permission to edit others' vouchers they may edit only ones
                // they created.
                if (gVar.gUser.IsAdmin == 1)
                {
                    Result = true;
                }
                else
                {
                    if (gVar.gUser.InternalStockInEdit == 1)
                    {
                        //编辑其他管理员单据
                        if (gVar.gUser.EditOtherVoucher != 1)
                        {
                            // The creator is read from the database rather than the grid and
                            // compared as an integer with the current user's ID.
                            string createdBy = await MySqlUtil.GetSingleValueAsync(
                              "select created_by from internal_stockin where row_id=@row_id", null, null,
                              new MySqlParameter("@row_id", strId));

                            //不能修改别人单据
                            if (int.Parse(createdBy) != gVar.gUser.UserID)
                            {
                                // When the double-click handler calls this with blnShowMsg false,
                                // the refusal stays silent and the caller falls back to view-only.
                                if (blnShowMsg)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                                }

                                Result = false;
                            }
                            else
                            {
                                Result = true;
                            }
                        }
                        else
                        {
                            Result = true;
                        }
                    }


                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return Result;
        }

        private async void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Uses the row remembered by grd_SelectionChanged; a double-click with nothing
                // selected does nothing.
                if (mstrRowID == null)
                {
                    return;
                }
                grd.IsEnabled = false;
                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                // Opens the voucher in edit mode when HasRightModifyVoucher allows it and in
                // view-only mode otherwise, using the same tab ID either way.
                if (await HasRightModifyVoucher(mstrRowID, false))
                {
                    parentWindow.OpenTab(sender, e, Convert.ToInt32(MsgId.EmployeeReturnsGoods), (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, mstrRowID);
                }
                else
                {
                    parentWindow.OpenTab(sender, e, Convert.ToInt32(MsgId.EmployeeReturnsGoods), (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, mstrRowID);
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
            // Closes the shared small tooltip when the pointer leaves the grid; a selection change
            // closes it too.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView dr = (DataRowView)grd.SelectedItem;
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
            // Returns until a query has filled mDataTable, since ShowCurPage needs the cache.
            if (mDataTable == null) { return; }
            mintCurPage = 1;
            if (cboPageSize.SelectedValue != null)
            {
                // Saves the choice per user under the same ID and key that InitCtrls reads at
                // startup.
                sysFun.WriteIniByMsgIDAndUser(355, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }
            ShowCurPage(mintCurPage);
        }

        private void ShowCurPage(int intCurPage)
        {
            int intPageSize;
            int intRecCount;
            int intStartRow, intEndRow, intI;
            try
            {
                // With no page size selected, 10 rows per page is used. The chosen size is stored
                // in mintPageSize for grd_LoadingRow's numbering.
                if (cboPageSize.SelectedValue == null)
                {
                    intPageSize = 10;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }
                mintPageSize = intPageSize;
                intRecCount = mDataTable.Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intRecCount);
                //总页数
                mintTotalPage = intRecCount / intPageSize;
                if ((intRecCount % intPageSize) > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }
                // The requested page is clamped to 1..mintTotalPage and stored back, so the paging
                // buttons start from a valid page.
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

                // The paging buttons follow the position: all hidden for a single page, First/Prev
                // hidden on page 1, Next/Last hidden on the last page.
                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Collapsed;
                    btnNextPage.Visibility = Visibility.Collapsed;
                    btnPrevPage.Visibility = Visibility.Collapsed;
                    btnLastPage.Visibility = Visibility.Collapsed;
                }
                else if (intCurPage == 1)
                {
                    btnFirstPage.Visibility = Visibility.Collapsed;
                    btnPrevPage.Visibility = Visibility.Collapsed;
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
                    btnNextPage.Visibility = Visibility.Collapsed;
                    btnLastPage.Visibility = Visibility.Collapsed;
                }
                DataTable mNewDataTable = new DataTable();
                // Clone copies only the columns, so the new table holds just the rows imported
                // below.
                mNewDataTable = mDataTable.Clone();
                // For page 3 of 25 records at 10 per page, the range starts at row 20 and runs to
                // row 29, clipped to 24. With no records the end is -1, so no rows are copied.
                intStartRow = (intPageSize * (intCurPage - 1));
                if (intStartRow < 0)
                {
                    intStartRow = 0;
                }
                intEndRow = intStartRow + (intPageSize - 1);
                if (intEndRow > intRecCount - 1)
                {
                    intEndRow = intRecCount - 1;
                }
                for (intI = intStartRow; intI <= intEndRow; intI++)
                {
                    mNewDataTable.ImportRow(mDataTable.Rows[intI]);
                }

                for (int i = 0; i < mNewDataTable.Rows.Count; i++)
                {
                    int intRightEdit = 0;
                    int intRightDelete = 0;
                    // Rights are worked out per row. Administrators get both rights; the creator
                    // gets each right their own permissions grant; others get them only if they
                    // may edit others' vouchers and hold the matching right.
                    int createdBy = int.Parse(mNewDataTable.Rows[i]["created_by"].ToString());
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intRightEdit = 1;
                        intRightDelete = 1;
                    }
                    else if (createdBy == gVar.gUser.UserID)
                    {
                        if (gVar.gUser.InternalStockInEdit == 1)
                        {
                            intRightEdit = 1;
                        }

                        if (gVar.gUser.InternalStockInDelete == 1)
                        {
                            intRightDelete = 1;
                        }
                    }
                    else if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        if (gVar.gUser.InternalStockInEdit == 1)
                        {
                            intRightEdit = 1;
                        }

                        if (gVar.gUser.InternalStockInDelete == 1)
                        {
                            intRightDelete = 1;
                        }
                    }

                    mNewDataTable.Rows[i]["has_right_edit"] = intRightEdit;
                    mNewDataTable.Rows[i]["has_right_delete"] = intRightDelete;
                    // The flag is set only on the page copy, while the cached row keeps 0 and its
                    // raw date strings. Every redraw therefore formats the dates once, from the
                    // unformatted value.
                    if (int.Parse(mNewDataTable.Rows[i]["is_updated_date"].ToString()) == 0)
                    {
                        mNewDataTable.Rows[i]["voucher_date_new"] = gFun.FoarmatDateTimeWithSysFormat(mNewDataTable.Rows[i]["voucher_date_new"].ToString());
                        mNewDataTable.Rows[i]["modified_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(mNewDataTable.Rows[i]["modified_datetime_new"].ToString());
                        mNewDataTable.Rows[i]["is_updated_date"] = 1;
                    }

                }
                grd.ItemsSource = mNewDataTable.DefaultView;
                mNewDataTable.Dispose();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
