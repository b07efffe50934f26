/*
 * Shows a searchable, paged list of line items from internal stock-in and stock-out documents,
 * with quantity totals, Excel export and links that open each document. InitAsync fills the filter
 * controls, restores the saved page size and sort order, and then raises the search button.
 * btnSearch_Click runs LoadDataFromDB, which builds one MySQL query, keeps the whole result in
 * mDataTable and computes the totals; ShowCurPage then binds one slice of that table to the grid.
 * The paging buttons and the page-size combo only re-slice the cached table, so the database is
 * queried again only by a new search. Selecting a row records its document, and double-click, view
 * and edit actions pass that document to the main window, which opens it in a tab.
 */
using MySqlConnector;

using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using seltalor.Util;

namespace seltalor.Inventory
{
    /// <summary>
    /// 内部出入库明细
    /// </summary>
    public partial class InternalInOutDetails : UserControl
    {
        #region "variable and constants"
        /// <summary>
        /// Column positions in grd.Columns, used by InitCtrls to show or hide optional item,
        /// user-defined and batch columns. They must stay in step with the column order declared in
        /// the grid's markup, or the wrong columns are toggled.
        /// </summary>
        private const int INDEX_BARCODE = 9;
        private const int INDEX_BRAND = 10;
        private const int INDEX_MODEL = 12;
        private const int INDEX_SPEC = 13;
        private const int INDEX_UDF1 = 17;
        private const int INDEX_BATCH_NO = 22;
        private const int INDEX_EXPIRATION_DATE = 23;

        /// <summary>
        /// Full result of the last search. Paging, totals, export and the edit-right lookup all
        /// read from this table rather than from the database. It stays null until the first search
        /// has run.
        /// </summary>
        private System.Data.DataTable mDataTable;
        /// <summary>
        /// One-based page number. grd_LoadingRow uses it to number rows, and HasRightModifyVoucher
        /// uses it to find the rows of the visible page.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// Rows per page. InitCtrls replaces this default with the combo's value, and
        /// cboPageSize_SelectionChanged changes it later.
        /// </summary>
        private int mintPageSize = 10;
        /// <summary>
        /// Recomputed by ShowCurPage from mintTotal and mintPageSize. It is never below 1.
        /// </summary>
        private int mintTotalPage;
        /// <summary>
        /// Row count of mDataTable, set after each query.
        /// </summary>
        private int mintTotal;
        /// <summary>
        /// Document ID and type of the selected grid row, set by grd_SelectionChanged. A null ID
        /// means nothing is selected, and grd_MouseDoubleClick then does nothing.
        /// </summary>
        private string mstrDocID;
        private int mintCurDocType;

        /// <summary>
        /// While true, page-size combo changes are ignored, so filling the combo during setup does
        /// not trigger a page redraw. UserControl_Loaded clears it.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        #endregion

        #region "properties"

        #endregion

        /// <summary>
        /// Only builds the visual tree. No data or filter lists are loaded until InitAsync is
        /// awaited.
        /// </summary>
        public InternalInOutDetails()
        {
            InitializeComponent();
        }

        #region "methods"

