/*
 * Lists sales-order lines whose goods still need buying and turns a checked subset into a purchase
 * order for one chosen supplier. InitAsync prepares the filters, brand list, permissions and a
 * hidden grid. A search (btnSearch_Click → LoadDataFromDB) builds one SQL query from the ship-date
 * range, keywords, brand and the "show finished" box, and fills mcol with one row per order line.
 * UpdateInventory then adds stock figures to those rows. btnCreatePO_Click validates the checked
 * rows, copies them into mcolChose and hands them with the supplier id to
 * MainWindow.CreatePOFromSO. The supplier combo box loads lazily from the global supplier cache on
 * click or typing.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using seltalor.Util;

namespace seltalor.Purchase
{
    /// <summary>
    /// CreatePOFromSO.xaml 的交互逻辑
    /// </summary>
    public partial class CreatePOFromSO : UserControl
    {
         /// <summary>
         /// Every row from the last search, in query order; it is the grid's ItemsSource and the
         /// list the count, select-all, inventory and row-lookup code all walk.
         /// </summary>
         ObservableCollection<seltalor.Util.PurchaseToSOClass> mcol = new ObservableCollection<seltalor.Util.PurchaseToSOClass>();
        /// <summary>
        /// Checked rows collected by GetChoseItem just before a purchase order is made; it is
        /// rebuilt from mcol on each attempt.
        /// </summary>
        ObservableCollection<seltalor.Util.PurchaseToSOClass> mcolChose = new ObservableCollection<seltalor.Util.PurchaseToSOClass>();
        /// <summary>
        /// Local supplier list bound to cboSupplier, copied from the global cache by LoadSuppliers
        /// and searched while the user types.
        /// </summary>
        ObservableCollection<seltalor.Util.CSClass> mcolSuppliers = new ObservableCollection<Util.CSClass>();

        /// <summary>
        /// Last key event from the supplier box, kept so a later mouse click can replay the search
        /// for typed text; it is cleared after one replay.
        /// </summary>
        System.Windows.Input.KeyEventArgs mLastKeyEventSearch;
        const int INDEX_MODEL = 4;
        const int INDEX_SPEC = 5;
        /// <summary>
        /// Column index handed to sysFun.InitGridUdf during InitAsync.
        /// </summary>
        const int INDEX_UDF1 = 14;//店铺ID
        const int INDEX_BARCODE = 20;

        public CreatePOFromSO()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the setup steps in order: filter controls, the grid's UDF column, permission-based
        /// visibility, then hides the grid and totals until a search has returned rows. Any
        /// exception is shown in a message box, and the wait cursor is always reset.
        /// </summary>
        public async Task InitAsync()
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {                
                await this.InitCtrls();
                seltalor.Util.sysFun.InitGridUdf(grd, INDEX_UDF1);
                this.Permission();
                this.SetVisible(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally {
                Mouse.OverrideCursor = null;            
            }
        }

        /// <summary>
        /// Starts a search automatically only when gVar.NeedRefreshPurchaseAdvise is set. InitCtrls
        /// clears that flag, and so does every search, so a plain reload does not query again.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try {
                if (gVar.NeedRefreshPurchaseAdvise) {
                    // Raising the Click event runs the same path as pressing the button, including
                    // disabling it and showing the wait cursor.
                    this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                   
            } catch (Exception ex) {                
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Context-menu refresh: reloads suppliers from the database with the wait cursor shown.
        /// </summary>
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            await this.LoadSuppliers(true, true);
        }

        /// <summary>
        /// Loads suppliers into the global cache, then copies them into mcolSuppliers for
        /// cboSupplier. blnReloadData is passed through to force a fresh database read. The local
        /// copy and the cleared refresh flag happen only when the load reports success, so after a
        /// failed load the old list stays and the next click tries again.
        /// </summary>
        async Task LoadSuppliers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors) {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                }  
                if (await sysFun.LoadCSToCollectionFromDB(false, blnReloadData)) {
                    sysFun.CopyCSFromGlobal(this.cboSupplier, ref mcolSuppliers, false, false, false, true);
                    gVar.NeedRefreshSupplier_PurchaseAdviser = false;
                }
                  
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally {
                if (blnShowWaitCursors) {
                    Mouse.OverrideCursor = null;
                }                
            }
        }

        /// <summary>
        /// Called on every mouse press on the supplier box. It reloads when either list is empty or
        /// a refresh/reload flag is set, and binds ItemsSource only when it is unset or the box is
        /// empty with no text, so a search result being shown is not replaced.
        /// </summary>
        private async Task SetcboSupplierItemsSource()
        {
            try
            {
                //need reload
                if (gVar.gcolSuppliers.Count == 0 || this.mcolSuppliers.Count == 0 || gVar.NeedRefreshSupplier_PurchaseAdviser || gVar.NeedReloadSupplier)
                {
                    await this.LoadSuppliers(true, gVar.NeedReloadSupplier);
                }

                //最新的供应商
                if (cboSupplier.ItemsSource == null || (this.cboSupplier.Items.Count == 0 && cboSupplier.Text.Trim().Length <= 0))
                {
                    this.cboSupplier.ItemsSource = this.mcolSuppliers;
                }

                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Handles three cases. Return with text that matches a supplier starts the search. Return
        /// without a match, or with nothing selected, reloads and searches the list. Any key that
        /// leaves the box empty resets the list. Other keys leave the list as it is.
        /// </summary>
        private async void cboSupplier_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            bool blnReLoadItemsSource = false;
            try
            {
                // Saved before any branch so a later mouse press can redo the search for this
                // keystroke.
                this.mLastKeyEventSearch = e;

                if (e.Key == System.Windows.Input.Key.Return)
                {
                    bool blnMatch = sysFun.cboCSTextMatch(sender, this.mcolSuppliers);
                    if ((sender as ComboBox).SelectedValue == null || !blnMatch)
                    {
                        blnReLoadItemsSource = true;
                    }                    
                    else if (blnMatch)
                    {
                        this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        // Returns early so the items source is not reset once the search has
                        // started.
                        return;
                    }
                }
                else if ((sender as ComboBox).Text.Trim().Length <= 0)
                {
                    blnReLoadItemsSource = true;
                }
                else {
                    blnReLoadItemsSource = false;
                }

                //reload itemssource when needed
                if (blnReLoadItemsSource) {

                    if (this.mcolSuppliers.Count == 0)
                    {
                        // A reload is attempted only when the local list is empty; the force flag
                        // comes from the customer combo box setting.
                        await this.LoadSuppliers(true, gVar.NeedReloadCustomerComboBox);
                    }

                    if (this.mcolSuppliers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, this.mcolSuppliers);
                    }
                }



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads or rebinds the supplier list first. When nothing is selected and the last key was
        /// not Return, it runs the typed-text search once more with that key event, then forgets
        /// the event so later clicks do not repeat the search.
        /// </summary>
        private async void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //load itemssource
                await this.SetcboSupplierItemsSource();

                //处理选定项目
                if (cboSupplier.SelectedValue == null && this.mLastKeyEventSearch != null && this.mLastKeyEventSearch.Key != System.Windows.Input.Key.Return)
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, this.mLastKeyEventSearch, this.mcolSuppliers);

                    //clear lastkey
                    this.mLastKeyEventSearch = null;
                }
                

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows or hides the results area. When hidden, the totals panel keeps its space (Hidden)
        /// while the grid and select-all box collapse.
        /// </summary>
        private void SetVisible(bool blnIsVisible)
        {
            try
            {             
                if (blnIsVisible)
                {
                    this.spTotalAmount.Visibility = System.Windows.Visibility.Visible;
                    this.grd.Visibility = System.Windows.Visibility.Visible;
                    this.chkSelectAll.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.spTotalAmount.Visibility = System.Windows.Visibility.Hidden;
                    this.grd.Visibility = System.Windows.Visibility.Collapsed;
                    this.chkSelectAll.Visibility = System.Windows.Visibility.Collapsed;
                }               

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only users with purchase-adviser edit rights or admin rights see the create button and
        /// supplier box; they are Hidden rather than Collapsed, so the layout does not shift. The
        /// brand filter collapses when brands are disabled system-wide.
        /// </summary>
        private void Permission()
        {
            try
            {
                //权限
                if (gVar.gUser.PurchaseAdviserEdit == 1 || gVar.gUser.IsAdmin == 1)
                {
                    this.btnCreatePO.Visibility = System.Windows.Visibility.Visible;
                    this.cboSupplier.Visibility = System.Windows.Visibility.Visible;

                }
                else
                {
                    this.btnCreatePO.Visibility = System.Windows.Visibility.Hidden;
                    this.cboSupplier.Visibility = System.Windows.Visibility.Hidden;
                }

                if (gVar.SysPara.EnabledBrand)
                {
                    this.cboBrand.Visibility = System.Windows.Visibility.Visible;
                }
                else {
                    this.cboBrand.Visibility = System.Windows.Visibility.Collapsed;
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Sets up the filter controls. It asks whether suppliers need reloading only when no
        /// reload is already pending, so a pending true is never overwritten with false.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {
                //获取最新供应商
                if (!gVar.NeedReloadSupplier)
                {
                    gVar.NeedReloadSupplier = await sysFun.NeedReloadCS(false);
                }

                //refresh when opening
                gVar.NeedRefreshPurchaseAdvise = false;

                if (gVar.SysPara.EnabledBrand) {
                    // The brand combo box is filled only when brands are enabled, which matches
                    // the brand column, join and filter used in LoadDataFromDB.
                    await sysFun.cboLoadBrand(this.cboBrand);
                }

                // Start of the default range. On the 15th, AddDays(1 - 15) steps back 14 days to the
                // 1st and AddMonths(-1) goes to the 1st of the previous month.
                this.dateShipFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-1);
                // The default end date is six months after today, so orders shipping in coming
                // months are included.
                this.dateShipTo.SelectedDate = DateTime.Now.AddMonths(6);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Disables the button while loading so a second click cannot start a parallel query that
        /// clears mcol mid-read. The finally block re-enables it and clears the refresh flag even
        /// when the load fails.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try {
                this.btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                await this.LoadDataFromDB();
            }
            catch (Exception ex) {                
                MessageBox.Show(ex.Message);
            }
            finally {
                gVar.NeedRefreshPurchaseAdvise = false;
                this.btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Checks run in this order: rows exist, the selected count is above zero, every checked
        /// row has a valid quantity, and a supplier is chosen. Any failed check shows a localized
        /// message and stops before the cursor or button state changes.
        /// </summary>
        private void btnCreatePO_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mcol.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30231"));//无订单记录
                    return;
                }

                //选择记录
                int intSelected = int.Parse(this.txtTotalSelected.Text);
                if (intSelected <= 0)
                {
                    //没有选择订单
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return;
                }

                //获取选择过的订单
                if (!this.GetChoseItem())
                {
                    return;
                }

                //确定不为空的供应商
                if (cboSupplier.SelectedValue == null)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30039"));
                    return;
                }

                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                btnCreatePO.IsEnabled = false;

                // The supplier key is the combo box's SelectedValue as text, passed with the
                // chosen rows and the number 6 to the main window.
                string bcsID = cboSupplier.SelectedValue.ToString();
                //do it                
                MainWindow p = (MainWindow)Window.GetWindow(this);
                p.CreatePOFromSO(mcolChose, 6, bcsID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs as soon as the synchronous call to the main window returns, so the button
                // is active again whether or not a purchase order was made.
                btnCreatePO.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;

            }
        }

        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Closes the shared small tooltip when the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copies the cell behind the context menu.
            sysFun.CopyGridCell(e, grd);
        }
                
        /// <summary>
        /// Rebuilds mcol from one query. It clears the list first, so a failed query leaves an
        /// empty list. The select list grows with the brand, model and spec switches, and the row
        /// reader below reads those columns under the same switches, so the two must change
        /// together.
        /// </summary>
        private async Task LoadDataFromDB()
        {
            string sql;
            string strWhere = "";

            try
            {
                mcol.Clear();
                            
                sql = "SELECT distinct " +
                    " so.voucher_no as so_voucher_no, customer_supplier.cs_name as customer_name, goods.goods_code,goods.barcode,goods.goods_name,goods.purchase_price,goods.purchase_price_big_unit " +
                    ",goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, " +
                    "unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, goods.enabled_double_units,unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name,goods.unit_conversion_rate, " +
                    " unit_using.unit_name, so_detail.*,goods.remark as goods_remark  ";

                if (gVar.SysPara.EnabledBrand) {
                    sql += ",brand.brand_name";
                }

                if (gVar.SysPara.EnabledModel)
                {
                    sql += ",goods.model";
                }

                if (gVar.SysPara.EnabledSpec)
                {
                    sql += ",goods.spec";
                }

                // Sales-order lines are inner-joined to goods, so lines without a goods record are
                // dropped. Units, order header and customer are left-joined, so missing ones give
                // nulls rather than losing the line.
                sql +=
                    "" +
                    " from goods " +
                    "inner join so_detail on goods.goods_id=so_detail.goods_id " +
                    "left join unit as unit_s on unit_s.unit_id=goods.small_unit_id " +
                    "left join unit as unit_b on unit_b.unit_id=goods.big_unit_id " +
                    "left join unit as unit_using on unit_using.unit_id=so_detail.unit_id " +
                    "left join so on so.soid=so_detail.soid " +
                    "left join customer_supplier on customer_supplier.row_id = so.customer_id ";

                if (gVar.SysPara.EnabledBrand) {
                    // This join must exist whenever brand.brand_name is selected or searched; both
                    // are guarded by the same EnabledBrand switch.
                    sql = sql + " left join brand on brand.brand_id=goods.brand_id ";
                }

                // Results are always limited to the current owner. Every later filter starts with
                // " and " so it can be appended straight after this clause.
                sql = sql + " where so_detail.owner_id=" + gVar.gstrOwnerID;
                                              

                //出货日期
                
                if (this.dateShipFrom.SelectedDate != null)
                {
                    // Both date bounds are inclusive and each is added only when its picker has a
                    // value, so clearing a picker removes that side of the range.
                    strWhere = strWhere + " and so_detail.ship_date >= " + gFun.SngQuote(gFun.FormatDate((DateTime)this.dateShipFrom.SelectedDate));
                }

                if (this.dateShipTo.SelectedDate != null)
                {
                    strWhere = strWhere + " and so_detail.ship_date <= " + gFun.SngQuote(gFun.FormatDate((DateTime)this.dateShipTo.SelectedDate));
                }

                //关键字
                string strKeyWords1 = this.txtKeywords.Text.Trim();

                if (strKeyWords1.Length > 0)
                {
                    // All keyword tests are ORed inside one parenthesised group opened here and
                    // closed below, so the group as a whole is ANDed with the date, brand and
                    // finished filters.
                    strWhere = strWhere + " and (goods.goods_name like " + gFun.SqlLike(strKeyWords1) +
                        " or goods.goods_code like " + gFun.SqlLike(strKeyWords1) +
                        " or goods.remark like " + gFun.SqlLike(strKeyWords1) +
                        " or so.voucher_no like " + gFun.SqlLike(strKeyWords1) +
                        " or customer_supplier.cs_name like " + gFun.SqlLike(strKeyWords1);

                    //增加其他查询方式
                    if (gVar.SysPara.EnabledBrand)
                    {
                        strWhere = strWhere + " or brand.brand_name like " + gFun.SqlLike(strKeyWords1);
                    }

                    if (gVar.SysPara.EnabledModel)
                    {
                        strWhere = strWhere + " or goods.model like " + gFun.SqlLike(strKeyWords1);
                    }

                    if (gVar.SysPara.EnabledSpec)
                    {
                        strWhere = strWhere + " or goods.spec like " + gFun.SqlLike(strKeyWords1);
                    }

                    if (gVar.SysPara.EnabledBarcode)
                    {
                        strWhere = strWhere + " or goods.barcode like " + gFun.SqlLike(strKeyWords1);
                    }

                    if (gVar.SysPara.enabledGs1DatabarExpandedComposite) {
                        // If the keyword parses as a GS1 code, its GTIN is also matched against
                        // the barcode, so scanning a full composite code still finds the goods.
                        GS1Class GS1 = sysFun.ParseGS1(strKeyWords1);
                        if (GS1 != null) {
                            //query barcode
                            strWhere = strWhere + " or goods.barcode like " + gFun.SqlLike(GS1.GTIN);
                        }
                        
                    }
                    

                    strWhere = strWhere + ")";
                }

                //按品牌
                if (gVar.SysPara.EnabledBrand && this.cboBrand.SelectedValue != null) {
                    // The brand id is used only when brands are enabled and one is selected.
                    strWhere = strWhere + " and goods.brand_id=" + this.cboBrand.SelectedValue.ToString();
                }

                //全部订单或隐藏已完成
                if (!(bool)this.chkShowPurchaseFinshedGoods.IsChecked)
                {
                    // Unless finished lines are shown, a line is kept only while purchased plus
                    // inventory-assigned quantity is below the order quantity. For example, order
                    // 10, purchased 4, inventory 3 gives 7 < 10, so it stays; purchased 4,
                    // inventory 6 gives 10, so it is dropped.
                    strWhere = strWhere + " and (purchased_qty+use_inventory_qty)<order_qty ";
                }

                if (strWhere.Length > 0)
                {
                    sql = sql + strWhere;
                }                              
                
                //排序
                sql = sql + " order by goods.goods_code asc,so_detail.ship_date asc ";

                using (MySqlConnector.MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    // 1-based running number written to each row's SN; the inventory buttons find
                    // their row again by this value.
                    int intI = 1;
                    using (MySqlConnector.MySqlCommand cmd = new MySqlConnector.MySqlCommand(sql, conn))
                    {
                        // Timeout in seconds for a query that can scan many order lines.
                        cmd.CommandTimeout = 100;
                        using (MySqlConnector.MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                seltalor.Util.PurchaseToSOClass aP = new seltalor.Util.PurchaseToSOClass();

                                aP.SN = intI.ToString();
                                aP.RowIDOfSODetail = dr["row_id"].ToString();
                                aP.GoodsID = dr["goods_id"].ToString();
                                aP.GoodsCode = dr["goods_code"].ToString();

                                if (gVar.SysPara.EnabledBrand) {
                                    aP.BrandName = dr["brand_name"].ToString();

                                }

                                if (gVar.SysPara.EnabledModel)
                                {
                                    aP.Model = dr["model"].ToString();
                                }

                                if (gVar.SysPara.EnabledSpec)
                                {
                                    aP.Spec = dr["spec"].ToString();
                                }

                                if (gVar.SysPara.EnabledBarcode)
                                {
                                    aP.Barcode = dr["barcode"].ToString();
                                }

                                aP.GoodsName = dr["goods_name"].ToString(); 

                                if (gVar.SysPara.EnabledGoodsUDF)
                                {
                                    aP.UDF1 = dr["goods_udf1"].ToString();
                                    aP.UDF2 = dr["goods_udf2"].ToString();
                                    aP.UDF3 = dr["goods_udf3"].ToString();
                                    aP.UDF4 = dr["goods_udf4"].ToString();
                                    aP.UDF5 = dr["goods_udf5"].ToString();
                                }

                                if (dr["goods_remark"] is System.DBNull)
                                {
                                    aP.Remark = "";
                                }
                                else
                                {
                                    aP.Remark = dr["goods_remark"].ToString();
                                }

                                aP.UnitID = dr["unit_id"].ToString();
                                aP.UnitName = dr["unit_name"].ToString();

                                aP.SmallUnitID = dr["small_unit_id"].ToString();
                                aP.SmallUnitName = dr["small_unit_name"].ToString();

                                // With double units off the row is in the small unit. With them
                                // on, the row is in the big unit only when the order line's unit
                                // id equals the goods' big unit id; any other unit counts as
                                // small.
                                aP.EnabledDoubleUnits = int.Parse(dr["enabled_double_units"].ToString());
                                if (int.Parse(dr["enabled_double_units"].ToString()) == 0)
                                {
                                    aP.IsSmallUnit = true;
                                }
                                else {                                   
                                    aP.BigUnitID = dr["big_unit_id"].ToString();
                                    aP.BigUnitName = dr["big_unit_name"].ToString();
                                    // The conversion rate is rounded to the system's rate
                                    // decimals; UpdateInventory later uses it to show stock in big
                                    // units.
                                    aP.ConversionRate = gFun.MyRound(decimal.Parse(dr["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);

                                    //订单单位，小单位 = 订单单位大单位的时候 使用小单位
                                    if (aP.UnitID.Equals(dr["big_unit_id"].ToString()))
                                    {
                                        aP.IsSmallUnit = false;
                                    }
                                    else
                                    {
                                        aP.IsSmallUnit = true;
                                    }                                    
                                    
                                }

                                aP.PurchasePrice = gFun.MyRound(decimal.Parse(dr["purchase_price"].ToString()), gVar.SysPara.PriceDP);

                                //存按大单位的采购价
                                if (!aP.IsSmallUnit) {
                                    // Only rows ordered in the big unit keep the big-unit purchase
                                    // price, which is then rounded to price decimals.
                                    aP.PurchasePriceBigUnit = gFun.MyRound(decimal.Parse(dr["purchase_price_big_unit"].ToString()), gVar.SysPara.PriceDP);
                                }

                                aP.OrderQty = gFun.MyRound(decimal.Parse(dr["order_qty"].ToString()), gVar.SysPara.QtyDP);
                                aP.PurchasedQty = gFun.MyRound(decimal.Parse(dr["purchased_qty"].ToString()), gVar.SysPara.QtyDP);
                                aP.UseInventoryQTY = gFun.MyRound(decimal.Parse(dr["use_inventory_qty"].ToString()), gVar.SysPara.QtyDP);

                                //默认当前可采购数=订单数-采购数-库存占用量
                                aP.UnpurchasedQty = gFun.MyRound(aP.OrderQty - aP.UseInventoryQTY - aP.PurchasedQty, gVar.SysPara.QtyDP);
                                aP.ThisTimePurchaseQTY = aP.UnpurchasedQty.ToString();

                                //采购状态 =已经采购过来，全部采购了 =未采购过来
                                //already purchased
                                if (aP.PurchasedQty == (decimal)0)
                                {
                                    aP.PurchaseStatusID = 0;
                                    aP.PurchaseStatusNote = gFun.ReadTextFromLanguage("10577");//未采购
                                    aP.StatusColor = "Red";                                    
                                }
                                else if (aP.UnpurchasedQty <= (decimal)0)
                                {
                                    aP.PurchaseStatusID = 3;
                                    aP.PurchaseStatusNote = gFun.ReadTextFromLanguage("10579");//已完成
                                    aP.StatusColor = "Green"; 
                                }

                                else
                                {
                                    aP.PurchaseStatusID = 1;
                                    aP.PurchaseStatusNote = gFun.ReadTextFromLanguage("10578");//采购中
                                    aP.StatusColor = "Blue"; 
                                }

                                // New rows follow the select-all box so a fresh search keeps the
                                // user's select-all choice.
                                if ((bool)this.chkSelectAll.IsChecked)
                                {
                                    aP.IsChecked = true;
                                }
                                else
                                {
                                    aP.IsChecked = false;
                                }

                                aP.SONo = dr["so_voucher_no"].ToString();
                                // The ship date is parsed from its text form and throws if the
                                // value is empty or null; the catch reports it and the grid stays
                                // unbound.
                                aP.ShipDate = DateTime.Parse(dr["ship_date"].ToString());
                                aP.CustomerName = dr["customer_name"].ToString();

                                mcol.Add(aP);

                                intI = intI + 1;
                            }
                        }
                    }
                }

                //inventory
                this.UpdateInventory();

                // The results area is shown even when the query returned no rows.
                this.SetVisible(true);

                this.grd.ItemsSource = mcol;
                this.txtTotalRecords.Text = mcol.Count.ToString();

                this.UpdateTotalSelected();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds mcolChose from the checked rows of mcol. The first checked row whose quantity
        /// is empty or not a decimal shows a message naming its goods code or serial number, and
        /// the method returns false. It also returns false when nothing is checked or an exception
        /// occurs, so the caller can stop on any false.
        /// </summary>
        private bool GetChoseItem()
        {
            int intI;

            bool blnReturn = false;
            try
            {               
                this.mcolChose.Clear();
                for (intI = 0; intI < mcol.Count; intI++)
                {
                    if (mcol[intI].IsChecked)
                    {
                        //选择数量
                        if (mcol[intI].ThisTimePurchaseQTY == null || mcol[intI].ThisTimePurchaseQTY.Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30232") + "\n" + gFun.ReadTextFromLanguage("30213") + mcol[intI].GoodsCode);//数量无效
                            return false;
                           
                        }

                        if (!gFun.IsDecimal(mcol[intI].ThisTimePurchaseQTY))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + mcol[intI].SN);//必须是数字
                            return false;
                        }

                        seltalor.Util.PurchaseToSOClass aPOClass = mcol[intI];
                        //add chosen available items
                        mcolChose.Add(aPOClass);
                    }
                }

                if (mcolChose.Count > 0) {
                    blnReturn = true;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnReturn;
        }

        /// <summary>
        /// Counts checked rows and writes the total to the screen; the per-row check box handlers
        /// and every search call it.
        /// </summary>
        private void UpdateTotalSelected()
        {
            int intI;
            int iCount = 0;
            try
            {
                //全选变化的时候，改变选择数量
                for (intI = 0; intI < mcol.Count; intI++)
                {
                    if (mcol[intI].IsChecked)
                    {
                        iCount = iCount + 1;
                    }
                }

                this.txtTotalSelected.Text = iCount.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets every row's check state and writes the count directly: the row count when
        /// selecting, zero when clearing.
        /// </summary>
        private void SelectAll(bool blnSelectAll)
        {
            int intI;
            int iCount = 0;
            try
            {                
                //全选变化的时候，改变选择数量
                for (intI = 0; intI < mcol.Count; intI++)
                {
                    if (blnSelectAll)
                    {
                        iCount = iCount + 1;
                        mcol[intI].IsChecked = true;
                    }
                    else
                    {
                        mcol[intI].IsChecked = false;
                    }

                }

                this.txtTotalSelected.Text = iCount.ToString();

                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }            

        }

        /// <summary>
        /// Looks up current stock for every goods id in mcol in one call, then writes each row's
        /// Inventory text. Rows ordered in the small unit show the plain quantity; big-unit rows
        /// show it converted with their conversion rate. It also decides whether each row's
        /// use-inventory button is shown.
        /// </summary>
        private async void UpdateInventory()
        {
            int intI, intJ, intGoodsID, intGoodsIDOfInventory;
            decimal decTemp;
            try
            {
                if (mcol.Count <= 0) {
                    return;
                }

                //获取商品库存，出出采购订单中所有商品的库存数
                string tempGoodsID = string.Join(",", this.mcol.Select(x => x.GoodsID));//一维数组转换成字符串
                tempGoodsID = "(" + tempGoodsID + ")";
                DataTable dtInventory = await InventoryClass.GetInventoryQtyInBaseUnit(null, tempGoodsID, null, null, null, null, null, null, "1", null, null);

                for (intI = 0; intI < mcol.Count; intI++)
                {
                    intGoodsID = int.Parse(mcol[intI].GoodsID);

                    // Linear scan of the stock table for each row, stopping at the first matching
                    // goods id; a row with no match keeps whatever Inventory value it already had.
                    for (intJ = 0; intJ < dtInventory.Rows.Count; intJ++)
                    {
                        intGoodsIDOfInventory = int.Parse(dtInventory.Rows[intJ]["goods_id"].ToString());
                        if (intGoodsID == intGoodsIDOfInventory)
                        {
                            decTemp = decimal.Parse(dtInventory.Rows[intJ]["inventory_qty_su"].ToString());//当前库存按小单位
                            //小单位不用转换
                            if (mcol[intI].IsSmallUnit)
                            {
                                mcol[intI].Inventory = gFun.Thousands(decTemp, gVar.SysPara.QtyDP);
                            }
                            else //换算成大单位
                            {
                                mcol[intI].Inventory = InventoryClass.ConvertToLargeUnit(decTemp, mcol[intI].ConversionRate, mcol[intI].SmallUnitName, mcol[intI].BigUnitName);
                            }

                            break;
                        }
                    }


                    // Hidden by default. Users with edit or admin rights see it when Inventory is
                    // a decimal above zero, or whenever gFun.IsDecimal rejects the Inventory text,
                    // as can happen with the converted big-unit form.
                    mcol[intI].VisibleOfBtnUseInventory = 0;
                    if (gVar.gUser.PurchaseAdviserEdit == 1 || gVar.gUser.IsAdmin == 1)
                    {
                        if (gFun.IsDecimal(mcol[intI].Inventory))
                        {

                            if (decimal.Parse(mcol[intI].Inventory) > decimal.Zero)
                            {
                                mcol[intI].VisibleOfBtnUseInventory = 1;

                            }

                        }
                        else
                        {
                            mcol[intI].VisibleOfBtnUseInventory = 1;
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Opens another tab for the item in the clicked image's Tag, passing the current ship-date
        /// range as formatted text. Either date is null when its picker is empty.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strDateFrom = null;
            string strDateTo = null;

            if (this.dateShipFrom.SelectedDate != null)
            {
                strDateFrom = gFun.FormatDate((DateTime)this.dateShipFrom.SelectedDate);
            }


            if (this.dateShipTo.SelectedDate != null)
            {
                strDateTo = gFun.FormatDate((DateTime)this.dateShipTo.SelectedDate);
            }

            try {
                string strTemp = (sender as System.Windows.Controls.Image).Tag.ToString();
            
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 12, -1, strTemp, strDateFrom, strDateTo, null, null, null);
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Return in the keyword box runs the search, the same as clicking the button.
            if (e.Key == Key.Return) //这里是回车键
            {
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Each row check box recounts the whole list instead of adjusting the total by one.
        /// </summary>
        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            this.UpdateTotalSelected();
        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            this.UpdateTotalSelected();
        }

        /// <summary>
        /// Checking select-all marks every loaded row and sets the count; unchecking clears them
        /// all and sets it to zero.
        /// </summary>
        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SelectAll(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SelectAll(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtThisTimePurchaseQTY_KeyDown(object sender, KeyEventArgs e)
        {
            // Setting Handled to the helper's result blocks keys that would make the text an
            // invalid decimal for the system's quantity decimals.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, false);
        }

        private void txtThisTimePurchaseQTY_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Finds the row whose SN equals the button's Tag and opens the modal occupied-quantity
        /// dialog on it, passing the whole list and the row index. If no row matches, a localized
        /// message is shown instead.
        /// </summary>
        private void btnUseInventoryQty_Click(object sender, RoutedEventArgs e)
        {
            int intIndex=-1;

            try
            {
                string strSN = (sender as System.Windows.Controls.Button).Tag.ToString();

                int intI = 0;
                for (intI = 0; intI < mcol.Count; intI++)
                {
                    if (strSN.Equals(mcol[intI].SN))
                    {
                        intIndex = intI;
                        break;
                    }
                }

                if (intIndex == -1) {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30222"));
                    return;
                }

                //调用窗口
                ModifyOccupiedQty w1 = new ModifyOccupiedQty();
                w1.Owner = (MainWindow)Window.GetWindow(this);//定义对话框的父窗口
                w1.InitAsync(mcol, intIndex);
                w1.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same lookup and dialog as the use-inventory button, started from the edit image in the
        /// row.
        /// </summary>
        private void imgEditUseInventoryQty_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int intIndex = -1;
            try
            {
                string strSN = (sender as System.Windows.Controls.Image).Tag.ToString();

                int intI = 0;
                for (intI = 0; intI < mcol.Count; intI++)
                {
                    if (strSN.Equals(mcol[intI].SN))
                    {
                        intIndex = intI;
                        break;
                    }
                }

                if (intIndex == -1) {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30222"));
                    return;
                }
                
                //调用窗口
                ModifyOccupiedQty w1 = new ModifyOccupiedQty();
                w1.Owner = (MainWindow)Window.GetWindow(this);//定义对话框的父窗口
                w1.InitAsync(mcol, intIndex);
                w1.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Selects the whole quantity on focus so typing replaces it.
        /// </summary>
        private void txtThisTimePurchaseQTY_GotFocus(object sender, RoutedEventArgs e)
        {
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Opens the drop-down on the first typed character so the filtered supplier list is
        /// visible while the user types.
        /// </summary>
        private void cboSupplier_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!(sender as ComboBox).IsDropDownOpen)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }
    }
}
