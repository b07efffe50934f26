/*
 * Builds a per-goods stock movement report for a chosen date range and warehouse. For each goods
 * it shows opening quantity and cost, nine kinds of movement summed from stock_io, and closing
 * balance, with column totals and paging. RefreshGrid runs CostClass.CaculateAllCost and then
 * LoadGoodsFromDB. LoadGoodsFromDB fills mDataTable from one base goods query and merges further
 * per-goods queries into its placeholder columns. CalData then derives costs, unit costs and
 * totals, and ShowGoodsForPaging shows one page of mDataTable in grd. The paging buttons, row
 * headers and export all read mDataTable, mintCurPage, mintPageSize and mintTotalPage, so a search
 * must have succeeded before they show anything meaningful.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Inventory
{
    public partial class StockInOutSummary : UserControl
    {
        /// <summary>
        /// Every row from the last load, across all pages. Cells are strings holding formatted
        /// numbers. The grid only ever shows a slice of this table, while export receives the whole
        /// table. It is null until LoadGoodsFromDB first runs.
        /// </summary>
        private DataTable mDataTable;
        /// <summary>
        /// One-based page shown in the grid. grd_LoadingRow uses it to number rows across pages.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// Page count from the last ShowGoodsForPaging call. It is always at least 1 after that
        /// call, even when there are no rows.
        /// </summary>
        private int mintTotalPage;
        /// <summary>
        /// Rows per page. InitCtrls replaces the default with the value chosen in cboPageSize.
        /// </summary>
        private int mintPageSize = 10;
        /// <summary>
        /// Row count of mDataTable at the last paging call. It is also written to txtTotalRecords.
        /// </summary>
        private int mintTotal;
        /// <summary>
        /// Category filter copied from the gVar category globals after the category window closes.
        /// </summary>
        private string mstrCurCategoryID;
        private string mstrCurCategoryName;
        /// <summary>
        /// InitCtrls resets this to gVar.CategoryLevel, which it has just set to 0. LoadGoodsFromDB
        /// applies the category filter only when the ID is non-null and the level is above 0.
        /// </summary>
        private int mintCurCategoryLevel = -1;

        /// <summary>
        /// when load first time, sometimes can trigger combox selection changeed three time
        /// after the window load
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;

        /// <summary>
        /// track the Selected goods ID
        /// </summary>
        private string mstrGoodsID;

        #region gird columns indexes

        /// <summary>
        /// Positions in grd.Columns, so the column order in the markup must match these values.
        /// Cost columns come in unit-cost and amount pairs, with each pair three positions after
        /// the previous one.
        /// </summary>
        private const int INDEX_BARCODE = 2;
        private const int INDEX_BRAND = 3;
        private const int INDEX_MODEL = 5;
        private const int INDEX_SPEC = 6;
        private const int INDEX_UDF1 = 7;
        private const int INDEX_BEGINNING_UNIT_COST = 15;
        private const int INDEX_BEGINNING_AMOUNT = 16;
        private const int INDEX_PI_UNIT_COST = 18;
        private const int INDEX_PI_AMOUNT = 19;
        private const int INDEX_PR_UNIT_COST = 21;
        private const int INDEX_PR_AMOUNT = 22;
        private const int INDEX_SB_UNIT_COST = 24;
        private const int INDEX_SB_AMOUNT = 25;
        private const int INDEX_SR_UNIT_COST = 27;
        private const int INDEX_SR_AMOUNT = 28;
        private const int INDEX_IGR_UNIT_COST = 30;
        private const int INDEX_IGR_AMOUNT = 31;
        private const int INDEX_IGI_UNIT_COST = 33;
        private const int INDEX_IGI_AMOUNT = 34;
        private const int INDEX_TRANS_IN_UNIT_COST = 36;
        private const int INDEX_TRANS_IN_AMOUNT = 37;
        private const int INDEX_TRANS_OUT_UNIT_COST = 39;
        private const int INDEX_TRANS_OUT_AMOUNT = 40;
        private const int INDEX_COUNT_UNIT_COST = 42;
        private const int INDEX_COUNT_AMOUNT = 43;
        private const int INDEX_BALANCE_UNIT_COST = 45;
        private const int INDEX_BALANCE_AMOUNT = 46;
        #endregion
        /// <summary>
        /// InitializeComponent must run before InitCtrls, because InitCtrls reads and sets named
        /// controls. Any failure during setup is shown as a message box instead of stopping
        /// construction.
        /// </summary>
        public StockInOutSummary()
        {
            try
            {
                InitializeComponent();
                // While this is true, cboPageSize_SelectionChanged ignores the selection changes
                // raised as InitCtrls fills and selects the page-size combo. UserControl_Loaded
                // clears it.
                mblnIsFirstTimeLoading = true;
                InitCtrls();
                // The grid, paging bar and totals stay hidden until a search completes.
                SetVisible(false);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        #region progress bar
        /// <summary>
        /// Matches the signature of DependencyObject.SetValue, so the dispatcher can call
        /// progressBar.SetValue through it.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        /// <summary>
        /// Static, so every instance shares it. Each instance's InitCtrls reassigns it, so it
        /// points at the progress bar of the instance initialised most recently.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;
        /// <summary>
        /// Calls synchronously at Background priority. On the UI thread, this lets the dispatcher
        /// run pending higher-priority work, such as layout and rendering, before the value is set.
        /// The bar can therefore repaint between stages of a load. This code passes values between
        /// 0 and 100.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            this.Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background, new object[] { ProgressBar.ValueProperty, dblProgress });
        }

        /// <summary>
        /// Uses Collapsed, so a hidden bar gives up its layout space.
        /// </summary>
        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible)
            {
                progressBar.Visibility = Visibility.Visible;
            }
            else
            {
                progressBar.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
        /// <summary>
        /// On a false result from CostClass.CaculateAllCost, the method returns before loading. The
        /// finally block still runs, and the grid stays hidden while the progress bar stays shown.
        /// On success, the page resets to 1, the first page is drawn and the warehouse choice is
        /// saved. The finally block restores the cursor and re-enables Search on every path,
        /// including early returns and caught exceptions.
        /// </summary>
        public async Task RefreshGrid()
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // Disabling Search stops the button from starting a second refresh while the
                // awaits below hand control back to the UI thread.
                btnSearch.IsEnabled = false;
                SetVisible(false);
                SetProgressBarVisible(true);
                ShowProgressBar(0);
                // 362 is the same ID this control passes to the ini reads and writes and to the
                // category window.
                if (await CostClass.CaculateAllCost(362, this) == false)
                {
                    return;
                }
                // LoadGoodsFromDB also resets the page, so the first page is the one shown after
                // any new search.
                mintCurPage = 1;
                if (await LoadGoodsFromDB() == true)
                {
                    ShowGoodsForPaging(mintCurPage);
                    ShowProgressBar(100);
                    // Saved only after a successful load. InitCtrls restores it the next time the
                    // control opens.
                    if (cboWarehouse.SelectedValue != null)
                    {
                        sysFun.WriteIniByMsgIDAndUser(362, "DEF_WAREHOUSE_ID_CBO", cboWarehouse.SelectedValue.ToString());
                    }
                    SetVisible(true);
                    SetProgressBarVisible(false);
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                btnSearch.IsEnabled = true;
            }
        }
        /// <summary>
        /// The order of steps matters here. The progress delegate must be bound before anything
        /// calls ShowProgressBar. The shared category globals are cleared so that no earlier
        /// selection filters the first search. Cost visibility, export and detail access follow the
        /// current user's permissions. Dates, page size and warehouse get their defaults last. Any
        /// exception stops the remaining steps and shows a message.
        /// </summary>
        private void InitCtrls()
        {
            try
            {

                // LoadGoodsFromDB reads this combo by SelectedIndex. Index 1 keeps valid goods
                // only, index 2 keeps invalid goods only, and any other index keeps both.
                sysFun.cboLoadGoodsStatus(cboStatus, 1);

                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                // GoodsCategoryWindow reports its choice through these globals, and
                // btnSelectCategory_Click reads them after the dialog closes. Level 0 means no
                // category filter.
                gVar.CategoryID = null;
                gVar.CategoryName = null;
                gVar.CategoryLevel = 0;
                mstrCurCategoryID = gVar.CategoryID;
                mstrCurCategoryName = gVar.CategoryName;
                mintCurCategoryLevel = gVar.CategoryLevel;
                txtCategory.Text = gFun.ReadTextFromLanguage("10062");
                // LoadGoodsFromDB selects barcode, brand_name, model and spec only when the
                // matching SysPara flag is set. These grid columns therefore go together with
                // those flags.
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);
                sysFun.InitGridUdf(grd, INDEX_UDF1);

                // All 22 unit-cost and amount columns and all 11 cost summary panels are shown or
                // collapsed together. CalData checks the same permission and skips cost work when
                // it fails, so cost cells keep their placeholder text.
                if (gVar.gUser.CanViewCost())
                {
                    grd.Columns[INDEX_BEGINNING_UNIT_COST].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_BEGINNING_AMOUNT].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_PI_UNIT_COST].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_PI_AMOUNT].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_PR_UNIT_COST].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_PR_AMOUNT].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_SB_UNIT_COST].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_SB_AMOUNT].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_SR_UNIT_COST].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_SR_AMOUNT].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_IGR_UNIT_COST].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_IGR_AMOUNT].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_IGI_UNIT_COST].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_IGI_AMOUNT].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_TRANS_IN_UNIT_COST].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_TRANS_IN_AMOUNT].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_TRANS_OUT_UNIT_COST].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_TRANS_OUT_AMOUNT].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_COUNT_UNIT_COST].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_COUNT_AMOUNT].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_BALANCE_UNIT_COST].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_BALANCE_AMOUNT].Visibility = Visibility.Visible;

                    this.spBeginningCost.Visibility = Visibility.Visible;
                    this.spPICost.Visibility = Visibility.Visible;
                    this.spPRCost.Visibility = Visibility.Visible;
                    this.spSBCost.Visibility = Visibility.Visible;
                    this.spSRCost.Visibility = Visibility.Visible;
                    this.spISICost.Visibility = Visibility.Visible;
                    this.spISOCost.Visibility = Visibility.Visible;
                    this.spTransInCost.Visibility = Visibility.Visible;
                    this.spTransOutCost.Visibility = Visibility.Visible;
                    this.spCountCost.Visibility = Visibility.Visible;
                    this.spBalanceCost.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_BEGINNING_UNIT_COST].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_BEGINNING_AMOUNT].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_PI_UNIT_COST].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_PI_AMOUNT].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_PR_UNIT_COST].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_PR_AMOUNT].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_SB_UNIT_COST].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_SB_AMOUNT].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_SR_UNIT_COST].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_SR_AMOUNT].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_IGR_UNIT_COST].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_IGR_AMOUNT].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_IGI_UNIT_COST].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_IGI_AMOUNT].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_TRANS_IN_UNIT_COST].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_TRANS_IN_AMOUNT].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_TRANS_OUT_UNIT_COST].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_TRANS_OUT_AMOUNT].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_COUNT_UNIT_COST].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_COUNT_AMOUNT].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_BALANCE_UNIT_COST].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_BALANCE_AMOUNT].Visibility = Visibility.Collapsed;

                    this.spBeginningCost.Visibility = Visibility.Collapsed;
                    this.spPICost.Visibility = Visibility.Collapsed;
                    this.spPRCost.Visibility = Visibility.Collapsed;
                    this.spSBCost.Visibility = Visibility.Collapsed;
                    this.spSRCost.Visibility = Visibility.Collapsed;
                    this.spISICost.Visibility = Visibility.Collapsed;
                    this.spISOCost.Visibility = Visibility.Collapsed;
                    this.spTransInCost.Visibility = Visibility.Collapsed;
                    this.spTransOutCost.Visibility = Visibility.Collapsed;
                    this.spCountCost.Visibility = Visibility.Collapsed;
                    this.spBalanceCost.Visibility = Visibility.Collapsed;
                }

                // Export is available with the specific report permission or to administrators.
                if (gVar.gUser.StockInOutSummaryReportExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }

                // Column 0 uses the same permission check as grd_MouseDoubleClick, which opens the
                // goods detail tab.
                if (gVar.gUser.InventoryReportView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    grd.Columns[0].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[0].Visibility = Visibility.Collapsed;
                }

                // AddDays(1 - Day) moves back to the first day of the current month, keeping the
                // time of day. For example, on the 17th it adds -16.
                dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                dateTo.SelectedDate = DateTime.Now;

                // cboPageSize must have a selection here. A null SelectedValue throws, and the
                // catch then skips everything below, including the warehouse and currency setup.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(362, "PAGE_SIZE", "20"), 500);
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                WarehouseUtil.cboLoadWarehousesWithTextAll(cboWarehouse, 0);
                // Restores the saved warehouse, with "-1" as the default. If the stored value
                // matches no item, SelectedValue stays null and the first entry is selected
                // instead.
                cboWarehouse.SelectedValue = sysFun.ReadIniByMsgIDAndUser(362, "DEF_WAREHOUSE_ID_CBO", "-1");
                if (cboWarehouse.SelectedValue == null)
                {
                    cboWarehouse.SelectedIndex = 0;
                }
                SetVisible(false);
                // Hidden, unlike SetProgressBarVisible(false), keeps the bar's layout space
                // reserved before the first search.
                progressBar.Visibility = Visibility.Hidden;

                // Every total label shows the primary currency symbol, matching the currency
                // columns that LoadGoodsFromDB adds to each row.
                txtSymbolBeginning.Text = gVar.PrimaryCurrency.CurrencySymbol;
                txtSymbolBalance.Text = gVar.PrimaryCurrency.CurrencySymbol;
                txtSymbol1.Text = gVar.PrimaryCurrency.CurrencySymbol;
                txtSymbol2.Text = gVar.PrimaryCurrency.CurrencySymbol;
                txtSymbol3.Text = gVar.PrimaryCurrency.CurrencySymbol;
                txtSymbol4.Text = gVar.PrimaryCurrency.CurrencySymbol;
                txtSymbol5.Text = gVar.PrimaryCurrency.CurrencySymbol;
                txtSymbol6.Text = gVar.PrimaryCurrency.CurrencySymbol;
                txtSymbol7.Text = gVar.PrimaryCurrency.CurrencySymbol;
                txtSymbol8.Text = gVar.PrimaryCurrency.CurrencySymbol;
                txtSymbol9.Text = gVar.PrimaryCurrency.CurrencySymbol;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// RefreshGrid already catches its own exceptions and resets the cursor. This wrapper only
        /// adds a second cursor reset and a catch for anything that escapes.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                await RefreshGrid();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Exports all of mDataTable, not just the visible page, together with the current total
        /// texts. The totals are passed as the displayed strings, so they match what CalData last
        /// wrote.
        /// </summary>
        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDateFrom;
            string strDateTo;
            string strWarehouseName = null;
            try
            {
                // txtTotalRecords is empty before any search and after ClearCtrls. int.Parse then
                // throws, and the catch shows its message instead of the "no records" text.
                if (int.Parse(txtTotalRecords.Text) <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                // Casting a null SelectedDate throws InvalidOperationException, which the catch
                // reports.
                strDateFrom = gFun.FormatDate((DateTime)dateFrom.SelectedDate);
                strDateTo = gFun.FormatDate((DateTime)dateTo.SelectedDate);

                // With no warehouse selected, a language text is used as the sheet label.
                // Otherwise the combo's display text is used.
                if (cboWarehouse.SelectedValue == null)
                {
                    strWarehouseName = gFun.ReadTextFromLanguage("10061");
                }
                else
                {
                    strWarehouseName = cboWarehouse.Text;
                }
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0d);
                // The progress bar is hidden only when the export reports success. On a false
                // result it stays visible at its last value.
                if (await ExcelHelper.ExportStockInOutSummaryExcel(strDateFrom, strDateTo, this, mDataTable, strWarehouseName, txtTotalBeginingQTY.Text, txtTotalPIQTY.Text, txtTotalPRQTY.Text, txtTotalSBQTY.Text, txtTotalSRQTY.Text, txtTotalISIQTY.Text, txtTotalISOQTY.Text, txtTotalTransInQTY.Text, txtTotalTransOutQTY.Text, txtTotalCountQTY.Text, txtTotalBalanceQTY.Text, txtTotalBeginingCost.Text, txtTotalPICost.Text, txtTotalPRCost.Text, txtTotalSBCost.Text, txtTotalSRCost.Text, txtTotalISICost.Text, txtTotalISOCost.Text, txtTotalTransInCost.Text, txtTotalTransOutCost.Text, txtTotalCountCost.Text, txtTotalBalanceCost.Text))
                {
                    SetProgressBarVisible(false);
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// open tab control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="msgId"></param>
        private void OpenTab(object sender, RoutedEventArgs e, int msgId)
        {
            // Throws if the control is not hosted in a MainWindow. The tab ID is passed through
            // unchanged.
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.OpenTab(sender, e, msgId);
        }
       
        /// <summary>
        /// Fills blank unit-cost cells in the named column with goods.initial_unit_cost. This
        /// covers goods that have no stock_io row up to the cutoff. For example, if goods 7 has an
        /// empty begin_ucost and an initial_unit_cost of 12.5, the cell becomes 12.5 formatted to
        /// UnitCostDP places. Goods not found in the lookup keep an empty cell, which CalData
        /// treats as 0. The column must hold strings: a DBNull cell makes the Length check throw,
        /// and the catch turns that into a message.
        /// </summary>
        private async Task UpdateUnitCostBeginOrEnd(string strFiledNameUnitCost)
        {
            try
            {
                //查询出来的数据里没有单位成本的
                List<int> goodsIDs = mDataTable.AsEnumerable().Where(row => row.Field<string>(strFiledNameUnitCost).Length <= 0).Select(row => row.Field<int>("goods_id")).Distinct().ToList();
                // The query runs only when some rows need a fallback. For IDs 3 and 8 the join
                // gives "3,8", and the SQL text adds the parentheses.
                if (goodsIDs.Count > 0)
                {
                    string goodsIDsWithBrackets = string.Join(",", goodsIDs);
                    // The dictionary is keyed by goods_id. A repeated goods_id in the result would
                    // make ToDictionary throw.
                    Dictionary<int, decimal> unitCostByGoodsId = (await MySqlUtil.GetDataTableAsync($"SELECT goods_id, initial_unit_cost FROM goods WHERE owner_id={gVar.gstrOwnerID} and goods_id IN ({goodsIDsWithBrackets})")).AsEnumerable().ToDictionary(row => row.Field<int>("goods_id"),row =>row.Field<decimal>("initial_unit_cost"));
                    for (int i = 0; i < mDataTable.Rows.Count; i++)
                    {
                        // The emptiness test is repeated per row because the ID list is distinct.
                        // Rows with a DBNull goods_id are skipped.
                        if (string.IsNullOrEmpty(mDataTable.Rows[i][strFiledNameUnitCost]?.ToString()) && mDataTable.Rows[i]["goods_id"] != DBNull.Value)
                        {
                            int goodsId = Convert.ToInt32(mDataTable.Rows[i]["goods_id"]);
                            if (unitCostByGoodsId.TryGetValue(goodsId, out decimal unitCost))
                            {
                                mDataTable.Rows[i][strFiledNameUnitCost] = gFun.Thousands(unitCost, gVar.SysPara.UnitCostDP);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

       
        /// <summary>
        /// load goods and related qty,amt,ucost, according to search criteria and sort from DB
        /// critical function
        /// </summary>
        /// <returns></returns>
        private async Task<bool> LoadGoodsFromDB(bool blnNeedGetTotalRec = true)
        {
            // Builds mDataTable in stages, and every stage relies on the same date and warehouse
            // filters. First comes one row per goods from the base query. Next come the opening
            // quantity and unit cost before the start date, with blanks filled from the initial
            // cost. Then the nine movement categories within the range are merged in. Last come
            // the closing quantity and unit cost up to the end date, and CalData. It returns true
            // only when every stage completes; validation failures and caught exceptions return
            // false.
            string strWarehouseID = null;
            string strAllGoodsIDs = null;
            string strAllCategoryID = null;
            string strGoodsStatus = null;
            bool blnSussess = false;
            bool blnNeedGetGoodsIDs = false;
            string sql;
            string strDateFrom;
            string strDateTo;
            string strFromTable;
            string strWhere;
            string strWhereBetweenDate;
            string strWhereStockIO;
            string strWhereWarehouse;
            string strFiledNameQty;
            string strFiledNameCost;
            string strKeywords;
            string strGoodsCode;
            try
            {
                // Both dates are required, and the end date may not be earlier than the start
                // date. Each failure shows a language message and returns false before any query
                // runs.
                if (dateFrom.SelectedDate == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30016"));
                    return false;
                }
                if (dateTo.SelectedDate == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30017"));
                    return false;
                }
                else
                {
                    //校验日期
                    if (dateTo.SelectedDate < dateFrom.SelectedDate)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30023"));
                        return false;
                    }
                }
                // The start and end bounds are formatted with different flags.
                strDateFrom = gFun.FormatDateTime((DateTime)dateFrom.SelectedDate, false, false);
                strDateTo = gFun.FormatDateTime((DateTime)dateTo.SelectedDate, true, false);
                mintCurPage = 1;
                //gird columns init before call search function

                ClearCtrls();
                // Applies only to the nine movement queries. The opening figures use voucher_date
                // < start and the closing figures use voucher_date <= end, so a voucher dated on
                // the start day counts as a movement, not as opening stock.
                strWhereBetweenDate = " and stock_io.voucher_date>=" + gFun.SngQuote(strDateFrom) + " and stock_io.voucher_date<=" + gFun.SngQuote(strDateTo);
                // A warehouse value of 0 means all warehouses. strWarehouseID then stays null, so
                // the helper queries add no warehouse filter either.
                if ((cboWarehouse.SelectedValue != null) && (int.Parse(cboWarehouse.SelectedValue.ToString()) != 0))
                {
                    strWarehouseID = cboWarehouse.SelectedValue.ToString();
                    strWhereWarehouse = " and stock_io.warehouse_id" + "=" + strWarehouseID;
                }
                else
                {
                    strWarehouseID = null;
                    strWhereWarehouse = "";
                }
                // DISTINCT over goods with left-joined category and unit gives one row per goods.
                // status_color is 'Black' for valid goods and 'Red' otherwise. The status note is
                // chosen from two language texts.
                sql = "select distinct goods.goods_id,goods_code,goods_category.category_name,goods_name ,tblsmall_unit.unit_name as small_unit_name,goods.remark ,goods.is_valid ,if (goods.is_valid=0," + gFun.SngQuote(gFun.ReadTextFromLanguage("10060")) + "," + gFun.SngQuote(gFun.ReadTextFromLanguage("10059")) + ")  as goods_status_note, (CASE goods.is_valid  when 1 then 'Black'  else 'Red' end) as status_color";
                // Each optional column is selected only when its flag is on.
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        sql += ",goods.udf1 as goods_udf1";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        sql += ",goods.udf2 as goods_udf2";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        sql += ",goods.udf3 as goods_udf3";
                    }

                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        sql += ",goods.udf4 as goods_udf4";
                    }

                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        sql += ",goods.udf5 as goods_udf5";
                    }
                }
                if (gVar.SysPara.EnabledBarcode)
                {
                    sql += ",barcode";
                }
                if (gVar.SysPara.EnabledBrand)
                {
                    sql += ",brand.brand_name";
                }
                if (gVar.SysPara.EnabledModel)
                {
                    sql += ",model";
                }
                if (gVar.SysPara.EnabledSpec)
                {
                    sql += ",spec";
                }

                // These placeholder columns are strings because the cells later hold formatted
                // text. CalData parses every quantity and cost cell back with decimal.Parse, so
                // each must hold a number by then; only an empty unit cost counts as 0.
                sql += ",''  as  begin_qty";
                sql += ",''  as  begin_ucost";
                sql += ",''  as  begin_cost";

                // Movement quantities and costs start as '0', so goods with no movement in the
                // range still parse as 0 in CalData. Their unit-cost cells start empty and are
                // written by CalData only when the user can view cost.
                sql += ",'0'  as  pi_qty";
                sql += ",'' as pi_ucost";
                sql += ",'0'  as  pi_cost";

                sql += ",'0'  as  pr_qty";
                sql += ",'' as pr_ucost";
                sql += ",'0'  as  pr_cost";

                sql += ",'0'  as  sb_qty";
                sql += ",'' as sb_ucost";
                sql += ",'0'  as  sb_cost";

                sql += ",'0'  as  sr_qty";
                sql += ",'' as sr_ucost";
                sql += ",'0'  as  sr_cost";

                sql += ",'0'  as  igr_qty";
                sql += ",'' as igr_ucost";
                sql += ",'0'  as  igr_cost";

                sql += ",'0'  as  igi_qty";
                sql += ",'' as igi_ucost";
                sql += ",'0'  as  igi_cost";

                sql += ",'0'  as  trans_in_qty";
                sql += ",'0' as trans_in_ucost ";
                sql += ",'0'  as  trans_in_cost";

                sql += ",'0'  as  trans_out_qty";
                sql += ",'0' as trans_out_ucost";
                sql += ",'0'  as  trans_out_cost";

                sql += ",'0'  as  adjustment_qty";
                sql += ",'0' as adjustment_ucost";
                sql += ",'0'  as  adjustment_cost";

                // Both start empty and are filled after the movement loop. balance_cost is
                // computed in CalData as quantity times unit cost.
                sql += ",''  as  balance_qty";
                sql += ",''  as  balance_ucost";
                sql += ",'0'  as  balance_cost";

                // These currency columns have the same value on every row and are not read
                // anywhere in this control.
                sql += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ,1 as ex_rate_new ," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                // The brand join is added under the same flag that adds brand.brand_name to the
                // select list. The two must stay in step, or the query names an unjoined table.
                strFromTable = " from goods  left join goods_category on goods.category_id=goods_category.category_id ";
                if (gVar.SysPara.EnabledBrand)
                {
                    strFromTable += " left join brand on goods.brand_id=brand.brand_id ";
                }
                strFromTable += " left join unit as tblsmall_unit on goods.small_unit_id=tblsmall_unit.unit_id ";
                // Only goods owned by the current owner and marked track_inventory=1 are included.
                strWhere = "  where goods.owner_id=" + gVar.gstrOwnerID;
                strWhere += " and goods.track_inventory=1";
                // strGoodsStatus passes the same valid or invalid choice to the inventory helper.
                // It stays null when both are wanted.
                if (cboStatus.SelectedIndex == 1)
                {
                    strWhere += " and goods.is_valid =1 ";
                    strGoodsStatus = "1";
                }
                else if (cboStatus.SelectedIndex == 2)
                {
                    strWhere += " and goods.is_valid =0 ";
                    strGoodsStatus = "0";
                }
                // Keyword and code filters narrow the goods list. They also set
                // blnNeedGetGoodsIDs, so the opening and closing helper queries are limited to
                // those same goods. Without either filter, strAllGoodsIDs stays null and the
                // helpers are not limited by goods ID.
                strKeywords = txtKeywords.Text.Trim();
                if (strKeywords.Length > 0)
                {
                    blnNeedGetGoodsIDs = true;
                    strWhere += sysFun.GetWhereGoodsSearch(strKeywords, false);
                }
                strGoodsCode = txtGoodsCode.Text.Trim();
                if (strGoodsCode.Length > 0)
                {
                    blnNeedGetGoodsIDs = true;
                    // gFun.SqlLike builds the LIKE operand from the trimmed code.
                    strWhere += " and goods.goods_code like  " + gFun.SqlLike(strGoodsCode);
                }
                // GetAllCategoryID returns text that is placed straight after "in", so it must
                // already contain its parentheses. An empty result adds no category filter.
                if ((mstrCurCategoryID != null) && (mintCurCategoryLevel > 0))
                {
                    strAllCategoryID = await GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurCategoryLevel);
                    if (strAllCategoryID.Length > 0)
                    {
                        strWhere += " and goods.category_id in " + strAllCategoryID;
                    }
                }

                sql += strFromTable;
                sql += strWhere;
                //保留数据并重用
                mDataTable = await MySqlUtil.GetDataTableAsync(sql);
         
                // Progress reaches 70 once the base goods list is loaded.
                ShowProgressBar(70);
                if (blnNeedGetGoodsIDs == true)
                {
                    // GetUnitCostSuDataTable appends this straight after "IN", so it must include
                    // its own parentheses.
                    strAllGoodsIDs = sysFun.GetAllGoodsIDsInDataTable(mDataTable, true);
                }

                // The opening cutoff is strictly before the start date.
                strWhereStockIO = " and stock_io.voucher_date<" + gFun.SngQuote(strDateFrom);  
                DataTable dtQty = await InventoryClass.GetInventoryQtyInBaseUnit(strWarehouseID, strAllGoodsIDs
                      , null, null, strWhereStockIO, null, strAllCategoryID, strGoodsStatus, "1");

                // Matches rows on goods_id and copies the helper's inventory_qty_su into
                // begin_qty.
                InventoryClass.UpdateFiledValueBetweenTwoDataTables(ref this.mDataTable, dtQty
                    , "goods_id", "inventory_qty_su", "begin_qty", false, 2);

                // Takes the most recent avg_unit_cost_su recorded before the start date for each
                // goods.
                DataTable dtUcost = await GetUnitCostSuDataTable(strWarehouseID, strAllGoodsIDs, strWhereStockIO);
                InventoryClass.UpdateFiledValueBetweenTwoDataTables(ref this.mDataTable, dtUcost
                     , "goods_id", "avg_unit_cost_su", "begin_ucost", true, gVar.SysPara.UnitCostDP);
                // This must come after the merge above, so that only goods still lacking an
                // opening unit cost fall back to their initial cost.
                await UpdateUnitCostBeginOrEnd("begin_ucost");


                // Each pass queries one movement category and merges it into its own qty and cost
                // columns. Passes 1–6 and 9 map to one voucher_type_id each. Passes 7 and 8 share
                // voucher type 30 and are split by the sign of qty_small_unit. The default branch
                // can't be reached for i from 1 to 9.
                for (int i = 1; i <= 9; i++)
                {

                    int intVoucherTypeID;
                    switch (i)
                    {
                        case 1:
                            {
                                intVoucherTypeID = 12;
                                strFiledNameQty = "pi_qty";
                                strFiledNameCost = "pi_cost";
                                break;
                            }
                        case 2:
                            {
                                intVoucherTypeID = 13;
                                strFiledNameQty = "pr_qty";
                                strFiledNameCost = "pr_cost";
                                break;
                            }
                        case 3:
                            {
                                intVoucherTypeID = 3;
                                strFiledNameQty = "sb_qty";
                                strFiledNameCost = "sb_cost";
                                break;
                            }
                        case 4:
                            {
                                intVoucherTypeID = 4;
                                strFiledNameQty = "sr_qty";
                                strFiledNameCost = "sr_cost";
                                break;
                            }
                        case 5:
                            {
                                intVoucherTypeID = 14;
                                strFiledNameQty = "igr_qty";
                                strFiledNameCost = "igr_cost";
                                break;
                            }
                        case 6:
                            {
                                intVoucherTypeID = 15;
                                strFiledNameQty = "igi_qty";
                                strFiledNameCost = "igi_cost";
                                break;
                            }
                        case 7:
                            {
                                intVoucherTypeID = 30;
                                strFiledNameQty = "trans_in_qty";
                                strFiledNameCost = "trans_in_cost";
                                break;
                            }
                        case 8:
                            {
                                intVoucherTypeID = 30;
                                strFiledNameQty = "trans_out_qty";
                                strFiledNameCost = "trans_out_cost";
                                break;
                            }
                        case 9:
                            {
                                intVoucherTypeID = 31;
                                strFiledNameQty = "adjustment_qty";
                                strFiledNameCost = "adjustment_cost";
                                break;
                            }
                        default:
                            return false;
                    }

                    // All passes except 5 and 9 sum absolute quantities, so those columns are
                    // positive. Passes 5 and 9 keep signs, so adjustment rows of +5 and −3 net to
                    // 2 instead of 8.
                    sql = "select goods_id";
                    switch (i)
                    {

                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 6:
                        case 7:
                        case 8:
                            sql += ",sum(abs(qty_small_unit))";
                            break;
                        default:
                            sql += ",sum(qty_small_unit)";
                            break;
                    }
                    sql = sql + " as " + strFiledNameQty;
                    // For purchase passes 1 and 2, cost is the absolute taxed amount, optionally
                    // multiplied by ex_rate, plus freight times ex_rate_shipping. With taxed 100
                    // at rate 7 and freight 10 at rate 7, a row gives 770. Pass 9 sums signed
                    // quantity times avg_unit_cost_su. All other passes use absolute quantity
                    // times avg_unit_cost_su.
                    switch (i)
                    {
                        case 1:
                        case 2:
                            sql += ",sum(abs(taxed_amount";
                            if (gVar.SysPara.EnableMCurrencyPurchase)
                            {
                                sql += "*ex_rate";
                            }
                            if (gVar.SysPara.EnabledShippingInPurchasing)
                            {
                                sql += "+amount_freight*ex_rate_shipping";
                            }
                            sql += "))";
                            break;
                        case 9:
                            sql += ",sum(qty_small_unit*avg_unit_cost_su) ";
                            break;
                        default:
                            sql += ",sum(abs(qty_small_unit)*avg_unit_cost_su) ";
                            break;
                    }
                    sql = sql + " as " + strFiledNameCost;

                    // Each category query is limited to the owner, the date range, one voucher
                    // type and, when set, the warehouse.
                    sql = sql + " from stock_io"
                            + "   where  owner_id" + "=" + gVar.gstrOwnerID + strWhereBetweenDate + " and voucher_type_id" + "= " + intVoucherTypeID.ToString() +
                            strWhereWarehouse;
                    switch (i)
                    {
                        case 7:
                            // Rows above zero count as transfer in and rows below zero as transfer
                            // out. Rows with zero quantity fall into neither.
                            sql += " and stock_io.qty_small_unit>0 ";
                            break;
                        // Transfer-out rows have negative quantities. The abs in the quantity and
                        // cost sums turns them into positive figures.
                        case 8:
                            sql += " and stock_io.qty_small_unit<0 ";
                            break;
                    }
                    // Grouping gives one row per goods_id, so the merge can match on that key.
                    sql += " group by goods_id ";
                    DataTable tmpdt = await MySqlUtil.GetDataTableAsync(sql);
                    // A single call writes both the quantity and the cost column for this
                    // category, each rounded to its own decimal setting.
                    InventoryClass.UpdateFiledValueBetweenTwoDataTables(ref this.mDataTable, tmpdt
                        , "goods_id", strFiledNameQty
                        , strFiledNameQty, true, gVar.SysPara.QtyDP, false
                        , strFiledNameCost, strFiledNameCost, true, gVar.SysPara.AmountDP);
                }

                // Progress reaches 90 once all nine movement categories are merged.
                ShowProgressBar(90);
                //*** begin get qty */                
                strWhereStockIO = " and voucher_date <= " + gFun.SngQuote(strDateTo);
                // Closing quantity includes every voucher up to and including the end date.
                DataTable tmpdt2 = await InventoryClass.GetInventoryQtyInBaseUnit(strWarehouseID, strAllGoodsIDs
                        , null, null, strWhereStockIO, null, strAllCategoryID, strGoodsStatus, "1");

                InventoryClass.UpdateFiledValueBetweenTwoDataTables(ref this.mDataTable, tmpdt2
                    , "goods_id", "inventory_qty_su", "balance_qty", false, 2);
                //*** end get qty */

                DataTable tmpdt3 = await GetUnitCostSuDataTable(strWarehouseID, strAllGoodsIDs, strWhereStockIO);
                // The closing unit cost uses the same cutoff as the closing quantity, followed by
                // the same fallback to the initial cost.
                InventoryClass.UpdateFiledValueBetweenTwoDataTables(ref this.mDataTable, tmpdt3
                    , "goods_id", "avg_unit_cost_su", "balance_ucost", true, gVar.SysPara.UnitCostDP);
                await UpdateUnitCostBeginOrEnd("balance_ucost");
                // CalData reads every column filled above, so it must run last.
                CalData();
                ShowProgressBar(95);
                blnSussess = true;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            // Stays false when an exception was caught. In that case mDataTable may already hold
            // the partial results of earlier stages.
            return blnSussess;
        }

        /// <summary>
        /// Returns the latest avg_unit_cost_su for each goods at or before the cutoff. The inner
        /// query finds each goods' maximum voucher_date under the filters, and the join fetches the
        /// rows on that date. When several rows share that date, the one with the highest row_id
        /// wins; for row_ids 40 and 42, row 42 is kept. On an exception, it returns a new DataTable
        /// with no columns.
        /// </summary>
        private static async Task<DataTable> GetUnitCostSuDataTable(string strWarehouseID = null, string strGoodsIDsWithBrackets = null, string strWhereStockIO = null)
        {
            DataTable dt = new DataTable();
            try
            {
                string OwnerId = gVar.gstrOwnerID.ToString();
                string strWhereGoodsIDs = "";
                // The goods list is expected to carry its own parentheses, since only "IN " is
                // prepended.
                if (strGoodsIDsWithBrackets != null && strGoodsIDsWithBrackets.Length > 0)
                {
                    strWhereGoodsIDs = " AND goods_id IN " + strGoodsIDsWithBrackets;
                }

                string strWhereWarehouseID = "";
                if (strWarehouseID != null && strWarehouseID.Length > 0)
                {
                    strWhereWarehouseID = " AND warehouse_id = " + strWarehouseID;
                }

                string strWhereVoucherDate = "";
                if (strWhereStockIO != null && strWhereStockIO.Length > 0)
                {
                    strWhereVoucherDate = strWhereStockIO;
                }
                // The outer query joins si with the derived table latest, and both have a goods_id
                // column. The filters are therefore repeated with Replace adding the si. prefix.
                // For example, "stock_io.voucher_date" becomes "si.voucher_date" and "goods_id IN"
                // becomes "si.goods_id IN".
                DataTable tmpdt = await MySqlUtil.GetDataTableAsync("SELECT distinct si.row_id,si.goods_id, si.avg_unit_cost_su, si.voucher_date FROM  stock_io si " +
                    " INNER JOIN( SELECT goods_id, MAX(voucher_date) AS max_voucher_date  FROM stock_io  WHERE owner_id = " + OwnerId +
                     strWhereGoodsIDs + strWhereWarehouseID + strWhereVoucherDate + " GROUP BY goods_id) as latest " +
                    "   ON si.goods_id = latest.goods_id   AND si.voucher_date = latest.max_voucher_date   where si.owner_id = " + OwnerId + strWhereGoodsIDs.Replace("goods_id", "si.goods_id") + strWhereWarehouseID.Replace("warehouse_id", "si.warehouse_id") + strWhereVoucherDate.Replace("stock_io", "si"));
                if (tmpdt.Rows.Count > 0)
                {
                    // Field<long> requires row_id to come back as a 64-bit integer, and Field<int>
                    // requires goods_id to be a 32-bit integer.
                    dt = tmpdt.AsEnumerable().GroupBy(r => r.Field<int>("goods_id")).Select(g => g.OrderByDescending(r => r.Field<long>("row_id")).First()).CopyToDataTable();
                }
                else
                {
                    // CopyToDataTable throws on an empty sequence, so an empty result is returned
                    // as is, with its columns intact.
                    dt = tmpdt;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            return dt;
        }


        /// <summary>
        /// get the qty, cost, cost of inventory
        /// </summary>
        private void CalData()
        {
            // For each row and category, parses the quantity text, rounds it to QtyDP and adds it
            // to that category's total. When the user may view cost, opening and closing cost are
            // quantity × unit cost; for example, 10 × 2.5 gives 25. Movement unit cost is cost ÷
            // quantity; for example, 10 ÷ 4 gives 2.5. Results are written back as formatted text.
            // An unparsable cell throws and the catch stops the whole pass, so no totals are
            // written.
            int intRow;
            decimal dblTemp, dblUcost, dblCost;
            decimal dblTotalBeginingQTY = 0;
            decimal dblTotalBeginingCost = 0;
            decimal dblTotalPIQTY = 0;
            decimal dblTotalPICost = 0;
            decimal dblTotalPRQTY = 0;
            decimal dblTotalPRCost = 0;
            decimal dblTotalSBQTY = 0;
            decimal dblTotalSBCost = 0;
            decimal dblTotalSRQTY = 0;
            decimal dblTotalSRCost = 0;
            decimal dblTotalISIQTY = 0;
            decimal dblTotalISICost = 0;
            decimal dblTotalISOQTY = 0;
            decimal dblTotalISOCost = 0;
            decimal dblTotalTransInQTY = 0;
            decimal dblTotalTransInCost = 0;
            decimal dblTotalTransOutQTY = 0;
            decimal dblTotalTransOutCost = 0;
            decimal dblTotalCountQTY = 0;
            decimal dblTotalCountCost = 0;
            decimal dblTotalBalanceQTY = 0;
            decimal dblTotalBalanceCost = 0;
            try
            {
                for (intRow = 0; intRow < mDataTable.Rows.Count; intRow++)
                {
                    // decimal.Parse uses the Number style, which accepts group separators in text
                    // already formatted by gFun.Thousands, but it throws on an empty string.
                    dblTemp = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["begin_qty"].ToString()), gVar.SysPara.QtyDP);
                    dblTotalBeginingQTY += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        // An empty unit cost counts as 0, which gives a cost of 0 rather than a
                        // parse error.
                        dblUcost = mDataTable.Rows[intRow]["begin_ucost"].ToString().Length > 0 ? gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["begin_ucost"].ToString()), gVar.SysPara.UnitCostDP) : 0;
                        dblCost = gFun.MyRound(dblTemp * dblUcost, gVar.SysPara.AmountDP);
                        mDataTable.Rows[intRow]["begin_cost"] = gFun.Thousands(dblCost, gVar.SysPara.AmountDP);
                        // Cost totals add the per-row costs after rounding, so a total can differ
                        // from the total quantity times an average unit cost.
                        dblTotalBeginingCost += dblCost;
                    }


                    dblTemp = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["pi_qty"].ToString()), gVar.SysPara.QtyDP);
                    dblTotalPIQTY += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblCost = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["pi_cost"].ToString()), gVar.SysPara.AmountDP);

                        // Guards against DivideByZeroException: goods with no purchases in the
                        // range get a unit cost of 0. This unit cost is not rounded before
                        // formatting.
                        dblUcost = dblTemp == 0 ? 0 : dblCost / dblTemp;
                        mDataTable.Rows[intRow]["pi_ucost"] = gFun.Thousands(dblUcost, gVar.SysPara.UnitCostDP);
                        dblTotalPICost += dblCost;
                    }
                    dblTemp = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["pr_qty"].ToString()), gVar.SysPara.QtyDP);
                    dblTotalPRQTY += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblCost = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["pr_cost"].ToString()), gVar.SysPara.AmountDP);
                        dblUcost = dblTemp == 0 ? 0 : dblCost / dblTemp;
                        mDataTable.Rows[intRow]["pr_ucost"] = gFun.Thousands(dblUcost, gVar.SysPara.UnitCostDP);
                        dblTotalPRCost += dblCost;
                    }

                    dblTemp = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["sb_qty"].ToString()), gVar.SysPara.QtyDP);
                    dblTotalSBQTY += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblCost = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["sb_cost"].ToString()), gVar.SysPara.AmountDP);
                        dblUcost = dblTemp == 0 ? 0 : dblCost / dblTemp;
                        mDataTable.Rows[intRow]["sb_ucost"] = gFun.Thousands(dblUcost, gVar.SysPara.UnitCostDP);
                        dblTotalSBCost += dblCost;
                    }

                    dblTemp = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["sr_qty"].ToString()), gVar.SysPara.QtyDP);
                    dblTotalSRQTY += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblCost = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["sr_cost"].ToString()), gVar.SysPara.AmountDP);
                        dblUcost = dblTemp == 0 ? 0 : dblCost / dblTemp;
                        mDataTable.Rows[intRow]["sr_ucost"] = gFun.Thousands(dblUcost, gVar.SysPara.UnitCostDP);
                        dblTotalSRCost += dblCost;
                    }

                    dblTemp = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["igr_qty"].ToString()), gVar.SysPara.QtyDP);
                    dblTotalISIQTY += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblCost = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["igr_cost"].ToString()), gVar.SysPara.AmountDP);
                        dblUcost = dblTemp == 0 ? 0 : dblCost / dblTemp;
                        mDataTable.Rows[intRow]["igr_ucost"] = gFun.Thousands(dblUcost, gVar.SysPara.UnitCostDP);
                        dblTotalISICost += dblCost;
                    }

                    dblTemp = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["igi_qty"].ToString()), gVar.SysPara.QtyDP);
                    dblTotalISOQTY += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblCost = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["igi_cost"].ToString()), gVar.SysPara.AmountDP);
                        dblUcost = dblTemp == 0 ? 0 : dblCost / dblTemp;
                        mDataTable.Rows[intRow]["igi_ucost"] = gFun.Thousands(dblUcost, gVar.SysPara.UnitCostDP);
                        dblTotalISOCost += dblCost;
                    }

                    dblTemp = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["trans_in_qty"].ToString()), gVar.SysPara.QtyDP);
                    dblTotalTransInQTY += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblCost = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["trans_in_cost"].ToString()), gVar.SysPara.AmountDP);
                        dblUcost = dblTemp == 0 ? 0 : dblCost / dblTemp;
                        mDataTable.Rows[intRow]["trans_in_ucost"] = gFun.Thousands(dblUcost, gVar.SysPara.UnitCostDP);
                        dblTotalTransInCost += dblCost;
                    }

                    dblTemp = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["trans_out_qty"].ToString()), gVar.SysPara.QtyDP);
                    dblTotalTransOutQTY += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblCost = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["trans_out_cost"].ToString()), gVar.SysPara.AmountDP);
                        dblUcost = dblTemp == 0 ? 0 : dblCost / dblTemp;
                        mDataTable.Rows[intRow]["trans_out_ucost"] = gFun.Thousands(dblUcost, gVar.SysPara.UnitCostDP);
                        dblTotalTransOutCost += dblCost;
                    }

                    // The adjustment quantity and cost are signed sums, so gains and losses net
                    // against each other in the totals.
                    dblTemp = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["adjustment_qty"].ToString()), gVar.SysPara.QtyDP);
                    dblTotalCountQTY += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblCost = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["adjustment_cost"].ToString()), gVar.SysPara.AmountDP);
                        dblUcost = dblTemp == 0 ? 0 : dblCost / dblTemp;
                        mDataTable.Rows[intRow]["adjustment_ucost"] = gFun.Thousands(dblUcost, gVar.SysPara.UnitCostDP);
                        dblTotalCountCost += dblCost;
                    }

                    dblTemp = gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["balance_qty"].ToString()), gVar.SysPara.QtyDP);
                    dblTotalBalanceQTY += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        // The closing cost uses the same rule as the opening cost: quantity × unit
                        // cost, with an empty unit cost counted as 0.
                        dblUcost = mDataTable.Rows[intRow]["balance_ucost"].ToString().Length > 0 ? gFun.MyRound(decimal.Parse(mDataTable.Rows[intRow]["balance_ucost"].ToString()), gVar.SysPara.UnitCostDP) : 0;
                        dblCost = gFun.MyRound(dblTemp * dblUcost, gVar.SysPara.AmountDP);
                        mDataTable.Rows[intRow]["balance_cost"] = gFun.Thousands(dblCost, gVar.SysPara.AmountDP);
                        dblTotalBalanceCost += dblCost;
                    }
                }

                // Quantity totals are always written.
                this.txtTotalBeginingQTY.Text = gFun.Thousands(dblTotalBeginingQTY, gVar.SysPara.QtyDP);
                this.txtTotalPIQTY.Text = gFun.Thousands(dblTotalPIQTY, gVar.SysPara.QtyDP);
                this.txtTotalPRQTY.Text = gFun.Thousands(dblTotalPRQTY, gVar.SysPara.QtyDP);
                this.txtTotalSBQTY.Text = gFun.Thousands(dblTotalSBQTY, gVar.SysPara.QtyDP);
                this.txtTotalSRQTY.Text = gFun.Thousands(dblTotalSRQTY, gVar.SysPara.QtyDP);
                this.txtTotalISIQTY.Text = gFun.Thousands(dblTotalISIQTY, gVar.SysPara.QtyDP);
                this.txtTotalISOQTY.Text = gFun.Thousands(dblTotalISOQTY, gVar.SysPara.QtyDP);
                this.txtTotalTransInQTY.Text = gFun.Thousands(dblTotalTransInQTY, gVar.SysPara.QtyDP);
                this.txtTotalTransOutQTY.Text = gFun.Thousands(dblTotalTransOutQTY, gVar.SysPara.QtyDP);
                this.txtTotalCountQTY.Text = gFun.Thousands(dblTotalCountQTY, gVar.SysPara.QtyDP);
                this.txtTotalBalanceQTY.Text = gFun.Thousands(dblTotalBalanceQTY, gVar.SysPara.QtyDP);
                // Without cost permission, the cost total texts keep whatever they held before,
                // and export sends those texts.
                if (gVar.gUser.CanViewCost())
                {
                    this.txtTotalBeginingCost.Text = gFun.Thousands(dblTotalBeginingCost, gVar.SysPara.AmountDP);
                    this.txtTotalPICost.Text = gFun.Thousands(dblTotalPICost, gVar.SysPara.AmountDP);
                    this.txtTotalPRCost.Text = gFun.Thousands(dblTotalPRCost, gVar.SysPara.AmountDP);
                    this.txtTotalSBCost.Text = gFun.Thousands(dblTotalSBCost, gVar.SysPara.AmountDP);
                    this.txtTotalSRCost.Text = gFun.Thousands(dblTotalSRCost, gVar.SysPara.AmountDP);
                    this.txtTotalISICost.Text = gFun.Thousands(dblTotalISICost, gVar.SysPara.AmountDP);
                    this.txtTotalISOCost.Text = gFun.Thousands(dblTotalISOCost, gVar.SysPara.AmountDP);
                    this.txtTotalTransInCost.Text = gFun.Thousands(dblTotalTransInCost, gVar.SysPara.AmountDP);
                    this.txtTotalTransOutCost.Text = gFun.Thousands(dblTotalTransOutCost, gVar.SysPara.AmountDP);
                    this.txtTotalCountCost.Text = gFun.Thousands(dblTotalCountCost, gVar.SysPara.AmountDP);
                    this.txtTotalBalanceCost.Text = gFun.Thousands(dblTotalBalanceCost, gVar.SysPara.AmountDP);
                }

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// set visible or invisible of controls
        /// </summary>
        /// <param name="blnVisible"></param>
        private void SetVisible(bool blnVisible)
        {
            // Hidden, not Collapsed, so the layout does not shift when results appear.
            try
            {
                if (blnVisible)
                {
                    this.scrPaging.Visibility = Visibility.Visible;
                    this.scrTotal.Visibility = Visibility.Visible;
                    this.grd.Visibility = Visibility.Visible;
                }
                else
                {
                    this.scrPaging.Visibility = Visibility.Hidden;
                    this.scrTotal.Visibility = Visibility.Hidden;
                    this.grd.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Clearing txtTotalRecords also makes export fail its record-count parse until a new load
        /// finishes.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtTotalRecords.Text = "";
                grd.ItemsSource = null;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// show goods info on data grid, depends on current page no
        /// </summary>
        /// <param name="intCurPage"></param>
        private void ShowGoodsForPaging(int intCurPage)
        {
            // Pages are computed by ceiling division. For example, 45 rows with a page size of 20
            // give 2 full pages plus a remainder of 5, so 3 pages. Zero rows still count as 1
            // page. The requested page is clamped locally, but mintCurPage is not updated with the
            // clamped value. The navigation buttons are then shown or hidden to suit the current
            // page.
            try
            {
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
                mintPageSize = intPageSize;
                mintTotal = mDataTable.Rows.Count;
                txtTotalRecords.Text = Convert.ToString(mintTotal);
                mintTotalPage = mintTotal / intPageSize;
                if ((mintTotal % intPageSize) > 0)
                {
                    mintTotalPage++;
                }
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();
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
                if (mintTotal > 0)
                {
                    // The offset for page 3 with 20 rows is 40, so rows 41–45 are shown when there
                    // are 45 rows.
                    grd.ItemsSource = gFun.DataTablePaging(mDataTable, (intCurPage - 1) * mintPageSize, mintPageSize).DefaultView;
                }
                else
                {
                    this.grd.ItemsSource = null;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Returned pushed keyboard for searching
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Return starts the same refresh as the Search button and is marked handled so it goes
            // no further.
            if (e.Key == Key.Return)
            {
                await RefreshGrid();
                e.Handled = true;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
             // From this point on, page-size changes take effect.
             mblnIsFirstTimeLoading = false;
        }

        /// <summary>
        /// double click a row to show goods detail
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // mstrGoodsID comes from grd_SelectionChanged. Nothing happens without detail
            // permission or a selected row.
            try
            {
                if (gVar.gUser.InventoryReportView == 1 || gVar.gUser.IsAdmin == 1)
                {

                    if (mstrGoodsID != null)
                    {
                        ShowDetail(sender, e, mstrGoodsID);
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

        }




        /// <summary>
        /// user leave the datagrid, close the popup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // gVar.SmallTooltip is shared across the application and is closed whenever the
            // pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// get first page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            // Page buttons only redraw from mDataTable and never query the database again.
            mintCurPage = 1;
            ShowGoodsForPaging(mintCurPage);
        }

        /// <summary>
        /// get last page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // mintTotalPage comes from the last ShowGoodsForPaging call.
            mintCurPage = mintTotalPage;
            ShowGoodsForPaging(mintCurPage);
        }

        /// <summary>
        /// get prev page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Redraws only when an earlier page exists. A value below 1 is reset to 1 without a
            // redraw.
            if (mintCurPage > 1)
            {
                mintCurPage--;
                ShowGoodsForPaging(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            //set index
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        /// <summary>
        /// show the goods inventory detail
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="strGoodsID"></param>
        private void ShowDetail(object sender, MouseButtonEventArgs e, string strGoodsID)
        {
            // The start date is required. The end date and warehouse may be null, and a warehouse
            // value of 0 is passed unchanged. The argument positions follow MainWindow.OpenTab:
            // the end date comes before the warehouse, and the start date comes last.
            string strWarehouseID = null;
            string strDateFrom = null;
            string strDateTo = null;
            try
            {
                if (cboWarehouse.SelectedValue == null)
                {
                    strWarehouseID = null;
                }
                else
                {
                    strWarehouseID = cboWarehouse.SelectedValue.ToString();
                }
                if (dateFrom.SelectedDate == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30296"));
                    return;
                }
                else
                {
                    strDateFrom = gFun.FormatDate((DateTime)dateFrom.SelectedDate);
                }
                if (dateTo.SelectedDate != null)
                {
                    strDateTo = gFun.FormatDate((DateTime)dateTo.SelectedDate);
                }
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 361, -1, strGoodsID, "1", strDateTo,  strWarehouseID, null, strDateFrom);

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

        }

        /// <summary>
        /// show stockIO detail
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The image's Tag is expected to hold the row's goods_id.
            string strGoodsID = (sender as Image).Tag.ToString();
            ShowDetail(sender, e, strGoodsID);
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copying is left to sysFun.CopyGridCell, which receives the event and the grid.
            sysFun.CopyGridCell(e, grd);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void txtCategory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Raises the button's Click event, so double-clicking the text opens the same category
            // dialog. Invoke runs synchronously on the UI thread.
            this.txtCategory.Dispatcher.Invoke(() => { btnSelectCategory.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); });
        }

        /// <summary>
        /// The dialog is modal, so the globals are read only after it closes. The ID and level are
        /// copied either way. The text is refreshed only when a name was set.
        /// </summary>
        private async void  btnSelectCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoodsFolder.GoodsCategoryWindow oWindow = new GoodsFolder.GoodsCategoryWindow();
                oWindow.Owner = (MainWindow)Window.GetWindow(this);
                await oWindow.InitAsync(362);
                oWindow.ShowDialog();
                mstrCurCategoryID = gVar.CategoryID;
                mstrCurCategoryName = gVar.CategoryName;
                mintCurCategoryLevel = gVar.CategoryLevel;
                if (mstrCurCategoryName != null)
                {
                    // Shows the full category path instead of just the chosen name.
                    this.txtCategory.Text = await GoodsClass.GetCategoryFullPath( mstrCurCategoryID,mstrCurCategoryName, mintCurCategoryLevel);
                    this.txtCategory.Visibility = Visibility.Visible;
                }
                else
                {
                    this.txtCategory.Visibility = Visibility.Visible;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        //if user delete a item,set the goods id to null, otherwise item will be highlighyed again when user click paging
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ItemsSource is a DataView, so each selected item is a DataRowView. A cleared
            // selection resets the tracked goods ID to null.
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView drv = (DataRowView)grd.SelectedItem;
                    mstrGoodsID = drv.Row["goods_id"].ToString();
                }
                else
                {
                    mstrGoodsID = null;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // Redraws only when a later page exists. Otherwise the page is pinned to the last
            // page.
            if (mintCurPage < mintTotalPage)
            {
                mintCurPage++;
                ShowGoodsForPaging(mintCurPage);
            }
            else if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
        }

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored while the control is still being set up. Later changes reset to page 1, save
            // the new size and redraw from the current mDataTable without querying the database
            // again.
            if (mblnIsFirstTimeLoading == false)
            {
                mintCurPage = 1;
                if (cboPageSize.SelectedValue == null)
                {
                    mintPageSize = 10;
                }
                else
                {
                    mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                    sysFun.WriteIniByMsgIDAndUser(362, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                }
                ShowGoodsForPaging(mintCurPage);
            }
        }
    }
}
