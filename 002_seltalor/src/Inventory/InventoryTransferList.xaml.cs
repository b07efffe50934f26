/*
 * Shows a searchable, paged list of inventory transfer vouchers and lets the user open, edit, add
 * or delete them. InitAsync loads the filter controls first and then calls RefreshGrid.
 * RefreshGrid has LoadDataFromDB build one SQL query from the filters and keep the whole result in
 * the static mDataTable. ShowCurPage then copies one page of that table, fills in per-row edit and
 * delete flags and display dates, and binds the copy to the grid. Paging and deletion work on the
 * cached table without querying again. gVar.NeedRefreshGoodsTransferQuery lets a later Loaded
 * event reload the list when the flag is set.
 */
using MySqlConnector;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;
using System.Threading.Tasks;

namespace seltalor.Inventory {
    public partial class InventoryTransferList: UserControl {
        public InventoryTransferList() {
            InitializeComponent();
        }

        /// <summary>
        /// Static, so every instance of this control shares it. It holds the full query result, and
        /// ShowCurPage and RemoveData both read it. It stays null until the first load, which is
        /// why cboPageSize_SelectionChanged returns early while it is null.
        /// </summary>
        static DataTable mDataTable = null;

        /// <summary>
        /// The paging state is also static. mintCurPage is 1-based and ShowCurPage clamps it to
        /// 1..mintTotalPage. After any ShowCurPage call, mintTotalPage is at least 1. mintPageSize
        /// is the size last used by ShowCurPage, and grd_LoadingRow uses it to number rows.
        /// </summary>
        static private int mintCurPage = 1, mintTotalPage = 0, mintPageSize = 10;

        /// <summary>
        /// Holds the row_id of the row selected in the grid, or null when nothing is selected.
        /// grd_SelectionChanged sets it and grd_MouseDoubleClick reads it.
        /// </summary>
        private String mstrRowID = null;

        /// <summary>
        /// InitCtrls must finish before RefreshGrid, because the query reads the default date, the
        /// combos and the page size that InitCtrls sets. Permission runs last. The finally block
        /// resets the wait cursor even if a step throws.
        /// </summary>
        public async Task InitAsync() {
        Mouse.OverrideCursor = Cursors.Wait;
        try {
            gVar.NeedRefreshGoodsTransferQuery = false;
            await InitCtrls().ConfigureAwait(true);
            await RefreshGrid().ConfigureAwait(true);
            Permission();
        } catch (Exception ex) {
            MessageBox.Show(ex.Message);
        } finally {
            Mouse.OverrideCursor = null;
        }
    }

        /// <summary>
        /// The first Loaded event skips querying, since InitAsync does the initial load. Later
        /// Loaded events query again only when the global refresh flag is set.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;

        private async void UserControl_Loaded(object sender, RoutedEventArgs e) {
        try {
            if (!mblnIsFirstTimeLoading && gVar.NeedRefreshGoodsTransferQuery) {
                await RefreshGrid().ConfigureAwait(true);
            }
        } catch (Exception ex) {
            MessageBox.Show(ex.Message);
        } finally {
            if (mblnIsFirstTimeLoading) {
                mblnIsFirstTimeLoading = false;
            }
            // Clears any wait cursor, including one left by another screen, whether or not a
            // reload happened.
            Mouse.OverrideCursor = null;
        }
    }

        /// <summary>
        /// The add button is shown when the user is an admin or has the transfer-add permission (a
        /// value of 1), and collapsed otherwise.
        /// </summary>
        private void Permission() {
            if (gVar.gUser.ItemTransferAdd == 1 || gVar.gUser.IsAdmin == 1) {
                btnAddNew.Visibility = Visibility.Visible;
            } else {
                btnAddNew.Visibility = Visibility.Collapsed;
            }
        }

