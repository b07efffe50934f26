/*
 * Builds a per-goods sales quantity and amount report. A search reads the date pickers, keyword
 * box, category picker, warehouse and customer combo boxes and turns them into one MySQL query
 * that groups Invoice and Return stock movements by goods. The result is cached in mDataTable, and
 * its quantities and amounts are totalled into the footer text boxes. ShowCurPage cuts pages out
 * of that cached table, so page buttons and page-size changes never query again, while export
 * sends the whole table. InitAsync must run first: it sets the page size, column visibility,
 * default dates and warehouse, creates the progress-bar delegate, applies the export permission
 * and fires the first search. Customers are loaded into the combo box lazily, on its first key-up
 * or mouse-down, as the global reload flags require.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Windows.Threading;
using seltalor;
using seltalor.Util;
using seltalor.GoodsFolder;
using MySqlConnector;

namespace seltalor.Sale
{
    /// <summary>
    ///销售数量统计
    /// </summary>
    public partial class SalesVolume : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Local customer list bound to cboCustomer. LoadCustomers copies it from the global
        /// collection, and the key-up and mouse-down handlers search it.
        /// </summary>
        ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();
        /// <summary>
        /// 1-based current page. Each search and each page-size change resets it to 1, and
        /// grd_LoadingRow also reads it to number rows across pages.
        /// </summary>
        int mintCurPage = 1;
        /// <summary>
        /// The default of 10 holds only until InitCtrls reads the saved page size, whose own
        /// default is "20".
        /// </summary>
        int mintPageSize = 10;
        /// <summary>
        /// Recomputed from mintTotal and mintPageSize on every ShowCurPage call, and never below 1.
        /// </summary>
        int mintTotalPage;
        /// <summary>
        /// Row count of the last query result. It drives the page count and whether the grid gets
        /// any data at all.
        /// </summary>
        int mintTotal;

        /// <summary>
        /// Positions in grd.Columns. They must match the order of the grid's declared columns, or
        /// InitCtrls hides or shows the wrong ones.
        /// </summary>
        const int INDEX_OP = 0;
        const int INDEX_BARCODE = 2;
        const int INDEX_BRAND = 3;
        const int INDEX_MODEL = 5;
        const int INDEX_SPEC = 6;
        const int INDEX_QTY_LU = 9;
        const int INDEX_CONVERSATION_RATE = 10;
        const int INDEX_UDF1 = 13;

        /// <summary>
        /// Last key-up event from the customer box. cboCustomer_PreviewMouseLeftButtonDown replays
        /// it once to filter the list by text typed earlier, then clears it.
        /// </summary>
        private System.Windows.Input.KeyEventArgs mLastKeyEventSearch;
        /// <summary>
        /// Full result of the last query. Every page is cut from it, and export writes all of it.
        /// It is null until a search has returned.
        /// </summary>
        DataTable mDataTable;
        /// <summary>
        /// Stays true until Loaded fires. While it is true, page-size selection changes are
        /// ignored, so they neither redraw the grid nor overwrite the saved page size.
        /// </summary>
        bool mblnIsFirstTimeLoading = true;

        public SalesVolume()
        {
            this.InitializeComponent();
        }

       /// <summary>
       /// The order matters. InitCtrls must set mintPageSize and the default filters before the
       /// search it triggers, and the grid stays hidden until ShowCurPage has data to show. Raising
       /// Click runs the async void btnSearch_Click, which returns at its first await, so this
       /// method does not wait for the query to finish.
       /// </summary>
       public async Task InitAsync()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                await InitCtrls();

                Permission();

                SetVisible(false);
                btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Forces a reload of customers from the database, whatever the global reload flags say,
        /// and shows the wait cursor meanwhile.
        /// </summary>
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            await LoadCustomers(true, true);                                                //强制重新加载客户
        }

        /// <summary>
        /// Grid and bottom panel are always shown or hidden together. A search hides them while it
        /// loads so an old page is never shown beside new totals, and ShowCurPage shows them again.
        /// </summary>
        private void SetVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    this.grd.Visibility = System.Windows.Visibility.Visible;
                    this.spBottom.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.grd.Visibility = System.Windows.Visibility.Collapsed;
                    this.spBottom.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Changing the page size only re-pages the cached mDataTable and runs no new query. The
        /// page goes back to 1 because the old page number could exceed the new page count: for
        /// example, page 5 of 45 rows at size 10 does not exist at size 20. The choice is saved
        /// under PAGE_SIZE so that InitCtrls restores it, and an empty selection falls back to 10.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnIsFirstTimeLoading == false)
            {
                mintCurPage = 1;
                if (cboPageSize.SelectedValue == null)
                    mintPageSize = 10;
                else
                {
                    mintPageSize = int.Parse((cboPageSize.SelectedValue.ToString()));
                    if (cboPageSize.SelectedValue != null)
                        sysFun.WriteIniByMsgIDAndUser(50, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                }

                ShowCurPage(mintCurPage);
            }
        }

        private async void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnNeedReloadCS = false;
            try
            {
                // Every key is recorded before any branch is taken. Because it is Return, a Return
                // that ran the search is never replayed by the mouse-down handler.
                mLastKeyEventSearch = e;

                if (e.Key == Key.Return)
                {
                    // On Return, the search runs at once only when the typed text matches an entry
                    // and a value is selected. Otherwise the list is loaded if needed and searched
                    // with this event. For any other key, non-empty text does nothing here, and
                    // empty text triggers the load-and-search path.
                    bool blnIsMatched = sysFun.cboCSTextMatch(sender, mcolCustomers);

                    if ((sender as System.Windows.Controls.ComboBox).SelectedValue == null || blnIsMatched == false)
                        blnNeedReloadCS = true;
                    else if (blnIsMatched)
                    {
                        btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        return;
                    }
                }
                else if ((sender as System.Windows.Controls.ComboBox).Text.Trim().Length > 0)
                    blnNeedReloadCS = false;
                else
                    blnNeedReloadCS = true;

                if (blnNeedReloadCS == true)
                {
                    // Customers are loaded only when the local list is empty. The search is passed
                    // the event only if the load produced entries, so an empty customer table is
                    // never searched.
                    if (mcolCustomers.Count == 0)
                        await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                    if (mcolCustomers.Count > 0)
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolCustomers);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Fills the global customer collection from the database, then copies it into
        /// mcolCustomers and binds it to cboCustomer. Clearing NeedRefreshCustomer_SalesQtyReport
        /// keeps the mouse-down handler from reloading again until the flag is set elsewhere. If
        /// the load returns false, the local list and the flag stay as they were. The cursor is
        /// reset only when this call set it.
        /// </summary>
        private async Task LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                    Mouse.OverrideCursor = Cursors.Wait;
                //读取客户档案（只读取ID和Name字段）
                if (await sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    sysFun.CopyCSFromGlobal(cboCustomer, ref mcolCustomers, true, false, false, true);
                    gVar.NeedRefreshCustomer_SalesQtyReport = false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnShowWaitCursors)
                    Mouse.OverrideCursor = null;
            }
        }

        private async void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A reload happens when either the global or the local list is empty, or when
                // either refresh flag is set. It passes the combo reload flag on so that a stale
                // cache is read again from the database.
                if (gVar.gcolCustomers.Count == 0 || mcolCustomers.Count == 0 || gVar.NeedRefreshCustomer_SalesQtyReport || gVar.NeedReloadCustomerComboBox)
                    await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);

                // The list is rebound when nothing is bound, or when the combo shows no items and
                // no text. This keeps a list filtered by typing from being replaced while the user
                // still has text in the box.
                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                    cboCustomer.ItemsSource = mcolCustomers;
                // Replays the last non-Return key search only while nothing is selected. Clearing
                // it afterwards makes the replay happen once per typed search.
                if (cboCustomer.SelectedValue == null && mLastKeyEventSearch != null && mLastKeyEventSearch.Key != Key.Return)
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolCustomers);
                    mLastKeyEventSearch = null;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the export button only when SalesQtyExport or IsAdmin equals 1. Any other value
        /// hides it.
        /// </summary>
        private void Permission()
        {
            try        
            {
                if (gVar.gUser.SalesQtyExport == 1 || gVar.gUser.IsAdmin == 1)
                    this.btnExport.Visibility = System.Windows.Visibility.Visible;           //导出按钮
                else
                    this.btnExport.Visibility = System.Windows.Visibility.Collapsed;         //导出按钮
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The database is asked whether customers changed only when the reload flag is not already
        /// true, so a reload requested elsewhere is not cleared by a false answer here. Any
        /// exception stops the rest of the setup and is shown in a message box.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {
                //查询客户最后修改时间
                if (gVar.NeedReloadCustomerComboBox == false)
                    gVar.NeedReloadCustomerComboBox = await sysFun.NeedReloadCS(true); 

                #region Grid表头
                //每页多少行绑定
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(50, "PAGE_SIZE", "20"), 500);
                // SelectedValue is read right after cboLoadPaging fills the list. If no entry is
                // selected, this throws and the rest of InitCtrls is skipped.
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());

                // This report never uses the op column, whatever the grid declares for it.
                this.grd.Columns[INDEX_OP].Visibility = Visibility.Collapsed;                //op编辑新增删除
                sysFun.SetVisibleGridForItemBase(this.grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);
                // Big-unit quantity and conversion-rate columns are shown only with dual units.
                // This matches LoadDataFromDB, which fills total_qty_big_unit and
                // conversion_rate_text only in that mode.
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    //显示大小单位
                    this.grd.Columns[INDEX_QTY_LU].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_CONVERSATION_RATE].Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Columns[INDEX_QTY_LU].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_CONVERSATION_RATE].Visibility = Visibility.Collapsed;
                }
                sysFun.InitGridUdf(grd, INDEX_UDF1);

                // Moves the start date back to day 1 of the month. On the 17th, for example,
                // AddDays(1 - 17) = AddDays(-16) lands on the 1st.
                dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);             //把日期设置为当月第一天
                dateTo.SelectedDate = DateTime.Now;
                #endregion

                #region combobox
                WarehouseUtil.cboLoadWarehousesWithTextAll(cboWarehouse, 0);                                            //加载仓库
                // Restores the warehouse saved by the last successful query. If the saved id, or
                // the default, is not in the list, SelectedValue stays null and the first entry is
                // taken.
                cboWarehouse.SelectedValue = sysFun.ReadIniByMsgIDAndUser(50, "DEF_WAREHOUSE_ID_CBO", "-1");
                if (cboWarehouse.SelectedValue == null)//如果为空，说明配置文件里的仓库已经失效了
                    cboWarehouse.SelectedIndex = 0;

                #endregion combobox
                // The delegate field is static, so all instances share it. Each InitCtrls call
                // rebinds it to this instance's progress bar, and ShowProgressBar on any instance
                // then updates that bar.
                mDelegateProgressBar = new UpdateProgressBarDelegate(this.progressBar.SetValue);
                this.progressBar.Visibility = Visibility.Collapsed;
                ShowProgressBar(0);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        //进度条委托
        private static UpdateProgressBarDelegate mDelegateProgressBar;
        //委托的方法主体
        public void ShowProgressBar(double dblProgress)
        {
            //更新主线程
            this.Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background, new object[] { ProgressBar.ValueProperty, dblProgress });
        }

        /// <summary>
        /// Showing the bar resets it to 0 so each run starts empty. Hiding it leaves the value as
        /// it was.
        /// </summary>
        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible)
            {
                this.progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);
            }
            else
                this.progressBar.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Page count is a ceiling division. With 45 rows at size 20, 45 / 20 = 2 with a remainder
        /// of 5, which gives 3 pages. Zero rows give 0 pages, which is raised to 1 so the label
        /// reads "1 / 1". The requested page is clamped into 1..mintTotalPage only in the local
        /// parameter, not in mintCurPage.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                mintTotalPage = mintTotal / mintPageSize;
                if (mintTotal % mintPageSize > 0)
                    mintTotalPage++;
                if (mintTotalPage <= 0)
                    mintTotalPage = 1;

                if (intCurPage < 1)
                    intCurPage = 1;
                else if (intCurPage > mintTotalPage)
                    intCurPage = mintTotalPage;

                this.txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();
                // Buttons are Hidden rather than Collapsed, so they keep their space in the
                // layout. With a single page all four disappear. On the first page only next and
                // last show, and on the last page only first and previous.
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

                // The start row is the zero-based offset of the page. Page 3 at size 20 starts at
                // row 40, and with 45 rows that page holds rows 40 to 44.
                int intStartRecordNo = mintPageSize * (intCurPage - 1);
                if (intStartRecordNo < 0)
                    intStartRecordNo = 0;
                int intEndRecordNo = intStartRecordNo + mintPageSize - 1;
                if (intEndRecordNo > mDataTable.Rows.Count - 1)
                    intEndRecordNo = mDataTable.Rows.Count - 1;

                //datable的分页
                if (mintTotal > 0)
                    grd.ItemsSource = gFun.DataTablePaging(mDataTable, intStartRecordNo, mintPageSize).DefaultView;   //大数据量分页，g_intPageSize一页记录
                else
                    grd.ItemsSource = null;

                // Grid and footer are shown even for an empty result, so a search with no matches
                // still shows zero totals and "1 / 1".
                SetVisible(true);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        //进度条委托
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);


        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to the page count computed by the last ShowCurPage call.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // On page 1 this does nothing and does not redraw.
            if (mintCurPage > 1)
            {
                mintCurPage--;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
                mintCurPage = 1;
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On the last page the value is kept and the grid is not redrawn.
            if (mintCurPage >= mintTotalPage)
                mintCurPage = mintTotalPage;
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
                // The button is disabled for the whole query, so a second click cannot start a
                // query that overlaps this one and replaces mDataTable. The page is reset because
                // the new result may have fewer pages.
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                mintCurPage = 1;
                SetVisible(false);

                // LoadDataFromDB catches its own exceptions. ShowCurPage therefore still runs
                // after a failed query and shows whatever mDataTable held before.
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
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Exports the whole cached table, not just the current page. The header values are read
        /// from the controls at export time: formatted dates, the customer name only when a
        /// customer is selected and the text is non-empty, and the warehouse text or the
        /// all-warehouses label when nothing is selected. The progress bar is hidden only when the
        /// export helper returns true.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDateFrom = null;
            string strDateTo = null;
            string strCSName = null;
            try
            {
                if (mDataTable.Rows.Count <= 0)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30022"));    //该报表无记录可导出
                    return;
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                progressBar.Visibility = System.Windows.Visibility.Visible;
                ShowProgressBar(0);

                if (dateFrom.SelectedDate.HasValue)
                    strDateFrom = gFun.FormatDate(dateFrom.SelectedDate.Value);
                if (dateTo.SelectedDate.HasValue)
                    strDateTo = gFun.FormatDate(dateTo.SelectedDate.Value);

                if (cboCustomer.SelectedValue != null && cboCustomer.Text.Trim().Length > 0)
                    strCSName = cboCustomer.Text.Trim();

                string strWarehouseName;
                if (cboWarehouse.SelectedValue == null)
                    strWarehouseName = gFun.ReadTextFromLanguage("10061");   //全部仓库
                else
                    strWarehouseName = cboWarehouse.Text;
                // The currency symbol is put in front of the formatted total, for example "$" and
                // "1,234.50" give "$1,234.50".
                string strTotalAmount = txtSymbolTotalAmount.Text + txtTotalAmount.Text;
                if (ExcelHelper.ExportSalesVolume(this, this.mDataTable, strDateFrom, strDateTo, txtCurrencyCodeTotal.Text, txtTotalQty.Text, strTotalAmount, strCSName, strWarehouseName))
                    this.progressBar.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Forwards to the window hosting this control. The cast requires that host to be a
        /// MainWindow.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int msgId)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, msgId);
        }

        /// <summary>
        /// Closes the shared small tooltip when the pointer leaves the grid, so it does not stay
        /// open over other content.
        /// </summary>
        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Builds one SELECT over stock_io joined to goods and grouped by goods_id. It is
        /// restricted to this owner and to the Invoice and Return voucher types, so both kinds net
        /// out inside each goods group. Warehouse 0 and an empty customer text add no filter. After
        /// the query, the rows are processed in C# to fill the big-unit text and the footer totals.
        /// </summary>
        private async Task LoadDataFromDB()
        {
            try
            {
                //销售数量汇总查询
                string strSQL = "SELECT distinct stock_io.goods_id" +                 //销售数量汇总查询sql
                   ",goods.unit_conversion_rate "
                    + ",FORMAT(-sum(stock_io.qty_small_unit)," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_qty_small_unit"        //小单位总数量
                    + ",round(-sum(stock_io.qty_small_unit)," + gVar.SysPara.QtyDP.ToString() + ") as total_qty_su_number";                                       //小单位总数量
                // Each row's amount is multiplied by its own ex_rate before summing, so the total
                // is in the primary currency. This matches the constant currency columns added
                // below. The taxed or untaxed amount is chosen by the system setting.
                if (gVar.SysPara.EnabledSalesTaxedPrice)//销售使用含税单价
                    strSQL = strSQL + " ,FORMAT(sum(stock_io.taxed_amount*stock_io.ex_rate)," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_amount";//总金额
                else
                    strSQL = strSQL + " ,FORMAT(sum(stock_io.amount*stock_io.ex_rate)," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_amount";//总金额
                // total_qty_big_unit starts as an empty CHAR(50) placeholder that the loop below
                // fills with converted text. conversion_rate_text concatenates with an empty
                // separator, giving for example "1Box=12.00Pcs", and it is null for goods without
                // dual units.
                if (gVar.SysPara.EnabledDoubleUnits)//启用大小单位
                {
                    strSQL = strSQL + ",if(goods.enabled_double_units=1,1,0) as  is_dual_units_item,tblbig_unit.unit_name as big_unit_name,CAST('' AS CHAR(50)) as total_qty_big_unit";
                    strSQL = strSQL + ",if(enabled_double_units=0,null,CONCAT_WS('','1',tblbig_unit.unit_name,'=', FORMAT(unit_conversion_rate," + gVar.SysPara.ConversationRateDP.ToString() + "," + gFun.GetMySQLLocale() + "),tblsmallunit.unit_name)) as conversion_rate_text";
                }
                else
                    strSQL = strSQL + " ,0 as  is_dual_units_item,CAST('' AS CHAR(50)) as conversion_rate_text,CAST('' AS CHAR(50)) as big_unit_name";

                // The currency columns are the same quoted constants on every row, so each row
                // carries the primary currency's code and symbol.
                strSQL = strSQL + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";    //本位币符号
                strSQL = strSQL + ",1 as ex_rate_new ";                     //本位币汇率
                strSQL = strSQL + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";    //本位币代码
                strSQL = strSQL + "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";    //本位币代码和符号

                //增加基本信息标题行
                strSQL = strSQL + " ,goods.goods_code,goods.barcode,brand.brand_name,goods.goods_name";    //加载所选商品，商品基本代码
                strSQL = strSQL + " ,goods_category.category_name," +
                    "goods.model,goods.spec" +
                    ",goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5";             //加载所选商品细节
                strSQL = strSQL + ", tblsmallunit.unit_name as small_unit_name";
                // The inner join keeps only goods that have stock movements. The left joins keep
                // goods that lack a brand, category, unit or sb record, and sb is joined only to
                // filter by customer.
                strSQL = strSQL + "  from goods " +
                    " inner join stock_io on goods.goods_id=stock_io.goods_id " +
                    " left join brand on brand.brand_id=goods.brand_id" +
                    " left join goods_category on goods.category_id = goods_category.category_id" +
                    " left join unit as tblsmallunit on tblsmallunit.unit_id=goods.small_unit_id" +
                    " left join sb on sb.sbid=stock_io.voucher_id ";
                // The big-unit join is added only in dual-unit mode, the only mode whose select
                // list refers to tblbig_unit.
                if (gVar.SysPara.EnabledDoubleUnits)
                    strSQL = strSQL + " left join unit as tblbig_unit on goods.big_unit_id=tblbig_unit.unit_id ";     //启用大小单位

                //根据条件判断where条件
                string strWhere = " where stock_io.owner_id=" + gVar.gstrOwnerID + " and  (stock_io.voucher_type_id=" + ((int)gVar.VoucherType.Invoice).ToString()
                    + " or stock_io.voucher_type_id=" + ((int)gVar.VoucherType.Return).ToString() + ")";
                if (dateFrom.SelectedDate.HasValue)
                    strWhere = strWhere + " and stock_io.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(dateFrom.SelectedDate.Value));
                if (dateTo.SelectedDate.HasValue)
                    strWhere = strWhere + " and stock_io.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(dateTo.SelectedDate.Value, true));

                // The keyword is lowercased and matched with LIKE against name, brand, code,
                // barcode, model, spec and remark. All these alternatives sit in one parenthesised
                // group, so the date, category, warehouse and customer conditions still apply to
                // every match.
                string strKeywords = txtKeywords.Text.Trim().ToLower();
                if (strKeywords.Length > 0)
                {
                    strWhere = strWhere + " and (goods.goods_name like " + gFun.SqlLike(strKeywords)
                        + " or brand.brand_name like " + gFun.SqlLike(strKeywords)
                        + " or goods.goods_code like " + gFun.SqlLike(strKeywords)
                        + " or goods.barcode like " + gFun.SqlLike(strKeywords)
                        + " or goods.model like " + gFun.SqlLike(strKeywords)
                         + " or goods.spec like " + gFun.SqlLike(strKeywords)
                    + " or goods.remark like " + gFun.SqlLike(strKeywords);
                    // When GS1 parsing is enabled and the keyword parses as a GS1 code, its GTIN
                    // is also matched against the barcode. The closing parenthesis is appended
                    // after this, so that match stays inside the OR group.
                    if (gVar.SysPara.enabledGs1DatabarExpandedComposite)
                    {
                        GS1Class GS1Goods = sysFun.ParseGS1(strKeywords);
                        if (GS1Goods != null)                           //如果是匹配GS128条码
                            strWhere = strWhere + " or goods.barcode like " + gFun.SqlLike(GS1Goods.GTIN);        //在系统中匹配商品预设条码
                    }
                    strWhere = strWhere + ")";
                }

                //根据选定类别查询
                if (mstrCurCategoryID != null && mintCurCategoryLevel > 0)
                {
                    string strAllCategoryID = await GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurCategoryLevel);
                    if (strAllCategoryID.Length > 0)
                        strWhere = strWhere + " and goods.category_id in " + strAllCategoryID;  //把所选类别ID下级也加入查询
                }


                //仓库
                if (cboWarehouse.SelectedValue != null && int.Parse(cboWarehouse.SelectedValue.ToString()) != 0)
                    strWhere = strWhere + " and stock_io.warehouse_id=" + cboWarehouse.SelectedValue.ToString();
                //客户
                if (cboCustomer.SelectedValue != null && cboCustomer.Text.Trim().Length > 0)
                    strWhere = strWhere + " and sb.customer_id=" + cboCustomer.SelectedValue.ToString();

                if (strWhere.Length > 0)
                    strSQL = strSQL + strWhere;

                //分组与排序
                strSQL = strSQL + " group by stock_io.goods_id ";
                // Sorting uses the numeric column, because sorting the formatted text would order
                // "9" above "10". Ties are ordered by goods code.
                strSQL = strSQL + " order by total_qty_su_number desc,goods.goods_code asc";

                // Replaces the cached table, which all later paging and export read.
                mDataTable = await MySqlUtil.GetDataTableAsync(strSQL);

                //赋值
                mintTotal = mDataTable.Rows.Count;
                txtTotalRecords.Text = mintTotal.ToString();

                decimal dclTotalQtySU = 0, dclQtySU, dclAmountTmp;
                decimal dclTotalAmount = 0, dclConversationRate;
                string strBigUnitName, strSmallUnitName;
                for (int i = 0; i < mDataTable.Rows.Count; i++)
                {
                    // The quantity comes back as locale-formatted text, for example "1,234.500".
                    // decimal.Parse reads it with the current culture, which must format numbers
                    // as the MySQL locale does, and it becomes 1234.5 after rounding to QtyDP.
                    dclQtySU = gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["total_qty_small_unit"].ToString()), gVar.SysPara.QtyDP);
                    dclTotalQtySU += dclQtySU;
                    // The big-unit text is computed only for dual-unit goods in dual-unit mode. It
                    // is written into the placeholder column, so the grid and export show it
                    // without any change to the query.
                    if (gVar.SysPara.EnabledDoubleUnits && int.Parse(mDataTable.Rows[i]["is_dual_units_item"].ToString()) == 1)
                    {
                        dclConversationRate = gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                        strSmallUnitName = mDataTable.Rows[i]["small_unit_name"].ToString();
                        strBigUnitName = mDataTable.Rows[i]["big_unit_name"].ToString();
                        mDataTable.Rows[i]["total_qty_big_unit"] = InventoryClass.ConvertToLargeUnit(dclQtySU, dclConversationRate, strSmallUnitName, strBigUnitName);
                    }

                    // The amount is parsed from its formatted text the same way, rounded to
                    // AmountDP and added to the footer total.
                    dclAmountTmp = gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["total_amount"].ToString()), gVar.SysPara.AmountDP);
                    dclTotalAmount += dclAmountTmp;
                }
                txtCurrencyCodeTotal.Text = gVar.PrimaryCurrency.CurrencyCode;
                txtTotalQty.Text = gFun.Thousands(dclTotalQtySU, gVar.SysPara.QtyDP);
                txtSymbolTotalAmount.Text = gVar.PrimaryCurrency.CurrencySymbol;
                txtTotalAmount.Text = gFun.Thousands(dclTotalAmount, gVar.SysPara.AmountDP);
                // The warehouse is saved only after the query and the totals succeed, because an
                // exception jumps past this line. InitCtrls restores it next time.
                if (cboWarehouse.SelectedValue != null)
                    sysFun.WriteIniByMsgIDAndUser(50, "DEF_WAREHOUSE_ID_CBO", cboWarehouse.SelectedValue.ToString());
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strDateFrom = null;
            string strDateTo = null;
            try
            {
                // The Tag is bound to goods_code in the goods-code column template; the sales
                // detail (53) of that goods is opened, for the customer chosen here if any.
                string strID = (sender as System.Windows.Controls.Image).Tag.ToString();

                if (dateFrom.SelectedDate.HasValue)
                    strDateFrom = gFun.FormatDate(dateFrom.SelectedDate.Value);
                if (dateTo.SelectedDate.HasValue)
                    strDateTo = gFun.FormatDate(dateTo.SelectedDate.Value);

                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 53, -1, cboCustomer.SelectedValue == null ? "" : cboCustomer.SelectedValue.ToString(), strID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the keyword box runs the same search as the button.
            if (e.Key == Key.Return)
                btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        /// <summary>
        /// Numbers rows across pages. On page 3 at size 20, the row at index 2 gets 2 + 1 + 40 =
        /// 43.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)    //打印时，grd每行自然序号显示
        {
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        /// <summary>
        /// From here on, page-size changes take effect and are saved.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            mblnIsFirstTimeLoading = false;
        }

        private void txtCategory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking the category text opens the same category picker as the button.
            // Called on the UI thread, Dispatcher.Invoke runs the action at once.
            txtCategory.Dispatcher.Invoke(new Action(() =>
            {
                btnSelectCategory.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }));
        }

        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Opens the drop-down as soon as the user types, so the filtered customers are
            // visible.
            if ((sender as ComboBox).IsDropDownOpen == false)
                (sender as ComboBox).IsDropDownOpen = true;
        }

        /// <summary>
        /// A level of -1 means no category is picked. LoadDataFromDB filters by category only when
        /// the id is non-null and the level is above 0.
        /// </summary>
        private int mintCurCategoryLevel = -1;
        string mstrCurCategoryID, mstrCurCategoryName;
        private async void btnSelectCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoodsCategoryWindow oWindow = new GoodsCategoryWindow();
                oWindow.Owner = (MainWindow)Window.GetWindow(this);
                await oWindow.InitAsync(360);
                oWindow.ShowDialog();
                // The picker returns its choice through gVar after the modal dialog closes. The
                // three fields are always overwritten from gVar, and the full category path is
                // shown only when a name came back.
                mstrCurCategoryID = gVar.CategoryID;
                mstrCurCategoryName = gVar.CategoryName;
                mintCurCategoryLevel = gVar.CategoryLevel;
                if (mstrCurCategoryName != null)
                {
                    txtCategory.Text = await GoodsClass.GetCategoryFullPath(mstrCurCategoryID, mstrCurCategoryName, mintCurCategoryLevel);
                    txtCategory.Visibility = Visibility.Visible;
                }
                else
                    txtCategory.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);                                                    //复制单元格
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;                                 //切换行时候把商品图片关闭
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void cboGoodsCategory_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
