/*
 * Shows the stock balance of each goods batch in each warehouse, with filters, paging, Excel
 * export and a drill-down into movement detail. InitAsync stores an optional goods code and
 * warehouse, then LoadDataAsync sets up the controls and calls RefreshGrid. RefreshGrid runs
 * LoadGoodsFromDB, which builds one MySQL query and keeps every result row in mDataTable, and then
 * ShowGoodsForPaging binds one page of those rows. The paging buttons only re-slice mDataTable and
 * never query again. mblnIsFirstTimeLoading blocks the selection-change handlers from refreshing
 * until the first Loaded event has run. Category choice and the refresh flag pass through the
 * shared gVar globals.
 */
using System;
using System.Linq;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using seltalor.Util;
using Microsoft.Win32;
using System.Threading.Tasks;

namespace seltalor.Inventory
{
    public partial class BatchNoList : UserControl
    {
        #region 定义数据字段
        /// <summary>
        /// Positions in grd.Columns. They must match grd's column order, because the visibility
        /// switches below select columns by index.
        /// </summary>
        private const int INDEX_VIEW = 0;
        private const int INDEX_BARCODE = 2;
        private const int INDEX_BRAND = 3;
        private const int INDEX_MODEL = 5;
        private const int INDEX_SPEC = 6;

        /// <summary>
        /// These two columns show only when expiry dates are enabled in the system parameters.
        /// </summary>
        private const int INDEX_EXPIRATION_DATE = 9;
        private const int INDEX_DAYS_UNTIL_EXPIRATION_DATE = 10;


        /// <summary>
        /// The double-unit columns are switched as a group by EnabledDoubleUnits.
        /// </summary>
        private const int INDEX_BIG_UNIT = 13;
        private const int INDEX_INVENTORY_OF_BIG_UNIT = 14;
        private const int INDEX_CONVERSATION_RATE = 15;
        /// <summary>
        /// Start index handed to sysFun.InitGridUdf for the user-defined columns.
        /// </summary>
        private const int INDEX_UDF1 = 17;




        /// <summary>
        /// Holds every row of the last query, not just the visible page. Paging takes slices of it,
        /// and export writes all of it.
        /// </summary>
        private DataTable mDataTable;
        /// <summary>
        /// Page count worked out by ShowGoodsForPaging from mintTotal and the page size.
        /// </summary>
        private int mintTotalPage;
        private int mintTotal;
        /// <summary>
        /// One-based current page. RefreshGrid and LoadGoodsFromDB reset it to 1, and the
        /// navigation buttons move it.
        /// </summary>
        private int mintCurPage = 1;
        private int mintPageSize = 10;
        /// <summary>
        /// Category filter copied from gVar after the category dialog closes. LoadGoodsFromDB
        /// applies it only when the ID is non-null and the level is above 0.
        /// </summary>
        private string mstrCurCategoryID;
        private string mstrCurCategoryName;
        private int mintCurCategoryLevel = -1;
        /// <summary>
        /// Stays true until the first UserControl_Loaded finishes. While true, the combo selection
        /// handlers skip RefreshGrid, so filling the combos during setup starts no queries.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// Goods ID and batch number of the selected row, set by grd_SelectionChanged and read by
        /// the double-click drill-down.
        /// </summary>
        private string mstrGoodsID;
        private string mstrBatchNo;
        /// <summary>
        /// Goods code and warehouse given to InitAsync. LoadDataAsync applies them to the filter
        /// controls.
        /// </summary>
        private string mstrGoodsCode;
        private string mstrWarehoueID;
        #endregion
        public BatchNoList()
        {
            this.InitializeComponent();

        }

           ///<summary>
        ///L单据初始化
        ///</summary>
        public async Task InitAsync(string strGoodsCode = null, string strWarehoueID = null)
        {
            // Sets mblnIsFirstTimeLoading back to true, so combo changes made during setup do not
            // refresh the grid. The flag clears on the next Loaded event.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                mstrGoodsCode = strGoodsCode;
                mstrWarehoueID = strWarehoueID;
                mblnIsFirstTimeLoading = true;
                await LoadDataAsync();




            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs even when loading fails. RefreshGrid may already have cleared the cursor in
                // its own finally block.
                Mouse.OverrideCursor = null;
            }
        }


