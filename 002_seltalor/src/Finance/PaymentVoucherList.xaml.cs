/*
 * Shows a searchable, paged list of supplier payment vouchers, with totals and per-row edit and
 * delete rights. InitAsync prepares the filter controls and then calls RefreshGrid. RefreshGrid
 * runs LoadDataFromDB, which builds one SQL query from the filters and fills the shared
 * mDataTable. LoadDataFromDB then calls ShowSummary and SummaryByCurrency to fill the totals.
 * ShowCurPage copies one page of mDataTable into a new table, fills in the rights columns and
 * binds it to the grid. The supplier combo box loads and searches its list only when needed,
 * through LoadSuppliers and the key and mouse handlers.
 */
using seltalor.Model;
using seltalor.Util;
using Microsoft.VisualBasic;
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

namespace seltalor.Finance
{
    public partial class PaymentVoucherList : UserControl
    {
        /// <summary>
        /// Holds the full result of the last query, not just the visible page; ShowCurPage slices
        /// it into pages. Because it is static, every instance of this control shares it.
        /// </summary>
        static DataTable mDataTable;
        /// <summary>
        /// payment_id of the selected grid row, set by grd_SelectionChanged; it is null when
        /// nothing is selected, and grd_MouseDoubleClick then does nothing.
        /// </summary>
        string mstrRowID;

        /// <summary>
        /// Local supplier list bound to cboSupplier. It is filled from the global collection by
        /// sysFun.CopyCSFromGlobal inside LoadSuppliers.
        /// </summary>
        ObservableCollection<CSClass> mcolSuppliers = new ObservableCollection<CSClass>();

        const int INDEX_CURRENCY = 6;
        const int INDEX_EX_RATE = 7;
        const int INDEX_AMOUNT = 8;
        /// <summary>
        /// Last KeyUp event from the supplier box. cboSupplier_PreviewMouseLeftButtonDown replays
        /// it to run a pending search, then sets it back to null.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearch;
        /// <summary>
        /// Paging state is static, so it is shared by every instance. RefreshGrid, the paging
        /// buttons and the page-size change reset or move mintCurPage.
        /// </summary>
        static int mintCurPage = 1;
        /// <summary>
        /// Set by ShowCurPage; it is at least 1 after any successful render.
        /// </summary>
        static int mintTotalPage = 0;
        /// <summary>
        /// Copy of the page size last used by ShowCurPage, read by grd_LoadingRow to number rows
        /// across pages.
        /// </summary>
        static int mintPageSize = 10;
        /// <summary>
        /// Currency used for the total label; ShowSummary fills it from the dataset or from the
        /// primary currency.
        /// </summary>
        CurrencyClass moCurrency = new CurrencyClass();
        /// <summary>
        /// Set by ShowSummary and read by SummaryByCurrency, so ShowSummary must run first.
        /// </summary>
        bool mblnHasMultiCurrencyInDS;
        /// <summary>
        /// Per-currency totals shown in itemsSummaryByCurrency; it is cleared at the start of each
        /// LoadDataFromDB.
        /// </summary>
        List<PaymentSummaryModel> mlstSummaryByCurrency = new List<PaymentSummaryModel>(); 
        public PaymentVoucherList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Entry point when the page is opened, with optional filters; any null argument leaves
        /// that filter at its default. The grid is loaded once with the defaults, then again after
        /// the given supplier, keywords and start date are applied.
        /// </summary>
        public async Task InitAsync(string SupplierID, string strKeywords, string strFromDate)
        {
            try
            {
                // Cleared up front, so UserControl_Loaded does not run a second search for this
                // first load.
                gVar.NeedRefreshMakePaymentQuery = false;

                await InitCtrls();
                await RefreshGrid();
                Permission();

                if (SupplierID != null)
                {
                    // The supplier list must be loaded before SelectedValue can match SupplierID;
                    // the wait cursor is suppressed here.
                    await LoadSuppliers(blnShowWaitCursors: false);
                    cboSupplier.SelectedValue = SupplierID;
                }

                if (strKeywords != null)
                {
                    txtKeywords.Text = strKeywords;
                }

                if (strFromDate != null)
                {
                    DateTime tmpDate = gFun.StrToDate(strFromDate);
                    // The start date only widens the range. A date earlier than the default set in
                    // InitCtrls replaces it; a later date is ignored. SelectedDate.Value relies on
                    // InitCtrls having set a date.
                    if(tmpDate < dateVoucherFrom.SelectedDate.Value)
                    { 
                        dateVoucherFrom.SelectedDate = tmpDate;
                    }
                }
                await RefreshGrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// When the control is shown again and another page has set NeedRefreshMakePaymentQuery, it
        /// reruns the search by raising the Search button's Click event.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if(gVar.NeedRefreshMakePaymentQuery)
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Resets any wait cursor left over from opening the tab, whether or not a search
                // ran.
                Mouse.OverrideCursor = null;
            }
        }

        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            await LoadSuppliers(blnShowWaitCursors: true, blnReloadData:true);
        }