        /// <summary>
        /// Entry point after construction. The order matters: InitCtrls must set the page size and
        /// fill the combos before the search reads them. The grid stays hidden until ShowCurPage
        /// makes it visible. Raising the Click event runs the same handler as a user click,
        /// including its wait cursor and button locking.
        /// </summary>
        public async System.Threading.Tasks.Task InitAsync()
        {
            try
            {

                await InitCtrls();

                Permission();
                SetVisible(false);
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Shows or hides the grid and the bottom paging panel together. Collapsed removes them
        /// from layout entirely, so the area does not reserve empty space while a search runs.
        /// </summary>
        private void SetVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    grd.Visibility = System.Windows.Visibility.Visible;
                    spBottom.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    grd.Visibility = System.Windows.Visibility.Collapsed;
                    spBottom.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// A page-size change re-slices the cached result from page 1; it does not query again. A
        /// null selection falls back to 20 rows. Otherwise the new size is saved per user under the
        /// same ini key that InitCtrls reads, so it is restored next time.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mblnIsFirstTimeLoading)
            {
                mintCurPage = 1;

                if (cboPageSize.SelectedValue == null)
                {
                    mintPageSize = 20;
                }
                else
                {
                    mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                    if (cboPageSize.SelectedValue != null)
                    {
                        sysFun.WriteIniByMsgIDAndUser(53, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                    }
                }

                ShowCurPage(mintCurPage);


            }
        }
        /// <summary>
        /// Export is shown for administrators or users with the export right. Otherwise it is set
        /// to Hidden rather than Collapsed, so it keeps its layout slot and the neighbouring
        /// controls do not shift.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.InternalStockInOutDetailsExport == 1 ||
                    gVar.gUser.IsAdmin == 1
                    )
                {
                    this.btnExport.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Prepares every filter control and the grid's column layout before the first search.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {
                // The reload flag is only asked for while it is false, so once it becomes true
                // this method leaves it true.
                if (!gVar.NeedReloadCustomerComboBox)
                {
                    gVar.NeedReloadCustomerComboBox = await seltalor.Util.sysFun.NeedReloadCS(true);
                }

                // Fills the page-size combo with the saved per-user value, defaulting to "20". The
                // next line parses the combo's selected value, so it depends on this call leaving
                // an item selected.
                sysFun.cboLoadPaging(cboPageSize,
            sysFun.ReadIniByMsgIDAndUser(53, "PAGE_SIZE", "20"), 500);

                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());

                // Step back to day 1, then go back three months. On the 17th, AddDays(-16) lands on
                // the 1st and AddMonths(-3) keeps it.
                dateFrom.SelectedDate = DateTime.Now.AddDays(-DateTime.Now.Day + 1).AddMonths(-3);

                // The doc-type, warehouse, handler and department combos feed the SQL filters in
                // LoadDataFromDB. A null selection in any of them means no filter on that field.
                sysFun.LoadInternalDocType(cboDocType);
                WarehouseUtil.cboLoadWarehouse(cboWarehouse, true, false, 0);

                // Restores the saved sort choice, falling back to sysConst.DescSort.
                // cboSort_SelectionChanged writes under the same ini key.
                sysFun.LoadSort(cboSort, int.Parse(sysFun.ReadIniByMsgIDAndUser(358, "SORT", sysConst.DescSort.ToString())));


                await EmployeeClass.cboLoadEmployee(this.cboHandledBy, -1, null,
                  true, true, false, false,
                  false, false, false);


                await sysFun.cboLoadDept(cboDept);

                // Configures the optional item columns from the index constants. If a column's
                // position in the markup moves, these indexes must move with it.
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);

                sysFun.InitGridUdf(grd, INDEX_UDF1);

                // Both batch columns start hidden. The expiry-date column is shown only when batch
                // numbers are also enabled, which matches LoadDataFromDB: that query selects
                // displayed_expiration_date only inside its batch-number branch.
                grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;