        ///<summary>
        ///加载数据
        ///</summary>
        public async Task LoadDataAsync()
        {
            try
            {
                // Order matters. InitCtrls clears the category filter and fills cboWarehouse, and
                // that must happen before SelectedValue is set below. Permission then applies the
                // user rights.
                InitCtrls();
                Permission();
                txtGoodsCode.Text = mstrGoodsCode;
                // The caller's warehouse replaces the default selection only when one was given.
                // Otherwise the selection made in InitCtrls stays.
                if (mstrWarehoueID != null)
                {
                    cboWarehouse.SelectedValue = mstrWarehoueID;
                }
                await RefreshGrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        ///<summary>
        ///刷新表格
        ///</summary>
        public async Task RefreshGrid(bool blnNeedGetTotalRec = true)
        {

            // Always goes back to page 1. The page is bound only when the query succeeds; after a
            // failure the grid stays as ClearCtrls left it.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                mintCurPage = 1;
                if (await LoadGoodsFromDB(blnNeedGetTotalRec))
                {
                    ShowGoodsForPaging(mintCurPage);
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
        #region 窗体事件
        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree. It re-queries only
        /// after the first load, and only while the global NeedRefresh_BatchNoList flag is set.
        /// LoadGoodsFromDB clears that flag after a successful query.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mblnIsFirstTimeLoading && gVar.NeedRefresh_BatchNoList)
                {
                    // Raising Click runs btnSearch_Click, which takes the same path as a user
                    // clicking Search.
                    btnSearch.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Clearing the flag here turns on the refresh in cboStatus_SelectionChanged and
                // cboPageSize_SelectionChanged.
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }
                Mouse.OverrideCursor = null;
            }
        }
        #endregion
        #region 方法

        /// <summary>
        /// Admins, or users with the matching right set to 1, see the export button and the column
        /// at INDEX_VIEW. grd_MouseDoubleClick checks that column's visibility, so hiding it also
        /// turns off double-click drill-down.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.BatchNoListExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }
                if (gVar.gUser.InventoryReportView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    grd.Columns[INDEX_VIEW].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_VIEW].Visibility = Visibility.Collapsed;
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Resets the shared category selection in gVar to none before copying it into the local
        /// fields, so an older category choice is not carried into this list.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                gVar.CategoryID = null;
                gVar.CategoryName = null;
                gVar.CategoryLevel = 0;
                mstrCurCategoryID = gVar.CategoryID;
                mstrCurCategoryName = gVar.CategoryName;
                mintCurCategoryLevel = gVar.CategoryLevel;
                // The category box shows a localised text looked up by message ID.
                txtCategory.Text = gFun.ReadTextFromLanguage("10062");


                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);
                // The same flag decides in LoadGoodsFromDB whether the expiry columns and filters
                // go into the SQL. The grid columns and the query must stay in step.
                if (gVar.SysPara.EnabledExpirationDate)
                {
                    spDaysUntilExpiration.Visibility = Visibility.Visible;
                    grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_DAYS_UNTIL_EXPIRATION_DATE].Visibility = Visibility.Visible;
                }
                else
                {
                    spDaysUntilExpiration.Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_DAYS_UNTIL_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                }


                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    grd.Columns[INDEX_BIG_UNIT].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_INVENTORY_OF_BIG_UNIT].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_CONVERSATION_RATE].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_BIG_UNIT].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_INVENTORY_OF_BIG_UNIT].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_CONVERSATION_RATE].Visibility = Visibility.Collapsed;
                }

                // Sets up the user-defined columns starting at INDEX_UDF1.
                sysFun.InitGridUdf(grd, INDEX_UDF1);


                // Same rule as in Permission, which runs after this in LoadDataAsync.
                if (gVar.gUser.BatchNoListExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }

                // Fills the page-size combo from the per-user setting PAGE_SIZE stored under ID
                // 363. The default string passed is INDEX_DAYS_UNTIL_EXPIRATION_DATE.ToString(),
                // which is "10".
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(363, "PAGE_SIZE", INDEX_DAYS_UNTIL_EXPIRATION_DATE.ToString()), 500);

                // With no selection, SelectedValue is null, ToString throws, and the catch below
                // shows the message.
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                // LoadGoodsFromDB reads warehouse value 0 as no warehouse filter.
                WarehouseUtil.cboLoadWarehousesWithTextAll(cboWarehouse, 0);
                // Hidden until LoadGoodsFromDB succeeds and shows it again.
                spBottom.Visibility = Visibility.Hidden;





            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// An async void handler cannot pass exceptions to a caller, so it catches and shows them
        /// here.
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
        /// Exports all of mDataTable, not only the current page, together with the as-of date text
        /// and the warehouse display text.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strCreateDate = "";
            string strWarehouseName = null;
            try
            {
                // txtTotalRecords is set by ShowGoodsForPaging. After ClearCtrls it is empty, so
                // int.Parse throws and the catch shows the error. A count of 0 shows a localised
                // message instead.
                if (int.Parse(txtTotalRecords.Text) <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }
                // The date is optional. With no date, an empty string goes to the export.
                if (dateInventory.SelectedDate.HasValue)
                {
                    strCreateDate = gFun.FormatDate((DateTime)dateInventory.SelectedDate);
                }
                string strSearchClass = (cboWarehouse.SelectedValue == null) ? "0" : cboWarehouse.SelectedValue.ToString();
                strWarehouseName = cboWarehouse.Text;
                ExcelHelper.ExportBatchNoList(mDataTable, strCreateDate, strWarehouseName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Casts the hosting window to MainWindow. The cast throws if the control sits in any other
        /// window.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            MainWindow oMain = (MainWindow)Window.GetWindow(this);
            oMain.OpenTab(sender, e, intMsgID, -1, null, null, null, null, null);
        }



        /// <summary>
        /// Builds a MySQL query that adds up opening stock and stock movements for each warehouse,
        /// batch and goods item, then stores the rows in mDataTable. Returns true on success. On
        /// any exception it shows the message and returns false.
        /// </summary>
        private async Task<bool> LoadGoodsFromDB(bool blnNeedGetTotalRec = true)
        {
            string strSQL;

            string strSQLGroupBy = "";
            string strSQLOrderBy;
            string strGoods;
            string strGoodsCode;
            string strCategories = null;
            string strDaysUntilExpirationFrom;
            string strDaysUntilExpirationTo;
            decimal decDaysUntilExpiration;
            string strCreateDate = null;
            bool blnSussess = false;



            try
            {
                // The as-of date limits only stock_io voucher dates. goods_initial rows are never
                // filtered by date.
                if (dateInventory.SelectedDate.HasValue)
                {
                    strCreateDate = gFun.FormatDate((DateTime)dateInventory.SelectedDate);
                }
                // The grid and record count are cleared before the query is awaited, so rows from
                // an earlier query are not left on show.
                mintCurPage = 1;
                ClearCtrls(); //先清除数据



                //主SQL开始
                strSQL = @"SELECT distinct goods.goods_id,goods.goods_code,goods.category_id,goods_category.category_name,goods.barcode,goods.model,goods.spec,goods.goods_name ,goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5,goods.remark ,unit_s.unit_name as small_unit_name ,unit_b.unit_name as big_unit_name ,goods.enabled_double_units,goods.unit_conversion_rate ,if(goods.enabled_double_units=0,null,CONCAT_WS('','1',unit_b.unit_name,'=', FORMAT(goods.unit_conversion_rate," + gVar.SysPara.ConversationRateDP + "," + gFun.GetMySQLLocale() + "),unit_s.unit_name)) as new_unit_conversion_rate";

                // goods_id_and_batch_no joins the goods ID and batch number with '|'.
                // imgView_MouseLeftButtonDown splits an image Tag on that same character, so the
                // separator must stay the same in both places.
                strSQL += @",b.warehouse_id,warehouse.warehouse_name,b.batch_id,goods_batch_no.batch_no,CONCAT_WS('|', goods.goods_id, goods_batch_no.batch_no) as goods_id_and_batch_no";
                // DATEDIFF(expiration, CURDATE()) gives days left. A batch expiring 10 days from
                // today gives 10, and one that expired 3 days ago gives -3.
                if (gVar.SysPara.EnabledExpirationDate)
                {
                    strSQL += @",goods_batch_no.displayed_expiration_date,goods_batch_no.expiration_date,DATEDIFF(goods_batch_no.expiration_date, CURDATE()) as days_until_expiration";
                }


                // The brand column needs the brand join added below under the same flag. Both must
                // change together, or the SQL names a table that is not joined.
                if (gVar.SysPara.EnabledBrand)
                {
                    strSQL += @",brand.brand_name";
                }


                // The stock sum is turned into text by FORMAT with QtyDP decimals and the MySQL
                // locale. The empty big-unit text and updated_big_unit = 0 are placeholders that
                // ShowGoodsForPaging fills in.
                strSQL = strSQL +
                    @", FORMAT(sum(new_qty_new_small)," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + @") as batch_no_inventory_small_unit ,CAST('' AS CHAR(50)) as batch_no_inventory_big_unit,0 as updated_big_unit ";



                // Derived table b stacks opening quantities and movement quantities. UNION ALL
                // keeps duplicate rows, so every movement counts toward the sum.
                strSQL += @" FROM   (select owner_id,goods_id,warehouse_id, batch_id, initial_qty as new_qty_new_small from goods_initial ";

                // With "all" warehouses (value 0), this part gets no WHERE at all. The outer
                // goods.owner_id condition still limits the rows by owner.
                if (int.Parse(cboWarehouse.SelectedValue.ToString()) != 0)
                {
                    strSQL = strSQL + " where warehouse_id=" + cboWarehouse.SelectedValue.ToString() + " and owner_id=" + gVar.gstrOwnerID;
                }



                // Movement rows are always limited to the current owner. The date and warehouse
                // conditions below add to this WHERE.
                strSQL = strSQL + " UNION all  select owner_id,goods_id,warehouse_id, batch_id, stock_io.qty_small_unit as new_qty_new_small from stock_io " +
                    " where owner_id=" + gVar.gstrOwnerID;



                // voucher_date is turned into year-month-day text and compared with the quoted
                // selected date using <=, so movements on the selected day still count.
                if (strCreateDate != null)
                {
                    strSQL = strSQL + @" and DATE_FORMAT(voucher_date,'%Y-%m-%d')<= " + gFun.SngQuote(strCreateDate);
                }


                if (int.Parse(cboWarehouse.SelectedValue.ToString()) != 0)
                {
                    strSQL = strSQL + " and warehouse_id=" + cboWarehouse.SelectedValue.ToString();
                }

                // goods is joined only when enabled_batch_no = 1. The outer WHERE on
                // goods.owner_id then drops rows whose goods did not join, so goods without batch
                // numbers never appear.
                strSQL = strSQL + ") AS b "
                    + " left join goods_batch_no on b.batch_id = goods_batch_no.batch_id "




                    + @" left join goods on goods.goods_id=b.goods_id and goods.enabled_batch_no=1 "
                    + @" left join unit as unit_s on unit_s.unit_id=goods.small_unit_id "
                    + @" left join unit as unit_b on unit_b.unit_id=goods.big_unit_id  "

                    + @" left join goods_category on goods_category.category_id=goods.category_id "
                    + @" left join warehouse on warehouse.warehouse_id=b.warehouse_id ";

                // Must match the brand_name column added to the select list under the same flag.
                if (gVar.SysPara.EnabledBrand)
                {
                    strSQL += @" left join brand on brand.brand_id=goods.brand_id ";
                }

                strSQL = strSQL + " where goods.owner_id=" + gVar.gstrOwnerID;



                // Goods-code filter built with gFun.SqlLike, combined with AND.
                strGoodsCode = txtGoodsCode.Text.Trim();
                if (strGoodsCode.Length > 0)
                {
                    strSQL = strSQL + " and goods.goods_code like " + gFun.SqlLike(strGoodsCode);
                }


                strGoods = txtKeywords.Text.Trim().ToLower();  //只要為小寫就好

                // Any one matching column keeps the row. The bracket opened here is closed after
                // the optional terms, so the whole OR group joins the other filters with AND.
                if (strGoods.Length > 0)
                {
                    strSQL = strSQL + " and (goods.goods_name like " + gFun.SqlLike(strGoods)
                        + " or goods.goods_code like " + gFun.SqlLike(strGoods) + " or goods.barcode like " + gFun.SqlLike(strGoods)
                        + " or goods.model like " + gFun.SqlLike(strGoods) + " or goods.remark like " + gFun.SqlLike(strGoods)
                        + " or goods.spec like " + gFun.SqlLike(strGoods) + " or goods_category.category_name like " + gFun.SqlLike(strGoods)
                        + " or goods_batch_no.batch_no like " + gFun.SqlLike(strGoods);
                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        strSQL = strSQL + " or goods.udf1 like " + gFun.SqlLike(strGoods) + " or goods.udf2 like " + gFun.SqlLike(strGoods) + " or goods.udf3 like " + gFun.SqlLike(strGoods) + " or goods.udf4 like " + gFun.SqlLike(strGoods) + " or goods.udf5 like " + gFun.SqlLike(strGoods);
                    }
                    // If the keyword parses as GS1 data, its GTIN is also matched against the
                    // barcode.
                    if (gVar.SysPara.enabledGs1DatabarExpandedComposite)
                    {
                        GS1Class oGS1 = sysFun.ParseGS1(strGoods);
                        if (oGS1 != null)
                        {
                            strSQL = strSQL + " or goods.barcode like " + gFun.SqlLike(oGS1.GTIN);
                        }
                    }
                    if (gVar.SysPara.EnabledBrand)
                    {
                        strSQL = strSQL + " or brand.brand_name like " + gFun.SqlLike(strGoods);
                    }
                    strSQL += ")";
                }


                // GetAllCategoryID returns text placed straight after "in". An empty result adds
                // no category filter.
                if (mstrCurCategoryID != null && mintCurCategoryLevel > 0)
                {
                    strCategories = await GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurCategoryLevel);

                    if (strCategories.Length > 0)
                    {
                        strSQL = strSQL + " and goods.category_id in " + strCategories;
                    }
                }

                // Both bounds are inclusive and optional. Text that does not parse is skipped
                // without a message. Invariant culture keeps "." as the decimal point in the SQL.
                // For example, From 0 and To 30 keep batches expiring from today up to 30 days
                // ahead.
                if (gVar.SysPara.EnabledExpirationDate)
                {
                    strDaysUntilExpirationFrom = txtDaysUntilExpirationFrom.Text;
                    strDaysUntilExpirationTo = txtDaysUntilExpirationTo.Text;
                    if (strDaysUntilExpirationFrom.Length > 0 && decimal.TryParse(strDaysUntilExpirationFrom, out decDaysUntilExpiration))
                    {
                        strSQL = strSQL + " and DATEDIFF(goods_batch_no.expiration_date, CURDATE()) >=" + decDaysUntilExpiration.ToString(CultureInfo.InvariantCulture);
                    }
                    if (strDaysUntilExpirationTo.Length > 0 && decimal.TryParse(strDaysUntilExpirationTo, out decDaysUntilExpiration))
                    {
                        strSQL = strSQL + " and DATEDIFF(goods_batch_no.expiration_date, CURDATE()) <=" + decDaysUntilExpiration.ToString(CultureInfo.InvariantCulture);
                    }
                }



                // One row for each warehouse, batch and goods combination. When the box is
                // checked, groups whose summed stock is zero are also dropped.
                strSQLGroupBy = " GROUP BY b.warehouse_id,b.batch_id,b.goods_id HAVING b.batch_id>=0  ";
                if (chkHideZeroInventory.IsChecked == true)
                {
                    strSQLGroupBy += " and batch_no_inventory_small_unit !=0 ";
                }

                strSQL += strSQLGroupBy;

                // Sorted by goods code, then batch, then warehouse, so the batches of one item sit
                // together across pages.
                strSQLOrderBy = " order by goods.goods_code,b.batch_id,b.warehouse_id asc ";

                strSQL += strSQLOrderBy;
                //主SQL結束

                mDataTable = await MySqlUtil.GetDataTableAsync(strSQL);



                // Clears the global refresh flag, so the next Loaded event does not run the same
                // query again.
                spBottom.Visibility = Visibility.Visible;
                if (gVar.NeedRefresh_BatchNoList) { gVar.NeedRefresh_BatchNoList = false; }
                blnSussess = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnSussess;
        }
        ///<summary>
        ///清除表格現有数据
        ///</summary>
        private void ClearCtrls()
        {
            try
            {


                // An empty count makes btnExport_Click's int.Parse throw until a page is shown
                // again.
                txtTotalRecords.Text = "";
                grd.ItemsSource = null;


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Works out the page count, keeps the requested page in range, sets which navigation
        /// buttons show, fills in big-unit text, and binds the requested slice of mDataTable.
        /// </summary>
        private void ShowGoodsForPaging(int intCurPage)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Falls back to 10 rows when nothing is selected in the page-size combo.
                int intPageSize = (cboPageSize.SelectedValue == null) ? 10 : int.Parse(cboPageSize.SelectedValue.ToString());
                mintPageSize = intPageSize;
                mintTotal = mDataTable.Rows.Count;
                txtTotalRecords.Text = Convert.ToString(mintTotal);

                // Rounds up. 25 rows at 10 per page gives 2 and then 3 pages. 0 rows gives 0,
                // which is raised to 1 so the label reads "1 / 1".
                mintTotalPage = (int)(mintTotal / intPageSize);
                if (mintTotal % intPageSize > 0) { mintTotalPage = mintTotalPage + 1; }
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }
                // Keeps the page within 1..mintTotalPage. For example, page 5 of 3 becomes 3. Only
                // the parameter changes here, not mintCurPage.
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else
                {
                    if (intCurPage > mintTotalPage)
                    {
                        intCurPage = mintTotalPage;
                    }
                }

                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();
                // One page hides all four buttons. The first page hides First and Prev, the last
                // page hides Next and Last, and a middle page shows all four.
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

                if (mintTotal > 0)
                {
                    //第1行 = (第N页-1) * 每页的行数
                    //最后1行 = 第N页 * 每页的行数-1

                    int intFirstRow = (mintCurPage - 1) * mintPageSize;
                    // Keeps the end inside the table. Page 3 at 10 per page with 25 rows gives 29,
                    // which is lowered to 24.
                    int intLastRow = (mintCurPage) * mintPageSize - 1;
                    if (intLastRow > mDataTable.Rows.Count - 1)
                    {
                        intLastRow = mDataTable.Rows.Count - 1;
                    }



                    // Big-unit text is computed for every row, since export writes the whole
                    // mDataTable. updated_big_unit marks a row as done, so later calls skip it.
                    if (gVar.SysPara.EnabledDoubleUnits)
                    {
                        string strGoodsID;
                        decimal decConversionRate;
                        decimal decInventoryOfBigUnit;
                        decimal decYushu;
                        int intInventoryOfBigUnit;
                        string strUnit;

                        for (int i = 0; i < mDataTable.Rows.Count; i++)
                        {
                            strGoodsID = mDataTable.Rows[i]["goods_id"].ToString();
                            // Only rows with double units enabled that are not yet converted.
                            // updated_big_unit stops a row from being worked out again on later
                            // page turns.
                            if (int.Parse(mDataTable.Rows[i]["enabled_double_units"].ToString()) == 1 && int.Parse(mDataTable.Rows[i]["updated_big_unit"].ToString()) == 0)
                            {

                                strUnit = null;

                                // A rate of 0 leaves strUnit null, so the cell is set to null and
                                // the row is still marked as done.
                                decConversionRate = gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                                if (decConversionRate != 0)
                                {
                                    // 27 small units at a rate of 12 give 2 big units, remainder
                                    // 3, shown as "2" plus the big unit name, then " + 3" plus the
                                    // small unit name. Casting to int truncates toward zero and %
                                    // keeps the sign, so -27 gives -2 and -3.
                                    decInventoryOfBigUnit = gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["batch_no_inventory_small_unit"].ToString()), gVar.SysPara.QtyDP);
                                    intInventoryOfBigUnit = (int)(decInventoryOfBigUnit / decConversionRate);
                                    decYushu = (decInventoryOfBigUnit) % decConversionRate;
                                    if (decYushu != 0)
                                    {
                                        strUnit = intInventoryOfBigUnit.ToString()
                                            + mDataTable.Rows[i]["big_unit_name"].ToString()
                                            + " + " + gFun.MyRound(decYushu, gVar.SysPara.QtyDP).ToString()
                                            + mDataTable.Rows[i]["small_unit_name"].ToString();
                                    }
                                    else
                                    {
                                        strUnit = intInventoryOfBigUnit.ToString()
                                             + mDataTable.Rows[i]["big_unit_name"].ToString();
                                    }
                                }

                                // Written into mDataTable itself, so the export also gets the
                                // big-unit text.
                                mDataTable.Rows[i]["batch_no_inventory_big_unit"] = strUnit;
                                mDataTable.Rows[i]["updated_big_unit"] = 1;

                            }


                        }
                    }

                    // The slice starts at (page - 1) × page size. Page 3 at 10 per page starts at
                    // row 20 and takes up to 10 rows.
                    grd.ItemsSource = gFun.DataTablePaging(mDataTable, (intCurPage - 1) * mintPageSize, mintPageSize).DefaultView;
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
        #endregion

        #region 搜寻產品
        /// <summary>
        /// Enter in the keyword box searches, just as the Search button does.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }
        #endregion

        #region 表格区域事件

        /// <summary>
        /// Drill-down needs a selected row and a visible view column. Permission hides that column
        /// from users without the view right.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrGoodsID != null && mstrBatchNo != null && grd.Columns[INDEX_VIEW].Visibility == Visibility.Visible)
                {
                    ShowInventoryDetail(sender, e, mstrGoodsID, mstrBatchNo);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closes the shared small tooltip when the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }
        #endregion







        /// <summary>
        /// The navigation handlers only re-slice mDataTable in memory. No query runs until Search,
        /// a page-size change or a status change.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowGoodsForPaging(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = mintTotalPage;
            ShowGoodsForPaging(mintCurPage);
        }

        /// <summary>
        /// On page 1 this does nothing. A value below 1 is only reset and not shown again.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage = mintCurPage - 1;
                ShowGoodsForPaging(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }
        /// <summary>
        /// Row headers number rows across pages. The first row of page 2 at 10 per page gets 0 + 1
        /// + 10 = 11.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        /// <summary>
        /// Opens the detail tab for message ID 361 with the goods ID, the as-of date (null when
        /// none), the warehouse value ("0" when none) and the batch number. Returns early if either
        /// key is null.
        /// </summary>
        private void ShowInventoryDetail(object sender, MouseButtonEventArgs e, string strGoodsID, string strBatchNo)
        {
            string strSearchClass;
            string strSQLWhere_Begin = null;
            try
            {
                if (strGoodsID == null || strBatchNo == null)
                {
                    return;
                }
                strSearchClass = (cboWarehouse.SelectedValue == null) ? "0" : cboWarehouse.SelectedValue.ToString();
                if (dateInventory.SelectedDate.HasValue)
                {
                    strSQLWhere_Begin = gFun.FormatDate((DateTime)dateInventory.SelectedDate);
                }
                MainWindow oMain = (MainWindow)Window.GetWindow(this);
                oMain.OpenTab(sender, e, 361, -1, strGoodsID, null, strSQLWhere_Begin, strSearchClass, strBatchNo);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// The image's Tag holds goods_id_and_batch_no from the query. Part 0 is the goods ID and
        /// part 1 is the batch number.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Controls.Image img = sender as System.Windows.Controls.Image;
                string strTag = img.Tag.ToString();
                if (strTag == null)
                {
                    return;
                }

                string strGoodsID = gFun.SeparateStr(strTag, 0, '|');
                string strBatchNo = gFun.SeparateStr(strTag, 1, '|');

                ShowInventoryDetail(sender, e, strGoodsID, strBatchNo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Re-queries on a status change, but only after the first Loaded event.
        /// </summary>
        private async void cboStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mblnIsFirstTimeLoading)
            {
                await RefreshGrid();
            }
        }

        /// <summary>
        /// sysFun.CopyGridCell copies the clicked grid cell.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Raises Click on btnSelectCategory through the dispatcher, so double-clicking the
        /// category box opens the same dialog.
        /// </summary>
        private void txtCategory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
                txtCategory.Dispatcher.Invoke(new System.Action(() => { btnSelectCategory.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent)); }));
        }

        /// <summary>
        /// gFun.AllowTextBoxDecimal decides whether to block the key, using QtyDP decimal places.
        /// Enter also starts a search.
        /// </summary>
        private void txtDaysUntilExpirationFrom_KeyDown(object sender, KeyEventArgs e)
        {

            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, true);
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }



        /// <summary>
        /// The modal dialog returns its choice through gVar, which is read only after ShowDialog
        /// returns. The grid is not refreshed here; the new category filter applies on the next
        /// search.
        /// </summary>
        private async void btnSelectCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoodsFolder.GoodsCategoryWindow oWindow = new GoodsFolder.GoodsCategoryWindow();
                oWindow.Owner = (MainWindow)Window.GetWindow(this);
                await oWindow.InitAsync(362);
                oWindow.ShowDialog();
                mstrCurCategoryID = gVar.CategoryID;
                mstrCurCategoryName = gVar.CategoryName;

                mintCurCategoryLevel = gVar.CategoryLevel;
                if (mstrCurCategoryName != null)
                {

                    txtCategory.Text = await GoodsClass.GetCategoryFullPath(mstrCurCategoryID, mstrCurCategoryName, mintCurCategoryLevel);
                    txtCategory.Visibility = Visibility.Visible;
                }
                else
                {
                    txtCategory.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Any selection change closes the tooltip. The selected row's goods ID and batch number
        /// are stored for grd_MouseDoubleClick, or cleared when nothing is selected.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView drv = (DataRowView)grd.SelectedItem;
                    mstrGoodsID = drv.Row["goods_id"].ToString();
                    mstrBatchNo = drv.Row["batch_no"].ToString();
                }
                else
                {
                    mstrGoodsID = null;
                    mstrBatchNo = null;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// On the last page this does nothing to the grid. It only pins mintCurPage to
        /// mintTotalPage.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage < mintTotalPage)
            {
                mintCurPage = mintCurPage + 1;
                ShowGoodsForPaging(mintCurPage);
            }
            else if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
        }



        /// <summary>
        /// Unlike the paging buttons, this re-queries through RefreshGrid. A non-null choice is
        /// saved to the per-user PAGE_SIZE setting under ID 363, and InitCtrls reads it back next
        /// time.
        /// </summary>
        private async void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mblnIsFirstTimeLoading)
            {
                mintCurPage = 1;
                if (cboPageSize.SelectedValue == null)
                {
                    mintPageSize = 10;
                }
                else
                {
                    mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                    sysFun.WriteIniByMsgIDAndUser(363, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                }
                await RefreshGrid();
            }
        }
    }
}