        /// <summary>
        /// Has sysFun reload the global supplier collection, with blnReloadData forcing a database
        /// read, then copies it into mcolSuppliers and the combo box. The refresh flag is cleared
        /// only when that load reports success. The wait cursor is set and cleared only when
        /// blnShowWaitCursors is true.
        /// </summary>
        private async Task LoadSuppliers(bool blnShowWaitCursors, bool blnReloadData = false )
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                // Re-load suppliers if needed
                if (await sysFun.LoadCSToCollectionFromDB(false, blnReloadData: blnReloadData))
                {
                    // Copy global suppliers to local suppliers
                    sysFun.CopyCSFromGlobal(cboSupplier, ref mcolSuppliers, false, false, false, true);

                    // Clearing this global flag stops SetcboSupplierItemsSource from reloading
                    // again on the next click.
                    gVar.NeedRefreshSupplier_MakePaymentQuery = false;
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
        /// Reloads suppliers when the global or local list is empty or a global flag asks for it,
        /// then binds the list if the box has no source or was emptied by a search. It is async
        /// void, so callers cannot await it: they carry on at its first await, before LoadSuppliers
        /// finishes.
        /// </summary>
        private async void SetcboSupplierItemsSource()
        {
            try
            {
                // Re-Load Suppliers From DB when global CS is empty or Local Collection is empty or Flat
                //  is set
                if ((gVar.gcolSuppliers.Count == 0 || mcolSuppliers.Count == 0
                    || gVar.NeedRefreshSupplier_MakePaymentQuery || gVar.NeedReloadSupplier))
                {
                    // Passing NeedReloadSupplier as blnReloadData forces a fresh database read
                    // only when that global flag is set.
                    await LoadSuppliers(blnShowWaitCursors: true,
                        blnReloadData: gVar.NeedReloadSupplier);    // It is global flag, need to clear
                }

                // just get cboCustomer's ItemsSource Again
                // Tree View
                if ( cboSupplier.ItemsSource == null ||    // First Load
                    ((cboSupplier.Items.Count == 0 && cboSupplier.Text.Trim().Length <= 0))) // It will be zero after program search but not found anything
                {
                    cboSupplier.ItemsSource = mcolSuppliers;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // Search all Text Changed and KeyDown Event since Flat View need to act in Text Changed method
        // However, search timing not accurate to exact every key press
        private async void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            // Return decides between running the search and filtering the list. An empty box
            // reloads and filters. Any other key only records the event for the mouse handler to
            // replay.
            bool blnIsNeedLoadCbo = false;
            try
            {
                mLastKeyEventSearch = e;
                if (e.Key == Key.Return)
                {
                    // Re-Load Supplier if Need to
                    bool blnThisCurvalueExistInCS = sysFun.cboCSTextMatch(sender, mcolSuppliers);

                    // A Return with no selection, or with text that matches no supplier, is
                    // treated as typing to filter rather than as a search request.
                    if (((sender as ComboBox).SelectedValue == null || !blnThisCurvalueExistInCS))
                    {
                        blnIsNeedLoadCbo = true;
                    }
                    else if (blnThisCurvalueExistInCS)
                    {
                        // We need use RaiseEvent to invoke this Event
                        btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                        // Returns here so the filter code below does not run after the search has
                        // been started.
                        return;
                    }
                }
                else if ((sender as ComboBox).Text.Trim().Length <= 0)
                {
                    blnIsNeedLoadCbo = true;
                }
                else
                {
                    blnIsNeedLoadCbo = false;
                }

                if (blnIsNeedLoadCbo)
                {
                    // Check cboCustomer's ItemsSource Again for we cannot rely on the ptr of gcolCustomers
                    // mcolCustomers is only a ptr of gcolCustomers
                    // Not sure if after close and open Sales Order, if gcolCustomers will be cleared
                    //  if it is stored in other container

                    // On the flight is big different on the below IF
                    if (mcolSuppliers.Count == 0)
                    {
                        // Reloads only when the local list is empty; otherwise the existing list
                        // is filtered by SearchCustomerSupplierOnComboBox.
                        await LoadSuppliers(blnShowWaitCursors: true, blnReloadData: gVar.NeedReloadSupplier);
                    }

                    // Must check, otherwise SelectionChanged event may get problem
                    //E.g type "a" and del, all will be clear and selecteditem will be null, while cboCustomer is
                    // not finish clearing and keep Selection changed event, which may cause i=0 get null row
                    if (mcolSuppliers.Count > 0)
                    {
                        // Search & Set Tree View
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolSuppliers);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // Before user select, LoadSuppliers first
        // show dropdownbox when user click dropdw arrow
        private void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Filters the drop-down by the last typed text when the user clicks the box with no
            // supplier chosen. A Return key is skipped because that key was already handled in
            // cboSupplier_KeyUp.
            try
            {
                // Invoke LoadCustomers if need
                SetcboSupplierItemsSource();

                // Display Tree View when clicking on the Dropdown Toggle button(THe small arrow) or
                // the right of combobx
                // Must after invoke SetcboCustomerItemsSource, otherwise may cause tree view cannot be shown
                if(cboSupplier.SelectedValue == null  // if selectedvalue=null and Text not null then 
                    //search need executed using (! cboCustomer.IsDropDownOpen && cboCustomer.Text.Trim().Length > 0)
                    && mLastKeyEventSearch != null && mLastKeyEventSearch.Key != Key.Return  // This is because at preview button down, the popup drop selection list is visible 
                    )
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch,
                        mcolSuppliers);
                    // Cleared so the same keystroke is not replayed on the next click.
                    mLastKeyEventSearch = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the Add button to admins or users with the add right. Column 7 is visible only
        /// when multi-currency purchase is on. Column 7 is addressed by position, so reordering the
        /// grid's columns changes which column this affects.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.MakePaymentAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    // Administrator has all rights.
                    btnAddNew.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddNew.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    // hide columns Currency and Exchange Rate
                    grd.Columns[7].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[7].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets the filter defaults and loads the combo boxes: payers, payment modes, a start date,
        /// and the page size saved under id 253 with key PAGE_SIZE.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {

                // Bug: Customer Supplier is not synchronized between Customer Page and Sales Order Page
                //    since Event is not support, we ask user Refresh
                // Bug: Customer Supplier is not synchronized between Sales Quotation Page and Sales Order Page
                //   i.e. after open the above 2 page, gcolCustomers is loaded already
                if (!gVar.NeedReloadSupplier)
                {
                    // Once the flag is true it stays set here; only a false value triggers a new
                    // check with sysFun.NeedReloadCS.
                    gVar.NeedReloadSupplier = await sysFun.NeedReloadCS(false);
                }

                await EmployeeClass.cboLoadEmployee(cboPayer, 253, null, true, true);

                await PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, -1, null, true, false);

                // AddDays(1 - Day) moves to the 1st of the current month, then AddMonths(-6) steps
                // back six months. On the 15th of a month this gives the 1st of the month six
                // months earlier.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-6);

                // Reads the saved page size, with "10" as the default;
                // cboPageSize_SelectionChanged writes it back whenever the user picks a size.
                sysFun.cboLoadPaging(cboPageSize,
                    sysFun.ReadIniByMsgIDAndUser(253,
                            "PAGE_SIZE", "10"), 500);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        public async Task RefreshGrid()
        {
            try
            {
                // Each refresh starts at page 1, because a new result can have fewer pages than
                // the page last shown.
                mintCurPage = 1;  // Need reset mintCurPage otherwise it starts from the last page
                await LoadDataFromDB();
                ShowCurPage(mintCurPage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // if strKeyword = "" then show all in last several months
        private async Task LoadDataFromDB()
        {
            // Builds one query from every filter control and stores the result in mDataTable, then
            // fills the totals. An empty keyword box adds no keyword condition, so only the date
            // and combo filters apply. Keyword text is lowercased and spliced in through
            // gFun.SqlLike. Payment mode, payer and supplier go in as MySqlParameter values.
            string strSQL;
            string strLikeExprSuppliers = "";
            string strWhere = "";
            List<MySqlParameter> lstParams = new List<MySqlParameter>();

            try
            {
                mlstSummaryByCurrency.Clear();
                itemsSummaryByCurrency.ItemsSource = null;
                itemsSummaryByCurrency.Visibility = Visibility.Collapsed;
                string strKeywords =txtKeywords.Text.Trim().ToLower();
                if (strKeywords.Length > 0)
                {
                    // Returns a list of supplier ids matched by address text; an empty result adds
                    // no IN clause below.
                    strLikeExprSuppliers = await sysFun.GetSupplierIdsByAddr(strKeywords);
                }

                // payment_bill may combine from multiple suppliers?
                strSQL = "select distinct payment_bill.* ," +
                    " DATE_FORMAT(payment_bill.voucher_date, '%Y-%m-%d')  as voucher_date_new " +
                    ",DATE_FORMAT(payment_bill.account_period, '%Y-%m') as account_period_new " +
                    ",FORMAT(payment_bill.total_amount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as payment_new " +
                    ",customer_supplier.cs_name,customer_supplier.cs_code " +
                    ",payment_bill.description as desc_new" +
                    ",(case when payment_bill.from_doc_type=" + "22" +
                        " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("20504")) +
                        " when payment_bill.from_doc_type=" + "12" +
                        " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("20506")) +
                        " when payment_bill.from_doc_type=" + "13" +
                        " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("20508")) +
                        " else " + gFun.SngQuote("") +
                        " end ) as source_from" +
                    ",settlement_account.account_name as payment_mode " +

                    ",0 as has_right_edit" +
                    ",0 as has_right_delete " + 

                    ",payer.fullname as payee_name"+
                    ",prepare_person.fullname as prepared_by_name" +
                    ",modify_person.fullname as modified_by_name" +
                    ",payment_bill.currency_id ";
                
                // In multi-currency mode the currency columns come from the joined currency row.
                // Otherwise they are constants built from the primary currency, so every row
                // reports the same currency and an ex_rate_new of 1.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    // Not affected by Customer/Supplier Currency
                    strSQL += ",currency.currency_symbol as currency_symbol_new" +
                        ",currency.currency_code as currency_code_new ";
                    // ex_rate_new is empty for rows in the primary currency. For other currencies
                    // it is text of the form "1 CODE = rate PRIMARYCODE", with the rate formatted
                    // to ExchangeRateDP places.
                    strSQL += ",if(payment_bill.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString() +
                        ",''," +
                                "Concat('1 ',currency.currency_code,' = ', " +
                                    "FORMAT(payment_bill.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString() + 
                                    "," + gFun.GetMySQLLocale() + "),' ',"
                                   + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";
                    // Append the symbol only when it differs from the code
                    strSQL += ",if(STRCMP(currency.currency_code,currency.currency_symbol), " +
                        " Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSQL += ",1 as ex_rate_new ";
                    strSQL += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol";
                }

                strSQL += " from payment_bill " +
                    " left join customer_supplier on customer_supplier.row_id=payment_bill.supplier_id " +
                    " left join employee as payer on payer.row_id=payment_bill.payer_id " +
                    " left join make_payment_vs_receive_items on make_payment_vs_receive_items.payment_id=payment_bill.payment_id " +
                    " left join settlement_account on settlement_account.account_id=payment_bill.payment_mode_id " +
                    " left join pi on pi.piid=make_payment_vs_receive_items.piid " +

                    " left join user as prepare_person on prepare_person.user_id=payment_bill.created_by " +
                    " left join user as modify_person on modify_person.user_id=payment_bill.modified_by ";

                 if(gVar.SysPara.EnableMCurrencyPurchase)
                {
                    // The currency table is joined only in multi-currency mode, matching the
                    // columns selected above.
                    strSQL += " left join currency on payment_bill.currency_id=currency.row_id ";
                }

                // Rows are always limited to the current owner; every other condition is appended
                // with " and ".
                strSQL += "  where payment_bill.owner_id=" + gVar.gstrOwnerID;

                if (strKeywords.Length > 0 )
                {
                    // Keywords search
                    strWhere = " and (payment_bill.voucher_no like " + gFun.SqlLike(strKeywords) +
                            " or  pi.voucher_no like " + gFun.SqlLike(strKeywords) +
                            " or payment_bill.description like " + gFun.SqlLike(strKeywords) +
                            " or customer_supplier.cs_code like " + gFun.SqlLike(strKeywords) +
                            " or customer_supplier.cs_name like " + gFun.SqlLike(strKeywords);

                    // Supplier ids found by address are OR-ed into the same keyword group, so
                    // matching an address alone is enough.
                    if( strLikeExprSuppliers.Length > 0)
                    {
                        strWhere += " or payment_bill.supplier_id in (" + strLikeExprSuppliers + ")";
                    }

                    strWhere += ")";
                }

                if (cboPaymentMode.SelectedValue != null)
                {
                    strWhere += " and payment_bill.payment_mode_id=@payment_mode_id";
                    lstParams.Add(new MySqlParameter("@payment_mode_id", cboPaymentMode.SelectedValue.ToString()));
                }

                if (cboPayer.SelectedValue != null)
                {
                    string strSalesman = cboPayer.SelectedValue.ToString();
                    strWhere += " and payment_bill.payer_id=@payer_id";
                    lstParams.Add(new MySqlParameter("@payer_id", strSalesman));
                }

                if(dateVoucherFrom.SelectedDate.HasValue)
                {
                    // Both date bounds are inclusive and are compared against voucher_date as
                    // quoted, formatted strings.
                    strWhere += " and payment_bill.voucher_date>=" + gFun.SngQuote(gFun.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }

                if (dateVoucherTo.SelectedDate.HasValue)
                {
                    strWhere += " and payment_bill.voucher_date<=" + gFun.SngQuote(gFun.FormatDate(dateVoucherTo.SelectedDate.Value));
                }

                // Handle Control
                if (cboSupplier.SelectedValue != null && cboSupplier.Text.Trim().Length > 0)
                {
                    strWhere += " and payment_bill.supplier_id=@supplier_id";
                    lstParams.Add(new MySqlParameter("@supplier_id", cboSupplier.SelectedValue.ToString()));
                }

                if (strWhere.Length > 0)
                {
                    strSQL += strWhere;
                }

                // Newest vouchers come first; payment_id breaks ties between vouchers on the same
                // date.
                strSQL += " order by payment_bill.voucher_date desc,payment_bill.payment_id desc ";

                // Replaces the shared table. Paging and totals all read from this result until the
                // next refresh.
                mDataTable = await MySqlUtil.GetDataTableAsync(strSQL, null, null, lstParams.ToArray());

                // show summary before add new row since we will split this to currency group
                await ShowSummary();

                // Show group by currency
                SummaryByCurrency();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // Show amount by currency
        private void SummaryByCurrency()
        {
            try
            {
                // No MC is involved
                if (!mblnHasMultiCurrencyInDS)
                {
                    return;
                }

                // Processing on the env contains MC
                var groupedByRow =
                    from r in mDataTable.Rows.Cast<DataRow>()
                    group r by r["currency_id"];

                foreach (var group in groupedByRow)
                {
                    // group key
                    string strCurrencyID = group.Key.ToString();
                    string strCurCode = group.First()["currency_code_new"].ToString();
                    string strCurSymbol = group.First()["currency_symbol_new"].ToString();
                    string strExRate = group.First()["ex_rate_new"].ToString();

                    // Sums in each row's own currency, with no exchange-rate conversion, unlike
                    // the grand total in ShowSummary.
                    decimal decTotalPayment = group.Sum(r => Convert.ToDecimal(r["payment_new"]));

                    mlstSummaryByCurrency.Add(new PaymentSummaryModel
                    {
                        CurrencySymbol = strCurSymbol,
                        CurrencyCode = strCurCode,
                        TotalPayment = gFun.Thousands(decTotalPayment, gVar.SysPara.AmountDP),
                        ExchangeRate = strExRate
                    });
                }

                itemsSummaryByCurrency.ItemsSource = mlstSummaryByCurrency;
                itemsSummaryByCurrency.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Computes the grand total and shows it with the currency code and symbol, then shows the
        /// supplier's balance due when one is selected. Each amount is rounded to AmountDP before
        /// it is added. In multi-currency mode, the currency and the mixed flag come from
        /// GetUnifiedCurrencyFromDataSet.
        /// </summary>
        private async Task ShowSummary()
        {
            int i;
            decimal decExRate, decCurrentAmount, decTotalAmount = 0;
            string strCurrencySymbol;
            string strCurrencyCode;
            try
            {
                bool blnHasMultiCurrencyInDS;
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataTable);
                    blnHasMultiCurrencyInDS = moCurrency.HasMultiCurrenciesInQuery;
                    strCurrencySymbol = moCurrency.CurrencySymbol;
                    strCurrencyCode = moCurrency.CurrencyCode;
                }
                else
                {
                    // For single currency mode
                    moCurrency = gVar.PrimaryCurrency;
                    strCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    strCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    blnHasMultiCurrencyInDS = false;
                }

                // Stored for SummaryByCurrency, which LoadDataFromDB calls after this method.
                mblnHasMultiCurrencyInDS = blnHasMultiCurrencyInDS;

                for (i = 0; i < mDataTable.Rows.Count; i++)
                {
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        // The stored rate is rounded to ExchangeRateDP before use; without
                        // multi-currency purchase it is 1.
                        decExRate = gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["ex_rate"].ToString()),
                            gVar.SysPara.ExchangeRateDP);
                    }
                    else
                    {
                        decExRate = 1M;
                    }

                    decCurrentAmount = decimal.Parse(mDataTable.Rows[i]["payment_new"].ToString());

                    // Converts to base currency only for a mixed-currency result. For example, 100
                    // at a rate of 7.8 adds 780 to the total. When all rows share one currency the
                    // amounts are summed as they are and shown in that currency.
                    if (blnHasMultiCurrencyInDS)
                    {
                        decCurrentAmount = decCurrentAmount * decExRate;
                    }

                    // Accumlate by Base Currency
                    decTotalAmount += gFun.MyRound(decCurrentAmount, gVar.SysPara.AmountDP);                    
                }

                txtCurrencyCodeTotal.Text = strCurrencyCode;
                txtTotalPaid.Text = strCurrencySymbol + gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);
                SetVisibleBalanceDue();
                if(cboSupplier.SelectedValue != null)
                {
                    // The balance comes from CSClass.GetTotalDue for the selected supplier. The ?.
                    // leaves only the symbol when it returns null.
                    txtBalanceDue.Text = strCurrencySymbol + (await CSClass.GetTotalDue(cboSupplier.SelectedValue.ToString()))?.ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// The balance panel is shown only while a supplier is selected, matching the supplier
        /// filter in LoadDataFromDB.
        /// </summary>
        private void SetVisibleBalanceDue()
        {
            if (cboSupplier.SelectedValue == null)
            {
                spBalanceDue.Visibility = Visibility.Collapsed;
            }
            else
            {
                spBalanceDue.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Clears only the keyword and date filters. The combo boxes keep their values, and the
        /// grid is not refreshed until the next search.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtKeywords.Text = "";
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
            // Numbers rows across pages. For example, on page 3 with a page size of 10, the first
            // row's index is 0, giving 0 + 1 + 2 * 10 = 21.
            e.Row.Header = (e.Row.GetIndex() + 1) + ((mintCurPage - 1) * mintPageSize);
        }

        /// <summary>
        /// Opens the voucher whose id is stored in the icon's Tag, with the same tab arguments that
        /// grd_MouseDoubleClick uses when the user lacks the edit right.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The grid is disabled while the tab opens; finally turns it back on even if
                // OpenTab throws.
                grd.IsEnabled = false;
                string strId = (sender as Image).Tag.ToString();

                (Window.GetWindow(this) as MainWindow).OpenTab(sender, e, 252, 3, strId);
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
        /// Opens the voucher from the icon's Tag, with the same tab arguments that
        /// grd_MouseDoubleClick uses for users who have the edit right.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                grd.IsEnabled = false;
                string strId = (sender as Image).Tag.ToString();

                (Window.GetWindow(this) as MainWindow).OpenTab(sender, e, 252, 2, strId);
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
        /// Reads the voucher's source document type, source document id and voucher number, asks
        /// for confirmation, then hands the ids to DeleteClass.DeleteMakePayment. If no row is
        /// found, the defaults -1, -1 and an empty voucher number are used as they are.
        /// </summary>
        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int intFromDocType = -1;
            int intFromDocID = -1;
            string strVoucherNo = "";
            string strId;
            string strSQL;

            try
            {
                // Get information befor delete "id"
                strId = (sender as Image).Tag.ToString();
                strSQL = "select from_doc_type,from_doc_id,voucher_no from payment_bill where payment_id=@payment_id";
                // need to get sqlc for resuing in transaction operations
                using (var sqlc = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (var cmd = new MySqlCommand(strSQL, sqlc))
                    {
                        cmd.Parameters.AddWithValue("@payment_id", strId);
                        // Increase timeout
                        cmd.CommandTimeout = 100;
                        using (var dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                intFromDocType = int.Parse(dr["from_doc_type"].ToString());
                                intFromDocID = int.Parse(dr["from_doc_id"].ToString());
                                strVoucherNo = dr["voucher_no"].ToString();
                            }
                        }
                    }
                }

                // The confirmation message includes the voucher number; only a Yes answer deletes.
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30042") + "\n" + gFun.ReadTextFromLanguage("10405") +
                    strVoucherNo, gFun.ReadTextFromLanguage("30021"),
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Delete the payment
                    if(await DeleteClass.DeleteMakePayment(strId, intFromDocType, intFromDocID))
                    {
                        // A successful delete marks the related list and statement pages as stale,
                        // so they reload when next shown; this grid is refreshed at once.
                        gVar.NeedRefreshReceiveItemsQuery = true;
                        gVar.NeedRefreshPaymentReceiveItems = true;
                        gVar.NeedRefreshPOQuery = true;
                        gVar.NeedRefreshData_SupplierDue = true;
                        gVar.NeedRefreshStatement_SupplierStatement = true;
                        await RefreshGrid();
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The paging buttons only move mintCurPage; ShowCurPage clamps the page and re-slices
        /// mDataTable without querying again.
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
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Page 1 is the lowest page. A value below 1 is reset without rendering.
            if (mintCurPage > 1)
            {
                mintCurPage--;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // At or past the last page the page is pinned to mintTotalPage, and nothing is
            // redrawn.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
                return;
            }
            else
            {
                mintCurPage++;
                ShowCurPage(mintCurPage);
            }
        }

        /// <summary>
        /// Shared by the Search button, Return in the keyword and supplier boxes, and
        /// UserControl_Loaded, which all raise this Click event.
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

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (Window.GetWindow(this) as MainWindow).OpenTab(sender, e, 252, 1, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // We need use RaiseEvent to invoke this Event
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        /// <summary>
        /// Returns true for admins. Other users need the edit right, and either the right to edit
        /// other users' vouchers or to be the voucher's creator, read from created_by. Users
        /// without the edit right get false with no message. On any exception it shows the error
        /// and returns false.
        /// </summary>
        private async Task<bool> HasRightModifyVoucher(string strId, bool blnShowMsg=true)
        {
            bool blnHasRight = false;

            try
            {
                if (gVar.gUser.IsAdmin == 1)
                {
                    blnHasRight = true;

                }
                else
                {
                    if (gVar.gUser.MakePaymentEdit == 1)
                    {
                        if (gVar.gUser.EditOtherVoucher == 1)
                        {
                            blnHasRight = true;

                        }
                        else
                        {
                            // Queries the database for created_by; int.Parse expects the voucher
                            // to exist and have a numeric creator.
                            if (int.Parse(await MySqlUtil.GetSingleValueAsync("select created_by from payment_bill where payment_id=@payment_id",
                                    null, null, new MySqlParameter[] { new MySqlParameter("@payment_id", strId) })) !=
                                gVar.gUser.UserID)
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
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnHasRight;

        }

        /// <summary>
        /// Opens the selected voucher, in the mode chosen by HasRightModifyVoucher. The permission
        /// message is suppressed, so users without rights open the voucher read-only instead of
        /// seeing an error.
        /// </summary>
        private async void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrRowID == null)
                {
                    return;
                }

                grd.IsEnabled = false;
                MainWindow parentWindow = Window.GetWindow(this) as MainWindow;
                if (await HasRightModifyVoucher(mstrRowID, blnShowMsg:false))
                {
                    parentWindow.OpenTab(sender, e, 252, 2, mstrRowID);
                }
                else
                {
                    parentWindow.OpenTab(sender, e, 252, 3, mstrRowID);
                }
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

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Keeps mstrRowID in step with the selection; grd_MouseDoubleClick reads it. Rows come
        /// from ShowCurPage's DataView, so each item is a DataRowView.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                { 
                    DataRowView dr = (DataRowView)grd.SelectedItem;   
                    mstrRowID = dr.Row["payment_id"].ToString();
                }
                else
                {
                    mstrRowID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // Copy Cell of Datagrid to Clipboard
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Opens the drop-down as soon as the user types, so the filtered list from
        /// cboSupplier_KeyUp is visible.
        /// </summary>
        private void cboSupplier_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if(!(sender as ComboBox).IsDropDownOpen)
            {
                (sender as ComboBox).IsDropDownOpen= true;
            }
        }

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null table means no search has run yet, for example while InitCtrls fills the
            // page-size list; nothing is paged or saved then.
            if (mDataTable == null)
            {
                return;
            }

            mintCurPage = 1;

            if (cboPageSize.SelectedValue != null)
            {
                // Saves the chosen size under the same id and key that InitCtrls reads.
                sysFun.WriteIniByMsgIDAndUser(253,
                    "PAGE_SIZE", cboPageSize.SelectedValue.ToString()); // again write to db
            }

            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Renders one page of mDataTable. It works out the page count, clamps the requested page,
        /// sets which paging buttons are visible, copies that page's rows into a clone, and
        /// computes per-row rights before binding. With no page size selected it uses 10.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int intStart, intEnd;

                // defining the page number or the how many pages needed to display all records
                int intPageSize;
                if (cboPageSize.SelectedValue == null)
                {
                    intPageSize = 10;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }

                // Display page in property
                mintPageSize = intPageSize;

                int intTotalRows = mDataTable.Rows.Count;

                // Display Total Recrods
                txtTotalRecords.Text = Convert.ToString(intTotalRows);

                // Calculate total page
                mintTotalPage = intTotalRows / intPageSize;
                if ((intTotalRows % intPageSize) > 0) mintTotalPage++;  // add 1 or overflow

                // Default show page1
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;  // there must have 1 as least
                }

                // Only the local copy is clamped; mintCurPage itself is not changed here.
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage; // Last page
                }

                // display current page 
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // Display page control button
                if (mintTotalPage <= 1)
                {
                    // hide all page buttons
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPage == 1)
                {
                    // 1st page, TotalPage>1
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < mintTotalPage)
                {
                    // other page
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else
                {
                    // last page, TotalPage>1
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;

                }

                // Copy records from datatable to new datatable from start and end position
                // Pick records from the initial datatable
                int i;
                DataTable dt = new DataTable();
                // Clone copies only the columns, so the loop below fills it with just this page's
                // rows.
                dt = mDataTable.Clone();

                // Get Index of Current Page
                intStart = intPageSize * (intCurPage - 1);
                if (intStart < 0) intStart = 0; // Avoid Minus

                // Get Index of Current Page
                intEnd = intStart + intPageSize - 1;
                if (intEnd > (intTotalRows - 1))
                {
                    intEnd = intTotalRows - 1;
                }

                // Copy Data
                for (i = intStart; i <= intEnd; i++)
                {
                    dt.ImportRow(mDataTable.Rows[i]);
                }

                //Rebind the initial dataview in page1 to datagrid1
                for (i = 0; i < dt.Rows.Count; ++i)
                {
                    int intEdit = 0;
                    int intDelete = 0;
                    // Admins get both rights. On their own vouchers, users need the edit or delete
                    // right. On other users' vouchers they also need EditOtherVoucher.
                    int intCreatedBy = int.Parse(dt.Rows[i]["created_by"].ToString());
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intEdit = 1;
                        intDelete = 1;
                    }
                    else
                    {
                        // Current login user
                        if (intCreatedBy == gVar.gUser.UserID)
                        {
                            if (gVar.gUser.MakePaymentEdit == 1)
                            {
                                intEdit = 1;
                            }

                            if (gVar.gUser.MakePaymentDelete == 1)
                            {
                                intDelete = 1;
                            }

                        }
                        else
                        {
                            if (gVar.gUser.EditOtherVoucher == 1)
                            {
                                if (gVar.gUser.MakePaymentEdit == 1)
                                {
                                    intEdit = 1;
                                }

                                if (gVar.gUser.MakePaymentDelete == 1)
                                {
                                    intDelete = 1;
                                }
                            }
                        }
                    }


                    // Edit/Delete Button show up rule, all case need to store to this value
                    dt.Rows[i]["has_right_edit"] = intEdit;
                    dt.Rows[i]["has_right_delete"] = intDelete;
                    // Turns the server's yyyy-MM-dd text into the local short date format for
                    // display.
                    dt.Rows[i]["voucher_date_new"] = gFun.StrToDate(dt.Rows[i]["voucher_date_new"].ToString()).ToShortDateString();


                }

                grd.ItemsSource = dt.DefaultView;
                dt.Dispose();   // Release

                // Already filter, reset to false
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs even after an error, so a stale-query flag set by other pages is considered
                // handled once any page is drawn.
                gVar.NeedRefreshMakePaymentQuery = false;
            }
        }
    }
}