        private async Task InitCtrls() {
            try {
                // Moves back to the first day of the current month and then three months earlier.
                // For example, day 17 of a month becomes day 1 of the month three before it, and
                // that date becomes the default lower date bound.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-3);

                // Fills the page-size combo from the per-user stored value under id 351 and key
                // PAGE_SIZE, with "10" as the default. cboPageSize_SelectionChanged writes back to
                // the same id and key.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(351, "PAGE_SIZE", Convert.ToString(10)), 500);
                WarehouseUtil.cboLoadWarehouse(cboWarehouseFrom, true, false, 0);
                WarehouseUtil.cboLoadWarehouse(cboWarehouseTo, true, false, 0);
                // Any exception from these loads is shown here and not rethrown, so InitAsync
                // still goes on to RefreshGrid.
                await EmployeeClass.cboLoadEmployee(cboHandleBy, -1, null, true, true, false);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 刷新列表
        /// </summary>
        public async Task RefreshGrid() {
            // LoadDataFromDB catches its own exceptions, so the refresh flag is cleared even when
            // the query fails. In that case ShowCurPage redisplays the old cached table.
            // ShowCurPage also clamps mintCurPage, so a page number that is too large for a
            // smaller result becomes the last page.
            try {
                await LoadDataFromDB().ConfigureAwait(true);
                ShowCurPage(mintCurPage);

                gVar.NeedRefreshGoodsTransferQuery = false;
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Vouchers are joined to their stock_io lines and to goods, brand and batch so keywords
        /// can match line-level fields, and distinct folds a voucher with several lines back into
        /// one row. Because the where clause tests stock_io.voucher_type_id, a voucher with no
        /// matching stock_io line is not returned.
        /// </summary>
        private async Task LoadDataFromDB() {
        string strSQL;
        string strSQlWhere = "";

        try {
            // has_right_edit and has_right_delete start as 0 and are filled in per row by
            // ShowCurPage. The *_new date strings are reformatted there too. total_qty_new is
            // formatted with the system quantity decimal places and the MySQL locale.
            strSQL = @"select distinct goods_transfer.*, tblHandlerByFrom.fullname as handled_by_name, warehouse_from.warehouse_name as warehouse_name_from,
 warehouse_to.warehouse_name as warehouse_name_to ,DATE_FORMAT(goods_transfer.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new 
,DATE_FORMAT(goods_transfer.modified_datetime,'%Y-%m-%d %H:%i:%s') as modified_datetime_new 
,0 as has_right_edit,0 as has_right_delete, prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name
, FORMAT(goods_transfer.total_qty," + gVar.SysPara.QtyDP +@"," + gFun.GetMySQLLocale() + @") as total_qty_new  from goods_transfer
 left join user as prepare_person on prepare_person.user_id=goods_transfer.created_by 
 left join user as modify_person on modify_person.user_id=goods_transfer.modified_by 
 left join employee as tblHandlerByFrom on tblHandlerByFrom.row_id=goods_transfer.handled_by_id_from 
 left join stock_io on stock_io.voucher_id=goods_transfer.row_id 
 left join goods on goods.goods_id=stock_io.goods_id 
 left join brand on brand.brand_id=goods.brand_id 
 left join goods_batch_no on goods_batch_no.batch_id=stock_io.batch_id 
 left join warehouse as warehouse_from on warehouse_from.warehouse_id=goods_transfer.warehouse_id_from 
 left join warehouse as warehouse_to on warehouse_to.warehouse_id=goods_transfer.warehouse_id_to 
 where goods_transfer.owner_id=" + gVar.gstrOwnerID + " " +
" and stock_io.voucher_type_id=" + (int)gVar.VoucherType.Transfer + @"";

            // The keyword is trimmed and lowercased before it is put into every LIKE test below.
            String strKeywords = txtKeywords.Text.Trim().ToLower();

            if (strKeywords.Length > 0) {
                // This opens a parenthesis that is closed below after the optional GS1
                // alternative. That way all keyword ORs sit under a single AND and do not weaken
                // the other filters.
                strSQlWhere = " and (goods.goods_name like " + gFun.SqlLike(strKeywords) + " or brand.brand_name like " + gFun.SqlLike(strKeywords) +
                    " or goods.goods_code like " + gFun.SqlLike(strKeywords) + " or goods.barcode like " + gFun.SqlLike(strKeywords) +
                    " or goods.model like " + gFun.SqlLike(strKeywords) + " or goods.spec like " + gFun.SqlLike(strKeywords) +
                    " or stock_io.remark like " + gFun.SqlLike(strKeywords) + " or goods_transfer.voucher_no like " + gFun.SqlLike(strKeywords) +
                    " or goods_transfer.description like " + gFun.SqlLike(strKeywords) + " or goods_batch_no.batch_no like " + gFun.SqlLike(strKeywords);

                // When GS1 support is on and the keyword parses as a GS1 structure, a barcode
                // match on its GTIN is added as one more alternative.
                if (gVar.SysPara.enabledGs1DatabarExpandedComposite) {
                    GS1Class structGs1 = sysFun.ParseGS1(strKeywords);
                    if (structGs1 != null) {
                        strSQlWhere = strSQlWhere + " or goods.barcode like " + gFun.SqlLike(structGs1.GTIN);
                    }
                }
                strSQlWhere = strSQlWhere + ")";
            }

            // Each date bound is added only when its picker has a value, so clearing a picker
            // removes that limit.
            if (dateVoucherFrom.SelectedDate.HasValue) {
                strSQlWhere = strSQlWhere + " and goods_transfer.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherFrom.SelectedDate.Value, false));
            }
            if (dateVoucherTo.SelectedDate.HasValue) {
                strSQlWhere = strSQlWhere + " and goods_transfer.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherTo.SelectedDate.Value, true));
            }
            // A null SelectedValue means no filter for that warehouse or handler.
            if (cboWarehouseFrom.SelectedValue != null) {
                strSQlWhere = strSQlWhere + " and goods_transfer.warehouse_id_from=" + cboWarehouseFrom.SelectedValue.ToString();
            }
            if (cboWarehouseTo.SelectedValue != null) {
                strSQlWhere = strSQlWhere + " and goods_transfer.warehouse_id_to=" + cboWarehouseTo.SelectedValue.ToString();
            }
            if (cboHandleBy.SelectedValue != null) {
                strSQlWhere = strSQlWhere + " and goods_transfer.handled_by_id_from=" + cboHandleBy.SelectedValue.ToString();
            }

            if (strSQlWhere.Length > 0) {
                strSQL += strSQlWhere;
            }

            // Newest voucher date comes first, with row_id descending to order vouchers on the
            // same date. Page slicing in ShowCurPage depends on this order.
            strSQL += " order by goods_transfer.voucher_date desc, goods_transfer.row_id desc ";

                // Replaces the shared cached table. If the query throws, the message is shown and
                // the previous table is kept.
                mDataTable = await MySqlUtil.GetDataTableAsync(strSQL).ConfigureAwait(true);
            } catch (Exception ex) {
            MessageBox.Show(ex.Message);
        }
    }

        /// <summary>
        /// Resets only the keyword and the two dates, and leaves the warehouse and handler combos
        /// alone. It does not query again; the user must search.
        /// </summary>
        private void ClearCtrls() {
            try {
                txtKeywords.Text = "";
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across all pages rather than within the page. For example, the third
            // row (index 2) on page 3 with page size 10 gets 2 + 1 + 2 * 10 = 23.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                // The clicked image's Tag is used as the voucher id passed to OpenTab in view-only
                // mode.
                string strId = ((Image)sender).Tag.ToString();
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, (int)MsgId.InventoryTransfer, (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, strId);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                // Same path as the view image, but opens the voucher in edit mode.
                string strId = ((Image)sender).Tag.ToString();
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, (int)MsgId.InventoryTransfer, (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, strId);

            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 删除记录行
        /// </summary>
        /// <param name="strId"></param>
        private void RemoveData(String strId) {
            // Removes only the first row whose row_id string equals strId. If no row matches, the
            // cached table is left unchanged.
            int intIndex = 0;
            try {
                for (intIndex = 0; intIndex < mDataTable.Rows.Count; intIndex++) {
                    if (mDataTable.Rows[intIndex]["row_id"].ToString().Equals(strId)) {
                        mDataTable.Rows.RemoveAt(intIndex);
                        break;
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            string strVoucherNo = null;
            string strVoucherDate = null;
            string sql;
            try {
                // The voucher number and the formatted date are read first. The number is shown in
                // the confirmation and the date is passed to DeleteGoodsTransfer. If no row is
                // found, both stay null.
                var strId = ((Image)sender).Tag.ToString();

                sql = " select voucher_no,DATE_FORMAT(voucher_date, '%Y-%m-%d %H:%i:%s') as voucher_date_new " +
                " from goods_transfer where row_id=@row_id";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync().ConfigureAwait(true)) {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn)) {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@row_id", strId);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync()) {
                            if (await dr.ReadAsync()) {
                                strVoucherDate = dr["voucher_date_new"].ToString();
                                strVoucherNo = dr["voucher_no"].ToString();
                            }
                        }
                    }
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30293") + "\n" + gFun.ReadTextFromLanguage("10405") + strVoucherNo,
                    gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                    // After a successful delete, the other screens' refresh flags are set, since a
                    // transfer affects goods, inventory and batch views. The row is then dropped
                    // from the cache and the same page is redrawn. ShowCurPage clamps the page, so
                    // deleting the only row on page 3 of 3 shows page 2.
                    if (await DeleteClass.DeleteGoodsTransfer(strId, strVoucherDate).ConfigureAwait(true)) {
                        gVar.NeedRefreshGoods_Goods = true;
                        gVar.NeedRefresh_InventoryReport = true;
                        gVar.NeedRefresh_InventoryDetail = true;
                        gVar.NeedRefresh_BatchNoList = true;

                        RemoveData(strId);
                        ShowCurPage(mintCurPage);
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e) {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e) {
            // Goes to mintTotalPage as computed by the last ShowCurPage call.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e) {
            // On page 1 nothing is redrawn. The inner check only repairs a page number below 1.
            if (mintCurPage > 1) {
                mintCurPage -= 1;
                ShowCurPage(mintCurPage);
            } else {
                if (mintCurPage < 1) {
                    mintCurPage = 1;
                }
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e) {
            // On or past the last page, the page number is clamped and nothing is redrawn.
            if (mintCurPage >= mintTotalPage) {
                mintCurPage = mintTotalPage;
            } else {
                mintCurPage += 1;
                ShowCurPage(mintCurPage);
            }
        }

        private async void btnSearch_Click(object sender, RoutedEventArgs e) {
            try {
                Mouse.OverrideCursor = Cursors.Wait;
                // Both the button and the Enter key in the keyword box come here, and both reload
                // from the database.
                await RefreshGrid().ConfigureAwait(true);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            } finally {
                Mouse.OverrideCursor = null;
            }
        }

        private void imgShip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                // Enter raises the search button's Click event, so keyboard and mouse searches
                // take the same path.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e) {
            ClearCtrls();
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e) {
            try {
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, (int)MsgId.InventoryTransfer, (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Admins always get true. With transfer-edit permission, a user who may edit others'
        /// vouchers gets true without a lookup. Otherwise the voucher's created_by is fetched and
        /// true is returned only if it matches the current user. Without transfer-edit permission
        /// the result is false. blnShowMsg only controls the denial message. An exception, such as
        /// a created_by that fails int.Parse, is shown and gives false.
        /// </summary>
        private async Task<bool> HasRightModifyVoucher(string strId, bool blnShowMsg = true) {
            bool blnHasRight = false;
            try {
                if (gVar.gUser.IsAdmin == 1) { // 超级管理员
                    blnHasRight = true;
                    return blnHasRight;
                }

                if (gVar.gUser.ItemTransferEdit == 1) { //有总编辑权限
                    if (gVar.gUser.EditOtherVoucher == 1) { // 能编辑他人单据
                        blnHasRight = true;
                        return blnHasRight;
                    }

                    string strCreatedBy = await MySqlUtil.GetSingleValueAsync("select created_by from goods_transfer where row_id=@row_id", null, null, new MySqlParameter("@row_id", strId));
                    if (int.Parse(strCreatedBy) != gVar.gUser.UserID) {
                        if (blnShowMsg) {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                        }
                        blnHasRight = false;
                        return blnHasRight;
                    }

                    blnHasRight = true;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
            return blnHasRight;
        }


        /// <summary>
        /// Uses the row recorded by grd_SelectionChanged. The grid is disabled during the awaited
        /// permission check so repeated double-clicks cannot open extra tabs, and the finally block
        /// re-enables it.
        /// </summary>
        private async void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            try {
                if (mstrRowID == null) {
                    return;
                }

                grd.IsEnabled = false;

                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);

                // The message is suppressed here because a user without edit rights falls back to
                // opening the voucher view-only.
                if (await HasRightModifyVoucher(mstrRowID, false).ConfigureAwait(true)) {
                    parentWindow.OpenTab(sender, e, (int)MsgId.InventoryTransfer, (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, mstrRowID);
                    return;
                }

                parentWindow.OpenTab(sender, e, (int)MsgId.InventoryTransfer, (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, mstrRowID);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            } finally {
                grd.IsEnabled = true;
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e) {
            // Hides the shared small tooltip when the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null) {
                    // Items are DataRowView because ShowCurPage binds the grid to a DataTable's
                    // DefaultView.
                    var selectedRow = (DataRowView)grd.SelectedItem;
                    mstrRowID = selectedRow.Row["row_id"].ToString();
                } else {
                    mstrRowID = null;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e) {
            sysFun.CopyGridCell(e, grd);
        }

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Returns before the first load, when there is no table to page.
            if (mDataTable == null)
                return;
            // Changing the page size always returns to page 1 and stores the new size for this
            // user.
            mintCurPage = 1;
            if (cboPageSize.SelectedValue != null) {
                sysFun.WriteIniByMsgIDAndUser(351, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }
            ShowCurPage(mintCurPage);
        }

        void ShowCurPage(int intCurPage) {
            try {
                int intLoopFr = 0, intLoopEnd = 0;
                int intPageSize;

                // Falls back to 10 rows when the combo has no selection.
                if (cboPageSize.SelectedValue == null) {
                    intPageSize = 10;
                } else {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }
                mintPageSize = intPageSize;

                int intTotalCount = mDataTable.Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intTotalCount);
                // Ceiling division, with a minimum of one page. For example, 25 rows at size 10
                // gives 2 and then 3 for the remainder; 0 rows gives 1.
                mintTotalPage = intTotalCount / intPageSize;
                if (intTotalCount % intPageSize > 0) {
                    mintTotalPage += 1;
                }
                if (mintTotalPage <= 0) {
                    mintTotalPage = 1;
                }
                if (intCurPage < 1) {
                    intCurPage = 1;
                } else {
                    if (intCurPage > mintTotalPage) {
                        intCurPage = mintTotalPage;
                    }
                }
                mintCurPage = intCurPage;
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // With one page all navigation buttons are hidden. Otherwise first and previous
                // are hidden on page 1, and next and last are hidden on the final page.
                if (mintTotalPage <= 1) {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                } else {
                    if (intCurPage == 1) {
                        btnFirstPage.Visibility = Visibility.Hidden;
                        btnPrevPage.Visibility = Visibility.Hidden;
                        btnNextPage.Visibility = Visibility.Visible;
                        btnLastPage.Visibility = Visibility.Visible;
                    } else {
                        if (intCurPage > 1 && intCurPage < mintTotalPage) {
                            btnFirstPage.Visibility = Visibility.Visible;
                            btnPrevPage.Visibility = Visibility.Visible;
                            btnNextPage.Visibility = Visibility.Visible;
                            btnLastPage.Visibility = Visibility.Visible;
                        } else {
                            btnFirstPage.Visibility = Visibility.Visible;
                            btnPrevPage.Visibility = Visibility.Visible;
                            btnNextPage.Visibility = Visibility.Hidden;
                            btnLastPage.Visibility = Visibility.Hidden;
                        }
                    }
                }

                DataTable resultDataTable = new DataTable();
                // Clone copies only the schema. The rows for this page are imported below, so
                // edits to the copy leave the cached table untouched.
                resultDataTable = mDataTable.Clone();
                // Example: page 3 at size 10 with 25 rows gives indices 20 to 29, clamped to 24,
                // so 5 rows. An empty table gives 0 to -1, so no rows.
                intLoopFr = (intCurPage - 1) * intPageSize;
                if (intLoopFr < 0) {
                    intLoopFr = 0;
                }
                intLoopEnd = intLoopFr + intPageSize - 1;
                if (intLoopEnd > intTotalCount - 1) {
                    intLoopEnd = intTotalCount - 1;
                }
                for (int i = intLoopFr; i <= intLoopEnd; i++) {
                    resultDataTable.ImportRow(mDataTable.Rows[i]);
                }

                // Admins get both flags. The creator gets edit and delete according to their own
                // transfer permissions. Other users get them only when they may edit others'
                // vouchers. A created_by that fails int.Parse aborts the whole page and is shown
                // as a message.
                int row = 0;
                for (row = 0; row < resultDataTable.Rows.Count; row++) {
                    int intHasRightEdit1 = 0;
                    int intHasRightEdit2 = 0;
                    int createdBy1 = int.Parse(resultDataTable.Rows[row]["created_by"].ToString());

                    if (gVar.gUser.IsAdmin == 1) {
                        intHasRightEdit1 = 1;
                        intHasRightEdit2 = 1;
                    } else if (createdBy1 == gVar.gUser.UserID) {
                        if (gVar.gUser.ItemTransferEdit == 1) {
                            intHasRightEdit1 = 1;
                        }
                        if (gVar.gUser.ItemTransferDelete == 1) {
                            intHasRightEdit2 = 1;
                        }
                    } else if (gVar.gUser.EditOtherVoucher == 1) {
                        if (gVar.gUser.ItemTransferEdit == 1) {
                            intHasRightEdit1 = 1;
                        }
                        if (gVar.gUser.ItemTransferDelete == 1) {
                            intHasRightEdit2 = 1;
                        }
                    }

                    resultDataTable.Rows[row]["has_right_edit"] = intHasRightEdit1;
                    resultDataTable.Rows[row]["has_right_delete"] = intHasRightEdit2;

                    // Dates are reformatted only on the page copy, so the cache keeps the SQL
                    // format and each redisplay starts from it again.
                    resultDataTable.Rows[row]["voucher_date_new"] = gFun.FoarmatDateTimeWithSysFormat(resultDataTable.Rows[row]["voucher_date_new"].ToString());
                    resultDataTable.Rows[row]["modified_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(resultDataTable.Rows[row]["modified_datetime_new"].ToString());
                }

                // The grid is bound to the page copy's view, replacing whatever page was shown
                // before.
                grd.ItemsSource = resultDataTable.DefaultView;
                resultDataTable.Dispose();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
