/*
 * Lists purchase receipts and purchase returns from the pi table, filtered by the search controls,
 * and lets the user page through them, see quantity and amount totals, and open, add, export or
 * delete vouchers. InitAsync fills the filter controls, runs the first query through RefreshGrid,
 * then sets column and button visibility; later searches reach RefreshGrid through btnSearch_Click
 * or the Enter key. RefreshGrid resets to page one, LoadDataFromDB builds the SQL and keeps the
 * whole result in mDataTable, ShowSummary and then SummaryByCurrency compute totals from it, and
 * ShowCurPage copies one page of rows into a new table for the grid and fills in per-row edit and
 * delete rights. The result table and paging state are static, so every instance of this control
 * shares them. Flags on gVar tell this list when other screens changed data, and a delete here
 * sets such flags for other screens.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;
using MySqlConnector;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using seltalor.Model;
namespace seltalor.Purchase
{
    public partial class PurchaseReceiptList : UserControl
    {
        /// <summary>
        /// Supplier items for cboSupplier, filled from the global supplier list by LoadSuppliers;
        /// an empty collection is what makes the key and mouse handlers load suppliers on demand.
        /// </summary>
        private ObservableCollection<CSClass> mcolSuppliers=new ObservableCollection<CSClass> { };
     
        /// <summary>
        /// Full result of the last search, with all pages; paging, totals, export and the check
        /// button all read from it rather than querying again. Being static, it is shared by all
        /// instances of this control and stays null until the first load.
        /// </summary>
        private static DataTable mDataTable;        
        /// <summary>
        /// One-based number of the page shown. grd_LoadingRow reads it to number rows, so it must
        /// match the page ShowCurPage last displayed.
        /// </summary>
        private static int mintCurPage =1;
        /// <summary>
        /// Page count computed by ShowCurPage; the last-page and next-page handlers clamp to it.
        /// </summary>
        private static int mintTotalPage=0;
        /// <summary>
        /// Rows per page as last applied by ShowCurPage, kept so grd_LoadingRow can turn a row's
        /// index within the page into its number in the whole result.
        /// </summary>
        private static int mintPageSize=10;
        /// <summary>
        /// Positions of columns in grd that Permission hides or shows; each must match the column
        /// order declared for the grid, or the wrong column changes visibility.
        /// </summary>
        private static int INDEX_EX_RATE = 10;
        private static int INDEX_TAX = 12;      
        private const int INDEX_AMOUNT = 13;
        private const int INDEX_PAID = 14;
        private const int INDEX_BALANCE_DUE = 15;
        private const int INDEX_STATUS = 16;
        private const int INDEX_FREIGHT_CURRENCY = 17;
        private const int INDEX_FREIGHT_AMOUNT = 18;
        private const int INDEX_FREIGHT_PAID = 19;
        private const int INDEX_CUSTOM_FIELD1 = 20;
        /// <summary>
        /// piid of the selected grid row, set by grd_SelectionChanged and null when nothing is
        /// selected; the double-click handler opens this voucher.
        /// </summary>
        private string mstrPIID;
        /// <summary>
        /// Last key event from cboSupplier, kept so the mouse-down handler can replay a pending
        /// supplier search once the suppliers are loaded; cleared after that replay.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearch;
        /// <summary>
        /// Per-currency totals built by SummaryByCurrency, bound to itemsSummaryByCurrency and
        /// passed to the export.
        /// </summary>
        private List<PurchaseSummaryModel> mlstSummaryByCurrency = new List<PurchaseSummaryModel>();
        /// <summary>
        /// Currency used for the summary labels and the export; ShowSummary sets it from the result
        /// set or from the primary currency.
        /// </summary>
        private CurrencyClass moCurrency = new CurrencyClass();
        /// <summary>
        /// Set by ShowSummary when the result mixes currencies; SummaryByCurrency and the export
        /// read it, so ShowSummary must run first.
        /// </summary>
        private bool mblnHasMultiCurrencyInDS;

        /// <summary>
        /// Lets UserControl_Loaded skip its refresh on the first load, which InitAsync already
        /// handles.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        public PurchaseReceiptList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Entry point the host calls after constructing the control. Controls must be filled
        /// before the first query because the query reads the default start date and the grid
        /// paging reads the page size combo; permissions come last.
        /// </summary>
        public async Task InitAsync()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            try
            { 
                // Cleared up front so a request from another screen raised before this first load
                // does not make the Loaded handler query again.
                gVar.NeedRefreshReceiveItemsQuery = false;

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
        /// Loaded runs each time the control re-enters the visual tree, for example when its tab is
        /// shown again. After the first time it reloads only if another screen set
        /// NeedRefreshReceiveItemsQuery.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mblnIsFirstTimeLoading)
                {
                    if (gVar.NeedRefreshReceiveItemsQuery)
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
                // Cleared in finally so the first-load skip happens once even when the body
                // throws.
                if (mblnIsFirstTimeLoading) mblnIsFirstTimeLoading = false;

                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Forces a reload of suppliers from the database, showing the wait cursor.
        /// </summary>
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            await LoadSuppliers(true, true);        
        }

        /// <summary>
        /// Runs the search on Enter when the typed text matches the selected supplier; otherwise,
        /// when Enter leaves no match or the text is emptied, it loads suppliers if needed and
        /// filters the combo. Other keys with text present do nothing here except record the event,
        /// which the mouse-down handler may replay.
        /// </summary>
        private async void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnClearMatch = false;

            try
            {
                mLastKeyEventSearch = e;

                // On Enter with no selected value, or text that does not match the selection, the
                // combo is refiltered instead of searching.
                if (e.Key == Key.Return)
                {
                    bool blnPerfectMatch = sysFun.cboCSTextMatch(sender, mcolSuppliers);

                    if ((sender as System.Windows.Controls.ComboBox).SelectedValue == null || (!sysFun.cboCSTextMatch(sender, mcolSuppliers)))
                    {
                        blnClearMatch = true;
                    }
                    else
                    {
                        // A full match on Enter starts the search straight away by raising the
                        // search button's Click, which goes through btnSearch_Click.
                        if (blnPerfectMatch)
                        {
                            btnSearch.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                            return;
                        }
                    }
                }
                else if ((sender as System.Windows.Controls.ComboBox).Text.Trim().Length <= 0)
                {
                    // Emptied text falls through to refiltering, which resets the combo's list.
                    blnClearMatch = true;
                }
                else
                {
                    blnClearMatch = false;
                }


                // Suppliers load lazily the first time filtering is needed;
                // gVar.NeedReloadCustomerComboBox decides whether that load rereads the database.
                if (blnClearMatch)
                {
                    if (mcolSuppliers.Count == 0)
                    {
                        await LoadSuppliers(true, gVar.NeedReloadCustomerComboBox);
                    }

                    if (mcolSuppliers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolSuppliers);
                    }


                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the global supplier list, rereading the database when blnReloadData is true, and
        /// copies it into mcolSuppliers for cboSupplier. The wait cursor is optional so callers
        /// already showing one can skip it; failures show a message and leave the collection as it
        /// was.
        /// </summary>
        private async Task LoadSuppliers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try 
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                // The copy and flag reset only happen when the global load reports success.
                if (await sysFun.LoadCSToCollectionFromDB(false, blnReloadData))
                {
                    sysFun.CopyCSFromGlobal(cboSupplier, ref mcolSuppliers, false, false, false,  true);

                    // Forbid re-load of CS when use press search button.
                    gVar.NeedRefreshSupplier_RIQuery = false;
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
        /// Before the drop-down opens, loads suppliers if the local or global list is empty or a
        /// reload was requested, binds the items if the combo has none, and replays a search the
        /// user typed before suppliers were available.
        /// </summary>
        private async  void cboSupplier_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // gVar.NeedReloadSupplier, set by InitCtrls or elsewhere, decides whether this
                // load goes back to the database.
                if (gVar.gcolSuppliers.Count == 0 || mcolSuppliers.Count == 0 || gVar.NeedRefreshSupplier_RIQuery || gVar.NeedReloadSupplier)
                {
                    await LoadSuppliers(true, gVar.NeedReloadSupplier);
                }

                // Items are bound only when nothing is bound, or when the list and text are both
                // empty, so an active filter is not replaced.
                if (cboSupplier.ItemsSource == null || (cboSupplier.Items.Count == 0 && cboSupplier.Text.Trim().Length <= 0))
                {
                    cboSupplier.ItemsSource = mcolSuppliers;
                }

                // Replays only a non-Enter key and only while nothing is selected; the stored
                // event is then dropped so it runs once.
                if (cboSupplier.SelectedValue == null && mLastKeyEventSearch != null && mLastKeyEventSearch.Key != Key.Return)
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolSuppliers);
                    mLastKeyEventSearch = null;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
         }


        /// <summary>
        /// Sets which buttons, columns and summary panels the user sees. Every cost column and
        /// summary panel is collapsed first, then shown again only for users who can view cost,
        /// with exchange-rate, tax and freight columns also gated by their system settings.
        /// </summary>
        private void Permission()
        {            
            // Custom field columns start at INDEX_CUSTOM_FIELD1 and their visibility follows the
            // warehouse receipt settings.
            sysFun.SetCustomFiledVisibleOnGrid(MsgId.WarehouseReceipt, grd, INDEX_CUSTOM_FIELD1);            
            
            // Adding a new receipt needs the PiAdd right or admin status.
            if (gVar.gUser.PiAdd == 1  || gVar.gUser.IsAdmin == 1)
            {
                btnAddNew.Visibility = Visibility.Visible;              
            }
            else
            {
                btnAddNew.Visibility = Visibility.Collapsed;
            }

            // Collapsing first means a user without cost rights ends with every amount column
            // hidden whatever the grid declared.
            grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Collapsed;
            grd.Columns[INDEX_TAX].Visibility = Visibility.Collapsed;
            grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Collapsed;
            grd.Columns[INDEX_PAID].Visibility = Visibility.Collapsed;
            grd.Columns[INDEX_BALANCE_DUE].Visibility = Visibility.Collapsed;
            grd.Columns[INDEX_STATUS].Visibility = Visibility.Collapsed;
            grd.Columns[INDEX_FREIGHT_CURRENCY].Visibility = Visibility.Collapsed;
            grd.Columns[INDEX_FREIGHT_AMOUNT].Visibility = Visibility.Collapsed;
            grd.Columns[INDEX_FREIGHT_PAID].Visibility = Visibility.Collapsed;
            spTotalTax.Visibility = Visibility.Collapsed;
            spTotalAmountSummary.Visibility = Visibility.Collapsed;
            itemsSummaryByCurrency.Visibility = Visibility.Collapsed;
            spTotalAmountSummary.Visibility = Visibility.Collapsed;

            // Amount, paid, balance and status columns appear for every cost viewer; exchange
            // rate, tax and freight need their feature settings as well.
            if (gVar.gUser.CanViewCost())
            {
                itemsSummaryByCurrency.Visibility = Visibility.Visible;
                spTotalAmountSummary.Visibility = Visibility.Visible;                

                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                     grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Visible;                
                }

                if (gVar.SysPara.EnabledPurchaseTax)
                {
                    grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;
                    spTotalTax.Visibility = Visibility.Visible;
                }

                grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Visible;
                grd.Columns[INDEX_PAID].Visibility = Visibility.Visible;
                grd.Columns[INDEX_BALANCE_DUE].Visibility = Visibility.Visible;
                grd.Columns[INDEX_STATUS].Visibility = Visibility.Visible;

                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    grd.Columns[INDEX_FREIGHT_CURRENCY].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_FREIGHT_AMOUNT].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_FREIGHT_PAID].Visibility = Visibility.Visible;
                }
            }
            // The check button is hidden for every user.
            btnCheck.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Fills the filter controls before the first query: supplier reload need, default start
        /// date, page size, purchaser, document type and payment status combos.
        /// </summary>
        private async Task InitCtrls()
        {

            try
            {
                // Only queries whether suppliers need reloading when no reload is already pending,
                // so a pending true is not overwritten with false.
                if (!gVar.NeedReloadSupplier)
                {
                    gVar.NeedReloadSupplier = await sysFun.NeedReloadCS(false);
                }

                // For example, 15 Aug moves back 14 days to 1 Aug, then back 6 months to 1 Feb.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-6);

                // Page size is restored per user from the ini setting saved by
                // cboPageSize_SelectionChanged, defaulting to 20.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(MsgId.PurchaseReceiptList, "PAGE_SIZE", "20"));
                await EmployeeClass.cboLoadEmployee(cboPurchaser, -1, null, true, true, true, false, true, false, false);            

                List<IDTextClass> lstComboItems = new List<IDTextClass>();

                lstComboItems.Clear();
                // The null entry lets the user clear the document type filter; LoadDataFromDB adds
                // no condition when SelectedValue is null.
                lstComboItems.Add(new IDTextClass { id = null, text = null });
                // Ids "105" and "106" are what LoadDataFromDB compares against: 105 keeps rows
                // with is_return=0 and 106 rows with is_return=1.
                lstComboItems.Add(new IDTextClass { id = "105", text = gFun.ReadTextFromLanguage("20506") });
                lstComboItems.Add(new IDTextClass { id = "106", text = gFun.ReadTextFromLanguage("20508") });
                cboDocType.ItemsSource = lstComboItems;

                // Payment status values are compared with gVar.SBStatus members in LoadDataFromDB.
                sysFun.cboLoadPurchasePaymentStatus(cboPaymentStatus);


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Reloads from the database and shows page one. LoadDataFromDB shows its own errors
        /// without rethrowing, so the lines after it still run after a failed load, against
        /// whatever mDataTable held before.
        /// </summary>
        public async Task RefreshGrid()
        {
            try
            {
                // A new search always starts at page one, since the old page number may not exist
                // in the new result.
                mintCurPage = 1;
                await LoadDataFromDB();                           
                ShowCurPage(mintCurPage);
                // Clears the request so UserControl_Loaded does not reload the same data again.
                gVar.NeedRefreshReceiveItemsQuery = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Builds one SELECT from the filter controls, runs it, stores the rows in mDataTable and
        /// recomputes totals. Display columns (formatted numbers, status text and color, currency
        /// labels) are produced in SQL so the grid binds to them directly, and placeholder right
        /// columns are filled later by ShowCurPage.
        /// </summary>
        private async Task LoadDataFromDB()
        {
            string sql;
            string strSupplierIds;
            string strWhere = "";
            string strKeywords;
            List<MySqlParameter> lstParams = new List<MySqlParameter>();
            try
            {
                // The per-currency panel is cleared and hidden up front; SummaryByCurrency shows
                // it again only when the new result has more than one currency.
                mlstSummaryByCurrency.Clear();
                itemsSummaryByCurrency.ItemsSource = null;
                itemsSummaryByCurrency.Visibility = Visibility.Collapsed;


                // Keywords are trimmed and lowercased before use in every LIKE condition below.
                strKeywords = txtKeywords.Text.Trim().ToLower();

                if (strKeywords.Length > 0)
                {
                    // Supplier ids matched by address are found first, so the keyword condition
                    // can also match suppliers whose name and code do not contain the words.
                    strSupplierIds = await sysFun.GetSupplierIdsByAddr(strKeywords);
                }
                else
                {
                    strSupplierIds = "";
                }          


                // The *_new columns hold display text: dates in a fixed yyyy-mm-dd hh:mm:ss form
                // that ShowCurPage reformats, and numbers through MySQL FORMAT with the configured
                // decimal places and locale, which adds group separators. has_right_edit and
                // has_right_delete start as 0 so the columns exist for ShowCurPage to set.
                // status_new maps SENT, HAD_BEEN_SETTLE and HAD_BEEN_SETTLE_PARTIAL to language
                // texts, and status_color paints the first two Green, the partial one Blue and
                // anything else Black.
                sql = "select pi.*, buyer_table.fullname as buyer_name " + 
                    ",DATE_FORMAT(pi.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new " +
                    ",DATE_FORMAT(pi.created_datetime,'%Y-%m-%d %H:%i:%s') as created_datetime_new " +
                    ",DATE_FORMAT(pi.modified_datetime,'%Y-%m-%d %H:%i:%s') as modified_datetime_new" +
                    ",customer_supplier.cs_name as supplier_name" +
                    ",customer_supplier.cs_code" +
                    ",po.voucher_no as po_no" +
                    ", 0 as has_right_edit" +
                    ",0 as has_right_delete" + 
                    ", prepare_person.fullname as prepared_by_name" +
                    ",modify_person.fullname as modified_by_name " + 
                    ",(case when pi.is_return=1 then " + gFun.SngQuote(sysFun.GetVoucherTypeName(gVar.VoucherType.PurchaseReturn)) + " else " + gFun.SngQuote(sysFun.GetVoucherTypeName(gVar.VoucherType.Purchase)) + " end ) as doc_type " + 
                    ",FORMAT(pi.total_qty," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_qty_new " + 
                    ", FORMAT(pi.subtotal," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as subtotal_new " +
                    ", FORMAT(pi.tax," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as tax_new " +
                    ", FORMAT(pi.total_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_amount_new " +
                    ", FORMAT(pi.amount_paid," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as amount_paid_new" +
                    ", FORMAT(pi.total_amount-pi.amount_paid," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as balance_due_new" +

                   ",(case when pi.status_id=" + ((int)gVar.SBStatus.SENT).ToString() + "  then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11311")) + " when pi.status_id=" + ((int)gVar.SBStatus.HAD_BEEN_SETTLE).ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11310")) + " when pi.status_id=" + ((int)gVar.SBStatus.HAD_BEEN_SETTLE_PARTIAL).ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11309")) + " else " + gFun.SngQuote(gFun.ReadTextFromLanguage("11308")) + "  end) as status_new" +
                   ",(case when pi.status_id=" + ((int)gVar.SBStatus.SENT).ToString() + "  then 'Green'  when pi.status_id=" + ((int)gVar.SBStatus.HAD_BEEN_SETTLE).ToString() + " then  'Green'  when pi.status_id=" + ((int)gVar.SBStatus.HAD_BEEN_SETTLE_PARTIAL).ToString() + " then 'Blue'  else 'Black'  end) as status_color" + 

                    ", FORMAT(pi.total_freight," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_freight_new " +
                    ", FORMAT(pi.paid_freight," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as paid_freight_new " +
                    ", FORMAT(pi.total," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_new" +
                    ", pi.currency_id ";
                                   
                // Descriptions over 100 characters are cut to their first 100 and end with '...';
                // shorter ones are shown unchanged.
                sql = sql + ",if (char_length(pi.description)>" + 100.ToString() + ",Concat(SUBSTRING(pi.description, 1, " + 100.ToString() + "),'...'),pi.description) as desc_new ";

                sql += ",payment_terms.note as payment_terms_note";

                // With multi-currency purchasing, currency labels come from the joined currency
                // tables; otherwise they are literals of the primary currency, so the same column
                // names exist in both cases for the grid, summary and export.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    sql += ",currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new";
                    // Empty for rows in the primary currency; for others the text reads, for
                    // example with ExchangeRateDP 4 and a rate of 7.25, "1 USD = 7.2500 " followed
                    // by the primary currency code.
                    sql = sql + ",if(pi.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString() + ",'',Concat('1 ',currency.currency_code,' = ', FORMAT(pi.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString() + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";

                    // STRCMP returns 0 when code and symbol are equal, so "USD" with "$" gives
                    // "USD $", while a symbol equal to its code gives just the code and a space.
                    sql = sql + ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";



                    if (gVar.SysPara.EnabledShippingInPurchasing)
                    {
                        sql += ",currency_shipping.currency_symbol as currency_symbol_shipping,currency_shipping.currency_code as currency_code_shipping";

                        sql = sql + ",Concat('1 ',currency_shipping.currency_code,' = ', FORMAT(pi.ex_rate_shipping, " + gVar.SysPara.ExchangeRateDP.ToString() + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ") as ex_rate_shipping";

                        sql = sql + ",if(STRCMP(currency_shipping.currency_code,currency_shipping.currency_symbol), Concat(currency_shipping.currency_code, ' ',currency_shipping.currency_symbol),Concat(currency_shipping.currency_code, ' ')) as currency_code_and_symbol_shipping ";
                    }
                }
                else
                {
                    // Without multi-currency every row uses the primary currency, so ex_rate_new
                    // is the literal 1 and the labels are quoted constants.
                    sql = sql + ", " + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    sql += ",1 as ex_rate_new ";
                    sql = sql + ", " + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";

                    // The combined label repeats the rule above: the symbol alone when it equals
                    // the code, otherwise code, space, symbol.
                    if (gVar.PrimaryCurrency.CurrencyCode.Equals(gVar.PrimaryCurrency.CurrencySymbol))
                    {
                        sql = sql + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol);
                    }
                    else
                    {
                        sql = sql + ",Concat(" + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ",+ ' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + ")";
                    }

                    sql += " as currency_code_and_symbol ";

                    if (gVar.SysPara.EnabledShippingInPurchasing)
                    {
                        sql = sql + ", " + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_shipping ";
                        sql += ",1 as ex_rate_shipping";
                        sql = sql + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_shipping ";

                        if (gVar.PrimaryCurrency.CurrencyCode.Equals(gVar.PrimaryCurrency.CurrencySymbol))
                        {
                            sql = sql + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol);
                        }
                        else
                        {
                            sql = sql + ",Concat(" + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ",+ ' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + ")";
                        }

                        sql += " as currency_code_and_symbol_shipping ";
                    }
                }
               
                // Left joins keep a receipt even when its supplier, users, buyer, order or payment
                // terms row is missing; the selected names are then null.
                sql += " from pi " +
                    " left join customer_supplier on customer_supplier.row_id=pi.supplier_id " +
                    " left join user as prepare_person on prepare_person.user_id=pi.created_by " +
                    " left join user as modify_person on modify_person.user_id=pi.modified_by " +
                    " left join employee as buyer_table on buyer_table.row_id=pi.buyer_id " +
                    " left join po on po.poid=pi.poid " + 
                    " left join payment_terms on payment_terms.row_id=pi.payment_terms_id ";



                // The currency tables are joined only in multi-currency mode because only that
                // branch selects from them.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {                    
                    sql += " left join currency on pi.currency_id=currency.row_id ";

                    if (gVar.SysPara.EnabledShippingInPurchasing)
                    {
                        sql += " left join currency as currency_shipping on pi.currency_id_shipping=currency_shipping.row_id ";
                    }
                }

                

                // The WHERE always starts with owner and validity conditions, so every later
                // filter can begin with " and".
                sql += "  where pi.owner_id=" + gVar.gstrOwnerID + " and pi.is_valid=1  ";

                if (strKeywords.Length > 0)
                {
                    // All keyword matches are ORed inside one pair of parentheses, opened here and
                    // closed after the custom fields, so the AND filters after it apply to the
                    // whole group.
                    strWhere = " and (pi.voucher_no like " + gFun.SqlLike(strKeywords) + " or po.voucher_no like " + gFun.SqlLike(strKeywords) + " or pi.description like " + gFun.SqlLike(strKeywords) + " or customer_supplier.cs_name like " + gFun.SqlLike(strKeywords) + " or customer_supplier.cs_code like " + gFun.SqlLike(strKeywords);

                    // Supplier ids found by address widen the match; an empty string adds nothing.
                    if (strSupplierIds.Length > 0)
                    {
                        strWhere = strWhere + " or pi.supplier_id in (" + strSupplierIds + ")";
                    }

                    // Each custom field is searched only if custom fields as a whole and that
                    // field are enabled.
                    if (gVar.SysPara.EnabledRiCustomFileds)
                    {
                        if (gVar.SysPara.EnabledRiCustomFiled1)
                        {
                            strWhere += " or pi.custom_field1 like " + gFun.SqlLike(strKeywords);
                        }

                        if (gVar.SysPara.EnabledRiCustomFiled2)
                        {
                            strWhere += " or pi.custom_field2 like " + gFun.SqlLike(strKeywords);
                        }

                        if (gVar.SysPara.EnabledRiCustomFiled3)
                        {
                            strWhere += " or pi.custom_field3 like " + gFun.SqlLike(strKeywords);
                        }

                        if (gVar.SysPara.EnabledRiCustomFiled4)
                        {
                            strWhere += " or pi.custom_field4 like " + gFun.SqlLike(strKeywords);
                        }

                        if (gVar.SysPara.EnabledRiCustomFiled5)
                        {
                            strWhere += " or pi.custom_field5 like " + gFun.SqlLike(strKeywords);
                        }
                    }

                    strWhere += ")";     
                }

                // Goods sub-query
                string strGoodsKeywds = txtGoodsKeywords.Text.Trim();
                if (strGoodsKeywds.Length > 0)
                {
                    strWhere += sysFun.GetDocGoodsSearchCondition((int)gVar.VoucherType.Purchase, strGoodsKeywds);
                }

                // The supplier filter needs both a selected value and non-empty text, so clearing
                // the combo's text drops the filter even if a value is still selected.
                if (cboSupplier.SelectedValue != null && cboSupplier.Text.Trim().Length > 0)
                {
                    strWhere = strWhere + " and pi.supplier_id=@supplier_id";
                    lstParams.Add(new MySqlParameter("@supplier_id", cboSupplier.SelectedValue.ToString()));
                }
            
                // The end date is formatted with a different second argument from the start date,
                // so each bound is built by its own call.
                if (dateVoucherFrom.SelectedDate.HasValue)
                {
                    strWhere = strWhere + " and pi.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherFrom.SelectedDate.Value, false, false));
                }

                if (dateVoucherTo.SelectedDate.HasValue)
                {
                    strWhere = strWhere + " and pi.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherTo.SelectedDate.Value, true, false));
                }



                // Any other document type id adds no condition.
                if (cboDocType.SelectedValue != null)
                {
                    string strType = cboDocType.SelectedValue.ToString();
                    if (int.Parse(strType) == 105)
                    {
                        strWhere += " and pi.is_return=0";
                    }
                    else if (int.Parse(strType) == 106)
                    {
                        strWhere += " and pi.is_return=1";
                    }
                }

                // Supplier, buyer and single status values go in as MySqlParameters; dates,
                // keywords and fixed ids are built into the text through gFun helpers.
                if (cboPurchaser.SelectedValue != null)
                {
                    String strBuyer = cboPurchaser.SelectedValue.ToString();
                    strWhere = strWhere + " and pi.buyer_id=@buyer_id";
                    lstParams.Add(new MySqlParameter("@buyer_id", strBuyer));
                }


                if (cboPaymentStatus.SelectedValue != null)
                {
                    // Choosing HAD_BEEN_SETTLE also matches SENT rows, the two statuses
                    // status_color paints Green.
                    if (int.Parse(cboPaymentStatus.SelectedValue.ToString()) == (int)gVar.SBStatus.HAD_BEEN_SETTLE)
                    {
                        strWhere = strWhere + " and pi.status_id in (" + ((int)gVar.SBStatus.HAD_BEEN_SETTLE).ToString() + "," + ((int)gVar.SBStatus.SENT).ToString() + ")";
                    }
                    else
                    {
                        strWhere = strWhere + " and pi.status_id=@status_id";
                        lstParams.Add(new MySqlParameter("@status_id", cboPaymentStatus.SelectedValue.ToString()));
                    }

                }
             



                if (strWhere.Length > 0)
                {
                    sql += strWhere;
                }

                // Newest voucher date first, with piid descending breaking ties between vouchers
                // on the same date.
                sql += " order by pi.voucher_date desc, pi.piid desc ";

                // get data 
                mDataTable =  await MySqlUtil.GetDataTableAsync(sql, null, null, lstParams.ToArray());


                // ShowSummary must run before SummaryByCurrency, since it sets
                // mblnHasMultiCurrencyInDS, which SummaryByCurrency checks.
                ShowSummary();
                SummaryByCurrency();                
            }
            catch (Exception uex)
            {
                MessageBox.Show(uex.Message);
            }

        }

        #region internalCalcuation
        /// <summary>
        /// Builds one total line per currency for users who can view cost, and only when the result
        /// holds more than one currency. Amounts stay in each document's own currency; no exchange
        /// rate is applied here.
        /// </summary>
        private void SummaryByCurrency()
        {
            try
            {
                if (!gVar.gUser.CanViewCost())
                {
                    return;
                }

                // Relies on the flag ShowSummary set for the current mDataTable.
                if (!mblnHasMultiCurrencyInDS)
                {
                    return;
                }

                mlstSummaryByCurrency.Clear();

                // Rows are grouped by currency_id in order of first appearance, so the panel lists
                // currencies in the order the query returned them.
                foreach (var voucherGroup in mDataTable.Rows.Cast<DataRow>()
                    .GroupBy(r => r["currency_id"]))
                {
                    string currencyID = voucherGroup.Key.ToString();
                    // Code and symbol are the same on every row of a group, so the first row
                    // supplies them.
                    string strCurrencyCode = voucherGroup.First()["currency_code_new"].ToString();
                    string strCurrencySymbol = voucherGroup.First()["currency_symbol_new"].ToString();
                    // total_amount_new is text from MySQL FORMAT, so group separators are removed
                    // before conversion. Purchases are rows with is_return equal to YesNo.No and
                    // returns those equal to YesNo.Yes; a row matching neither adds to neither
                    // sum.
                    decimal totalPurchaseAmount = voucherGroup.Where(r => Convert.ToInt32(r["is_return"]) == (int)gVar.YesNo.No).Sum(r => Convert.ToDecimal(gFun.RemoveNumberGroupSeparator(r["total_amount_new"].ToString())));
                    decimal totalReturnAmount = voucherGroup.Where(r => Convert.ToInt32(r["is_return"]) == (int)gVar.YesNo.Yes).Sum(r => Convert.ToDecimal(gFun.RemoveNumberGroupSeparator(r["total_amount_new"].ToString())));
                    // The total is the plain sum of both figures, for example 1,000.00 purchased
                    // and 200.00 in returns give 1,200.00 here.
                    decimal totalAmount =totalPurchaseAmount+totalReturnAmount;

                    mlstSummaryByCurrency.Add(new PurchaseSummaryModel
                    {
                        CurrencySymbol = strCurrencySymbol,
                        CurrencyCode = strCurrencyCode,
                        TotalPurchaseAmount = gFun.Thousands(totalPurchaseAmount, gVar.SysPara.AmountDP),
                        TotalReturnAmount = gFun.Thousands(totalReturnAmount, gVar.SysPara.AmountDP),
                        TotalAmount = gFun.Thousands(totalAmount, gVar.SysPara.AmountDP),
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
        /// Sums quantity, amount and tax over every row in mDataTable, split into purchases and
        /// returns, and writes them to the summary text blocks. It also decides the display
        /// currency and whether the result mixes currencies, which SummaryByCurrency and the export
        /// depend on. Users who cannot view cost get no totals.
        /// </summary>
        private void ShowSummary()
        {
            int intCount;
            decimal decQty;
            decimal decAmount;
            decimal decExRate;
            decimal decTax = 0;
            decimal decTotalPurchaseQty = 0;
            decimal decTotalPurchaseAmount = 0;
            decimal decTotalReturnQty = 0;
            decimal decTotalReturnAmount = 0;
            decimal decTotalQty;
            decimal decTotalAmount;
            decimal decTotalTax = 0;

            string strCurSymbol;
            string strCurCode;
            bool blnHasMultiCurrency = false;

            try
            {
                bool blnCanViewCost = gVar.gUser.CanViewCost();
                if (!blnCanViewCost)
                {
                    return;
                }

                // In multi-currency mode the currency is worked out from the rows themselves;
                // HasMultiCurrenciesInQuery tells whether they differ.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataTable);
                    blnHasMultiCurrency = moCurrency.HasMultiCurrenciesInQuery;

                    strCurSymbol = moCurrency.CurrencySymbol;
                    strCurCode = moCurrency.CurrencyCode;
                }
                else
                {
                    // Without multi-currency every row is in the primary currency, so there is
                    // nothing to convert.
                    moCurrency = gVar.PrimaryCurrency;
                    strCurSymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    strCurCode = gVar.PrimaryCurrency.CurrencyCode;
                    blnHasMultiCurrency = false;
                }

                // Stored for SummaryByCurrency and btnExport_Click, which run after this method.
                mblnHasMultiCurrencyInDS = blnHasMultiCurrency;

                txtCurrencySymbolSummary1.Text = strCurSymbol;
                txtCurrencySymbolSummary2.Text = strCurSymbol;
                txtCurrencySymbolSummary3.Text = strCurSymbol;
                txtCurrencySymbolSummary6.Text = strCurSymbol;
                txtCurrencyCodeTotal.Text =  strCurCode;
           
                // The loop reads every row of the result, not only the page shown.
                for (intCount = 0; intCount<= mDataTable.Rows.Count - 1;intCount++) 
                {
                    int intType = int.Parse(mDataTable.Rows[intCount]["is_return"].ToString());
                    // Quantity, amount and tax columns are FORMAT text with group separators, so
                    // these are stripped before decimal.Parse; "1,234.50" becomes "1234.50".
                    decQty = decimal.Parse(gFun.RemoveNumberGroupSeparator(mDataTable.Rows[intCount]["total_qty_new"].ToString()));
                    decAmount = decimal.Parse(gFun.RemoveNumberGroupSeparator(mDataTable.Rows[intCount]["total_amount_new"].ToString()));
                    // ex_rate is the raw column from pi.*, not the formatted ex_rate_new text.
                    decExRate = decimal.Parse(mDataTable.Rows[intCount]["ex_rate"].ToString());

                    if (gVar.SysPara.EnabledPurchaseTax)
                    {
                        decTax =decimal.Parse(gFun.RemoveNumberGroupSeparator(mDataTable.Rows[intCount]["tax_new"].ToString())); 
                    }
                
                    // With mixed currencies each amount and tax is multiplied by the row's rate
                    // before adding, so rows add up on one scale; 100.00 at a rate of 7.2 adds
                    // 720.00.
                    if (blnHasMultiCurrency)
                    {
                        decAmount = decAmount * decExRate;

                        if (gVar.SysPara.EnabledPurchaseTax)
                        {
                            decTax = decTax * decExRate;
                        }
                    }

                    // is_return 1 counts as a return; any other value counts as a purchase.
                    if (intType == 1)
                    {
                        decTotalReturnQty += decQty;
                        decTotalReturnAmount += decAmount;                       
                    }
                    else
                    {
                        decTotalPurchaseQty += decQty;
                        decTotalPurchaseAmount += decAmount;                       
                    }

                    if (gVar.SysPara.EnabledPurchaseTax)
                    {
                        decTotalTax += decTax;
                    }
                }

                // Total quantity is purchases plus returns, added as stored; for example 50 and 5
                // give 55.
                txtTotalPurchaseQty.Text =gFun.Thousands(decTotalPurchaseQty, gVar.SysPara.QtyDP);
                txtTotalReturnQty.Text = gFun.Thousands(decTotalReturnQty, gVar.SysPara.QtyDP);
                decTotalQty = decTotalPurchaseQty + decTotalReturnQty;
                txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP);

                if (blnCanViewCost)
                {
                    txtTotalPurchaseAmount.Text = gFun.Thousands(decTotalPurchaseAmount, gVar.SysPara.AmountDP);
                    txtTotalReturnAmount.Text = gFun.Thousands(decTotalReturnAmount, gVar.SysPara.AmountDP);
                    decTotalAmount = decTotalPurchaseAmount + decTotalReturnAmount;
                    txtTotalAmount.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);

                    if (gVar.SysPara.EnabledPurchaseTax)
                    {
                        txtTotalTax.Text = gFun.Thousands(decTotalTax, gVar.SysPara.AmountDP);
                    }
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Empties the keyword boxes and both dates; supplier, purchaser, document type and payment
        /// status keep their values, and no search runs until the user starts one.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtKeywords.Text = "";
                txtGoodsKeywords.Text = "";
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Numbers rows across the whole result rather than within the page: the third row (index
        /// 2) of page 3 at 10 rows per page shows 2 + 1 + 20 = 23.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage-1) * mintPageSize;
        }

        /// <summary>
        /// The image's Tag holds the piid. The voucher opens view-only, in a return tab when
        /// is_return is 1 and in a warehouse receipt tab otherwise.
        /// </summary>
        private async void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int intVoucherTypeID = -1;
            try
            {
                string strPIID = (sender as System.Windows.Controls.Image).Tag.ToString();
  
                // Reads the database rather than the grid row so the tab type follows the stored
                // voucher.
                if (await MySqlUtil.ExistsAsync("select * from pi where piid=@piid and is_return=1 ", null, null, new MySqlParameter("@piid", strPIID)))
                {
                    intVoucherTypeID = (int)MsgId.PurchaseReturn;
                }
                else
                {
                    intVoucherTypeID = (int)MsgId.WarehouseReceipt;
                }

                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, intVoucherTypeID, (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, strPIID);
            }


            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Opens a voucher in edit or view-only mode, choosing the return or receipt tab from
        /// is_return as imgView does. It is async void and callers do not await it, so its own
        /// catch and finally handle errors and restore the cursor and grid.
        /// </summary>
        private async void ShowPI(object sender, MouseButtonEventArgs e, string strPIID, bool blnIsEdit)
        {
            int intVoucherTypeID = -1;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Disabling the grid while the lookup runs keeps further clicks or double-clicks
                // from opening the voucher again; finally turns it back on.
                grd.IsEnabled = false;

                if (await MySqlUtil.ExistsAsync("select * from pi where piid=@piid and is_return=1 ", null, null, new MySqlParameter("@piid", strPIID)))
                {
                    intVoucherTypeID = (int)MsgId.PurchaseReturn;
                }
                else
                {
                    intVoucherTypeID = (int)MsgId.WarehouseReceipt;
                }

                MainWindow mb = (MainWindow)Window.GetWindow(this);
                // blnIsEdit comes from the caller: true from the edit icon, and from the
                // double-click only when HasRightModifyVoucher allows it.
                if (blnIsEdit)
                {
                    mb.OpenTab(sender, e, intVoucherTypeID, (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, strPIID);
                }
                else
                {
                    mb.OpenTab(sender, e, intVoucherTypeID, (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY, strPIID);
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally 
            {
                grd.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
          
        }

        /// <summary>
        /// Opens the voucher from the row's edit icon in edit mode, with the piid taken from the
        /// image Tag.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strPIID = (sender as System.Windows.Controls.Image).Tag.ToString();
                ShowPI(sender, e, strPIID, true);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Removes the first row of mDataTable whose piid matches and stops; a missing piid leaves
        /// the table unchanged.
        /// </summary>
        private void RemoveData(string strPIID)
        {
            int intRow = 0;
            try
            {
                for (intRow = 0; intRow < mDataTable.Rows.Count; intRow++)
                {
                    if (mDataTable.Rows[intRow]["piid"].ToString().Equals(strPIID))
                    {
                        mDataTable.Rows.RemoveAt(intRow);
                        // Stops right after RemoveAt, since removing shifts the later rows down by
                        // one index.
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the voucher's number, order link, return flag and date, asks for confirmation,
        /// deletes through DeleteClass.DeletePI and then refreshes the list and flags other screens
        /// to reload their data.
        /// </summary>
        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stays Purchase when no row is found for the piid; the confirmation is then shown
            // with no voucher number.
            int intVoucherTypeID = (int)gVar.VoucherType.Purchase;
            string strVoucherNo = null;
            string strPOID = null;
            string strVoucherDate = null;
            string sql;

            try 
            {

                string strPIID = (sender as System.Windows.Controls.Image).Tag.ToString();
                // The date is read in a fixed format string for DeletePI.
                sql = "select voucher_no,poid,is_return,DATE_FORMAT(voucher_date, '%Y-%m-%d %H:%i:%s') as voucher_date_new  from pi where piid=@piid";


                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                using (var cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@piid", strPIID);
                    using (var dr =await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            // In case deleted data is return
                            if (int.Parse(dr["is_return"].ToString()) == 1)
                            {
                                intVoucherTypeID = (int)gVar.VoucherType.PurchaseReturn;
                            }
                            else
                            {
                                intVoucherTypeID = (int)gVar.VoucherType.Purchase;
                            }

                            strVoucherDate = dr["voucher_date_new"].ToString();
                            strVoucherNo = dr["voucher_no"].ToString();
                            // A null poid leaves strPOID null, which later skips the order refresh
                            // flag.
                            if (dr["poid"] != System.DBNull.Value)
                                strPOID = dr["poid"].ToString();
                        }
                    }
                }


                // Only an explicit Yes deletes; any other answer leaves the data untouched.
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30219") + "\n" + gFun.ReadTextFromLanguage("10405") + strVoucherNo, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Nothing below runs, including the list refresh, when DeletePI reports
                    // failure.
                    if (await DeleteClass.DeletePI(strPIID, strVoucherDate, intVoucherTypeID, strPOID))
                    {
                        gVar.NeedRefreshGoods_Goods = true;
                        // Order lists are flagged only when the receipt was linked to an order id
                        // other than -1.
                        if (strPOID != null && int.Parse(strPOID) != -1)
                        {
                            gVar.NeedRefreshPOQuery = true;
                        }

     
                        // The local row is removed, then the whole list is requeried, so totals
                        // and paging match the database after the delete.
                        RemoveData(strPIID);
                        await RefreshGrid();
                        gVar.NeedRefreshData_SupplierDue = true;
                        gVar.NeedRefreshStatement_SupplierStatement = true;
                        gVar.NeedRefreshRunningAccount = true;
                        gVar.NeedRefreshGoods_Goods = true;
                        gVar.NeedRefresh_InventoryReport = true;
                        gVar.NeedRefresh_InventoryDetail = true;
                        gVar.NeedRefresh_BatchNoList = true;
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
        /// Page changes only redisplay mDataTable; no query runs.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Jumps to the page count ShowCurPage last computed.
        /// </summary>
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Moves back only from page 2 or later; the else branch puts a page number below 1 back to
        /// 1 without redisplaying.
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
        /// At or past the last page it clamps to the last page and does not redraw.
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
        /// Runs a fresh search with the current filters; the Enter key in the supplier combo and
        /// keyword box also arrive here through the raised Click.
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

        private void imgShip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// Enter in the keyword box runs the same search as the button.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        /// <summary>
        /// Clears the keyword and date filters only; the grid keeps showing the last result.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }

        /// <summary>
        /// Opens an empty warehouse receipt tab in add mode.
        /// </summary>
        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, (int)MsgId.WarehouseReceipt, (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Decides whether the user may edit a voucher. Admins always may; others need PiEdit, and
        /// without EditOtherVoucher they may edit only vouchers they created. Lookup or parse
        /// errors show a message and return false.
        /// </summary>
        private async Task<bool> HasRightModifyVoucher(string strId, Boolean blnShowMsg = true)
        {
            bool blnHasRight = false;

            try
            {
                // Admins are allowed without checking PiEdit or the creator.
                if (gVar.gUser.IsAdmin == 1)
                {
                    blnHasRight = true;
                }
                else
                {
                    // Without PiEdit the answer is false and no message is shown.
                    if (gVar.gUser.PiEdit == 1)
                    {
                        if (gVar.gUser.EditOtherVoucher == 1)
                        {
                            blnHasRight = true;
                        }
                        else
                        {
                            int userID = gVar.gUser.UserID;
                            // Reads the voucher's creator from the database; a value that does not
                            // parse as an integer throws into the catch below.
                            int targetPersonID = int.Parse(await MySqlUtil.GetSingleValueAsync("select created_by from pi where piid=@piid", null, null, new MySqlParameter("@piid", strId)));

                            if (userID != targetPersonID)
                            {
                                // The message is optional so the double-click can silently fall
                                // back to view-only.
                                if (blnShowMsg)  MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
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
        /// Opens the selected voucher, in edit mode when the user has the right and view-only
        /// otherwise, without a message when the right is missing.
        /// </summary>
        private async void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            bool blnCanEdit = false;
            try
            {
                // The row clicked must first be selected; a double-click with no selection does
                // nothing.
                if (mstrPIID == null)
                {
                    return;
                }

                blnCanEdit = await HasRightModifyVoucher(mstrPIID, false);
                ShowPI(sender, e, mstrPIID, blnCanEdit);                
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
        /// Keeps mstrPIID in step with the grid selection and closes the shared tooltip on every
        /// change.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView dr = (DataRowView)grd.SelectedItem;
                    mstrPIID = dr.Row["piid"].ToString();
                }
                else
                {
                    mstrPIID = null;
                }

            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Exports every row of the last search, not only the current page, together with the
        /// summary figures currently on screen and the per-currency list; with no rows it shows a
        /// message and stops.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDateFrom = null;
            string strDateTo = null;

            try
            {
                // Export needs a loaded, non-empty result.
                if (mDataTable == null || mDataTable.Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));

                    return;
                }

                if (dateVoucherFrom.SelectedDate.HasValue)
                {
                    strDateFrom = gFun.FormatDate(dateVoucherFrom.SelectedDate.Value);
                }

                if (dateVoucherTo.SelectedDate.HasValue)
                {
                    strDateTo = gFun.FormatDate(dateVoucherTo.SelectedDate.Value);
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;


               // Dates go as text, or null when unset, so the export can show the period searched;
               // the totals come from the summary text blocks, so they are whatever ShowSummary
               // last wrote.
               ExcelHelper.ExportRiList(this, mDataTable, moCurrency, strDateFrom, strDateTo
                    , txtTotalQty.Text
                    , txtTotalPurchaseQty.Text
                    , txtTotalReturnQty.Text
                    , txtTotalTax.Text
                    , txtTotalAmount.Text
                    , mblnHasMultiCurrencyInDS
                    , mlstSummaryByCurrency);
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
        /// Opens the supplier drop-down as soon as the user types, so the filtered matches are
        /// visible.
        /// </summary>
        private void cboSupplier_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!(sender as ComboBox).IsDropDownOpen)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Compares each voucher's total_amount_after_discount with the sum of taxed_amount times
        /// ex_rate of its stock_io rows, and lists the voucher numbers where the two differ. Only
        /// vouchers that have stock_io rows are compared.
        /// </summary>
        private async void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            string strUnmatch = "";
            string strWhere;


            try
            {

                string sql  = "select distinct piid,voucher_no,total_amount_after_discount as total from pi";              
                // The same owner and date condition is used for both queries, so owner_id and
                // voucher_date are also read from stock_io.
                strWhere = " where owner_id=" + gVar.gstrOwnerID;

                if (dateVoucherFrom.SelectedDate.HasValue)
                {
                    strWhere = strWhere + " and voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherFrom.SelectedDate.Value, false, false));
                }

                if (dateVoucherTo.SelectedDate.HasValue)
                {
                    strWhere = strWhere + " and voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherTo.SelectedDate.Value, true, false));
                }

                sql += strWhere;

                // The document type filter is added only to the pi query; the stock_io query
                // instead limits voucher_type_id to purchases and purchase returns.
                if (cboDocType.SelectedValue != null)
                {
                    string strType = cboDocType.SelectedValue.ToString();
                    if (int.Parse(strType) == 105)
                    {
                        sql += " and pi.is_return=0";
                    }
                    else if (int.Parse(strType) == 106)
                    {
                        sql += " and pi.is_return=1";
                    }

                }

                DataTable dtPI = await MySqlUtil.GetDataTableAsync(sql);


                // Amounts are grouped per voucher_id so each voucher gets one stock_io total to
                // compare.
                sql = "select distinct voucher_id as piid,sum(taxed_amount* ex_rate) as total" +
                    " from stock_io " + strWhere  + " and voucher_type_id in (" + ((int)gVar.VoucherType.Purchase).ToString() + "," + ((int)gVar.VoucherType.PurchaseReturn).ToString() + ") group by voucher_id " +
                    "  order by voucher_id";

                DataTable dtStockIO = await MySqlUtil.GetDataTableAsync(sql);



                // Each pi row is matched to its stock_io total by a linear scan of dtStockIO.
                for (int intPI = 0; intPI < dtPI.Rows.Count; intPI++)
                {
                    int intCurPIID = int.Parse(dtPI.Rows[intPI]["piid"].ToString());
                    decimal decTotal = decimal.Parse(dtPI.Rows[intPI]["total"].ToString());
                    for (int intIO = 0; intIO < dtStockIO.Rows.Count; intIO++)
                    {
                        if (intCurPIID == int.Parse(dtStockIO.Rows[intIO]["piid"].ToString()))
                        {
                            if (decTotal != decimal.Parse(dtStockIO.Rows[intIO]["total"].ToString()))
                            {
                                if (strUnmatch.Length > 0)
                                {
                                    strUnmatch += ",";
                                }
                                strUnmatch += dtPI.Rows[intPI]["voucher_no"].ToString().ToString();
                            }
                            // Stops at the first stock_io row with the same id, since the grouped
                            // query returns one row per voucher.
                            break;
                        }
                    }
                }


                // Voucher numbers are joined with commas; an empty list means every compared
                // voucher matched.
                if (strUnmatch.Length > 0)
                {
                    MessageBox.Show("The following trancation number is not accurate:" + strUnmatch + "\nplease go to edit page,click Save button again to fix it");
                }
                else
                {
                    MessageBox.Show("All it's accurate");
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }






        #region pageing
        /// <summary>
        /// Changing the page size saves it for this user and redisplays from page one without
        /// querying again.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Returns while mDataTable is still null, for example when InitCtrls fills the combo
            // before the first query.
            if (mDataTable == null)
            {
                return;
            }

            mintCurPage = 1;
            if (cboPageSize.SelectedValue != null)
            {
                // Saved under the same ini key InitCtrls reads, so the next open starts with this
                // size.
                sysFun.WriteIniByMsgIDAndUser(MsgId.PurchaseReceiptList, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }
            ShowCurPage(mintCurPage);
        }
        /// <summary>
        /// Shows one page of mDataTable. It works out the page count, clamps the requested page
        /// into range, sets the navigation buttons, copies that page's rows into a new table, fills
        /// in per-row rights and system-format dates, and binds the grid to it.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {

            try
            {

                int intStart;
                int intEnd;
                int intPageSize;

                // Falls back to 10 rows when no page size is selected.
                if (cboPageSize.SelectedValue == null)
                {
                    intPageSize = 10;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }

                // Stored for grd_LoadingRow so row numbers follow the size actually used.
                mintPageSize = intPageSize;

                int intTotalRows = mDataTable.Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intTotalRows);

                // Page count is rounded up: 23 rows at 10 per page give 23 / 10 = 2 with remainder
                // 3, so 3 pages.
                mintTotalPage = intTotalRows / intPageSize;
                if ((intTotalRows % intPageSize) > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }

                // An empty result still counts as one page, so the label reads "1 / 1".
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                // The clamped value is used only inside this method; mintCurPage keeps what the
                // caller set.
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }

                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // With one page all navigation is hidden; on the first page only next and last
                // show, on a middle page all four, and on the last page only first and previous.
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
                else if ((intCurPage > 1) && (intCurPage < mintTotalPage))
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

                int i;
                DataTable dtTemp = new DataTable();
                // Clone copies only the columns; ImportRow then copies this page's rows, so the
                // changes below do not touch mDataTable.
                dtTemp = mDataTable.Clone();

                intStart = intPageSize * (intCurPage - 1);
                if (intStart < 0)
                {
                    intStart = 0;
                }

                // The end index is clamped to the last row: page 3 of 23 rows at 10 per page runs
                // from 20 to 29, clamped to 22. With no rows it becomes -1 and the copy loop does
                // nothing.
                intEnd = intStart + intPageSize - 1;
                if (intEnd > intTotalRows - 1)
                {
                    intEnd = intTotalRows - 1;
                }

                for (i = intStart; i <= intEnd; i++)
                {
                    dtTemp.ImportRow(mDataTable.Rows[i]);
                }

                // Rights are worked out per row because they depend on who created each voucher;
                // they fill the placeholder columns the query set to 0.
                for (i = 0; i < dtTemp.Rows.Count; i++)
                {
                    int blnHasRightEdit = 0;
                    int blnHasRightDelete = 0;

                    int intCreatedPerson = int.Parse(dtTemp.Rows[i]["created_by"].ToString());

                  
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        blnHasRightEdit = 1;
                        blnHasRightDelete = 1;

                    }
                    else
                    {
                        // On their own vouchers users need PiEdit to edit and PiDelete to delete.
                        if (intCreatedPerson == gVar.gUser.UserID)
                        {
                            if (gVar.gUser.PiEdit == 1)
                            {
                                blnHasRightEdit = 1;
                            }

                            if (gVar.gUser.PiDelete == 1)
                            {
                                blnHasRightDelete = 1;
                            }
                        }
                        else
                        {
                            // On other users' vouchers EditOtherVoucher is needed as well, and it
                            // still requires PiEdit or PiDelete for each right.
                            if (gVar.gUser.EditOtherVoucher == 1)
                            {
                                if (gVar.gUser.PiEdit == 1)
                                {
                                    blnHasRightEdit = 1;
                                }

                                if (gVar.gUser.PiDelete == 1)
                                {
                                    blnHasRightDelete = 1;
                                }
                            }
                        }
                    }
                    dtTemp.Rows[i]["has_right_edit"] = blnHasRightEdit;
                    dtTemp.Rows[i]["has_right_delete"] = blnHasRightDelete;
                    // The query returned dates in one fixed format; here they are rewritten in the
                    // system's date and date-time formats.
                    dtTemp.Rows[i]["voucher_date_new"] = gFun.FoarmatDateWithSysFormat(dtTemp.Rows[i]["voucher_date_new"].ToString());
                    dtTemp.Rows[i]["created_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(dtTemp.Rows[i]["created_datetime_new"].ToString());
                    dtTemp.Rows[i]["modified_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(dtTemp.Rows[i]["modified_datetime_new"].ToString());


                }

                // The grid binds to this page's table view, so grid rows are copies and edits
                // through them do not reach mDataTable.
                grd.ItemsSource = dtTemp.DefaultView;
                dtTemp.Dispose();

            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion
    }
}
