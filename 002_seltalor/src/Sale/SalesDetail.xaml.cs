/*
 * Shows a searchable, paged list of sales invoice and return lines in a WPF tab. InitAsync, or the
 * search button, leads to LoadDataFromDB. That method builds one MySQL query from the filter
 * controls and system flags, loads every matching row into mDataTable, and then fills the totals
 * through ShowSummary and, for mixed currencies, SummaryByCurrency. ShowCurPage cuts mDataTable in
 * memory into pages of mintPageSize rows for the grid, so paging and page-size changes do not
 * query again. Double-clicks and the view and edit icons pass a voucher id to ViewEdit, which
 * opens the matching tab in MainWindow. The customer combo handlers share mcolCustomers and the
 * global gVar flags to load customers only when needed.
 */
using seltalor.Model;
using seltalor.Util;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Sale
{
    /// <summary>
    /// Interaction logic for SalesDetail.xaml
    /// </summary>
    public partial class SalesDetail : UserControl
    {
        /// <summary>
        /// Local copy of the customer list bound to cboCustomer; LoadCustomers fills it from the
        /// global collection and the key and mouse handlers filter it.
        /// </summary>
        ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();
        /// <summary>
        /// One-based page shown in the grid; every new search or page-size change resets it to 1,
        /// and grd_LoadingRow and HasRightModifyVoucher read it.
        /// </summary>
        int mintCurPage = 1;
        /// <summary>
        /// Rows per page; InitCtrls overwrites it from cboPageSize, so the value 10 only holds
        /// until the control is initialised.
        /// </summary>
        int mintPageSize = 10;
        //-----------------object index in dataGrid
        const int INDEX_CUSTOMER_PO_NO = 5;
        const int INDEX_BARCODE = 7;
        const int INDEX_BRAND = 8;
        /// <summary>
        /// INDEX_MODEL and INDEX_SPEC are also compared with the document-type combo value in
        /// LoadDataFromDB and passed as the tab id in ViewEdit, so changing either number changes
        /// those two behaviours as well as the column positions.
        /// </summary>
        const int INDEX_MODEL = 10;
        const int INDEX_SPEC = 11;
        const int INDEX_CURRENCY = 14;
        const int INDEX_EX_RATE = 15;
        const int INDEX_UNIT_PRICE = 16;
        const int INDEX_OFF = 17;
        const int INDEX_DISC_PRICE = 18;
        const int INDEX_AMOUNT = 19;
        const int INDEX_TAX_RATE = 20;
        const int INDEX_PRICE_TAX_INCLUSIVE = 21;
        const int INDEX_AMOUNT_TAX_INCLUSIVE = 22;
        const int INDEX_TAX = 23;
        const int INDEX_UDF1 = 25;
        const int INDEX_BATCH_NO = 31;
        const int INDEX_EXPIRATION_DATE = 32;
        /// <summary>
        /// True while the control is being initialised; cboPageSize_SelectionChanged and the
        /// currency-symbol checkbox handlers do nothing while it is set, so values loaded into
        /// those controls are not treated as user changes.
        /// </summary>
        bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// Last key event from cboCustomer_KeyUp; cboCustomer_PreviewMouseLeftButtonDown replays it
        /// so that a filter typed before the list was loaded is applied when the combo is clicked.
        /// </summary>
        KeyEventArgs mLastKeyEventSearch;
        /// <summary>
        /// Full result of the last search; paging, export and the edit-right lookup all read from
        /// this table rather than from the grid.
        /// </summary>
        DataTable mDataTable;
        /// <summary>
        /// ShowCurPage derives this page count from mintTotal and mintPageSize; mintTotal is the
        /// row count of mDataTable after a search.
        /// </summary>
        int mintTotalPage;
        int mintTotal;
        /// <summary>
        /// Voucher id of the grid row currently selected, or null when nothing is selected; the
        /// double-click handler uses it.
        /// </summary>
        string mstrSbid;       
        /// <summary>
        /// Currency shown on the totals line. In multi-currency mode GetUnifiedCurrencyFromDataSet
        /// fills it from the result rows; otherwise ShowSummary assigns gVar.PrimaryCurrency to it.
        /// </summary>
        CurrencyClass moCurrency = new CurrencyClass();
        /// <summary>
        /// ShowSummary sets this from HasMultiCurrenciesInQuery; SummaryByCurrency only builds its
        /// per-currency list when it is true.
        /// </summary>
        bool mblnHasMultiCurrencyInDS;
        /// <summary>
        /// Per-currency totals shown under the grid and passed to the Excel export; it is cleared
        /// at the start of each search because SummaryByCurrency only appends.
        /// </summary>
        List<SalesSummaryModel> mlstSummaryByCurrency = new List<SalesSummaryModel>();
        /// <summary>
        /// Optional filters passed to InitAsync; when both are non-null, LoadDataAsync pre-fills
        /// the customer, goods code and date range before searching.
        /// </summary>
        string mstrCustomerID;
        string mstrGoodsCode;

        public SalesDetail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Entry point for opening the tab, optionally filtered to one customer and goods code. The
        /// first-time flag is set before LoadDataAsync, so the page-size combo filled during
        /// InitCtrls causes neither repaging nor a settings write. The finally block clears the
        /// wait cursor even if loading throws.
        /// </summary>
        public async Task InitAsync(string strCustomerID=null,string strGoodsCode=null)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                this.mstrCustomerID = strCustomerID;
                this.mstrGoodsCode = strGoodsCode;
                this.mblnIsFirstTimeLoading = true;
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
        /// Runs set-up in a fixed order: controls and column visibility, then visibility based on
        /// user rights, then the grid is hidden until results arrive, and finally a click is raised
        /// on btnSearch so the first search takes the same path as a manual one.
        /// </summary>
        private async Task LoadDataAsync()
        {
            try
            {
                await InitCtrls();
                Permission();
                SetVisible(false);
                // Both values are needed; with only one of them set, the defaults from InitCtrls
                // stay and no customer or goods-code filter is pre-filled.
                if (this.mstrCustomerID!=null  && this.mstrGoodsCode!=null)
                {
                    // Customers are loaded and bound first so that setting SelectedValue can find
                    // a matching item in the combo.
                    await SetcboCustomerItemsSource();
                    this.cboCustomer.SelectedValue = this.mstrCustomerID;
                    this.txtGoodsCode.Text = this.mstrGoodsCode;
                    this.txtKeywords.Text = null;
                    // The pre-filled search looks back two years with no end date, which is wider
                    // than the three-month default set in InitCtrls.
                    this.dateFrom.SelectedDate = DateTime.Now.AddYears(-2);                    
                    this.dateTo.SelectedDate = null;
                }
                // RaiseEvent runs btnSearch_Click, which is async void, so this method returns
                // without waiting for the query to finish.
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Clears the first-time flag once the control has loaded; from then on, page-size and
        /// checkbox changes count as user actions.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            finally
            {
                if (this.mblnIsFirstTimeLoading)
                {
                    this.mblnIsFirstTimeLoading = false;
                }
            }

        }

        /// <summary>
        /// The context-menu refresh passes true for blnReloadData, which makes the customer list
        /// reload from the database.
        /// </summary>
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            await LoadCustomers(true,true);
        }

        /// <summary>
        /// Shows or collapses the grid and the bottom totals panel together; Collapsed takes both
        /// out of the layout while a search runs.
        /// </summary>
        private void SetVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    this.grd.Visibility = Visibility.Visible;
                    this.spBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Visibility = Visibility.Collapsed;
                    this.spBottom.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies a new page size to the rows already loaded. It goes back to page 1, saves the
        /// choice for this user under message id 53 and key PAGE_SIZE, and repages mDataTable
        /// without a new query.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.mblnIsFirstTimeLoading != true)
            {
                this.mintCurPage = 1;
                if (this.cboPageSize.SelectedValue == null)
                    this.mintPageSize = INDEX_TAX_RATE;
                else
                { 
                    this.mintPageSize = int.Parse(this.cboPageSize.SelectedValue.ToString());
                    if (this.cboPageSize.SelectedValue != null)
                        sysFun.WriteIniByMsgIDAndUser(53, "PAGE_SIZE", this.cboPageSize.SelectedValue.ToString());                    
                }                
                ShowCurPage(this.mintCurPage);
            }
        }
        
        /// <summary>
        /// Handles typing in the customer combo. Return first tries to match the typed text to a
        /// customer; a match starts a search at once, and no match falls through to filtering.
        /// Empty text also triggers filtering. Any other key leaves the list unchanged and is only
        /// remembered in mLastKeyEventSearch.
        /// </summary>
        private async void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnNeedSearch = false;
            try
            {
                // Stored before any branch so the mouse handler can replay the last key even when
                // this handler returns early.
                this.mLastKeyEventSearch = e;
                if (e.Key == Key.Return)
                {
                    bool blnSelect = sysFun.cboCSTextMatch(sender, mcolCustomers);
                    if (((ComboBox)(sender)).SelectedValue == null || blnSelect == false)
                    {
                        blnNeedSearch = true;
                    }
                    else if (blnSelect == true)
                    {                        
                        this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); /* raise click event of button */
                        return;
                    }
                }
                else if (((ComboBox)(sender)).Text.Trim().Length <= 0)
                {
                    blnNeedSearch = true;                   
                }
                else
                {
                    blnNeedSearch = false;
                }

                if (blnNeedSearch)
                {
                    // Customers are loaded on first need; the global reload flag decides whether
                    // the shared list is fetched again from the database.
                    if (this.mcolCustomers.Count == 0)
                        await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                    if (mcolCustomers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, this.mcolCustomers);                        
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills mcolCustomers from the shared global customer list. LoadCSToCollectionFromDB
        /// returns a flag, and only when it is true is the local copy rebuilt and bound to
        /// cboCustomer and NeedRefreshCustomer_Sold cleared, so the next combo click does not load
        /// again.
        /// </summary>
        private async Task LoadCustomers(bool blnShowWaitCursors, bool blnReloadData=false)
        {
            try
            {
                // The cursor is only overridden when blnShowWaitCursors is true, and the finally
                // block restores it under the same condition, so a caller that manages its own
                // cursor is left alone.
                if (blnShowWaitCursors)
                    Mouse.OverrideCursor = Cursors.Wait;
                bool blnNeedReload = await sysFun.LoadCSToCollectionFromDB(true, blnReloadData);
                if (blnNeedReload)
                {
                    sysFun.CopyCSFromGlobal(this.cboCustomer, ref this.mcolCustomers, true, true, false, true);
                    gVar.NeedRefreshCustomer_Sold = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnShowWaitCursors)
                    Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Before the dropdown opens, this handler loads customers if the global or local list is
        /// empty or either refresh flag is set. It binds the list if the combo has no usable
        /// source. When nothing is selected, it reapplies the last keystroke that was not Return as
        /// a filter, then clears the stored key so it is replayed at most once.
        /// </summary>
        private async void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (gVar.gcolCustomers.Count == 0 || this.mcolCustomers.Count==0 || gVar.NeedRefreshCustomer_Sold || gVar.NeedReloadCustomerComboBox)
                {
                    await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }

                // A combo that has typed text but no items keeps its current source, so a filter
                // result is not replaced by the whole list.
                if (this.cboCustomer.ItemsSource == null || (this.cboCustomer.Items.Count==0 && this.cboCustomer.Text.Trim().Length<=0))
                    this.cboCustomer.ItemsSource = mcolCustomers;
                if (this.cboCustomer.SelectedValue == null)
                {
                    // Return is excluded because cboCustomer_KeyUp already handled it by matching
                    // or filtering.
                    if (this.mLastKeyEventSearch != null && this.mLastKeyEventSearch.Key!=Key.Return )
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, this.mLastKeyEventSearch, this.mcolCustomers);
                        this.mLastKeyEventSearch = null;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The export button is shown to users with the sales-details export right and to admins;
        /// Hidden keeps the button's space in the layout, unlike the Collapsed tax totals below.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.SalesDetailsExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    this.btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnExport.Visibility = Visibility.Hidden;
                }
                // Tax totals appear only when sales tax is enabled, the same flag under which
                // InitCtrls shows the tax columns and LoadDataFromDB selects them.
                if (gVar.SysPara.EnabledSalesTax == true)
                {
                    this.spTotalTax.Visibility = Visibility.Visible;
                    this.spTotalAmountTaxInclusive.Visibility = Visibility.Visible;                    
                }
                else
                {
                    this.spTotalTax.Visibility = Visibility.Collapsed;
                    this.spTotalAmountTaxInclusive.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        
        /// <summary>
        /// Prepares the filters and grid columns from system parameters before the first search.
        /// Column visibility here follows the same flags LoadDataFromDB uses to add or leave out
        /// the matching SQL columns.
        /// </summary>
        private async Task InitCtrls()
        {

            try
            {
                // The database is only asked whether the customer combo needs reloading when the
                // flag is not already set, so a pending reload is never cleared here.
                if (gVar.NeedReloadCustomerComboBox == false)
                {
                    gVar.NeedReloadCustomerComboBox = await sysFun.NeedReloadCS(true);
                }
                      
                // Page size comes from the user's saved PAGE_SIZE for message id 53, with "20" as
                // the default, and is read back from the combo so mintPageSize matches what is
                // displayed.
                sysFun.cboLoadPaging(this.cboPageSize, sysFun.ReadIniByMsgIDAndUser(53, "PAGE_SIZE", "20"), 500);
                this.mintPageSize = int.Parse(this.cboPageSize.SelectedValue.ToString());               
                // The default start date is the first day of the month three months back: on day
                // 17, AddDays(-16) gives day 1 of the current month, then AddMonths(-3) steps back
                // three months. No end date is set here.
                this.dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-3);

                sysFun.LoadSBVoucherType(this.cboDocType);
                WarehouseUtil.cboLoadWarehouse(this.cboWarehouse, true,false);

                sysFun.SetVisibleGridForItemBase(this.grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);
                sysFun.InitGridUdf(this.grd, INDEX_UDF1);

                if (gVar.SysPara.EnabledCustomerPONo)
                {
                    this.grd.Columns[INDEX_CUSTOMER_PO_NO].Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Columns[INDEX_CUSTOMER_PO_NO].Visibility = Visibility.Collapsed;
                }

                // Batch columns are collapsed first and shown again only when batch numbers are
                // on; the expiration-date column needs both batch numbers and expiration dates
                // enabled.
                this.grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                this.grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                if (gVar.SysPara.EnabledBatchNo)
                {
                    this.grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledExpirationDate)
                       this.grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible;
                }

                if (gVar.SysPara.EnabledSingleRowDiscount == true)
                {
                    this.grd.Columns[INDEX_OFF].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_DISC_PRICE].Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Columns[INDEX_OFF].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_DISC_PRICE].Visibility = Visibility.Collapsed;
                }

                // Picks which price column gets the style below. The unit price is the default,
                // the discounted price is used when per-row discounts are on, and the
                // tax-inclusive price is used when sales tax, taxed prices and tax-inclusive
                // pricing are all enabled, which overrides the discount choice.
                int intPriceIndex;
                if (gVar.SysPara.EnabledSingleRowDiscount)
                    intPriceIndex = INDEX_DISC_PRICE;
                else
                    intPriceIndex = INDEX_UNIT_PRICE;

                if (gVar.SysPara.EnabledSalesTax==true)
                {
                    this.grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_PRICE_TAX_INCLUSIVE].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_AMOUNT_TAX_INCLUSIVE].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;

                    if (gVar.SysPara.EnabledSalesTaxedPrice && gVar.SysPara.IsSalesPriceTaxInclusive)                    
                        intPriceIndex = INDEX_PRICE_TAX_INCLUSIVE;
                    
                }
                else
                {
                    this.grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_PRICE_TAX_INCLUSIVE].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_AMOUNT_TAX_INCLUSIVE].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_TAX].Visibility = Visibility.Collapsed;
                }
                sysFun.SetGridTextColumnStyle(grd, intPriceIndex, true); 

                // The exchange-rate column only appears with multi-currency sales; the currency
                // column appears whenever a primary currency code is configured.
                if (gVar.SysPara.EnableMCurrencySales == true)
                    this.grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Visible;
                else
                    this.grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Collapsed;

                if (gVar.PrimaryCurrency.CurrencyCode!=null && gVar.PrimaryCurrency.CurrencyCode.Length>0)
                    this.grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Visible;
                else
                    this.grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Collapsed;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Computes the page count, clamps the requested page, sets the navigation buttons and
        /// binds one page of mDataTable to the grid. Example: 23 rows at 10 per page gives 23 / 10
        /// = 2, plus 1 for the remainder of 3, so 3 pages; page 3 asks DataTablePaging for 10 rows
        /// starting at index 10 * (3 - 1) = 20.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                mintTotalPage = mintTotal / mintPageSize;
                if ((mintTotal % mintPageSize) > 0)
                    mintTotalPage += 1;
                // With no rows the count would be 0, so it is raised to 1 and the label reads 1 /
                // 1.
                if (mintTotalPage <= 0)
                    mintTotalPage = 1;

                // Only the argument is clamped; callers set mintCurPage themselves before calling.
                if (intCurPage < 1)
                    intCurPage = 1;
                else if (intCurPage > mintTotalPage)
                    intCurPage = mintTotalPage;

                this.txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();
                // Buttons are Hidden rather than Collapsed, so the pager keeps its width as they
                // appear and disappear.
                if (mintTotalPage <= 1)
                {
                    this.btnFirstPage.Visibility = Visibility.Hidden;
                    this.btnNextPage.Visibility = Visibility.Hidden;
                    this.btnPrevPage.Visibility = Visibility.Hidden;
                    this.btnLastPage.Visibility = Visibility.Hidden;
                }
                else
                {
                    // On the first page First and Previous are hidden, on a middle page all four
                    // buttons show, and on the last page Next and Last are hidden.
                    if (intCurPage == 1)
                    {
                        this.btnFirstPage.Visibility = Visibility.Hidden;
                        this.btnPrevPage.Visibility = Visibility.Hidden;
                        this.btnNextPage.Visibility = Visibility.Visible;
                        this.btnLastPage.Visibility = Visibility.Visible;
                    }
                    else if (intCurPage > 1 && intCurPage < mintTotalPage)
                    {
                        this.btnFirstPage.Visibility = Visibility.Visible;
                        this.btnPrevPage.Visibility = Visibility.Visible;
                        this.btnNextPage.Visibility = Visibility.Visible;
                        this.btnLastPage.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.btnFirstPage.Visibility = Visibility.Visible;
                        this.btnPrevPage.Visibility = Visibility.Visible;
                        this.btnNextPage.Visibility = Visibility.Hidden;
                        this.btnLastPage.Visibility = Visibility.Hidden;
                    }
                }
                int intStart = mintPageSize * (intCurPage - 1);
                if (intStart < 0)
                    intStart = 0;
                int intEnd = intStart + mintPageSize - 1;
                if (intEnd > mDataTable.Rows.Count - 1 )
                    intEnd = mDataTable.Rows.Count - 1;

                // An empty result unbinds the grid instead of paging an empty table.
                if (mintTotal > 0)
                {
                    this.grd.ItemsSource = gFun.DataTablePaging(mDataTable, intStart, mintPageSize).DefaultView;
                }
                else
                {
                    this.grd.ItemsSource = null;
                }

                // The grid is shown only after ItemsSource is set, so it stays hidden for the
                // whole of a search started by btnSearch_Click.
                SetVisible(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            this.mintCurPage = 1;
            ShowCurPage(this.mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            this.mintCurPage = this.mintTotalPage;
            ShowCurPage(this.mintCurPage);
        }

        /// <summary>
        /// Moves back one page when possible; on page 1 nothing is redrawn.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (this.mintCurPage > 1)
            {
                this.mintCurPage--;
                ShowCurPage(this.mintCurPage);
            }
            else if ((this.mintCurPage < 1))
            {
                this.mintCurPage = 1;
            }
        }

        /// <summary>
        /// Moves forward one page unless already on or past the last page; in that case the page
        /// number is pinned to mintTotalPage without redrawing.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (this.mintCurPage >= this.mintTotalPage)
            {
                this.mintCurPage = mintTotalPage;
            }
            else
            {
                this.mintCurPage += 1;
                ShowCurPage(this.mintCurPage);
            }
        }
        
        /// <summary>
        /// Every search restarts on page 1, hides the grid, reloads all rows and then pages them.
        /// The button stays disabled until the finally block, so the user cannot click it again
        /// while the query is awaited.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {           
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                this.btnSearch.IsEnabled = false;
                this.mintCurPage = 1;
                SetVisible(false);
                await LoadDataFromDB();
                ShowCurPage(this.mintCurPage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                this.btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;                
            }
        }

        /// <summary>
        /// Exports the whole result in mDataTable, not just the current page, together with the
        /// totals shown on screen and the per-currency list. Dates are formatted only when set; a
        /// missing date goes to the export as null.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            String dateStart=null;
            String dateEnd=null;
            try
            {
                // An empty result shows text 30022 from the language file and exports nothing.
                if (this.mDataTable.Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }
                this.btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                if (this.dateFrom.SelectedDate.HasValue)
                {
                    dateStart = gFun.FormatDate(this.dateFrom.SelectedDate.Value);
                }

                if (this.dateTo.SelectedDate.HasValue)
                {
                    dateEnd = gFun.FormatDate(this.dateTo.SelectedDate.Value);
                }

                // Totals are read from the text boxes that ShowSummary filled, so the export
                // carries the same formatted figures the user sees.
                string txtTotalQtyValue = this.txtTotalQty.Text;
                string txtCurrencyCodeTotalValue = this.txtCurrencyCodeTotal.Text;
                string txtSymbolTotalAmountTotalValue = this.txtSymbolTotalAmount.Text;
                string txtTotalAmountTotalValue = this.txtTotalAmount.Text;
                string txtTotalAmountTaxInclusiveTotalValue = this.txtTotalAmountTaxInclusive.Text;                
                string txtTotalTaxValue = this.txtTotalTax.Text;
                                              
                ExcelHelper.ExportSalesDetail(this.mDataTable, dateStart, dateEnd, txtTotalQtyValue, txtCurrencyCodeTotalValue, txtSymbolTotalAmountTotalValue, txtTotalAmountTotalValue, txtTotalAmountTaxInclusiveTotalValue, txtTotalTaxValue, true, this.mlstSummaryByCurrency);
                            
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                this.btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Delegates to the hosting window, which the cast requires to be a MainWindow.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int msgId)
        {
            ((MainWindow)(Window.GetWindow(this))).OpenTab(sender, e, msgId);
        }

        /// <summary>
        /// Closes the shared small tooltip when the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Decides whether the current user may edit voucher strSbid. Admins always may, non-admins
        /// without the edit right never may, and editors allowed to edit other users' vouchers
        /// always may. Otherwise the answer comes from the has_right_edit column that
        /// LoadDataFromDB computed, looked up only among the rows of the current page.
        /// </summary>
        private bool HasRightModifyVoucher(string strSbid)
        {
            //check rights
            bool blnHasRightModify = false;
            try
            {
                if (gVar.gUser.IsAdmin == 1)
                    blnHasRightModify = true;
                else if (gVar.gUser.SbEdit == 1)
                {
                    if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        blnHasRightModify = true;
                    }
                    else
                    {
                        // The page range mirrors ShowCurPage: with 10 rows per page, page 2 scans
                        // rows 10 to 19, trimmed to the last row of the table.
                        int intStart = mintPageSize * (mintCurPage - 1);
                        if (intStart < 0)
                            intStart = 0;
                        int intEnd = intStart + mintPageSize - 1;
                        if (intEnd > mDataTable.Rows.Count - 1)
                            intEnd = mDataTable.Rows.Count - 1;
                        // The first row with this sbid decides the result, because both branches
                        // break; a voucher not found on the current page gives false.
                        for (int i = intStart; i <= intEnd; i++)
                        {
                            if (strSbid == mDataTable.Rows[i]["sbid"].ToString())
                            {
                                if (Int32.Parse(mDataTable.Rows[i]["has_right_edit"].ToString()) == 1)
                                {
                                    blnHasRightModify = true;
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnHasRightModify;
        }

        /// <summary>
        /// Opens the selected voucher in mode 2 when HasRightModifyVoucher allows editing,
        /// otherwise in mode 3. mstrSbid comes from grd_SelectionChanged, so a double-click with no
        /// selected row does nothing.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrSbid == null)
                    return;
                int iOpType;
                if (HasRightModifyVoucher(mstrSbid))
                    iOpType = 2;
                else
                    iOpType = 3;   //view only
                this.ViewEdit(sender, e, mstrSbid, iOpType);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds one summary entry per currency_id in mDataTable, taking code and symbol from the
        /// first row of each group and summing amount, tax and tax-inclusive amount in that
        /// currency without conversion. It depends on ShowSummary having run first to set
        /// mblnHasMultiCurrencyInDS; for a single-currency result it returns early and the panel
        /// stays collapsed, as LoadDataFromDB left it.
        /// </summary>
        private void SummaryByCurrency()
        {
            decimal decTax = 0;
            decimal decTaxedAmount = 0;

            try
            {
                if (this.mblnHasMultiCurrencyInDS == false)
                    return;

                var groups =
                      from r in mDataTable.Rows.Cast<DataRow>()
                      group r by r["currency_id"] into g
                      select g;

                foreach (var group in groups)
                {
                    string strCurrencyCode = group.First()["currency_code_new"].ToString();
                    string strCurrencySymbol = group.First()["currency_symbol_new"].ToString();
                    decimal decAmountSum = group.Sum(r => Convert.ToDecimal(r["amount_new"]));
                                        
                    // With sales tax off, decTax and decTaxedAmount stay 0, so each entry carries
                    // zero tax and IsVisibleTax is false.
                    if (gVar.SysPara.EnabledSalesTax)
                    {
                      decTax = group.Sum(r => Convert.ToDecimal(r["tax_new"]));
                      decTaxedAmount = group.Sum(r => Convert.ToDecimal(r["taxed_amount_new"]));
                    }

                    this.mlstSummaryByCurrency.Add(
                         new SalesSummaryModel() 
                         {
                             CurrencySymbol= strCurrencySymbol, 
                             CurrencyCode= strCurrencyCode, 
                             TotalAmount = gFun.Thousands(decAmountSum, gVar.SysPara.AmountDP),
                             TotalTax = gFun.Thousands(decTax, gVar.SysPara.AmountDP),
                             TotalTaxedAmount= gFun.Thousands(decTaxedAmount, gVar.SysPara.AmountDP),
                             IsVisibleTax   = gVar.SysPara.EnabledSalesTax
                         }
                    );
                    
                }
                this.itemsSummaryByCurrency.ItemsSource = this.mlstSummaryByCurrency;
                this.itemsSummaryByCurrency.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills the total quantity, amount, tax and tax-inclusive amount for the whole result and
        /// sets the currency code and symbol shown beside them. When the rows mix currencies, each
        /// row's amount, tax and tax-inclusive amount is multiplied by its ex_rate and rounded to
        /// AmountDP before adding, so the totals are in one currency; a row of 100.00 at ex_rate
        /// 7.2 adds 720.00. The method also rewrites voucher_date_new in every row to the system
        /// date format.
        /// </summary>
        private void ShowSummary()
        {
            string strPrimaryCurrencySymbol;
            string strPrimaryCurrencyCode;
            bool blnHasMultiCurrencyInDS;

            int i;
            decimal decQty;
            decimal decAmount;
            decimal decTaxAmount = 0;
            decimal decTax = 0;
            decimal decExRate;

            decimal decTotalQty = 0;
            decimal decTotalAmount = 0;
            decimal decTotalAmountTaxInclusive = 0;
            decimal decTotalTax = 0;

            try
            {
                if (gVar.SysPara.EnableMCurrencySales == true)
                {//multi currency
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref this.moCurrency, this.mDataTable);

                    blnHasMultiCurrencyInDS = this.moCurrency.HasMultiCurrenciesInQuery;
                    strPrimaryCurrencySymbol = this.moCurrency.CurrencySymbol;
                    strPrimaryCurrencyCode = this.moCurrency.CurrencyCode;
                }
                else
                {//no multi currency
                    moCurrency = gVar.PrimaryCurrency;

                    strPrimaryCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    strPrimaryCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    blnHasMultiCurrencyInDS = false;
                }
                // Saved for SummaryByCurrency, which LoadDataFromDB calls right after this method.
                this.mblnHasMultiCurrencyInDS = blnHasMultiCurrencyInDS;

                this.txtCurrencyCodeTotal.Text = strPrimaryCurrencyCode;
                this.txtSymbolTotalAmount.Text = strPrimaryCurrencySymbol;
                this.txtSymbolTotalAmountTaxInclusive.Text = strPrimaryCurrencySymbol;

                for (i = 0; i < this.mDataTable.Rows.Count; i++)
                {
                    // The date is rewritten in place in mDataTable, so both the grid and the
                    // export get the system-formatted string.
                    this.mDataTable.Rows[i]["voucher_date_new"] = gFun.FoarmatDateTimeWithSysFormat(this.mDataTable.Rows[i]["voucher_date_new"].ToString());
                    decQty = decimal.Parse(this.mDataTable.Rows[i]["qty_new"].ToString());
                    decAmount = decimal.Parse(this.mDataTable.Rows[i]["amount_new"].ToString());
                    decExRate = decimal.Parse(this.mDataTable.Rows[i]["ex_rate"].ToString());

                    // Tax figures are parsed only when sales tax is on, because LoadDataFromDB
                    // selects taxed_amount_new and tax_new only under the same flag.
                    if (gVar.SysPara.EnabledSalesTax)
                    {
                        decTaxAmount = decimal.Parse(this.mDataTable.Rows[i]["taxed_amount_new"].ToString());
                        decTax = decimal.Parse(this.mDataTable.Rows[i]["tax_new"].ToString());
                    }

                    // Quantities are summed without any exchange-rate conversion.
                    decTotalQty += decQty;

                    if (blnHasMultiCurrencyInDS == true)
                    {
                        decAmount = gFun.MyRound(decAmount * decExRate, gVar.SysPara.AmountDP);
                        if (gVar.SysPara.EnabledSalesTax)
                        {
                            decTaxAmount = gFun.MyRound(decTaxAmount * decExRate, gVar.SysPara.AmountDP);
                            decTax = gFun.MyRound(decTax * decExRate, gVar.SysPara.AmountDP);
                        }
                    }
                    decTotalAmount += decAmount;

                    if (gVar.SysPara.EnabledSalesTax)
                    {
                        decTotalAmountTaxInclusive += decTaxAmount;
                        decTotalTax += decTax;
                    }
                }
                this.txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP);
                this.txtTotalAmount.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);

                // With tax off the tax text boxes are left unchanged; Permission collapses their
                // panels.
                if (gVar.SysPara.EnabledSalesTax)
                {
                    this.txtTotalTax.Text = gFun.Thousands(decTotalTax, gVar.SysPara.AmountDP);
                    this.txtTotalAmountTaxInclusive.Text = gFun.Thousands(decTotalAmountTaxInclusive, gVar.SysPara.AmountDP);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        
        /// <summary>
        /// Builds and runs the single query behind a search. The column list grows with the enabled
        /// features, and the brand, batch and currency tables are joined only when those features
        /// are on. The WHERE clause combines owner, invoice and return voucher types, dates,
        /// document type, warehouse, keywords, customer and goods code. The rows land in
        /// mDataTable, and then ShowSummary and SummaryByCurrency run in that order.
        /// </summary>
        private async Task LoadDataFromDB()
        {
            try
            {
                // The per-currency list is cleared and its panel hidden first, because
                // SummaryByCurrency only appends and only shows the panel again for a
                // mixed-currency result.
                this.mlstSummaryByCurrency.Clear();
                this.itemsSummaryByCurrency.ItemsSource = null;
                this.itemsSummaryByCurrency.Visibility = Visibility.Collapsed;
                List<MySqlParameter> lstParams = new List<MySqlParameter>();
                string strSQL = "SELECT distinct stock_io.row_id,stock_io.is_small_unit,stock_io.sort_id";

                if (gVar.SysPara.EnabledBarcode)
                    strSQL += " ,goods.barcode";
                strSQL += " ,goods.goods_code,goods.goods_name, goods.model,goods.spec";
                if (gVar.SysPara.EnabledBrand)
                    strSQL += ",brand.brand_name";
                if (gVar.SysPara.EnabledCustomerPONo)
                    strSQL += ",sb.customer_po_no";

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
                }

                strSQL += " ,warehouse.warehouse_name ";

                if (gVar.SysPara.EnabledBatchNo == true)
                {
                    strSQL += ",goods_batch_no.batch_no ";
                    if (gVar.SysPara.EnabledExpirationDate)
                        strSQL += ",goods_batch_no.displayed_expiration_date";
                }

                strSQL += ",current_unit.unit_name as unit_name_new ";
                // Quantity is negated and rounded to QtyDP; unit price is rounded to PriceDP.
                strSQL = strSQL + " ,round(-stock_io.qty," + gVar.SysPara.QtyDP.ToString() + ") as qty_new";
                strSQL = strSQL + " ,round(stock_io.unit_price," + gVar.SysPara.PriceDP.ToString() + ") as unit_price_new";


                if (gVar.SysPara.EnabledSingleRowDiscount)
                {
                    strSQL = strSQL + " ,round(stock_io.price_after_discount," + gVar.SysPara.PriceDP.ToString() + ") as disc_price_new";
                    // When gblnIsInstalledInternationalSW is set, the stored discount_rate is
                    // shown as 100 minus itself, so a stored 85 appears as 15%; otherwise it is
                    // shown as stored.
                    if (gVar.gblnIsInstalledInternationalSW)
                        strSQL += ",CONCAT(round(100-stock_io.discount_rate,2),'%') as discount_rate_new";
                    else
                        strSQL += ",CONCAT(round(stock_io.discount_rate,2),'%') as discount_rate_new";
                }


                // FORMAT turns the amount into text with AmountDP decimals, using the MySQL locale
                // returned by GetMySQLLocale; the tax columns below are formatted the same way.
                strSQL = strSQL + " ,FORMAT(stock_io.amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as amount_new";


                if (gVar.SysPara.EnabledSalesTax)
                {
                    strSQL = strSQL + ",CONCAT(round(stock_io.tax_rate," + gVar.SysPara.TaxRateDP.ToString() + "),'%') as tax_rate_new";
                    strSQL = strSQL + ",FORMAT(stock_io.taxed_disc_price," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as taxed_price_new";
                    strSQL = strSQL + ",FORMAT(stock_io.taxed_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as taxed_amount_new,FORMAT(stock_io.tax," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as tax_new ";
                }

                strSQL += ",stock_io.remark ";

                // With gblnIsInstalledInternationalSW set, sales show the invoice number and
                // returns show the voucher number; otherwise the voucher number is used for both.
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    strSQL += ",if(sb.is_return=0,sb.invoice_no,sb.voucher_no) as doc_no ";
                }
                else 
                {
                    strSQL += ",sb.voucher_no as doc_no";
                }
                

                strSQL += " ,so.voucher_no as so_no";
                // doc_type and customer_name are resolved in SQL: returns and sales get their
                // voucher type names, and cash or member reserved customers get language-file
                // labels instead of the stored name.
                strSQL = strSQL + ",sb.sbid,sb.voucher_date,sb.is_return  ,DATE_FORMAT(sb.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new,(case when sb.is_return=1 then " + gFun.SngQuote(sysFun.GetVoucherTypeName(4)) + " else " + gFun.SngQuote(sysFun.GetVoucherTypeName(3)) + " end ) as doc_type ,(case when customer_supplier.is_reserved=" + ((byte)gVar.CS_Reserved_Type.CASH).ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10518")) + " when customer_supplier.is_reserved=" + ((byte)gVar.CS_Reserved_Type.MEMBER).ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10519")) + " else customer_supplier.cs_name end) as customer_name ,customer_supplier.cs_code";
                strSQL += ",stock_io.currency_id,stock_io.ex_rate ";

                // ex_rate_new is empty for rows in the primary currency and otherwise reads "1
                // CODE = rate" followed by the primary code. currency_code_and_symbol joins code
                // and symbol with a space when they differ (STRCMP non-zero) and is the code plus
                // a trailing space when they are equal. Without multi-currency, all three currency
                // columns are constants built from the primary currency.
                if (gVar.SysPara.EnableMCurrencySales == true)
                {
                    strSQL += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                    strSQL = strSQL + ",if(stock_io.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString() + ",''," + "Concat('1 ',currency.currency_code,' = ', FORMAT(stock_io.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString() + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")" + ") as ex_rate_new ";
                    strSQL += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    strSQL = strSQL + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strSQL += ",1 as ex_rate_new ";
                    strSQL = strSQL + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSQL = strSQL + "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                }

                // has_right_edit repeats the rules of HasRightModifyVoucher in SQL: 1 for admins,
                // 1 for editors allowed to edit others' vouchers, 1 for editors on vouchers they
                // created, and 0 otherwise. The user flags are inlined as numbers, so only the
                // created_by test varies from row to row.
                strSQL = strSQL + " ,(case when " + gVar.gUser.IsAdmin.ToString() + "=1 then 1 " + " when (" + gVar.gUser.SbEdit.ToString() + "=1 and " + gVar.gUser.EditOtherVoucher.ToString() + "=1) then 1 " + " when (" + gVar.gUser.SbEdit.ToString() + "=1 and " + gVar.gUser.EditOtherVoucher.ToString() + "=0 and sb.created_by=" + gVar.gUser.UserID.ToString() + ") then 1 " + " when (" + gVar.gUser.SbEdit.ToString() + "=1 and " + gVar.gUser.EditOtherVoucher.ToString() + "=0 and sb.created_by!=" + gVar.gUser.UserID.ToString() + ") then 0 else 0 end) as has_right_edit ";

                strSQL += ",prepare_person.fullname as prepared_by_name,sales.fullname as sales_name ";

                strSQL += " from stock_io  " +
                        " inner join goods on goods.goods_id=stock_io.goods_id  " +
                        " left join unit as current_unit on current_unit.unit_id=stock_io.unit_id ";
                if (gVar.SysPara.EnabledBrand)
                    strSQL += " left join brand on brand.brand_id = goods.brand_id ";

                if (gVar.SysPara.EnabledBatchNo)
                    strSQL += " left join goods_batch_no on goods_batch_no.batch_id =stock_io.batch_id ";

                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL += " left join currency on stock_io.currency_id=currency.row_id ";
                }

                strSQL += " left join warehouse on warehouse.warehouse_id=stock_io.warehouse_id " +
                        " left join sb on sb.sbid=stock_io.voucher_id " +
                        " left join so on so.soid=stock_io.soid " +
                        " left join employee as sales on sales.row_id=sb.sales_id " +
                        " left join user as prepare_person on prepare_person.user_id=sb.created_by " +
                        " left join customer_supplier on customer_supplier.row_id=sb.customer_id ";

                // Only Invoice and Return stock movements of the current owner are selected.
                string strSQLWhere = " where stock_io.owner_id=" + gVar.gstrOwnerID + " and " +
                                     " stock_io.voucher_type_id in (" + ((int)gVar.VoucherType.Invoice).ToString() + "," + ((int)gVar.VoucherType.Return).ToString() + ")";

                if (this.dateFrom.SelectedDate.HasValue)
                {
                    // FormatDateTime gets false as its second argument for the start bound and
                    // true for the end bound; both comparisons include the bound itself.
                    strSQLWhere = strSQLWhere + " and stock_io.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(this.dateFrom.SelectedDate.Value, false, false));
                }

                if (this.dateTo.SelectedDate.HasValue)
                {
                    strSQLWhere = strSQLWhere + " and stock_io.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(this.dateTo.SelectedDate.Value, true, false));
                }

                // A document-type value of 10 keeps only rows with sb.is_return=0, and 11 keeps
                // only is_return=1; any other value adds no filter.
                if (this.cboDocType.SelectedValue != null)
                {
                    string strSelectedValue = this.cboDocType.SelectedValue.ToString();
                    if (Int32.Parse(strSelectedValue) == INDEX_MODEL)
                        strSQLWhere += " and sb.is_return=0";
                    else if (Int32.Parse(strSelectedValue) == INDEX_SPEC)
                        strSQLWhere += " and sb.is_return=1";
                }

                // Warehouse and customer ids are passed as MySqlParameter values; the other
                // filters are written into the SQL text.
                if (cboWarehouse.SelectedValue != null)
                {
                    strSQLWhere += " and stock_io.warehouse_id=@warehouse_id";
                    lstParams.Add(new MySqlParameter("@warehouse_id", cboWarehouse.SelectedValue.ToString()));
                }

                String strKeywords = this.txtKeywords.Text.Trim();
                // All keyword tests are OR-ed inside one pair of parentheses, so a row matches if
                // any enabled field matches the keyword, and the group is AND-ed with the other
                // filters.
                if (strKeywords.Length > 0)
                {
                    strSQLWhere = strSQLWhere + " and (goods.goods_code like " + gFun.SqlLike(strKeywords) + 
                                                " or goods.goods_name like " + gFun.SqlLike(strKeywords);

                    if (gVar.SysPara.EnabledBrand)
                        strSQLWhere = strSQLWhere + " or brand.brand_name like " + gFun.SqlLike(strKeywords);

                    if (gVar.SysPara.EnabledBarcode)
                        strSQLWhere = strSQLWhere + " or goods.barcode like " + gFun.SqlLike(strKeywords);

                    // When GS1 DataBar parsing is enabled and the keyword parses as GS1, its GTIN
                    // is also matched against the barcode.
                    if (gVar.SysPara.enabledGs1DatabarExpandedComposite)
                    {
                        GS1Class oGs1 = sysFun.ParseGS1(strKeywords);
                        if (oGs1 != null)
                            strSQLWhere = strSQLWhere + " or goods.barcode like " + gFun.SqlLike(oGs1.GTIN);
                    }

                    if (gVar.SysPara.EnabledCustomerPONo)
                        strSQLWhere = strSQLWhere + " or sb.customer_po_no like " + gFun.SqlLike(strKeywords);
                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        if (gVar.SysPara.EnabledGoodsUDF1)
                            strSQLWhere = strSQLWhere + " or goods.udf1 like " + gFun.SqlLike(strKeywords);

                        if (gVar.SysPara.EnabledGoodsUDF2)
                            strSQLWhere = strSQLWhere + " or goods.udf2 like " + gFun.SqlLike(strKeywords);

                        if (gVar.SysPara.EnabledGoodsUDF3)
                            strSQLWhere = strSQLWhere + " or goods.udf3 like " + gFun.SqlLike(strKeywords);

                        if (gVar.SysPara.EnabledGoodsUDF4)
                            strSQLWhere = strSQLWhere + " or goods.udf4 like " + gFun.SqlLike(strKeywords);

                        if (gVar.SysPara.EnabledGoodsUDF5)
                            strSQLWhere = strSQLWhere + " or goods.udf5 like " + gFun.SqlLike(strKeywords);
                    }
                    strSQLWhere = strSQLWhere + " or goods.model like " + gFun.SqlLike(strKeywords) +
                                                " or goods.spec like " + gFun.SqlLike(strKeywords) +
                                                " or goods.remark like " + gFun.SqlLike(strKeywords) +
                                                " or sb.voucher_no like " + gFun.SqlLike(strKeywords)+

                                                " or sb.invoice_no like "+ gFun.SqlLike(strKeywords) +
                                                " or sb.description like " + gFun.SqlLike(strKeywords) +
                                                " or so.voucher_no like " +gFun.SqlLike(strKeywords)+ 
                                                ")";
                }

                // The customer filter needs both a selected value and non-empty text, so clearing
                // the combo text drops the filter even if a value is still selected.
                if (cboCustomer.SelectedValue != null && cboCustomer.Text.Trim().Length > 0)
                {
                    strSQLWhere = strSQLWhere + " and sb.customer_id=@customer_id";
                    lstParams.Add(new MySqlParameter("@customer_id", cboCustomer.SelectedValue.ToString()));
                }


                String strGoodsCode = txtGoodsCode.Text.Trim();
                if ( strGoodsCode.Length > 0)
                {
                    strSQLWhere = strSQLWhere + " and goods.goods_code like " + gFun.SqlLike(strGoodsCode);
                }

                // strSQLWhere always holds at least the owner and voucher-type tests, so it is
                // always appended.
                if (strSQLWhere.Length > 0)
                    strSQL += strSQLWhere;
                // Newest vouchers come first, then rows are ordered by document number, and within
                // a voucher by the stored line order.
                strSQL += " order by sb.voucher_date desc,doc_no asc,stock_io.sort_id asc,stock_io.row_id asc";

                this.mDataTable= await MySqlUtil.GetDataTableAsync(strSQL, null, null, lstParams.ToArray()); 
                // mintTotal drives the page count in ShowCurPage and the record counter.
                mintTotal = this.mDataTable.Rows.Count;

                this.txtTotalRecords.Text = this.mintTotal.ToString();
                this.ShowSummary();
                this.SummaryByCurrency();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        
        /// <summary>
        /// The view icon's Tag holds the voucher id, and it always opens in mode 3.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strSbid = (sender as System.Windows.Controls.Image).Tag.ToString();
                ViewEdit(sender, e, strSbid, 3);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Return in the keyword box starts a search through the same click path as the button.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); /* raise click event of button */
            }
        }
        
        /// <summary>
        /// Numbers rows across pages: on page 3 with 10 rows per page, the first row gets 0 + 1 + 2
        /// * 10 = 21.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
             e.Row.Header = e.Row.GetIndex() + 1+ (mintCurPage-1)*this.mintPageSize;

        }

        /// <summary>
        /// Runs the same loading and binding steps as the combo's mouse handler without replaying a
        /// keystroke; LoadDataAsync calls it before preselecting a customer.
        /// </summary>
        private async Task SetcboCustomerItemsSource()
        {
            try
            {
                if (gVar.gcolCustomers.Count == 0 || this.mcolCustomers.Count == 0  || gVar.NeedRefreshCustomer_Sold || gVar.NeedReloadCustomerComboBox)
                {
                    await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }

                if (cboCustomer.ItemsSource == null || (this.cboCustomer.Items.Count == 0 && this.cboCustomer.Text.Trim().Length <= 0))
                    cboCustomer.ItemsSource = mcolCustomers;  
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtKeywordsItemCode_KeyDown(object sender, KeyEventArgs e)
        {

        }
        
        /// <summary>
        /// The edit icon's Tag holds the voucher id, and it opens in mode 2.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strSbid = (sender as System.Windows.Controls.Image).Tag.ToString();
                ViewEdit(sender, e, strSbid, 2);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens voucher strSbid in a MainWindow tab. A query on sb decides the kind: returns open
        /// tab id 11 with override "-1", and other vouchers open tab id 10 with no override;
        /// intOpType is passed through unchanged. Because the method is async void, callers
        /// continue before the tab opens, and errors are shown here.
        /// </summary>
        private async void ViewEdit(object sender, MouseButtonEventArgs e, string strSbid,int intOpType)
        {
            try
            {
                int intIndex;
                string strOverride;
                if (await MySqlUtil.ExistsAsync("select sbid from sb where sbid=@sbid and is_return=1 ", null, null, new MySqlParameter("@sbid", strSbid)))
                {
                    intIndex = INDEX_SPEC;
                    strOverride= (-1).ToString();
                }
                else
                {
                    intIndex = INDEX_MODEL;
                    strOverride = null;
                }
                ((MainWindow)(Window.GetWindow(this))).OpenTab(sender, e, intIndex, intOpType, strSbid, strOverride);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the dropdown on the first typed character so filter results are visible while
        /// typing.
        /// </summary>
        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!((ComboBox)(sender)).IsDropDownOpen)
            {
                ((ComboBox)(sender)).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Saves "1" for this user under message id 53 and key SHOW_CURRENCY_SYMBOL; the first-load
        /// check means a state set while loading is not written back.
        /// </summary>
        private void chkExportCurrencySymbol_Checked(object sender, RoutedEventArgs e)
        {
            if (this.mblnIsFirstTimeLoading)
                return;
            sysFun.WriteIniByMsgIDAndUser(53, "SHOW_CURRENCY_SYMBOL", "1");
        }

        /// <summary>
        /// Saves "0" for the same key, under the same first-load rule.
        /// </summary>
        private void chkExportCurrencySymbol_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.mblnIsFirstTimeLoading)
                return;
            sysFun.WriteIniByMsgIDAndUser(53, "SHOW_CURRENCY_SYMBOL", "0");
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, this.grd);
        }

        /// <summary>
        /// Tracks the selected row's sbid for double-click handling and closes the tooltip; the
        /// selected item is a DataRowView because ShowCurPage binds the grid to a DataTable's
        /// DefaultView.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (this.grd.SelectedItem != null)
                {
                    DataRowView oRowView = (DataRowView)this.grd.SelectedItem;
                    this.mstrSbid = oRowView.Row["sbid"].ToString();
                }
                else
                    this.mstrSbid = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboGoodsCategory_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