                if (gVar.SysPara.EnabledBatchNo)
                {
                    grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledExpirationDate)
                    {
                        grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible;
                    }
                }
            }

            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Binds page intCurPage of mDataTable to the grid and updates the page label and
        /// navigation buttons. Only the local intCurPage is clamped to the range 1..mintTotalPage;
        /// callers keep the field in range themselves.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                // Ceiling division. For example, 45 rows at 20 per page gives 45/20 = 2, and the
                // remainder 5 makes it 3 pages. With 0 rows the result is 0, which the next check
                // raises to 1 so the label reads "1 / 1".
                mintTotalPage = mintTotal / mintPageSize;
                if (mintTotal % mintPageSize > 0) mintTotalPage++;
                if (mintTotalPage <= 0) mintTotalPage = 1;


                if (intCurPage < 1)
                    intCurPage = 1;
                else if (intCurPage > mintTotalPage)
                    intCurPage = mintTotalPage;

                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();


                // With a single page all four buttons are hidden. On the first page only next/last
                // are shown, on a middle page all four, and on the last page only first/prev.
                // Hidden keeps each button's slot, so the page label does not move.
                if (mintTotalPage <= 1)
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


                // Zero-based offset of the page's first row. For example, page 3 at 20 rows gives
                // 20 * 2 = 40, so rows 40 to 59 are shown.
                int intStartRow = mintPageSize * (intCurPage - 1);
                if (intStartRow < 0) intStartRow = 0;

                int intEnd = intStartRow + mintPageSize - 1;
                if (intEnd > mDataTable.Rows.Count - 1)
                    intEnd = mDataTable.Rows.Count;

                // With no rows, the grid source is set to null instead of an empty slice, and the
                // grid is still made visible so an empty result shows as an empty grid.
                if (mintTotal > 0)
                {
                    grd.ItemsSource = seltalor.Util.gFun.DataTablePaging(mDataTable, intStartRow, mintPageSize).DefaultView;
                }
                else
                {
                    grd.ItemsSource = null;
                }
                SetVisible(true);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// First and last jump straight to a page and redraw. Last uses mintTotalPage from the most
        /// recent ShowCurPage, so it is only correct after at least one redraw.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Steps back only while above page 1. A value below 1 is reset to 1 without a redraw.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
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

        /// <summary>
        /// On or past the last page the field is clamped and nothing is redrawn. Otherwise it
        /// advances one page.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
                return;
            }

            mintCurPage += 1;
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Runs a fresh query and shows page 1, since the old page number may not exist in the new
        /// result. The button is disabled to block overlapping async searches, and the finally
        /// block restores the button and cursor even when the load throws.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                btnSearch.IsEnabled = false;
                mintCurPage = 1;

                SetVisible(false);

                //检索数据
                await LoadDataFromDB();

                ShowCurPage(mintCurPage);



            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                btnSearch.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Exports the whole cached result, not just the visible page, together with the totals
        /// currently shown. An empty result shows a localized message and returns before the cursor
        /// and button are changed. Date bounds that were not chosen are passed as null.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strStartDate = null;
            string strEndDate = null;
            try
            {
                if (mDataTable.Rows.Count <= 0)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                btnExport.IsEnabled = false;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                if (dateFrom.SelectedDate.HasValue)
                {
                    strStartDate = gFun.FormatDate(dateFrom.SelectedDate.Value);
                }

                if (dateTo.SelectedDate.HasValue)
                {
                    strEndDate = gFun.FormatDate(dateTo.SelectedDate.Value);
                }
                ExcelHelper.ExportInternalStockInOutDetails(this.mDataTable, strStartDate,
                    strEndDate, txtTotalQtyStockIn.Text, txtTotalQtyStockOut.Text);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Opens a tab through the host MainWindow, passing -1 as the operation type and no
        /// document. The control must be hosted in a MainWindow, or the cast throws.
        /// </summary>
        private void OpenTab(Object sender, RoutedEventArgs e, int msgId)
        {
            MainWindow win = (MainWindow)System.Windows.Window.GetWindow(this);
            win.OpenTab(sender, e, msgId, -1, null, null, null, null, null, null);
        }
        #endregion

        #region "events"
        /// <summary>
        /// Closes the shared tooltip when the pointer leaves the grid, so it does not stay open
        /// over other content.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            seltalor.Util.gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Decides whether the signed-in user may edit a document. Administrators may always edit.
        /// Other users need the edit right for that document type, and any other type leaves the
        /// result false. With the right to edit other users' documents the answer is true.
        /// Otherwise the answer comes from the has_right_edit column that LoadDataFromDB computed
        /// for the document's rows. Any exception is shown and the method returns false.
        /// </summary>
        private bool HasRightModifyVoucher(int intDocType, string strDocID)
        {
            bool blnHasRight = false;
            bool blnHasModifyRight = false;
            try
            {
                if (gVar.gUser.IsAdmin == 1)
                    blnHasRight = true;
                else
                {
                    if (intDocType == gVar.VoucherType.StockInInternal)
                    {
                        blnHasModifyRight = gVar.gUser.InternalStockInEdit == 1;
                    }

                    else if (intDocType == gVar.VoucherType.StockOutInternal)
                    {
                        blnHasModifyRight = gVar.gUser.InternalStockOutEdit == 1;
                    }

                    if (blnHasModifyRight == true)
                    {
                        if (gVar.gUser.EditOtherVoucher == 1)
                            blnHasRight = true;
                        else
                        {
                            int i;
                            // Only the rows of the visible page are searched. For example, page 2
                            // at 10 rows checks indexes 10 to 19, with the end clipped to Count -
                            // 1 on a short last page. A document with no row on this page leaves
                            // the result false.
                            int intStartRow = mintPageSize * (mintCurPage - 1);
                            if (intStartRow < 0) intStartRow = 0;

                            int intEnd = intStartRow + mintPageSize - 1;
                            if (intEnd > mDataTable.Rows.Count - 1)
                                intEnd = mDataTable.Rows.Count - 1;

                            for (i = intStartRow; i <= intEnd; i++)
                            {
                                // All rows of one document carry the same has_right_edit value, so
                                // the first match decides and the loop stops there.
                                if (strDocID == mDataTable.Rows[i]["doc_id"].ToString())
                                {
                                    if (int.Parse(mDataTable.Rows[i]["has_right_edit"].ToString()) == 1)
                                        blnHasRight = true;

                                    break;
                                }
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return blnHasRight;
        }

        /// <summary>
        /// Uses the document captured by grd_SelectionChanged. It opens in edit mode when
        /// HasRightModifyVoucher allows editing, and view-only otherwise.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrDocID == null) return;

                int intOpType;
                if (HasRightModifyVoucher(mintCurDocType, mstrDocID) == true)
                    intOpType = gVar.ENUM_OP_TYPE.OP_TYPE_EDIT;
                else
                    intOpType = gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY;

                ViewEdit(sender, e, mintCurDocType.ToString(), mstrDocID, intOpType);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds and runs the search query, then refreshes the record count and the totals. Filter
        /// values from combos go in as named parameters, while owner, type codes, user rights and
        /// dates are written into the SQL text. Each stock-in/stock-out subquery filters stock_io
        /// by owner and by its fixed voucher type.
        /// </summary>
        private async Task LoadDataFromDB()
        {

            string strSQL;
            string strWhere;
            string strKeywords;

            /*SKU的名字*/
            string strGoodsCode;

            string strDocType = null;
            string strStockIn = null;
            string strStockOut = null;

            //定义SQL语句where子句的时间维度值
            string strDate = "";
            string strWarehouse = "";
            string strByDoc = "";

            string strItemID = "";

            // Each parameter is added once even when both subqueries use its name. MySqlConnector
            // binds every occurrence of a named parameter to the same value.
            List<MySqlParameter> lstParams = new List<MySqlParameter>();

            try
            {

                if (cboDocType.SelectedValue != null)
                {
                    strDocType = cboDocType.SelectedValue.ToString();
                    // The doc-type filter is placed in both subqueries. It is also used below to
                    // choose which subqueries go into the union.
                    strByDoc += " and stock_io.voucher_type_id=@doc_type";
                    lstParams.Add(new MySqlParameter("@doc_type", strDocType));
                }


                // The start date uses the start-of-day form and the end date the end-of-day form,
                // so a day chosen as the end bound includes that whole day.
                if (dateFrom.SelectedDate.HasValue)
                {
                    strDate += " and stock_io.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(dateFrom.SelectedDate.Value, false));
                }

                if (dateTo.SelectedDate.HasValue)
                {
                    strDate += " and stock_io.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(dateTo.SelectedDate.Value, true));
                }

                // A null warehouse selection adds no filter, so rows from every warehouse match.
                if (cboWarehouse.SelectedValue != null)
                {
                    strWarehouse = " and stock_io.warehouse_id=@warehouse_id";
                    lstParams.Add(new MySqlParameter("@warehouse_id", cboWarehouse.SelectedValue.ToString()));

                }
                // Detail columns shared by both subqueries. qty_new is the absolute quantity,
                // formatted with the quantity decimals and the MySQL locale, so it comes back as
                // text that may contain group separators. That is why ShowSummary strips them
                // before parsing.
                string reminderPdtDetail = ",stock_io.warehouse_id,stock_io.goods_id,stock_io.unit_id,stock_io.lot_id,stock_io.sort_id,FORMAT(abs(stock_io.qty)," +
                        gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as qty_new ,stock_io.remark,stock_io.batch_id";


                // Stock-in rows put the header's handled_by into received_by and leave recipient
                // as an empty CHAR(50). The stock-out subquery does the reverse. The two
                // subqueries then have the same column list in the same order, which UNION ALL
                // requires.
                strStockIn = "SELECT distinct stock_io.row_id, stock_io.owner_id,stock_io.voucher_type_id as doc_type, stock_io.voucher_id as doc_id," +
                  "internal_stockin.voucher_no as " +
                  /*转换而来的列名, 而不是真实表有的列名*/"doc_no,internal_stockin.voucher_date as doc_date,internal_stockin.handled_by as received_by," +
                  /*这个recepient没有参与查找, 仅仅是预留作上下对齐*/"CAST('' AS CHAR(50)) as recipient" +

                  ",internal_stockin.created_by,internal_stockin.dept_id " + reminderPdtDetail +

                  " FROM stock_io   " +
                  "INNER JOIN internal_stockin  ON internal_stockin.row_id = stock_io.voucher_id  " +
                  "WHERE stock_io.owner_id=" + gVar.gstrOwnerID +
                  " and stock_io.voucher_type_id =" + gVar.VoucherType.StockInInternal.ToString() + strDate + strWarehouse + strByDoc;

                // The department and handler filters go on the header tables. The stock-in branch
                // adds the parameters, and the stock-out branch below reuses the same names
                // without adding them again.
                if (cboDept.SelectedValue != null)
                {
                    strStockIn += " and internal_stockin.dept_id=@dept_id";
                    lstParams.Add(new MySqlParameter("@dept_id", cboDept.SelectedValue.ToString()));
                }

                if (cboHandledBy.SelectedValue != null)
                {
                    strStockIn += " and internal_stockin.handled_by=@handled_by";
                    lstParams.Add(new MySqlParameter("@handled_by", cboHandledBy.SelectedValue.ToString()));
                }

                // Stock-out rows put the header's handled_by into recipient and leave received_by
                // empty, the mirror of the stock-in subquery.
                strStockOut = "SELECT distinct stock_io.row_id,stock_io.owner_id,stock_io.voucher_type_id as doc_type,stock_io.voucher_id as doc_id," +
                  "internal_stockout.voucher_no as doc_no,internal_stockout.voucher_date as doc_date," +
                "CAST('' AS CHAR(50)) as received_by ,internal_stockout.handled_by as recipient" +
                  ",internal_stockout.created_by,internal_stockout.dept_id  " + reminderPdtDetail +
                  " FROM stock_io   " +
                  "INNER JOIN internal_stockout  ON internal_stockout.row_id = stock_io.voucher_id  " +
                  "WHERE stock_io.owner_id=" + gVar.gstrOwnerID +
                  " and stock_io.voucher_type_id =" + gVar.VoucherType.StockOutInternal.ToString() + strDate + strWarehouse + strByDoc;

                if (cboDept.SelectedValue != null)
                {
                    strStockOut += " and internal_stockout.dept_id=@dept_id";
                }

                if (cboHandledBy.SelectedValue != null)
                {
                    strStockOut += " and internal_stockout.handled_by=@handled_by";
                }

                // With no doc type selected, both subqueries are combined with UNION ALL. A
                // selected stock-in or stock-out type uses only its own subquery, and any other
                // value falls back to the union.
                if (strDocType == null)
                {
                    strItemID = "(" + strStockIn + " UNION ALL " + strStockOut + ") ";
                }
                else
                {
                    int intDocType = int.Parse(strDocType);
                    if (intDocType == gVar.VoucherType.StockOutInternal)
                    {
                        strItemID = "(" + strStockOut + ") ";
                    }
                    else if (intDocType == gVar.VoucherType.StockInInternal)
                    {
                        strItemID = "(" + strStockIn + ") ";
                    }
                    else
                    {
                        strItemID = "(" + strStockIn + " UNION ALL " + strStockOut + ") ";
                    }
                }

                // The derived table is named t. Every outer column, join and filter below refers
                // to t, so this alias must not change.
                strItemID = strItemID + " as t";

                // doc_type_and_id joins type and ID with '-'. For example, type 12 and ID 345 give
                // "12-345", and imgView/imgEdit split that on '-' back into "12" and "345".
                // doc_type_note turns the type code into its display name. doc_date_new is a
                // formatted text copy of the date.
                strSQL = "SELECT distinct t.row_id,t.sort_id," +
                    "t.doc_type,t.doc_id,CONCAT_WS(" + gFun.SngQuote("-") +
                    ", t.doc_type, t.doc_id) as doc_type_and_id" +
                    ",(case when t.doc_type=" + gVar.VoucherType.StockInInternal.ToString() +
                    " then " + gFun.SngQuote(sysFun.GetVoucherTypeName(gVar.VoucherType.StockInInternal)) +
                    "  when t.doc_type = " + gVar.VoucherType.StockOutInternal.ToString() + " then " + gFun.SngQuote(sysFun.GetVoucherTypeName(gVar.VoucherType.StockOutInternal)) +
                    " else ''  end ) as doc_type_note,t.doc_date,t.doc_no,t.received_by,t.recipient " +
                    " ,DATE_FORMAT(t.doc_date,'%Y-%m-%d %H:%i:%s') as doc_date_new " +
                    " ,t.goods_id,t.qty_new,t.remark,dept.dept_name ";

                // Each optional goods column is selected only when its system setting is enabled.
                // The brand and batch columns need the matching left joins, which are added under
                // the same flags further down.
                if (gVar.SysPara.EnabledBarcode)
                    strSQL = strSQL + " ,goods.barcode";

                strSQL = strSQL + " ,goods.goods_code,goods.goods_name";

                if (gVar.SysPara.EnabledModel)
                    strSQL = strSQL + ",goods.model";

                if (gVar.SysPara.EnabledSpec)
                    strSQL = strSQL + ",goods.spec";

                if (gVar.SysPara.EnabledBrand)
                    strSQL = strSQL + ",brand.brand_name";

                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                        strSQL = strSQL + ",goods.udf1 as goods_udf1";
                    if (gVar.SysPara.EnabledGoodsUDF2)
                        strSQL = strSQL + ",goods.udf2 as goods_udf2";
                    if (gVar.SysPara.EnabledGoodsUDF3)
                        strSQL = strSQL + ",goods.udf3 as goods_udf3";
                    if (gVar.SysPara.EnabledGoodsUDF4)
                        strSQL = strSQL + ",goods.udf4 as goods_udf4";
                    if (gVar.SysPara.EnabledGoodsUDF5)
                        strSQL = strSQL + ",goods.udf5 as goods_udf5";


                }


                strSQL = strSQL + " ,warehouse.warehouse_name ";

                if (gVar.SysPara.EnabledBatchNo)
                {
                    strSQL = strSQL + ",goods_batch_no.batch_no,t.batch_id ";
                    if (gVar.SysPara.EnabledExpirationDate)
                        strSQL = strSQL + ",goods_batch_no.displayed_expiration_date";
                }

                // Both employee names are always selected. Only one side is filled for each row,
                // because the other ID is the empty placeholder from the subquery.
                strSQL = strSQL + ",tbl_unit.unit_name,tbl_received_by.fullname as received_by_name,tbl_recipient.fullname as "
                    + " recipient_name ";


                // has_right_edit is computed per row from the current user's rights, which are
                // written into the SQL as literals. The result is 1 for an administrator. It is
                // also 1 when the user has the edit right for the row's type and may edit others'
                // documents, or has that edit right and created the document. Every other row gets
                // 0.
                strSQL = strSQL + " ,(case when " + gVar.gUser.IsAdmin.ToString() + "=1 then 1 " +


                         " when (t.doc_type=" + gVar.VoucherType.StockOutInternal.ToString() + " and " + gVar.gUser.InternalStockOutEdit.ToString() + "=1 and "
                         + gVar.gUser.EditOtherVoucher.ToString() + "=1) then 1 " +
                         "when (t.doc_type=" + gVar.VoucherType.StockOutInternal.ToString() + " and " + gVar.gUser.InternalStockOutEdit.ToString() + " =1 and "
                         + gVar.gUser.EditOtherVoucher.ToString() + "=0" +
                         " and t.created_by=" + gVar.gUser.UserID.ToString() + ") then 1" +


                         " when (t.doc_type=" + gVar.VoucherType.StockInInternal.ToString() + " and " + gVar.gUser.InternalStockInEdit.ToString() + "=1 and "
                         + gVar.gUser.EditOtherVoucher.ToString() + "=1) then 1 " +
                         "when (t.doc_type=" + gVar.VoucherType.StockInInternal.ToString() + " and " + gVar.gUser.InternalStockInEdit.ToString() + " =1 and "
                         + gVar.gUser.EditOtherVoucher.ToString() + "=0" +
                         " and t.created_by=" + gVar.gUser.UserID.ToString() + ") then 1" +


                         " else 0 end) as has_right_edit ";

                // Row colour by type: stock-out Red, stock-in Blue, anything else Black.
                strSQL = strSQL + ",(case when t.doc_type=" + gVar.VoucherType.StockOutInternal.ToString() + "" +
                          "  then 'Red'" +
                          "  when t.doc_type=" + gVar.VoucherType.StockInInternal.ToString() + " then " +
                          "  'Blue'  else 'Black'  end) as my_color";


                /*因为至少在这一句开始 t 就开始定义, 因此必须要t的表就完毕.*/
                strSQL = strSQL + " from " + strItemID + " inner join goods on goods.goods_id=t.goods_id  left join unit as tbl_unit on tbl_unit.unit_id=t.unit_id ";

                // The brand and batch joins are added under the same flags as their columns, so
                // brand_name, the brand keyword filter and the batch columns never refer to a
                // table that was not joined.
                if (gVar.SysPara.EnabledBrand)
                {
                    strSQL = strSQL + " left join brand on brand.brand_id = goods.brand_id ";
                }


                if (gVar.SysPara.EnabledBatchNo)
                {
                    strSQL = strSQL + " left join goods_batch_no on goods_batch_no.batch_id =t.batch_id ";
                }

                // These are left joins, so a missing warehouse, department or employee leaves that
                // name null instead of dropping the row.
                strSQL = strSQL + " left join warehouse on warehouse.warehouse_id=t.warehouse_id " +

                    " left join dept on dept.dept_id=t.dept_id" +
                    " left join employee as tbl_received_by on tbl_received_by.row_id=t.received_by " +
                    " left join employee as tbl_recipient on tbl_recipient.row_id=t.recipient ";

                // Always starts with the owner filter, so every later condition is appended with
                // "and".
                strWhere = " where t.owner_id=" + gVar.gstrOwnerID;

                strKeywords = txtKeywords.Text.Trim();

                // The keyword conditions form one parenthesized OR group that is ANDed with the
                // owner filter. A row matches when any enabled field, the remark or the document
                // number contains the keywords. The group's fields follow the same system flags as
                // the select list.
                if (strKeywords.Length > 0)
                {
                    strWhere = strWhere +
                      " and (goods.goods_code like " + gFun.SqlLike(strKeywords) +
                      " or goods.goods_name like " + gFun.SqlLike(strKeywords);


                    if (seltalor.Util.gVar.SysPara.EnabledBrand)
                    {
                        strWhere = strWhere + " or brand.brand_name like " + seltalor.Util.gFun.SqlLike(strKeywords);
                    }

                    if (seltalor.Util.gVar.SysPara.EnabledBarcode)
                    {
                        strWhere = strWhere + " or goods.barcode like " + gFun.SqlLike(strKeywords);
                    }

                    if (gVar.SysPara.EnabledModel)
                    {
                        strWhere = strWhere + " or goods.model like " + gFun.SqlLike(strKeywords);
                    }

                    if (gVar.SysPara.EnabledSpec)
                    {
                        strWhere = strWhere + " or goods.spec like " + gFun.SqlLike(strKeywords);
                    }

                    /* gs1_128 input need to split */
                    if (gVar.SysPara.enabledGs1DatabarExpandedComposite)
                    {
                        // When GS1 composite input is enabled and the keywords parse as GS1, the
                        // extracted GTIN is also matched against the barcode. Text that does not
                        // parse adds nothing.
                        GS1Class myGs1 = sysFun.ParseGS1(strKeywords);
                        if (myGs1 != null)
                        {
                            strWhere = strWhere + " or goods.barcode like " + gFun.SqlLike(myGs1.GTIN);
                        }
                    }


                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        if (gVar.SysPara.EnabledGoodsUDF1)
                        {
                            strWhere = strWhere + " or goods.udf1 like " + gFun.SqlLike(strKeywords);
                        }

                        if (gVar.SysPara.EnabledGoodsUDF2)
                        {
                            strWhere = strWhere + " or goods.udf2 like " + gFun.SqlLike(strKeywords);
                        }


                        if (gVar.SysPara.EnabledGoodsUDF3)
                        {
                            strWhere = strWhere + " or goods.udf3 like " + gFun.SqlLike(strKeywords);
                        }

                        if (gVar.SysPara.EnabledGoodsUDF4)
                        {
                            strWhere = strWhere + " or goods.udf4 like " + gFun.SqlLike(strKeywords);
                        }

                        if (gVar.SysPara.EnabledGoodsUDF5)
                        {
                            strWhere = strWhere + " or goods.udf5 like " + gFun.SqlLike(strKeywords);
                        }



                    }
                    strWhere = strWhere + " or t.remark like " + gFun.SqlLike(strKeywords);
                    strWhere = strWhere + " or t.doc_no like " + gFun.SqlLike(strKeywords);
                    strWhere = strWhere + ")";

                }
               
                // The goods-code box is a separate filter, ANDed with the keyword group rather
                // than added to it.
                strGoodsCode = txtGoodsCode.Text.Trim();
                if (strGoodsCode.Length > 0)
                {
                    strWhere = strWhere + " and goods.goods_code like " + gFun.SqlLike(strGoodsCode);

                }
               
                if (strWhere.Length > 0)
                {
                    strSQL = strSQL + strWhere;
                }

                //排序
                if (int.Parse(cboSort.SelectedValue.ToString()) == 1)
                {
                    strSQL = strSQL + " order by t.doc_date desc,t.doc_no desc,t.sort_id asc,t.row_id asc";
                }
                else
                {
                    /*缺省的排序方式*/
                    strSQL = strSQL + " order by t.doc_date asc,t.doc_no asc,t.sort_id asc,t.row_id asc";
                }

                // Only the filter-combo parameters are passed. Every other value is already in the
                // SQL text.
                mDataTable = await MySqlUtil.GetDataTableAsync(strSQL, null, null, lstParams.ToArray());

                // mintTotal drives ShowCurPage's page count, and txtTotalRecords shows the same
                // number.
                mintTotal = mDataTable.Rows.Count;

                txtTotalRecords.Text = mintTotal.ToString();

                ShowSummary();

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Totals the stock-in and stock-out quantities over the whole result, not just the visible
        /// page. Rows of any other type are skipped. qty_new has group separators removed before
        /// parsing, and both sums are absolute values because the query applied abs(). The totals
        /// are shown with the quantity decimal places.
        /// </summary>
        private void ShowSummary()
        {
            int i;
            int intDocType;
            decimal decStockInQty = 0;
            decimal decStockOutQty = 0;
            decimal decQty;
            try
            {
                for (i = 0; i < mDataTable.Rows.Count; i++)
                {
                    intDocType = int.Parse(mDataTable.Rows[i]["doc_type"].ToString());
                    decQty = decimal.Parse(gFun.RemoveNumberGroupSeparator(mDataTable.Rows[i]["qty_new"].ToString()));

                    if (intDocType == gVar.VoucherType.StockInInternal)
                    {
                        decStockInQty = decStockInQty + decQty;

                    }
                    else if (intDocType == gVar.VoucherType.StockOutInternal)
                    {
                        decStockOutQty = decStockOutQty + decQty;
                    }
                }

                txtTotalQtyStockIn.Text = gFun.Thousands(decStockInQty, gVar.SysPara.QtyDP);
                txtTotalQtyStockOut.Text = gFun.Thousands(decStockOutQty, gVar.SysPara.QtyDP);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The clicked image's Tag holds a type-ID string. Part 0 before the '-' is the doc type
        /// and part 1 is the ID. The document always opens view-only.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strDocType, strDocID;
                string strTag = (sender as System.Windows.Controls.Image).Tag.ToString();

                if (strTag == null) return;

                strDocType = gFun.SeparateStr(strTag, 0, '-');
                strDocID = gFun.SeparateStr(strTag, 1, '-');

                ViewEdit(sender, e, strDocType, strDocID, gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Enter in the keyword box runs the same handler as the search button.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Row headers show the absolute row number in the whole result. For example, on page 3 at
        /// 20 rows, the first row has index 0 and gets 0 + 1 + 2 * 20 = 41.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        /// <summary>
        /// Clears the first-load flag the first time the control loads. From then on, page-size
        /// changes redraw the grid.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
            {
                mblnIsFirstTimeLoading = false;
            }
        }

        /// <summary>
        /// Synchronous overload for opening the list already filtered. Both arguments must be
        /// non-null for the prefill. It then sets the goods-code filter, clears the keywords, and
        /// searches from two years back with no end date. Without the prefill it simply runs a
        /// search with the current filters.
        /// </summary>
        public void InitAsync(string strCustomerID = null, string strGoodsCode = null)
        {
            try
            {
                if (strCustomerID != null && strGoodsCode != null)
                {
                    txtGoodsCode.Text = strGoodsCode;
                    txtKeywords.Text = null;
                    dateFrom.SelectedDate = DateTime.Now.AddYears(-2);
                    dateTo.SelectedDate = null;
                }

                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void txtKeywordsItemCode_KeyDown(object sender, KeyEventArgs e)
        {

        }


        /// <summary>
        /// Splits the Tag the same way as imgView_MouseLeftButtonDown, but opens the document in
        /// edit mode.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strDocType, strDocID;
                string strTag = (sender as System.Windows.Controls.Image).Tag.ToString();

                if (strTag == null) return;

                strDocType = gFun.SeparateStr(strTag, 0, '-');
                strDocID = gFun.SeparateStr(strTag, 1, '-');

                ViewEdit(sender, e, strDocType, strDocID, gVar.ENUM_OP_TYPE.OP_TYPE_EDIT);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Maps the doc type to the tab ID the main window uses for that document's form. Types
        /// other than internal stock-in and stock-out return without opening anything. int.Parse
        /// throws on a non-numeric type, and the catch shows that error.
        /// </summary>
        private void ViewEdit(Object sender, MouseButtonEventArgs e, string strDocType, string strDocID, int intOpType)
        {
            try
            {
                int intNewMsgId;
                int intDocType = int.Parse(strDocType);
                if (intDocType == gVar.VoucherType.StockInInternal)
                {
                    intNewMsgId = 354;
                }
                else if (intDocType == gVar.VoucherType.StockOutInternal)
                {
                    intNewMsgId = 356;
                }
                else
                {
                    return;
                }
                MainWindow win = (MainWindow)System.Windows.Window.GetWindow(this);
                win.OpenTab(sender, e, intNewMsgId, intOpType, strDocID, null, null, null, null, null);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only saves the sort choice per user. The grid is not re-sorted until the next search
        /// reads cboSort.
        /// </summary>
        private void cboSort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboSort.SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser(358, "SORT", cboSort.SelectedValue.ToString());
            }
        }

        /// <summary>
        /// Delegates cell copying for the grid's context menu to sysFun.CopyGridCell.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        #endregion

        /// <summary>
        /// Closes the shared tooltip and captures the selected row's document ID and type for
        /// double-click handling. With no selection the ID is set to null and the type to 0, so
        /// double-click does nothing.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                seltalor.Util.gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    System.Data.DataRowView oDataRowView = (System.Data.DataRowView)grd.SelectedItem;
                    mstrDocID = oDataRowView.Row["doc_id"].ToString();
                    mintCurDocType = int.Parse(oDataRowView.Row["doc_type"].ToString());
                }
                else
                {
                    mstrDocID = null;
                    mintCurDocType = 0;
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
