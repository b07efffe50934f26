/*
 * Runs a gross profit report: the filter controls build a MySQL query, and its result is kept in
 * mDataTable. CalTotal then rewrites that table in place, filling per-document revenue, cost and
 * profit in both the document currency and the primary currency, blanking repeated document
 * columns in detail mode and summing the totals shown in the summary panel. ShowCurPage slices the
 * table into pages for the grid, and the navigation buttons move between those pages. InitAsync
 * must run first, because it sets the progress delegate, the page size and the saved options.
 * RefreshGrid then recalculates costs through CostClass before each load. Filter choices are
 * persisted per user with WriteIniByMsgIDAndUser.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using MaterialDesignThemes.Wpf;
using seltalor.Util;
using seltalor;
using MySqlConnector;

namespace seltalor.Finance
{
    /// <summary>
    /// GrossProfit.xaml 的互動邏輯
    /// </summary>
    public partial class GrossProfit : UserControl
    {
        /// <summary>
        /// Has the same shape as DependencyObject.SetValue, so progressBar.SetValue can be passed
        /// to Dispatcher.Invoke as this delegate.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        /// <summary>
        /// Static, so it is shared by every instance; each InitCtrls call overwrites it with that
        /// instance's progressBar. ShowProgressBar needs it assigned first.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;

        /// <summary>
        /// Set by grd_SelectionChanged and reset to null when nothing is selected;
        /// grd_MouseDoubleClick opens the detail window for this id.
        /// </summary>
        private string mstrSbid;  //for item row in datagrid highlight
        /// <summary>
        /// Customer list bound to cboCustomer. LoadCustomers copies it from the global collection,
        /// and the combo box search helpers read it.
        /// </summary>
        private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();
        /// <summary>
        /// Holds the full query result, all rows for all pages. CalTotal fills its placeholder
        /// columns, ShowCurPage pages it, and the export and ShowDetailWindow read it.
        /// </summary>
        private DataTable mDataTable;
        /// <summary>
        /// Recomputed by every ShowCurPage call and never below 1; the Last and Next buttons rely
        /// on it.
        /// </summary>
        private int mintTotalPage;


        /// <summary>
        /// Stays true until the first UserControl_Loaded finishes. While true it blocks
        /// cboPageSize_SelectionChanged during setup, and it decides whether Loaded only focuses
        /// Search or re-runs the search.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        private int mintCurPage = 1;
        private int mintPageSize = 10;
        /// <summary>
        /// Filled by CalTotal from the loaded rows, only when multi-currency sales is enabled.
        /// </summary>
        private CurrencyClass moCurrency = new CurrencyClass();
        /// <summary>
        /// Detail flag used by the last load. It is passed to the export so the file matches the
        /// loaded columns even if the checkbox was changed later.
        /// </summary>
        private bool mblnShowDetail = false;

        /// <summary>
        /// Positions in grd.Columns that must match the XAML column order. SetGrdVisible treats
        /// everything from INDEX_ITEM_CODE to INDEX_REMARK as the item-detail block.
        /// </summary>
        private const int INDEX_CURRENCY = 8;
        private const int INDEX_EX_RATE = 9;
        private const int INDEX_SUBTOTAL = 10;
        private const int INDEX_ADJUSTMENT = 11;
        private const int INDEX_TAX = 16;
        private const int INDEX_SHIPPING = 17;
        private const int INDEX_ITEM_CODE = 23;
        private const int INDEX_BARCODE = 24;
        private const int INDEX_BRAND = 25;
        private const int INDEX_MODEL = 27;
        private const int INDEX_SPEC = 28;
        private const int INDEX_UDF1 = 29;
        private const int INDEX_BATCH_NO = 35;
        private const int INDEX_REMARK = 44;


        public GrossProfit()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Order matters: InitCtrls loads options, then Permission hides columns and panels by
        /// system settings, and the grid stays hidden until the first search. Any exception is
        /// shown as a message rather than thrown to the caller.
        /// </summary>
        public async Task InitAsync()
        {
            try
            {
                await InitCtrls();
                Permission();
                SetVisible(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Passes true for both arguments, so the wait cursor is shown and the customer list is
        /// reloaded from the database.
        /// </summary>
        private async void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            await this.LoadCustomers(true, true);
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the grid and summary keep their layout space while
        /// a search runs.
        /// </summary>
        private void SetVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    this.grd.Visibility = Visibility.Visible;
                    this.spSummarry.Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Visibility = Visibility.Hidden;
                    this.spSummarry.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// First sets every column in the item-detail range as a block. Then, in detail mode, the
        /// helpers and the batch setting re-decide particular columns inside that range. Running
        /// the loop after them would undo those choices.
        /// </summary>
        private void SetGrdVisible(bool blnShowDetail)
        {
            try
            {
                int i;
                for (i = INDEX_ITEM_CODE; i <= INDEX_REMARK; i++)
                {
                    if (blnShowDetail)
                    {
                        grd.Columns[i].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[i].Visibility = Visibility.Collapsed;
                    }
                }
                if (blnShowDetail)
                {
                    // Runs after the loop so the item-base settings can collapse barcode, brand,
                    // model or spec columns that the loop just made visible.
                    sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);
                    if (gVar.SysPara.EnabledBatchNo)
                    {
                        grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                    }

                    // Lets the helper set the visibility of the user-defined columns starting at
                    // INDEX_UDF1.
                    sysFun.InitGridUdf(grd, INDEX_UDF1);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows or collapses the exchange-rate, adjustment, tax and shipping grid columns from
        /// system settings. It does the same for the matching summary panels, so a hidden column
        /// never leaves a visible total.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledAdjustment)
                {
                    grd.Columns[INDEX_ADJUSTMENT].Visibility = Visibility.Visible;
                    spTotalAdjustment.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_ADJUSTMENT].Visibility = Visibility.Collapsed;
                    spTotalAdjustment.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledSalesTax)
                {
                    grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;
                    spTotalTax.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_TAX].Visibility = Visibility.Collapsed;
                    spTotalTax.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledShippingInSales)
                {
                    grd.Columns[INDEX_SHIPPING].Visibility = Visibility.Visible;
                    spTotalShipping.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_SHIPPING].Visibility = Visibility.Collapsed;
                    spTotalShipping.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the salesperson list and the saved options (detail, sort, page size), wires the
        /// progress delegate, and sets the default date range and document-number hint.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {

                // Queries the database only when the flag is not already set, so a pending reload
                // request is never cleared here.
                if (!gVar.NeedReloadCustomerComboBox)
                    gVar.NeedReloadCustomerComboBox = await sysFun.NeedReloadCS(true);

                await LoadSalesperson();

                // The saved value counts only when it parses to exactly 1. The default "-1" gives
                // "0" and an unchecked box, and a non-numeric value throws into the catch.
                string strShowDetail = int.Parse(sysFun.ReadIniByMsgIDAndUser(281, "SHOW_ITEM_DETAIL", "-1")) == 1 ? "1" : "0";
                if (int.Parse(strShowDetail) == 1)
                    chkShowDetail.IsChecked = true;
                else
                    chkShowDetail.IsChecked = false;

                // Must come before ShowProgressBar below, which invokes this delegate.
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                progressBar.Visibility = Visibility.Hidden;
                ShowProgressBar(0);

                // AddDays(1 - Day) steps back to the first day of the current month. On the 17th,
                // for example, it adds -16. The time of day is kept.
                dateFrom.SelectedDate = DateTime.Now.AddMonths(0).AddDays(1 - DateTime.Now.Day);
                dateTo.SelectedDate = DateTime.Now;

                // Clears any earlier binding so no stale rows show before the first search.
                grd.ItemsSource = null;

                // The saved sort defaults to "1", which LoadDataFromDB treats as newest first.
                sysFun.LoadSort(cboSort, int.Parse(sysFun.ReadIniByMsgIDAndUser(281, "SORT", "1")));

                string strLanguageID;
                if (gVar.gblnIsInstalledInternationalSW) //有update過子系統含有國際化
                    strLanguageID = "11200"; //P.O No
                else
                    strLanguageID = "10787"; //Doc. No

                // The hint text comes from the language table entry chosen just above.
                HintAssist.SetHint(txtDocNo, gFun.ReadTextFromLanguage(strLanguageID));

                // mintPageSize is read back here because cboPageSize_SelectionChanged is
                // suppressed during first loading. The saved size defaults to "200".
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(281, "PAGE_SIZE", "200"), 500);
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Passes the refresh flag to the loader, then clears it, so later opens reuse the already
        /// loaded list.
        /// </summary>
        private async Task LoadSalesperson()
        {
            try
            {
                await sysFun.cboLoadSalespersons(-1, cboSales, -1, gVar.NeedRefreshSalespersonGrossProfit);
                if (gVar.NeedRefreshSalespersonGrossProfit)
                    gVar.NeedRefreshSalespersonGrossProfit = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Looks up the document's number, date and customer in mDataTable and opens its
        /// GrossProfitDetails window. An already open window for the same id is reused.
        /// </summary>
        private async void ShowDetailWindow(string strSbid)
        {
            try
            {
                int i;
                string strDocNo=null, strDocDate=null, strCSCode=null, strCSName=null;
                int intPageSize, intCalEnd,intCalBegin;
                bool blnCreated;
                // Start index of the current page. With page size 10 on page 3 it is 20, and the
                // end is 29, clamped to the last row. With 23 rows the end becomes 22.
                intPageSize = mintPageSize * (mintCurPage - 1);

                if (intPageSize < 0) intPageSize = 0;

                intCalEnd = intPageSize + mintPageSize - 1;
                if (intCalEnd > mDataTable.Rows.Count - 1) intCalEnd = mDataTable.Rows.Count - 1;
                intCalBegin = intPageSize;



                // Only rows of the current page are searched, the same rows the grid shows.
                for (i = intCalBegin; i <= intCalEnd; i++)
                {
                    if (strSbid.Equals(mDataTable.Rows[i]["sbid"].ToString()))
                    {

                        strDocNo = mDataTable.Rows[i]["doc_no"].ToString();
                        strDocDate = mDataTable.Rows[i]["voucher_date_new"].ToString();                        
                        strCSCode = mDataTable.Rows[i]["cs_code"].ToString();
                        strCSName = mDataTable.Rows[i]["customer_name"].ToString();
                        break;
                    }
                }
                // No matching row means nothing to open.
                if (strDocNo == null)
                    return;
                GrossProfitDetails oWindow = null;
                blnCreated = true;
                // A window for another document is not reused: blnCreated stays true unless the
                // ids match, and a new window is created below.
                foreach (Window w in Application.Current.Windows)
                {
                    if (w is GrossProfitDetails)
                    {
                        oWindow = (GrossProfitDetails)w;
                        if (strSbid.Equals(oWindow.GetSBID()))
                        {
                            blnCreated = false;
                            break;
                        }
                    }
                }
                // Only a new window needs InitAsync. An existing one keeps its loaded content and
                // is only shown and activated.
                if (blnCreated)
                {
                    oWindow = new GrossProfitDetails();
                    await oWindow.InitAsync(strSbid, strDocNo, strDocDate, strCSCode, strCSName);
                }
                oWindow.Show();
                oWindow.Activate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// The view icon's Tag carries the row's sbid. CalTotal sets is_visible_view_icon to 0 on
        /// repeated rows of the same document.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strSbid = ((System.Windows.Controls.Image)sender).Tag.ToString();
                if (strSbid != null && strSbid.Length > 0)
                    ShowDetailWindow(strSbid);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Changing the size goes back to page 1, because the old page number may not exist at the
        /// new size. A null selection falls back to 10 and is not saved.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mblnIsFirstTimeLoading)
            {
                mintCurPage = 1;

                if (cboPageSize.SelectedValue == null)
                    mintPageSize = 10;
                else
                {
                    mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                    sysFun.WriteIniByMsgIDAndUser(281, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                }

                ShowCurPage(mintCurPage);
            }
        }

        /// <summary>
        /// The page number is clamped again inside ShowCurPage.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {            
            // mintTotalPage comes from the last ShowCurPage call.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// At page 1 nothing is redrawn. The else branch only corrects a value below 1.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage--;
                ShowCurPage(mintCurPage);
            }
            else
            {
                if (mintCurPage < 1) mintCurPage = 1;
            }
        }

        /// <summary>
        /// At or past the last page it only clamps the counter, without redrawing.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage < mintTotalPage)
            {
                mintCurPage++;
                ShowCurPage(mintCurPage);
            }
            else
            {
                mintCurPage = mintTotalPage;
            }
        }

        /// <summary>
        /// Flow: lock the Search button, hide the results, show progress, recalculate costs, load,
        /// show page 1. The results become visible again only on full success. If the cost step
        /// returns false, the grid stays hidden while the button and cursor are restored.
        /// </summary>
        public async Task RefreshGrid()
        {
            
            bool success = false;
            try
            {
                
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                SetVisible(false);
                SetProgressBarVisible(true);

                // Costs are recalculated before the query, so the sales_cost_pri subquery reads
                // the updated average unit costs.
                if (!await CostClass.CaculateAllCost(281, this, false, null, null, null))
                    return;

                // A new search always starts from the first page.
                mintCurPage = 1;
                await LoadDataFromDB();
                ShowCurPage(mintCurPage);

                ShowProgressBar(100);

                // Clears the flag that makes UserControl_Loaded re-run the search.
                gVar.NeedRefreshGrossProfit = false;

                success = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {

                // Progress is collapsed only on success. After a failure or an early return it
                // stays visible.
                if (success)
                {
                    SetVisible(true);
                    progressBar.Visibility = Visibility.Collapsed;
                }

                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                await RefreshGrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Exports the loaded table together with the summary texts shown on screen. A date left
        /// unselected is passed as an empty string.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDateFrom = "";
            string strDateTo = "";
                       
            try
            {
                // Also covers the case where no search has run yet and mDataTable is null.
                if (mDataTable == null || mDataTable.Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10638"));  //沒有檔案可以輸出
                    return;
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                if (dateFrom.SelectedDate != null)  //有選日期才篩選
                    strDateFrom = dateFrom.SelectedDate.Value.ToShortDateString();
                if (dateTo.SelectedDate != null)  //有選日期才篩選
                    strDateTo = dateTo.SelectedDate.Value.ToShortDateString();


                // The progress bar is collapsed only when the export returns true.
                if (ExcelHelper.ExportGrossProfit(this, mDataTable, txtTotalDocs.Text, txtTotalRecords.Text, strDateFrom, strDateTo, txtTotalSalesRevenue.Text, txtTotalCost.Text, txtTotalGrossProfit.Text, txtGrossProfitRate.Text, txtTotalTax.Text, txtTotalShipping.Text, txtTotalOtherFees.Text, txtTotalAmountAfterDisc.Text, txtTotalPaid.Text, mblnShowDetail))
                    progressBar.Visibility = Visibility.Collapsed;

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

        #region Event handler function

        /// <summary>
        /// Casts the hosting window to MainWindow, so this throws if the control is placed in any
        /// other window.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int msgId)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.OpenTab(sender, e, msgId);
        }

        #endregion

        /// <summary>
        /// Background priority lets the UI process pending work before the value is applied. Other
        /// code, such as CostClass, which gets this control, can call it to report progress.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background, RangeBase.ValueProperty, dblProgress);            
        }

        /// <summary>
        /// Showing the bar also resets it to 0, so each run starts empty.
        /// </summary>
        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible)
            {
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);
            }
            else
            {
                progressBar.Visibility = Visibility.Collapsed;
            }
        }

        #region View invoice detail

        /// <summary>
        /// Builds one SQL string from the filters and loads it into mDataTable. In detail mode the
        /// query returns one row per stock line, otherwise one row per document. An invalid date
        /// range returns early and leaves the previous table in place.
        /// </summary>
        private async Task LoadDataFromDB(bool blnShowMsg = true)
        {
            string strSQL="";
            string strWhere="";  //查詢條件
            string strDocNo;
            
            bool blnShowDetail = false;
            try
            {
                // Only checked when both dates are set; a missing bound just drops that filter
                // further down.
                if (dateFrom.SelectedDate != null && dateTo.SelectedDate != null)
                {
                    if (dateFrom.SelectedDate > dateTo.SelectedDate)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30023")); //(結束日期)比(開始日期)還要早, 請重新輸入
                        return;
                    }
                }

               
               
                if (chkShowDetail.IsChecked == true)
                    blnShowDetail = true;
                else
                    blnShowDetail = false;
                
                // Recorded for export and applied to the columns before the query, so the visible
                // columns match the fields selected below.
                mblnShowDetail = blnShowDetail;
                SetGrdVisible(blnShowDetail);

                // The CAST('' AS CHAR(50)) and similar columns are placeholders: CalTotal writes
                // formatted strings into them, and a DataTable column has to exist to be assigned.
                // revenue_cc is subtotal minus the discount. For example, subtotal 1000, total
                // 1100 and after-discount total 1050 give 950.
                strSQL = "select distinct CAST('' AS CHAR(50)) as sn,1 as is_visible_view_icon,sb.sbid,sb.voucher_date ,DATE_FORMAT(sb.voucher_date,'%Y-%m-%d') as voucher_date_new,customer_supplier.cs_code ,(case when sb.is_return=1 then " + gFun.SngQuote(sysFun.GetVoucherTypeName(4)) + " else " + gFun.SngQuote(sysFun.GetVoucherTypeName(3)) + " end ) as doc_type ,(case when customer_supplier.is_reserved=2 then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10518")) + " when customer_supplier.is_reserved=1 then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10519")) + " else customer_supplier.cs_name end) as customer_name,format(sb.total_qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as total_qty_new ,format(sb.total_amount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_amount_new,format(sb.total_amount_after_discount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_amount_after_disc_new,format(sb.subtotal," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as subtotal_new,format(sb.adjustment," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as adjustment_new,format(sb.subtotal-(sb.total_amount-sb.total_amount_after_discount)," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as revenue_cc, CAST('' AS CHAR(50)) as revenue_pri,format(sb.amount_received," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_paid_new,format(sb.tax," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as tax_new,format(sb.shipping," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as shipping_new,format(sb.other_fees," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as other_fees_new ,employee.fullname as sales_name,user.fullname as created_by_name,sb.currency_id,sb.ex_rate";

                // The number shown as doc_no depends on whether the international subsystem is
                // installed.
                if (gVar.gblnIsInstalledInternationalSW) 
                   strSQL = strSQL + " ,(case when sb.is_return=1 then sb.voucher_no  else sb.invoice_no  end ) as doc_no ";  //客戶

                else
                    strSQL = strSQL + ",sb.voucher_no as doc_no ";

                // With multi-currency, the currency columns come from the joined currency row.
                // Without it, they are literal primary-currency values, so the same column names
                // exist in both cases.
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL = strSQL + ",1 as is_enable_mcurrency";
                    // 0 hides the primary-currency figures for documents already in the primary
                    // currency.
                    strSQL = strSQL + ",if(sb.currency_id=" + gVar.PrimaryCurrency.CurrencyID + ",0,1) as is_visible_pri_currency ";
                    strSQL = strSQL + ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                    // Builds a note of the form "1 X = rate Y" from the document currency code,
                    // the rate formatted to ExchangeRateDP and the primary code. The note is empty
                    // for primary-currency documents.
                    strSQL = strSQL + ",if(sb.currency_id=" + gVar.PrimaryCurrency.CurrencyID + ",'',Concat('1 ',currency.currency_code,' = ', FORMAT(sb.ex_rate, " + gVar.SysPara.ExchangeRateDP + ", "+gFun.GetMySQLLocale()+"),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_note ";
                    // STRCMP is nonzero when code and symbol differ, giving "code symbol".
                    // Otherwise only the code and a space are shown.
                    strSQL = strSQL + ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    strSQL = strSQL + ",0 as is_enable_mcurrency";
                    strSQL = strSQL + ",0 as is_visible_pri_currency ";
                    strSQL = strSQL + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strSQL = strSQL + ",CAST('' AS CHAR(50)) as ex_rate_note ";
                    strSQL = strSQL + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSQL = strSQL + "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                }


                // The primary-currency columns are added in both branches, so the _pri fields
                // always have their labels.
                strSQL = strSQL + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_pri ";
                strSQL = strSQL + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_pri ";
                strSQL = strSQL + "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol_pri ";

                // Per-document cost in the primary currency: each stock line's small-unit quantity
                // is negated and multiplied by its average small-unit cost, rounded, and then
                // summed. A line of -3 at 10 gives 30. A document with no such lines gets NULL,
                // which CalTotal treats as 0.
                strSQL = strSQL + ",format((select sum(round(avg_unit_cost_su*(-qty_small_unit)," + gVar.SysPara.AmountDP + ")) from stock_io  where stock_io.owner_id =" + gVar.gstrOwnerID + " and stock_io.voucher_type_id in (3,4) and  stock_io.voucher_id=sb.sbid group by stock_io.voucher_id)," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ")  as  sales_cost_pri";
                // A placeholder that CalTotal overwrites with the cost converted to the document
                // currency.
                strSQL = strSQL + ",'0' as sales_cost_cc";
                strSQL = strSQL + ",CAST('' AS CHAR(50)) as gross_profit_cc";
                strSQL = strSQL + ",CAST('' AS CHAR(50)) as gross_profit_pri";
                strSQL = strSQL + ",CAST('' AS CHAR(50)) as gross_profit_rate";

                if (blnShowDetail)
                {
                    strSQL = strSQL + ",stock_io.row_id,stock_io.goods_id ,goods.goods_code ,goods.barcode,brand.brand_name ,goods.goods_name ,goods.model ,goods.spec ,goods.udf1 as goods_udf1, goods.udf2 as goods_udf2 ,goods.udf3 as goods_udf3, goods.udf4 as goods_udf4 ,goods.udf5 as goods_udf5 ,stock_io.remark";
                    // The unit cost is per small unit. Lines in the larger unit multiply it by
                    // unit_conversion_rate, so a cost of 2 with rate 12 shows 24.
                    strSQL = strSQL + " ,unit.unit_name,warehouse.warehouse_name ,format(-stock_io.qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as qty_new ,format(stock_io.price_after_discount," + gVar.SysPara.PriceDP + "," + gFun.GetMySQLLocale() + ") as unit_price_new ,format(stock_io.amount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as amount_new ,(case when stock_io.is_small_unit=1 then  format(stock_io.avg_unit_cost_su," + gVar.SysPara.UnitCostDP + "," + gFun.GetMySQLLocale() + ") else  format(stock_io.avg_unit_cost_su*goods.unit_conversion_rate," + gVar.SysPara.UnitCostDP + "," + gFun.GetMySQLLocale() + ") end) as avg_unit_cost_pri";
                    strSQL = strSQL + ",CAST('' AS CHAR(50)) as avg_unit_cost_cc ";
                    strSQL = strSQL + ",CAST('' AS CHAR(50)) as item_cost_cc";
                    strSQL = strSQL + ",CAST('' AS CHAR(50)) as item_cost_pri";
                    strSQL = strSQL + ",CAST('' AS CHAR(50)) as item_gross_profit_cc";
                    strSQL = strSQL + ",CAST('' AS CHAR(50)) as item_gross_profit_pri";
                    strSQL = strSQL + ",CAST('' AS CHAR(50)) as item_gross_profit_rate ";

                    // The batch column is selected only when its join is added below.
                    if (gVar.SysPara.EnabledBatchNo)
                        strSQL = strSQL + ",goods_batch_no.batch_no ";
                }

                strSQL = strSQL + " from sb ";
                strSQL = strSQL + " left join customer_supplier on customer_supplier.row_id=sb.customer_id ";
                strSQL = strSQL + " left join employee on employee.row_id=sb.sales_id ";
                strSQL = strSQL + " left join user on user.user_id=sb.created_by ";
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL = strSQL + " left join currency on sb.currency_id=currency.row_id ";
                }
                if (blnShowDetail)
                {
                    // An inner join, so in detail mode documents without stock lines drop out of
                    // the result.
                    strSQL = strSQL + " inner join stock_io on stock_io.voucher_id=sb.sbid ";
                    strSQL = strSQL + " left join warehouse on stock_io.warehouse_id=warehouse.warehouse_id ";
                    strSQL = strSQL + " left join goods on goods.goods_id=stock_io.goods_id ";
                    strSQL = strSQL + " left join brand on brand.brand_id=goods.brand_id ";
                    strSQL = strSQL + " left join unit on unit.unit_id=stock_io.unit_id ";
                    if (gVar.SysPara.EnabledBatchNo)
                        strSQL = strSQL + " left join goods_batch_no on goods_batch_no.batch_id=stock_io.batch_id ";
                }
                
                // Restricts to the current owner and to documents with is_valid=1.
                strSQL = strSQL + "  where sb.owner_id=" + gVar.gstrOwnerID + " and sb.is_valid=1 ";
                // Keeps only the stock lines of the two voucher types used for doc_type.
                if (blnShowDetail)
                    strSQL = strSQL + " and (stock_io.voucher_type_id =3 or stock_io.voucher_type_id =4)";

                strWhere = "";  //查詢條件
                strDocNo = txtDocNo.Text.Trim();
                // A partial match on either number field, so one box covers both.
                if (strDocNo.Length > 0)
                    strWhere = strWhere + " and  (sb.invoice_no like " + gFun.SqlLike(strDocNo) + " or sb.voucher_no like " + gFun.SqlLike(strDocNo) + ")";

                // The selected id is written directly into the SQL text.
                if (cboSales.SelectedValue != null)
                    strWhere = strWhere + " and sb.sales_id=" + cboSales.SelectedValue.ToString();

                // Needs both a selection and non-empty text, so a combo box cleared by typing no
                // longer filters by its old selection.
                if (cboCustomer.SelectedValue != null && cboCustomer.Text.Trim().Length > 0)
                    strWhere = strWhere + " and  sb.customer_id= " + cboCustomer.SelectedValue.ToString();

                // The lower bound passes false and the upper bound passes true as the second
                // FormatDateTime argument.
                if (dateFrom.SelectedDate != null)  //有選日期才篩選
                    strWhere = strWhere + " and sb.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(dateFrom.SelectedDate.Value, false,false));

                if (dateTo.SelectedDate != null)  //有選日期才篩選
                    strWhere = strWhere + " and sb.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(dateTo.SelectedDate.Value, true,false));

                // strDocNo is reused here to hold the goods code filter.
                strDocNo = txtGoodsCode.Text.Trim();
                if (strDocNo.Length > 0)
                {
                    if (blnShowDetail)
                    {
                        strWhere = strWhere + " and goods.goods_code like " + gFun.SqlLike(strDocNo);
                    }
                    else
                    {
                        // In summary mode there is no goods join, so documents are chosen by id
                        // when any of their stock lines has a matching goods code in the same date
                        // range.
                        strWhere = strWhere + " and sb.sbid in (select distinct stock_io.voucher_id as sbid from stock_io " +
                                                                            " inner join goods on stock_io.goods_id=goods.goods_id "+ 
                                                                            " where stock_io.owner_id=" + gVar.gstrOwnerID +
                                                                            " and (stock_io.voucher_type_id =3 or stock_io.voucher_type_id =4)"+
                                                                            " and goods.goods_code like " + gFun.SqlLike(strDocNo);
                        if (dateFrom.SelectedDate != null)  //有選日期才篩選
                            strWhere = strWhere + " and stock_io.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(dateFrom.SelectedDate.Value, false, false));

                        if (dateTo.SelectedDate != null)  //有選日期才篩選
                            strWhere = strWhere + " and stock_io.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(dateTo.SelectedDate.Value, true, false));
                        strWhere = strWhere + ")";
                   }
                }

                if (strWhere.Length > 0)
                    strSQL = strSQL + strWhere;

                // sbid is the tie-breaker, so all rows of one document stay next to each other.
                // CalTotal depends on that, since it starts a new document whenever sbid changes
                // from the previous row.
                strSQL = strSQL + " order by sb.voucher_date ";
                // Sort value 1 means descending; anything else means ascending.
                if (int.Parse(cboSort.SelectedValue.ToString()) == 1)
                    strSQL = strSQL + " desc,sb.sbid desc ";
                else
                    strSQL = strSQL + " asc,sb.sbid asc ";

                // Lines inside a document keep their stock row order.
                if (blnShowDetail)
                    strSQL = strSQL + ",stock_io.row_id asc ";

                mDataTable = await MySqlUtil.GetDataTableAsync(strSQL);

                // In detail mode this counts lines. CalTotal sets the document count separately.
                txtTotalRecords.Text = mDataTable.Rows.Count.ToString();
                CalTotal(blnShowDetail);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Walks mDataTable once, comparing each sbid with the previous row's. The first row of a
        /// document gets its number, revenue, cost and profit, and its amounts are added to the
        /// totals. Later rows of the same document have the document columns set to null. In detail
        /// mode every row also gets item cost and profit. The totals are written to the summary
        /// text boxes.
        /// </summary>
        private void CalTotal(bool blnShowDetail)
        {
            int i;
            int intDocCount = 0;
            decimal dblTotalSalesRevenue=0, dblTotalCost=0, dblTotalGrossProfit=0, dblSubtotal=0,dblTax=0, dblOthers=0, dblShipping=0,dblAdjust=0, dblAmountAfterDisc=0, dblPaid = 0, dblGrossProfitRate = 0,dblRevenue=0,dblRevenuePri=0,dblGrossProfit=0,dblGrossProfitPri=0;
            decimal dblRate = 1;
            string strTemp = "";
            string strVoucherID="" ;
            string strSymbol="", strCurrencyCodeAndSymbol="", strCurrencyCode="";
            bool blnIsMCurrency = false;            
            decimal dblCost, dblCostPri, dblItemCost, dblItemCostPri;
            decimal dblGrossProfitItem, dblGrossProfitRateItem, dblAmount, dblQty;
            try
            {
                
                // Works out from the loaded rows whether more than one currency is present. That
                // decides below whether totals are converted to the primary currency or summed as
                // they are.
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataTable);
                    blnIsMCurrency = moCurrency.HasMultiCurrenciesInQuery;
                    strSymbol = moCurrency.CurrencySymbol;
                    strCurrencyCodeAndSymbol = moCurrency.CurrencyCodeAndSymbol;
                    strCurrencyCode = moCurrency.CurrencyCode;
                }
                else
                {
                    strSymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    strCurrencyCodeAndSymbol = gVar.PrimaryCurrency.CurrencyCodeAndSymbol;
                    strCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    blnIsMCurrency = false;
                }

                // strVoucherID starts empty, so the first row always starts a document.
                for (i = 0; i < mDataTable.Rows.Count; i++)
                {
                    // Replaces the query's year-month-day text with the system date format.
                    if (mDataTable.Rows[i]["voucher_date_new"] != null && mDataTable.Rows[i]["voucher_date_new"].ToString().Length>0)
                        mDataTable.Rows[i]["voucher_date_new"] = gFun.FoarmatDateWithSysFormat(mDataTable.Rows[i]["voucher_date_new"].ToString());
                   

                    strTemp =mDataTable.Rows[i]["sbid"].ToString();

                    // The rate is read on every row because detail lines use it too.
                    dblRate = decimal.Parse(mDataTable.Rows[i]["ex_rate"].ToString());

                    if (strTemp != strVoucherID)
                    {
                        intDocCount++;

                        mDataTable.Rows[i]["sn"] = intDocCount.ToString(); //for indexing number

                        // Example with rate 1.5: revenue 950 gives revenue_pri 1425, and a primary
                        // cost of 600 gives a document cost of 400. Gross profit is then 550, or
                        // 825 in the primary currency.
                        dblRevenue = decimal.Parse(mDataTable.Rows[i]["revenue_cc"].ToString());
                        dblRevenuePri = gFun.MyRound(dblRevenue * dblRate, gVar.SysPara.AmountDP);
                        mDataTable.Rows[i]["revenue_pri"] =gFun.Thousands(dblRevenuePri, gVar.SysPara.AmountDP);

                        // An empty cost (no stock lines) counts as 0.
                        dblCostPri = mDataTable.Rows[i]["sales_cost_pri"].ToString().Length > 0 ? decimal.Parse(mDataTable.Rows[i]["sales_cost_pri"].ToString()) : 0;
                        dblCost = gFun.MyRound(dblCostPri / dblRate, gVar.SysPara.AmountDP);
                        mDataTable.Rows[i]["sales_cost_cc"] = gFun.Thousands(dblCost, gVar.SysPara.AmountDP);

                        dblGrossProfit = dblRevenue - dblCost;
                        dblGrossProfitPri = gFun.MyRound(dblGrossProfit * dblRate, gVar.SysPara.AmountDP);
                        mDataTable.Rows[i]["gross_profit_cc"] = gFun.Thousands(dblGrossProfit, gVar.SysPara.AmountDP);
                        mDataTable.Rows[i]["gross_profit_pri"] = gFun.Thousands(dblGrossProfitPri, gVar.SysPara.AmountDP);

                        // With mixed currencies each document amount is converted with its own
                        // rate, so the totals are in the primary currency. Cost uses the primary
                        // figure directly.
                        if (blnIsMCurrency)
                        {
                            dblTotalSalesRevenue = dblTotalSalesRevenue + dblRevenuePri;
                            dblTotalCost = dblTotalCost + dblCostPri;
                            dblSubtotal = dblSubtotal + gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["subtotal_new"].ToString()) * dblRate, gVar.SysPara.AmountDP);
                            dblTax = dblTax + gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["tax_new"].ToString()) * dblRate, gVar.SysPara.AmountDP);
                            dblShipping = dblShipping + gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["shipping_new"].ToString()) * dblRate, gVar.SysPara.AmountDP);
                            dblOthers = dblOthers + gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["other_fees_new"].ToString()) * dblRate, gVar.SysPara.AmountDP);
                            dblAdjust = dblAdjust + gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["adjustment_new"].ToString()) * dblRate, gVar.SysPara.AmountDP);
                            dblAmountAfterDisc = dblAmountAfterDisc + gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["total_amount_after_disc_new"].ToString()) * dblRate, gVar.SysPara.AmountDP);
                            dblPaid = dblPaid + gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["total_paid_new"].ToString()) * dblRate, gVar.SysPara.AmountDP);
                        }
                        else
                        {
                            // With one currency the document-currency values are summed as they
                            // are, using the symbol found earlier.
                            dblTotalSalesRevenue = dblTotalSalesRevenue + dblRevenue;
                            dblTotalCost = dblTotalCost + dblCost;
                            dblSubtotal = dblSubtotal + gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["subtotal_new"].ToString()), gVar.SysPara.AmountDP);
                            dblTax = dblTax + decimal.Parse(mDataTable.Rows[i]["tax_new"].ToString());
                            dblShipping = dblShipping + decimal.Parse(mDataTable.Rows[i]["shipping_new"].ToString());
                            dblOthers = dblOthers + decimal.Parse(mDataTable.Rows[i]["other_fees_new"].ToString());
                            dblAmountAfterDisc = dblAmountAfterDisc + decimal.Parse(mDataTable.Rows[i]["total_amount_after_disc_new"].ToString());
                            dblAdjust = dblAdjust + gFun.MyRound(decimal.Parse(mDataTable.Rows[i]["adjustment_new"].ToString()), gVar.SysPara.AmountDP);
                            dblPaid = dblPaid + decimal.Parse(mDataTable.Rows[i]["total_paid_new"].ToString());
                        }
                        // The rate is profit over revenue times 100, rounded to 2 places, so 550
                        // over 950 gives 57.89. Zero revenue gives 0% instead of dividing by zero.
                        if (dblRevenue != 0)
                            dblGrossProfitRate = gFun.MyRound(dblGrossProfit / dblRevenue * 100, 2);
                        else
                            dblGrossProfitRate = 0;
                        mDataTable.Rows[i]["gross_profit_rate"] = gFun.MyRound(dblGrossProfitRate, 2).ToString() + "%";
                    }
                    else
                    {
                        // Repeated lines of the same document lose the document-level values and
                        // the view icon, so each document total appears once in the grid and in
                        // the export.
                        mDataTable.Rows[i]["sn"] = null;
                        mDataTable.Rows[i]["is_visible_view_icon"] = 0;
                        mDataTable.Rows[i]["voucher_date_new"] = null;
                        mDataTable.Rows[i]["doc_type"] = null;
                        mDataTable.Rows[i]["doc_no"] = null;
                        mDataTable.Rows[i]["cs_code"] = null;
                        mDataTable.Rows[i]["customer_name"] = null;
                        mDataTable.Rows[i]["total_qty_new"] = null;

                        mDataTable.Rows[i]["currency_code_new"] = null;
                        mDataTable.Rows[i]["ex_rate_note"] = null;

                        mDataTable.Rows[i]["subtotal_new"] = null;
                        mDataTable.Rows[i]["adjustment_new"] = null;
                        mDataTable.Rows[i]["revenue_cc"] = null;
                        mDataTable.Rows[i]["revenue_pri"] = null;
                        mDataTable.Rows[i]["sales_cost_cc"]= null;
                        mDataTable.Rows[i]["sales_cost_pri"] = null;
                        mDataTable.Rows[i]["gross_profit_cc"] = null;
                        mDataTable.Rows[i]["gross_profit_pri"] = null;
                        mDataTable.Rows[i]["gross_profit_rate"] = null;
                        mDataTable.Rows[i]["tax_new"] = null;
                        mDataTable.Rows[i]["shipping_new"] = null;
                        mDataTable.Rows[i]["other_fees_new"] = null;
                        mDataTable.Rows[i]["total_amount_new"] = null;
                        mDataTable.Rows[i]["total_amount_after_disc_new"] = null;
                        mDataTable.Rows[i]["total_paid_new"] = null;
                        mDataTable.Rows[i]["sales_name"] = null;
                        mDataTable.Rows[i]["created_by_name"] = null;

                    }
                    // Detail rows always have a document id, since the detail query uses an inner
                    // join. The quantity has already been negated in the query.
                    if (blnShowDetail)
                    {
                        dblQty = decimal.Parse(mDataTable.Rows[i]["qty_new"].ToString());
                        dblCostPri = decimal.Parse(mDataTable.Rows[i]["avg_unit_cost_pri"].ToString());
                        // Converts the primary unit cost to the document currency, rounded to
                        // UnitCostDP.
                        dblCost = gFun.MyRound(dblCostPri / dblRate, gVar.SysPara.UnitCostDP);
                        mDataTable.Rows[i]["avg_unit_cost_cc"] = gFun.Thousands(  dblCost, gVar.SysPara.UnitCostDP);

                        // dblItemCost holds the line cost in the primary currency, and
                        // dblItemCostPri holds it in the document currency.
                        dblItemCost = gFun.MyRound(dblCostPri * dblQty, gVar.SysPara.AmountDP);
                        dblItemCostPri = gFun.MyRound(dblCost * dblQty, gVar.SysPara.AmountDP);
                        mDataTable.Rows[i]["item_cost_pri"] = gFun.Thousands(dblItemCost, gVar.SysPara.AmountDP);
                        mDataTable.Rows[i]["item_cost_cc"] = gFun.Thousands(dblItemCostPri, gVar.SysPara.AmountDP);

                        dblAmount = decimal.Parse(mDataTable.Rows[i]["amount_new"].ToString());
                        // The primary-currency profit converts the line amount with the rate
                        // before subtracting the primary cost. The document-currency profit
                        // subtracts the converted cost from the amount.
                        dblGrossProfitItem = gFun.MyRound(dblAmount*dblRate, gVar.SysPara.AmountDP) - dblItemCost;
                        dblGrossProfit = dblAmount - dblItemCostPri;
                        mDataTable.Rows[i]["item_gross_profit_pri"] = gFun.Thousands(dblGrossProfitItem, gVar.SysPara.AmountDP);
                        mDataTable.Rows[i]["item_gross_profit_cc"] = gFun.Thousands(dblGrossProfit, gVar.SysPara.AmountDP);

                        // A zero line amount gives 0% instead of dividing by zero.
                        if (dblAmount != 0)
                            dblGrossProfitRateItem = gFun.MyRound(dblGrossProfit / dblAmount * 100, 2);
                        else
                            dblGrossProfitRateItem = 0;
                        mDataTable.Rows[i]["item_gross_profit_rate"] = dblGrossProfitRateItem.ToString()+"%";


                    }
                    // Remembered so the next row can tell whether it continues this document.
                    strVoucherID = strTemp;
                }
                txtTotalDocs.Text = intDocCount.ToString();
                // The total gross profit comes from the summed revenue and cost, not from adding
                // up each document's profit.
                dblTotalGrossProfit = gFun.MyRound(dblTotalSalesRevenue - dblTotalCost, gVar.SysPara.AmountDP);
                txtCurrencyCodeTotal.Text = strCurrencyCode;
                txtTotalSalesRevenue.Text = strSymbol + gFun.Thousands(dblTotalSalesRevenue, gVar.SysPara.AmountDP);
                txtTotalCost.Text = strSymbol + gFun.Thousands(dblTotalCost, gVar.SysPara.AmountDP);
                txtTotalGrossProfit.Text = strSymbol + gFun.Thousands(dblTotalGrossProfit, gVar.SysPara.AmountDP);

                // Uses the same rule as for each document: the rate is 0 when total revenue is 0.
                if (dblTotalSalesRevenue != 0)
                    dblGrossProfitRate = gFun.MyRound(dblTotalGrossProfit / dblTotalSalesRevenue * 100, 2);
                else
                    dblGrossProfitRate = 0;
                txtGrossProfitRate.Text = dblGrossProfitRate.ToString() + "%";

                txtTotalSubtotal.Text = strSymbol + gFun.Thousands(dblSubtotal, gVar.SysPara.AmountDP);
                txtTotalTax.Text = strSymbol + gFun.Thousands(dblTax, gVar.SysPara.AmountDP);
                txtTotalShipping.Text = strSymbol+gFun.Thousands(dblShipping, gVar.SysPara.AmountDP);
                txtTotalOtherFees.Text = strSymbol + gFun.Thousands(dblOthers, gVar.SysPara.AmountDP);
                txtTotalAdjustment.Text = strSymbol + gFun.Thousands(dblAdjust, gVar.SysPara.AmountDP);
                txtTotalAmountAfterDisc.Text = strSymbol + gFun.Thousands(dblAmountAfterDisc, gVar.SysPara.AmountDP);
                txtTotalPaid.Text = strSymbol + gFun.Thousands(dblPaid, gVar.SysPara.AmountDP);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Computes the page count from mDataTable, clamps the requested page, shows only the
        /// buttons that lead somewhere, and binds a slice of the table to the grid.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            int intStartIndex;
            try
            {
                // Rounds up: 23 rows at size 10 give 2 full pages plus a remainder, so 3 pages. An
                // empty table still counts as 1 page.
                mintTotalPage = mDataTable.Rows.Count / mintPageSize;
                if (mDataTable.Rows.Count % mintPageSize > 0)
                    mintTotalPage++;
                if (mintTotalPage <= 0)
                    mintTotalPage = 1;
                if (intCurPage < 1)
                    intCurPage = 1;
                else if (intCurPage > mintTotalPage)
                    intCurPage = mintTotalPage;

                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();
                // Single page: hide all navigation. First page: only forward. Middle: all. Last
                // page: only backward.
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
                // A zero-based start row; page 3 at size 10 starts at row 20.
                intStartIndex = mintPageSize * (intCurPage - 1);
                if (intStartIndex < 0) intStartIndex = 0;

                // The helper returns a page-sized table from the start index, and a null result
                // clears the grid.
                DataTable dt = gFun.DataTablePaging(mDataTable, intStartIndex, mintPageSize);
                if (dt != null)
                    grd.ItemsSource = dt.DefaultView;
                else
                    grd.ItemsSource = null;
                SetVisible(true);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Enter in the document number box runs the search, and Handled stops further processing
        /// of the key.
        /// </summary>
        private async void txtDocNo_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                await RefreshGrid();
            }
        }
        #endregion

        /// <summary>
        /// The last key event from the customer box, replayed by the mouse-down handler to restore
        /// the filtered list.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearch;
        /// <summary>
        /// Copies the global customer collection into mcolCustomers and cboCustomer, and clears the
        /// refresh flag only when the load returns true. blnReloadData is passed on to decide
        /// whether the database is read again.
        /// </summary>
        private async Task LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                    Mouse.OverrideCursor = Cursors.Wait;

                if (await sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    sysFun.CopyCSFromGlobal(cboCustomer, ref mcolCustomers, true, false, false, true);
                    gVar.NeedRefreshCustomer_GrossProfit = false;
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
        /// The first Loaded only focuses Search. A later Loaded re-runs the search if the refresh
        /// flag was set, for example after related data changed elsewhere.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                    btnSearch.Focus();
                else if (gVar.NeedRefreshGrossProfit)
                    btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared in finally, so later page-size changes take effect even if this handler
                // threw.
                if (mblnIsFirstTimeLoading)
                    mblnIsFirstTimeLoading = false;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Enter with a matching customer starts the search. A failed match, or text cleared to
        /// empty, reloads the list if needed and re-runs the combo box search.
        /// </summary>
        private async void cboCustomer_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            bool blnGoBackToTop = false;
            try
            {
               
                // Saved before the branches, so the mouse-down handler can replay the search.
                mLastKeyEventSearch = e;

                if (e.Key == Key.Return)
                {
                    // Tries to match the typed text to an entry in mcolCustomers. A miss or no
                    // selection falls through to re-searching instead of running the report.
                    bool blnFound = sysFun.cboCSTextMatch(sender, mcolCustomers);
                    if (((ComboBox)sender).SelectedValue == null || !blnFound)
                        blnGoBackToTop = true;
                    else if (blnFound)
                    {
                        btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;
                    }
                }
                else if (((ComboBox)sender).Text.Trim().Length <= 0)  //按Backspace全部刪掉
                    blnGoBackToTop = true;
                else
                    blnGoBackToTop = false;

                if (blnGoBackToTop)
                {
                    // The list is loaded from the database only when it is empty.
                    if (mcolCustomers.Count == 0)
                        await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);

                    if (mcolCustomers.Count > 0)
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolCustomers);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Persisting here lets the next InitCtrls restore the order. Nothing is reloaded until the
        /// next search.
        /// </summary>
        private void cboSort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboSort.SelectedValue != null)
                sysFun.WriteIniByMsgIDAndUser(281, "SORT", cboSort.SelectedValue.ToString());
        }

        /// <summary>
        /// Only the saved option changes here. LoadDataFromDB reads the checkbox on the next
        /// search.
        /// </summary>
        private void chkShowDetail_Checked(object sender, RoutedEventArgs e)
        {
            this.SaveINIShowDetail(true);
        }

        private void chkShowDetail_Unchecked(object sender, RoutedEventArgs e)
        {
            this.SaveINIShowDetail(false);
        }

        /// <summary>
        /// Rows of a document in detail mode keep their sbid, so double-clicking any line opens its
        /// document.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (mstrSbid != null)
                ShowDetailWindow(mstrSbid);
        }

        private void imgViewInventoryDetail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strBarCode;
            try
            {
                if (((System.Windows.Controls.Image)sender).Tag == null)  //沒有選擇料號
                    return;

                // The Tag value is passed as the last-but-one argument to OpenTab, opening another
                // tab.
                strBarCode = ((System.Windows.Controls.Image)sender).Tag.ToString();
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 361, -1, strBarCode,"1"); //調出料號庫存狀態報表
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Closes the shared tooltip so it does not stay open after the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false; 
        }

        /// <summary>
        /// Opens the drop-down as soon as the user starts typing, so the filtered list is visible.
        /// </summary>
        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!((ComboBox)sender).IsDropDownOpen)
                ((ComboBox)sender).IsDropDownOpen = true;
        }


        /// <summary>
        /// Also closes the shared tooltip, so it does not stay over a row that is no longer
        /// selected.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem == null)
                {
                    mstrSbid = null;
                    return;
                }
                // Grid items are DataRowViews because ShowCurPage binds a DataTable's DefaultView.
                DataRowView row = (DataRowView)grd.SelectedItem;
                mstrSbid = row.Row["sbid"].ToString();

               
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Stores "1" or "0", the values InitCtrls compares against when restoring the checkbox.
        /// </summary>
        private void SaveINIShowDetail(bool blnShowDetail)
        {
            try
            {
                int intShowDetail;
                if (blnShowDetail)
                    intShowDetail = 1;
                else
                    intShowDetail = 0;
                sysFun.WriteIniByMsgIDAndUser(281, "SHOW_ITEM_DETAIL", intShowDetail.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Makes sure the customer list is loaded and bound before the drop-down opens, then
        /// restores the user's last unfinished search.
        /// </summary>
        private async void cboCustomer_PreviewMouseLeftButtonDown(object sender,MouseButtonEventArgs e)
        {
            try
            {
                // Reloads when the global or local list is empty or when either refresh flag is
                // set.
                if (gVar.gcolCustomers.Count == 0 || mcolCustomers.Count == 0 || gVar.NeedRefreshCustomer_GrossProfit || gVar.NeedReloadCustomerComboBox)
                        await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);

                // Binds the local list only when there is no source, or when the box has no items
                // and no text, so a filtered list being typed in is left alone.
                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                {
                    cboCustomer.ItemsSource = mcolCustomers;
                }

                // Replays the last non-Enter key search once, then clears it so the next click
                // does not repeat it.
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
        
    }
}
