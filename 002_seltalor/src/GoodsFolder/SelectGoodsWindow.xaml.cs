/*
 * Shows a pop-up for picking goods and adding them to the document editor that opened it, with the
 * editor chosen by a message ID; for invoices it can also show a second tab listing a customer's
 * sales-order lines to pull in. InitAsync stores the caller and its context, then LoadDataAsync
 * sets up controls, the category tree and the warehouse, and loads the first goods page. Goods are
 * paged in SQL: each load fetches one LIMIT page and, when asked, a COUNT total, and inventory
 * text is written into that same DataTable afterwards. Sales-order lines are instead loaded in
 * full and sliced into pages in memory. Add actions cast moFromUC to the editor type for the
 * message ID, call its AddToCart and refresh the selected count; closing sets moFromUC to null,
 * which lets pending adds stop.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace seltalor.GoodsFolder
{
    public partial class SelectGoodsWindow : Window
    {
        /// <summary>
        /// Column positions in grd.Columns used to show or hide goods grid columns. INDEX_INVENTORY
        /// is the same position 3 that InitCtrls and the show-inventory check box handlers reach by
        /// literal index, so both must change together if the goods grid columns are reordered.
        /// </summary>
        private const int INDEX_QTY = 2;
        private const int INDEX_INVENTORY = 3;
        private const int INDEX_MODEL = 6;
        private const int INDEX_SPEC = 7;
        private const int INDEX_CUSTOM_GOODS_PROPERTY = 8;
        private const int INDEX_BARCODE = 15;
        /// <summary>
        /// Column positions in grdSO.Columns for the sales-order line grid, read by SetVisible and
        /// SetVisibleSO. They are separate from the goods grid constants even where the numbers
        /// coincide, as with model at 6 and spec at 7.
        /// </summary>
        private const int INDEX_MODEL_SO = 6;
        private const int INDEX_SPEC_SO = 7;
        private const int INDEX_CURRENCY_SO = 12;
        private const int INDEX_EX_RATE_SO = 13;
        private const int INDEX_OFF_SO = 15;
        private const int INDEX_DISC_PRICE_SO = 16;
        private const int INDEX_AMOUNT_SO = 17;
        private const int INDEX_TAX_RATE_SO = 18;
        private const int INDEX_TAXED_PRICE_SO = 19;
        private const int INDEX_TAXED_AMOUNT_SO = 20;
        private const int INDEX_BARCODE_SO = 22;

        /// <summary>
        /// Current goods page (1-based) and rows per page. Both feed the LIMIT clause in
        /// LoadGoodsFromDB and the row numbering in grd_LoadingRow, so they must be set before
        /// RefreshDataProduct runs.
        /// </summary>
        private int mintCurPage = 1;
        private int mintPageSize = 10;
        /// <summary>
        /// Holds only the rows of the current goods page, not the whole search result;
        /// GetQtyAndUnit, the unit switch, the inventory fill and the add-all button all search or
        /// iterate this one page.
        /// </summary>
        private DataTable mDataTableGoods;
        /// <summary>
        /// Page count derived in ShowGoodsForPaging from mintTotal. mintTotal is refreshed only
        /// when a load asks for the total, so page-turn loads reuse the count from the last search.
        /// </summary>
        private int mintTotalPage = 0;
        private int mintTotal = 0;
        /// <summary>
        /// Level of the selected category, parsed from the tree node; -1 until a category is
        /// clicked, and LoadGoodsFromDB applies the category filter only when it is above 0.
        /// </summary>
        private int mintCurLevelID = -1;
        /// <summary>
        /// True while the window is being set up; the warehouse, page-size and show-inventory
        /// handlers return early while it is set, so filling those controls does not trigger
        /// reloads or INI writes. InitVar sets it and Window_Loaded clears it.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// Unlike the goods table, this holds every sales-order line matching the filters;
        /// ShowCurPageSO slices it per page in memory, and the add-all button passes the whole
        /// table on.
        /// </summary>
        private DataTable mDataTableSo;
        private int mintCurPageSO = 1;
        private int mintPageSizeSO = 10;
        private int mintTotalPageSO = 0;
        private int mintTotalSO = 0;
        /// <summary>
        /// Becomes true after the first sales-order load, so switching to the second tab triggers a
        /// search only the first time.
        /// </summary>
        private bool mblnLoadedSO = false;
        private string mstrCurCategoryID;
        /// <summary>
        /// Category ID list produced by GoodsClass.GetAllCategoryID for the current filter; reset
        /// on each goods load and passed on to the inventory query so both use the same category
        /// scope.
        /// </summary>
        private string mstrAllCategoryID;
        private int mintMsgID;
        /// <summary>
        /// Editor control that opened the window, cast to a concrete type chosen by mintMsgID
        /// whenever goods are added. Window_Closing sets it to null, and the add paths check for
        /// that after each await.
        /// </summary>
        private UserControl moFromUC;
        private int mintTotalSelected;
        private int mintIsReservedCustomer = 0;
        private string mstrKeywords;
        private string mstrWarehouseID;
        private string mstrCSID;
        private string mstrCSName;
        /// <summary>
        /// Set on closing so tree selection events raised while the window is torn down do not
        /// start a search.
        /// </summary>
        private bool mblnClosing = false;
        /// <summary>
        /// goods_id and goods_code of the selected goods row, kept by grd_SelectionChanged for
        /// double-click adds; null when nothing is selected.
        /// </summary>
        private string mstrGoodsID = null;
        private string mstrGoodsCode = null;
        /// <summary>
        /// so_detail row ID of the selected sales-order line, kept by grdSO_SelectionChanged for
        /// double-click adds.
        /// </summary>
        private string mstrRowIDOfSoDetail = null;
        /// <summary>
        /// True while a quantity text box in the goods grid has focus, so a double-click inside it
        /// edits the quantity instead of adding the goods.
        /// </summary>
        private bool mblnFocusQty = false;

        public SelectGoodsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Entry point awaited after the window is constructed: stores the caller, message ID,
        /// count already selected, initial keywords, warehouse and customer, then runs the full
        /// load under a wait cursor. The optional strings stay null when not given, which
        /// LoadDataAsync reads as "use the defaults"; a non-zero intIsReservedCustomer keeps the
        /// sales-order tab hidden.
        /// </summary>
        public async System.Threading.Tasks.Task InitAsync(UserControl oFromUC, int msgId, int intTotalSelected, string strKeywords = null, string strWarehouseID = null, string strCSID = null, string strCSName = null, int intIsReservedCustomer = 0)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                moFromUC = oFromUC;
                mintMsgID = msgId;
                mintTotalSelected = intTotalSelected;
                mstrKeywords = strKeywords;
                mstrWarehouseID = strWarehouseID;
                mstrCSID = strCSID;
                mstrCSName = strCSName;
                mintIsReservedCustomer = intIsReservedCustomer;

                // LoadDataAsync reports its own errors, so the catch here only sees failures in
                // the assignments above.
                await LoadDataAsync();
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
        /// Runs setup in a fixed order: flags, then controls (the page-size and warehouse combos
        /// must be filled before a warehouse is chosen), column visibility, the category tree, the
        /// sales-order tab, and finally the first goods page with a fresh total.
        /// </summary>
        private async System.Threading.Tasks.Task LoadDataAsync()
        {
            try
            {
                InitVar();
                InitCtrls();
                SetVisible();

                await GoodsClass.LoadGoodsCategoryFromDB(trvGoodsCategory, false);
                SetGridColumnVisible(mintMsgID);

                // The add-all button is offered only for message IDs 352 and 33, the two cases
                // btnAddAll_Click handles; these are also the IDs whose quantity column
                // SetGridColumnVisible hides.
                if (mintMsgID == 352 || mintMsgID == 33)
                {
                    btnAddAll.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddAll.Visibility = Visibility.Collapsed;
                }

                tabSO.Visibility = Visibility.Collapsed;
                // The sales-order tab appears only for message IDs 10 and 11, where the caller is
                // an Invoice, and only when the system parameter allows building from several
                // orders and the customer is not reserved; otherwise it stays collapsed from the
                // line above.
                if (mintMsgID == 10 || mintMsgID == 11)
                {
                    if (gVar.SysPara.AllowCreateSBFromMultipleSO && mintIsReservedCustomer == 0)
                    {
                        tabSO.Visibility = Visibility.Visible;
                        txtCustomerName.Text = mstrCSName;
                        // Shows how many sales-order lines the invoice already holds; the cast
                        // assumes moFromUC is an Invoice, which holds for IDs 10 and 11 in
                        // AddGoods as well.
                        txtTotalSelectedSO.Text = (moFromUC as seltalor.Sale.Invoice).GetTotalSelectedGoodsForSO().ToString();
                        // InitCtrlsSO is async void, so this call returns once the salesperson
                        // list load starts, and its combos may finish filling after the goods load
                        // below has begun.
                        InitCtrlsSO();
                    }
                }

                txtKeywords.Text = mstrKeywords;
                txtTotalSelected.Text = mintTotalSelected.ToString();
                mintCurPage = 1;

                // A warehouse passed by the caller takes precedence; otherwise the per-user INI
                // default stored for this message ID is used.
                if (mstrWarehouseID != null)
                {
                    cboWarehouse.SelectedValue = mstrWarehouseID;
                }
                else
                {
                    // The INI value defaults to -1 when unset. 0 is kept as is, while -1 or an ID
                    // that no longer exists falls back to the first warehouse; for example a
                    // stored 7 whose warehouse was deleted becomes GetFirstWarehouseID(). Only
                    // results of 0 or more are applied to the combo.
                    int intDefWarehouseId = int.Parse(sysFun.ReadIniByMsgIDAndUser(mintMsgID, "DEF_WAREHOUSE_ID", "-1"));
                    if (intDefWarehouseId != 0)
                    {
                        if (intDefWarehouseId == -1 || !(WarehouseUtil.ExistWarehouseID(intDefWarehouseId.ToString())))
                        {
                            intDefWarehouseId = WarehouseUtil.GetFirstWarehouseID();
                        }
                    }

                    if (intDefWarehouseId >= 0)
                    {
                        cboWarehouse.SelectedValue = intDefWarehouseId;
                    }
                }

                // If nothing matched, for example because the fallback returned a negative ID, the
                // first combo entry is used so ShowInventory has a warehouse selection to read.
                if (cboWarehouse.SelectedValue == null)
                {
                    cboWarehouse.SelectedIndex = 0;
                }

                await RefreshDataProduct(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Moves focus to the keyword box and ends the setup phase; from here on the warehouse,
        /// page-size and show-inventory handlers react to user changes.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                txtKeywords.Focus();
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
            }
        }

        /// <summary>
        /// Waits for the dispatcher to reach Loaded priority so ActualWidth and ActualHeight
        /// reflect the measured window, then shrinks the window to the work area where needed and
        /// centres it. For a 1920x1040 work area at 0,0 and a 1600x900 window, Left becomes 160 and
        /// Top becomes 70.
        /// </summary>
        private async System.Threading.Tasks.Task CenterToScreen()
        {
            await this.Dispatcher.InvokeAsync((Action)(() =>
            {
            }), System.Windows.Threading.DispatcherPriority.Loaded);

            this.WindowStartupLocation = WindowStartupLocation.Manual;
            Rect oRect = SystemParameters.WorkArea;

            if (this.ActualHeight > oRect.Height)
            {
                this.Height = oRect.Height;
            }

            if (this.ActualWidth > oRect.Width)
            {
                this.Width = oRect.Width;
            }

            this.Left = oRect.Left + ((oRect.Width - this.ActualWidth) / 2);
            this.Top = oRect.Top + ((oRect.Height - this.ActualHeight) / 2);
        }

        /// <summary>
        /// Applies the sysFun column visibility rules to both grids using the index constants, and
        /// hands INDEX_CUSTOM_GOODS_PROPERTY to sysFun.InitGridUdf for the user-defined goods
        /// columns.
        /// </summary>
        private void SetVisible()
        {
            try
            {
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1, INDEX_MODEL, INDEX_SPEC);
                sysFun.SetVisibleGridForItemBase(grdSO, INDEX_BARCODE_SO, -1, INDEX_MODEL_SO, INDEX_SPEC_SO);
                sysFun.InitGridUdf(grd, INDEX_CUSTOM_GOODS_PROPERTY);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets the flags for a new load; mblnIsFirstTimeLoading then stays true until
        /// Window_Loaded runs.
        /// </summary>
        private void InitVar()
        {
            mblnClosing = false;
            mblnIsFirstTimeLoading = true;
        }

        private void InitCtrls()
        {
            try
            {
                // The inventory column choice and the page size are remembered per user under the
                // fixed message ID 206 rather than mintMsgID, so every caller of this window
                // shares the same settings.
                int intShowInventory = int.Parse(sysFun.ReadIniByMsgIDAndUser(206, "SHOW_INVENTORY", "0"));
                if (intShowInventory == 1)
                {
                    chkShowInventory.IsChecked = true;
                    grd.Columns[3].Visibility = Visibility.Visible;
                }
                else
                {
                    chkShowInventory.IsChecked = false;
                    grd.Columns[3].Visibility = Visibility.Collapsed;
                }

                // The window takes 88% of the primary screen width and 80% of its height; on a
                // 1920x1080 screen that is 1689.6 by 864.
                double dblWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
                double dblHeight = System.Windows.SystemParameters.PrimaryScreenHeight;

                this.Width = dblWidth * 0.88;
                this.Height = dblHeight * 0.80;

                // The stored page size (default "20") selects the combo entry, and mintPageSize is
                // then read back from the combo so the field and the control agree.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(206, "PAGE_SIZE", "20"), 500);
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());

                // Fills the warehouse combo; ShowInventory reads a selected value of 0 as no
                // warehouse filter.
                WarehouseUtil.cboLoadWarehousesWithTextAll(cboWarehouse, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prepares the sales-order tab filters: the salesperson list, a page size starting at 100,
        /// and the order status list with value 2 preselected, which LoadSOFromDB turns into lines
        /// not yet fully shipped.
        /// </summary>
        private async void InitCtrlsSO()
        {
            try
            {
                await EmployeeClass.cboLoadEmployee(cboSales, -1, null, true, true, true, true, false, false, false);

                sysFun.cboLoadPaging(cboPageSizeSO, "100", 500);
                mintPageSizeSO = int.Parse(cboPageSizeSO.SelectedValue.ToString());
                cboOrderStatus.ItemsSource = gVar.lstSalesOrderStatus;
                cboOrderStatus.SelectedValue = 2.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads the current page and redraws the paging bar. Pass true only when the filters
        /// changed; otherwise the count query is skipped and the previous mintTotal is reused.
        /// </summary>
        private async System.Threading.Tasks.Task RefreshDataProduct(bool blnNeedGetTotalRec = true)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                await LoadGoodsFromDB(blnNeedGetTotalRec);
                ShowGoodsForPaging(mintCurPage);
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
        /// Starts a new search from page 1 with a fresh total. The button is disabled for the
        /// duration, so repeated user clicks do not start overlapping loads.
        /// </summary>
        private async void btnSearchGoods_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            btn.IsEnabled = false;

            try
            {
                mintCurPage = 1;
                await RefreshDataProduct(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btn.IsEnabled = true;
            }
        }

        /// <summary>
        /// 加载商品数据
        /// </summary>
        private async System.Threading.Tasks.Task LoadGoodsFromDB(bool blnNeedGetTotalRec = true)
        {
            try
            {
                // Clearing the previous table first empties the rows the grid is still bound to
                // before the new query result replaces the field.
                if (mDataTableGoods != null) { mDataTableGoods.Clear(); }

                string strKeywords = txtKeywords.Text.Trim();
                // Base select list. '1' as qty is the editable default quantity read by
                // GetQtyAndUnit, and goods_id_and_code joins ID and code with '|' for the Tag that
                // the add image and the quantity box split. distinct is needed because the
                // optional goods_detail join below can return several rows per goods.
                string sql = "select distinct goods.goods_id,goods_code,barcode,goods_category.category_name,goods_name,model,spec,goods.remark,'1' as qty,goods.is_valid,enabled_double_units,enabled_batch_no,goods.track_inventory,CONCAT_WS('|', goods.goods_id, goods.goods_code) as goods_id_and_code,goods_pic.small_pic,unit_s.unit_id as unit_id_su,unit_s.unit_name as unit_name_su";
                if (gVar.SysPara.EnabledBrand)
                {
                    sql += " ,brand.brand_name ";
                }

                bool blnIsDefaultLU;

                // With double units on, the big-unit columns are added and is_visible_switch_unit
                // marks goods that can toggle units. Which unit shows first depends on the calling
                // message ID: 1, 3, 10, 11 and 20 read the sales default, 101 and 105 the purchase
                // default, 354 and 356 the inventory default, and any other ID starts in the small
                // unit.
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    sql += ",goods.big_unit_id as unit_id_lu,unit_b.unit_name as unit_name_lu,goods.unit_conversion_rate";
                    sql += ",if(goods.enabled_double_units=1,1,0) as is_visible_switch_unit";

                    switch (mintMsgID)
                    {
                        case 1: //'MsgID 1: Quotation
                        case 3: //'MsgID 3: SO
                        case 10:
                        case 11: //'MsgID 10/11: Invoice
                        case 20:
                            blnIsDefaultLU = (gVar.SysPara.IsDefaultLUSales == 1) ? true : false;
                            break;
                        case 101: //'MsgID 101: PO
                        case 105: //'MsgID 105: Purchase receipt
                            blnIsDefaultLU = (gVar.SysPara.IsDefaultLUPurchase == 1) ? true : false;
                            break;
                        case 354:
                        case 356:
                            blnIsDefaultLU = (gVar.SysPara.IsDefaultLUInventory == 1) ? true : false;
                            break;
                        default:
                            blnIsDefaultLU = false;
                            break;
                    }
                }
                else
                {
                    blnIsDefaultLU = false;
                    sql += ",0 as is_visible_switch_unit";
                }

                // is_using_su is 1 when the row shows the small unit. With the big unit as
                // default, only goods that actually have double units start in the big unit
                // (is_using_su 0), and single-unit goods keep the small unit. UpdateInventory and
                // the unit switch rely on this column.
                if (blnIsDefaultLU)
                {
                    sql += ",if(goods.enabled_double_units=1,unit_b.unit_name,unit_s.unit_name) as unit_name_current,if(goods.enabled_double_units=1,unit_b.unit_id,unit_s.unit_id) as unit_id_current,if(goods.enabled_double_units=1,0,1) as is_using_su";
                }
                else
                {
                    sql += ",unit_s.unit_id as unit_id_current,unit_s.unit_name as unit_name_current,1 as is_using_su";
                }


                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        sql += ",udf1 as goods_udf1";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        sql += ",udf2 as goods_udf2";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        sql += ",udf3 as goods_udf3";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        sql += ",udf4 as goods_udf4";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        sql += ",udf5 as goods_udf5";
                    }
                }
                // goods_id_and_pic_tag is the goods ID followed by '-1' when a small picture
                // exists or '-0' otherwise, for example "42-1"; imgPic_MouseLeftButtonDown splits
                // it on '-'.
                sql += ",concat_ws('-', goods.goods_id,if (isnull(goods_pic.small_pic),'0','1')) as goods_id_and_pic_tag";
                // Empty CHAR(50) placeholders give the DataTable string columns that the inventory
                // copy and UpdateInventory write into after the query; without them those
                // assignments would target missing columns.
                sql += ",CAST('' AS CHAR(50)) as inventory_qty_su,CAST('' AS CHAR(50)) as  inventory_qty_lu,CAST('' AS CHAR(50)) as inventory ";

                string strFromTable = " from goods  left join goods_category on goods.category_id=goods_category.category_id  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id  left join goods_pic on goods_pic.goods_id=goods.goods_id ";
                if (gVar.SysPara.EnabledBrand)
                {
                    strFromTable += " left join brand on goods.brand_id=brand.brand_id ";
                }

                // goods_detail is joined only when multi-picture mode is on and a keyword is
                // present, which is the same case in which GetWhereGoodsSearch below is given that
                // mode.
                if (gVar.SysPara.EnabledMultiProductPic
                    && strKeywords.Length > 0)
                {
                    strFromTable += " left join goods_detail on goods_detail.goods_id=goods.goods_id";
                }

                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    strFromTable += " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id ";
                }

                sql += strFromTable;
                // Only valid goods of the current owner are listed, whatever the other filters.
                string strWhere = " where goods.owner_id=" + gVar.gstrOwnerID + " and goods.is_valid=1 ";

                // 根据模块类型过滤
                if (sysFun.GetDocCateogry(mintMsgID) == 3)
                {
                    strWhere += sysFun.GetWhereForTrackInventory(true);
                }

                // 关键词搜索
                if (strKeywords.Length > 0)
                {
                    strWhere += sysFun.GetWhereGoodsSearch(strKeywords, gVar.SysPara.EnabledMultiProductPic);
                }

                // 分类过滤
                mstrAllCategoryID = null;
                // The category filter applies only once a tree node with a level above 0 is
                // selected; an empty ID list from GetAllCategoryID leaves the search unfiltered by
                // category.
                if (mstrCurCategoryID != null && mintCurLevelID > 0)
                {
                    string strAllCat = await GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurLevelID);
                    mstrAllCategoryID = strAllCat;
                    if (strAllCat.Length > 0)
                    {
                        strWhere = strWhere + " and goods.category_id in " + strAllCat;
                    }
                }

                sql += strWhere;
                sql += " order by goods.goods_code asc ";

                // SQL-side paging: page 3 with 20 rows per page gives offset 40 and " limit
                // 40,20". The count query below reuses the same FROM and WHERE without the limit
                // and counts distinct goods IDs so the joins do not inflate the total.
                int intOffset = (mintCurPage - 1) * mintPageSize;
                string strLimit = " limit " + intOffset.ToString() + "," + mintPageSize.ToString();
                sql += strLimit;
                
                mDataTableGoods = await MySqlUtil.GetDataTableAsync(sql, null, null);

                if (blnNeedGetTotalRec)
                {
                    string strTotal = await MySqlUtil.GetSingleValueAsync("select count(distinct goods.goods_id) as total " + strFromTable + strWhere, null, null);
                    mintTotal = int.Parse(strTotal);
                }

                // ShowInventory is async void and is not awaited, so this method returns before
                // the inventory quantities arrive; they are written into the goods table
                // afterwards.
                if (chkShowInventory.IsChecked == true)
                {
                    ShowInventory();
                }

                // Clearing this shared flag marks the goods list as current;
                // imgPic_MouseLeftButtonDown checks it after a picture dialog closes to decide
                // whether to reload.
                gVar.NeedRefreshGoods_SelectGoods = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fetches base-unit inventory for the goods on the current page, filtered by the selected
        /// warehouse unless it is 0 or none and by the current category ID list, copies it into
        /// inventory_qty_su matched on goods_id, then builds the display text via UpdateInventory.
        /// </summary>
        private async void ShowInventory()
        {
            string strAllGoodsIDs = null;
            string strWarehouseID = null;

            try
            {
                if (chkShowInventory.IsChecked == true)
                {
                    strAllGoodsIDs = sysFun.GetAllGoodsIDsInDataTable(mDataTableGoods, true);

                    if (cboWarehouse.SelectedValue != null
                        && int.Parse(cboWarehouse.SelectedValue.ToString()) != 0)
                    {
                        strWarehouseID = cboWarehouse.SelectedValue.ToString();
                    }
                    else
                    {
                        strWarehouseID = null;
                    }

                    DataTable dt = await InventoryClass.GetInventoryQtyInBaseUnit(strWarehouseID, strAllGoodsIDs, null, null, null, null, mstrAllCategoryID, "1", "1", null, null);
                    InventoryClass.UpdateFiledValueBetweenTwoDataTables(ref mDataTableGoods, dt, "goods_id", "inventory_qty_su", "inventory_qty_su", false, 2, false, null, null, false, 2);
                    UpdateInventory();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the inventory column text for each row: goods that do not track inventory show
        /// N/A; tracked goods show the small-unit quantity, or the big-unit text from
        /// InventoryClass.ConvertToLargeUnit when the row currently uses the big unit.
        /// inventory_qty_lu is filled for every tracked double-unit row so the unit switch can show
        /// it without another query.
        /// </summary>
        private void UpdateInventory()
        {
            int i;
            decimal decConversionRate;
            string strInventoryQtySU, strUnitNameSU, strUnitNameLU, strDisplayInventoryQty;
            string strInventoryQtyLU = "";

            try
            {
                for (i = 0; i < mDataTableGoods.Rows.Count; i++)
                {
                    strInventoryQtySU = mDataTableGoods.Rows[i]["inventory_qty_su"].ToString();
                    strUnitNameSU = mDataTableGoods.Rows[i]["unit_name_su"].ToString();

                    if (int.Parse(mDataTableGoods.Rows[i]["track_inventory"].ToString()) == 1)
                    {
                        strDisplayInventoryQty = strInventoryQtySU;

                        if (gVar.SysPara.EnabledDoubleUnits)
                        {
                            if (int.Parse(mDataTableGoods.Rows[i]["enabled_double_units"].ToString()) == 1)
                            {
                                decimal decInventoryQtySU = decimal.Parse(strInventoryQtySU);
                                strUnitNameLU = mDataTableGoods.Rows[i]["unit_name_lu"].ToString();
                                decConversionRate = decimal.Parse(mDataTableGoods.Rows[i]["unit_conversion_rate"].ToString());

                                strInventoryQtyLU = InventoryClass.ConvertToLargeUnit(
                                    decInventoryQtySU, decConversionRate, strUnitNameSU, strUnitNameLU);

                                mDataTableGoods.Rows[i]["inventory_qty_lu"] = strInventoryQtyLU;
                            }

                            // Given the SQL, only double-unit rows can have is_using_su 0, so
                            // strInventoryQtyLU has been computed for this same row whenever it is
                            // used here.
                            if (int.Parse(mDataTableGoods.Rows[i]["is_using_su"].ToString()) == 0)
                            {
                                strDisplayInventoryQty = strInventoryQtyLU;
                            }
                        }
                    }
                    else
                    {
                        strDisplayInventoryQty = "N/A";
                    }

                    mDataTableGoods.Rows[i]["inventory"] = strDisplayInventoryQty;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Derives the page count by ceiling division and updates the label and navigation buttons.
        /// With 45 records and 20 per page, 45/20 is 2 and the remainder 5 adds one, giving 3; zero
        /// records still count as one page. The clamped page is used only for display, and
        /// mintCurPage is left unchanged.
        /// </summary>
        private void ShowGoodsForPaging(int intCurPage)
        {
            try
            {
                txtTotalRecords.Text = Convert.ToString(mintTotal);
                mintTotalPage = mintTotal / mintPageSize;

                if (mintTotal % mintPageSize > 0)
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

                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // Buttons are hidden rather than collapsed, so the paging bar keeps its layout: on
                // page 1 only next and last show, on the last page only first and previous, and in
                // between all four.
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

                // 因为已经在 SQL 侧切成分页，直接全部展示即可
                if (mintTotal > 0)
                {
                    grd.ItemsSource = mDataTableGoods.DefaultView;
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
        }

        #region Tree View Events

        /// <summary>
        /// Walks up the visual tree from source until it finds an element whose runtime type is
        /// exactly T, not a subclass, and returns it, or null once it passes the root.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
            {
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);
            }
            return source;
        }

        private void trvCategory_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The tree node header is a DataRowView whose id_level_issys text is split on '-': part 0
        /// becomes the category ID and part 1 the level. Raising the search button click then
        /// reloads from page 1 with a new total.
        /// </summary>
        private void trvCategory_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnClosing) { return; }

                string strID_LEVEL_ISSYS = ((e.OriginalSource as TreeViewItem).Header as DataRowView)["id_level_issys"].ToString();
                mstrCurCategoryID = gFun.SeparateStr(strID_LEVEL_ISSYS, 0, '-');
                mintCurLevelID = int.Parse(gFun.SeparateStr(strID_LEVEL_ISSYS, 1, '-'));
                btnSearchGoods.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region Paging Events

        /// <summary>
        /// Moves forward one page and reloads without a recount; on the last page it only pins
        /// mintCurPage to the page count, with no load.
        /// </summary>
        private async void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage = mintCurPage + 1;
                await RefreshDataProduct(false);
            }
        }

        /// <summary>
        /// A new page size returns to page 1 and is saved to the INI under 206; the load reuses the
        /// old total, which ShowGoodsForPaging divides by the new size. A null selection falls back
        /// to 10 rows without saving.
        /// </summary>
        private async void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mblnIsFirstTimeLoading && mDataTableGoods != null)
            {
                mintCurPage = 1;
                if (cboPageSize.SelectedValue == null)
                {
                    mintPageSize = 10;
                }
                else
                {
                    mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                    sysFun.WriteIniByMsgIDAndUser(206, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                }

                await RefreshDataProduct(false);
            }
        }

        private async void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            await RefreshDataProduct(false);
        }

        /// <summary>
        /// Jumps to the page count last computed by ShowGoodsForPaging and reloads without a
        /// recount.
        /// </summary>
        private async void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = mintTotalPage;
            await RefreshDataProduct(false);
        }

        #endregion

        #region Grid Events

        /// <summary>
        /// Numbers rows across pages: row index 0 on page 3 with 20 per page shows 41.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        /// <summary>
        /// Enter in the keyword box takes the same path as clicking the search button.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearchGoods.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        /// <summary>
        /// Hides the quantity column for 33 and 352, whose AddToCart calls in AddGoods take no
        /// quantity; every other caller shows it.
        /// </summary>
        private void SetGridColumnVisible(int msgId)
        {
            try
            {
                if (msgId == 33 || msgId == 352)
                {
                    grd.Columns[INDEX_QTY].Visibility = Visibility.Collapsed;
                }
                else
                {
                    grd.Columns[INDEX_QTY].Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Finds the goods row on the current page by ID and returns its typed quantity, whether it
        /// uses the small unit, and its current unit ID through the ref arguments. Returns false
        /// when the goods is not on the page, when the quantity is empty (after showing a message),
        /// or when parsing fails; the refs keep their values up to the point of failure.
        /// </summary>
        private bool GetQtyAndUnit(int intGoodsID, ref decimal decQtyToAdd, ref int intIsUsingSU, ref int intCurUnitID)
        {
            int i;
            bool blnRes = false;
            string strText;

            try
            {
                for (i = 0; i < mDataTableGoods.Rows.Count; i++)
                {
                    if (intGoodsID == int.Parse(mDataTableGoods.Rows[i]["goods_id"].ToString()))
                    {
                        strText = mDataTableGoods.Rows[i]["qty"].ToString();
                        if (strText == null || strText.Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30345"));
                            return false;
                        }

                        decQtyToAdd = decimal.Parse(strText);
                        intIsUsingSU = int.Parse(mDataTableGoods.Rows[i]["is_using_su"].ToString());
                        intCurUnitID = int.Parse(mDataTableGoods.Rows[i]["unit_id_current"].ToString());
                        blnRes = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnRes;
        }

        /// <summary>
        /// Adds one goods to the caller: reads quantity and unit from the grid row, calls the
        /// AddToCart overload of the editor type tied to mintMsgID, then reads back its
        /// selected-goods count. A message ID with no case leaves blnRes false, so nothing is
        /// shown. On success a tooltip names the goods code and the count box updates.
        /// </summary>
        private async System.Threading.Tasks.Task AddGoods(string strGoodsID, string strGoodsCode)
        {
            int intTotalSelectedRow = 0;
            bool blnRes = false;
            decimal decQtyToAdd = 0;
            int intIsUsingSU = 1;
            int intCurUnitID = 0;

            try
            {
                if (!GetQtyAndUnit(int.Parse(strGoodsID), ref decQtyToAdd, ref intIsUsingSU, ref intCurUnitID))
                {
                    return;
                }

                switch (mintMsgID)
                {
                    case 1: //'MsgID 1: Quotation 
                        blnRes = await ((seltalor.Sale.Qtn)moFromUC).AddToCart(strGoodsID, decQtyToAdd, true, intIsUsingSU, false, -1, true, null);
                        // The window may have closed while AddToCart was awaited; Window_Closing
                        // sets moFromUC to null, so each branch stops here instead of reading the
                        // count from a null caller.
                        if (moFromUC == null) { return; }
                        intTotalSelectedRow = (moFromUC as seltalor.Sale.Qtn).GetTotalSelectedGoods();
                        break;
                    case 3: //'MsgID 3: SO 
                        blnRes = await ((seltalor.Sale.SO)moFromUC).AddToCart(strGoodsID, decQtyToAdd, true, intIsUsingSU, false, -1, true, null);
                        if (moFromUC == null) { return; }
                        intTotalSelectedRow = (moFromUC as seltalor.Sale.SO).GetTotalSelectedGoods();
                        break;
                    case 10:
                    case 11:
                        blnRes = await ((seltalor.Sale.Invoice)moFromUC).AddToCart(strGoodsID, decQtyToAdd, true, intIsUsingSU, true, true, null, false, -1, null);
                        if (moFromUC == null) { return; }
                        intTotalSelectedRow = (moFromUC as seltalor.Sale.Invoice).GetTotalSelectedGoods();
                        break;
                    // For 33 and 352 no quantity or unit is passed, matching the hidden quantity
                    // column for these callers.
                    case 33:
                        blnRes = await ((seltalor.Settings.CustomerSpecificPrice)moFromUC).AddToCart(strGoodsID, true, false);
                        if (moFromUC == null) { return; }
                        intTotalSelectedRow = (moFromUC as seltalor.Settings.CustomerSpecificPrice).GetTotalSelectedGoods();
                        break;
                    case 101: //'MsgID 101: PO 
                        blnRes = await ((seltalor.Purchase.PO)moFromUC).AddToCart(strGoodsID, decQtyToAdd, true, intIsUsingSU, false, -1, true, null);
                        if (moFromUC == null) { return; }
                        intTotalSelectedRow = (moFromUC as seltalor.Purchase.PO).GetTotalSelectedGoods();
                        break;
                    case 105: //'MsgID 105: Purchase receipt 
                        blnRes = await ((seltalor.Purchase.PurchaseReceipt)moFromUC).AddToCart(strGoodsID, true, decQtyToAdd, true, intIsUsingSU, false, -1, true, null);
                        if (moFromUC == null) { return; }
                        intTotalSelectedRow = (moFromUC as seltalor.Purchase.PurchaseReceipt).GetTotalSelectedGoods();
                        break;
                    case 350:
                        blnRes = await ((seltalor.Inventory.InventoryTransfer)moFromUC).AddToCart(strGoodsID, decQtyToAdd, true, intIsUsingSU, false, -1, true, null);
                        if (moFromUC == null) { return; }
                        intTotalSelectedRow = (moFromUC as seltalor.Inventory.InventoryTransfer).GetTotalSelectedGoods();
                        break;
                    case 352:
                        blnRes = await ((seltalor.Inventory.InventoryAdjustment)moFromUC).AddToCart(false, strGoodsID, false, -1, null);
                        if (moFromUC == null) { return; }
                        intTotalSelectedRow = (moFromUC as seltalor.Inventory.InventoryAdjustment).GetTotalSelectedGoods();
                        break;
                    case 354:
                        blnRes = await ((seltalor.Inventory.InternalGoodsReceipt)moFromUC).AddToCart(strGoodsID, true, decQtyToAdd, true, intIsUsingSU, false, -1, true, null);
                        if (moFromUC == null) { return; }
                        intTotalSelectedRow = (moFromUC as seltalor.Inventory.InternalGoodsReceipt).GetTotalSelectedGoods();
                        break;
                    case 356:
                        blnRes = await ((seltalor.Inventory.InternalGoodsIssue)moFromUC).AddToCart(strGoodsID, true, decQtyToAdd, true, intIsUsingSU, false, -1, true, null);
                        if (moFromUC == null) { return; }
                        intTotalSelectedRow = (moFromUC as seltalor.Inventory.InternalGoodsIssue).GetTotalSelectedGoods();
                        break;
                }

                // Checked again after the switch so a close during an await skips the tooltip and
                // count update.
                if (moFromUC == null) { return; }

                if (blnRes)
                {
                    sysFun.ShowTooltip(gFun.ReadTextFromLanguage("30328") + "\n" + gFun.ReadTextFromLanguage("30213") + strGoodsCode);
                    txtTotalSelected.Text = intTotalSelectedRow.ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The add image's Tag carries goods_id_and_code, for example "42|A001", which is split on
        /// '|' into ID and code.
        /// </summary>
        private async void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image img = sender as Image;
                string strTag = img.Tag.ToString();
                string strGoodsID = gFun.SeparateStr(strTag, 0, '|');
                string strGoodsCode = gFun.SeparateStr(strTag, 1, '|');

                await AddGoods(strGoodsID, strGoodsCode);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Marks the window as closing, closes the shared small tooltip and drops references;
        /// setting moFromUC to null lets pending adds detect the close after their await.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                mblnClosing = true;
                gVar.SmallTooltip.IsOpen = false;
                if (mDataTableGoods != null) { mDataTableGoods = null; }
                moFromUC = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// After setup, a warehouse change re-reads inventory for the current page without
        /// reloading goods. Only when opened with message ID 1 is the choice saved as that ID's
        /// default warehouse.
        /// </summary>
        private void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading) { return; }
                if (mintMsgID == 1)
                {
                    sysFun.WriteIniByMsgIDAndUser(mintMsgID, "DEF_WAREHOUSE_ID", cboWarehouse.SelectedValue.ToString());
                }

                ShowInventory();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Double-click adds the selected goods unless a quantity box has focus, as tracked by the
        /// txtQty focus handlers.
        /// </summary>
        private async void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrGoodsID != null && !mblnFocusQty) // 光标在数量所在的列时，不触发双击事件
                {
                    await AddGoods(mstrGoodsID, mstrGoodsCode);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region Methods for Multiple SO

        private void chkSelectSO_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void chkSelectSO_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows or hides the sales-order grid and its bottom bar, then sets column visibility from
        /// system parameters: barcode, the discount pair, taxed columns versus the plain amount
        /// (only one of the two is visible), exchange rate, and currency when a primary currency
        /// code is set.
        /// </summary>
        private void SetVisibleSO(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    grdSO.Visibility = Visibility.Visible;
                    spBottomSO.Visibility = Visibility.Visible;
                }
                else
                {
                    grdSO.Visibility = Visibility.Collapsed;
                    spBottomSO.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledBarcode)
                {
                    grdSO.Columns[INDEX_BARCODE_SO].Visibility = Visibility.Visible;
                }
                else
                {
                    grdSO.Columns[INDEX_BARCODE_SO].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledSingleRowDiscount)
                {
                    grdSO.Columns[INDEX_OFF_SO].Visibility = Visibility.Visible;
                    grdSO.Columns[INDEX_DISC_PRICE_SO].Visibility = Visibility.Visible;
                }
                else
                {
                    grdSO.Columns[INDEX_OFF_SO].Visibility = Visibility.Collapsed;
                    grdSO.Columns[INDEX_DISC_PRICE_SO].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledSalesTaxedPrice)
                {
                    grdSO.Columns[INDEX_TAX_RATE_SO].Visibility = Visibility.Visible;
                    grdSO.Columns[INDEX_TAXED_PRICE_SO].Visibility = Visibility.Visible;
                    grdSO.Columns[INDEX_TAXED_AMOUNT_SO].Visibility = Visibility.Visible;
                    grdSO.Columns[INDEX_AMOUNT_SO].Visibility = Visibility.Collapsed;
                }
                else
                {
                    grdSO.Columns[INDEX_TAX_RATE_SO].Visibility = Visibility.Collapsed;
                    grdSO.Columns[INDEX_TAXED_PRICE_SO].Visibility = Visibility.Collapsed;
                    grdSO.Columns[INDEX_TAXED_AMOUNT_SO].Visibility = Visibility.Collapsed;
                    grdSO.Columns[INDEX_AMOUNT_SO].Visibility = Visibility.Visible;
                }

                if (gVar.SysPara.EnableMCurrencySales)
                {
                    grdSO.Columns[INDEX_EX_RATE_SO].Visibility = Visibility.Visible;
                }
                else
                {
                    grdSO.Columns[INDEX_EX_RATE_SO].Visibility = Visibility.Collapsed;
                }

                if (gVar.PrimaryCurrency.CurrencyCode != null && gVar.PrimaryCurrency.CurrencyCode.Length > 0)
                {
                    grdSO.Columns[INDEX_CURRENCY_SO].Visibility = Visibility.Visible;
                }
                else
                {
                    grdSO.Columns[INDEX_CURRENCY_SO].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds one unpaged query for the lines of the customer's sales orders, with optional
        /// date, keyword, status and salesperson filters, and loads every matching row into
        /// mDataTableSo; ShowCurPageSO then pages it in memory. Customer and salesperson go in as
        /// MySqlParameter values, while dates and keywords are added through gFun helpers.
        /// </summary>
        private async System.Threading.Tasks.Task LoadSOFromDB()
        {
            string sql;
            string strWhere;
            List<MySqlParameter> lstParams = new List<MySqlParameter>();

            try
            {
                sql = "SELECT distinct so_detail.row_id as row_id_of_so_detail,so_detail.soid,CONCAT(so_detail.soid,'-',so_detail.row_id) as tag";
                if (gVar.SysPara.EnabledBarcode)
                {
                    sql += " ,goods.barcode";
                }

                sql += " ,goods.goods_id,goods.goods_code,goods.goods_name, goods.model,goods.spec,goods.enabled_double_units";
                if (gVar.SysPara.EnabledBatchNo) { sql += ",goods.enabled_batch_no"; }
                if (gVar.SysPara.EnabledBrand) { sql += ",brand.brand_name"; }

                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1) { sql += ",goods.udf1 as goods_udf1"; }
                    if (gVar.SysPara.EnabledGoodsUDF2) { sql += ",goods.udf2 as goods_udf2"; }
                    if (gVar.SysPara.EnabledGoodsUDF3) { sql += ",goods.udf3 as goods_udf3"; }
                    if (gVar.SysPara.EnabledGoodsUDF4) { sql += ",goods.udf4 as goods_udf4"; }
                    if (gVar.SysPara.EnabledGoodsUDF5) { sql += ",goods.udf5 as goods_udf5"; }
                }

                // status_name and status_color classify each line the same way: shipped quantity
                // at least the ordered quantity, some shipped, or none shipped; the texts come
                // from the language table.
                sql += " ,(CASE when so_detail.shipped_qty>=so_detail.order_qty  then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10555")) + " when so_detail.shipped_qty>0 then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10553")) + " else " + gFun.SngQuote(gFun.ReadTextFromLanguage("10552")) + " end) as status_name  ,(CASE when so_detail.shipped_qty>=so_detail.order_qty then 'Green'  when so_detail.shipped_qty>0 then 'Blue'  else 'Red' end) as status_color";

                sql += ",so_detail.unit_id , current_unit.unit_name as unit_name_new";
                sql += ",unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name";
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    sql += " ,unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name,goods.unit_conversion_rate ";
                }

                // Quantities and prices are rounded in SQL to the configured decimal places, while
                // amounts, taxed prices and tax use FORMAT with the MySQL locale from gFun, so
                // those columns come back as text.
                sql += " ,round(so_detail.order_qty," + gVar.SysPara.QtyDP.ToString() + ") as order_qty_new";
                sql += " ,round(so_detail.shipped_qty," + gVar.SysPara.QtyDP.ToString() + ") as shipped_qty_new";

                if (gVar.SysPara.EnableMCurrencySales)
                {
                    sql += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                    // ex_rate_new is empty for lines in the primary currency and otherwise reads
                    // "1 ", the line's currency code, " = ", the formatted rate, a space and the
                    // primary code. currency_code_and_symbol shows code and symbol when they
                    // differ and only the code when STRCMP finds them equal.
                    sql += ",if(so_detail.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString() + ",'',Concat('1 ',currency.currency_code,' = ', FORMAT(so_detail.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString() + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";
                    sql += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    // Without multi-currency, the primary currency values are inlined as literals
                    // and the exchange rate is 1, so the grid columns exist in both modes.
                    sql += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    sql += ",1 as ex_rate_new ";
                    sql += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    sql += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                }

                sql += " ,round(so_detail.unit_price," + gVar.SysPara.PriceDP.ToString() + ") as unit_price_new";

                if (gVar.SysPara.EnabledSingleRowDiscount)
                {
                    sql += " ,so_detail.discount_rate,so_detail.price_after_discount,round(so_detail.price_after_discount," + gVar.SysPara.PriceDP.ToString() + ") as disc_price_new";

                    // With the international flag, the discount shows as the off share, 100 minus
                    // the rate: a rate of 85 gives 15 followed by "% off". Otherwise the rate
                    // itself is shown with "%".
                    if (gVar.gblnIsInstalledInternationalSW)
                    {
                        sql += ",CONCAT(round(100-so_detail.discount_rate,2),'%',' ','off') as discount_rate_new";
                    }
                    else
                    {
                        sql += ",CONCAT(round(so_detail.discount_rate,2),'%') as discount_rate_new";
                    }
                }

                sql += " ,FORMAT(so_detail.amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as amount_new";

                sql += ",so_detail.tax_rate,CONCAT(round(so_detail.tax_rate," + gVar.SysPara.TaxRateDP.ToString() + "),'%') as tax_rate_new";
                sql += ",FORMAT(so_detail.taxed_price," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as taxed_price_new";
                sql += ",FORMAT(so_detail.taxed_disc_price," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as taxed_disc_price_new";
                sql += ",FORMAT(so_detail.taxed_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as taxed_amount_new,FORMAT(so_detail.tax," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as tax_new ";

                // Minimum price columns are selected only for users allowed to view them.
                if (gVar.gUser.CanViewMinPrice())
                {
                    sql += ",goods.limit_price";
                    if (gVar.SysPara.EnabledDoubleUnits)
                    {
                        sql += ",goods.limit_price_big_unit";
                    }
                }

                sql += ",so_detail.remark ";

                sql += " ,so.voucher_no as so_no";
                sql += " ,so.ship_date,DATE_FORMAT(so.voucher_date,'%Y-%m-%d') as voucher_date_new,DATE_FORMAT(so.ship_date,'%Y-%m-%d') as ship_date_new,customer_supplier.cs_name as customer_name ,customer_supplier.cs_code";
                sql += ",sales.fullname as sales_name ";

                sql += " from so_detail  inner join goods on goods.goods_id=so_detail.goods_id  left join unit as current_unit on current_unit.unit_id=so_detail.unit_id ";
                sql += " left join so on so.soid=so_detail.soid  left join employee as sales on sales.row_id=so.sales_id  left join customer_supplier on customer_supplier.row_id=so.customer_id ";
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    sql += " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id ";
                }
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    sql += " left join currency on so_detail.currency_id=currency.row_id ";
                }

                if (gVar.SysPara.EnabledBrand)
                {
                    sql += " left join brand on brand.brand_id=goods.brand_id ";
                }
                sql += " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id ";

                // Lines are limited to the current owner and to the customer passed to InitAsync.
                strWhere = " where so_detail.owner_id=" + gVar.gstrOwnerID + " and so.customer_id=@customer_id";
                lstParams.Add(new MySqlParameter("@customer_id", mstrCSID));
                // Date bounds are inclusive at both ends and apply separately to the order date
                // and the ship date.
                if (dateFromSO.SelectedDate != null)
                {
                    strWhere = strWhere + " and so.voucher_date>=" + gFun.SngQuote(gFun.FormatDate((DateTime)dateFromSO.SelectedDate));
                }
                if (dateToSO.SelectedDate != null)
                {
                    strWhere = strWhere + " and so.voucher_date<=" + gFun.SngQuote(gFun.FormatDate((DateTime)dateToSO.SelectedDate));
                }

                if (dateShipFrom.SelectedDate != null)
                {
                    strWhere = strWhere + " and so.ship_date>=" + gFun.SngQuote(gFun.FormatDate((DateTime)dateShipFrom.SelectedDate));
                }
                if (dateShipTo.SelectedDate != null)
                {
                    strWhere = strWhere + " and so.ship_date<=" + gFun.SngQuote(gFun.FormatDate((DateTime)dateShipTo.SelectedDate));
                }

                string strKeywordsSO = txtKeywordsSO.Text.Trim();
                if (strKeywordsSO.Length > 0)
                {
                    // Keywords match goods code and name, optionally brand, model, spec, barcode
                    // and customer PO number by system parameter, and goods remark, order number
                    // and order description in every case; the OR group is wrapped in parentheses
                    // so it combines with the other AND filters.
                    strWhere = strWhere + " and (goods.goods_code like " + gFun.SqlLike(strKeywordsSO) + " or goods.goods_name like " + gFun.SqlLike(strKeywordsSO);
                    if (gVar.SysPara.EnabledBrand) { strWhere = strWhere + " or brand.brand_name like " + gFun.SqlLike(strKeywordsSO); }
                    if (gVar.SysPara.EnabledModel) { strWhere = strWhere + " or goods.model like " + gFun.SqlLike(strKeywordsSO); }
                    if (gVar.SysPara.EnabledSpec) { strWhere = strWhere + " or goods.spec like " + gFun.SqlLike(strKeywordsSO); }
                    if (gVar.SysPara.EnabledBarcode) { strWhere = strWhere + " or goods.barcode like " + gFun.SqlLike(strKeywordsSO); }
                    if (gVar.SysPara.EnabledCustomerPONo) { strWhere = strWhere + " or so.customer_po_no like " + gFun.SqlLike(strKeywordsSO); }

                    strWhere = strWhere + " or goods.remark like " + gFun.SqlLike(strKeywordsSO) + " or so.voucher_no like " + gFun.SqlLike(strKeywordsSO) + " or so.description like " + gFun.SqlLike(strKeywordsSO) + ")";
                }

                // Status filter: 0 nothing shipped, 1 partly shipped, 2 not fully shipped
                // (covering both 0 and 1), 3 fully shipped; any other value adds no condition.
                if (cboOrderStatus.SelectedValue != null)
                {
                    switch (int.Parse(cboOrderStatus.SelectedValue.ToString()))
                    {
                        case 0:
                            strWhere += " and so_detail.shipped_qty=0 ";
                            break;
                        case 1:
                            strWhere += " and so_detail.shipped_qty>0 and so_detail.shipped_qty<so_detail.order_qty";
                            break;
                        case 2:
                            strWhere += " and so_detail.shipped_qty<so_detail.order_qty";
                            break;
                        case 3:
                            strWhere += " and so_detail.shipped_qty>=so_detail.order_qty";
                            break;
                    }
                }

                if (cboSales.SelectedValue != null)
                {
                    string itemData = cboSales.SelectedValue.ToString();
                    strWhere = strWhere + " and so.sales_id=@sales_id";
                    lstParams.Add(new MySqlParameter("@sales_id", itemData));
                }

                if (strWhere.Length > 0) { sql += strWhere; }

                // Sorted by ship date, then order number, goods code and line ID, so lines of one
                // order stay together.
                sql += " order by so.ship_date asc,voucher_no asc,goods.goods_code,so_detail.row_id asc";

                // UpdateDateSO runs before the count so the rows already hold local dates when
                // first paged.
                mDataTableSo = await MySqlUtil.GetDataTableAsync(sql, null, null, lstParams.ToArray());
                UpdateDateSO();

                mintTotalSO = mDataTableSo.Rows.Count;
                txtTotalRecordsSO.Text = mintTotalSO.ToString();

                if (!mblnLoadedSO)
                {
                    mblnLoadedSO = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Rewrites the two date columns, fetched as '%Y-%m-%d' text, into the current culture's
        /// short date form via gFun.StrToDate.
        /// </summary>
        private void UpdateDateSO()
        {
            try
            {
                for (int i = 0; i < mDataTableSo.Rows.Count; i++)
                {
                    mDataTableSo.Rows[i]["voucher_date_new"] = gFun.StrToDate(mDataTableSo.Rows[i]["voucher_date_new"].ToString()).ToShortDateString();
                    mDataTableSo.Rows[i]["ship_date_new"] = gFun.StrToDate(mDataTableSo.Rows[i]["ship_date_new"].ToString()).ToShortDateString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same page math as the goods grid but over the full in-memory table: with 250 lines and
        /// 100 per page there are 3 pages, and page 2 starts at index 100. gFun.DataTablePaging
        /// takes that slice, and SetVisibleSO then shows the grid with its column rules applied.
        /// </summary>
        private void ShowCurPageSO(int intCurPage)
        {
            try
            {
                mintTotalPageSO = mintTotalSO / mintPageSizeSO;

                if (mintTotalSO % mintPageSizeSO > 0)
                {
                    mintTotalPageSO = mintTotalPageSO + 1;
                }

                if (mintTotalPageSO <= 0)
                {
                    mintTotalPageSO = 1;
                }

                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPageSO)
                {
                    intCurPage = mintTotalPageSO;
                }

                txtCurPageNoSO.Text = intCurPage.ToString() + " / " + mintTotalPageSO.ToString();

                if (mintTotalPageSO <= 1)
                {
                    btnFirstPageSO.Visibility = Visibility.Hidden;
                    btnNextPageSO.Visibility = Visibility.Hidden;
                    btnPrevPageSO.Visibility = Visibility.Hidden;
                    btnLastPageSO.Visibility = Visibility.Hidden;
                }
                else if (intCurPage == 1)
                {
                    btnFirstPageSO.Visibility = Visibility.Hidden;
                    btnPrevPageSO.Visibility = Visibility.Hidden;
                    btnNextPageSO.Visibility = Visibility.Visible;
                    btnLastPageSO.Visibility = Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < mintTotalPageSO)
                {
                    btnFirstPageSO.Visibility = Visibility.Visible;
                    btnPrevPageSO.Visibility = Visibility.Visible;
                    btnNextPageSO.Visibility = Visibility.Visible;
                    btnLastPageSO.Visibility = Visibility.Visible;
                }
                else
                {
                    btnFirstPageSO.Visibility = Visibility.Visible;
                    btnPrevPageSO.Visibility = Visibility.Visible;
                    btnNextPageSO.Visibility = Visibility.Hidden;
                    btnLastPageSO.Visibility = Visibility.Hidden;
                }

                int dgrSOBeginIndex = mintPageSizeSO * (intCurPage - 1);
                if (dgrSOBeginIndex < 0) { dgrSOBeginIndex = 0; }

                if (mintTotalSO > 0)
                {
                    grdSO.ItemsSource = gFun.DataTablePaging(mDataTableSo, dgrSOBeginIndex, mintPageSizeSO).DefaultView;
                }
                else
                {
                    grdSO.ItemsSource = null;
                }

                SetVisibleSO(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSearchSO_Click(object sender, RoutedEventArgs e)
        {
            RefreshGridSO();
        }

        /// <summary>
        /// Resets to page 1, hides the grid during the load, then shows the first page. It is async
        /// void, so callers do not wait for it; the search button stays disabled until it finishes.
        /// </summary>
        private async void RefreshGridSO()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                btnSearchSO.IsEnabled = false;
                mintCurPageSO = 1;
                SetVisibleSO(false);
                await LoadSOFromDB();
                ShowCurPageSO(mintCurPageSO);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnSearchSO.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void txtKeywordsSO_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearchSO.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        private void chkSelectAllSO_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void chkSelectAllSO_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The sales-order tab loads lazily: the first time tab index 1 is selected a search is
        /// raised, and later visits keep the previous results.
        /// </summary>
        private void tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (tab.SelectedIndex == 1 && !mblnLoadedSO)
                {
                    btnSearchSO.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnConfirmSO_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Passes the whole loaded table, every page, to the invoice with the all-rows flag and -1
        /// for row ID and index; a positive return is the number of lines added, reported in a
        /// message before the count box is refreshed from the invoice.
        /// </summary>
        private void btnAddAllSO_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int intTotalSelectedSOItem = (moFromUC as seltalor.Sale.Invoice).AddMultipleSO(mDataTableSo, true, -1, -1);

                if (intTotalSelectedSOItem > 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30328") + "\n" + gFun.ReadTextFromLanguage("11520") + intTotalSelectedSOItem.ToString());
                    int intTotal = (moFromUC as seltalor.Sale.Invoice).GetTotalSelectedGoodsForSO();
                    txtTotalSelectedSO.Text = intTotal.ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The add image's Tag is parsed as the so_detail row ID of its line.
        /// </summary>
        private void imgAddSO_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image img = sender as Image;
                string strRowIDOfSODetail = img.Tag.ToString();
                if (strRowIDOfSODetail == null) { return; }

                int intRowIDOfSODetail = int.Parse(strRowIDOfSODetail);

                AddSOItem(intRowIDOfSODetail);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Finds the table index of the line with the given so_detail row ID by linear search, then
        /// asks the invoice to add that single line; when the row is not in the loaded table
        /// nothing is sent. A positive return shows a tooltip and refreshes the count.
        /// </summary>
        private void AddSOItem(int intRowIDOfSODetail)
        {
            int i;
            int intSODataRowIndex = -1;

            try
            {
                for (i = 0; i < mDataTableSo.Rows.Count; i++)
                {
                    if (int.Parse(mDataTableSo.Rows[i]["row_id_of_so_detail"].ToString()) == intRowIDOfSODetail)
                    {
                        intSODataRowIndex = i;
                        break;
                    }
                }

                if (intSODataRowIndex >= 0 && (moFromUC as seltalor.Sale.Invoice).AddMultipleSO(mDataTableSo, false, intRowIDOfSODetail, intSODataRowIndex) > 0)
                {
                    sysFun.ShowTooltip(gFun.ReadTextFromLanguage("30328"));
                    int intTotal = (moFromUC as seltalor.Sale.Invoice).GetTotalSelectedGoodsForSO();
                    txtTotalSelectedSO.Text = intTotal.ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnFirstPageSO_Click(object sender, RoutedEventArgs e)
        {
            mintCurPageSO = 1;
            ShowCurPageSO(mintCurPageSO);
        }

        /// <summary>
        /// Page turns on the sales-order tab only re-slice the loaded table; no query runs.
        /// </summary>
        private void btnPrevPageSO_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPageSO > 1)
            {
                mintCurPageSO = mintCurPageSO - 1;
                ShowCurPageSO(mintCurPageSO);
            }
            else if (mintCurPageSO < 1)
            {
                mintCurPageSO = 1;
            }
        }

        private void btnNextPageSO_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPageSO >= mintTotalPageSO)
            {
                mintCurPageSO = mintTotalPageSO;
            }
            else
            {
                mintCurPageSO = mintCurPageSO + 1;
                ShowCurPageSO(mintCurPageSO);
            }
        }

        private void btnLastPageSO_Click(object sender, RoutedEventArgs e)
        {
            mintCurPageSO = mintTotalPageSO;
            ShowCurPageSO(mintCurPageSO);
        }

        /// <summary>
        /// A new page size re-slices the loaded table from page 1; unlike the goods page size it is
        /// not saved to the INI.
        /// </summary>
        private void cboPageSizeSO_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mblnIsFirstTimeLoading && mDataTableSo != null)
            {
                mintCurPageSO = 1;
                if (cboPageSizeSO.SelectedValue == null)
                {
                    mintPageSizeSO = 10;
                }
                else
                {
                    mintPageSizeSO = int.Parse(cboPageSizeSO.SelectedValue.ToString());
                }
                ShowCurPageSO(mintCurPageSO);
            }
        }

        /// <summary>
        /// Double-click adds the line last selected in grdSO.
        /// </summary>
        private void grdSO_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrRowIDOfSoDetail != null)
                {
                    AddSOItem(int.Parse(mstrRowIDOfSoDetail));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region Methods for Goods

        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Leaving the quantity box re-enables double-click adds and closes the shared tooltip.
        /// </summary>
        private void txtQty_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusQty = false;
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Marks the quantity box as focused, which blocks grid double-click adds, and selects its
        /// text so typing replaces the default 1.
        /// </summary>
        private void txtQty_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusQty = true;
            GridClass.SelectAllText(sender, e);
        }

        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            // Handled is set when gFun.AllowTextBoxDecimal rejects the key, limiting input to a
            // decimal with QtyDP places.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, false);
        }

        /// <summary>
        /// Toggles one row between small and big unit: flips is_using_su and swaps the current unit
        /// ID, name and inventory text. The big-unit text is inventory_qty_lu as built by
        /// UpdateInventory; the small-unit text is the raw base quantity, with the unit name
        /// appended only for goods that track inventory. int.Parse of unit_id_lu throws for a row
        /// without a big unit, and the catch reports it.
        /// </summary>
        private void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image img = sender as Image;
                int intGoodsID = int.Parse(img.Tag.ToString());
                int i;

                for (i = 0; i < mDataTableGoods.Rows.Count; i++)
                {
                    if (intGoodsID == int.Parse(mDataTableGoods.Rows[i]["goods_id"].ToString()))
                    {
                        int intIsUsingSU = int.Parse(mDataTableGoods.Rows[i]["is_using_su"].ToString());
                        int intUnitIDToDisplay, intTrackInventory;
                        string strUnitNameToDisplay;
                        string strInventoryForDisplay;

                        intTrackInventory = int.Parse(mDataTableGoods.Rows[i]["track_inventory"].ToString());

                        if (intIsUsingSU == 1)
                        {
                            intIsUsingSU = 0;
                            intUnitIDToDisplay = int.Parse(mDataTableGoods.Rows[i]["unit_id_lu"].ToString());
                            strUnitNameToDisplay = mDataTableGoods.Rows[i]["unit_name_lu"].ToString();
                            strInventoryForDisplay = mDataTableGoods.Rows[i]["inventory_qty_lu"].ToString();
                        }
                        else
                        {
                            intIsUsingSU = 1;
                            intUnitIDToDisplay = int.Parse(mDataTableGoods.Rows[i]["unit_id_su"].ToString());
                            strUnitNameToDisplay = mDataTableGoods.Rows[i]["unit_name_su"].ToString();
                            strInventoryForDisplay = mDataTableGoods.Rows[i]["inventory_qty_su"].ToString();

                            if (intTrackInventory == 1)
                            {
                                strInventoryForDisplay = strInventoryForDisplay + " " + strUnitNameToDisplay;
                            }
                        }

                        mDataTableGoods.Rows[i]["is_using_su"] = intIsUsingSU;
                        mDataTableGoods.Rows[i]["unit_id_current"] = intUnitIDToDisplay;
                        mDataTableGoods.Rows[i]["unit_name_current"] = strUnitNameToDisplay;
                        mDataTableGoods.Rows[i]["inventory"] = strInventoryForDisplay;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtKeywords_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// The Down arrow in the keyword box moves focus to the quantity box that
        /// GridClass.FindVisualChild finds at index 0 in the grid, if any, and consumes the key.
        /// </summary>
        private async void txtKeywords_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Down)
                {
                    TextBox tb = await GridClass.FindVisualChild<TextBox>(grd, 0, "txtQty", true);
                    if (tb != null) { tb.Focus(); }
                    e.Handled = true;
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
        /// Enter in a quantity box adds that row's goods using the box's own Tag (ID|code) rather
        /// than the grid selection, and is marked handled so the key goes no further.
        /// </summary>
        private async void txtQty_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                TextBox tb = sender as TextBox;
                string strTag = tb.Tag.ToString();
                string strGoodsID = gFun.SeparateStr(strTag, 0, '|');
                string strGoodsCode = gFun.SeparateStr(strTag, 1, '|');
                if (strGoodsID != null)
                {
                    await AddGoods(strGoodsID, strGoodsCode);
                }
            }
        }

        #endregion

        #region Mouse Events

        private void grdSO_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                GridClass.HandleGridPreviewKeyDown(sender, e);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseMove(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Keeps the selected line's row ID for double-click adds; cleared when the selection is
        /// empty.
        /// </summary>
        private void grdSO_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (grdSO.SelectedItem != null)
                {
                    DataRowView oRow = (DataRowView)grdSO.SelectedItem;
                    mstrRowIDOfSoDetail = oRow.Row["row_id_of_so_detail"].ToString();
                }
                else
                {
                    mstrRowIDOfSoDetail = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Stores the inventory column choice under the shared ID 206, which InitCtrls reads back.
        /// </summary>
        private void SaveINIShowInventory(int intValue)
        {
            sysFun.WriteIniByMsgIDAndUser(206, "SHOW_INVENTORY", intValue.ToString());
        }

        /// <summary>
        /// During setup the check state comes from InitCtrls, so this returns early; afterwards
        /// checking fetches inventory for the current page, shows column 3 and saves 1.
        /// </summary>
        private void chkShowInventory_Checked(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading) { return; }
            ShowInventory();
            grd.Columns[3].Visibility = Visibility.Visible;
            SaveINIShowInventory(1);
        }

        /// <summary>
        /// Hides the inventory column and saves 0; the inventory values already in the table stay
        /// there.
        /// </summary>
        private void chkShowInventory_Unchecked(object sender, RoutedEventArgs e)
        {
            grd.Columns[3].Visibility = Visibility.Collapsed;
            SaveINIShowInventory(0);
        }

        /// <summary>
        /// Opens a picture viewer: the multi-picture viewer whenever that mode is on, otherwise the
        /// single viewer only for goods whose tag part 1 is 1. The shared refresh flag is cleared
        /// first, and if it is true once the dialog closes the current page reloads without a
        /// recount.
        /// </summary>
        private async void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                gVar.NeedRefreshGoods_SelectGoods = false;

                string strTag = ((Image)sender).Tag.ToString();
                string goodsId = gFun.SeparateStr(strTag, 0, '-');
                string smallPic = gFun.SeparateStr(strTag, 1, '-');

                if (gVar.SysPara.EnabledMultiProductPic)
                {
                    ShowBigPicMultiPics oWindow = new ShowBigPicMultiPics();
                    await oWindow.InitAsync(goodsId);
                    oWindow.ShowDialog();
                }
                else if (int.Parse(smallPic) == 1)
                {
                    ShowBigPic oWindow = new ShowBigPic();
                    await oWindow.InitAsync(goodsId);
                    oWindow.ShowDialog();
                }

                if (gVar.NeedRefreshGoods_SelectGoods)
                {
                    await RefreshDataProduct(false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCellSO_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grdSO);
        }

        /// <summary>
        /// Numbers sales-order rows across pages the same way as the goods grid.
        /// </summary>
        private void grdSO_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPageSO - 1) * mintPageSizeSO;
        }

        /// <summary>
        /// A brand change reruns the goods search from page 1.
        /// </summary>
        private void cboBrand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnSearchGoods.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        /// <summary>
        /// Keeps the selected goods' ID and code for double-click adds; both are cleared when the
        /// selection is empty.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (grd.SelectedItem != null)
                {
                    DataRowView oRow = (DataRowView)grd.SelectedItem;
                    mstrGoodsID = oRow.Row["goods_id"].ToString();
                    mstrGoodsCode = oRow.Row["goods_code"].ToString();
                }
                else
                {
                    mstrGoodsID = null;
                    mstrGoodsCode = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Joins the goods IDs of the current page with commas, for example "12,15,40"; an empty
        /// page yields an empty string.
        /// </summary>
        private string GetAllGoodsID()
        {
            int i;
            string strResult = "";

            try
            {
                for (i = 0; i < mDataTableGoods.Rows.Count; i++)
                {
                    if (i > 0)
                    {
                        strResult = strResult + ",";
                    }

                    string strID = mDataTableGoods.Rows[i]["goods_id"].ToString();
                    strResult += strID;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strResult;
        }

        /// <summary>
        /// After confirmation, adds every goods on the current page, not every search result, to
        /// the caller; only 352 and 33 are handled. 352 hands the page table to
        /// InventoryAdjustment.AddInBatch; 33 passes the comma-separated ID list to
        /// CustomerSpecificPrice.AddToCart and stops if that fails. The caller's selected count is
        /// then read back, and for 33 its first page is redrawn. The finally re-enables the button
        /// and clears the cursor on every exit, including early returns.
        /// </summary>
        private async void btnAddAll_Click(object sender, RoutedEventArgs e)
        {
            int intTotalAdded = 0;
            try
            {
                int intTotal = mDataTableGoods.Rows.Count;
                if (intTotal <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30083"));
                    return;
                }
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30084") + "\n" + gFun.ReadTextFromLanguage("10030") + intTotal.ToString(), "", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }

                (sender as Button).IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                if (mintMsgID == 352)
                {
                    (moFromUC as seltalor.Inventory.InventoryAdjustment).AddInBatch(mDataTableGoods, 352);
                }
                else if (mintMsgID == 33)
                {
                    string strAllGoodsID = GetAllGoodsID();
                    bool blnRes = await (moFromUC as seltalor.Settings.CustomerSpecificPrice).AddToCart(strAllGoodsID, false, true);
                    if (!blnRes) { return; }
                }

                if (moFromUC == null) { return; }

                switch (mintMsgID)
                {
                    case 33:
                        intTotalAdded = (moFromUC as seltalor.Settings.CustomerSpecificPrice).GetTotalSelectedGoods();
                        (moFromUC as seltalor.Settings.CustomerSpecificPrice).ShowPaging(1);
                        break;
                    case 352:
                        intTotalAdded = (moFromUC as seltalor.Inventory.InventoryAdjustment).GetTotalSelectedGoods();
                        break;
                }

                txtTotalSelected.Text = intTotalAdded.ToString();
                MessageBox.Show(gFun.ReadTextFromLanguage("30085"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                (sender as Button).IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Moves back one page and reloads without a recount; on page 1 nothing loads.
        /// </summary>
        private async void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage--;
                await RefreshDataProduct(false);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        private void OpenTab(object sender, RoutedEventArgs e, int msgId)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, msgId, -1, null, null, null, null, null, null);
        }
    }
}
