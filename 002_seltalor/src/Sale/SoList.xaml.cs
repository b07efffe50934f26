/*
 * Lists sales orders for the current owner in a paged grid, filtered by keywords, goods, customer,
 * salesperson, status and voucher and ship date ranges. A search runs one MySQL query into
 * mDataTable and then fills the totals panel: ShowSummary runs first, then SummaryByCurrency,
 * which depends on the currency flag ShowSummary sets. ShowCurPage copies one page of rows into a
 * fresh table, fills per-row edit, delete and ship flags from the logged-in user's rights, and
 * binds it. Paging works in memory, so changing the page or page size never requeries. Row icons
 * open the order, check rights before editing or deleting, and open a BillOfSale tab from an order
 * that is not closed.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Model;
using seltalor.Util;

namespace seltalor.Sale
{
    /// <summary>
    /// SoList.xaml 的交互逻辑
    /// </summary>
    public partial class SoList : UserControl
    {
        /// <summary>
        /// Current page, one-based. ShowCurPage and grd_LoadingRow read it, and RefreshGrid resets
        /// it to 1 on every search.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// Rows per page as last applied by ShowCurPage. grd_LoadingRow uses it with mintCurPage to
        /// number rows across pages.
        /// </summary>
        private int mintPageSize = 10;
        /// <summary>
        /// Positions of the grd columns that Permission shows, hides or retitles. Each must match
        /// that column's order in the XAML DataGrid, or Permission would change the wrong column.
        /// </summary>
        private const int INDEX_CUSTOMER_PO_NO = 5;
        private const int INDEX_PAYMENT_TERMS = 6;
        private const int INDEX_DELIVERY_WAY = 7;
        private const int INDEX_SHIP_DATE = 8;
        private const int INDEX_CURRENCY =14;
        private const int INDEX_EX_RATE = 15;
        private const int INDEX_SUBTOTAL = 16;
        private const int INDEX_TAX_RATE = 17;
        private const int INDEX_TAX = 18;
        private const int INDEX_TAX_INCLUSIVE_SUBTOTAL = 19;
        private const int INDEX_SHIPPING = 20;
        private const int INDEX_OTHER_FEES = 21;
        private const int INDEX_ADJUSTMENT = 22;
        /// <summary>
        /// First of the custom field columns. SetCustomFiledVisibleOnGrid is given this starting
        /// index.
        /// </summary>
        private const int INDEX_CUSTOM_FIELD1 = 26;

        /// <summary>
        /// Customers bound to cboCustomer. LoadCustomers fills it from the global customer list the
        /// first time the combo needs it.
        /// </summary>
        private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();       
        /// <summary>
        /// Full result of the last query. Pages, totals and the export all read from it, and it
        /// stays null until the first successful LoadDataFromDB.
        /// </summary>
        private DataTable mDataTable;
        /// <summary>
        /// True until the first Loaded event has finished, so later Loaded events can refresh the
        /// grid instead of only setting focus.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        private int mintTotalPage;
        /// <summary>
        /// Order id of the selected grid row, or null. grd_SelectionChanged keeps it current for
        /// the double-click handler.
        /// </summary>
        private string mstrSoid;
        /// <summary>
        /// Last key event from cboCustomer. A later click on the combo replays it once to filter
        /// the list, then clears it.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearch;
        /// <summary>
        /// Currency shown in the totals and passed to the Excel export. ShowSummary reassigns it on
        /// each search.
        /// </summary>
        private CurrencyClass moCurrency = new CurrencyClass();
        /// <summary>
        /// Per-currency totals shown when the result mixes currencies. SummaryByCurrency only
        /// appends to it, so it is cleared before each query.
        /// </summary>
        private List<SalesSummaryModel> mlstSummaryByCurrency = new List<SalesSummaryModel>();
        /// <summary>
        /// Set by ShowSummary from the loaded rows. It decides whether amounts are converted to the
        /// primary currency and whether the per-currency list is built.
        /// </summary>
        private bool mblnHasMultiCurrencyInDS;
        public SoList()
        {
            this.InitializeComponent();
            
        }

        /// <summary>
        /// Builds the controls, runs the first search and then applies the user's rights, in that
        /// order. The wait cursor stays on for the whole sequence and is reset in finally. Any
        /// exception is shown as a message.
        /// </summary>
        public async Task InitAsync()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                gVar.NeedRefreshQtnList = false;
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
        /// On the first Loaded event this only focuses the keyword box. On later events it
        /// requeries only when gVar.NeedRefreshSOList is set; RefreshGrid clears that flag again.
        /// The first-load flag is cleared in finally, so it flips even if the focus call throws.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if(mblnIsFirstTimeLoading)
                {
                    txtKeywords.Focus();
                }
                else
                {
                    if (gVar.NeedRefreshSOList)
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
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }
                Mouse.OverrideCursor = null;
            }
        }
       
        /// <summary>
        /// The context-menu refresh passes true for reload, so customers are read from the database
        /// even when the cached list is already filled.
        /// </summary>
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            await LoadCustomers(true,true);
        }

        /// <summary>
        /// On each key release, decides whether to search orders or filter the customer list.
        /// Return with a selection and a good text match raises the search click. Return with no
        /// selection or a poor match, or any other key once the text is empty, filters the list
        /// instead. Typing non-empty text without Return does nothing here beyond storing the
        /// event.
        /// </summary>
        private async void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnCanLoadDataFromCS = false;
            try
            {
                // Stored even when nothing else happens, so cboCustomer_PreviewMouseLeftButtonDown
                // can apply the typed text when the list is opened.
                mLastKeyEventSearch = e;
                if (e.Key == Key.Return)
                {
                    // cboCSTextMatch compares the combo text with mcolCustomers, and its result
                    // chooses between searching and filtering.
                    bool blnIsGoodTextMatch = sysFun.cboCSTextMatch(sender, mcolCustomers);
                    
                    if ((sender as ComboBox).SelectedValue == null || (!blnIsGoodTextMatch))
                    {
                        blnCanLoadDataFromCS = true;

                    }
                    else
                    {
                        if (blnIsGoodTextMatch)
                        {
                            // Raising the click reuses btnSearch_Click, including its wait cursor
                            // and error handling.
                            btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                            return;
                        }
                    }
                }
                else
                {
                    if ((sender as ComboBox).Text.Trim().Length <= 0)
                    {
                        blnCanLoadDataFromCS = true;
                    }
                    else
                    {
                        blnCanLoadDataFromCS = false;
                    }
                }

                if (blnCanLoadDataFromCS)
                {
                    // Customers are loaded only on first need. NeedReloadCustomerComboBox decides
                    // whether LoadCustomers forces a database reload.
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
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads customers into the shared cache, then copies them into mcolCustomers for
        /// cboCustomer. NeedRefreshCustomer_SOList is cleared only when the load reports success,
        /// so a failed load is retried on the next click. blnShowWaitCursors controls whether the
        /// cursor is set and reset here.
        /// </summary>
        private async Task LoadCustomers(bool blnShowWaitCursors,bool blnReloadData=false)
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                bool blnLoadOK = await sysFun.LoadCSToCollectionFromDB(true, blnReloadData);
                if (blnLoadOK)
                {
                    sysFun.CopyCSFromGlobal(cboCustomer, ref mcolCustomers, true, false, false, true);
                    gVar.NeedRefreshCustomer_SOList = false;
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
        /// Runs before the drop-down opens. It reloads customers when either list is empty or a
        /// refresh flag is set. It binds the combo when it has no source, or has an empty list and
        /// no text. It then replays a stored non-Return keystroke to filter the items. The stored
        /// event is cleared after use, so the next click does not filter again.
        /// </summary>
        private async void cboCustomer_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {

                if (gVar.gcolCustomers.Count == 0 || mcolCustomers.Count == 0 || gVar.NeedRefreshCustomer_SOList || gVar.NeedReloadCustomerComboBox)
                {
                    await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }
                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count==0 && cboCustomer.Text.Trim().Length<=0))
                {
                    cboCustomer.ItemsSource = mcolCustomers;
                }

                // Filter Items while editing
                if (cboCustomer.SelectedValue == null && mLastKeyEventSearch != null)
                {
                    // Filter Items
                    if (mLastKeyEventSearch.Key != Key.Return)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolCustomers);
                        mLastKeyEventSearch = null;
                    }
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies the user's rights and the system parameters to the buttons and grid columns. The
        /// export button is nested under the summary right, so a user with SoListExport but without
        /// SoViewSummary sees neither. Admins pass every check. An exception shows a message and
        /// leaves the later settings unapplied.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.SoAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnAddNewOrder.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddNewOrder.Visibility = Visibility.Collapsed;
                }

                spSummary.Visibility = Visibility.Collapsed;
                btnExport.Visibility = Visibility.Collapsed;

                if (gVar.gUser.SoViewSummary == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spSummary.Visibility = Visibility.Visible;
                    if (gVar.gUser.SoListExport == 1 || gVar.gUser.IsAdmin == 1)
                    {
                        btnExport.Visibility = Visibility.Visible;
                    }
                }

                // The ship-date header text depends on SeparateShipDateSO. Both texts come from
                // the language table.
                if (gVar.SysPara.SeparateShipDateSO)
                {
                    grd.Columns[INDEX_SHIP_DATE].Header = gFun.ReadTextFromLanguage("10550");
                }
                else
                {
                    grd.Columns[INDEX_SHIP_DATE].Header = gFun.ReadTextFromLanguage("10149");
                }

                if (gVar.SysPara.EnableMCurrencySales)
                {
                    grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Collapsed;
                }

                // The three tax columns start hidden, so each branch below only switches on what
                // it needs. With sales tax on and tax-inclusive prices, the subtotal is hidden and
                // the tax-inclusive subtotal shown. With taxed prices on but not inclusive, only
                // the tax column appears and the subtotal keeps its current visibility. Without
                // taxed prices, the subtotal and tax rate are shown.
                grd.Columns[INDEX_TAX].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX_INCLUSIVE_SUBTOTAL].Visibility = Visibility.Collapsed;
                if (gVar.SysPara.EnabledSalesTax)
                { 
                    grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        if (gVar.SysPara.IsSalesPriceTaxInclusive)
                        {
                            grd.Columns[INDEX_SUBTOTAL].Visibility = Visibility.Collapsed;
                            grd.Columns[INDEX_TAX_INCLUSIVE_SUBTOTAL].Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        grd.Columns[INDEX_SUBTOTAL].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAX_INCLUSIVE_SUBTOTAL].Visibility = Visibility.Collapsed;
                    }
                }

                if (gVar.SysPara.EnabledCustomerPONo)
                {
                    grd.Columns[INDEX_CUSTOMER_PO_NO].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_CUSTOMER_PO_NO].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    grd.Columns[INDEX_PAYMENT_TERMS].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_PAYMENT_TERMS].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    grd.Columns[INDEX_DELIVERY_WAY].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_DELIVERY_WAY].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledShippingInSales)
                {
                    grd.Columns[INDEX_SHIPPING].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_SHIPPING].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledOtherFeesSales)
                {
                    grd.Columns[INDEX_OTHER_FEES].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_OTHER_FEES].Visibility = Visibility.Collapsed;
                }

                if(gVar.SysPara.EnabledAdjustment)
                {
                    grd.Columns[INDEX_ADJUSTMENT].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_ADJUSTMENT].Visibility = Visibility.Collapsed;
                }

                // Custom field columns start at INDEX_CUSTOM_FIELD1, and
                // SetCustomFiledVisibleOnGrid sets their visibility.
                sysFun.SetCustomFiledVisibleOnGrid(3, grd, INDEX_CUSTOM_FIELD1);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same summary right that Permission uses for spSummary. ShowSummary and SummaryByCurrency
        /// both return early when it fails.
        /// </summary>
        private bool CanViewSummary()
        {
            if(gVar.gUser.SoViewSummary == 1 || gVar.gUser.IsAdmin == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds one summary entry per currency in the result. It needs mblnHasMultiCurrencyInDS,
        /// which ShowSummary sets, so it must run after ShowSummary. Rows are grouped by
        /// currency_id, and the code and symbol come from each group's first row. Entries are
        /// appended to mlstSummaryByCurrency, so the list must be cleared before each query, as
        /// LoadDataFromDB does.
        /// </summary>
        private void SummaryByCurrency()
        {
            try
            {
                if (!CanViewSummary())
                {
                    return;
                }

                if (!mblnHasMultiCurrencyInDS)
                {
                    return;
                }

                // Group by currency
                var groupedData = mDataTable.Rows.Cast<DataRow>().GroupBy(r => r["currency_id"]);

                foreach (var group in groupedData)
                {
                    string currencyId = group.Key.ToString();
                    string currencyCode = group.First()["currency_code_new"].ToString();
                    string currencySymbol = group.First()["currency_symbol_new"].ToString();

                    // Each group's totals are the sums of its rows'
                    // total_amount_after_discount_new and deposit_new values, formatted with
                    // thousand separators to AmountDP decimals.
                    decimal totalSubTotal = group.Sum(r => Convert.ToDecimal(r["total_amount_after_discount_new"]));
                    decimal totalDeposit = group.Sum(r => Convert.ToDecimal(r["deposit_new"]));

                    mlstSummaryByCurrency.Add(new SalesSummaryModel()
                    {
                        CurrencySymbol = currencySymbol,
                        CurrencyCode = currencyCode,
                        TotalAmount = gFun.Thousands(totalSubTotal, gVar.SysPara.AmountDP), 
                        TotalDeposit = gFun.Thousands(totalDeposit, gVar.SysPara.AmountDP) 
                    });
                }


                // The list is bound and shown only here. It therefore stays hidden for
                // single-currency results, because InitCtrls and LoadDataFromDB collapse it
                // beforehand.
                itemsSummaryByCurrency.ItemsSource = mlstSummaryByCurrency;
                itemsSummaryByCurrency.Visibility = Visibility.Visible;

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills cboSales, passing NeedRefreshSalespersonSo as the reload flag. The flag is cleared
        /// afterwards, so the next call uses the cached list.
        /// </summary>
        private async Task LoadSalesperson()
        {
            try
            {
                await sysFun.cboLoadSalespersons(-1, cboSales,-1, gVar.NeedRefreshSalespersonSo);
                if (gVar.NeedRefreshSalespersonSo)
                {
                    gVar.NeedRefreshSalespersonSo = false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets the summary list, resolves whether customers must be reloaded, loads
        /// salespersons, sets the default filters and fills the page-size and status combos. The
        /// default start date moves back from today's day D by D-1 days to day 1, then six months.
        /// On day 15, for example, it becomes the first day of the month six months earlier.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {
                // Clear
                mlstSummaryByCurrency.Clear();
                itemsSummaryByCurrency.ItemsSource = null;
                itemsSummaryByCurrency.Visibility = Visibility.Collapsed;

                // A reload request that is already pending is kept. NeedReloadCS is asked only
                // when none is pending, so a true flag is never overwritten with false.
                if (!gVar.NeedReloadCustomerComboBox)
                {
                    gVar.NeedReloadCustomerComboBox = await sysFun.NeedReloadCS(true);
                }

                // ComboBox Of Sales
                await LoadSalesperson();

                // List of the last six months
                dateVoucherFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-6);

                // ComboBox Of Pagzing 
                sysFun.cboLoadPaging(cboPageSize,
                    sysFun.ReadIniByMsgIDAndUser(4, "PAGE_SIZE", "20"), 500);

                // 订单状态 下拉菜单
                cboOrderStatus.ItemsSource = gVar.lstSalesOrderStatus;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Every search restarts at page 1, reloads mDataTable, shows the page and clears
        /// NeedRefreshSOList. LoadDataFromDB shows its own errors, so the flag is cleared even
        /// after a failed query.
        /// </summary>
        private async Task RefreshGrid()
        {
            try
            {
                mintCurPage = 1;

                await LoadDataFromDB();
                
                ShowCurPage(mintCurPage);

                gVar.NeedRefreshSOList = false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills the totals panel for the whole result, not just the visible page. It returns early
        /// when the flag is already true; LoadDataFromDB sets it to false first, so a search always
        /// reaches the currency check. With multi-currency sales on, GetUnifiedCurrencyFromDataSet
        /// supplies the currency and the flag. Otherwise the primary currency is used and the flag
        /// is false. With mixed currencies, each row's amount and deposit are multiplied by its
        /// ex_rate and rounded to AmountDP, so 100.00 at rate 7.2 adds 720.00.
        /// </summary>
        private void ShowSummary()
        {
            try
            {               
                if (!CanViewSummary())
                {
                    return;
                }

                // Skip if multi-currency
                if (mblnHasMultiCurrencyInDS)
                {
                    return;
                }

                string strCurrencySymbol;
                string strCurrencyCodeAndSymbol;
                string strCurrencyCode;
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataTable);
                    mblnHasMultiCurrencyInDS = moCurrency.HasMultiCurrenciesInQuery;
                    strCurrencySymbol = moCurrency.CurrencySymbol;
                    strCurrencyCodeAndSymbol = moCurrency.CurrencyCodeAndSymbol;
                    strCurrencyCode =  moCurrency.CurrencyCode;

                }
                else
                {
                    moCurrency = gVar.PrimaryCurrency;
                    strCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    strCurrencyCodeAndSymbol = gVar.PrimaryCurrency.CurrencyCodeAndSymbol;
                    strCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    mblnHasMultiCurrencyInDS = false;
                }

                decimal decTotalOrderQty = 0;
                decimal decTotalShipedQty = 0;
                decimal decTotalAmount = 0;
                decimal decTotalDeposit = 0;
                for (int i = 0; i < mDataTable.Rows.Count; i++)
                {
                    // Quantities are parsed from the raw total_order_qty and total_shiped_qty
                    // columns, not from the formatted _new ones, and are summed without
                    // conversion.
                    decimal decTotalOrderQtyOfRow = decimal.Parse(mDataTable.Rows[i]["total_order_qty"].ToString());
                    decimal decTotalShipedQtyOfRow = decimal.Parse(mDataTable.Rows[i]["total_shiped_qty"].ToString());

                    decTotalOrderQty += decTotalOrderQtyOfRow;
                    decTotalShipedQty += decTotalShipedQtyOfRow;

                    decimal decExRateOfRow = decimal.Parse(mDataTable.Rows[i]["ex_rate"].ToString());
                    decimal decTotalAmountAfterDiscountOfRow = decimal.Parse(mDataTable.Rows[i]["total_amount_after_discount"].ToString());
                    decimal decDepositOfRow = decimal.Parse(mDataTable.Rows[i]["deposit"].ToString());
                    if (mblnHasMultiCurrencyInDS)
                    {
                        decTotalAmountAfterDiscountOfRow = gFun.MyRound(decTotalAmountAfterDiscountOfRow * decExRateOfRow, gVar.SysPara.AmountDP);
                        decDepositOfRow = gFun.MyRound(decDepositOfRow * decExRateOfRow, gVar.SysPara.AmountDP);
                    }
                    decTotalAmount += decTotalAmountAfterDiscountOfRow;
                    decTotalDeposit += decDepositOfRow;

                }
                // Unshipped is ordered minus shipped over all rows. Unlike unshipped_qty_new in
                // the query, it is not floored at zero per row.
                decimal decTotalUnshipedQty = decTotalOrderQty - decTotalShipedQty;

                txtTotalQty.Text = gFun.Thousands(decTotalOrderQty, gVar.SysPara.QtyDP);
                txtTotalShippedQty.Text = gFun.Thousands(decTotalShipedQty, gVar.SysPara.QtyDP);
                txtTotalUnshippedQty.Text = gFun.Thousands(decTotalUnshipedQty, gVar.SysPara.QtyDP);
                // In the multi-currency case, the code and symbol are those
                // GetUnifiedCurrencyFromDataSet put on moCurrency.
                txtCurrencyCodeSummary.Text = strCurrencyCode;
                txtSymbolTotalAmount.Text = strCurrencySymbol;
                txtSymbolTotalDeposite.Text = strCurrencySymbol;
                txtTotalAmount.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);
                txtTotalDeposite.Text = gFun.Thousands(decTotalDeposit, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds and runs the order query from the filter controls, then computes both summaries.
        /// MySQL formats the display values (dates, quantities, amounts, status text and colour)
        /// using the system's decimal places and GetMySQLLocale. Customer and salesperson are bound
        /// as parameters; the other filters are appended as text through SngQuote and SqlLike. On
        /// an exception, a message is shown and mDataTable keeps its previous value.
        /// </summary>
        private async Task LoadDataFromDB()
        {
            string strSQL;
            string strCustomerIds = "";
            string strWhere = "";
            List<MySqlParameter> lstParams = new List<MySqlParameter>();
            try
            {
                // Clear
                mlstSummaryByCurrency.Clear();
                // Resetting the flag and the per-currency list before the query keeps
                // SummaryByCurrency from appending to entries from the last search.
                mblnHasMultiCurrencyInDS = false;
                itemsSummaryByCurrency.ItemsSource = null;
                itemsSummaryByCurrency.Visibility = Visibility.Collapsed;

                string strKeywords = txtKeywords.Text.Trim().ToLower();
                strKeywords = txtKeywords.Text.Trim().ToLower();

                // Keywords also match customers by address. GetCustomerIdsByAddr returns an id
                // list that is OR-ed into the keyword condition below.
                if (strKeywords.Length > 0)
                {
                    strCustomerIds = await sysFun.GetCustomerIdsByAddr(strKeywords);
                }

                // The status CASE maps CLOSE and UNFINISHED to their language texts and every
                // other status to a third text. The same pattern yields StatusColor (Green, Blue
                // or Red) and hides the ship button only for CLOSE. Descriptions longer than 100
                // characters are cut to 100 and end with '...'. The four has_right_* columns are
                // selected as 0 so that ShowCurPage has columns to write per-row rights into.
                strSQL = @"select so.*,payment_terms.note as payment_terms_note, DATE_FORMAT(so.created_datetime,'%Y-%m-%d %H:%i:%s') as created_datetime_new, DATE_FORMAT(so.voucher_date, '%Y-%m-%d')  as voucher_date_new, ( CASE so.status_id  when " +
                         ((int)EnumSalesOrderStatus.CLOSE).ToString() + @" then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10555")) +
                         @" when " + ((int)EnumSalesOrderStatus.UNFINISHED).ToString() + @" then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10553")) +
                         @" else " + gFun.SngQuote(gFun.ReadTextFromLanguage("10552")) + @" end) as status_name, DATE_FORMAT(so.ship_date, '%Y-%m-%d')  as ship_date_new, FORMAT(so.total_order_qty," + gVar.SysPara.QtyDP + @"," + gFun.GetMySQLLocale() + @") as total_order_qty_new,  FORMAT(so.total_shiped_qty," + gVar.SysPara.QtyDP + @"," + gFun.GetMySQLLocale() + @") as total_shiped_qty_new,  if ((so.total_order_qty-so.total_shiped_qty)>=0,FORMAT(so.total_order_qty-so.total_shiped_qty," + gVar.SysPara.QtyDP + @"," + gFun.GetMySQLLocale() + @"),0)  as unshipped_qty_new,  FORMAT(so.subtotal," + gVar.SysPara.AmountDP + @"," + gFun.GetMySQLLocale() + @") as subtotal_new,  CONCAT(FORMAT(so.tax_rate," + gVar.SysPara.TaxRateDP + @"," + gFun.GetMySQLLocale() + @"),'%') as tax_rate_note, FORMAT(so.tax," + gVar.SysPara.AmountDP + @"," + gFun.GetMySQLLocale() + @") as tax_new,  delivery_way.note as delivery_way_note,settlement_account.account_name as payment_method_note,if (char_length(so.description)>" + 100 + @",Concat(SUBSTRING(so.description, 1, " + 100 + @"),'...'),so.description) as desc_new  ,FORMAT(so.taxed_subtotal," + gVar.SysPara.AmountDP + @"," + gFun.GetMySQLLocale() + @") as taxed_subtotal_new,  FORMAT(so.other_fees," + gVar.SysPara.AmountDP + @"," + gFun.GetMySQLLocale() + @") as other_fees_new,  FORMAT(so.shipping," + gVar.SysPara.AmountDP + @"," + gFun.GetMySQLLocale() + @") as shipping_new,  FORMAT(so.total_amount," + gVar.SysPara.AmountDP + @"," + gFun.GetMySQLLocale() + @") as total_amount_new,  FORMAT(so.adjustment," + gVar.SysPara.AmountDP + @"," + gFun.GetMySQLLocale() + @") as adjustment_new,  FORMAT(so.total_amount_after_discount," + gVar.SysPara.AmountDP + @"," + gFun.GetMySQLLocale() + @") as total_amount_after_discount_new,  FORMAT(so.deposit," + gVar.SysPara.AmountDP + @"," + gFun.GetMySQLLocale() + @") as deposit_new, customer_supplier.cs_name as customer_name,customer_supplier.cs_code, sales.fullname as sales_name,prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name, ( CASE so.status_id  when " +
                                    ((int)EnumSalesOrderStatus.CLOSE).ToString() + @" then 'Green'  when " +
                                    ((int)EnumSalesOrderStatus.UNFINISHED).ToString() + @" then 'Blue'  else 'Red' end)" + 
                                  @" as StatusColor, ( CASE so.status_id  when " +
                                  ((int)EnumSalesOrderStatus.CLOSE).ToString() + @" then 0  else 1 end) as is_visible_of_ship_btn , sq.voucher_no as qtn_no, 0 as has_right_ship_invoice, 0 as has_right_ship_sb, 0 as has_right_edit, 0 as has_right_delete, so.currency_id,so.ex_rate ";
                // With multi-currency on, ex_rate_new is empty for orders in the primary currency
                // and otherwise reads '1 CODE = rate PRIMARY'. currency_code_and_symbol joins code
                // and symbol only when they differ, that is when STRCMP is nonzero. Without
                // multi-currency, the same column names hold primary-currency constants and a rate
                // of 1, so the bindings work either way.
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL = strSQL + @", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                    strSQL = strSQL + @",if(so.currency_id=" + gVar.PrimaryCurrency.CurrencyID + @",'',Concat('1 ',currency.currency_code,' = ', FORMAT(so.ex_rate, " + gVar.SysPara.ExchangeRateDP + @", " + gFun.GetMySQLLocale() + @"),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + @")) as ex_rate_new ";
                    strSQL = strSQL + @",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    strSQL = strSQL + @"," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + @" as currency_symbol_new ";
                    strSQL = strSQL + @",1 as ex_rate_new ";
                    strSQL = strSQL + @"," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + @" as currency_code_new ";
                    strSQL = strSQL + @"," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + @" as currency_code_and_symbol ";
                }
                // The currency join is added only when its columns were selected above. All joins
                // are left joins, so orders without a matching customer, salesperson or quotation
                // still appear.
                strSQL = strSQL +  @" from so " +
                                @" left join settlement_account on so.settlement_account_id=settlement_account.account_id" +
                                @" left join customer_supplier on customer_supplier.row_id=so.customer_id" +
                                @" left join payment_terms on payment_terms.row_id=so.payment_tearms_id" +
                                @" left join employee as sales on sales.row_id=so.sales_id" +
                                @" left join user as prepare_person on prepare_person.user_id=so.created_by" +
                                @" left join user as modify_person on modify_person.user_id=so.modified_by" +
                                @" left join sq on sq.sqid=so.sqid" +
                                @" left join delivery_way on delivery_way.row_id=so.delivery_way_id" +
                                (gVar.SysPara.EnableMCurrencySales ? @" left join currency on so.currency_id=currency.row_id " : "");

                //Where conditions
                strWhere = @"  where so.owner_id = " + gVar.gstrOwnerID;  
                // All keyword matches are OR-ed inside one pair of parentheses, so the group
                // combines by AND with the owner filter and the other filters. Custom fields and
                // the customer PO number take part only when enabled.
                if (strKeywords.Length > 0)
                {
                    strWhere = strWhere + @" and ( so.voucher_no like " + gFun.SqlLike(strKeywords)+
                        @" or sq.voucher_no like " + gFun.SqlLike(strKeywords) +
                        @" or customer_supplier.cs_name like " + gFun.SqlLike(strKeywords) +
                        @" or customer_supplier.cs_code like " + gFun.SqlLike(strKeywords) +
                        @" or so.description like " + gFun.SqlLike(strKeywords);
                    if (strCustomerIds.Length > 0)
                    {
                        strWhere = strWhere + @" or so.customer_id in (" + strCustomerIds + ")";
                    }
                    if (gVar.SysPara.EnabledSoCustomFileds)
                    {
                        if (gVar.SysPara.EnabledSoCustomFiled1)
                        {
                            strWhere = strWhere + @" or so.custom_field1 like " + gFun.SqlLike(strKeywords);
                        }
                        if (gVar.SysPara.EnabledSoCustomFiled2)
                        {
                            strWhere = strWhere + @" or so.custom_field2 like " + gFun.SqlLike(strKeywords);
                        }
                        if (gVar.SysPara.EnabledSoCustomFiled3)
                        {
                            strWhere = strWhere + @" or so.custom_field3 like " + gFun.SqlLike(strKeywords);
                        }
                        if (gVar.SysPara.EnabledSoCustomFiled4)
                        {
                            strWhere = strWhere + @" or so.custom_field4 like " + gFun.SqlLike(strKeywords);
                        }
                        if (gVar.SysPara.EnabledSoCustomFiled5)
                        {
                            strWhere = strWhere + @" or so.custom_field5 like " + gFun.SqlLike(strKeywords);
                        }
                    }
                    if (gVar.SysPara.EnabledCustomerPONo)
                    {
                        strWhere = strWhere + @" or so.customer_po_no like " + gFun.SqlLike(strKeywords);
                    }
                    strWhere = strWhere + @" )";
                }

                string strGoodsName = txtGoodsKeywords.Text.Trim();
                // The fragment from GetDocGoodsSearchCondition is appended exactly as returned,
                // directly after the previous conditions.
                if (strGoodsName.Length > 0)
                {
                    strWhere += sysFun.GetDocGoodsSearchCondition(2, strGoodsName);
                }
               
                // The customer filter applies only when an item is selected and the text is not
                // blank. Clearing the combo text therefore drops it even while SelectedValue is
                // still set.
                if (cboCustomer.SelectedValue != null && cboCustomer.Text.Trim().Length > 0)
                {
                    strWhere = strWhere + @" and so.customer_id=@customer_id";
                    lstParams.Add(new MySqlParameter("@customer_id", cboCustomer.SelectedValue.ToString()));
                }

                if (cboSales.SelectedValue != null)
                {
                    string strSOSales = cboSales.SelectedValue.ToString();
                    strWhere = strWhere + @" and so.sales_id=@sales_id";
                    lstParams.Add(new MySqlParameter("@sales_id", strSOSales));
                }

                // Status
                if (cboOrderStatus.SelectedValue != null)
                {
                    // Choosing WIP matches orders in OPEN or UNFINISHED status. Any other choice
                    // matches its status id exactly.
                    string strStatus = cboOrderStatus.SelectedValue.ToString();
                    if (int.Parse(strStatus) == (int)EnumSalesOrderStatus.WIP)
                    {
                        strWhere = strWhere + @" and (so.status_id=" + ((int)EnumSalesOrderStatus.OPEN).ToString() + @" or so.status_id=" + ((int)EnumSalesOrderStatus.UNFINISHED).ToString() + @")";
                    }
                    else
                    {
                        strWhere = strWhere + @" and so.status_id=" + int.Parse(strStatus).ToString();
                    }
                }

                // Posted Date
                if (dateVoucherFrom.SelectedDate != null)
                {
                    // Both date ranges are inclusive at each end and compare against FormatDate of
                    // the picked value.
                    strWhere = strWhere + @" and so.voucher_date>=" + gFun.SngQuote(gFun.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }

                // Posted Date
                if (dateVoucherTo.SelectedDate != null)
                {
                    strWhere = strWhere + @" and so.voucher_date<=" + gFun.SngQuote(gFun.FormatDate(dateVoucherTo.SelectedDate.Value));
                }

                // ship Date
                if (dateShipFrom.SelectedDate != null)
                {
                    strWhere = strWhere + @" and so.ship_date>=" + gFun.SngQuote(gFun.FormatDate(dateShipFrom.SelectedDate.Value));
                }

                // ship Date
                if (dateShipTo.SelectedDate != null)
                {
                    strWhere = strWhere + @" and so.ship_date<=" + gFun.SngQuote(gFun.FormatDate(dateShipTo.SelectedDate.Value));
                }
                

                // strWhere always holds the owner condition, so this branch is always taken.
                if (strWhere.Length > 0)
                {
                    strSQL = strSQL + strWhere;
                }

                // Order by
                strSQL = strSQL + @" order by so.voucher_date desc,so.soid desc ";

                // Rows come back ordered by voucher date, then soid, both descending, so page 1
                // holds the newest orders. ShowSummary must run before SummaryByCurrency because
                // it sets the currency flag that SummaryByCurrency reads.
                mDataTable = await MySqlUtil.GetDataTableAsync(strSQL, null, null, lstParams.ToArray());

                // Show Total Amount
                ShowSummary();

                // Summary
                SummaryByCurrency();

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Clears the keywords, salesperson, status and all four date pickers. It leaves the
        /// customer and goods keyword boxes as they are and does not run a search. Clearing
        /// dateVoucherFrom also removes the six-month default set by InitCtrls.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtKeywords.Text = "";
                cboSales.SelectedItem = null;
                cboOrderStatus.SelectedItem = null;

                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;
                dateShipFrom.SelectedDate = null;
                dateShipTo.SelectedDate = null;

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Row headers number rows across pages. For example, index 0 on page 3 with 20 rows per
        /// page shows 0 + 1 + 2*20 = 41.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize; 
        }
        
        #region Image Click
        /// <summary>
        /// Opens the order read-only in a new tab, using the soid held in the icon's Tag. The grid
        /// is disabled during the call and enabled again in finally.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                grd.IsEnabled = false;
                string strSOID = (sender as Image).Tag.ToString();
                ((MainWindow)System.Windows.Window.GetWindow(this)).OpenTab(sender, e, (int)MsgId.SalesOrder, (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, strSOID);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                grd.IsEnabled = true;
            }


        }

        /// <summary>
        /// Admins may always edit. With SoEdit, EditOtherVoucher allows any order. Otherwise
        /// created_by is read from the database and must equal the user's id, with a message when
        /// blnShowMsg is true. Without SoEdit it returns false with no message. A failed lookup
        /// shows the error and returns false.
        /// </summary>
        private async Task<bool> HasRightModifyVoucher(string soid,bool blnShowMsg=true)
        {
            bool blnHasRight = false;
            try
            {
                if (gVar.gUser.IsAdmin == 1)
                {
                    blnHasRight = true;
                    return blnHasRight;

                }

                if (gVar.gUser.SoEdit == 1)
                {
                    // Can modify vouchers created by other
                    if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        blnHasRight = true;
                        return blnHasRight;
                    }

                    int intCreatedBy = int.Parse(await MySqlUtil.GetSingleValueAsync("select created_by from so where soid=@soid", null, null, new MySqlParameter("@soid", soid)));
                    if (intCreatedBy != gVar.gUser.UserID)
                    {
                        if (blnShowMsg)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                        }
                        blnHasRight = false;
                        return blnHasRight;
                    }

                    blnHasRight = true;
                }
               
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnHasRight;
        }

        /// <summary>
        /// Checks rights before opening the edit tab. HasRightModifyVoucher has already shown any
        /// message, so a refusal simply returns.
        /// </summary>
        private async void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strSOID = (sender as Image).Tag.ToString();

                if (await HasRightModifyVoucher(strSOID) == false)
                {
                    return;
                }

                grd.IsEnabled = false;
                ((MainWindow)System.Windows.Window.GetWindow(this)).OpenTab(sender, e, (int)MsgId.SalesOrder, (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, strSOID);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);

            }
            finally
            {
                grd.IsEnabled = true;
            }
        }

        /// <summary>
        /// Applies the same rule as HasRightModifyVoucher, but for SoDelete, and always shows the
        /// refusal message. It has no catch, so a failed created_by lookup reaches the caller's
        /// handler.
        /// </summary>
        private async Task<bool> HasRightDeleteVoucher(string soid)
        {
            if (gVar.gUser.IsAdmin == 1)
            {
                return true;
            }
            if (gVar.gUser.SoDelete != 1)
            {
                return false;
            }
            if (gVar.gUser.EditOtherVoucher == 1)
            {
                return true;
            }
            int intCreatedBy = int.Parse(await MySqlUtil.GetSingleValueAsync("select created_by from so where soid=@soid", null, null, new MySqlParameter("@soid", soid)));
            if (intCreatedBy != gVar.gUser.UserID)
            {
                MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes an order after checking rights, status and the user's confirmation. Only OPEN or
        /// WIP orders may be deleted; others get a message. voucher_no and sqid are read for the
        /// prompt and for DeleteSalesOrder. After a successful delete, several gVar refresh flags
        /// are set, the grid is requeried, and NeedRefreshQtnList is set when sqid is 0 or more.
        /// </summary>
        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strVoucherNo = null;
            // Stays -1 unless the select returns a row.
            int intQTNID = -1;
            try
            {
                string strSOID = (sender as Image).Tag.ToString();
              
                if (await HasRightDeleteVoucher(strSOID) == false)
                {
                    return;
                }

                string strOrderStatus = await GetOrderStatus(strSOID);
                // GetOrderStatus returns null after a failed lookup. int.Parse then throws, and
                // the catch below reports it.
                if (int.Parse(strOrderStatus) == (int)EnumSalesOrderStatus.OPEN || int.Parse(strOrderStatus) == (int)EnumSalesOrderStatus.WIP)
                {                 
                    string sql = @"select voucher_no,sqid from so where soid =@soid";
                    using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@soid", strSOID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                strVoucherNo = dr["voucher_no"].ToString();
                                intQTNID = int.Parse(dr["sqid"].ToString());
                            }
                        }
                    }

                    // The prompt joins two language texts with the voucher number, and only Yes
                    // proceeds.
                    if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + gFun.ReadTextFromLanguage("10405") + strVoucherNo,
                        gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        if (await DeleteClass.DeleteSalesOrder(strSOID, intQTNID))
                        {
                            // Mark to refresh Customer Statement and Customer Due
                            gVar.NeedRefreshRunningAccount = true;
                            gVar.NeedRefreshReceivePaymentQuery = true;
                            gVar.NeedRefreshData_CustomerDue = true;
                            gVar.NeedRefreshStatement_CustomerStatement = true;
                            gVar.NeedRefreshSOFollowUp = true;

                            await RefreshGrid();
                            if (intQTNID >= 0)
                            {
                                gVar.NeedRefreshQtnList = true;
                            }
                            MessageBox.Show(gFun.ReadTextFromLanguage("30018"));

                        }
                    }
                }
                else
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30248"));
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);

            }
            finally
            {
                // Resets the cursor on every path, including an exception thrown during the
                // delete.
                Mouse.OverrideCursor = null;
            }
        }

        #endregion

        /// <summary>
        /// The paging buttons only move mintCurPage and redraw from mDataTable; no query runs. The
        /// last-page button relies on mintTotalPage from the previous ShowCurPage.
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
        /// At page 1 nothing changes. A value below 1 is set back to 1 without redrawing.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage = mintCurPage - 1;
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

        /// <summary>
        /// At or beyond the last page, mintCurPage is set to mintTotalPage and the grid is not
        /// redrawn.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
                return;
            }
            mintCurPage = mintCurPage + 1;
            ShowCurPage(mintCurPage);

        }

        /// <summary>
        /// Shared search path. Return in the keyword box, and Return or a selection change in the
        /// customer combo, all raise this click.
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

        #region Detect whether SO is closed or not

        /// <summary>
        /// Reads the status_id of one order as text. On error it shows the message and returns
        /// null, which callers pass to int.Parse.
        /// </summary>
        private async Task<string> GetOrderStatus(string soid)
        {
            string strStatusID = null;
            try
            {
                strStatusID = await MySqlUtil.GetSingleValueAsync("select status_id from  so where soid=@soid", null, null, new MySqlParameter("@soid", soid));

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strStatusID;

        }
        #endregion

        /// <summary>
        /// Opens a BillOfSale tab from the order unless its current database status is CLOSE. The
        /// status is read fresh, so an order closed since the last search is refused.
        /// </summary>
        private async void imgShip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strOrderID = (sender as Image).Tag.ToString();
                string strOrderStatus = await GetOrderStatus(strOrderID);
                if (int.Parse(strOrderStatus) == (int)EnumSalesOrderStatus.CLOSE)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30249"));
                    return;
                }

                ((MainWindow)System.Windows.Window.GetWindow(this)).OpenTab(sender, e, (int)MsgId.BillOfSale, (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER, strOrderID);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// Return in the keyword box runs the search.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }

        /// <summary>
        /// Opens a new SalesOrder tab with no order id.
        /// </summary>
        private void btnAddNewOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((MainWindow)System.Windows.Window.GetWindow(this)).OpenTab(sender, e, (int)MsgId.SalesOrder, 
                    1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Double-click opens the selected order for editing when HasRightModifyVoucher allows it,
        /// and read-only otherwise. blnShowMsg is false, so no refusal message appears. Nothing
        /// happens when no row is selected.
        /// </summary>
        private async void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrSoid == null)
                {
                    return;
                }

                grd.IsEnabled = false;
                MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
                if (await HasRightModifyVoucher(mstrSoid, false))
                {
                    parentWindow.OpenTab(sender, e, (int)MsgId.SalesOrder, (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, mstrSoid);
                    return;
                }              
                parentWindow.OpenTab(sender, e, (int)MsgId.SalesOrder, (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, mstrSoid);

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
        /// Closes the shared small tooltip when the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Every change of customer selection raises the search click, so choosing a customer
        /// requeries at once.
        /// </summary>
        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        private void cboCustomer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        /// <summary>
        /// Keeps mstrSoid in step with the selected row and closes the shared tooltip. The row
        /// comes from the page table, whose soid column is copied from mDataTable.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView dataRow = (DataRowView)grd.SelectedItem;
                    mstrSoid = dataRow.Row["soid"].ToString();
                }
                else
                {
                    mstrSoid = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Copies the clicked cell through sysFun.CopyGridCell.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Opens the drop-down as soon as text is typed, so the customer list is visible while
        /// filtering.
        /// </summary>
        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!(sender as ComboBox).IsDropDownOpen)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Exports the whole result, not just the current page, together with the totals panel
        /// texts and the per-currency list. The voucher date range is sent as formatted strings, or
        /// null when a picker is empty. With no rows it shows a message and exports nothing. The
        /// button stays disabled while the export runs.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string startDate = null;
            string endDate = null;

            try
            {
                if (mDataTable == null || mDataTable.Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                if (dateVoucherFrom.SelectedDate != null)
                {
                    startDate = gFun.FormatDate(dateVoucherFrom.SelectedDate.Value);
                }
                if (dateVoucherTo.SelectedDate != null)
                {
                    endDate = gFun.FormatDate(dateVoucherTo.SelectedDate.Value);
                }
                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                ExcelHelper.ExportSoList(this, mDataTable, moCurrency, startDate, endDate,
                    txtTotalQty.Text,
                    txtTotalShippedQty.Text,
                    txtTotalUnshippedQty.Text,
                    txtTotalAmount.Text,
                    txtTotalDeposite.Text,
                    mlstSummaryByCurrency); 
                 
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
        /// Before the first query mDataTable is null, so the change is ignored and nothing is
        /// saved. Otherwise the choice is stored per user under PAGE_SIZE and the view returns to
        /// page 1.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mDataTable == null)
            {
                return;
            }

            mintCurPage = 1;

            if (cboPageSize.SelectedValue != null)
                sysFun.WriteIniByMsgIDAndUser(4, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());

            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Copies one page of mDataTable into a cloned table, fills the per-row rights, reformats
        /// the dates, then binds the table. The page count rounds up and is at least 1. For
        /// example, 45 rows at 20 per page gives 45/20 = 2, plus 1 for the remainder, so 3 pages; 0
        /// rows gives 1. Page 3 then spans rows 40 to 59, cut to 44.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                //intCurPage表示当前页
                int intPageSize;
                int intRecords;
                int intStartRow;
                int intEndRow;

                // Without a page-size choice, pages hold 10 rows.
                if (cboPageSize.SelectedValue == null)
                {
                    intPageSize = 10;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }
                // Stored so grd_LoadingRow numbers rows using the size actually applied.
                mintPageSize = intPageSize;

                //intRecords表示总记录数
                intRecords = mDataTable.Rows.Count;

                //显示记录总数
                txtTotalRecords.Text = Convert.ToString(intRecords);

                //计算总页数
                mintTotalPage = intRecords / intPageSize;
                if (intRecords % intPageSize > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                // The local page number is clamped to 1..mintTotalPage. The clamped value is not
                // written back to mintCurPage.
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }

                //显示当前页/总页数
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // 只有一页时，隐藏所有按钮
                if (mintTotalPage <= 1)
                {
                    // With one page, all four buttons are hidden. Page 1 shows only next and last,
                    // the last page shows only first and previous, and pages between show all
                    // four. Hidden rather than Collapsed keeps the buttons' space in the layout.
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else
                {
                    // 第一页时，隐藏上一页和首页按钮
                    if (intCurPage == 1)
                    {
                        btnFirstPage.Visibility = Visibility.Hidden;
                        btnPrevPage.Visibility = Visibility.Hidden;
                        btnNextPage.Visibility = Visibility.Visible;
                        btnLastPage.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (intCurPage > 1 && intCurPage < mintTotalPage)
                        {
                            btnFirstPage.Visibility = Visibility.Visible;
                            btnPrevPage.Visibility = Visibility.Visible;
                            btnNextPage.Visibility = Visibility.Visible;
                            btnLastPage.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            // 最后一页时, 隐藏下一页和尾页按钮
                            btnFirstPage.Visibility = Visibility.Visible;
                            btnPrevPage.Visibility = Visibility.Visible;
                            btnNextPage.Visibility = Visibility.Hidden;
                            btnLastPage.Visibility = Visibility.Hidden;
                        }
                    }
                }

                //克隆表结构
                DataTable datatemptTable = new DataTable();
                // Clone copies the columns without any rows, so only this page's rows are imported
                // below.
                datatemptTable = mDataTable.Clone();

                intStartRow = intPageSize * (intCurPage - 1);
                // With 0 rows, start is 0 and end is -1, so nothing is imported and an empty grid
                // is shown.
                if (intStartRow < 0) intStartRow = 0;
                intEndRow = intStartRow + intPageSize - 1;
                if (intEndRow > intRecords - 1)
                {
                    intEndRow = intRecords - 1;
                }

                //导入应显示的数据
                for (int i = intStartRow; i <= intEndRow; i++)
                {
                    datatemptTable.ImportRow(mDataTable.Rows[i]);
                }

                // 修改显示格式
                for (int i = 0; i < datatemptTable.Rows.Count; i++)
                {
                    int intHasPermissionOfEdit = 0;
                    int intHasPermissionOfDelete = 0;
                    int intHasShipPermission = 0;
                    int intStatus = int.Parse(datatemptTable.Rows[i]["status_id"].ToString());

                    int intCreatedBy = int.Parse(datatemptTable.Rows[i]["created_by"].ToString());

                    // Admins get both edit and delete flags. The creator gets each flag for which
                    // they hold SoEdit or SoDelete. Other users also need EditOtherVoucher. These
                    // flags mirror HasRightModifyVoucher and HasRightDeleteVoucher, which are
                    // checked again on click.
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intHasPermissionOfDelete = 1;
                        intHasPermissionOfEdit = 1;
                    }
                    else
                    {
                        if (intCreatedBy == gVar.gUser.UserID)
                        {
                            if (gVar.gUser.SoEdit == 1)
                            {
                                intHasPermissionOfEdit = 1;
                            }
                            if (gVar.gUser.SoDelete == 1)
                            {
                                intHasPermissionOfDelete = 1;
                            }
                        }
                        else
                        {
                            // Can modify vouchers created by other
                            if (gVar.gUser.EditOtherVoucher == 1)
                            {
                                if (gVar.gUser.SoEdit == 1)
                                {
                                    intHasPermissionOfEdit = 1;
                                }
                                if (gVar.gUser.SoDelete == 1)
                                {
                                    intHasPermissionOfDelete = 1;
                                }
                            }
                        }
                    }

                    // The ship flag needs admin or SbAdd and an order that is not CLOSE.
                    // gblnIsInstalledInternationalSW decides whether has_right_ship_invoice or
                    // has_right_ship_sb is set to 1; the other is 0.
                    if (gVar.gUser.IsAdmin == 1 || gVar.gUser.SbAdd == 1)
                    {
                        if (intStatus != (int)EnumSalesOrderStatus.CLOSE)
                        {
                            intHasShipPermission = 1;
                        }
                    }

                    if (intHasShipPermission == 1)
                    {
                        if (gVar.gblnIsInstalledInternationalSW)
                        {
                            datatemptTable.Rows[i]["has_right_ship_invoice"] = 1;
                            datatemptTable.Rows[i]["has_right_ship_sb"] = 0;
                        }
                        else
                        {
                            datatemptTable.Rows[i]["has_right_ship_invoice"] = 0;
                            datatemptTable.Rows[i]["has_right_ship_sb"] = 1;
                        }
                    }

                    datatemptTable.Rows[i]["has_right_edit"] = intHasPermissionOfEdit;
                    datatemptTable.Rows[i]["has_right_delete"] = intHasPermissionOfDelete;

                    // Dates arrive from the query as yyyy-mm-dd and are reformatted to the current
                    // culture's short date. The created time goes through
                    // FoarmatDateTimeWithSysFormat.
                    datatemptTable.Rows[i]["voucher_date_new"] = gFun.StrToDate(datatemptTable.Rows[i]["voucher_date_new"].ToString()).ToShortDateString();
                    datatemptTable.Rows[i]["created_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(datatemptTable.Rows[i]["created_datetime_new"].ToString());
                    datatemptTable.Rows[i]["ship_date_new"] = gFun.StrToDate(datatemptTable.Rows[i]["ship_date_new"].ToString()).ToShortDateString();
                }

                // Active
                grd.ItemsSource = datatemptTable.DefaultView;
                datatemptTable.Dispose();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
