/*
 * Lists sales order detail lines with their ordered, shipped and unshipped quantities, filtered by
 * order date, ship date, keywords, customer and order status, and optionally shows prices, tax and
 * currency. InitAsync prepares the filters and grid columns. UserControl_Loaded then raises the
 * search button, whose handler runs LoadDataFromDB to build a MySQL query and load every matching
 * row into mDataTable; ShowSummary totals the quantities and ShowCurPage slices that table into
 * pages in memory. The pager buttons, page size combo, export and edit-rights check all read the
 * shared mDataTable, mintTotal, mintCurPage, mintPageSize and mintTotalPage fields, so a search
 * must have completed before they work. Selecting a row stores its soid, and double-click or the
 * row icons open that order in a MainWindow tab.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;

namespace seltalor.Sale
{
    /// <summary>
    /// SOFollowUp.xaml 的交互逻辑
    /// </summary>
    public partial class SOFollowUp : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Positions in grd.Columns that the visibility code switches by index. Inserting or
        /// reordering columns in the grid shifts every position after the change, so these
        /// constants must change with it.
        /// </summary>
        const int INDEX_CUSTOMER_PO_NO = 6;
        const int INDEX_MODEL = 9;
        const int INDEX_SPEC = 10;
        const int INDEX_BRAND = 11;
        const int INDEX_BARCODE = 12;
        const int INDEX_CURRENCY = 18;
        const int INDEX_EX_RATE = 19;
        const int INDEX_UNIT_PRICE = 20;
        const int INDEX_OFF = 21;
        const int INDEX_DISC_PRICE = 22;
        const int INDEX_AMOUNT = 23;
        const int INDEX_TAX_RATE = 24;
        const int INDEX_TAX_INCLUSIVE_PRICE = 25;
        const int INDEX_TAXED_AMOUNT = 26;
        const int INDEX_UDF1 = 28;

        /// <summary>
        /// Last key event from cboCustomer_KeyUp, kept so the mouse-down handler can replay a
        /// pending customer search once and then clear it.
        /// </summary>
        KeyEventArgs mLastKeyEventSearch;
        /// <summary>
        /// This form's own copy of the customer list, filled by LoadCustomers. It is the combo box
        /// ItemsSource and the source both search calls filter.
        /// </summary>
        ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();

        /// <summary>
        /// Every row of the last search. Paging, the summary, export and the edit-rights check all
        /// read this table, and it stays null until LoadDataFromDB has loaded once.
        /// </summary>
        DataTable mDataTable;
        /// <summary>
        /// Computed by ShowCurPage from mintTotal and mintPageSize; at least 1 after any render.
        /// </summary>
        int mintTotalPage;
        int mintTotal;
        /// <summary>
        /// soid of the selected grid row, or null when nothing is selected; set in
        /// grd_SelectionChanged.
        /// </summary>
        string mstrSoid;
        /// <summary>
        /// Show-price setting captured when the query was built, so export follows the columns
        /// actually fetched rather than the checkbox's current state.
        /// </summary>
        int mintIsShowPrice;

        int mintCurPage = 1;
        int mintPageSize = 10;
        /// <summary>
        /// While true, cboPageSize_SelectionChanged ignores changes, so InitCtrls can fill the page
        /// size combo without triggering a re-render. The first Loaded event clears it and runs the
        /// first search.
        /// </summary>
        bool mblnIsFirstTimeLoading = true;
        CurrencyClass moCurrency = new CurrencyClass();
        public SOFollowUp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Order matters here: InitCtrls restores chkShowPrice from the INI before
        /// SetVisibleForShowPrice reads it, and the grid stays hidden until ShowCurPage first
        /// renders a page. The wait cursor is reset in finally even when an exception is shown.
        /// </summary>
        public async Task InitAsync()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                await InitCtrls();
                SetVisibleForShowPrice();
                Permission();
                SetVisible(false);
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
        /// Passes true as the reload argument, so the customer list is read again from the database
        /// rather than reused.
        /// </summary>
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            await LoadCustomers(true, true);
        }

        /// <summary>
        /// Hidden, not Collapsed, keeps the grid's and bottom panel's layout space while they are
        /// invisible, so the surrounding filters do not jump around during a search.
        /// </summary>
        private void SetVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    this.grd.Visibility = Visibility.Visible;
                    spBottom.Visibility = Visibility.Visible;

                }
                else
                {
                    this.grd.Visibility = Visibility.Hidden;
                    spBottom.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A page size change re-slices the already loaded mDataTable from page 1 without querying
        /// again. A numeric selection is saved per user; a null selection falls back to 500 and is
        /// not saved.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnIsFirstTimeLoading != true)
            {

                this.mintCurPage = 1;

                if (this.cboPageSize.SelectedValue == null)
                {
                    this.mintPageSize = 500;
                }
                else
                {
                    this.mintPageSize = int.Parse(this.cboPageSize.SelectedValue.ToString());
                    if (this.cboPageSize.SelectedValue != null)
                    {
                        Util.sysFun.WriteIniByMsgIDAndUser(5, "PAGE_SIZE", this.cboPageSize.SelectedValue.ToString());
                    }
                }

                this.ShowCurPage(this.mintCurPage);
            }
        }

        /// <summary>
        /// On Enter, an exact match fires the search button, while no selection or no match runs
        /// the customer filter instead. Other keys run the filter only when the text is blank, so
        /// typing letters alone does not filter here.
        /// </summary>
        private async void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnIsSearch = false;
            try
            {
                // Stored before any branch so that cboCustomer_PreviewMouseLeftButtonDown can
                // replay this key later.
                mLastKeyEventSearch = e;
                if (e.Key == Key.Return)
                {
                    bool blnIsMatch = sysFun.cboCSTextMatch(sender, mcolCustomers);
                    if ((sender as ComboBox).SelectedValue == null || !blnIsMatch)
                    {
                        blnIsSearch = true;
                    }
                    else if (blnIsMatch == true)
                    {
                        this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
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
                    // The customer list is loaded lazily on the first search; the global reload
                    // flag decides whether it comes from the database again.
                    if (mcolCustomers.Count == 0)
                    {
                        await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                    }
                    if (mcolCustomers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolCustomers);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Asks sysFun to fill the shared customer collection, then copies it into mcolCustomers
        /// and binds it to cboCustomer. This form's refresh flag is cleared only when the load
        /// reports success. When blnShowWaitCursors is false the cursor is left untouched, so a
        /// caller's own wait cursor survives.
        /// </summary>
        private async Task LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                if (await sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    sysFun.CopyCSFromGlobal(this.cboCustomer, ref mcolCustomers, true, false, false, true);
                    gVar.NeedRefreshCustomer_SO_FOLLOW_UP = false;
                }

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Reloads customers when the global or local list is empty or either refresh flag is set.
        /// It rebinds ItemsSource if it was lost, or if the list is empty and the text is blank. It
        /// then replays the last non-Enter key search once when nothing is selected.
        /// </summary>
        private async void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (gVar.gcolCustomers.Count == 0 || mcolCustomers.Count == 0 || Util.gVar.NeedRefreshCustomer_SO_FOLLOW_UP == true
                    || Util.gVar.NeedReloadCustomerComboBox)
                {
                    await LoadCustomers(true, Util.gVar.NeedReloadCustomerComboBox);
                }
                if (this.cboCustomer.ItemsSource == null || (this.cboCustomer.Items.Count == 0 && this.cboCustomer.Text.Trim().Length <= 0))
                {
                    this.cboCustomer.ItemsSource = mcolCustomers;
                }
                if (this.cboCustomer.SelectedValue == null && mLastKeyEventSearch != null && mLastKeyEventSearch.Key != Key.Return)
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolCustomers);
                    // Cleared so the same key event is not replayed on the next click.
                    mLastKeyEventSearch = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The export button is visible for admins or users with the SO follow-up export right;
        /// otherwise it is Collapsed, so it takes no space.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.SoFollowUpExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    this.btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnExport.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Collapses all nine price columns, then reveals only those the checkbox and system
        /// parameters allow. Example: show price on, sales tax on, single-row discount off,
        /// multi-currency off and a primary currency code set gives unit price, tax rate,
        /// tax-inclusive price, taxed amount and currency; the plain amount stays hidden because
        /// the taxed amount replaces it. btnSearch_Click calls this before LoadDataFromDB, so the
        /// columns match the query built from the same checkbox.
        /// </summary>
        private void SetVisibleForShowPrice()
        {
            try
            {
                grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_OFF].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_DISC_PRICE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX_INCLUSIVE_PRICE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAXED_AMOUNT].Visibility = Visibility.Collapsed;
                if (chkShowPrice.IsChecked == true)
                {
                    grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Visible;

                    if (gVar.SysPara.EnabledSingleRowDiscount)
                    {
                        grd.Columns[INDEX_OFF].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_DISC_PRICE].Visibility = Visibility.Visible;
                    }
                    if (gVar.SysPara.EnabledSalesTax)
                    {
                        grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAX_INCLUSIVE_PRICE].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAXED_AMOUNT].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Visible;
                    }

                    // The exchange rate column appears only with multi-currency sales, because
                    // only then does the query produce a per-row rate text.
                    if (gVar.SysPara.EnableMCurrencySales)
                    {
                        grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Visible;
                    }


                    if (gVar.PrimaryCurrency.CurrencyCode != null && gVar.PrimaryCurrency.CurrencyCode.Length > 0)
                    {
                        grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Passes the salesperson refresh flag to force a reload, then clears the flag so later
        /// openings reuse the loaded list.
        /// </summary>
        private async Task LoadSalesperson()
        {
            try
            {

                await sysFun.cboLoadSalespersons(-1, this.cboSales, -1, gVar.NeedRefreshSalespersonSoFollowUp);
                if (gVar.NeedRefreshSalespersonSoFollowUp)
                {
                    gVar.NeedRefreshSalespersonSoFollowUp = false;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private async Task InitCtrls()
        {
            try
            {

                // Asked only when no reload is already pending, so a false answer here cannot
                // cancel a reload another screen requested.
                if (!gVar.NeedReloadCustomerComboBox)
                {
                    gVar.NeedReloadCustomerComboBox = await sysFun.NeedReloadCS(true);
                }
                await LoadSalesperson();
                // The page size is stored per user under message id 5, key PAGE_SIZE, and
                // defaults to 500.
                sysFun.cboLoadPaging(this.cboPageSize, sysFun.ReadIniByMsgIDAndUser(5, "PAGE_SIZE", "500"), 500);
                // Relies on cboLoadPaging leaving a selected value; this seeds mintPageSize before
                // the first search.
                this.mintPageSize = int.Parse(this.cboPageSize.SelectedValue.ToString());
                // Default start date is the first of the current month, six months back: on the
                // 17th, AddDays(-16) gives the 1st, then AddMonths(-6) moves it back half a year.
                this.dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-6);
                this.cboOrderStatus.ItemsSource = gVar.lstSalesOrderStatus;
                // Defaults the status filter to WIP, which LoadDataFromDB turns into shipped_qty <
                // order_qty, that is, lines not fully shipped.
                this.cboOrderStatus.SelectedValue = ((int)EnumSalesOrderStatus.WIP).ToString();


                // Barcode, brand, model and spec columns are shown or hidden by their own system
                // parameters, in step with the optional SELECT columns in LoadDataFromDB.
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);
                if (gVar.SysPara.EnabledCustomerPONo)
                {
                    grd.Columns[INDEX_CUSTOMER_PO_NO].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_CUSTOMER_PO_NO].Visibility = Visibility.Collapsed;
                }
                // Restores the show-price choice per user, defaulting to 0 (unchecked).
                // LoadDataFromDB writes the value back after each search.
                if (sysFun.ReadIniByID("SHOW_PRICE", gVar.gUser.UserID.ToString(), 0) == 1)
                {
                    this.chkShowPrice.IsChecked = true;
                }
                else
                {
                    this.chkShowPrice.IsChecked = false;
                }
                // Sets up the user-defined goods columns starting at grid position INDEX_UDF1,
                // matching the goods_udf1 to goods_udf5 aliases in the query.
                sysFun.InitGridUdf(grd, INDEX_UDF1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Renders one page from mDataTable. It computes the page count, clamps the requested page,
        /// sets the pager text and buttons, and binds the page's rows to the grid. A null
        /// mDataTable makes it throw, which the catch shows as a message.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {


                // Ceiling division: 23 rows at 10 per page gives 2 with remainder 3, so 3 pages.
                this.mintTotalPage = this.mintTotal / this.mintPageSize;
                if (this.mintTotal % this.mintPageSize > 0)
                {
                    this.mintTotalPage++;
                }
                // With zero rows the pager still reads "1 / 1" rather than "1 / 0".
                if (this.mintTotalPage <= 0)
                {
                    this.mintTotalPage = 1;
                }
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > this.mintTotalPage)
                {
                    intCurPage = this.mintTotalPage;
                }
                this.txtCurPageNo.Text = intCurPage.ToString() + " / " + this.mintTotalPage.ToString();
                // Single page: all pager buttons are hidden. First page: First and Prev are
                // hidden. Middle page: all four are shown. Last page: Next and Last are hidden.
                if (mintTotalPage <= 1)
                {
                    this.btnFirstPage.Visibility = Visibility.Collapsed;
                    this.btnNextPage.Visibility = Visibility.Collapsed;
                    this.btnPrevPage.Visibility = Visibility.Collapsed;
                    this.btnLastPage.Visibility = Visibility.Collapsed;
                }
                else if (intCurPage == 1)
                {
                    this.btnFirstPage.Visibility = Visibility.Collapsed;
                    this.btnPrevPage.Visibility = Visibility.Collapsed;
                    this.btnNextPage.Visibility = Visibility.Visible;
                    this.btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < this.mintTotalPage)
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
                    this.btnNextPage.Visibility = Visibility.Collapsed;
                    this.btnLastPage.Visibility = Visibility.Collapsed;
                }
                // Zero-based start row of the page: page 3 at 10 per page starts at row 20.
                // DataTablePaging receives this start and the page size.
                int intBegin = mintPageSize * (intCurPage - 1);
                if (intBegin < 0)
                {
                    intBegin = 0;
                }
                int intEnd = intBegin + mintPageSize - 1;
                if (intEnd > mDataTable.Rows.Count - 1)
                {
                    intEnd = mDataTable.Rows.Count;
                }
                // With no rows the grid is unbound rather than bound to an empty slice.
                if (mintTotal > 0)
                {
                    this.grd.ItemsSource = Util.gFun.DataTablePaging(mDataTable, intBegin, mintPageSize).DefaultView;
                }
                else
                {
                    this.grd.ItemsSource = null;
                }
                // The grid is made visible after every render, including an empty result.
                SetVisible(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Resets to page 1 and renders it from the loaded table; no database call.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            this.mintCurPage = 1;
            this.ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Uses the page count from the last ShowCurPage call.
        /// </summary>
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {

            this.mintCurPage = this.mintTotalPage;
            this.ShowCurPage(mintCurPage);

        }

        /// <summary>
        /// Renders only when the page actually moves back; on page 1 nothing is redrawn.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {

            if (this.mintCurPage > 1)
            {
                this.mintCurPage--;
                this.ShowCurPage(mintCurPage);
            }
            else if (this.mintCurPage < 1)
            {
                this.mintCurPage = 1;
            } 
        }

        /// <summary>
        /// Renders only when the page actually moves forward; otherwise mintCurPage is pinned to
        /// the last page without a redraw.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {

            if (this.mintCurPage < this.mintTotalPage)
            {
                this.mintCurPage++;
                this.ShowCurPage(mintCurPage);
            }
            else
            {
                this.mintCurPage = this.mintTotalPage;
            } 
        }


        /// <summary>
        /// Resets to page 1, hides the grid, sets the price columns from the checkbox, loads all
        /// matching rows, then shows page 1. The button is disabled during the load and re-enabled
        /// in finally, along with the cursor.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                btnSearch.IsEnabled = false;
                mintCurPage = 1;
                SetVisible(false);
                SetVisibleForShowPrice();
                await LoadDataFromDB();
                ShowCurPage(mintCurPage);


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
        /// Needs a loaded table; an empty one shows a language text and exports nothing. The totals
        /// come from the text boxes ShowSummary filled, and mintIsShowPrice tells the export
        /// whether price columns were fetched.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (mDataTable.Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }
                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                ExcelHelper.ExportSOFollowUp(mDataTable, txtTotalOrderQty.Text, txtTotalShippedQty.Text, txtTotalUnshippedQty.Text, mintIsShowPrice);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }

        }


        /// <summary>
        /// Requires the control to be hosted in a MainWindow; in any other window the cast throws.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int msgId)
        {
            MainWindow mw = (MainWindow)(Window.GetWindow(this));
            mw.OpenTab(sender, e, msgId);
        }

        /// <summary>
        /// Closes the shared small tooltip when the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            Util.gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Returns true for admins, and for users with SO edit rights who may also edit other
        /// users' vouchers. An SO editor without that right gets the has_right_edit value the query
        /// computed for the order. Users without SO edit rights get false, as does any error after
        /// the message is shown.
        /// </summary>
        private bool HasRightModifyVoucher(string strSbid)
        {
            bool has_right = false;
            try
            {

                if (Util.gVar.gUser.IsAdmin == 1)
                {
                    has_right = true;
                }
                else
                {
                    if (Util.gVar.gUser.SoEdit == 1)
                    {

                        if (Util.gVar.gUser.EditOtherVoucher == 1)
                        {

                            has_right = true;
                        }
                        else
                        {
                            // Only rows on the current page are scanned: page 2 at 10 per page
                            // checks rows 10 to 19, clamped to the last row. The first row with
                            // the matching soid decides.
                            int intBegin = mintPageSize * (mintCurPage - 1);
                            if (intBegin < 0)
                            {
                                intBegin = 0;
                            }
                            int intEnd = intBegin + mintPageSize - 1;
                            if (intEnd > mDataTable.Rows.Count - 1)
                            {
                                intEnd = mDataTable.Rows.Count - 1;
                            }

                            for (int i = intBegin; i <= intEnd; i++)
                            {
                                if (strSbid == mDataTable.Rows[i]["soid"].ToString())
                                {
                                    if (int.Parse(mDataTable.Rows[i]["has_right_edit"].ToString()) == 1)
                                    {
                                        has_right = true;
                                    }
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
            return has_right;
        }

        /// <summary>
        /// Does nothing when no row is selected. Otherwise it opens the selected order with op type
        /// 2, the one the edit icon uses, when the user may modify it, else with op type 3, the one
        /// the view icon uses.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrSoid == null)
                {
                    return;
                }

                int intOpType = 3;
                if (HasRightModifyVoucher(mstrSoid))
                {
                    intOpType = 2;
                }
                ViewEdit(sender, e, mstrSoid, intOpType);

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Totals order and shipped quantities over every loaded row, not just the current page,
        /// and shows the unshipped total as their difference. In the same pass it rewrites the
        /// voucher and ship date columns in place as short date strings in the current culture, so
        /// the grid and export see that format.
        /// </summary>
        private void ShowSummary()
        {
            try
            {
                decimal decOrderQty, decShippedQty, decTotalOrderQty, decTotalShippedQty;
                int intPage = 0;
                decTotalOrderQty = 0;
                decTotalShippedQty = 0;
                // intPage here is a row index over the whole table, not a page number.
                for (intPage = 0; intPage < mDataTable.Rows.Count; intPage++)
                {
                    decOrderQty = decimal.Parse(mDataTable.Rows[intPage]["order_qty_new"].ToString());
                    decTotalOrderQty += decOrderQty;
                    decShippedQty = decimal.Parse(mDataTable.Rows[intPage]["shipped_qty_new"].ToString());
                    decTotalShippedQty += decShippedQty;
                    mDataTable.Rows[intPage]["voucher_date_new"] = gFun.StrToDate(mDataTable.Rows[intPage]["voucher_date_new"].ToString()).ToShortDateString();
                    mDataTable.Rows[intPage]["ship_date_new"] = gFun.StrToDate(mDataTable.Rows[intPage]["ship_date_new"].ToString()).ToShortDateString();

                }
                // All three totals use the quantity decimal places from the system parameters, the
                // same precision the query rounds to.
                txtTotalOrderQty.Text = Util.gFun.Thousands(decTotalOrderQty, Util.gVar.SysPara.QtyDP);
                txtTotalShippedQty.Text = Util.gFun.Thousands(decTotalShippedQty, Util.gVar.SysPara.QtyDP);
                txtTotalUnshippedQty.Text = Util.gFun.Thousands((decTotalOrderQty - decTotalShippedQty), Util.gVar.SysPara.QtyDP);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Builds one SELECT over sales order detail lines. Its column list depends on system
        /// parameters and the show-price choice, and its WHERE clause on the filter controls. It
        /// loads every matching row at once into mDataTable, because paging is done later in
        /// memory. It then refreshes the record count and summary, clears the follow-up refresh
        /// flag and saves the show-price choice.
        /// </summary>
        private async Task LoadDataFromDB()
        {
            string strSQL;
            string strTemp1 = "";
            try
            {

                // Captured once so the columns fetched, the saved setting and later exports all
                // agree.
                if (this.chkShowPrice.IsChecked == true)
                {
                    mintIsShowPrice = 1;
                }
                else
                {
                    mintIsShowPrice = 0;
                }

                string strKeywords = this.txtKeywords.Text.Trim();
                if (strKeywords.Length > 0)
                {
                    // Returns customer ids whose address matches the keywords, as a list pasted
                    // into the IN clause below; an empty result adds no customer condition.
                    strTemp1 = await sysFun.GetCustomerIdsByAddr(strKeywords);
                }

                // DISTINCT with the detail row id keeps one row per order line. tag joins soid and
                // row id with '-', and ViewEdit takes the part before the first '-' to get the
                // soid back.
                strSQL = "SELECT distinct so_detail.row_id as so_detail_row_id,so_detail.soid,CONCAT(so_detail.soid,'-',so_detail.row_id) as tag";
                strSQL += " ,goods.goods_code,goods.goods_name";
                if (gVar.SysPara.EnabledBarcode)
                {
                    strSQL += " ,goods.barcode";
                }
                // The brand column needs the brand join, which is added further down under the
                // same parameter.
                if (gVar.SysPara.EnabledBrand)
                {
                    strSQL += ",brand.brand_name";
                }
                if (gVar.SysPara.EnabledModel)
                {
                    strSQL += ",goods.model";
                }
                if (gVar.SysPara.EnabledSpec)
                {
                    strSQL += ",goods.spec";
                }
                // The UDF columns are fetched only when goods UDFs are on in general and each one
                // is enabled on its own.
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        strSQL += ",goods.udf1 as goods_udf1";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        strSQL += ",goods.udf2 as goods_udf2";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        strSQL += ",goods.udf3 as goods_udf3";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        strSQL += ",goods.udf4 as goods_udf4";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        strSQL += ",goods.udf5 as goods_udf5";
                    }
                }
                // Status text and colour use the same thresholds: shipped at or above ordered,
                // then any shipment, then none. Example: ordered 10, shipped 4 takes the middle
                // branch and gets Blue. The status texts are looked up by language id and quoted
                // before being embedded.
                strSQL = strSQL + @" ,(CASE when so_detail.shipped_qty>=so_detail.order_qty  then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10555")) + " when so_detail.shipped_qty>0 then "
                  + gFun.SngQuote(gFun.ReadTextFromLanguage("10553")) + " else " + gFun.SngQuote(gFun.ReadTextFromLanguage("10552")) + @" end) as status_name  ,(CASE when so_detail.shipped_qty>=so_detail.order_qty then 'Green'  when so_detail.shipped_qty>0 then 'Blue'  else 'Red' end) as status_color";

                strSQL += ",current_unit.unit_name as unit_name_new ";
                // Quantities are rounded in SQL to the quantity decimal places, which ShowSummary
                // then parses back as decimals.
                strSQL = strSQL + @" ,round(so_detail.order_qty," + gVar.SysPara.QtyDP.ToString() + @") as order_qty_new";
                strSQL = strSQL + @" ,round(so_detail.shipped_qty," + gVar.SysPara.QtyDP.ToString() + @") as shipped_qty_new";
                // Unshipped never goes below zero: ordered 10 and shipped 12 gives 0, while
                // ordered 10 and shipped 4 gives 6.
                strSQL = strSQL + @" ,round(if(so_detail.shipped_qty>=so_detail.order_qty,0, so_detail.order_qty-so_detail.shipped_qty)," + gVar.SysPara.QtyDP.ToString() + @") as unshipped_qty_new";


                // Without show price none of these price, tax or currency columns exist in the
                // result.
                if (mintIsShowPrice == 1)
                {
                    strSQL = strSQL + @" ,round(so_detail.unit_price," + gVar.SysPara.PriceDP.ToString() + @") as unit_price_new";
                    if (gVar.SysPara.EnabledSingleRowDiscount)
                    {
                        strSQL = strSQL + @" ,round(so_detail.price_after_discount," + gVar.SysPara.PriceDP.ToString() + ") as disc_price_new";
                        // International installs show the percentage taken off, so a rate of 85
                        // becomes "15% off"; otherwise the stored rate is shown as "85%".
                        if (gVar.gblnIsInstalledInternationalSW)
                        {
                            strSQL += ",CONCAT(round(100-so_detail.discount_rate,2),'%',' ','off') as discount_rate_new";
                        }
                        else
                        {
                            strSQL += ",CONCAT(round(so_detail.discount_rate,2),'%') as discount_rate_new";
                        }

                    }
                    // FORMAT with the MySQL locale returns text already grouped for display, so
                    // these amount columns arrive as strings, not numbers.
                    strSQL = strSQL + @" ,FORMAT(so_detail.amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as amount_new";


                    if (gVar.SysPara.EnabledSalesTax)
                    {
                        strSQL = strSQL + @",CONCAT(round(so_detail.tax_rate," + gVar.SysPara.TaxRateDP.ToString() + "),'%') as tax_rate_new";
                        strSQL = strSQL + @",FORMAT(so_detail.taxed_disc_price," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as taxed_price_new";
                        strSQL = strSQL + @",FORMAT(so_detail.taxed_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + @") as taxed_amount_new,FORMAT(so_detail.tax," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as tax_new ";
                    }
                    strSQL += ",so_detail.currency_id,so_detail.ex_rate ";


                    // With multi-currency, ex_rate_new is empty for rows in the primary currency
                    // and otherwise reads "1 CODE = rate PRIMARY". STRCMP is nonzero when code and
                    // symbol differ, giving "code symbol"; when they are equal only the code and a
                    // space are shown.
                    if (gVar.SysPara.EnableMCurrencySales)
                    {
                        strSQL += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                        strSQL = strSQL + @",if(so_detail.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString() + ",'',Concat('1 ',currency.currency_code,' = ', FORMAT(so_detail.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString() + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";
                        strSQL += @",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                    }
                    else
                    {
                        // Without multi-currency every row gets the primary currency's symbol,
                        // code and a rate of 1 as constants, so the grid bindings still find these
                        // columns.
                        strSQL = strSQL + @"," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                        strSQL += ",1 as ex_rate_new ";
                        strSQL = strSQL + @"," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                        strSQL = strSQL + @"," + gFun.SngQuote(Util.CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                    }


                }

                strSQL += ",so_detail.remark ";

                strSQL += @" ,so.voucher_no as so_no,so.customer_po_no ";
                strSQL += @" ,so.ship_date,DATE_FORMAT(so.voucher_date,'%Y-%m-%d') as voucher_date_new,DATE_FORMAT(so.ship_date,'%Y-%m-%d') as ship_date_new,customer_supplier.cs_name as customer_name ,customer_supplier.cs_code";
                // The user's rights are embedded as literals, so the CASE yields 1 for admins, for
                // SO editors who may edit others' vouchers, and for SO editors on orders they
                // created themselves; every other case yields 0. HasRightModifyVoucher reads this
                // column.
                strSQL = strSQL + @" ,(case when " + Util.gVar.gUser.IsAdmin.ToString() + @"=1 then 1  
                        when (" + Util.gVar.gUser.SoEdit.ToString() + @"=1 and " + Util.gVar.gUser.EditOtherVoucher.ToString() + @"=1) then 1 
                        when (" + Util.gVar.gUser.SoEdit.ToString() + @"=1 and " + Util.gVar.gUser.EditOtherVoucher.ToString() + @"=0 and so.created_by=" + Util.gVar.gUser.UserID.ToString() + @") then 1 
                        when (" + Util.gVar.gUser.SoEdit.ToString() + @"=1 and " + Util.gVar.gUser.EditOtherVoucher.ToString() + @"=0 and so.created_by!=" + Util.gVar.gUser.UserID.ToString() + ") then 0 else 0 end) as has_right_edit ";
                strSQL += ",sales.fullname as sales_name ";
                // The inner join drops detail lines whose goods row is missing; unit, brand,
                // currency, order, salesperson and customer are left joins, so missing lookups
                // leave nulls instead.
                strSQL += @" from so_detail 
        inner join goods on goods.goods_id=so_detail.goods_id
        left join unit as current_unit on current_unit.unit_id=so_detail.unit_id ";

                if (Util.gVar.SysPara.EnabledBrand)
                {
                    strSQL += @" left join brand on brand.brand_id=goods.brand_id ";
                }
                if (Util.gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL += @" left join currency on so_detail.currency_id=currency.row_id ";
                }


                strSQL += @" left join so on so.soid=so_detail.soid 
        left join employee as sales on sales.row_id=so.sales_id
        left join customer_supplier on customer_supplier.row_id=so.customer_id ";

                string strWherePart;
                // The owner condition is always present, so the WHERE clause is never empty and
                // every later filter can start with " and".
                strWherePart = " where so_detail.owner_id=" + Util.gVar.gstrOwnerID;

                // All four date bounds are inclusive and optional; each is formatted by FormatDate
                // and quoted.
                if (this.dateFrom.SelectedDate.HasValue)
                {
                    strWherePart = strWherePart + " and so.voucher_date>=" + gFun.SngQuote(gFun.FormatDate(this.dateFrom.SelectedDate.Value));
                }
                if (this.dateTo.SelectedDate.HasValue)
                {
                    strWherePart = strWherePart + " and so.voucher_date<=" + gFun.SngQuote(gFun.FormatDate(this.dateTo.SelectedDate.Value));
                }
                if (this.dateShipFrom.SelectedDate.HasValue)
                {
                    strWherePart = strWherePart + " and so.ship_date>=" + gFun.SngQuote(gFun.FormatDate(this.dateShipFrom.SelectedDate.Value));
                }
                if (this.dateShipTo.SelectedDate.HasValue)
                {
                    strWherePart = strWherePart + " and so.ship_date<=" + gFun.SngQuote(gFun.FormatDate(this.dateShipTo.SelectedDate.Value));
                }

                // The keyword conditions form a single OR group in parentheses, opened here and
                // closed after the remark, voucher and description tests, so the group ANDs
                // correctly with the other filters. New keyword fields go between the two.
                if (strKeywords.Length > 0)
                {
                    strWherePart = strWherePart + " and (goods.goods_code like " + gFun.SqlLike(strKeywords) + " or goods.goods_name like " + gFun.SqlLike(strKeywords);
                    if (Util.gVar.SysPara.EnabledBrand)
                    {
                        strWherePart = strWherePart + " or brand.brand_name like " + gFun.SqlLike(strKeywords);
                    }
                    if (Util.gVar.SysPara.EnabledModel)
                    {
                        strWherePart = strWherePart + " or goods.model like " + gFun.SqlLike(strKeywords);
                    }
                    if (Util.gVar.SysPara.EnabledSpec)
                    {
                        strWherePart = strWherePart + " or goods.spec like " + gFun.SqlLike(strKeywords);
                    }
                    if (Util.gVar.SysPara.EnabledBarcode)
                    {
                        strWherePart = strWherePart + " or goods.barcode like " + gFun.SqlLike(strKeywords);
                    }
                    if (Util.gVar.SysPara.enabledGs1DatabarExpandedComposite)
                    {
                        // When the keywords parse as GS1 data, the extracted GTIN is also matched
                        // against the barcode.
                        GS1Class gS1 = Util.sysFun.ParseGS1(strKeywords);
                        if (gS1 != null)
                        {
                            strWherePart = strWherePart + " or goods.barcode like " + gFun.SqlLike(gS1.GTIN);
                        }
                    }

                    if (Util.gVar.SysPara.EnabledCustomerPONo)
                    {
                        strWherePart = strWherePart + " or so.customer_po_no like " + gFun.SqlLike(strKeywords);
                    }
                    if (strTemp1.Length > 0)
                    {

                        strWherePart = strWherePart + " or so.customer_id in ( " + strTemp1 + ")";
                    }

                    strWherePart = strWherePart + " or goods.remark like " + gFun.SqlLike(strKeywords) + " or so.voucher_no like " + gFun.SqlLike(strKeywords) + " or so.description like " + gFun.SqlLike(strKeywords) + ")";

                }
                // The customer filter applies only while the combo has both a selection and
                // non-blank text, so clearing the text turns it off.
                if (this.cboCustomer.SelectedValue != null && this.cboCustomer.Text.Trim().Length > 0)
                {
                    strWherePart = strWherePart + " and so.customer_id=" + this.cboCustomer.SelectedValue.ToString();
                }
                // OPEN means nothing shipped, UNFINISHED means partly shipped, WIP means not fully
                // shipped and CLOSE means fully shipped; any other status value adds no condition.
                if (this.cboOrderStatus.SelectedValue != null)
                {
                    switch (int.Parse(this.cboOrderStatus.SelectedValue.ToString()))
                    {
                        case (int)EnumSalesOrderStatus.OPEN:
                            strWherePart = strWherePart + @" and so_detail.shipped_qty=0 ";
                            break;
                        case (int)EnumSalesOrderStatus.UNFINISHED:
                            strWherePart = strWherePart + @" and so_detail.shipped_qty>0 and so_detail.shipped_qty<so_detail.order_qty";
                            break;
                        case (int)EnumSalesOrderStatus.WIP:
                            strWherePart = strWherePart + @" and so_detail.shipped_qty<so_detail.order_qty";
                            break;
                        case (int)EnumSalesOrderStatus.CLOSE:
                            strWherePart = strWherePart + @" and so_detail.shipped_qty>=so_detail.order_qty";
                            break;
                    }
                }


                if (strWherePart.Length > 0)
                {
                    strSQL += strWherePart;
                }
                // Sorted by ship date first, so the earliest shipments lead the list.
                strSQL += " order by so.ship_date asc,voucher_no asc,so_detail.row_id asc";



                // All matching rows are loaded in one call; ShowCurPage only slices this table.
                mDataTable = await MySqlUtil.GetDataTableAsync(strSQL);

                mintTotal = mDataTable.Rows.Count;
                this.txtTotalRecords.Text = this.mintTotal.ToString();
                // Runs before the first page is shown, and rewrites the date columns that the grid
                // displays.
                ShowSummary();
                Util.gVar.NeedRefreshSOFollowUp = false;
                // Saves the show-price choice per user, which InitCtrls reads back on the next
                // opening.
                sysFun.WriteIniByID("SHOW_PRICE", gVar.gUser.UserID.ToString(), mintIsShowPrice);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// The clicked image's Tag holds the row's soid-row id tag; op type 3 is used for viewing.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strTag = (sender as System.Windows.Controls.Image).Tag.ToString();
                ViewEdit(sender, e, strTag, 3);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Enter in the keyword box runs the same path as clicking Search.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Row headers continue numbering across pages: on page 3 at 10 per page, the first row
        /// gets 21.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = (e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize).ToString();
        }

        /// <summary>
        /// Loaded can fire again each time the control is shown. A search runs the first time, or
        /// when another screen has set the follow-up refresh flag; clearing the first-load flag
        /// also lets page size changes take effect.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            if (this.mblnIsFirstTimeLoading || gVar.NeedRefreshSOFollowUp)
            {
                mblnIsFirstTimeLoading = false;
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void txtKeywordsItemCode_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Same path as the view icon but with op type 2, the edit mode.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strTag = (sender as System.Windows.Controls.Image).Tag.ToString();
                ViewEdit(sender, e, strTag, 2);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Takes the text before the first '-' of the tag as the order id and asks MainWindow to
        /// open it, passing 3 and the op type through unchanged.
        /// </summary>
        private void ViewEdit(object sender, MouseButtonEventArgs e, string strTag, int intOpType)
        {

            try
            {
                string id = gFun.SeparateStr(strTag, 0, '-');
                MainWindow mw = (MainWindow)(Window.GetWindow(this));
                mw.OpenTab(sender, e, 3, intOpType, id);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens the dropdown as soon as the user types, so filtered customers are visible.
        /// </summary>
        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!(sender as ComboBox).IsDropDownOpen)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Copies the clicked cell of grd through the shared helper.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Closes the shared tooltip and records the selected row's soid for the double-click
        /// handler; a cleared selection resets it to null.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Util.gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem == null)
                {
                    mstrSoid = null;
                }
                else
                {
                    DataRowView dataRowView = (DataRowView)(grd.SelectedItem);
                    this.mstrSoid = dataRowView.Row["soid"].ToString();

                }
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
