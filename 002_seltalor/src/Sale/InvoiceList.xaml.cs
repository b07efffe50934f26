/*
 * Lists sales invoices and returns (rows of the sb table) in a paged WPF grid, with filters,
 * summary totals and view, edit, delete and export actions. InitAsync prepares the combos and
 * applies user rights and system switches to columns and panels, then calls RefreshGrid.
 * RefreshGrid builds one MySQL query from the filter controls, loads every matching row into
 * mDataTable, computes totals with ShowSummary and SummaryByCurrency, and shows page 1. Paging
 * never queries again: ShowCurPage slices mDataTable using mintCurPage and mintPageSize. Deleting
 * removes the row locally and raises global gVar refresh flags so other screens reload; user
 * rights and SysPara switches in gVar are read throughout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using seltalor.Model;
using seltalor.Util;

namespace seltalor.Sale
{
    /// <summary>
    /// InvoiceOrReturnList.xaml 的交互逻辑
    /// </summary>
    public partial class InvoiceList : UserControl
    {
        #region 变 量

        /// <summary>
        /// Customer list used by cboCustomer. LoadCustomers fills it from the global collection and
        /// the key and mouse handlers search it. A count of zero is what triggers the first load,
        /// so clearing it forces a reload on the next key or click.
        /// </summary>
        private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();
        /// <summary>
        /// Currency the totals are labelled with. ShowSummary sets it to either the unified
        /// currency found in the loaded rows or the primary currency, and btnExport_Click passes it
        /// to the Excel export.
        /// </summary>
        private CurrencyClass moCurrency = new CurrencyClass();

        /// <summary>
        /// Current page, counted from 1. ShowCurPage clamps it to 1..mintTotalPage and writes the
        /// clamped value back, so the navigation buttons can change it without checking bounds
        /// first.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// Rows per page. It is replaced from cboPageSize in InitCtrls and whenever the selection
        /// changes, and falls back to 10 when the combo has no selection.
        /// </summary>
        private int mintPageSize = 10;

        /// <summary>
        /// Last key event seen on cboCustomer. The mouse-down handler replays it once so a search
        /// typed into the box shows its matches when the drop-down opens, then sets it back to
        /// null.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearch;

        /// <summary>
        /// Every row of the last query, not only the visible page. Paging, the totals, RemoveData
        /// and the export all read this table, and ShowCurPage writes rights and date text back
        /// into it.
        /// </summary>
        private DataTable mDataTable;
        /// <summary>
        /// Page count derived by ShowCurPage from the row count and page size. It is at least 1,
        /// even for an empty table, so the last-page button never selects page 0.
        /// </summary>
        private int mintTotalPage;
        /// <summary>
        /// sbid of the selected grid row, or null when nothing is selected. grd_SelectionChanged
        /// keeps it current and the double-click handler reads it.
        /// </summary>
        private string mstrSbid;

        /// <summary>
        /// True until the first Loaded event finishes. While it is set, the Show SO check box and
        /// page size handlers do nothing, so values restored during setup are not written back to
        /// the ini.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;

        /// <summary>
        /// Per-currency summary lines bound to itemsSummaryByCurrency. They are cleared before each
        /// query and refilled only when the loaded rows hold more than one currency.
        /// </summary>
        private List<SalesSummaryModel> mlstSummaryByCurrency = new List<SalesSummaryModel>();

        /// <summary>
        /// Set by ShowSummary from the loaded rows. It gates SummaryByCurrency and is also passed
        /// to the export.
        /// </summary>
        private bool mblnHasMultiCurrencyInDS = false;

        /// <summary>
        /// Column positions in grd, used only to toggle column visibility. They must follow the
        /// column order of grd; if a column is inserted or moved, every index after it shifts and
        /// the wrong columns are shown or hidden.
        /// </summary>
        private const int INDEX_DELIVERY_STATUS = 3;
        private const int INDEX_CUSTOMER_PO_NO = 6;
        private const int INDEX_PAYMENT_TERMS = 7;
        private const int INDEX_DELIVERY_WAY = 8;
        private const int INDEX_CURRENCY = 11;
        private const int INDEX_EX_RATE = 12;
        private const int INDEX_SUBTOTAL = 13;
        private const int INDEX_TAX_RATE = 14;
        private const int INDEX_TAX = 15;
        private const int INDEX_TAX_INCLUSIVE_SUBTOTAL = 16;
        private const int INDEX_SHIPPING = 17;
        private const int INDEX_OTHER_FEES = 18;
        private const int INDEX_ADJUSTMENT = 19;
        /// <summary>
        /// First of the custom field columns. SetCustomFiledVisibleOnGrid gets it as the starting
        /// column index.
        /// </summary>
        private const int INDEX_CUSTOM_FIELD1 = 23;
        private const int INDEX_ROUTE = 28;
        private const int INDEX_DELIVERY_DATE = 29;
        /// <summary>
        /// SO number column. SetVisibleShowSoNo decides its visibility each time the grid is
        /// refreshed.
        /// </summary>
        private const int INDEX_SO_NO = 30;
        #endregion
        /// <summary>
        /// Signature matches DependencyObject.SetValue, so progressBar.SetValue can be called
        /// through the Dispatcher with a property and a value.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);
        /// <summary>
        /// The field is static, so it holds the SetValue of whichever instance ran InitCtrls last.
        /// It stays null until InitCtrls assigns it, and ShowProgressBar needs it.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;

        public InvoiceList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Entry point called after the control is created. Order matters: InitCtrls fills combos
        /// and sets the page size and progress delegate, Permission sets column visibility and
        /// restores the Show SO check box, and SetVisibleShowSoNo reads that check box. The
        /// optional salesperson and dates are applied only after that, then the first query runs.
        /// Dates arrive as strings and are parsed with Convert.ToDateTime under the current
        /// culture. A parse failure goes to the catch, which shows the message without loading the
        /// grid.
        /// </summary>
        public async Task InitAsync(string strSalesID, string strDateFrom = null, string strDateTo = null)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Reset before loading so a refresh request raised elsewhere is not carried over.
                // From then on, UserControl_Loaded refreshes only when another screen sets the
                // flag again.
                gVar.NeedRefreshInvoiceList = false;
                await InitCtrls();
                Permission();

                SetVisibleShowSoNo();

                if (strSalesID != null)
                {
                    // cboSales has already been filled by LoadSalesperson inside InitCtrls, so the
                    // id can be matched against loaded salespersons.
                    cboSales.SelectedValue = strSalesID;
                }
                if (strDateFrom != null)
                {
                    // Overrides the six-month default start date that InitCtrls just set.
                    dateVoucherFrom.SelectedDate = Convert.ToDateTime(strDateFrom);
                }
                if (strDateTo != null)
                {
                    dateVoucherTo.SelectedDate = Convert.ToDateTime(strDateTo);
                }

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
        /// Context-menu action that forces a reload of the customer list from the database, with
        /// the wait cursor shown during the load.
        /// </summary>
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            await LoadCustomers(true, true);
        }

        private void SetVisibleShowSoNo()
        {
            // If IsChecked is null (indeterminate), the test for false fails, so the SO column
            // stays visible.
            bool blnVisible = true;

            //有啓用多SO對應SB，才有過濾SO的按鈕
            //當啓用多SO對應SB，如有過濾SO按鈕，選中的情況下才只顯示SO號碼
            if (gVar.SysPara.AllowCreateSBFromMultipleSO)
            {
                if (chkShowSoNo.IsChecked == false)
                {
                    blnVisible = false;
                }
            }

            if (blnVisible)
            {
                grd.Columns[INDEX_SO_NO].Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                grd.Columns[INDEX_SO_NO].Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Applies user rights and system switches to the add button, summary panels and grid
        /// columns. Most switches set both the visible and the collapsed case, so calling it again
        /// gives the same layout. Any exception, for example an index beyond grd.Columns, is shown
        /// in a message box, and every setting after the failing one is skipped.
        /// </summary>
        private void Permission()
        {
            try
            {
                if ((gVar.gUser.SbAdd == 1) || (gVar.gUser.IsAdmin == 1))
                {
                    btnAddNew.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnAddNew.Visibility = System.Windows.Visibility.Collapsed;
                }

                // The summary panel uses the same right that CanViewSummary checks, so the totals
                // are only computed when the panel that shows them is visible.
                if ((gVar.gUser.SbViewSummary == 1) || (gVar.gUser.IsAdmin == 1))
                {
                    spSummary.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spSummary.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.SysPara.EnableMCurrencySales)
                {
                    grd.Columns[INDEX_EX_RATE].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_EX_RATE].Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledDeliveryStatus)
                {
                    cboDeliveryStatus.Visibility = System.Windows.Visibility.Visible;
                    // The literal 3 addresses the same column as INDEX_DELIVERY_STATUS.
                    grd.Columns[3].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    cboDeliveryStatus.Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[3].Visibility = System.Windows.Visibility.Collapsed;
                }

                // Tax columns and the total-tax panel start collapsed and are reopened below only
                // for the tax mode that is enabled.
                grd.Columns[INDEX_TAX].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_TAX_RATE].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_TAX_INCLUSIVE_SUBTOTAL].Visibility = System.Windows.Visibility.Collapsed;
                spTotalTax.Visibility = System.Windows.Visibility.Collapsed;

                if (gVar.SysPara.EnabledSalesTax)
                {
                    grd.Columns[INDEX_TAX].Visibility = System.Windows.Visibility.Visible;
                    spTotalTax.Visibility = System.Windows.Visibility.Visible;
                    // Taxed prices on and tax-inclusive: the subtotal column is swapped for the
                    // tax-inclusive subtotal. Taxed prices on but not inclusive: only the tax
                    // column is added and the others keep their state. Taxed prices off: subtotal
                    // and tax rate are shown and the inclusive subtotal is hidden.
                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        if (gVar.SysPara.IsSalesPriceTaxInclusive)
                        {
                            grd.Columns[INDEX_SUBTOTAL].Visibility = System.Windows.Visibility.Collapsed;
                            grd.Columns[INDEX_TAX_INCLUSIVE_SUBTOTAL].Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                    {
                        grd.Columns[INDEX_SUBTOTAL].Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[INDEX_TAX_RATE].Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[INDEX_TAX_INCLUSIVE_SUBTOTAL].Visibility = System.Windows.Visibility.Collapsed;
                    }
                }

                if (gVar.SysPara.EnabledCustomerPONo)
                {
                    grd.Columns[INDEX_CUSTOMER_PO_NO].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_CUSTOMER_PO_NO].Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    grd.Columns[INDEX_PAYMENT_TERMS].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_PAYMENT_TERMS].Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    grd.Columns[INDEX_DELIVERY_WAY].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_DELIVERY_WAY].Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledShippingInSales)
                {
                    spTotalShipping.Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[INDEX_SHIPPING].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spTotalShipping.Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[INDEX_SHIPPING].Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledOtherFeesSales)
                {
                    grd.Columns[INDEX_OTHER_FEES].Visibility = System.Windows.Visibility.Visible;
                    spOtherFees.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_OTHER_FEES].Visibility = System.Windows.Visibility.Collapsed;
                    spOtherFees.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (gVar.SysPara.EnabledAdjustment)
                {
                    grd.Columns[INDEX_ADJUSTMENT].Visibility = System.Windows.Visibility.Visible;
                    spTotalAdjustment.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_ADJUSTMENT].Visibility = System.Windows.Visibility.Collapsed;
                    spTotalAdjustment.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledPicking)
                {
                    grd.Columns[INDEX_ROUTE].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[INDEX_DELIVERY_DATE].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_ROUTE].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[INDEX_DELIVERY_DATE].Visibility = System.Windows.Visibility.Collapsed;
                }

                // Visibility of the custom field columns, counted from INDEX_CUSTOM_FIELD1, is
                // left to sysFun.
                sysFun.SetCustomFiledVisibleOnGrid(10, grd, INDEX_CUSTOM_FIELD1);


                // The Show SO check box exists only when one invoice may come from several SOs.
                // Its state is restored from the per-user ini key INI_SHOW_SO_NO, where 1 means
                // checked and any other number unchecked. INDEX_EX_RATE (12) is passed as the ini
                // message id, the same value the check box handlers write with, so reads and
                // writes use one entry. A non-numeric stored value makes int.Parse throw, and the
                // catch reports it.
                if (gVar.SysPara.AllowCreateSBFromMultipleSO)
                {
                    chkShowSoNo.Visibility = Visibility.Visible;
                    if (int.Parse(sysFun.ReadIniByMsgIDAndUser(INDEX_EX_RATE, "INI_SHOW_SO_NO", "0")) == 1)
                    {
                        chkShowSoNo.IsChecked = true;
                    }
                    else
                    {
                        chkShowSoNo.IsChecked = false;
                    }
                }
                else
                {
                    chkShowSoNo.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills cboSales. The global NeedRefreshSalespersonInvoice flag is passed so a pending
        /// reload happens once, then the flag is cleared. Errors are shown and swallowed, so
        /// InitCtrls goes on with the other controls.
        /// </summary>
        private async Task LoadSalesperson()
        {
            try
            {
                await sysFun.cboLoadSalespersons(-1, cboSales, -1, gVar.NeedRefreshSalespersonInvoice);

                if (gVar.NeedRefreshSalespersonInvoice)
                {
                    gVar.NeedRefreshSalespersonInvoice = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Prepares filters and paging before the first query. It must run before RefreshGrid,
        /// because it sets mintPageSize and mDelegateProgressBar, which ShowCurPage and
        /// ShowProgressBar use later. An exception stops the remaining steps and is only shown.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {
                // sysFun is asked only when no reload is already pending, so a true flag set
                // elsewhere is never overwritten with false here.
                if (!gVar.NeedReloadCustomerComboBox)
                {
                    gVar.NeedReloadCustomerComboBox = await sysFun.NeedReloadCS(true);
                }

                await LoadSalesperson();

                // Default start date is the first day of the month six months back. Example: on
                // the 20th, AddDays(1 - 20) moves to the 1st, then AddMonths(-6) gives the 1st six
                // months earlier. The time of day is kept from DateTime.Now.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-6);

                // Fills the page size choices and selects the user's stored PAGE_SIZE, default
                // "20". The ini id is the same one cboPageSize_SelectionChanged writes with.
                sysFun.cboLoadPaging(
                    cboPageSize,
                    sysFun.ReadIniByMsgIDAndUser(INDEX_EX_RATE, "PAGE_SIZE", "20"),
                    500
                );
                // Throws if no size ends up selected. The catch then leaves mintPageSize at its
                // earlier value (10 on a new control), and the remaining setup steps below are
                // skipped.
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());

                // Bound to this instance's progressBar so ShowProgressBar can update it through
                // the Dispatcher.
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                progressBar.Visibility = System.Windows.Visibility.Collapsed;
                ShowProgressBar(0);

                sysFun.LoadSBVoucherType(cboDocType);
                sysFun.cboLoadSalesPaymentStatus(cboPaymentStatus);

                // Clears any per-currency summary from an earlier call so old lines are not shown
                // before the first query finishes.
                mlstSummaryByCurrency.Clear();
                itemsSummaryByCurrency.ItemsSource = null;
                itemsSummaryByCurrency.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same rule as the summary panel in Permission: the SB view-summary right or admin.
        /// </summary>
        private bool CanViewSummary()
        {
            if ((gVar.gUser.SbViewSummary == 1) || (gVar.gUser.IsAdmin == 1))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds one summary line per currency_id when the result holds several currencies. It
        /// must run after ShowSummary, which sets mblnHasMultiCurrencyInDS; called earlier, it
        /// would see the value from the previous load. Lines are appended to mlstSummaryByCurrency,
        /// which LoadDataFromDB clears before each query.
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

                // Rows are grouped by the raw currency_id. Code, symbol and exchange-rate text are
                // taken from the first row of each group, so all rows of one currency are expected
                // to carry the same values. ex_rate_new is the text built by the query, empty for
                // the primary currency, not the numeric rate.
                var grouped = from DataRow r in mDataTable.Rows
                              group r by r["currency_id"]
                              into g
                              select g;
                foreach (var g in grouped)
                {
                    var currencyId = g.Key.ToString();
                    string currencyCode = g.First()["currency_code_new"].ToString();
                    string currencySymbol = g.First()["currency_symbol_new"].ToString();
                    string exRate = g.First()["ex_rate_new"].ToString();

                    // Amounts come from *_new columns that MySQL FORMAT produced as text.
                    // Convert.ToDecimal parses them with current-culture number rules, which
                    // accept group separators, so FORMAT's locale output must agree with the
                    // current culture or the parse throws and the catch shows the message.
                    var sales = g.Where(r => Convert.ToInt32(r["is_return"]) == 0).Sum(r => Convert.ToDecimal(r["total_amount_after_discount_new"]));
                    var salesRt = g.Where(r => Convert.ToInt32(r["is_return"]) == 1).Sum(r => Convert.ToDecimal(r["total_amount_after_discount_new"]));
                    // The actual amount is sales plus returns. This is net sales only when return
                    // totals carry a negative sign, for example 1000 + (-200) = 800.
                    var actualSales = sales + salesRt;

                    var paid = g.Sum(r => Convert.ToDecimal(r["total_paid_new"]));

                    mlstSummaryByCurrency.Add(new SalesSummaryModel
                    {
                        CurrencySymbol = currencySymbol,
                        CurrencyCode = currencyCode,
                        TotalSalesAmount = gFun.Thousands(sales, gVar.SysPara.AmountDP),
                        TotalReturnAmount = gFun.Thousands(salesRt, gVar.SysPara.AmountDP),
                        TotalAmount = gFun.Thousands(actualSales, gVar.SysPara.AmountDP),
                        ExchangeRate = exRate
                    });
                }

                // Bound only after every group is added, so the list is never shown half built.
                itemsSummaryByCurrency.ItemsSource = mlstSummaryByCurrency;
                itemsSummaryByCurrency.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets the progress bar value through the Dispatcher at Background priority. Invoke waits
        /// until the value has been set. It needs mDelegateProgressBar from InitCtrls.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            this.Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background,
            ProgressBar.ValueProperty, dblProgress);
        }

        /// <summary>
        /// Showing the bar always resets its value to 0; hiding it leaves the value as it is.
        /// </summary>
        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible == true)
            {
                progressBar.Visibility = System.Windows.Visibility.Visible;
                ShowProgressBar(0);
            }
            else
            {
                progressBar.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs the query again from the current filters and always returns to page 1. btnSearch is
        /// disabled meanwhile, so a second click cannot start an overlapping load, and finally
        /// re-enables it. The SO column visibility is updated first because the query includes SO
        /// numbers under the same check box state.
        /// </summary>
        public async Task RefreshGrid()
        {
            try
            {
                btnSearch.IsEnabled = false;
                mintCurPage = 1;
                SetVisibleShowSoNo();
                await LoadDataFromDB();
                ShowCurPage(mintCurPage);
                gVar.NeedRefreshInvoiceList = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnSearch.IsEnabled = true;
            }
        }
        /// <summary>
        /// Builds one SELECT: the column list in strSQL, joins in queryPart1, filters in queryPart2
        /// and ordering in queryPart3. It then runs the query and replaces mDataTable. Optional
        /// columns and their joins depend on the same SysPara switches, so each joined alias in the
        /// select list, such as payment_terms or route, has its join. Values are pre-formatted in
        /// SQL (dates as text, amounts with FORMAT), and later code parses the amounts back to
        /// decimals. A failing query leaves mDataTable unchanged and only shows the message.
        /// </summary>
        private async Task LoadDataFromDB()
        {
            string strSQL = "";
            string queryPart1 = "";
            string queryPart2 = "";
            string queryPart3 = "";
            // showSoNo controls both the so_no column and the so_numbers join. Both must be added
            // or neither, or the query refers to an alias that does not exist.
            bool showSoNo = true;

            try
            {
                // The per-currency summary is cleared before the query, so a failed load does not
                // leave the previous lines on screen.
                mlstSummaryByCurrency.Clear();
                itemsSummaryByCurrency.ItemsSource = null;
                itemsSummaryByCurrency.Visibility = System.Windows.Visibility.Collapsed;


                //有啓用多SO對應SB，才有過濾SO的按鈕
                //當啓用多SO對應SB，如有過濾SO按鈕，選中的情況下才只顯示SO號碼，否則顯示多個號碼
                //當沒有啓用多SO對應SB，则按照原来sb.so_id顯示SO號碼
                if (gVar.SysPara.AllowCreateSBFromMultipleSO)
                {
                    if (chkShowSoNo.IsChecked == false)
                    {
                        showSoNo = false;
                    }
                }

                string strDocKeywords;
                strDocKeywords = txtDocKeywords.Text.Trim();
                string customerIds = "";

                // The document keyword is also matched against customer addresses. sysFun returns
                // an id list that is placed in an IN (...) clause further down; an empty string
                // adds no clause.
                if (strDocKeywords.Length > 0)
                {
                    customerIds = await sysFun.GetCustomerIdsByAddr(strDocKeywords);
                }

                // Both voucher_date and its text form voucher_date_new are selected; ShowCurPage
                // later reformats the text columns for display. doc_type is the localized Return
                // or Invoice type name, chosen by is_return.
                strSQL = "select sb.sbid,sb.created_by,sb.voucher_no,sb.invoice_no,sb.voucher_date,sb.is_return " +
                        ",DATE_FORMAT(sb.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new " +
                        ",DATE_FORMAT(sb.created_datetime,'%Y-%m-%d %H:%i:%s') as created_datetime_new " +
                        ",DATE_FORMAT(sb.modified_datetime,'%Y-%m-%d %H:%i:%s') as modified_datetime_new " +
                        ",(case when sb.is_return=1 then " + gFun.SngQuote(sysFun.GetVoucherTypeName((int)gVar.VoucherType.Return)) + " else " + gFun.SngQuote(sysFun.GetVoucherTypeName((int)gVar.VoucherType.Invoice)) + " end ) as doc_type";
                if (gVar.SysPara.EnabledSbCustomFileds)
                {
                    strSQL += ",sb.custom_field1,sb.custom_field2,sb.custom_field3,sb.custom_field4,sb.custom_field5";
                }

                // doc_no with the international setting is voucher_no for returns and invoice_no
                // for invoices; otherwise it is voucher_no for both.
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    strSQL += " ,(case when sb.is_return=1 then sb.voucher_no  else sb.invoice_no  end ) as doc_no ";
                }
                else
                {
                    strSQL += ",sb.voucher_no as doc_no ";
                }

                // Reserved cash and member customers show a localized label instead of their
                // stored cs_name.
                strSQL += " ,(case when customer_supplier.is_reserved=" + ((int)gVar.CS_Reserved_Type.CASH).ToString()
                                + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10518"))
                                + " when customer_supplier.is_reserved=" + ((int)gVar.CS_Reserved_Type.MEMBER).ToString()
                                + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10519"))
                                + " else customer_supplier.cs_name end) as customer_name ,customer_supplier.cs_code";

                // In multi-SO mode so_no is the comma list from the grouped subquery; otherwise it
                // is the voucher_no of the single linked SO. show_so_no records in each row which
                // of the two cases applied when the rows were loaded.
                if (showSoNo)
                {
                    if (gVar.SysPara.AllowCreateSBFromMultipleSO)
                    {
                        strSQL += " ,so_numbers.so_no";
                    }
                    else
                    {
                        strSQL += " ,so_numbers.voucher_no as so_no";
                    }
                    strSQL += " ,1 as show_so_no";
                }
                else
                {
                    strSQL += " ,0 as show_so_no";
                }

                // Quantity and subtotal are formatted to QtyDP and AmountDP with the MySQL locale
                // from gFun. total_qty_new is parsed back to a decimal in ShowSummary.
                strSQL += " ,sales.fullname as sales_name,prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name " +
                " ,FORMAT(sb.total_qty," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_qty_new " +
                " ,FORMAT(sb.subtotal," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as subtotal_new";
                if (gVar.SysPara.EnabledCustomerPONo)
                {
                    strSQL += ",sb.customer_po_no";
                }
                if (gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    strSQL += ",payment_terms.note as payment_terms_note";
                }
                if (gVar.SysPara.EnabledShippingInSales)
                {
                    strSQL += " ,FORMAT(sb.shipping," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as shipping_new";
                }
                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    strSQL += " ,delivery_way.note as delivery_way_note";
                }
                if (gVar.SysPara.EnabledDeliveryStatus)
                {
                    strSQL += " ,delivery_status.note as delivery_status_note";
                }

                // With picking enabled, the status text tells draft and saved apart. Without it,
                // every status other than sent and the two settled states gets the same else
                // label.
                if (gVar.SysPara.EnabledPicking)
                {
                    strSQL += ",route.note as route_note,DATE_FORMAT(sb.delivery_date,'%Y-%m-%d') as delivery_date_new";
                    strSQL += ",(case " +
                        " when sb.status_id = " + ((int)gVar.SBStatus.DRAFT).ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10968")) +  //=草稿
                        " when sb.status_id=" + ((int)gVar.SBStatus.SAVED).ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10969")) +    //="保存"
                        " when sb.status_id = " + ((int)gVar.SBStatus.SENT).ToString() + "  then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11274")) +    //="已出貨"
                        " when sb.status_id=" + ((int)gVar.SBStatus.HAD_BEEN_SETTLE).ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11273")) +    //="已付款"
                        " when sb.status_id=" + ((int)gVar.SBStatus.HAD_BEEN_SETTLE_PARTIAL).ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11272")) +    //="部份付"
                        " else " + gFun.SngQuote(gFun.ReadTextFromLanguage("10969")) + "  end) as status_new";                                     //="保存"
                }
                else
                {
                    strSQL += ",(case when sb.status_id=" + ((int)gVar.SBStatus.SENT).ToString() + "  then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11274")) +    //="已出貨"
                        " when sb.status_id=" + ((int)gVar.SBStatus.HAD_BEEN_SETTLE).ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11273")) +    //="已付款"
                        " when sb.status_id=" + ((int)gVar.SBStatus.HAD_BEEN_SETTLE_PARTIAL).ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11272")) +    //="部份付"
                        " else " + gFun.SngQuote(gFun.ReadTextFromLanguage("11271")) + "  end) as status_new";                                    // ="赊账"
                }

                // status_color is a colour name chosen per row: Green for sent or fully settled,
                // Blue for partially settled, Black for anything else.
                strSQL += ",(case when sb.status_id=" + ((int)gVar.SBStatus.SENT).ToString() + "  then 'Green' " +
                " when sb.status_id=" + ((int)gVar.SBStatus.HAD_BEEN_SETTLE).ToString() + " then  'Green' " +
                " when sb.status_id=" + ((int)gVar.SBStatus.HAD_BEEN_SETTLE_PARTIAL).ToString() + " then 'Blue' " +
                " else 'Black'  end) as status_color";

                if (gVar.SysPara.EnabledSalesTax)
                {
                    // tax_new exists only with sales tax enabled, and ShowSummary reads it under
                    // the same switch; the two must stay in step or the column lookup throws.
                    strSQL += ",CONCAT(FORMAT(sb.tax_rate," + gVar.SysPara.TaxRateDP.ToString() + "," + gFun.GetMySQLLocale() + "),'%') as tax_rate_note " +
                    ",FORMAT(sb.tax," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as tax_new ";
                }

                if (gVar.SysPara.EnabledSalesTaxedPrice)
                {
                    strSQL += " ,FORMAT(sb.taxed_subtotal," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as taxed_subtotal_new";
                }

                // total_amount_after_discount_new, adjustment_new, other_fees_new and
                // total_paid_new are selected in every mode, since ShowSummary and
                // SummaryByCurrency parse them. total_paid_new holds amount_received.
                strSQL += " ,FORMAT(sb.total_amount_after_discount, " + gVar.SysPara.AmountDP.ToString() + ", " + gFun.GetMySQLLocale() + ") as total_amount_after_discount_new" +
                ",FORMAT(sb.adjustment, " + gVar.SysPara.AmountDP.ToString() + ", " + gFun.GetMySQLLocale() + ") as adjustment_new";

                // has_right_edit and has_right_delete start at 0. ShowCurPage overwrites them for
                // the rows of each page it shows.
                strSQL += " ,FORMAT(sb.other_fees," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as other_fees_new " +
                " ,FORMAT(sb.total_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_amount_new " +
                "  ,FORMAT(sb.amount_received," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_paid_new " +
                "  ,0 as has_right_edit " +
                "  ,0 as has_right_delete";

                // Descriptions longer than 100 characters are cut to the first 100 followed by
                // '...'.
                strSQL += ",if (char_length(sb.description)>100,Concat(SUBSTRING(sb.description, 1, 100),'...'),sb.description) as desc_new ";


                // Raw currency_id and ex_rate are always selected: SummaryByCurrency groups by
                // currency_id, and ShowSummary multiplies amounts by ex_rate.
                strSQL += ",sb.currency_id,sb.ex_rate ";
                if (gVar.SysPara.EnableMCurrencySales)
                {//多币别模式
                    strSQL += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                    // ex_rate_new is empty for primary-currency rows. Otherwise it is text such as
                    // '1 EUR = 1.25 USD', with the rate formatted to ExchangeRateDP and the
                    // primary code on the right.
                    strSQL += ",if(sb.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString()
                        + ",'',Concat('1 ',currency.currency_code,' = ', FORMAT(sb.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString() + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";
                    // STRCMP is nonzero when code and symbol differ, so the symbol is appended
                    // only when it is not the same as the code.
                    strSQL += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                { //单币别
                    // Single-currency mode fills the same aliases with primary-currency constants,
                    // so later code reads the same column names in both modes. Here ex_rate_new is
                    // 1.
                    strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strSQL += ",1 as ex_rate_new ";
                    strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSQL += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                }

                // Every join is LEFT, so an invoice whose customer, salesperson or user row does
                // not exist still appears, with null names.
                queryPart1 = " from sb " +
                " left join customer_supplier on customer_supplier.row_id=sb.customer_id " +
                " left join employee as sales on sales.row_id=sb.sales_id " +
                " left join user as prepare_person on prepare_person.user_id=sb.created_by " +
                " left join user as modify_person on modify_person.user_id=sb.modified_by ";

                if (showSoNo)
                {
                    if (gVar.SysPara.AllowCreateSBFromMultipleSO)
                    {
                        // Multi-SO mode gives one row per sb with all its distinct SO numbers,
                        // sorted and joined by commas. The subquery repeats the owner and the
                        // voucher date bounds on stock_io, so it only aggregates movements inside
                        // the chosen range.
                        queryPart1 += " LEFT JOIN (" +
                         "  SELECT stock_io.voucher_id AS sbid, GROUP_CONCAT(DISTINCT so.voucher_no ORDER BY so.voucher_no SEPARATOR ',') AS so_no" +
                         "  FROM stock_io " +
                         "  INNER JOIN so " +
                         "  ON stock_io.soid = so.soid AND stock_io.voucher_type_id in (" + ((int)gVar.VoucherType.Invoice).ToString() + "," + ((int)gVar.VoucherType.Return).ToString() + ") where stock_io.owner_id=" + gVar.gstrOwnerID;

                        if (dateVoucherFrom.SelectedDate != null)
                        {
                            queryPart1 += " and stock_io.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherFrom.SelectedDate.Value, false, false));
                        }

                        if (dateVoucherTo.SelectedDate != null)
                        {
                            queryPart1 += " and stock_io.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherTo.SelectedDate.Value, true, false));
                        }

                        queryPart1 += " GROUP BY stock_io.voucher_id " +
                         " ) AS so_numbers ON so_numbers.sbid = sb.sbid ";
                    }
                    else
                    {
                        // With a single SO, the so table is joined directly under the alias
                        // so_numbers, so the select list and the SO number filter can use one name
                        // in both modes.
                        queryPart1 += " LEFT JOIN so AS so_numbers ON so_numbers.soid = sb.soid ";
                    }
                }

                if (gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    queryPart1 += " left join payment_terms on payment_terms.row_id=sb.payment_tearms_id ";
                }

                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    queryPart1 += " left join delivery_way on delivery_way.row_id = sb.delivery_way_id ";
                }

                if (gVar.SysPara.EnabledDeliveryStatus)
                {
                    queryPart1 += " left join delivery_status on delivery_status.row_id = sb.delivery_status_id ";
                }

                if (gVar.SysPara.EnabledPicking)
                {
                    queryPart1 += " left join route on route.row_id=sb.route_id ";
                }

                if (gVar.SysPara.EnableMCurrencySales)
                {
                    queryPart1 += " left join currency on sb.currency_id=currency.row_id ";
                }

                // Base filter: the current owner, and only rows with is_valid=1.
                queryPart2 = "  where sb.owner_id=" + gVar.gstrOwnerID + " and sb.is_valid=1 ";

                // BillOfSale limits to is_return=0, SaleReturn to is_return=1, and any other value
                // adds no condition. A non-numeric value makes int.Parse throw, and the catch
                // reports it.
                if (cboDocType.SelectedValue != null)
                {
                    string strType;
                    strType = cboDocType.SelectedValue.ToString();
                    if (int.Parse(strType) == (int)MsgId.BillOfSale)
                    {
                        queryPart2 += " and sb.is_return=0";
                    }
                    else if (int.Parse(strType) == (int)MsgId.SaleReturn)
                    {
                        queryPart2 += " and sb.is_return=1";
                    }
                }

                if (cboSales.SelectedValue != null)
                {
                    string strSalesID;
                    strSalesID = cboSales.SelectedValue.ToString();
                    queryPart2 += " and sb.sales_id=" + strSalesID;
                }

                // Both bounds go through FormatDateTime; the second argument is false for the
                // start and true for the end, so the two are formatted differently. The same
                // bounds are repeated in the stock_io subqueries.
                if (dateVoucherFrom.SelectedDate != null)
                {
                    queryPart2 += " and sb.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherFrom.SelectedDate.Value, false, false));
                }

                if (dateVoucherTo.SelectedDate != null)
                {
                    queryPart2 += " and sb.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherTo.SelectedDate.Value, true, false));
                }

                // Payment status value 2 expands to the settled and sent statuses; any other value
                // is compared with status_id directly.
                if (cboPaymentStatus.SelectedValue != null)
                {
                    if (int.Parse(cboPaymentStatus.SelectedValue.ToString()) == 2)
                    {
                        queryPart2 += " and sb.status_id in (" + ((int)gVar.SBStatus.HAD_BEEN_SETTLE).ToString() + "," + ((int)gVar.SBStatus.SENT).ToString() + ")";
                    }
                    else
                    {
                        queryPart2 += " and sb.status_id=" + cboPaymentStatus.SelectedValue.ToString();
                    }
                }

                // The delivery status filter applies only while the feature is on, so a value left
                // in the hidden combo is ignored.
                if ((gVar.SysPara.EnabledDeliveryStatus) && (cboDeliveryStatus.SelectedValue != null))
                {
                    queryPart2 += " and sb.delivery_status_id=" + cboDeliveryStatus.SelectedValue.ToString();
                }

                // Needs both a selected value and non-blank text, so clearing the combo text drops
                // the customer filter even if SelectedValue is still set.
                if ((cboCustomer.SelectedValue != null) && (cboCustomer.Text.Trim().Length > 0))
                {
                    queryPart2 += " and sb.customer_id=" + cboCustomer.SelectedValue.ToString();
                }

                // All keyword conditions are ORed inside one parenthesis, opened here and closed
                // after the optional custom field and PO clauses; any new OR must go before the
                // closing ')'. gFun.SqlLike builds the LIKE pattern once, and it is reused for
                // every field.
                if (strDocKeywords.Length > 0)
                {
                    string strTmp;
                    strTmp = gFun.SqlLike(strDocKeywords);
                    queryPart2 = queryPart2 + " AND ( sb.voucher_no LIKE " + strTmp +
                     " OR sb.invoice_no LIKE " + strTmp +
                     " OR sb.description LIKE " + strTmp +
                     " OR customer_supplier.cs_name LIKE " + strTmp +
                     " OR customer_supplier.cs_code LIKE " + strTmp;
                    if (customerIds.Length > 0)
                    {
                        queryPart2 += " OR sb.customer_id IN (" + customerIds + ")";
                    }

                    // A custom field is searched only when both the master switch and that field's
                    // own switch are on.
                    if (gVar.SysPara.EnabledSbCustomFileds)
                    {
                        if (gVar.SysPara.EnabledSbCustomFiled1)
                        {
                            queryPart2 += " OR sb.custom_field1 LIKE " + strTmp;
                        }
                        if (gVar.SysPara.EnabledSbCustomFiled2)
                        {
                            queryPart2 += " OR sb.custom_field2 LIKE " + strTmp;
                        }
                        if (gVar.SysPara.EnabledSbCustomFiled3)
                        {
                            queryPart2 += " OR sb.custom_field3 LIKE " + strTmp;
                        }
                        if (gVar.SysPara.EnabledSbCustomFiled4)
                        {
                            queryPart2 += " OR sb.custom_field4 LIKE " + strTmp;
                        }
                        if (gVar.SysPara.EnabledSbCustomFiled5)
                        {
                            queryPart2 += " OR sb.custom_field5 LIKE " + strTmp;
                        }

                    }

                    if (gVar.SysPara.EnabledCustomerPONo)
                    {
                        queryPart2 += " OR sb.customer_po_no LIKE " + strTmp;
                    }

                    queryPart2 += ")";
                }

                string keywordsInGoods;
                keywordsInGoods = txtGoodsKeywords.Text.Trim();
                // sysFun returns the goods condition as a fragment added to the WHERE. The Invoice
                // type is passed even when the list also holds returns.
                if (keywordsInGoods.Length > 0)
                {
                    queryPart2 += sysFun.GetDocGoodsSearchCondition((int)gVar.VoucherType.Invoice, keywordsInGoods);
                }

                string soNo;
                soNo = txtSoNo.Text.Trim();
                // SO number filter. Multi-SO mode uses an sbid subquery over stock_io with the
                // same date bounds; otherwise it uses a LIKE on the joined so_numbers.
                if (soNo.Length > 0)
                {
                    if (gVar.SysPara.AllowCreateSBFromMultipleSO)
                    {
                        queryPart2 += " AND sb.sbid IN ("
                            + " SELECT DISTINCT stock_io.voucher_id "
                            + " FROM stock_io "
                            + " INNER JOIN so ON so.soid = stock_io.soid "
                            + " WHERE stock_io.owner_id = sb.owner_id "
                            + " AND stock_io.voucher_type_id IN (" + ((int)gVar.VoucherType.Invoice).ToString() + "," + ((int)gVar.VoucherType.Return).ToString() + ") ";

                        if (dateVoucherFrom.SelectedDate != null)
                        {
                            queryPart2 += " AND stock_io.voucher_date >= " + gFun.SngQuote(gFun.FormatDateTime(dateVoucherFrom.SelectedDate.Value, false, false));
                        }

                        if (dateVoucherTo.SelectedDate != null)
                        {
                            queryPart2 += " AND stock_io.voucher_date <= " + gFun.SngQuote(gFun.FormatDateTime(dateVoucherTo.SelectedDate.Value, true, false));
                        }

                        queryPart2 += " AND so.voucher_no LIKE " + gFun.SqlLike(soNo) + " ) ";
                    }
                    else
                    {
                        // Uses the so_numbers join, which exists only when showSoNo is true.
                        // Outside multi-SO mode showSoNo is always true, so the alias is present
                        // here.
                        queryPart2 += " AND so_numbers.voucher_no LIKE " + gFun.SqlLike(soNo);
                    }
                }

                // Newest vouchers first; sbid breaks ties, so rows with the same date keep a fixed
                // order between loads.
                queryPart3 = " order by sb.voucher_date desc,sb.sbid desc ";


                strSQL += queryPart1 + queryPart2 + queryPart3;
                // Replaces the whole result set; paging then slices this table in memory.
                mDataTable = await MySqlUtil.GetDataTableAsync(strSQL);
                txtTotalRecords.Text = mDataTable.Rows.Count.ToString();

                // ShowSummary must come first, because it sets mblnHasMultiCurrencyInDS, which
                // SummaryByCurrency checks.
                ShowSummary();
                SummaryByCurrency();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Totals every loaded row, not just the visible page, into the summary text blocks.
        /// Amounts are parsed from the FORMAT text columns. If the rows hold several currencies,
        /// each amount is first multiplied by its row's ex_rate so the totals share one currency;
        /// with one currency the raw amounts are added and labelled with it. Each amount is rounded
        /// to AmountDP before it is added.
        /// </summary>
        private void ShowSummary()
        {
            int j;
            decimal dblQty;
            decimal dblExRate;
            decimal dblQtySales = Convert.ToDecimal(0);
            decimal dblQtyReturn = Convert.ToDecimal(0);
            decimal dblQtyActual;

            decimal dblTmpTotalTax = Convert.ToDecimal(0);
            decimal dblTmpTax = Convert.ToDecimal(0);
            decimal dblTmpTotalShipping = Convert.ToDecimal(0);
            decimal dblTmpShipping = Convert.ToDecimal(0);
            decimal dblTmpTotalOtherFees = Convert.ToDecimal(0);
            decimal dblTmpOtherFees = Convert.ToDecimal(0);
            decimal dblTmpTotalAdjustment = Convert.ToDecimal(0);
            decimal dblTmpAdjustment = Convert.ToDecimal(0);
            decimal dblTmpAmount;
            decimal dblTmpPaid;
            decimal dblTmpTotalSales = Convert.ToDecimal(0);
            decimal dblTmpTotalReturn = Convert.ToDecimal(0);
            decimal dblTmpTotalAmount = Convert.ToDecimal(0);
            decimal dblTmpTotalPaid = Convert.ToDecimal(0);

            string strKeyAmt;
            int blnIsReturn = 0;
            string strCurrencySymbol = "";
            string strCurrencyCode = "";
            bool blnHasMultiCurrency = false;
            try
            {
                if (!CanViewSummary())
                {
                    return;
                }

                // In multi-currency mode the helper looks at mDataTable and reports whether more
                // than one currency is present and which currency to label the totals with.
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataTable);
                    blnHasMultiCurrency = moCurrency.HasMultiCurrenciesInQuery;
                    strCurrencySymbol = moCurrency.CurrencySymbol;
                    strCurrencyCode = moCurrency.CurrencyCode;
                }
                else
                {
                    moCurrency = gVar.PrimaryCurrency;
                    strCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    strCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    blnHasMultiCurrency = false;
                }

                // Stored for SummaryByCurrency and for the export.
                mblnHasMultiCurrencyInDS = blnHasMultiCurrency;

                txtCurrencyCodeTotal.Text = strCurrencyCode;
                txtSymbolTotalSalesAmount.Text = strCurrencySymbol;
                txtSymbolTotalReturnAmount.Text = strCurrencySymbol;
                txtSymbolSubtotal.Text = strCurrencySymbol;
                txtSymbolTotalTax.Text = strCurrencySymbol;
                txtSymbolTotalShipping.Text = strCurrencySymbol;
                txtSymbolTotalOtherFees.Text = strCurrencySymbol;
                txtSymbolTotalAdjustment.Text = strCurrencySymbol;
                txtSymbolTotalAmountAfterDisc.Text = strCurrencySymbol;
                txtSymbolTotalPaid.Text = strCurrencySymbol;

                strKeyAmt = "total_amount_after_discount_new";

                for (j = 0; j < mDataTable.Rows.Count; j++)
                {
                    // Rows are parsed with int.Parse and decimal.Parse under the current culture.
                    // A bad value on any row stops the loop, and the text blocks keep their
                    // previous totals, although the currency labels above are already updated.
                    blnIsReturn = int.Parse(mDataTable.Rows[j]["is_return"].ToString());
                    dblQty = decimal.Parse(mDataTable.Rows[j]["total_qty_new"].ToString());
                    dblExRate = decimal.Parse(mDataTable.Rows[j]["ex_rate"].ToString());
                    // Optional amounts are read only when their column was selected. Otherwise
                    // they stay at the 0 they started with, so totals for disabled features are 0.
                    if (gVar.SysPara.EnabledSalesTax)
                    {
                        dblTmpTax = decimal.Parse(mDataTable.Rows[j]["tax_new"].ToString());
                    }
                    if (gVar.SysPara.EnabledShippingInSales)
                    {
                        dblTmpShipping = decimal.Parse(mDataTable.Rows[j]["shipping_new"].ToString());
                    }

                    if (gVar.SysPara.EnabledOtherFeesSales)
                    {
                        dblTmpOtherFees = decimal.Parse(mDataTable.Rows[j]["other_fees_new"].ToString());
                    }

                    if (gVar.SysPara.EnabledAdjustment)
                    {
                        dblTmpAdjustment = decimal.Parse(mDataTable.Rows[j]["adjustment_new"].ToString());
                    }

                    dblTmpAmount = decimal.Parse(mDataTable.Rows[j][strKeyAmt].ToString());
                    dblTmpPaid = decimal.Parse(mDataTable.Rows[j]["total_paid_new"].ToString());
                    // Conversion example: a row of 100.00 with ex_rate 7.8 adds 780.00. Quantities
                    // are never converted.
                    if (blnHasMultiCurrency)
                    {
                        if (gVar.SysPara.EnabledSalesTax)
                        {
                            dblTmpTax = dblTmpTax * dblExRate;
                        }

                        if (gVar.SysPara.EnabledShippingInSales)
                        {
                            dblTmpShipping = dblTmpShipping * dblExRate;
                        }

                        if (gVar.SysPara.EnabledOtherFeesSales)
                        {
                            dblTmpOtherFees = dblTmpOtherFees * dblExRate;
                        }

                        if (gVar.SysPara.EnabledAdjustment)
                        {
                            dblTmpAdjustment = dblTmpAdjustment * dblExRate;
                        }

                        dblTmpAmount = dblTmpAmount * dblExRate;
                        dblTmpPaid = dblTmpPaid * dblExRate;
                    }

                    // Quantity and amount are split by is_return. Tax, shipping, other fees,
                    // adjustment, total and paid are summed over both kinds.
                    if (blnIsReturn == 1)
                    {//退货单
                        dblQtyReturn = dblQtyReturn + dblQty;
                        dblTmpTotalReturn = dblTmpTotalReturn + dblTmpAmount;
                    }
                    else
                    {//销售单
                        dblQtySales = dblQtySales + dblQty;
                        dblTmpTotalSales = dblTmpTotalSales + dblTmpAmount;
                    }
                    // Each row is rounded to AmountDP before adding, so a total is the sum of
                    // rounded row values rather than the raw sum rounded once.
                    dblTmpTotalTax = dblTmpTotalTax + gFun.MyRound(dblTmpTax, gVar.SysPara.AmountDP);
                    dblTmpTotalShipping = dblTmpTotalShipping + gFun.MyRound(dblTmpShipping, gVar.SysPara.AmountDP);
                    dblTmpTotalOtherFees = dblTmpTotalOtherFees + gFun.MyRound(dblTmpOtherFees, gVar.SysPara.AmountDP);
                    dblTmpTotalAdjustment = dblTmpTotalAdjustment + gFun.MyRound(dblTmpAdjustment, gVar.SysPara.AmountDP);
                    dblTmpTotalAmount = dblTmpTotalAmount + gFun.MyRound(dblTmpAmount, gVar.SysPara.AmountDP);
                    dblTmpTotalPaid = dblTmpTotalPaid + gFun.MyRound(dblTmpPaid, gVar.SysPara.AmountDP);
                }
                txtTotalSalesQty.Text = gFun.Thousands(dblQtySales, gVar.SysPara.QtyDP);
                txtTotalReturnQty.Text = gFun.Thousands(dblQtyReturn, gVar.SysPara.QtyDP);

                // Actual quantity is sales plus returns, the same rule SummaryByCurrency uses for
                // amounts.
                dblQtyActual = dblQtySales + dblQtyReturn;
                txtTotalActualQty.Text = gFun.Thousands(dblQtyActual, gVar.SysPara.QtyDP);

                txtTotalSalesAmount.Text = gFun.Thousands(dblTmpTotalSales, gVar.SysPara.AmountDP);
                txtTotalReturnAmount.Text = gFun.Thousands(dblTmpTotalReturn, gVar.SysPara.AmountDP);
                txtTotalAmountAfterDisc.Text = gFun.Thousands(dblTmpTotalAmount, gVar.SysPara.AmountDP);
                txtTotalPaid.Text = gFun.Thousands(dblTmpTotalPaid, gVar.SysPara.AmountDP);
                txtTotalTax.Text = gFun.Thousands(dblTmpTotalTax, gVar.SysPara.AmountDP);
                txtTotalShipping.Text = gFun.Thousands(dblTmpTotalShipping, gVar.SysPara.AmountDP);
                txtTotalOtherFees.Text = gFun.Thousands(dblTmpTotalOtherFees, gVar.SysPara.AmountDP);
                txtTotalAdjustment.Text = gFun.Thousands(dblTmpTotalAdjustment, gVar.SysPara.AmountDP);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Resets only the keyword, salesperson and date filters. Document type, payment and
        /// delivery status, customer and page size keep their values, and no search is run.
        /// </summary>
        private void ClearCtrls()
        {

            try
            {
                txtDocKeywords.Text = "";
                txtGoodsKeywords.Text = "";
                cboSales.SelectedItem = null;
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {

            // Row header shows the row number across all pages: the index within the page plus the
            // rows of earlier pages. Example: index 0 on page 3 with 20 per page gives 0 + 1 + 2 ×
            // 20 = 41.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;

        }

        private async void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The Tag of the clicked image holds its row's sbid. A null sender or Tag throws,
                // and the catch shows the message.
                string strSbid = (sender as Image).Tag.ToString();
                await ViewEdit(sender, e, strSbid, (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the voucher in a main-window tab. For edit mode, HasRightModifyVoucher is checked
        /// first and shows its own message when it refuses. A query on sb then decides whether the
        /// tab opens as a sales return (soid "-1") or as a bill of sale (soid null).
        /// </summary>
        private async Task ViewEdit(object sender, MouseButtonEventArgs e, string strSbid, int intOpType)
        {
            try
            {

                if (intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                {
                    if (!await HasRightModifyVoucher(strSbid))
                    {
                        return;
                    }
                }

                // The grid is disabled during the async lookup so further clicks are blocked;
                // finally re-enables it even when the lookup fails.
                grd.IsEnabled = false;

                string soid;
                int intVoucherTypeID;
                bool b;

                b = await MySqlUtil.ExistsAsync("select * from sb where sbid=" + strSbid + " and is_return=1 ");
                if (b)
                {
                    intVoucherTypeID = (int)MsgId.SaleReturn;
                    soid = (-1).ToString();
                }
                else
                {
                    intVoucherTypeID = (int)MsgId.BillOfSale;
                    soid = null;
                }

                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, intVoucherTypeID, intOpType, strSbid, soid, null, null, null, null);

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
        /// Same path as the view icon, but in edit mode, so modify rights are checked first.
        /// </summary>
        private async void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strSbid = (sender as Image).Tag.ToString();
                await ViewEdit(sender, e, strSbid, (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// 循环列表，清除指定资料
        /// </summary>
        /// <param name="strSbid"></param>
        private void RemoveData(string strSbid)
        {
            int intIndex = 0;
            bool blnIsFound = false;
            try
            {
                // Only the first row with a matching sbid is removed, and the loop stops right
                // after, so removing while indexing is not an issue. Row count and totals are
                // recomputed from the remaining rows only when a row was found.
                for (intIndex = 0; intIndex < mDataTable.Rows.Count; intIndex++)
                {
                    if (mDataTable.Rows[intIndex]["sbid"].ToString().Equals(strSbid))
                    {
                        blnIsFound = true;
                        mDataTable.Rows.RemoveAt(intIndex);
                        break;
                    }
                }
                if (blnIsFound)
                {
                    txtTotalRecords.Text = mDataTable.Rows.Count.ToString();
                    ShowSummary();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Admins always have the right. Users with the SB edit right may edit any voucher when
        /// EditOtherVoucher is set, otherwise only vouchers whose created_by equals their UserID.
        /// Without the SB edit right the result is false and no message is shown. blnShowMsg false
        /// lets the double-click handler fall back to view-only silently. A failed lookup, such as
        /// a missing row making int.Parse fail, is shown and returns false.
        /// </summary>
        private async Task<bool> HasRightModifyVoucher(string strSbid, bool blnShowMsg = true)
        {
            bool blnHasRight = false;
            try
            {
                if (gVar.gUser.IsAdmin == 1)
                {
                    blnHasRight = true;
                    return blnHasRight;
                }

                if (gVar.gUser.SbEdit == 1)
                {//有编辑权限
                    if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        blnHasRight = true;
                    }
                    else
                    {
                        if (int.Parse(await MySqlUtil.GetSingleValueAsync("select created_by from sb where sbid=" + strSbid)) != gVar.gUser.UserID)
                        {
                            if (blnShowMsg)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                            }
                            blnHasRight = false;
                        }
                        else
                        {
                            blnHasRight = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnHasRight;
        }
        /// <summary>
        /// Checks in the same order as HasRightModifyVoucher, but with the delete right. The
        /// not-creator message is always shown. There is no catch here, so exceptions reach the
        /// caller's handler.
        /// </summary>
        private async Task<bool> HasRightDeleteVoucher(string strSbid)
        {
            if (gVar.gUser.IsAdmin == 1) { return true; }
            if (gVar.gUser.SbDelete != 1) { return false; }
            if (gVar.gUser.EditOtherVoucher == 1) { return true; }
            if (int.Parse(await MySqlUtil.GetSingleValueAsync("select created_by from sb where sbid=" + strSbid)) != gVar.gUser.UserID)
            {
                MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks delete rights, refuses when deposit-deduction receipts are linked, and reads the
        /// number, type, date and linked SO ids. After confirmation it deletes through DeleteClass.
        /// On success it removes the row from mDataTable instead of querying again, redraws the
        /// current page, and raises global refresh flags for screens that depend on this invoice.
        /// </summary>
        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strSbid;
            string strVoucherNo = null;
            string strVoucherDate = null;
            string sql;
            string soid = null;
            int intVoucherTypeID = (int)gVar.VoucherType.Invoice;
            int intIsFromMultipleSO = 0;

            try
            {
                strSbid = (sender as Image).Tag.ToString();

                if (!await HasRightDeleteVoucher(strSbid))
                {
                    return;
                }

                // Receipt numbers linked to this sbid through deposit deduction, joined with
                // commas. Any result blocks the delete and is listed in the message.
                sql = "select GROUP_CONCAT(receipt.voucher_no SEPARATOR ',') as all_rp_doc_no " +
                        "  from receive_payement_vs_invoice " +
                        " inner join receipt on receipt.receipt_id=receive_payement_vs_invoice.rpid " +
                        " where receive_payement_vs_invoice.owner_id=" + gVar.gstrOwnerID +
                        " and receive_payement_vs_invoice.sbid=" + strSbid +
                        " and receive_payement_vs_invoice.from_doc_type_id=" + ((int)gVar.VoucherType.DepositDeduction).ToString() +
                        "  GROUP BY receive_payement_vs_invoice.sbid ";

                string strRPNo = gFun.RemoveExtraChar(await MySqlUtil.GetSingleValueAsync(sql), ",");

                if (strRPNo != null && strRPNo.Length > 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11034") + "\n" + gFun.ReadTextFromLanguage("11251") + strRPNo);
                    return;
                }

                // The number shown for confirmation is invoice_no with the international setting
                // and voucher_no otherwise, for invoices and returns alike.
                sql = "select ";
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    sql += "invoice_no";
                }
                else
                {
                    sql += "voucher_no";
                }

                sql += " as doc_no,soid,is_return,DATE_FORMAT(voucher_date, '%Y-%m-%d %H:%i:%s') as voucher_date_new,is_from_multiple_so" +
                    " from sb where sbid=" + strSbid;

                // Reads the single sb row with a reader. If no row comes back, the defaults stay:
                // Invoice type, null number and date, and no SO.
                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (var cmd = new MySqlConnector.MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        using (var dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                if (int.Parse(dr["is_return"].ToString()) == 1)
                                {
                                    intVoucherTypeID = (int)gVar.VoucherType.Return;
                                }
                                else
                                {
                                    intVoucherTypeID = (int)gVar.VoucherType.Invoice;
                                }
                                strVoucherDate = dr["voucher_date_new"].ToString();
                                strVoucherNo = dr["doc_no"].ToString();

                                intIsFromMultipleSO = int.Parse(dr["is_from_multiple_so"].ToString());
                                // A single SO id is taken only when the voucher is not from
                                // multiple SOs and soid is not null.
                                if (intIsFromMultipleSO == 0 && dr["soid"] != DBNull.Value)
                                {
                                    soid = dr["soid"].ToString();
                                }
                            }
                        }
                    }
                }

                // Multi-SO vouchers get all their SO ids from sysFun instead.
                if (intIsFromMultipleSO == 1)
                {
                    soid = await sysFun.GetAllSOID(strSbid);
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30247") + "\n" + gFun.ReadTextFromLanguage("10405") + strVoucherNo, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    if (await DeleteClass.DeleteInvoice(strSbid, strVoucherDate, intVoucherTypeID, intIsFromMultipleSO, soid))
                    {
                        // The SO list needs a refresh whenever SOs were linked: always for
                        // multi-SO, or for a single soid other than -1. The single soid is parsed
                        // as an integer for that test.
                        if (intIsFromMultipleSO == 1)
                        {
                            gVar.NeedRefreshSOList = true;
                        }
                        else if (soid != null && soid.Length > 0 && int.Parse(soid) != -1)
                        {//有选择SO
                            gVar.NeedRefreshSOList = true;
                        }
                        RemoveData(strSbid);
                        // Redrawing clamps the page if the delete emptied the last page.
                        ShowCurPage(mintCurPage);
                        gVar.NeedRefreshGoods_Goods = true;
                        gVar.NeedRefreshRunningAccount = true;
                        gVar.NeedRefresh_InventoryReport = true;
                        gVar.NeedRefresh_InventoryDetail = true;
                        gVar.NeedRefresh_BatchNoList = true;
                        gVar.NeedRefreshStatement_CustomerStatement = true;
                        gVar.NeedRefreshData_CustomerDue = true;
                        gVar.NeedRefreshGrossProfit = true;
                        gVar.NeedRefreshNetProfit = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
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
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                mintCurPage = 1;
                ShowCurPage(mintCurPage);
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

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // mintTotalPage comes from the last ShowCurPage call, which runs after every load
                // and delete.
                mintCurPage = mintTotalPage;
                ShowCurPage(mintCurPage);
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

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // On page 1 nothing is redrawn; the else branch only repairs a value below 1.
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
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // On the last page nothing is redrawn; the else branch only pins the value to
                // mintTotalPage.
                if (mintCurPage < mintTotalPage)
                {
                    mintCurPage = mintCurPage + 1;
                    ShowCurPage(mintCurPage);
                }
                else
                {
                    mintCurPage = mintTotalPage;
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

        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor covers the whole refresh; RefreshGrid handles its own errors and
                // button state.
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

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in a keyword box runs the search by raising the search button's Click
                // event, so it takes the same path as a mouse click.
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing does not search; the grid keeps the rows from the last query until the next
            // search.
            ClearCtrls();
        }

        /// <summary>
        /// Opens an empty bill of sale in add mode. The add button is visible only for users with
        /// the SB add right or admins.
        /// </summary>
        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, (int)MsgId.BillOfSale, (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD, null, null, null, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the selected row in edit mode if the user may modify it, otherwise view-only; the
        /// rights check runs with its message turned off. Nothing happens when no row is selected.
        /// </summary>
        private async void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrSbid == null)
                {
                    return;
                }
                int intOpType;
                if (await HasRightModifyVoucher(mstrSbid, false))
                {
                    intOpType = (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT;
                }
                else
                {
                    intOpType = (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY;
                }
                await ViewEdit(sender, e, mstrSbid, intOpType);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared small tooltip when the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// On the first Loaded event it only focuses the keyword box, since InitAsync does the
        /// loading. WPF raises Loaded again each time the control is re-attached to the visual
        /// tree; later events refresh the grid or the delivery statuses only when other screens
        /// raised the matching global flags.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    txtDocKeywords.Focus();
                }
                else
                {
                    if (gVar.NeedRefreshInvoiceList)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        await RefreshGrid();
                    }
                    if (gVar.NeedRefreshDeliveryStatus_InvoiceList)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        await sysFun.cboLoadDeliveryStatus(12, cboDeliveryStatus, true);
                        gVar.NeedRefreshDeliveryStatus_InvoiceList = false;
                    }
                }
                Mouse.OverrideCursor = Cursors.Wait;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared in finally so the flag drops even when the first pass throws. After
                // this, changes to the Show SO check box and page size are handled and saved.
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }

                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Exports all loaded rows, not only the current page, with the totals currently shown and
        /// the per-currency lines. Nothing is exported when no query has run or it returned no
        /// rows. Dates are passed as text only when set.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDateFrom = null;
            string strDateTo = null;
            try
            {
                if ((mDataTable == null) || (mDataTable.Rows.Count <= 0))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }
                if (dateVoucherFrom.SelectedDate != null)
                {
                    strDateFrom = gFun.FormatDate(dateVoucherFrom.SelectedDate.Value);
                }

                if (dateVoucherTo.SelectedDate != null)
                {
                    strDateTo = gFun.FormatDate(dateVoucherTo.SelectedDate.Value);
                }
                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;




                if (ExcelHelper.ExportInvoiceList(this,
                                                 mDataTable,
                                                moCurrency,
                                                strDateFrom,
                                                strDateTo,
                                                txtTotalActualQty.Text,
                                                txtTotalSalesQty.Text,
                                                txtTotalReturnQty.Text,
                                                txtTotalTax.Text,
                                                txtTotalShipping.Text,
                                                txtTotalOtherFees.Text,
                                                txtTotalAdjustment.Text,
                                                txtTotalAmountAfterDisc.Text,
                                                txtTotalPaid.Text,
                                                mblnHasMultiCurrencyInDS,
                                                mlstSummaryByCurrency))
                {
                    // The progress bar is hidden only when the export reports success.
                    this.progressBar.Visibility = System.Windows.Visibility.Collapsed;
                }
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

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The tooltip is closed and mstrSbid is kept in step with the selected row, which
                // the double-click handler reads.
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView drv;
                    drv = (DataRowView)grd.SelectedItem;
                    mstrSbid = drv.Row["sbid"].ToString();
                }
                else
                {
                    mstrSbid = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copies the clicked cell of grd through sysFun.
            sysFun.CopyGridCell(e, this.grd);
        }

        private void chkSpecifyEndDate_Checked(object sender, RoutedEventArgs e)
        {
            // Only visibility changes; SelectedDate is left as it is.
            this.dateVoucherTo.Visibility = Visibility.Visible;
        }

        private void chkSpecifyEndDate_Unchecked(object sender, RoutedEventArgs e)
        {
            this.dateVoucherTo.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// On Enter, if the text matches a customer, the search runs at once. Otherwise, and for
        /// any other key when the box is empty, the customer list is loaded if still empty and the
        /// combo is filtered by the typed text. Other keys with text present do nothing here; the
        /// stored key event lets the mouse-down handler run that search later.
        /// </summary>
        private async void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnLoad = false;
            try
            {
                mLastKeyEventSearch = e;
                if (e.Key == Key.Return)
                {//如果回车
                    bool blnMatched;
                    // cboCSTextMatch compares the typed text with mcolCustomers.
                    blnMatched = sysFun.cboCSTextMatch(sender, mcolCustomers);

                    if (((ComboBox)sender).SelectedValue == null || (!blnMatched))
                    {//如果是候选列表中某项为空
                        blnLoad = true;
                    }
                    else
                    {
                        if (blnMatched)
                        {
                            btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                            return;
                        }
                    }
                }
                else
                {
                    if (((ComboBox)sender).Text.Trim().Length > 0)
                    {//如果输入框不为空
                        blnLoad = false;
                    }
                    else
                    {
                        blnLoad = true;
                    }
                }
                if (blnLoad)
                {
                    if (mcolCustomers.Count == 0)
                    {//要检查数量，因为例如传票物品的删除，也可以添加默认客户。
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
        /// Loads customers into the global collection, reloading from the database when
        /// blnReloadData is true. On success it copies them into mcolCustomers and cboCustomer and
        /// clears the customer refresh flag. The wait cursor is reset in finally only when this
        /// call set it.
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
                    sysFun.CopyCSFromGlobal(cboCustomer, ref mcolCustomers, true, true, false, true);
                    gVar.NeedRefreshCustomer_InvoiceList = false;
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
        /// Before the drop-down opens, it reloads customers if any list is empty or a refresh is
        /// pending, and binds mcolCustomers when the combo has no items and no text. It then
        /// replays a pending non-Enter key search once, so text typed earlier is filtered now.
        /// </summary>
        private async void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (gVar.gcolCustomers.Count == 0 || mcolCustomers.Count == 0 || gVar.NeedRefreshCustomer_InvoiceList || gVar.NeedReloadCustomerComboBox)
                {
                    await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }

                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                {
                    cboCustomer.ItemsSource = mcolCustomers;
                }

                if (cboCustomer.SelectedValue == null && mLastKeyEventSearch != null && mLastKeyEventSearch.Key != Key.Return)
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolCustomers);
                    mLastKeyEventSearch = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void cboDeliveryStatus_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Delivery statuses are loaded on the first click, only while the combo is still
            // empty.
            if (cboDeliveryStatus.Items.Count <= 0)
            {
                await sysFun.cboLoadDeliveryStatus(12, this.cboDeliveryStatus, false);
            }
        }

        private void chkShowSoNo_Checked(object sender, RoutedEventArgs e)
        {
            // Saves the check state per user. It is skipped during first-time setup, so restoring
            // it from the ini does not write it back. The new state applies at the next search.
            if (mblnIsFirstTimeLoading) { return; }
            sysFun.WriteIniByMsgIDAndUser(12, "INI_SHOW_SO_NO", "1");
        }

        private void chkShowSoNo_Unchecked(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading) { return; }
            sysFun.WriteIniByMsgIDAndUser(12, "INI_SHOW_SO_NO", "0");
        }

        /// <summary>
        /// A new page size returns to page 1 and redraws from mDataTable without a new query; the
        /// chosen size is saved per user. Ignored during first-time setup, when InitCtrls sets the
        /// size itself.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (!mblnIsFirstTimeLoading)
                {
                    mintCurPage = 1;
                    if (cboPageSize.SelectedValue != null)
                    {
                        mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                        sysFun.WriteIniByMsgIDAndUser(12, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                    }
                    else
                    {
                        mintPageSize = 10;
                    }
                    ShowCurPage(mintCurPage);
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

        /// <summary>
        /// Draws one page from mDataTable. Total pages is the row count divided by the page size,
        /// rounded up, and at least 1. The requested page is clamped into range and stored in
        /// mintCurPage, and the navigation buttons are hidden at the ends. Only the rows of this
        /// page get their rights and date text filled in, then gFun.DataTablePaging copies that
        /// slice into the grid.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                // Example: 45 rows at 20 per page gives 45 / 20 = 2, and the remainder 5 adds one
                // page, so 3 pages.
                mintTotalPage = mDataTable.Rows.Count / mintPageSize;
                if ((mDataTable.Rows.Count % mintPageSize) > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }

                // Empty table: one page, start row 0 and end row -1, so the row loop below does
                // nothing.
                if (mintTotalPage <= 0) { mintTotalPage = 1; }

                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }
                mintCurPage = intCurPage;

                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Hidden;
                    btnNextPage.Visibility = System.Windows.Visibility.Hidden;
                    btnPrevPage.Visibility = System.Windows.Visibility.Hidden;
                    btnLastPage.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    if (intCurPage == 1)
                    {
                        btnFirstPage.Visibility = System.Windows.Visibility.Hidden;
                        btnPrevPage.Visibility = System.Windows.Visibility.Hidden;
                        btnNextPage.Visibility = System.Windows.Visibility.Visible;
                        btnLastPage.Visibility = System.Windows.Visibility.Visible;
                    }
                    else if ((intCurPage > 1) && (intCurPage < mintTotalPage))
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
                }

                int intStartRow;
                int intEndRow;
                // Example: page 3 with 20 per page starts at row 40 and would end at 59, cut to 44
                // when 45 rows exist.
                intStartRow = mintPageSize * (intCurPage - 1);
                if (intStartRow < 0)
                {
                    intStartRow = 0;
                }
                intEndRow = intStartRow + mintPageSize - 1;
                if (intEndRow > (mDataTable.Rows.Count - 1))
                {
                    intEndRow = mDataTable.Rows.Count - 1;
                }

                int i;
                int intEditRight;
                int intDeleteRight;
                int intCreateBy;
                // Per-row rights mirror HasRightModifyVoucher and HasRightDeleteVoucher. Admins
                // get both; the creator gets each right the user holds; others get them only with
                // EditOtherVoucher. Values are written into the row for the grid to read.
                for (i = intStartRow; i <= intEndRow; i++)
                {
                    intEditRight = 0;
                    intDeleteRight = 0;
                    intCreateBy = int.Parse(mDataTable.Rows[i]["created_by"].ToString());
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intEditRight = 1;
                        intDeleteRight = 1;
                    }
                    else if (intCreateBy == gVar.gUser.UserID)
                    {
                        if (gVar.gUser.SbEdit == 1)
                        {
                            intEditRight = 1;
                        }
                        if (gVar.gUser.SbDelete == 1)
                        {
                            intDeleteRight = 1;
                        }
                    }
                    else if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        if (gVar.gUser.SbEdit == 1)
                        {
                            intEditRight = 1;
                        }
                        if (gVar.gUser.SbDelete == 1)
                        {
                            intDeleteRight = 1;
                        }
                    }
                    mDataTable.Rows[i]["has_right_edit"] = intEditRight;
                    mDataTable.Rows[i]["has_right_delete"] = intDeleteRight;

                    // Date text is converted to the system display format only for the shown rows
                    // and written back into mDataTable, so the page copy and the export read the
                    // changed text.
                    mDataTable.Rows[i]["voucher_date_new"] = gFun.FoarmatDateTimeWithSysFormat(mDataTable.Rows[i]["voucher_date_new"].ToString());
                    mDataTable.Rows[i]["created_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(mDataTable.Rows[i]["created_datetime_new"].ToString());
                    mDataTable.Rows[i]["modified_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(mDataTable.Rows[i]["modified_datetime_new"].ToString());

                    if (gVar.SysPara.EnabledPicking)
                    {
                        // delivery_date_new exists only with picking enabled; it is parsed and
                        // written back as a short date string.
                        mDataTable.Rows[i]["delivery_date_new"] = gFun.StrToDate(mDataTable.Rows[i]["delivery_date_new"].ToString()).ToShortDateString();
                    }
                }

                DataTable dtPageObj;
                // The grid gets a copy of the page slice; a null result leaves the grid empty.
                dtPageObj = gFun.DataTablePaging(mDataTable, intStartRow, mintPageSize);
                if (dtPageObj != null)
                {
                    grd.ItemsSource = dtPageObj.DefaultView; ;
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

    }
}
