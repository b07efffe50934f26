/*
 * Shows purchase and purchase-return line items for the current owner as a filtered, paged grid,
 * with quantity totals and, for users who can view cost, amount and tax totals. InitAsync sets up
 * controls and permissions, then raises the search button's click. btnSearch_Click calls
 * LoadDataFromDB, which runs one SQL query, keeps every matching row in mDataTable, and computes
 * totals through ShowSummary and, when the result mixes currencies, SummaryByCurrency. ShowCurPage
 * then shows one page of those rows in memory, and the paging buttons and page-size box only call
 * it again. Selection, double-click and image handlers open the chosen document in a tab of the
 * hosting MainWindow.
 */
using seltalor.Model;
using seltalor.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using MySqlConnector;
using System.Threading.Tasks;


namespace seltalor.Purchase
{
    /// <summary>
    /// PurchaseDetails.xaml 的交互逻辑
    /// </summary>
    public partial class PurchaseDetails : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Zero-based positions in grd.Columns. InitCtrls shows and hides columns by these
        /// positions, so the values must change whenever grid columns are added, removed or
        /// reordered.
        /// </summary>
        private const int INDEX_BARCODE = 7;
        private const int INDEX_BRAND = 8;
        private const int INDEX_MODEL = 10;
        private const int INDEX_SPEC = 11;
        private const int INDEX_CURRENCY = 14;
        private const int INDEX_EX_RATE = 15;
        private const int INDEX_UNIT_PRICE = 16;
        private const int INDEX_AMOUNT = 17;
        private const int INDEX_TAX_RATE = 18;
        private const int INDEX_TAX = 19;
        /// <summary>
        /// Passed to sysFun.InitGridUdf as the position of the first goods user-defined column.
        /// </summary>
        private const int INDEX_UDF1 = 21;
        /// <summary>
        /// InitCtrls hides this column and the expiration column, then shows them again only when
        /// batch numbers are enabled. The expiration column also needs expiration dates enabled.
        /// </summary>
        private const int INDEX_BATCH_NO = 27;
        private const int INDEX_EXPIRATION_DATE = 28;

        /// <summary>
        /// Supplier list bound to cboSupplier. LoadSuppliers fills it from the shared cache. When
        /// it is empty, the next click or supplier lookup loads it.
        /// </summary>
        private ObservableCollection<CSClass> mcolSuppliers = new ObservableCollection<CSClass>();
       
        /// <summary>
        /// One-based current page. The paging buttons keep it between 1 and mintTotalPage. It is
        /// also read by grd_LoadingRow for row numbers and by HasRightModifyVoucher to find the
        /// page's rows.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// Rows per page. InitCtrls sets it from the saved setting and cboPageSize_SelectionChanged
        /// updates it, using 20 when nothing is selected. ShowCurPage divides by it, so it must
        /// never be zero.
        /// </summary>
        private int mintPageSize = 10; 
        /// <summary>
        /// Stays true until the first Loaded event. The page-size and currency-symbol handlers
        /// ignore changes while it is true, so setting the initial values does not save settings or
        /// redraw the grid.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;

        /// <summary>
        /// Last key event seen by cboSupplier_KeyUp. If it was not Return and no supplier is
        /// selected, the next mouse press on the box replays it as a supplier lookup and then
        /// clears it.
        /// </summary>
        KeyEventArgs mLastKeyEventSearch;

        //定义变量
        private DataTable mDataTable;

        /// <summary>
        /// Page count, recomputed on every ShowCurPage call; btnLastPage_Click and
        /// btnNextPage_Click rely on its latest value.
        /// </summary>
        private int mintTotalPage;
        /// <summary>
        /// Number of rows returned by the last query, set in LoadDataFromDB.
        /// </summary>
        private int mintTotal;

        //记录是否多币种
        private bool mblnHasMultiCurrencyInDS = false;

        /// <summary>
        /// piid of the selected grid row, or null when nothing is selected; grd_MouseDoubleClick
        /// does nothing while it is null.
        /// </summary>
        private string mstrSbid;

        //统一 货币情况
        private CurrencyClass moCurrency = new CurrencyClass();

        // 存储 按币种分组的 金额合计数组
        private List<PurchaseSummaryModel> mlstSummaryByCurrency = new List<PurchaseSummaryModel>();

        /// <summary>
        /// 1 when purchase tax is enabled and purchase prices include tax, else 0. It is set at the
        /// start of each LoadDataFromDB and read by ShowSummary, so the totals follow the same
        /// price columns the query picked.
        /// </summary>
        private int mintIsTaxInclusive = 0;

        public PurchaseDetails()
        {
            InitializeComponent();
           
        }

        /// <summary>
        /// Entry point after construction. Given both a supplier ID and a goods code, it binds the
        /// supplier list, fills those filters, clears the keywords, widens the date range and then
        /// searches. If either argument is null, it searches with the default filters. Exceptions
        /// are shown in a message box, not rethrown.
        /// </summary>
        public async Task InitAsync(string strSupplierID = null, string strGoodsCode = null)
        {
            try
            {
                // InitCtrls must run before Permission. Both set the visibility of
                // itemsSummaryByCurrency, and the cost-right decision in Permission has to be
                // applied last.
                await InitCtrls();               
                Permission();                
                // Keeps the grid and footer hidden until ShowCurPage shows a result.
                SetVisible(false);
                if (strSupplierID != null && strGoodsCode != null)
                {
                    // The supplier list must be bound before SelectedValue is set, or there is no
                    // item to select.
                    await SetSuppliertemsSource();
                    this.cboSupplier.SelectedValue = strSupplierID;
                    this.txtGoodsCode.Text = strGoodsCode;
                    this.txtKeywords.Text = null;

                    //避免最近货品没有进货时间，在很久以前，导致明细点查看找不到数据。
                    this.dateFrom.SelectedDate = DateTime.Now.AddYears(-2);
                    // Null removes the upper bound, because LoadDataFromDB adds a date condition
                    // only for a selected date.
                    this.dateTo.SelectedDate = null;
                }
                // Raising Click runs btnSearch_Click synchronously up to its first await. That
                // handler is async void, so InitAsync returns without waiting for the query to
                // finish.
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

        }


        #region UserControl_Loaded
        /// <summary>
        /// Only clears the first-load flag. From then on, page-size and currency-symbol changes are
        /// acted on.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
            {
                mblnIsFirstTimeLoading = false;
            }
        }
        #endregion

