/*
 * Shows a stock ledger for one goods item: an opening-balance row followed by its valid stock
 * movements of the known voucher types in a date range, optionally limited to one warehouse and
 * batch, with running balances and, for users allowed to see cost, unit costs. InitAsync fills the
 * controls from local INI settings and caller arguments, loads the goods record to decide
 * double-unit and batch handling, sets column visibility and then calls RefreshData. RefreshData
 * is also reached from the search button, from Enter in the batch box and from a flagged reload on
 * Loaded. RefreshData may recalculate costs, then rebuilds the shared mcolIO collection from
 * LoadInitialData and a stock_io query, adds document numbers and counterparties fetched in bulk
 * by GetAllDocsTable, runs UpdateBalance and saves the chosen dates back to the INI file. The unit
 * and conversion-rate state set by LoadGoodsInfoAsync must be in place before any refresh, because
 * every quantity split and cost conversion reads it.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using seltalor.Util;
using MySqlConnector;


namespace seltalor.Inventory
{
    public partial class InventoryDetails : UserControl
    {
        /// <summary>
        /// InitializeComponent only builds the XAML controls; no data is loaded until the host
        /// calls InitAsync.
        /// </summary>
        public InventoryDetails()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Zero-based positions in grd.Columns. SetVisible and SetVisibleForUnitCost show and hide
        /// columns by these indexes, so they must follow the column order declared in the XAML. SU
        /// columns hold small-unit values and LU columns hold large-unit values.
        /// </summary>
        private const int INDEX_BATCH_NO = 6;
        private const int INDEX_EXPIRATION_DATE = 7;
        private const int INDEX_UNIT_COST_STOCK_IN_SU = 10;
        private const int INDEX_UNIT_COST_STOCK_OUT_SU = 12;
        private const int INDEX_UNIT_COST_BALANCE_SU = 14;
        private const int INDEX_LU = 15;
        private const int INDEX_QTY_STOCK_IN_LU = 16;
        private const int INDEX_UNIT_COST_STOCK_IN_LU = 17;
        private const int INDEX_QTY_STOCK_OUT_LU = 18;
        private const int INDEX_UNIT_COST_STOCK_OUT_LU = 19;
        private const int INDEX_QTY_BALANCE_LU = 20;
        private const int INDEX_UNIT_COST_BALANCE_LU = 21;

        /// <summary>
        /// Values of the voucher_type_id column of stock_io. GetAllDocsTable and RefreshData switch
        /// on them, and stock_io rows whose type is not a case label there are not shown.
        /// CONST_VOUCHER_TYPE_NONE only tags the opening-balance row built by LoadInitialData.
        /// </summary>
        private const int CONST_VOUCHER_TYPE_NONE = 1;
        private const int CONST_VOUCHER_TYPE_DELIVERY_RETURN = 3;
        private const int CONST_VOUCHER_TYPE_DELIVERY_PROCESSED = 4;
        private const int CONST_VOUCHER_TYPE_PURCHASE_INBOUND = 12;
        private const int CONST_VOUCHER_TYPE_CUSTOMER_RETUR_INBOUND = 13;
        private const int CONST_VOUCHER_TYPE_INTERNAL_INBOUND_INITIAL = 14;
        private const int CONST_VOUCHER_TYPE_INTERNAL_OUTBOUNT_INITIAL = 15;
        private const int CONST_VOUCHER_TYPE_GOODS_TRANSFER = 30;
        private const int CONST_VOUCHER_TYPE_STOCK_COUNT = 31;

        /// <summary>
        /// Passed to CostClass.CaculateAllCost and used as the key for the per-user SHOW_COST
        /// setting, which InitCtrls reads and RefreshData writes.
        /// </summary>
        private const int INVENTORY_DETAIL_MSG_ID = 361;
        /// <summary>
        /// INI section that holds the remembered date range under DATE_FROM_INVENTORY_DETAIL,
        /// SPECIFY_TO_DATE_INVENTORY_DETAIL and DATE_TO_INVENTORY_DETAIL.
        /// </summary>
        private const string INI_DEFAULT_DATE_SECTION = "DEFAULT_DATE";

        /// <summary>
        /// Running serial number shown in the SN column. RefreshData resets it to 0.
        /// LoadInitialData and each Add* helper increment it only when they actually append a row,
        /// so the rows read 1, 2, 3 without gaps.
        /// </summary>
        private int mintSN;

        //strWarehouseID: '0' means display for all warehouses
        private string mstrGoodsID;
        private string mstrWarehouseID;

        /// <summary>
        /// Unit data for the current goods, filled by LoadGoodsInfoAsync and copied into every
        /// ledger row. The big-unit fields are null when double units are off.
        /// </summary>
        private string mstrSmallUnitID;
        private string mstrSmallUnitName;
        private string mstrBigUnitID;
        private string mstrBigUnitName;
        /// <summary>
        /// True only when both the system parameter and the goods record enable double units. It
        /// controls the LU columns, the big-unit quantity splits and the LU costs.
        /// </summary>
        private bool mblnEnabledDoubleUnits;
        /// <summary>
        /// True only when both the system parameter and the goods record enable batch numbers. It
        /// adds the batch join, the batch column and the batch filter to the stock_io query.
        /// </summary>
        private bool mblnEnabledBatchNo;
        /// <summary>
        /// Number of small units in one big unit, rounded to ConversationRateDP, and 0 when double
        /// units are off. GetQtyBigUnit divides quantities by it, purchase prices in big units are
        /// divided by it, and SU costs are multiplied by it to get LU costs.
        /// </summary>
        private decimal mdecConvertionRate;
        /// <summary>
        /// Readable rate text built by LoadGoodsInfoAsync, shown in txtConversationRateNote and
        /// added to the export header after a localized label.
        /// </summary>
        private string mstrConvertionRateNote = "";
        /// <summary>
        /// Lets UserControl_Loaded skip its refresh on the first load, because InitAsync already
        /// loads the data.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// Grid rows in display order. Index 0 is the opening-balance row, and UpdateBalance adds
        /// up balances in this order.
        /// </summary>
        private ObservableCollection<InventoryIOClass> mcolIO =
            new ObservableCollection<InventoryIOClass>();

        /// <summary>
        /// Document lookup tables from GetAllDocsTable, kept between refreshes. They are passed
        /// back into GetAllDocsTable, so a category with no ids in one refresh keeps the table from
        /// an earlier refresh.
        /// </summary>
        private DataTable dtSB;
        private DataTable dtPI;
        private DataTable dtTransfer;
        private DataTable dtCount;
        private DataTable dtOtherInbound;
        private DataTable dtOtherOutbound;

        /// <summary>
        /// Has the same signature as DependencyObject.SetValue(DependencyProperty, object), so
        /// progressBar.SetValue can be queued through the Dispatcher.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        /// <summary>
        /// Entry point that the host calls after constructing the control. Null optional arguments
        /// keep the values InitCtrls took from the INI file, and non-null ones override them.
        /// strShowCost is parsed as an int and compared with gVar.YesNo.Yes. strToDate and
        /// strFromDate go through Convert.ToDateTime with the current culture. Any parse or
        /// database failure is shown in a message box, and the remaining steps are skipped.
        /// </summary>
        public async Task InitAsync(string strGoodsID, string strShowCost,
            string strToDate, string strWarehouseID,
            string? strBatchNo = null, string? strFromDate = null)
        {
            try
            {
                // Round-trips the id through long, so mstrGoodsID holds plain invariant digits;
                // for example, " +42" becomes "42". Later queries concatenate this text.
                // Non-numeric input throws here, before any control is touched.
                mstrGoodsID = long.Parse(strGoodsID, NumberStyles.Integer, CultureInfo.InvariantCulture)
                    .ToString(CultureInfo.InvariantCulture);
                // Must run before the argument handling below. It resets the combo, the dates and
                // the cost checkbox from the INI file, and the caller's values then override those
                // defaults.
                InitCtrls();
                SetProgressBarVisible(false);
                // With no warehouse given, keep whatever InitCtrls selected in the combo, or fall
                // back to 0.
                if (strWarehouseID == null)
                {
                    if (cboWarehouse.SelectedValue != null)
                    {
                        strWarehouseID = Convert.ToString(cboWarehouse.SelectedValue);
                    }
                    else
                    {
                        strWarehouseID = Convert.ToString(0);
                    }
                }

                mstrWarehouseID = strWarehouseID;
                // The combo selection is what the queries use, because RefreshData reads
                // cboWarehouse.SelectedValue.
                cboWarehouse.SelectedValue = strWarehouseID;
                // The caller can only switch cost display on, and only for users who may view
                // cost. Any value other than Yes leaves the INI-based choice in place.
                if (strShowCost != null)
                {
                    if (int.Parse(strShowCost) == gVar.YesNo.Yes)
                    {
                        if (gVar.gUser.CanViewCost())
                        {
                            if (chkShowCost.IsChecked == false)
                            {
                                chkShowCost.IsChecked = true;
                            }
                        }
                    }
                }
                // A to-date from the caller turns the inventory-date limit on and shows its
                // picker, even if the INI setting had the limit off.
                if (strToDate != null)
                {
                    chkSpecifyInventoryDate.IsChecked = true;
                    dateTo.Visibility = System.Windows.Visibility.Visible;
                    dateTo.SelectedDate = Convert.ToDateTime(strToDate);
                }
                if (strFromDate != null)
                {
                    dateFrom.SelectedDate = Convert.ToDateTime(strFromDate);
                }
                // Loads the unit and batch flags. SetVisible and RefreshData below depend on them,
                // so this await must finish first.
                await LoadGoodsInfoAsync(mstrGoodsID);

                // Batch text is ignored for goods without batch tracking: the batch box stays
                // hidden, and RefreshData filters by batch only when batch numbers are enabled.
                if (strBatchNo != null && mblnEnabledBatchNo)
                {
                    txtBatchNo.Text = strBatchNo;
                }

                SetVisible();
                // First data load. UserControl_Loaded skips its own refresh on this first load.
                await RefreshData();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs each time the control is loaded into the visual tree, for example when it is shown
        /// again. Only later loads refresh, and only while gVar.NeedRefresh_InventoryDetail is set;
        /// RefreshData clears that flag after it has added all rows. Exceptions are handled here
        /// because the handler is async void.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading == false)
                {
                    if (gVar.NeedRefresh_InventoryDetail)
                    {
                        await RefreshData();
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The flag is cleared after the first call whatever happened, so every later load
                // checks for a pending refresh. The cursor is reset here as well.
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }
                Mouse.OverrideCursor = null;
            }
        }

        #region ProgressBar
        /// <summary>
        /// Static, so it is shared by all instances. InitCtrls points it at progressBar.SetValue.
        /// Dispatcher.Invoke throws if ShowProgressBar runs while it is still null.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;

        /// <summary>
        /// Sets the bar value through the Dispatcher at Background priority, which is below render
        /// priority. Pending rendering is therefore processed before the value changes, even while
        /// a long task is running on the UI thread. dblProgress goes straight to
        /// ProgressBar.ValueProperty, for example 0 at the start and 100 at the end.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background,
                new object[] { ProgressBar.ValueProperty, dblProgress });
        }

        /// <summary>
        /// Showing the bar also resets it to 0. Hiding it collapses it so it takes no layout space.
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
        #endregion ProgressBar

        /// <summary>
        /// Closes the shared gVar.SmallTooltip when the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }
        /// <summary>
        /// Applies batch and double-unit visibility from the goods flags, so it must run after
        /// LoadGoodsInfoAsync. Batch parts are collapsed first and shown again only when enabled,
        /// and the LU parts are set in both branches, so loading another goods item leaves no stale
        /// columns.
        /// </summary>
        private void SetVisible()
        {
            try
            {
                grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                txtBatchNo.Visibility = Visibility.Collapsed;
                if (mblnEnabledBatchNo)
                {
                    txtBatchNo.Visibility = Visibility.Visible;
                    grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible;
                    // The expiration column is shown only together with the batch column, never on
                    // its own.
                    if (gVar.SysPara.EnabledExpirationDate)
                    {
                        grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible;
                    }
                }
                if (mblnEnabledDoubleUnits)
                {
                    txtInventoryLU.Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[INDEX_LU].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_QTY_STOCK_IN_LU].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_QTY_STOCK_OUT_LU].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_QTY_BALANCE_LU].Visibility = Visibility.Visible;
                }
                else
                {
                    txtInventoryLU.Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[INDEX_LU].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_QTY_STOCK_IN_LU].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_QTY_STOCK_OUT_LU].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_QTY_BALANCE_LU].Visibility = Visibility.Collapsed;
                }
                // The cost columns depend on both the units and the show-cost choice, so they are
                // handled separately. RefreshData also calls that method on its own.
                SetVisibleForUnitCost();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hides every unit-cost column and the recost panel. It then shows the SU cost columns
        /// when NeedShowCost is true, and the LU cost columns only if double units are also on. It
        /// is called from SetVisible and at the start of each RefreshData, so a change to
        /// chkShowCost takes effect on the next search.
        /// </summary>
        private void SetVisibleForUnitCost()
        {
            try
            {
                spRecost.Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_UNIT_COST_STOCK_IN_SU].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_UNIT_COST_STOCK_OUT_SU].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_UNIT_COST_BALANCE_SU].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_UNIT_COST_STOCK_IN_LU].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_UNIT_COST_STOCK_OUT_LU].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_UNIT_COST_BALANCE_LU].Visibility = Visibility.Collapsed;




                if (NeedShowCost())
                {

                    // Recalculation is offered only to admins or users with the recalculate right,
                    // and only while costs are displayed.
                    if (gVar.gUser.IsAdmin == gVar.YesNo.Yes || gVar.gUser.CanRecalculateCost == gVar.YesNo.Yes)
                    {
                        spRecost.Visibility = Visibility.Visible;
                    }
                    grd.Columns[INDEX_UNIT_COST_STOCK_IN_SU].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_UNIT_COST_STOCK_OUT_SU].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_UNIT_COST_BALANCE_SU].Visibility = Visibility.Visible;
                    if (mblnEnabledDoubleUnits)
                    {
                        grd.Columns[INDEX_UNIT_COST_STOCK_IN_LU].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_UNIT_COST_STOCK_OUT_LU].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_UNIT_COST_BALANCE_LU].Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Resets the controls to their defaults. It clears the rows, reloads the warehouse combo,
        /// restores the dates and the show-cost choice from the INI file, binds the grid and hooks
        /// up the progress bar delegate. An exception at any step skips the steps after it.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                mcolIO.Clear();
                WarehouseUtil.cboLoadWarehousesWithTextAll(cboWarehouse, 0);

                // A stored from-date is used only if it parses as a date. An empty or invalid
                // value falls back to the first day of the previous month.
                string ini_DATE_FROM_INVENTORY_DETAIL = gVar.giniLocal.ReadString(INI_DEFAULT_DATE_SECTION, "DATE_FROM_INVENTORY_DETAIL", "");
                if (ini_DATE_FROM_INVENTORY_DETAIL.Length > 0 && gFun.IsDate(ini_DATE_FROM_INVENTORY_DETAIL))
                {
                    dateFrom.SelectedDate = gFun.StrToDate(ini_DATE_FROM_INVENTORY_DETAIL);
                }
                else
                {
                    // On the 17th of a month, AddDays(-16) reaches the 1st, and AddMonths(-1) then
                    // moves to the 1st of the month before. The current time of day is kept.
                    dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-1);
                }
                // Whether the to-date limit is active is stored separately from the date itself.
                // When the limit is off, the picker is hidden and set to now.
                if (gVar.giniLocal.ReadInt(INI_DEFAULT_DATE_SECTION, "SPECIFY_TO_DATE_INVENTORY_DETAIL", gVar.YesNo.No) == gVar.YesNo.Yes)
                {
                    chkSpecifyInventoryDate.IsChecked = true;
                    SetVisibleInventoryDate(true);
                    string ini_DATE_TO_INVENTORY_DETAIL = gVar.giniLocal.ReadString(INI_DEFAULT_DATE_SECTION, "DATE_TO_INVENTORY_DETAIL", "");
                    if (ini_DATE_TO_INVENTORY_DETAIL.Length > 0 && gFun.IsDate(ini_DATE_TO_INVENTORY_DETAIL))
                    {
                        dateTo.SelectedDate = gFun.StrToDate(ini_DATE_TO_INVENTORY_DETAIL);
                    }
                    else
                    {
                        dateTo.SelectedDate = DateTime.Now;
                    }
                }
                else
                {
                    chkSpecifyInventoryDate.IsChecked = false;
                    dateTo.SelectedDate = DateTime.Now;
                    SetVisibleInventoryDate(false);
                }
                // Cost display starts off and hidden. It is offered only to users who can view
                // cost, and the last choice is stored per user under INVENTORY_DETAIL_MSG_ID.
                chkShowCost.Visibility = Visibility.Collapsed;
                chkShowCost.IsChecked = false;
                if (gVar.gUser.CanViewCost())
                {
                    chkShowCost.Visibility = System.Windows.Visibility.Visible;
                    // int.Parse throws if the stored value is not a number. That aborts the rest
                    // of InitCtrls, including the grid binding and the progress bar setup.
                    if (int.Parse(sysFun.ReadIniByMsgIDAndUser(INVENTORY_DETAIL_MSG_ID, "SHOW_COST", "0")) == gVar.YesNo.Yes)
                    {
                        chkShowCost.IsChecked = true;
                    }
                }
                else
                {
                    spRecost.Visibility = Visibility.Collapsed;
                }
                // Setting the source to null first forces the grid to rebind, even when the source
                // is already mcolIO.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolIO;
                // The model and spec boxes follow system parameters, not the goods record.
                if (gVar.SysPara.EnabledModel)
                {
                    spModel.Visibility = Visibility.Visible;
                }
                else
                {
                    spModel.Visibility = Visibility.Collapsed;
                }
                if (gVar.SysPara.EnabledSpec)
                {
                    spSpec.Visibility = Visibility.Visible;
                }
                else
                {
                    spSpec.Visibility = Visibility.Collapsed;
                }
                // Must be assigned before any ShowProgressBar call. The bar is then set to Hidden,
                // which keeps its layout space, unlike Collapsed.
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                progressBar.Visibility = Visibility.Hidden;
                ShowProgressBar(0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// Reads the goods row, joined with brand and both unit names, and stores the unit, batch
        /// and double-unit settings on the control. If no goods row matches, the text boxes and
        /// fields keep their previous values. Errors are shown in a message box and not rethrown,
        /// so InitAsync goes on with whatever state is left.
        /// </summary>
        private async Task LoadGoodsInfoAsync(string strGoodsID)
        {
            try
            {
                // The left joins keep the goods row even when the brand or a unit is missing. The
                // missing unit names are then DBNull, which ToString turns into empty strings.
                string sql = @"select goods.*, brand.brand_name, tblSmallUnit.unit_name as SmallUnitName, tblBigUnit.unit_name as BigUnitName 
                            from goods 
                            left join brand on brand.brand_id=goods.brand_id
                            left join unit as tblSmallUnit on tblSmallUnit.unit_id=goods.small_unit_id 
                            left join unit as tblBigUnit on tblBigUnit.unit_id=goods.big_unit_id
                            where goods_id=@goods_id";

                // The using declarations dispose the reader, the command and the connection, in
                // reverse order, when the method exits.
                using var conn = await MySqlUtil.GetOpenConnectionAsync();
                using var cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@goods_id", long.Parse(strGoodsID, NumberStyles.Integer, CultureInfo.InvariantCulture));
                cmd.CommandTimeout = 100;
                using var dr = await cmd.ExecuteReaderAsync();
                if (await dr.ReadAsync())
                {
                    this.txtGoodsCode.Text = dr["goods_code"].ToString();
                    this.txtGoodsName.Text = dr["goods_name"].ToString();
                    // Model and spec may be null. A null value leaves the box text unchanged.
                    if (dr["model"] != DBNull.Value)
                    {
                        this.txtModel.Text = dr["model"].ToString();
                    }
                    if (dr["spec"] != DBNull.Value)
                    {
                        this.txtSpec.Text = dr["spec"].ToString();
                    }

                    mstrSmallUnitID = dr["small_unit_id"].ToString();
                    mstrSmallUnitName = dr["SmallUnitName"].ToString();
                    // Both the system switch and the goods flag must be on. A null
                    // enabled_batch_no becomes an empty string, and int.Parse then throws.
                    mblnEnabledBatchNo = (gVar.SysPara.EnabledBatchNo && int.Parse(dr["enabled_batch_no"].ToString()) == gVar.YesNo.Yes);
                    // Double units need both the goods flag and the system switch. Otherwise all
                    // big-unit state is cleared and the rate set to 0.
                    if (int.Parse(dr["enabled_double_units"].ToString()) == gVar.YesNo.Yes
                    && gVar.SysPara.EnabledDoubleUnits == true)
                    {
                        mblnEnabledDoubleUnits = true;
                        spConversationRate.Visibility = Visibility.Visible;
                        mstrBigUnitID = dr["big_unit_id"].ToString();
                        mstrBigUnitName = dr["BigUnitName"].ToString();
                        // The rounded rate is the value GetQtyBigUnit divides by and the LU costs
                        // are multiplied by.
                        mdecConvertionRate = gFun.MyRound(decimal.Parse(dr["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                        // Builds text such as 1box=12pcs from the big-unit name, the rate and the
                        // small-unit name.
                        mstrConvertionRateNote = "1" + mstrBigUnitName + "=" + mdecConvertionRate.ToString() + mstrSmallUnitName;
                        this.txtConversationRateNote.Text = mstrConvertionRateNote;
                    }
                    else
                    {
                        mblnEnabledDoubleUnits = false;
                        spConversationRate.Visibility = Visibility.Collapsed;
                        mstrBigUnitID = null;
                        mstrBigUnitName = null;
                        mdecConvertionRate = 0;
                    }
                }



            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// True only when the user may view cost and chkShowCost is checked. It is evaluated again
        /// at every cost decision rather than cached.
        /// </summary>
        private bool NeedShowCost()
        {
            if (gVar.gUser.CanViewCost())
            {
                if (this.chkShowCost.IsChecked == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Appends the opening row for the range that starts at strDateFrom. Its quantity is the
        /// goods_initial total plus all valid stock_io quantities dated before strDateFrom, in the
        /// chosen warehouse, or in all warehouses when strWarehouseID is 0. With cost shown, the
        /// opening unit cost is the latest avg_unit_cost_su before strDateFrom, or else an initial
        /// unit cost. strWarehouseID must be numeric because int.Parse decides the filter.
        /// </summary>
        private async Task<bool> LoadInitialData(string strGoodsID, string strWarehouseID, string strDateFrom)
        {
            bool success = false;
            try
            {
                bool blnSpecifyWarehouse = false;
                string strSql = "select sum(initial_qty) as total_initial_qty from goods_initial "
                    + " where goods_id=" + strGoodsID;
                if (int.Parse(strWarehouseID) != 0)
                {
                    blnSpecifyWarehouse = true;
                    strSql += " and warehouse_id=" + strWarehouseID;
                }
                // A null or empty result, for example when no goods_initial rows match, counts as
                // 0.
                string? strTotalInitialQty = await MySqlUtil.GetSingleValueAsync(strSql);
                if (strTotalInitialQty == null || strTotalInitialQty.Length <= 0)
                {
                    strTotalInitialQty = "0";
                }
                // qty_small_unit is signed, so this sum is the net movement before the range
                // start. The comparison is strict (<), so a movement at exactly strDateFrom
                // belongs to the range and not to the opening quantity.
                strSql = "select sum(qty_small_unit) from stock_io ";
                strSql += " where goods_id=" + strGoodsID + " and is_valid=" + gVar.YesNo.Yes;
                if (blnSpecifyWarehouse)
                {
                    strSql += " and warehouse_id=" + strWarehouseID;
                }

                strSql = strSql + " and voucher_date" + "<" + gFun.SngQuote(strDateFrom);
                string? strQtyBeforeDateFrom = await MySqlUtil.GetSingleValueAsync(strSql);


                if (strQtyBeforeDateFrom == null || strQtyBeforeDateFrom.Length <= 0)
                {
                    strQtyBeforeDateFrom = "0";
                }
                // Example: initial 100 plus a net -30 before the start gives an opening quantity
                // of 70, rounded to QtyDP.
                decimal delTotalQtySmallUnit = gFun.MyRound(
                    decimal.Parse(strTotalInitialQty) + decimal.Parse(strQtyBeforeDateFrom),
                    gVar.SysPara.QtyDP);

                string strUnitCost = "";
                if (NeedShowCost())
                {
                    // Latest average cost before the range. Ordering by voucher_date and then
                    // row_id, both descending, and taking one row picks the last movement; row_id
                    // breaks ties between rows with the same date.
                    strSql = "select avg_unit_cost_su from stock_io ";
                    strSql += " where owner_id=" + gVar.gstrOwnerID + " and goods_id=" + strGoodsID + " and is_valid=" + gVar.YesNo.Yes;
                    if (blnSpecifyWarehouse)
                    {
                        strSql += " and warehouse_id=" + strWarehouseID;
                    }

                    strSql = strSql + " and voucher_date" + "<" + gFun.SngQuote(strDateFrom);
                    strSql += " order by voucher_date desc,row_id desc limit 1";
                    strUnitCost = await MySqlUtil.GetSingleValueAsync(strSql);

                    // With no earlier movement, the cost falls back to the initial cost of the
                    // warehouse, or of the goods record when all warehouses are shown. If that is
                    // empty as well, the cost is shown as 0.
                    if (strUnitCost == null || strUnitCost.Length <= 0)
                    {
                        //can not find unit cost before date from
                        if (blnSpecifyWarehouse)
                        {
                            //get unit cost from goods_initial
                            strSql = "select initial_unit_cost"
                                + " from goods_initial"
                                + " where goods_id= " + strGoodsID + " and warehouse_id=" + strWarehouseID
                                + " and owner_id=" + gVar.gstrOwnerID;
                        }
                        else
                        {
                            //get unit cost from goods
                            strSql = "select initial_unit_cost"
                                + " from goods where goods_id= " + strGoodsID
                                + " and owner_id=" + gVar.gstrOwnerID;
                        }
                        strUnitCost = await MySqlUtil.GetSingleValueAsync(strSql);
                    }
                    if (strUnitCost != null && strUnitCost.Length > 0)
                    {
                        // Formatted with thousands separators to UnitCostDP. This text is parsed
                        // again below for the LU cost.
                        strUnitCost = gFun.Thousands(decimal.Parse(strUnitCost), gVar.SysPara.UnitCostDP);
                    }
                    else
                    {
                        strUnitCost = "0";
                    }
                }

                // The counter advances once, for this single opening row.
                mintSN += 1;

                InventoryIOClass ioVoucher = new InventoryIOClass();
                ioVoucher.SN = mintSN.ToString();
                // For the opening row, the date column holds a localized label instead of a date.
                ioVoucher.VoucherDate = gFun.ReadTextFromLanguage("10616");//初始,beginning of period
                ioVoucher.VoucherTypeID = CONST_VOUCHER_TYPE_NONE.ToString();
                ioVoucher.VoucherTypeName = null;
                ioVoucher.VoucherNo = null;
                ioVoucher.SmallUnitID = mstrSmallUnitID;
                ioVoucher.SmallUnitName = mstrSmallUnitName;
                ioVoucher.WarehouseID = strWarehouseID;
                ioVoucher.WarehouseName = cboWarehouse.Text;
                // Added and balance quantities both hold the opening total, so UpdateBalance
                // starts its running sum from it.
                ioVoucher.AddedQtySmallUnit = delTotalQtySmallUnit.ToString();
                ioVoucher.BalanceSmallUnit = delTotalQtySmallUnit.ToString();
                if (NeedShowCost())
                {
                    // The LU cost is the SU cost times the conversion rate; for example, 2.50
                    // times 12 is 30.00.
                    ioVoucher.UnitCostBalanceSU = gVar.PrimaryCurrency.CurrencySymbol + strUnitCost;
                    if (mblnEnabledDoubleUnits)
                    {
                        ioVoucher.UnitCostBalanceLU = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decimal.Parse(strUnitCost) * mdecConvertionRate, gVar.SysPara.UnitCostDP);
                    }
                }

                // The opening row only gets a big-unit split of its added quantity here. Its
                // big-unit balance is filled later by UpdateBalance.
                if (gVar.SysPara.EnabledDoubleUnits && mblnEnabledDoubleUnits)
                {
                    ioVoucher.BigUnitID = mstrBigUnitID;
                    ioVoucher.BigUnitName = mstrBigUnitName;
                    ioVoucher.AddedQtyBigUnit = GetQtyBigUnit(ioVoucher.AddedQtySmallUnit,
                        ioVoucher.SmallUnitName, ioVoucher.BigUnitName, mdecConvertionRate, false);
                }
                mcolIO.Add(ioVoucher);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return success;
        }
        /// <summary>
        /// Completes a sales-document row. It finds the row of dtDoc whose sbid equals strSbid,
        /// sets SN, the document number and the customer name, and appends oVoucher to mcolIO. It
        /// returns false when no row matches or on any error, including a null dtDoc. RefreshData
        /// then stops adding rows, skips UpdateBalance and does not save the settings.
        /// </summary>
        private bool AddSB(DataTable dtDoc, InventoryIOClass oVoucher, string strSbid)
        {
            int i;
            int sbid;
            string numberValue;
            bool success = false;
            try
            {
                sbid = int.Parse(strSbid);
                for (i = 0; i < dtDoc.Rows.Count; i++)
                {
                    if (int.Parse(dtDoc.Rows[i]["sbid"].ToString()) == sbid)
                    {
                        mintSN += 1;
                        oVoucher.SN = mintSN.ToString();
                        // With gVar.gblnIsInstalledInternationalSW set, non-return documents show
                        // invoice_no instead of voucher_no. Return documents keep voucher_no.
                        if (gVar.gblnIsInstalledInternationalSW
                            && int.Parse(dtDoc.Rows[i]["is_return"].ToString()) == gVar.YesNo.No)
                        {
                            numberValue = dtDoc.Rows[i]["invoice_no"].ToString();//commercial invoice No
                        }
                        else
                        {
                            numberValue = dtDoc.Rows[i]["voucher_no"].ToString();
                        }
                        oVoucher.VoucherNo = numberValue;
                        oVoucher.CustomerOrSupplier = dtDoc.Rows[i]["customer_name"].ToString();
                        mcolIO.Add(oVoucher);
                        success = true;
                        // Stops at the first match, so each stock_io row is appended at most once.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// The same lookup for purchase documents, keyed by piid. The counterparty is cs_name,
        /// which is empty when the left join found no supplier. A false result makes RefreshData
        /// stop, as with AddSB.
        /// </summary>
        private bool AddPI(DataTable dtDoc, InventoryIOClass oVoucher, string strId)
        {
            int i, id;
            bool success = false;
            try
            {
                id = int.Parse(strId);
                for (i = 0; i < dtDoc.Rows.Count; i++)
                {
                    if (int.Parse(dtDoc.Rows[i]["piid"].ToString()) == id)
                    {
                        mintSN += 1;
                        oVoucher.SN = mintSN.ToString();
                        oVoucher.VoucherNo = dtDoc.Rows[i]["voucher_no"].ToString();
                        oVoucher.CustomerOrSupplier = dtDoc.Rows[i]["cs_name"].ToString();
                        mcolIO.Add(oVoucher);
                        success = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return success;
        }


        /// <summary>
        /// Exports the rows currently in mcolIO together with the header fields on screen. It does
        /// not refresh first, so the export matches what the grid shows.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDateFrom = null;
            string strDateTo = "";
            string strWarehouseName = null;
            try
            {
                // An empty ledger shows a localized message, and nothing is exported.
                if (mcolIO.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }
                btnExport.IsEnabled = false;

                Mouse.OverrideCursor = Cursors.Wait;
                progressBar.Visibility = System.Windows.Visibility.Visible;
                ShowProgressBar(0);

                if (cboWarehouse.SelectedValue != null)
                {
                    strWarehouseName = cboWarehouse.Text.ToString();
                }
                if (dateFrom.SelectedDate != null)
                {
                    strDateFrom = gFun.FormatDate((DateTime)dateFrom.SelectedDate);
                }
                // The to-date is exported only while the limit is active; otherwise it stays an
                // empty string. strDateFrom and strWarehouseName stay null if nothing is selected.
                if (chkSpecifyInventoryDate.IsChecked == true)
                {
                    if (dateTo.SelectedDate != null)
                    {
                        strDateTo = gFun.FormatDate((DateTime)dateTo.SelectedDate);
                    }
                }

                String strConvertionRate;
                if (mblnEnabledDoubleUnits)
                {
                    strConvertionRate = gFun.ReadTextFromLanguage("11502") + mstrConvertionRateNote;
                }
                else
                {
                    strConvertionRate = "";
                }

                // The bar is hidden only when ExcelHelper reports success. The finally block
                // restores the button and the cursor either way.
                if (ExcelHelper.ExportInventoryReportDetail(this, mcolIO,
                    txtGoodsCode.Text, txtGoodsName.Text,
                    txtModel.Text, txtSpec.Text, strConvertionRate,
                    strWarehouseName, strDateFrom, strDateTo,
                    txtTotalQty.Text, mblnEnabledDoubleUnits,
                    NeedShowCost(), mblnEnabledBatchNo) == true)
                {
                    progressBar.Visibility = System.Windows.Visibility.Hidden;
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

        /// <summary>
        /// async void handler, so exceptions are caught here. The wait cursor is cleared in finally
        /// even when RefreshData returns early.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                await RefreshData();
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

        private void dateFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Completes a goods-transfer row by matching row_id. Transfers have no counterparty. As
        /// with AddSB, false makes RefreshData stop adding rows.
        /// </summary>
        private bool AddGoodsTransfer(DataTable dtDoc, InventoryIOClass oVoucher, string strId)
        {
            int i;
            int rowId;
            bool success = false;
            try
            {
                rowId = int.Parse(strId);
                for (i = 0; i < dtDoc.Rows.Count; i++)
                {
                    if (int.Parse(dtDoc.Rows[i]["row_id"].ToString()) == rowId)
                    {
                        mintSN += 1;
                        oVoucher.SN = mintSN.ToString();
                        oVoucher.VoucherNo = dtDoc.Rows[i]["voucher_no"].ToString();
                        oVoucher.CustomerOrSupplier = null;
                        mcolIO.Add(oVoucher);
                        success = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return success;
        }


        /// <summary>
        /// The same lookup for stock-count documents, matched by row_id, with no counterparty.
        /// </summary>
        private bool AddStockCount(DataTable dtDoc, InventoryIOClass oVoucher, string strId)
        {
            int i;
            int rowId;
            bool success = false;
            try
            {
                rowId = int.Parse(strId);
                for (i = 0; i < dtDoc.Rows.Count; i++)
                {
                    if (int.Parse(dtDoc.Rows[i]["row_id"].ToString()) == rowId)
                    {
                        mintSN += 1;
                        oVoucher.SN = mintSN.ToString();
                        oVoucher.VoucherNo = dtDoc.Rows[i]["voucher_no"].ToString();
                        oVoucher.CustomerOrSupplier = null;
                        mcolIO.Add(oVoucher);
                        success = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Shared by internal inbound and outbound documents. The matched row's handled_by_name
        /// fills the counterparty column; it comes from the employee left join and is empty when
        /// there is no employee.
        /// </summary>
        private bool AddOtherInboundOutbound(DataTable dtDoc, InventoryIOClass oVoucher, string strId)
        {
            int i;
            int rowId;
            bool success = false;
            try
            {
                rowId = int.Parse(strId);
                for (i = 0; i < dtDoc.Rows.Count; i++)
                {
                    if (int.Parse(dtDoc.Rows[i]["row_id"].ToString()) == rowId)
                    {
                        mintSN += 1;
                        oVoucher.SN = mintSN.ToString();
                        oVoucher.VoucherNo = dtDoc.Rows[i]["voucher_no"].ToString();
                        oVoucher.CustomerOrSupplier = dtDoc.Rows[i]["handled_by_name"].ToString();
                        mcolIO.Add(oVoucher);
                        success = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Only toggles the to-date picker. Whether the limit applies is read from
        /// chkSpecifyInventoryDate when a refresh runs.
        /// </summary>
        private void SetVisibleInventoryDate(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    dateTo.Visibility = Visibility.Visible;
                }
                else
                {
                    dateTo.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Checkbox events only change the picker's visibility. The data reloads on the next
        /// search.
        /// </summary>
        private void chkSpecifyInventoryDate_Checked(object sender, RoutedEventArgs e)
        {
            SetVisibleInventoryDate(true);
        }

        private void chkSpecifyInventoryDate_Unchecked(object sender, RoutedEventArgs e)
        {
            SetVisibleInventoryDate(false);
        }
        /// <summary>
        /// After a confirmation, recalculates the cost history of this goods. It sets
        /// avg_unit_cost_su to 0 and the recalculation flags on all of its stock_io rows for the
        /// owner, runs CostClass.CaculateAllCost for this goods only, and then reloads the ledger.
        /// It returns early without a message when no rows were updated or the calculation returns
        /// false. The finally block re-enables the button that raised the event.
        /// </summary>
        private async void btnRecost_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The prompt shows two localized texts and the goods code. Any answer other than
                // Yes cancels before anything changes.
                if (MessageBox.Show(gFun.ReadTextFromLanguage("11496") + "\n" + gFun.ReadTextFromLanguage("30213") + this.txtGoodsCode.Text, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                var btn = sender as Button;
                btn.IsEnabled = false;
                ShowProgressBar(0);
                SetProgressBarVisible(true);
                string strSql = "update stock_io "
                                + " set avg_unit_cost_su=0,need_update_purchase_avg_cost=1"
                                + ",stock_io.need_update_cost_after_now=1,stock_io.is_new=1"
                                + " where owner_id=" + gVar.gstrOwnerID + " and goods_id=" + mstrGoodsID;
                if (await MySqlUtil.ExecuteNonQueryAsync(strSql) <= 0)
                {
                    return;
                }

                // CaculateAllCost receives the ids as a parenthesized list, for example (42) for
                // this single goods.
                string goodsIDList = "(" + mstrGoodsID + ")";
                if (! await CostClass.CaculateAllCost(INVENTORY_DETAIL_MSG_ID, this, true, goodsIDList, null, null))
                {
                    return;
                }
                // RefreshData runs CaculateAllCost again while costs are shown, then rebuilds the
                // rows from the updated stock_io values.
                await RefreshData();
                ShowProgressBar(100);
                MessageBox.Show(gFun.ReadTextFromLanguage("11497"));
                SetProgressBarVisible(false);
                return;
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                var btn = sender as Button;
                btn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Enter in the batch box raises the search button's Click event, so filtering by batch
        /// takes the same path as clicking Search.
        /// </summary>
        private void txtBatchNo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
        /// <summary>
        /// Copies the clicked cell of grd through sysFun.CopyGridCell.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, this.grd);
        }

        /// <summary>
        /// Splits a small-unit quantity into whole big units plus a small-unit remainder. Example
        /// with rate 12: 25 gives "2 box + 1 pcs", and 24 gives "2", or "2 box" when
        /// blnReturnWithUnit is true. For negative input both parts are negative, because the int
        /// cast truncates toward zero and decimal % takes the sign of the dividend, so -25 gives
        /// "-2 box + -1 pcs". A zero rate throws on division; the message is shown and null is
        /// returned.
        /// </summary>
        private string GetQtyBigUnit(string strQtySmallUnit, string strSmallUnit, string strBigUnit, decimal decConvertionRate, bool blnReturnWithUnit)
        {
            string? strQtyBigUnit = null;

            try
            {
                // The cast truncates; for example, 25 / 12 = 2.083 becomes 2. A result beyond the
                // int range throws OverflowException, which the catch below shows.
                int intQtyBigUnit = (int)(decimal.Parse(strQtySmallUnit) / decConvertionRate);
                decimal decQtySmallUnit = decimal.Parse(strQtySmallUnit) % decConvertionRate;

                // A whole number of big units comes back as a bare number unless blnReturnWithUnit
                // is set. UpdateBalance tests the result with gFun.IsDecimal to decide whether to
                // append the unit name.
                if (decQtySmallUnit != 0)
                {
                    strQtyBigUnit = intQtyBigUnit + " " + strBigUnit + " + " + gFun.MyRound(decQtySmallUnit, gVar.SysPara.QtyDP) + " " + strSmallUnit;
                }
                else
                {
                    strQtyBigUnit = intQtyBigUnit.ToString();
                    if (blnReturnWithUnit)
                    {
                        strQtyBigUnit = strQtyBigUnit + " " + strBigUnit;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strQtyBigUnit;
        }

        /// <summary>
        /// Bundles the tables that GetAllDocsTable loads, because an async method cannot hand them
        /// back through out or ref parameters.
        /// </summary>
        public class DocsTables
        {
            public DataTable dtStockIO { get; set; }
            public DataTable dtSB { get; set; }
            public DataTable dtPI { get; set; }
            public DataTable dtTransfer { get; set; }
            public DataTable dtCount { get; set; }
            public DataTable dtOtherInbound { get; set; }
            public DataTable dtOtherOutbound { get; set; }
        }
        /// <summary>
        /// Collects the voucher ids of dtStockIO into one comma-separated list per document
        /// category, such as "5,9,12", then runs one query per non-empty list to fetch document
        /// numbers and counterparties for the owner. Delivery return and processed rows share the
        /// sb lookup, and both inbound types share the pi lookup. The parameters shadow the fields
        /// of the same name, so the fields change only when RefreshData copies the result back. On
        /// error, the message is shown and a result with all tables null is returned.
        /// </summary>
        private async Task<DocsTables> GetAllDocsTable(DataTable dtStockIO, DataTable dtSB, DataTable dtPI,
            DataTable dtTransfer, DataTable dtCount, DataTable dtOtherInbound, DataTable dtOtherOutbound)
        {
            int i;
            int voucher_type_id;
            string voucher_id;

            string strAllSbid = "";
            string allPiid = "";
            string strAllTransferID = "";
            string strAllCountID = "";
            string strAllOtherInboundID = "";
            string strAllOtherOutboundID = "";

            var result = new DocsTables();
            try
            {


                for (i = 0; i < dtStockIO.Rows.Count; i++)
                {
                    // int.Parse throws on a null type. Unknown types are skipped, matching the
                    // default case in RefreshData.
                    voucher_type_id = int.Parse(dtStockIO.Rows[i]["voucher_type_id"].ToString());
                    voucher_id = dtStockIO.Rows[i]["voucher_id"].ToString();
                    switch (voucher_type_id)
                    {
                        case CONST_VOUCHER_TYPE_DELIVERY_RETURN:
                        case CONST_VOUCHER_TYPE_DELIVERY_PROCESSED:
                            //发货
                            if (strAllSbid.Length > 0)
                            {
                                strAllSbid += ",";
                            }
                            strAllSbid += voucher_id;
                            break;
                        case CONST_VOUCHER_TYPE_CUSTOMER_RETUR_INBOUND:
                        case CONST_VOUCHER_TYPE_PURCHASE_INBOUND:
                            if (allPiid.Length > 0)
                            {
                                allPiid += ",";
                            }
                            allPiid += voucher_id;
                            break;
                        case CONST_VOUCHER_TYPE_GOODS_TRANSFER:
                            if (strAllTransferID.Length > 0)
                            {
                                strAllTransferID += ",";
                            }
                            strAllTransferID += voucher_id;
                            break;
                        case CONST_VOUCHER_TYPE_STOCK_COUNT:
                            if (strAllCountID.Length > 0)
                            {
                                strAllCountID += ",";
                            }
                            strAllCountID += voucher_id;
                            break;
                        case CONST_VOUCHER_TYPE_INTERNAL_INBOUND_INITIAL:
                            if (strAllOtherInboundID.Length > 0)
                            {
                                strAllOtherInboundID += ",";
                            }
                            strAllOtherInboundID += voucher_id;
                            break;
                        case CONST_VOUCHER_TYPE_INTERNAL_OUTBOUNT_INITIAL:
                            if (strAllOtherOutboundID.Length > 0)
                            {
                                strAllOtherOutboundID += ",";
                            }
                            strAllOtherOutboundID += voucher_id;
                            break;
                        default:
                            //nothing to do
                            break;
                    }
                }
                if (strAllSbid.Length > 0)
                {
                    // An id can repeat in the IN list when a document has several stock_io rows.
                    // The case expression replaces the name of customers whose is_reserved is 2 or
                    // 1 with localized texts, and other customers show cs_name. The inner join
                    // drops sales documents that have no matching customer row, and AddSB then
                    // finds no match for them.
                    string strSql = "select distinct sb.sbid,sb.is_return,sb.invoice_no,sb.voucher_no, "
                        + @" (case when customer_supplier.is_reserved=2"
                        + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10518"))
                        + " when customer_supplier.is_reserved=1"
                        + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10519"))
                        + " else customer_supplier.cs_name end) as customer_name "
                        + " from sb inner join customer_supplier on sb.customer_id=customer_supplier.row_id "
                        + " where sb.sbid in (" + strAllSbid + ") and sb.owner_id=" + gVar.gstrOwnerID;
                    dtSB = await MySqlUtil.GetDataTableAsync(strSql);
                }

                //采购入库
                if (allPiid.Length > 0)
                {
                    // The left join keeps purchase documents whose supplier row is missing;
                    // cs_name is then null.
                    string strSql = "select distinct pi.piid,pi.voucher_no,pi.is_return,customer_supplier.cs_name "
                        + " from pi left join customer_supplier on pi.supplier_id=customer_supplier.row_id "
                        + " where pi.piid in (" + allPiid + ") and pi.owner_id=" + gVar.gstrOwnerID;
                    dtPI = await MySqlUtil.GetDataTableAsync(strSql);
                }

                //goods transfer
                if (strAllTransferID.Length > 0)
                {
                    // Transfer and stock-count documents only need their voucher numbers.
                    string strSql = "select distinct row_id,voucher_no  "
                        + " from goods_transfer where row_id in (" + strAllTransferID + ") and owner_id=" + gVar.gstrOwnerID;
                    dtTransfer = await MySqlUtil.GetDataTableAsync(strSql);
                }

                //stock count
                if (strAllCountID.Length > 0)
                {
                    string strSql = "select distinct row_id,voucher_no  "
                        + " from stock_count where row_id in (" + strAllCountID + ") and owner_id=" + gVar.gstrOwnerID;
                    dtCount = await MySqlUtil.GetDataTableAsync(strSql);
                }
                //内部其他入库
                if (strAllOtherInboundID.Length > 0)
                {
                    // Internal inbound and outbound documents carry the handling employee's full
                    // name as handled_by_name.
                    string strSql = "select distinct internal_stockin.row_id,internal_stockin.voucher_no,employee.fullname as handled_by_name "
                    + " from internal_stockin "
                    + " left join employee on employee.row_id=internal_stockin.handled_by"
                    + " where internal_stockin.row_id in (" + strAllOtherInboundID + ") and internal_stockin.owner_id=" + gVar.gstrOwnerID;
                    dtOtherInbound = await MySqlUtil.GetDataTableAsync(strSql);
                }
                //内部其他出库
                if (strAllOtherOutboundID.Length > 0)
                {
                    string strSql = "select distinct internal_stockout.row_id,internal_stockout.voucher_no,employee.fullname as handled_by_name "
                    + " from internal_stockout "
                    + " left join employee on employee.row_id=internal_stockout.handled_by"
                    + " where internal_stockout.row_id in (" + strAllOtherOutboundID + ") and internal_stockout.owner_id=" + gVar.gstrOwnerID;
                    dtOtherOutbound = await MySqlUtil.GetDataTableAsync(strSql);
                }
                // A category with no ids returns the table that was passed in, which is the one
                // from an earlier refresh, or null.
                result.dtStockIO = dtStockIO;
                result.dtSB = dtSB;
                result.dtPI = dtPI;
                result.dtTransfer = dtTransfer;
                result.dtCount = dtCount;
                result.dtOtherInbound = dtOtherInbound;
                result.dtOtherOutbound = dtOtherOutbound;


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Rebuilds the ledger from the database, and the order matters. It validates the dates,
        /// may recalculate costs, clears mcolIO, adds the opening row, queries the movements in the
        /// range, fetches their documents in bulk and turns each movement into a row. Finally it
        /// runs UpdateBalance and saves the filters to the INI file. An early return or an error
        /// leaves the rows built so far in the grid without recalculated balances.
        /// </summary>
        private async Task RefreshData()
        {
            string? strUnitCostPriSU = null;
            string? strUnitCostPriLU = null;
            int i;
            string strVoucherTypeName;
            string voucherId;
            int intVoucherTypeId;
            int intIsSmallUnit = 1;
            string? strAbsQtyBigUnit = null;

            decimal decPurchasePriceCSCurrencySU;
            decPurchasePriceCSCurrencySU = 0;
            decimal decPurchasePriceCSCurrencyLU;
            decPurchasePriceCSCurrencyLU = 0;
            String strPriCurrencyQtySmUnit;
            decimal taxedPrice, exRate, unitPriceFreight, exRateShipping;
            string voucherTaxedPrice = "";

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Serial numbers restart with every refresh.
                mintSN = 0;
                // A missing date shows a localized message and aborts before anything is cleared.
                if (dateFrom.SelectedDate == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30016"));
                    return;
                }
                string strDateFrom = gFun.FormatDateTime(dateFrom.SelectedDate.Value, false, false);
                string? strDateTo = null;
                if (chkSpecifyInventoryDate.IsChecked == true)
                {
                    if (dateTo.SelectedDate == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30017"));
                        return;
                    }
                    // strDateTo stays null while the limit is off, and that null leaves the upper
                    // bound out of the query below.
                    strDateTo = gFun.FormatDateTime(dateTo.SelectedDate.Value, true, false);
                }
                // Throws if nothing is selected in the combo. A value of 0 leaves the warehouse
                // filter out, both here and in LoadInitialData.
                string strWarehouseID = cboWarehouse.SelectedValue.ToString();

                // With cost shown, CostClass.CaculateAllCost runs for this goods before
                // avg_unit_cost_su is read. If it returns false, the refresh ends with the old
                // rows still displayed.
                if (NeedShowCost())
                {
                    string goodsIDList = "(" + mstrGoodsID + ")";
                    if (!await CostClass.CaculateAllCost(INVENTORY_DETAIL_MSG_ID, this,
                        true, goodsIDList, null, null))
                    {
                        return;
                    }
                }
                this.mcolIO.Clear();
                // Column visibility is applied again here, so a changed chkShowCost matches the
                // rows about to be built.
                SetVisibleForUnitCost();
                // The opening row must come before the movements, because UpdateBalance adds up
                // balances from index 0.
                await LoadInitialData(mstrGoodsID, strWarehouseID, strDateFrom);

                // DATE_FORMAT returns the date as fixed-pattern text, which
                // gFun.FoarmatDateTimeWithSysFormat converts for display. warehouse_name and
                // goods.enabled_double_units come from the left joins.
                string sql = "select stock_io.* ,goods.enabled_double_units ,warehouse.warehouse_name ,DATE_FORMAT(stock_io.voucher_date,\'%Y-%m-%d %H:%i:%s\') as voucher_date_new";
                // The batch and expiration columns are selected, and goods_batch_no is joined,
                // only when batch numbers are on. The row loop reads these columns under the same
                // conditions.
                if (mblnEnabledBatchNo)
                {
                    sql += ",goods_batch_no.batch_no";
                    if (gVar.SysPara.EnabledExpirationDate)
                    {
                        sql += ",goods_batch_no.displayed_expiration_date";
                    }
                }
                sql += " from "
                            + " stock_io "
                            + " left join goods on goods.goods_id=stock_io.goods_id "
                            + " left join warehouse on stock_io.warehouse_id=warehouse.warehouse_id ";
                if (mblnEnabledBatchNo)
                {
                    sql += " left join goods_batch_no on stock_io.batch_id = goods_batch_no.batch_id";
                }

                sql = sql + " where stock_io.owner_id=" + gVar.gstrOwnerID
                            + " and stock_io.is_valid=" + gVar.YesNo.Yes
                            + " and stock_io.goods_id=" + mstrGoodsID;
                if (dateFrom.SelectedDate != null)
                {
                    // Uses the same from-date text that LoadInitialData compares with <, so the
                    // opening query and this query split movements at the same instant.
                    sql = sql + " and voucher_date" + ">=" + gFun.SngQuote(gFun.FormatDateTime(dateFrom.SelectedDate.Value, false, false));
                }
                if (strDateTo != null)
                {
                    sql = sql + " and voucher_date" + "<=" + gFun.SngQuote(gFun.FormatDateTime(dateTo.SelectedDate.Value, true, false));
                }
                if (int.Parse(strWarehouseID) != 0)
                {
                    sql = sql + " and stock_io.warehouse_id=" + strWarehouseID;
                }
                // Filters by the trimmed batch text with LIKE through gFun.SqlLike. The filter
                // applies only to the listed movements, not to the opening quantity computed by
                // LoadInitialData.
                if (mblnEnabledBatchNo && txtBatchNo.Text.Trim().Length > 0)
                {
                    sql = sql + " and goods_batch_no.batch_no" + " like " + gFun.SqlLike(txtBatchNo.Text.Trim());
                    //for mysql, the default collate is utf8mb4_general_ci, it is NON case sensitive
                }
                // Ascending date and then row_id puts the rows in chronological order, which the
                // running balance in UpdateBalance depends on.
                sql = sql + " order by voucher_date asc,row_id asc ";
                DataTable dtStockIO = await MySqlUtil.GetDataTableAsync(sql);
                // Document lookups run only when there are movements. Otherwise the cached tables
                // stay as they were.
                if (dtStockIO.Rows.Count > 0)
                {
                    var re = await GetAllDocsTable(dtStockIO: dtStockIO, dtSB: dtSB, dtPI: dtPI,
                        dtTransfer: dtTransfer, dtCount: dtCount,
                        dtOtherInbound: dtOtherInbound,
                        dtOtherOutbound: dtOtherOutbound);
                    dtSB = re.dtSB;
                    dtPI = re.dtPI;
                    dtTransfer = re.dtTransfer;
                    dtCount = re.dtCount;
                    dtOtherInbound = re.dtOtherInbound;
                    dtOtherOutbound = re.dtOtherOutbound;
                }

                for (i = 0; i < dtStockIO.Rows.Count; i++)
                {
                    InventoryIOClass oVoucher = new InventoryIOClass();
                    voucherId = dtStockIO.Rows[i]["voucher_id"].ToString();
                    oVoucher.VoucherDate = gFun.FoarmatDateTimeWithSysFormat(dtStockIO.Rows[i]["voucher_date_new"].ToString());
                    oVoucher.WarehouseID = dtStockIO.Rows[i]["warehouse_id"].ToString();
                    oVoucher.WarehouseName = dtStockIO.Rows[i]["warehouse_name"].ToString();
                    // The display quantity is the absolute value, so -15 shows as 15. The sign
                    // decides below whether it goes into the In or the Out columns.
                    strPriCurrencyQtySmUnit = gFun.Thousands(Math.Abs(decimal.Parse(dtStockIO.Rows[i]["qty_small_unit"].ToString())), gVar.SysPara.QtyDP);

                    string strVoucherType = dtStockIO.Rows[i]["voucher_type_id"].ToString();
                    intVoucherTypeId = int.Parse(strVoucherType);
                    oVoucher.VoucherTypeID = strVoucherType;
                    if (mblnEnabledBatchNo)
                    {
                        oVoucher.BatchNo = dtStockIO.Rows[i]["batch_no"].ToString();
                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            oVoucher.ExpirationDate = dtStockIO.Rows[i]["displayed_expiration_date"].ToString();
                        }
                    }
                    oVoucher.SmallUnitID = mstrSmallUnitID;
                    oVoucher.SmallUnitName = mstrSmallUnitName;
                    // The signed, rounded quantity is kept in AddedQtySmallUnit and feeds the
                    // running balance.
                    decimal decQtySmallUnit = gFun.MyRound(decimal.Parse(dtStockIO.Rows[i]["qty_small_unit"].ToString()), gVar.SysPara.QtyDP);
                    oVoucher.AddedQtySmallUnit = decQtySmallUnit.ToString();
                    // Normalized so that 0, meaning the row was entered in big units, is kept only
                    // for goods with double units on. Every other value becomes 1.
                    intIsSmallUnit = int.Parse(dtStockIO.Rows[i]["is_small_unit"].ToString());
                    if (mblnEnabledDoubleUnits && intIsSmallUnit == 0)
                    {
                        intIsSmallUnit = 0;
                    }
                    else
                    {
                        intIsSmallUnit = 1;
                    }
                    // avg_unit_cost_su is the row's average cost and is shown as the balance cost.
                    // The LU cost is the SU cost times the rate, for example 2.50 times 12 is
                    // 30.00. These strings are reused for the In and Out cost columns below, and
                    // they stay null while cost is off.
                    if (NeedShowCost())
                    {
                        strUnitCostPriSU = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decimal.Parse(dtStockIO.Rows[i]["avg_unit_cost_su"].ToString()), gVar.SysPara.UnitCostDP).ToString();
                        oVoucher.UnitCostBalanceSU = strUnitCostPriSU;
                        if (mblnEnabledDoubleUnits)
                        {
                            strUnitCostPriLU = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decimal.Parse(dtStockIO.Rows[i]["avg_unit_cost_su"].ToString()) * mdecConvertionRate, gVar.SysPara.UnitCostDP).ToString();
                            oVoucher.UnitCostBalanceLU = strUnitCostPriLU;
                        }
                    }
                    if (gVar.SysPara.EnabledDoubleUnits)
                    {
                        if (mblnEnabledDoubleUnits)
                        {
                            oVoucher.BigUnitID = mstrBigUnitID;
                            oVoucher.BigUnitName = mstrBigUnitName;
                            // The big-unit split carries the sign of the quantity. For negatives
                            // every minus sign is removed for display, so "-2 box + -1 pcs"
                            // becomes "2 box + 1 pcs".
                            oVoucher.AddedQtyBigUnit = GetQtyBigUnit(oVoucher.AddedQtySmallUnit,
                                oVoucher.SmallUnitName, oVoucher.BigUnitName, mdecConvertionRate, false);
                            if (decimal.Parse(oVoucher.AddedQtySmallUnit) >= 0)
                            {
                                strAbsQtyBigUnit = oVoucher.AddedQtyBigUnit;
                            }
                            else
                            {
                                strAbsQtyBigUnit = oVoucher.AddedQtyBigUnit.Replace("-", "");
                            }
                        }
                    }
                    else
                    {
                        strAbsQtyBigUnit = null;
                    }
                    // Each known voucher type sets its label, puts the quantity and the cost into
                    // the In or Out columns, and calls its Add* helper, which appends the row.
                    // Other types fall to default: they are neither shown nor included in the
                    // running balance.
                    switch (intVoucherTypeId)
                    {
                        case CONST_VOUCHER_TYPE_DELIVERY_RETURN:
                        case CONST_VOUCHER_TYPE_DELIVERY_PROCESSED:
                            // Delivery-return rows are split by sign: zero or negative goes to Out
                            // and positive goes to In. Delivery-processed rows always go to In.
                            if (intVoucherTypeId == CONST_VOUCHER_TYPE_DELIVERY_RETURN)
                            {
                                if (gVar.gblnIsInstalledInternationalSW)
                                {
                                    strVoucherTypeName = gFun.ReadTextFromLanguage("10820");//出口所有销售出仓
                                }
                                else
                                {
                                    strVoucherTypeName = gFun.ReadTextFromLanguage("20414");//所有销售出仓
                                }
                                // Example: -15 goes to Out as 15, and +4 goes to In as 4.
                                if (decQtySmallUnit <= 0)
                                {
                                    oVoucher.OutQtySmallUnit = strPriCurrencyQtySmUnit;

                                    if (mblnEnabledDoubleUnits)
                                    {
                                        oVoucher.OutQtyBigUnit = strAbsQtyBigUnit;
                                    }

                                }
                                else
                                {
                                    oVoucher.InQtySmallUnit = strPriCurrencyQtySmUnit;
                                    if (mblnEnabledDoubleUnits)
                                    {
                                        oVoucher.InQtyBigUnit = strAbsQtyBigUnit;
                                    }
                                }
                                if (NeedShowCost())
                                {
                                    if (decQtySmallUnit <= 0)
                                    {
                                        oVoucher.UnitCostStockOutSU = strUnitCostPriSU;
                                        if (mblnEnabledDoubleUnits)
                                        {
                                            oVoucher.UnitCostStockOutLU = strUnitCostPriLU;
                                        }
                                    }
                                    else
                                    {
                                        oVoucher.UnitCostStockInSU = strUnitCostPriSU;
                                        if (mblnEnabledDoubleUnits)
                                        {
                                            oVoucher.UnitCostStockInLU = strUnitCostPriLU;
                                        }
                                    }
                                }

                            }
                            else
                            {
                                strVoucherTypeName = gFun.ReadTextFromLanguage("20416");//加工单加工入库
                                oVoucher.InQtySmallUnit = strPriCurrencyQtySmUnit;
                                if (mblnEnabledDoubleUnits)
                                {
                                    oVoucher.InQtyBigUnit = strAbsQtyBigUnit;
                                }
                                if (NeedShowCost())
                                {
                                    oVoucher.UnitCostStockInSU = strUnitCostPriSU;
                                    if (mblnEnabledDoubleUnits)
                                    {
                                        oVoucher.UnitCostStockInLU = strUnitCostPriLU;
                                    }

                                }
                            }
                            oVoucher.VoucherTypeName = strVoucherTypeName;
                            // A missing document aborts the whole refresh. The rows added so far
                            // stay in the grid without balances.
                            if (!AddSB(dtSB, oVoucher, voucherId))
                            {
                                return;
                            }
                            break;
                        case CONST_VOUCHER_TYPE_CUSTOMER_RETUR_INBOUND:
                        case CONST_VOUCHER_TYPE_PURCHASE_INBOUND:
                            // Purchase-type rows take their cost from the voucher price, not from
                            // avg_unit_cost_su.
                            voucherTaxedPrice = null;
                            if (NeedShowCost())
                            {
                                taxedPrice = decimal.Parse(dtStockIO.Rows[i]["taxed_price"].ToString());
                                exRate = gFun.MyRound(decimal.Parse(dtStockIO.Rows[i]["ex_rate"].ToString()), gVar.SysPara.ExchangeRateDP);
                                unitPriceFreight = decimal.Parse(dtStockIO.Rows[i]["unit_price_freight"].ToString());
                                exRateShipping = gFun.MyRound(decimal.Parse(dtStockIO.Rows[i]["ex_rate_shipping"].ToString()), gVar.SysPara.ExchangeRateDP);
                                // Converts to the primary currency. With multiple currencies the
                                // price is taxed_price times ex_rate plus, when shipping is on,
                                // unit_price_freight times ex_rate_shipping. With a single
                                // currency the two amounts are added directly. Example: 10 at rate
                                // 7 plus a freight of 1 at rate 7 gives 77.
                                if (gVar.SysPara.EnableMCurrencyPurchase)
                                {
                                    if (gVar.SysPara.EnabledShippingInPurchasing)
                                    {
                                        voucherTaxedPrice = gFun.Thousands(taxedPrice * exRate + unitPriceFreight * exRateShipping, gVar.SysPara.UnitCostDP);
                                    }
                                    else
                                    {
                                        voucherTaxedPrice = gFun.Thousands(taxedPrice * exRate, gVar.SysPara.UnitCostDP);
                                    }
                                }
                                else //仅单币制操作
                                {
                                    if (gVar.SysPara.EnabledShippingInPurchasing)
                                    {
                                        voucherTaxedPrice = gFun.Thousands(taxedPrice + unitPriceFreight, gVar.SysPara.UnitCostDP);
                                    }
                                    else
                                    {
                                        voucherTaxedPrice = gFun.Thousands(taxedPrice, gVar.SysPara.UnitCostDP);
                                    }
                                }
                                // A price entered per big unit is divided by the rate to get the
                                // SU cost and rounded to PriceDP; for example, 120 per box with
                                // rate 12 gives 10.
                                if (intIsSmallUnit == 0)//big unit
                                {//Convert big price to small price
                                    decPurchasePriceCSCurrencyLU = decimal.Parse(voucherTaxedPrice);
                                    decPurchasePriceCSCurrencySU = gFun.MyRound(decPurchasePriceCSCurrencyLU / mdecConvertionRate, gVar.SysPara.PriceDP);
                                }
                                else //small unit
                                {
                                    decPurchasePriceCSCurrencySU = decimal.Parse(voucherTaxedPrice);
                                    decPurchasePriceCSCurrencyLU = decPurchasePriceCSCurrencySU;
                                }
                            }
                            // Purchase inbound fills the In columns, with the converted price as
                            // the cost.
                            if (intVoucherTypeId == CONST_VOUCHER_TYPE_PURCHASE_INBOUND)//采购入库
                            {
                                strVoucherTypeName = gFun.ReadTextFromLanguage("20506");//进货单进仓
                                oVoucher.InQtySmallUnit = strPriCurrencyQtySmUnit;
                                if (mblnEnabledDoubleUnits)
                                {
                                    oVoucher.InQtyBigUnit = strAbsQtyBigUnit;
                                }
                                if (NeedShowCost())
                                {
                                    oVoucher.UnitCostStockInSU = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decPurchasePriceCSCurrencySU, gVar.SysPara.UnitCostDP);
                                    if (mblnEnabledDoubleUnits)
                                    {
                                        oVoucher.UnitCostStockInLU = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decPurchasePriceCSCurrencyLU, gVar.SysPara.UnitCostDP);
                                    }
                                }
                            }
                            else//客户退货入仓
                            {
                                // The other inbound type in this case fills the Out quantity and
                                // cost columns with the same converted price.
                                oVoucher.OutQtySmallUnit = strPriCurrencyQtySmUnit;
                                oVoucher.OutQtyBigUnit = strAbsQtyBigUnit;
                                strVoucherTypeName = gFun.ReadTextFromLanguage("20508");//客户退货入仓
                                if (NeedShowCost())
                                {
                                    oVoucher.UnitCostStockOutSU = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decPurchasePriceCSCurrencySU, gVar.SysPara.UnitCostDP);
                                    if (mblnEnabledDoubleUnits)
                                    {
                                        oVoucher.UnitCostStockOutLU = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decPurchasePriceCSCurrencyLU, gVar.SysPara.UnitCostDP);
                                    }

                                }
                            }
                            oVoucher.VoucherTypeName = strVoucherTypeName;

                            if (!AddPI(dtPI, oVoucher, voucherId))
                            {
                                return;
                            }
                            break;
                        case CONST_VOUCHER_TYPE_GOODS_TRANSFER:
                            strVoucherTypeName = gFun.ReadTextFromLanguage("20607");//盘点转移
                            oVoucher.VoucherTypeName = strVoucherTypeName;
                            // Transfer rows are split by the sign of the qty column: negative goes
                            // to Out, and zero or positive goes to In.
                            if (decimal.Parse(dtStockIO.Rows[i]["qty"].ToString()) < 0)
                            {
                                oVoucher.OutQtySmallUnit = strPriCurrencyQtySmUnit;
                                oVoucher.OutQtyBigUnit = strAbsQtyBigUnit;
                                if (NeedShowCost())
                                {
                                    oVoucher.UnitCostStockOutSU = strUnitCostPriSU;
                                    if (mblnEnabledDoubleUnits)
                                    {
                                        oVoucher.UnitCostStockOutLU = strUnitCostPriLU;
                                    }
                                }
                            }
                            else
                            {
                                oVoucher.InQtySmallUnit = strPriCurrencyQtySmUnit;
                                oVoucher.InQtyBigUnit = strAbsQtyBigUnit;
                                if (NeedShowCost())
                                {
                                    oVoucher.UnitCostStockInSU = strUnitCostPriSU;
                                    if (mblnEnabledDoubleUnits)
                                    {
                                        oVoucher.UnitCostStockInLU = strUnitCostPriLU;
                                    }
                                }
                            }
                            if (!AddGoodsTransfer(dtTransfer, oVoucher, voucherId))
                            {
                                return;
                            }
                            break;

                        case CONST_VOUCHER_TYPE_STOCK_COUNT:
                            strVoucherTypeName = gFun.ReadTextFromLanguage("20605");//盘点单
                            oVoucher.VoucherTypeName = strVoucherTypeName;
                            // Stock counts use the same sign rule on qty as transfers.
                            if (decimal.Parse(dtStockIO.Rows[i]["qty"].ToString()) < 0)
                            {
                                oVoucher.OutQtySmallUnit = strPriCurrencyQtySmUnit;
                                oVoucher.OutQtyBigUnit = strAbsQtyBigUnit;
                                if (NeedShowCost())
                                {
                                    oVoucher.UnitCostStockOutSU = strUnitCostPriSU;
                                    if (mblnEnabledDoubleUnits)
                                    {
                                        oVoucher.UnitCostStockOutLU = strUnitCostPriLU;
                                    }
                                }
                            }
                            else
                            {
                                oVoucher.InQtySmallUnit = strPriCurrencyQtySmUnit;
                                oVoucher.InQtyBigUnit = strAbsQtyBigUnit;
                                if (NeedShowCost())
                                {
                                    oVoucher.UnitCostStockInSU = strUnitCostPriSU;
                                    if (mblnEnabledDoubleUnits)
                                    {
                                        oVoucher.UnitCostStockInLU = strUnitCostPriLU;
                                    }
                                }
                            }
                            if (!AddStockCount(dtCount, oVoucher, voucherId))
                            {
                                return;
                            }
                            break;
                        // Internal inbound always fills the In columns, and the internal outbound
                        // case below always fills the Out columns.
                        case CONST_VOUCHER_TYPE_INTERNAL_INBOUND_INITIAL:
                            oVoucher.InQtySmallUnit = strPriCurrencyQtySmUnit;
                            oVoucher.InQtyBigUnit = strAbsQtyBigUnit;
                            if (NeedShowCost())
                            {
                                oVoucher.UnitCostStockInSU = strUnitCostPriSU;
                                if (mblnEnabledDoubleUnits)
                                {
                                    oVoucher.UnitCostStockInLU = strUnitCostPriLU;
                                }
                            }
                            strVoucherTypeName = gFun.ReadTextFromLanguage("20601");//其他入库
                            oVoucher.VoucherTypeName = strVoucherTypeName;
                            if (!AddOtherInboundOutbound(dtOtherInbound, oVoucher, voucherId))
                            {
                                return;
                            }
                            break;
                        case CONST_VOUCHER_TYPE_INTERNAL_OUTBOUNT_INITIAL:
                            oVoucher.OutQtySmallUnit = strPriCurrencyQtySmUnit;
                            oVoucher.OutQtyBigUnit = strAbsQtyBigUnit;
                            if (NeedShowCost())
                            {
                                oVoucher.UnitCostStockOutSU = strUnitCostPriSU;
                                if (mblnEnabledDoubleUnits)
                                {
                                    oVoucher.UnitCostStockOutLU = strUnitCostPriLU;
                                }
                            }
                            strVoucherTypeName = gFun.ReadTextFromLanguage("20603");//其他出库
                            oVoucher.VoucherTypeName = strVoucherTypeName;
                            if (!AddOtherInboundOutbound(dtOtherOutbound, oVoucher, voucherId))
                            {
                                return;
                            }
                            break;
                        default:
                            //nothing to do
                            break;
                    }

                }

                // Reached only after every movement was added. It clears the flag that
                // UserControl_Loaded checks.
                gVar.NeedRefresh_InventoryDetail = false;
                // Balances are computed once all rows exist, and then the grid is bound again.
                UpdateBalance();
                grd.ItemsSource = mcolIO;
                // Dates are saved with ToShortDateString, the current culture's short format.
                // InitCtrls later checks them with gFun.IsDate and parses them with
                // gFun.StrToDate.
                gVar.giniLocal.WriteString(INI_DEFAULT_DATE_SECTION, "DATE_FROM_INVENTORY_DETAIL", dateFrom.SelectedDate.Value.ToShortDateString());
                string ini_DATE_TO_INVENTORY_DETAIL = "";
                int ini_SPECIFY_TO_DATE_VALUE;
                if (chkSpecifyInventoryDate.IsChecked == true)
                {
                    ini_SPECIFY_TO_DATE_VALUE = gVar.YesNo.Yes;
                    ini_DATE_TO_INVENTORY_DETAIL = dateTo.SelectedDate.Value.ToShortDateString();
                }
                else
                {
                    ini_SPECIFY_TO_DATE_VALUE = gVar.YesNo.No;
                    ini_DATE_TO_INVENTORY_DETAIL = "";
                }
                // The show-cost choice is saved per user only for users who may view cost, so the
                // stored value of other users is left alone.
                if (gVar.gUser.CanViewCost())
                {
                    int intShowCost = 0;
                    if (chkShowCost.IsChecked == true)
                    {
                        intShowCost = 1;
                    }
                    sysFun.WriteIniByMsgIDAndUser(INVENTORY_DETAIL_MSG_ID, "SHOW_COST", intShowCost.ToString());
                }
                // When the limit is off, an empty to-date is saved, and the next InitCtrls sets
                // the picker to now.
                gVar.giniLocal.WriteInt(INI_DEFAULT_DATE_SECTION, "SPECIFY_TO_DATE_INVENTORY_DETAIL", ini_SPECIFY_TO_DATE_VALUE);
                gVar.giniLocal.WriteString(INI_DEFAULT_DATE_SECTION, "DATE_TO_INVENTORY_DETAIL", ini_DATE_TO_INVENTORY_DETAIL);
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
        /// Walks mcolIO in order, adds each row's AddedQtySmallUnit to a running total and writes
        /// the total as that row's balance. With double units the balance is also split into big
        /// units. Example: an opening 70 followed by +20 and -15 gives balances 70, 90 and 75, and
        /// txtTotalQty shows 75. A failure, such as an unparsable quantity, stops partway and shows
        /// the message.
        /// </summary>
        private void UpdateBalance()
        {
            int i;
            decimal decBalance = 0;
            try
            {
                for (i = 0; i < mcolIO.Count; i++)
                {
                    // Each quantity is rounded to QtyDP before it is added to the total.
                    decBalance += gFun.MyRound(decimal.Parse(mcolIO[i].AddedQtySmallUnit), gVar.SysPara.QtyDP);
                    mcolIO[i].BalanceSmallUnit = gFun.Thousands(decBalance, gVar.SysPara.QtyDP);
                    if (gVar.SysPara.EnabledDoubleUnits && mblnEnabledDoubleUnits)
                    {
                        mcolIO[i].BalanceBigUnit = GetQtyBigUnit(mcolIO[i].BalanceSmallUnit,
                            mcolIO[i].SmallUnitName,
                            mcolIO[i].BigUnitName,
                            mdecConvertionRate, false);
                    }
                }
                string strQtySU = gFun.Thousands(decBalance, gVar.SysPara.QtyDP);
                this.txtTotalQty.Text = strQtySU;
                this.txtSmallUnitName.Text = mstrSmallUnitName;
                if (mblnEnabledDoubleUnits)
                {
                    // Summary in brackets built from the last row. A whole number of big units
                    // gets the unit name appended, as in (2 box). A split value already contains
                    // both names, as in (2 box + 1 pcs).
                    strQtySU = "(";
                    strQtySU += mcolIO[mcolIO.Count - 1].BalanceBigUnit;
                    if (gFun.IsDecimal(mcolIO[mcolIO.Count - 1].BalanceBigUnit))
                    {
                        strQtySU = strQtySU + " " + mcolIO[mcolIO.Count - 1].BigUnitName;
                    }
                    strQtySU += ")";
                    this.txtInventoryLU.Text = strQtySU;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