        #region mnuitemRefreshCS_Click
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            // Forces a reload of suppliers from the database and shows the wait cursor while it
            // runs.
            await LoadSuppliers(true, true);
        }
        #endregion

        /// <summary>
        /// Shows or collapses the grid and the bottom panel together. Searches collapse them, and
        /// ShowCurPage shows them again.
        /// </summary>
        private void SetVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    grd.Visibility = Visibility.Visible;
                    spBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Visibility = Visibility.Collapsed;
                    spBottom.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Ignored until the first load. Returns to page 1 because the old page may be past the new
        /// page count. Saves a selected size, then shows the new page from rows already in memory,
        /// without a new query.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mblnIsFirstTimeLoading)
            {
                mintCurPage = 1;
                if (cboPageSize.SelectedValue == null)
                {
                    // Fallback when the list has no selection; this value is not saved.
                    mintPageSize = 20;
                }
                else
                {
                    mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                    if (cboPageSize.SelectedValue != null)
                    {
                        sysFun.WriteIniByMsgIDAndUser(122, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                    }
                }
                ShowCurPage(mintCurPage);
            }
        }

        #region SearchOnComboBox

        /// <summary>
        /// Return with text that matches a supplier runs the purchase search at once. Return
        /// without a match, or any key that leaves the text empty, runs the supplier lookup
        /// instead, loading the list first if it is empty. Any other key with text in the box is
        /// only remembered.
        /// </summary>
        private async void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnIsSearch = false;
            try
            {
                // Stored before any branch so that cboSupplier_PreviewMouseLeftButtonDown can
                // replay it.
                mLastKeyEventSearch = e;
                if (e.Key == Key.Return)
                {
                    // Result decides the branch: a match with a selection runs the purchase
                    // search, anything else falls through to the supplier lookup.
                    bool isMatched = sysFun.cboCSTextMatch(sender, mcolSuppliers);

                    if ((sender as ComboBox).SelectedValue == null || !isMatched)
                    {
                        blnIsSearch = true;
                    }
                    else if (isMatched)
                    {
                        btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;
                    }
                }
                else
                {
                    if ((sender as ComboBox).Text.Trim().Length <= 0)
                    {
                        blnIsSearch = true;
                    }
                    else
                    {
                        blnIsSearch = false;
                    }
                }
                if (blnIsSearch)
                {
                    // Loads only when the local list is empty. A stale but non-empty list is
                    // refreshed by the checks in the mouse handler instead.
                    if (mcolSuppliers.Count == 0)
                    {
                        await LoadSuppliers(true, gVar.NeedReloadSupplier);
                    }
                    if (mcolSuppliers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(
                         sender, e, mcolSuppliers);
                    }
                }
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Fills the shared supplier cache, reloading from the database when asked. If that call
        /// returns true, it hands cboSupplier and mcolSuppliers to CopyCSFromGlobal and clears the
        /// refresh flag. The wait cursor is restored in finally, even after an exception.
        /// </summary>
        private async Task LoadSuppliers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                    Mouse.OverrideCursor = Cursors.Wait;

                if (await sysFun.LoadCSToCollectionFromDB(false, blnReloadData))
                {
                    sysFun.CopyCSFromGlobal(cboSupplier, ref mcolSuppliers, false, true, false, true);
                    // Cleared only after LoadCSToCollectionFromDB returns true. If it returns
                    // false, the flag stays set and the next mouse press tries again.
                    gVar.NeedRefreshSupplier_ReceiveItemsDetails = false;
                }
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                if (blnShowWaitCursors)
                    Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Before the drop-down opens, reloads suppliers if the shared or local list is empty or
        /// either reload flag is set. Binds mcolSuppliers when the box has no usable source. If
        /// nothing is selected, replays a remembered non-Return keystroke as a supplier lookup.
        /// </summary>
        private async void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (gVar.gcolSuppliers.Count == 0
                    || mcolSuppliers.Count == 0
                    || gVar.NeedRefreshSupplier_ReceiveItemsDetails
                    || gVar.NeedReloadSupplier)
                {
                    await LoadSuppliers(true, gVar.NeedReloadSupplier);
                }

                // Rebinds only when there is no source, or the box has no items and no text.
                // Existing items or typed text leave the current source in place.
                if (cboSupplier.ItemsSource == null || (this.cboSupplier.Items.Count == 0 && this.cboSupplier.Text.Trim().Length <= 0))
                {
                    cboSupplier.ItemsSource = mcolSuppliers;
                }

                if (cboSupplier.SelectedValue == null)
                {
                    if (mLastKeyEventSearch != null)
                    {
                        if (mLastKeyEventSearch.Key != Key.Return)
                        {
                            sysFun.SearchCustomerSupplierOnComboBox(
                              sender, mLastKeyEventSearch, mcolSuppliers);
                            // Cleared so the same keystroke is replayed only once.
                            mLastKeyEventSearch = null;
                        }
                    }
                }
            }
            catch (System.Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }
        #endregion
        /// <summary>
        /// Returns true only when multi-currency purchasing is enabled and some row of mDataTable
        /// has a non-null currency_id different from primaryCurrencyId. For example, with primary 1
        /// and rows 1, 1, 3 it returns true at the third row. It returns false for a null ds, no
        /// rows, or no currency_id column.
        /// </summary>
        public bool HasMultiCurrencyInDataSet(DataSet ds, int primaryCurrencyId)
        {
            if (ds == null || mDataTable.Rows.Count == 0)
                return false;

            //通过【启用特殊货币】来确认是否需要特殊处理
            if (!gVar.SysPara.EnableMCurrencyPurchase)
                return false;//主货币业务单

            foreach (DataRow row in mDataTable.Rows)
            {
                if (row.Table.Columns.Contains("currency_id") &&
                    row["currency_id"] != DBNull.Value &&
                    Convert.ToInt32(row["currency_id"]) != primaryCurrencyId)
                {
                    return true;
                }
            }

            return false;
        }


        #region Permission
        /// <summary>
        /// Applies the user's rights to the screen. The per-currency summary and the total amount
        /// panel appear only for users who can view cost. The export button is shown for admins and
        /// for users with the purchase-details export right.
        /// </summary>
        private void Permission()
        {
            try
            {

                //default value
                if (gVar.gUser.SalesDetailsExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Hidden;
                }

                itemsSummaryByCurrency.Visibility = Visibility.Collapsed;
                spTotalAmountSummary.Visibility = Visibility.Collapsed;
                if (gVar.gUser.CanViewCost())
                {
                    itemsSummaryByCurrency.Visibility = Visibility.Visible;
                    spTotalAmountSummary.Visibility = Visibility.Visible;
                }

                // Export visibility is decided again here from the purchase-details export right,
                // and this replaces the result set above.
                btnExport.Visibility = Visibility.Collapsed;
                if (gVar.gUser.PurchaseDetailsExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        #endregion

        #region Init
        /// <summary>
        /// One-time setup. Decides whether the supplier cache needs a reload and restores the saved
        /// page size. Sets the default start date and fills the document-type and warehouse lists.
        /// Then shows grid columns according to system settings and the user's cost right, and
        /// retitles the price and amount columns for tax-inclusive pricing.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {
                itemsSummaryByCurrency.Visibility = Visibility.Collapsed;
                // Asks the database only when no reload is pending already, so a pending reload is
                // never cleared here.
                if (!gVar.NeedReloadSupplier)
                    gVar.NeedReloadSupplier = await sysFun.NeedReloadCS(true);
                
                // Fills the page-size list and selects the saved size, defaulting to "20".
                sysFun.cboLoadPaging(cboPageSize,
                    sysFun.ReadIniByMsgIDAndUser(122, "PAGE_SIZE", "20")
                    , 500);
                // Read back from the combo box so that mintPageSize matches what is shown. A null
                // selection throws here, and the catch below reports it.
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());


                // For example, on 15 March this goes back 14 days to 1 March, then six months to
                // 1 September.
                dateFrom.SelectedDate = DateTime.Now.AddDays(1 - (double)DateTime.Now.Day).AddMonths(-6);

                // Values from this list are read in LoadDataFromDB, where 105 and 106 filter
                // non-returns and returns.
                sysFun.LoadPurchaseVoucherType(cboDocType);
                WarehouseUtil.cboLoadWarehouse(cboWarehouse);
                //检查可视性
                //商品编码 名称 规格型号均设为可视
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);

                //商品自定义项
                sysFun.InitGridUdf(grd, INDEX_UDF1);                

                //【启用批号】
                grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                //【启用有效期】
                grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                // Expiration dates can appear only when batch numbers are also enabled.
                if (gVar.SysPara.EnabledBatchNo)
                {
                    grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible;//【批号】
                    if (gVar.SysPara.EnabledExpirationDate)
                    {
                        grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible;//【有效期】
                    }
                }

                //金额方面
                grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Collapsed;

                // All money columns start hidden; only users who can view cost get any of them
                // back in the block below.
                grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX].Visibility = Visibility.Collapsed;

                // The currency column shows when a primary currency code exists. The exchange-rate
                // column shows only with multi-currency purchasing, and the tax columns only with
                // purchase tax.
                if (gVar.gUser.CanViewCost())
                {
                    //是否显示 货币 列
                    if(gVar.PrimaryCurrency.CurrencyCode != null && gVar.PrimaryCurrency.CurrencyCode.Length > 0)
                        grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Visible;
                    else
                        grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Collapsed;

                    //是否显示 汇率 列
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                        grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Visible;

                    grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Visible;

                    //是否显示 税和税率 列
                    if (gVar.SysPara.EnabledPurchaseTax)
                    {
                        grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;
                    }
                }
                
                //根据 采购单价是否含税 来改变列名
                int intIsTaxInclusive;
                // Uses the same rule as mintIsTaxInclusive in LoadDataFromDB, so the titles
                // describe the price and amount columns the query returns.
                if (gVar.SysPara.EnabledPurchaseTax && gVar.SysPara.IsPurchasePriceTaxInclusive)
                    intIsTaxInclusive = 1;
                else
                    intIsTaxInclusive = 0;
                // Retitles the unit price and amount columns, found by INDEX_UNIT_PRICE and
                // INDEX_AMOUNT, to match tax-inclusive or tax-exclusive pricing.
                DispalyedPriceClass.ChangeGridTitleForIsTaxInclusive(
                    2     // Col One Base 版本的需要+1
                    , grd
                    , INDEX_UNIT_PRICE
                    , -1//不变价则-1
                    , INDEX_AMOUNT
                    , intIsTaxInclusive);
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        #endregion

        #region ShowCurPage
        /// <summary>
        /// Computes the page count by rounding up, clamps the requested page between 1 and that
        /// count, and updates the page label and navigation buttons. Then binds that page of
        /// mDataTable to the grid. Example: 25 rows at 10 per page gives 2 with remainder 5, so 3
        /// pages, and page 3 starts at row 20. With no rows it shows "1 / 1" and clears the grid
        /// source.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            DataTable tblPageData;

            try
            {
                mintTotalPage = mintTotal / mintPageSize;
                if (mintTotal % mintPageSize > 0)
                    mintTotalPage++;

                // An empty result still reports one page.
                if (mintTotalPage <= 0)
                    mintTotalPage = 1;

                // Only the local argument is clamped; mintCurPage keeps whatever the caller set.
                if (intCurPage < 1)
                    intCurPage = 1;
                else if (intCurPage > mintTotalPage)
                    intCurPage = mintTotalPage;

                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                //设置按钮可见性
                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else
                {
                    // The first page hides the back buttons, the last page hides the forward
                    // buttons, and pages in between show all four.
                    if (intCurPage == 1)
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
                }

                int intStartRowIndex = mintPageSize * (intCurPage - 1);
                if (intStartRowIndex < 0)
                    intStartRowIndex = 0;

                int intEndRowIndex = intStartRowIndex + mintPageSize - 1;
                if (intEndRowIndex >= mDataTable.Rows.Count)
                    intEndRowIndex = mDataTable.Rows.Count - 1;

                if (mintTotal > 0)
                {
                    // DataTablePaging receives the start index and the page size. It is called
                    // only when there are rows.
                    tblPageData = gFun.DataTablePaging(mDataTable, intStartRowIndex, mintPageSize);
                    grd.ItemsSource = tblPageData.DefaultView;
                }
                else
                {
                    grd.ItemsSource = null;
                }

                // Shown even when there are no rows, so the page label and totals remain visible.
                SetVisible(true);
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        #endregion

        #region btnFirstPage_Click
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }
        #endregion

        #region btnLastPage_Click
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Uses mintTotalPage from the latest ShowCurPage call.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }
        #endregion

        #region btnPrevPage_Click
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // On page 1 nothing is redrawn.
            if (mintCurPage > 1)
            {
                mintCurPage--;
                ShowCurPage(mintCurPage);
            }
            else
            {
                if (mintCurPage < 1)
                    mintCurPage = 1;
            }
        }
        #endregion

        #region btnNextPage_Click
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // At or past the last page the field is pinned to mintTotalPage and nothing is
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
        #endregion

        #region btnSearch_Click
        /// <summary>
        /// Runs a new query with the current filters and shows page 1. The button is disabled and
        /// the wait cursor shown while it runs. Both are restored in finally.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                btnSearch.IsEnabled = false;
                mintCurPage = 1;
                
                // Hides the previous result during loading; ShowCurPage reveals the new one.
                SetVisible(false);
                
                await LoadDataFromDB();
                ShowCurPage(mintCurPage);
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }
        #endregion

        #region btnExport_Click
        /// <summary>
        /// Exports every fetched row, not just the current page. Along with them it passes the date
        /// range, the totals as displayed and the per-currency summary list. When there are no rows
        /// it shows a message and exports nothing.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDateFrom = null;
            string strDateTo = null;

            try
            {
                if (mDataTable.Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }
                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                if (dateFrom.SelectedDate.HasValue)
                {
                    strDateFrom = gFun.FormatDate(dateFrom.SelectedDate.Value);
                }

                if (dateTo.SelectedDate.HasValue)
                {
                    strDateTo = gFun.FormatDate(dateTo.SelectedDate.Value);
                }

                // Totals are taken from the text boxes, so the export receives the same formatted
                // text the screen shows.
                string strTotalAmount = txtTotalAmount.Text;
                string strTotalTax = txtTotalTax.Text;

                string strCurrencyCode = txtCurrencyCodeTotal.Text;
                string strCurrencySymbol = txtCurrencySymbolSummary1.Text;

                ExcelHelper.ExportPurchaseDetails(
                            mDataTable
                            , strDateFrom
                            , strDateTo
                            , txtTotalQty.Text, strCurrencyCode, strCurrencySymbol
                            , strTotalAmount
                            , strTotalTax
                            , true
                            , mlstSummaryByCurrency
                            );
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }
        #endregion

        #region OpenTab
        /// <summary>
        /// Forwards to the MainWindow that hosts this control; the cast requires such a host.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int msgId)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, msgId);
        }
        #endregion

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared tooltip when the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        #region ManipulateVoucher

        #region HasRightModifyVoucher
        /// <summary>
        /// Admins can always edit. So can users with the edit right who may also edit others'
        /// documents. Otherwise it looks for the piid among the current page's rows and uses that
        /// row's has_right_edit value from the query. A piid not on that page gives false, and
        /// errors are shown and also give false.
        /// </summary>
        private bool HasRightModifyVoucher(string strPIID)
        {
            bool blnResult = false;

            try
            {

                if (gVar.gUser.IsAdmin == 1)
                {
                    blnResult = true;
                }
                else if (gVar.gUser.SbEdit == 1)
                {
                    if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        blnResult = true;
                    }
                    else
                    {
                        //只能修改自己制单的
                        int intStartRowIndex = mintPageSize * (mintCurPage - 1);
                        if (intStartRowIndex < 0)
                            intStartRowIndex = 0;

                        int intEndRowIndex = intStartRowIndex + mintPageSize - 1;
                        if (intEndRowIndex >= mDataTable.Rows.Count)
                            intEndRowIndex = mDataTable.Rows.Count - 1;

                        // Stops at the first row with this piid. Other lines of the same document
                        // carry the same flag, because the query derives has_right_edit only from
                        // the user and the document's creator.
                        for (int i = intStartRowIndex; i <= intEndRowIndex; i++)
                        {
                            if (strPIID == mDataTable.Rows[i]["piid"].ToString())
                            {
                                if (int.Parse(mDataTable.Rows[i]["has_right_edit"].ToString()) == 1)
                                {
                                    blnResult = true;
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

            return blnResult;
        }
        #endregion

        /// <summary>
        /// Opens the selected document in edit mode (2) when HasRightModifyVoucher allows it,
        /// otherwise in view mode (3). These are the same modes the view and edit images pass.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrSbid == null)
                {
                    return;
                }

                int intOpType = 0;

                if (HasRightModifyVoucher(mstrSbid))
                {
                    intOpType = 2;//修改
                }
                else
                {
                    intOpType = 3;//查看
                }
                ViewEdit(sender, e, mstrSbid, intOpType);

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        #endregion

        #region ShowSummary
        /// <summary>
        /// Walks every row of mDataTable, across all pages, and rewrites each voucher date in
        /// place. Sums quantities, split by is_return into purchases and returns. For users who can
        /// view cost it also sums amounts and tax, converting by ex_rate only when the result mixes
        /// currencies. It also sets moCurrency and mblnHasMultiCurrencyInDS, which LoadDataFromDB
        /// reads right after.
        /// </summary>
        private void ShowSummary()
        {
            try
            {
                //显示本页单据数量总计
                decimal decQuote;
                decimal decPurchaseQty = 0;
                decimal decReturnQty = 0;
                decimal decTotalQty = 0;

                decimal decPurchaseAmount = 0;
                decimal decReturnAmount = 0;
                decimal decTotalTax = 0;
                decimal decTotalAmount = 0;
                decimal decAmount;
                decimal decExRate;
                decimal decTax;

                int intIsReturn;

                // With multi-currency purchasing, the display currency and the mixed-currency flag
                // come from the rows themselves. Otherwise the primary currency applies and the
                // flag is false.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataTable);
                    mblnHasMultiCurrencyInDS = moCurrency.HasMultiCurrenciesInQuery;
                    txtCurrencyCodeTotal.Text = moCurrency.CurrencyCode;
                    txtCurrencySymbolSummary1.Text = moCurrency.CurrencySymbol;
                    txtCurrencySymbolSummary2.Text = moCurrency.CurrencySymbol;
                    txtCurrencySymbolSummary3.Text = moCurrency.CurrencySymbol;
                }
                else
                {
                    moCurrency = gVar.PrimaryCurrency;
                    txtCurrencyCodeTotal.Text = gVar.PrimaryCurrency.CurrencyCode;
                    txtCurrencySymbolSummary1.Text = gVar.PrimaryCurrency.CurrencySymbol;
                    txtCurrencySymbolSummary2.Text = gVar.PrimaryCurrency.CurrencySymbol;
                    txtCurrencySymbolSummary3.Text = gVar.PrimaryCurrency.CurrencySymbol;
                    mblnHasMultiCurrencyInDS = false;
                }

                bool hasMultiCurrency = mblnHasMultiCurrencyInDS;

                //记录值
                bool blnHasRightCost = gVar.gUser.CanViewCost();

                // Runs once per query, so each voucher_date_new value, produced by DATE_FORMAT in
                // a fixed pattern, is rewritten exactly once.
                for (int i = 0; i < mDataTable.Rows.Count; i++)
                {
                    //修改日期格式
                    mDataTable.Rows[i]["voucher_date_new"] = gFun.FoarmatDateTimeWithSysFormat(mDataTable.Rows[i]["voucher_date_new"].ToString());

                    intIsReturn = int.Parse(mDataTable.Rows[i]["is_return"].ToString());
                    // qty_new is the formatted text from MySQL FORMAT, parsed back to a number
                    // here.
                    decQuote = decimal.Parse(mDataTable.Rows[i]["qty_new"].ToString());


                    if (intIsReturn == 0)
                    {
                        decPurchaseQty += decQuote;
                    }
                    else
                    {
                        decReturnQty += decQuote;
                    }
                    decTotalQty += decQuote;

                    if (blnHasRightCost)
                    {

                        decAmount = decimal.Parse(mDataTable.Rows[i]["amount_new"].ToString());
                        decExRate = decimal.Parse(mDataTable.Rows[i]["ex_rate"].ToString());
                        decTax = decimal.Parse(mDataTable.Rows[i]["tax_new"].ToString());

                        // Example: a row with amount 100 and ex_rate 6.5 adds 650 to the total
                        // when currencies are mixed, and 100 when all rows share one currency.
                        if (hasMultiCurrency)
                        {
                            decTotalAmount += decAmount * decExRate;
                            decTotalTax += decTax * decExRate;
                        }
                        else
                        {
                            decTotalAmount += decAmount;
                            decTotalTax += decTax;
                        }

                        // The purchase and return subtotals multiply by ex_rate for every row, in
                        // both branches above.
                        if (intIsReturn == 0)
                        {
                            decPurchaseAmount += decAmount * decExRate;
                        }
                        else
                        {
                            decReturnAmount += decAmount * decExRate;
                        }
                    }
                }
                txtTotalPurchaseQty.Text = gFun.Thousands(decPurchaseQty, gVar.SysPara.QtyDP);
                txtTotalReturnQty.Text = gFun.Thousands(decReturnQty, gVar.SysPara.QtyDP);
                txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP);

                if (blnHasRightCost)
                {
                    txtTotalPurchaseAmount.Text = gFun.Thousands(decPurchaseAmount, gVar.SysPara.AmountDP);
                    txtTotalReturnAmount.Text = gFun.Thousands(decReturnAmount, gVar.SysPara.AmountDP);
                    txtTotalTax.Text = gFun.Thousands(decTotalTax, gVar.SysPara.AmountDP);
                    // With tax-exclusive prices, amount_new leaves out tax, so tax is added to the
                    // grand total: amounts of 1,000 with tax of 130 show 1,130. Tax-inclusive
                    // amounts already contain it.
                    if (mintIsTaxInclusive == 0)
                        decTotalAmount += decTotalTax;//不含税 合计时才加
                    txtTotalAmount.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        #endregion

        #region LoadDataFromDB
        /// <summary>
        /// Builds one SELECT over stock_io lines joined to goods, the purchase document pi, its
        /// order po, the supplier and lookup tables. Columns and joins are added only for enabled
        /// features, and filters come from the on-screen controls. Numeric values come back as
        /// locale-formatted text from MySQL FORMAT. After loading, it sets the record count and
        /// totals, and builds per-currency totals when currencies are mixed and the user can view
        /// cost.
        /// </summary>
        private async Task LoadDataFromDB()
        {
            try
            {
                // 清空按币种合计数据
                mlstSummaryByCurrency.Clear();
                itemsSummaryByCurrency.ItemsSource = null;
                itemsSummaryByCurrency.Visibility = Visibility.Collapsed;

                // Decided on each load, so a changed system setting takes effect on the next
                // search.
                if (gVar.SysPara.EnabledPurchaseTax && gVar.SysPara.IsPurchasePriceTaxInclusive)
                    mintIsTaxInclusive = 1;
                else
                    mintIsTaxInclusive = 0;
                //订单
                string strSQL = "SELECT distinct stock_io.row_id,stock_io.is_small_unit,stock_io.sort_id";

                // Optional goods columns are selected only when their feature is enabled.
                // InitCtrls shows or hides the matching grid columns by the same settings.
                strSQL += " ,goods.goods_code,goods.goods_name";

                //商品条码
                if (gVar.SysPara.EnabledBarcode)
                {
                    strSQL += " ,goods.barcode";
                }

                if (gVar.SysPara.EnabledModel)
                    strSQL += ",goods.model";
                if (gVar.SysPara.EnabledSpec)
                    strSQL += ",goods.spec";
                if (gVar.SysPara.EnabledBrand)
                    strSQL += ",brand.brand_name";
                //自定义项
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                        strSQL += ",goods.udf1 as goods_udf1";
                    if (gVar.SysPara.EnabledGoodsUDF2)
                        strSQL += ",goods.udf2 as goods_udf2";
                    if (gVar.SysPara.EnabledGoodsUDF3)
                        strSQL += ",goods.udf3 as goods_udf3";
                    if (gVar.SysPara.EnabledGoodsUDF4)
                        strSQL += ",goods.udf4 as goods_udf4";
                    if (gVar.SysPara.EnabledGoodsUDF5)
                        strSQL += ",goods.udf5 as goods_udf5";
                };

                strSQL += " ,warehouse.warehouse_name ";
                
                //启用批号
                if (gVar.SysPara.EnabledBatchNo)
                {

                    strSQL += ",goods_batch_no.batch_no ";
                    //启用有效期
                    if (gVar.SysPara.EnabledExpirationDate)
                    {
                        strSQL += ",goods_batch_no.displayed_expiration_date";
                    }
                }

                strSQL += ",current_unit.unit_name as unit_name_new ";

                // qty_new, price_new, amount_new and tax_new are text with the configured decimal
                // places and MySQL locale. ShowSummary and SummaryByCurrency parse them back into
                // numbers.
                strSQL = strSQL + " ,FORMAT(stock_io.qty," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as qty_new"; ;

                // Tax-inclusive mode selects taxed_price and taxed_amount under the same aliases,
                // so later code does not need to know which pair was chosen.
                if (mintIsTaxInclusive == 1)
                {
                    strSQL = strSQL + " ,FORMAT(stock_io.taxed_price," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as price_new";
                    strSQL = strSQL + " ,FORMAT(stock_io.taxed_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as amount_new";
                }
                else
                {
                    strSQL = strSQL + " ,FORMAT(stock_io.unit_price," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as price_new";
                    strSQL = strSQL + " ,FORMAT(stock_io.amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as amount_new";
                }

                // Appends a percent sign to the formatted tax rate, for example '13.00%'.
                strSQL = strSQL + " ,CONCAT(FORMAT(stock_io.tax_rate," + gVar.SysPara.TaxRateDP.ToString() + "," + gFun.GetMySQLLocale() + "),'%') as tax_rate_new";
                strSQL = strSQL + " ,FORMAT(stock_io.tax," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as tax_new";

                strSQL += ",stock_io.remark ";

                strSQL += ",pi.voucher_no as doc_no";
                strSQL += " ,po.voucher_no as po_no";

                // doc_type names each row by is_return, using the names of voucher types 13 and
                // 12. voucher_date_new is the fixed-format date that ShowSummary rewrites.
                strSQL = strSQL
                    + ",pi.piid,pi.voucher_date,pi.is_return  ,DATE_FORMAT(pi.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new,(case when pi.is_return=1 then " + gFun.SngQuote(sysFun.GetVoucherTypeName(13)) + " else " + gFun.SngQuote(sysFun.GetVoucherTypeName(12)) + " end ) as doc_type "
                    + ",customer_supplier.cs_name ,customer_supplier.cs_code";

                // currency_id and ex_rate are always selected raw, because ShowSummary,
                // SummaryByCurrency and HasMultiCurrencyInDataSet read them.
                strSQL += ",stock_io.currency_id,stock_io.ex_rate ";
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSQL += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                    // ex_rate_new is empty for the primary currency, and otherwise text such as '1
                    // USD = 7.10 CNY', using the exchange-rate decimal places.
                    strSQL += ",if(stock_io.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString() + ",'',Concat('1 ',currency.currency_code,' = ', FORMAT(stock_io.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString() + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";
                    // STRCMP returns 0 for equal strings, so the code and symbol are joined only
                    // when they differ; otherwise the code stands alone.
                    strSQL += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    // Without multi-currency purchasing, the currency columns are constants from
                    // the primary currency and ex_rate_new is 1.
                    strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strSQL += ",1 as ex_rate_new ";
                    strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSQL += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                }

                // has_right_edit is computed per row from the user's flags and from whether the
                // user created the document, giving 1 or 0. HasRightModifyVoucher reads it.
                strSQL = strSQL + " ,(case when " + gVar.gUser.IsAdmin.ToString() + "=1 then 1 "
                        + " when (" + gVar.gUser.PiEdit.ToString() + "=1 and " + gVar.gUser.EditOtherVoucher.ToString() + "=1) then 1"
                        + " when (" + gVar.gUser.PiEdit.ToString() + "=1 and " + gVar.gUser.EditOtherVoucher.ToString() + "=0 and pi.created_by=" + gVar.gUser.UserID.ToString() + ") then 1"
                        + " when (" + gVar.gUser.PiEdit.ToString() + "=1 and " + gVar.gUser.EditOtherVoucher.ToString() + "=0 and pi.created_by!=" + gVar.gUser.UserID.ToString() + ") then 0"
                        + " else 0 end) as has_right_edit ";
                strSQL += ",prepare_person.fullname as prepared_by_name,employee.fullname as purchaser";

                // goods is an inner join, so lines without a matching goods row are left out.
                // Every other lookup is a left join and can be null.
                strSQL += " from stock_io " +
                                " inner join goods on goods.goods_id=stock_io.goods_id " +                     
                                " left join unit as current_unit on current_unit.unit_id=stock_io.unit_id ";
                if (gVar.SysPara.EnabledBrand)
                {
                    strSQL += " left join brand on brand.brand_id = goods.brand_id ";
                }
                if (gVar.SysPara.EnabledBatchNo)
                {
                    strSQL += " left join goods_batch_no on goods_batch_no.batch_id =stock_io.batch_id ";
                }

                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSQL += " left join currency on stock_io.currency_id=currency.row_id ";
                }

                strSQL += " left join warehouse on warehouse.warehouse_id=stock_io.warehouse_id " +                     
                                " left join pi on pi.piid=stock_io.voucher_id " +                        
                                " left join po on po.poid=stock_io.poid " +
                                " left join employee on employee.row_id=pi.buyer_id " +
                                " left join user as prepare_person on prepare_person.user_id=pi.created_by " +
                                " left join customer_supplier on customer_supplier.row_id=pi.supplier_id ";

                // Always restricted to the current owner and to voucher types 12 and 13, the two
                // types named in doc_type.
                string strWhere = " where stock_io.owner_id=" + gVar.gstrOwnerID + " and  (stock_io.voucher_type_id=12 or stock_io.voucher_type_id=13)";

                //begin查询条件                 
                if (dateFrom.SelectedDate.HasValue)
                {
                    strWhere = strWhere + " and stock_io.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(this.dateFrom.SelectedDate.Value));
                }

                if (dateTo.SelectedDate.HasValue)
                {
                    strWhere = strWhere + " and stock_io.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(this.dateTo.SelectedDate.Value,true));
                }

                string strDocType;
                if (cboDocType.SelectedValue != null)
                {
                    strDocType = cboDocType.SelectedValue.ToString();

                    // 105 keeps only non-return documents and 106 only returns; any other value
                    // adds no condition.
                    if (int.Parse(strDocType) == 105)
                    {
                        strWhere += " and pi.is_return=0";
                    }
                    else if (int.Parse(strDocType) == 106)
                    {
                        strWhere += " and pi.is_return=1";
                    }
                }

                if (cboWarehouse.SelectedValue != null)
                {
                    strWhere = strWhere + " and stock_io.warehouse_id=" + cboWarehouse.SelectedValue.ToString();
                }


                // All keyword matches are ORed inside one parenthesised group, closed at the end
                // of this block. The group is then ANDed with the other filters.
                if (txtKeywords.Text.Trim().Length > 0)
                {
                    string strKeywords = txtKeywords.Text.Trim();
                    strWhere = strWhere + " and (goods.goods_code like " + gFun.SqlLike(strKeywords) + " or goods.goods_name like " + gFun.SqlLike(strKeywords);

                    if (gVar.SysPara.EnabledBrand)
                    {
                        strWhere = strWhere + " or brand.brand_name like " + gFun.SqlLike(strKeywords);
                    }

                    if (gVar.SysPara.EnabledBarcode)
                    {
                        strWhere = strWhere + " or goods.barcode like " + gFun.SqlLike(strKeywords);
                    }
                    // When the keyword parses as a GS1 code, its GTIN is also matched against
                    // barcodes.
                    if (gVar.SysPara.enabledGs1DatabarExpandedComposite)
                    {
                        GS1Class oGS1 = sysFun.ParseGS1(strKeywords);
                        if (oGS1 != null)
                        {
                            strWhere = strWhere + " or goods.barcode like " + gFun.SqlLike(oGS1.GTIN);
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
                    strWhere = strWhere + " or customer_supplier.cs_code like " + gFun.SqlLike(strKeywords) + " or customer_supplier.cs_name like " + gFun.SqlLike(strKeywords);
                    strWhere = strWhere + " or goods.model like " + gFun.SqlLike(strKeywords) + " or goods.spec like " + gFun.SqlLike(strKeywords) + " or goods.remark like " + gFun.SqlLike(strKeywords) + " or pi.voucher_no like " + gFun.SqlLike(strKeywords) + " or pi.description like " + gFun.SqlLike(strKeywords) + " or po.voucher_no like " + gFun.SqlLike(strKeywords) + ")";
                }

                //begin查询条件
                if (cboSupplier.SelectedValue != null && cboSupplier.Text.Trim().Length > 0)
                {
                    // Needs both a selected value and visible text, so clearing the text drops the
                    // supplier filter even if a value is still selected.
                    strWhere = strWhere + " and pi.supplier_id=" + cboSupplier.SelectedValue.ToString();
                }

                string strGoodsCode = txtGoodsCode.Text.Trim();
                if (strGoodsCode.Length > 0)
                {
                    // The goods code filter, which InitAsync can preset, applies alongside the
                    // keyword group.
                    strWhere = strWhere + " and goods.goods_code like " + gFun.SqlLike(strGoodsCode);
                }


                if (strWhere.Length > 0)
                {
                    strSQL += strWhere;
                }
                // Newest documents first, then by document number, line order and row id. This is
                // the order ShowCurPage pages through.
                strSQL += " order by pi.voucher_date desc,doc_no asc,stock_io.sort_id asc,stock_io.row_id asc";

                mDataTable = await MySqlUtil.GetDataTableAsync(strSQL);

                mintTotal = mDataTable.Rows.Count;
                txtTotalRecords.Text = mintTotal.ToString();
                // ShowSummary must run before the check below because it sets
                // mblnHasMultiCurrencyInDS.
                ShowSummary();
                
                // 按币种汇总并显示
                if (mblnHasMultiCurrencyInDS && gVar.gUser.CanViewCost())
                {
                    SummaryByCurrency();
                }
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        #endregion

        #region SummaryByCurrency
        /// <summary>
        /// 按币种汇总数据并填充明细区域
        /// </summary>
        private void SummaryByCurrency()
        {
            // Groups all rows by currency_id. For each currency it takes the code, symbol and rate
            // text from the first row and sums purchase, return and tax amounts in that currency,
            // without conversion. Example: purchase lines of 100 and 50 and a return line of 20
            // give purchase 150, return 20 and total 170. The list feeds the on-screen summary and
            // the export.
            try
            {
                if (!gVar.gUser.CanViewCost())
                    return;

                mlstSummaryByCurrency.Clear();

                // 按币种分组：基于 currency_id 字段
                var groupedByCurrency = mDataTable.Rows.Cast<DataRow>()
                    .GroupBy(r => r["currency_id"]);

                foreach (var group in groupedByCurrency)
                {
                    string currencyId = group.Key.ToString();
                    string strCurrencyCode = group.First()["currency_code_new"].ToString();
                    string strCurrencySymbol = group.First()["currency_symbol_new"].ToString();
                    string strExchangeRate = group.First()["ex_rate_new"].ToString();

                    // 计算采购金额（is_return = 0）
                    decimal decPurchaseAmount = group.Where(r => Convert.ToInt32(r["is_return"]) == 0)
                        .Sum(r => Convert.ToDecimal(r["amount_new"]));

                    // 计算退货金额（is_return = 1）
                    decimal decReturnAmount = group.Where(r => Convert.ToInt32(r["is_return"]) == 1)
                        .Sum(r => Convert.ToDecimal(r["amount_new"]));

                    //计算税额
                    decimal decTax = group.Sum(r => Convert.ToDecimal(r["tax_new"]));
                    // 计算合计金额
                    decimal decTotalAmount = decPurchaseAmount + decReturnAmount;

                    mlstSummaryByCurrency.Add(new PurchaseSummaryModel
                    {
                        CurrencySymbol = strCurrencySymbol,
                        CurrencyCode = strCurrencyCode,
                        TotalPurchaseAmount = gFun.Thousands(decPurchaseAmount, gVar.SysPara.AmountDP),
                        TotalReturnAmount = gFun.Thousands(decReturnAmount, gVar.SysPara.AmountDP),
                        TotalAmount = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP),
                        TotalTax = gFun.Thousands(decTax, gVar.SysPara.AmountDP),
                        ExchangeRate = strExchangeRate
                    });
                }

                // Rebinds the same list instance, which is cleared at the start of each call and
                // again in LoadDataFromDB.
                itemsSummaryByCurrency.ItemsSource = mlstSummaryByCurrency;
                itemsSummaryByCurrency.Visibility = Visibility.Visible;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        #endregion
        /// <summary>
        /// The image's Tag holds the piid; opens that document in view mode.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strPIID = (sender as Image).Tag.ToString();
                ViewEdit(sender, e, strPIID, 3);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        #region txtKeywords_KeyDown
        /// <summary>
        /// Return runs the search.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
        #endregion

        #region grd_LoadingRow
        /// <summary>
        /// Numbers rows across pages: on page 3 with 10 rows per page, the first row shows 21.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            //修改行号
            Func<int> act = () => { return 1 + (mintCurPage - 1) * mintPageSize; };

            e.Row.Header = e.Row.GetIndex() + act.Invoke();
        }
        #endregion

        #region SetSuppliertemsSource
        /// <summary>
        /// Runs the same load and bind steps as the supplier mouse handler, without replaying a
        /// keystroke. InitAsync uses it before it sets SelectedValue.
        /// </summary>
        private async Task SetSuppliertemsSource()
        {
            try
            {
                if (gVar.gcolSuppliers.Count == 0
                    || mcolSuppliers.Count == 0
                    || gVar.NeedRefreshSupplier_ReceiveItemsDetails
                    || gVar.NeedReloadSupplier)
                {
                    await LoadSuppliers(true, gVar.NeedReloadSupplier);
                }

                if (this.cboSupplier.ItemsSource == null || (this.cboSupplier.Items.Count == 0 && this.cboSupplier.Text.Trim().Length <= 0))
                {
                    this.cboSupplier.ItemsSource = mcolSuppliers;
                }
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        #endregion

        private void txtKeywordsItemCode_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// The image's Tag holds the piid; opens that document in edit mode (2).
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strPIID = (sender as Image).Tag.ToString();
                ViewEdit(sender, e, strPIID, 2);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// Queries pi to see whether the piid is a return. For a return it opens tab 106 with
        /// return id "-1"; otherwise it opens tab 105 with null. The op type is passed through.
        /// Being async void, callers continue before the tab opens, and errors are shown as
        /// messages.
        /// </summary>
        private async void ViewEdit(object sender, MouseButtonEventArgs e, string strPIID, int intOpType)
        {

            try
            {
                int intMsgId;
                string strReturnInvoiceId;
                if (await MySqlUtil.ExistsAsync("select piid from pi where piid=@piid and is_return=1 ", null, null, new MySqlParameter("@piid", strPIID)))

                {
                    intMsgId = 106;
                    strReturnInvoiceId = "-1";
                }
                else
                {
                    intMsgId = 105;
                    strReturnInvoiceId = null;
                }
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, intMsgId, intOpType, strPIID, strReturnInvoiceId); 
                
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        #region cboCustomer_PreviewTextInput
        /// <summary>
        /// Opens the drop-down on typed input if it is closed.
        /// </summary>
        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!(sender as ComboBox).IsDropDownOpen)
                (sender as ComboBox).IsDropDownOpen = true;
        }
        #endregion

        #region chkExportCurrencySymbol_Checked
        /// <summary>
        /// Saves the setting only after the first load, so restoring the initial check state does
        /// not write it back.
        /// </summary>
        private void chkExportCurrencySymbol_Checked(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
                return;

            sysFun.WriteIniByMsgIDAndUser(122, "SHOW_CURRENCY_SYMBOL", "1");
        }
        #endregion

        #region chkExportCurrencySymbol_Unchecked
        /// <summary>
        /// Same first-load guard as the Checked handler, saving "0".
        /// </summary>
        private void chkExportCurrencySymbol_Unchecked(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
                return;

            sysFun.WriteIniByMsgIDAndUser(122, "SHOW_CURRENCY_SYMBOL", "0");
        }
        #endregion
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        #region grd_SelectionChanged
        /// <summary>
        /// Keeps mstrSbid in step with the selected row's piid, or null with no selection, and
        /// closes the shared tooltip.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView drv = (DataRowView)grd.SelectedItem;
                    mstrSbid = drv.Row["piid"].ToString();
                }

                else
                {
                    mstrSbid = null;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        #endregion
        private void cboGoodsCategory_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
