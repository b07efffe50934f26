/*
 * Edits one internal stock-in voucher. The header lives in the internal_stockin table and the
 * goods lines in stock_io, shown in a grid bound to mcolGoodsChose. InitAsync must run first: it
 * sets the add, edit or view mode and loads the header and lines from MySQL for edit and view.
 * Each row is identified by its SN, which the grid's text boxes, combos and images carry in their
 * Tag. Handlers find rows through that SN and keep the totals, batch columns and inventory figures
 * up to date. Save writes the header, the detail lines and the cost flags in one transaction,
 * committing only if every step succeeds, while NeedSave compares MD5 fingerprints of the form to
 * decide whether printing should save first.
 */
using seltalor.Util;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace seltalor.Inventory
{
    /// <summary>
    /// InternalGoodsReceipt.xaml 的交互逻辑
    /// </summary>
    public partial class InternalGoodsReceipt : UserControl
    {

        #region declare and init GridView column index variable
        /// <summary>
        /// Positions in grd.Columns used to show or hide columns by index; they must match the
        /// column order declared in the XAML grid, or SetVisibleBatchNo and SetVisibleInventory
        /// would toggle the wrong columns.
        /// </summary>
        private const int INDEX_MODEL = 4;
        private const int INDEX_SPEC = 5;
        private const int INDEX_INVENTORY = 8;
        private const int INDEX_BATCH_NO = 9;
        private const int INDEX_EXPIRATION_DATE = 10;
        private const int INDEX_BATCH_NO_INVENTORY = 11;
        private const int INDEX_UDF1 = 13;
        private const int INDEX_BARCODE = 18;

        #endregion

        #region declare and init private variable
        /// <summary>
        /// Bound as grd.ItemsSource in InitCtrls, so adding or removing items changes the grid
        /// directly; rows whose GoodsID is null are empty placeholder rows, and totals, saving and
        /// the change fingerprint skip them.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Filled by imgRemove_MouseLeftButtonDown in edit mode with deleted rows that had a
        /// GoodsID; SaveStockDetail deletes their DetailID rows from stock_io and a successful edit
        /// save clears it.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();

        /// <summary>
        /// 深度拷贝 mcolGoodsChose
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Holds a gVar.ENUM_OP_TYPE value compared against add, edit and view-only throughout; it
        /// stays -1 until InitAsync sets it.
        /// </summary>
        private int mintOpType = -1;
        /// <summary>
        /// Voucher date-time as last loaded or saved, formatted by gFun; Save hands it to
        /// CostClass.UpdateFlagWhenSave next to the new date and replaces it after a successful
        /// edit save.
        /// </summary>
        private string mstrOldDateTime;
        /// <summary>
        /// Raised by AddToCart so that SelectGoods, once its modal window closes, recomputes the
        /// totals a single time instead of after every item the window adds.
        /// </summary>
        private bool mblnNeedToRefreshTotalQTY;
        /// <summary>
        /// True only while a quantity box has keyboard focus; txtQty_TextChanged ignores changes
        /// otherwise, so quantities written to other rows by UpdateQty do not start their own
        /// synchronisation.
        /// </summary>
        private bool mblnFocusQty;
        /// <summary>
        /// Set by the grid warehouse combo's GotFocus and cleared on LostFocus, so
        /// cboWarehouseGrd_SelectionChanged only reacts to selections made while the user is in the
        /// combo.
        /// </summary>
        private bool mblnFocuscboWarehouse;
        /// <summary>
        /// Re-entry guard held by txtQty_TextChanged while UpdateQty writes quantities into other
        /// rows.
        /// </summary>
        private bool mblnIsChangingQty;

        /// <summary>
        /// 用于，修改界面的时候，必须传入这个ID
        /// </summary>
        private string mstrID;

        /// <summary>
        /// 用于判断，是否启动Grid的背景InventoryThread以显示库存
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;

        /// <summary>
        /// Old and new MD5 fingerprints from GetFlagForNeedSave; the old one is taken when an edit
        /// form loads and after each successful edit save, and NeedSave compares a fresh one
        /// against it.
        /// </summary>
        private string mstrOldFlagSave;
        private string mstrNewFlagSave;
        /// <summary>
        /// Set when a background inventory read starts and cleared when it completes, so
        /// BeginThreadDelegateReadInventory never starts a second read while one is pending.
        /// </summary>
        private bool mblnIsThreadRunning;

        /// <summary>
        /// 自动增长的SN，便于做出 goods_id changed 的判断。
        /// </summary>
        private int mintSN = 0;

        /// <summary>
        /// 用于是否可显示 popSearchGoods
        /// </summary>
        private bool mblnFoucusGoodsName;

        /// <summary>
        /// 用于存储当前的，需要定位的 TextBox
        /// </summary>
        private TextBox mtxtCurGoodsName;

        /// <summary>
        /// 用于存储当前popup 选中的 文本
        /// </summary>
        private string mstrGoodsIDOnListView;
        /// <summary>
        /// SN of the row whose goods-name box last got focus, parsed from its Tag, or -1 when the
        /// Tag is null; AddToCart uses it to find the row a popup pick replaces.
        /// </summary>
        private int mintSNPopup = -1;

        #endregion
        /// <summary>
        /// Only builds the XAML tree; the combos, grid binding and data are prepared by InitAsync,
        /// which callers must await before the control is used.
        /// </summary>
        public InternalGoodsReceipt()
        {
            InitializeComponent();
        }

        #region public

        /// <summary>
        /// 传入，页面类型，和交易类型
        /// </summary>
        public async Task InitAsync(int intOpType, string strId)
        {
            // Add mode starts with today's date, inventory shown and one empty row; edit and view
            // load the stored header and lines, keep a deep copy for printing and, in edit, take
            // the change fingerprint.
            try
            {
                mintOpType = intOpType;
                mstrID = strId;

                mintOpType = intOpType;

                // InitCtrls clears mcolGoodsChose and rebinds the grid, so it must run before any
                // lines are loaded; ChangeFromAddToEdit relies on this when it calls InitAsync
                // again.
                await InitCtrls();

                // At this point the list has been cleared, so this call hides the batch columns;
                // the second call further down shows them again if the loaded rows need them.
                SetVisibleBatchNo();
                sysFun.InitGridUdf(this.grd, INDEX_UDF1);

                // Loads the employee combo before LoadBaseInfo, because LoadBaseInfo selects the
                // stored handled_by value in this combo and needs its items present; the fourth
                // argument is true only in add mode.
                await EmployeeClass.cboLoadEmployee(cboReceivedFrom,(int)MsgId.EmployeeReturnsGoods, "EMPLOYEE", intOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_ADD), true);

                if (mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_ADD))
                {
                    dateVoucher.SelectedDate = DateTime.Now;

                    //默认显示库存
                    chkShowInventory.IsChecked = true;

                    /// 新出来一条空记录
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 3, txtTotalRows, 1);
                }
                else if (mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_EDIT) ||
                    mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY))
                {
                    // Edit and view both need mstrID for LoadBaseInfo, the detail load and the
                    // update statement in SaveVoucher.
                    mstrID = strId;

                    chkShowInventory.IsChecked = false;

                    // Fills voucher number, date, time combos, description and total quantity from
                    // the header row, and records mstrOldDateTime.
                    await LoadBaseInfo(mstrID);

                    // Refills mcolGoodsChose with the stored lines; mcolGoodsRemove is passed as
                    // well, so the helper can reach the removed-row list during the load.
                    await sysFun.LoadDocDetailsFromDB((int)MsgId.EmployeeReturnsGoods, mintOpType, strId,gVar.PrimaryCurrency,
                        mcolGoodsChose, mcolGoodsRemove);

                    //深度拷贝，目的是，打印的时候，能用上次存储的值
                    mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);

                    // The SN counter restarts at the number of loaded rows; AddEmptyGoodsItem and
                    // AddItemToListFromDB receive it and hand back the advanced value for new
                    // rows.
                    mintSN = mcolGoodsChose.Count;

                    if (mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_EDIT))
                    {
                        // The fingerprint is taken only after header and lines are loaded, so it
                        // reflects the stored state that NeedSave later compares against.
                        mstrOldFlagSave = GetFlagForNeedSave();
                    }
                }

                // Run after loading, so the voucher number and time panels match the mode and the
                // batch columns reflect the loaded goods.
                SetCtrlsVisible(intOpType);
                SetVisibleBatchNo();

                //权限
                Permission(intOpType);

                // Refreshed last because the loading steps above may change the number of rows.
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
            }
            catch (Exception ex)
            {
                // Errors end up in a message box and are not rethrown, so an awaiting caller
                // always sees the task complete normally.
                MessageBox.Show(ex.Message);
            }
        }

        public string GetID()
        {
            // In add mode this stays at whatever InitAsync received until HandlePrint or Save
            // looks up the new id through GetDAfterAdd.
            return mstrID;
        }

        public int GetOPType()
        {
            return mintOpType;
        }

        /// <summary>
        /// Leaves the wheel event unhandled so it continues up to scrMain, whose handler scrolls
        /// the page.
        /// </summary>
        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }

        //gVar.SysPara.EnabledBatchNo = false 时候 不能使用批次
        //否则，只有当前表里，货品设置为使用批次 goodsChose.EnabledBatchNo = true
        private void SetVisibleBatchNo()
        {
            // Shows the batch columns only when batch numbers are enabled system-wide and at least
            // one real row has EnabledBatchNo. Example: with EnabledBatchNo on, two rows where
            // only the second uses batches, and the inventory box unchecked, the batch number
            // column is shown, the expiration column follows EnabledExpirationDate, and the batch
            // inventory column stays hidden.
            int intI;
            bool blnIsHasBatchFlag = false;

            try
            {
                // All batch controls are hidden first, so every early return below leaves a
                // consistent hidden state.
                chkSynBatchNo.Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Collapsed;

                if (gVar.SysPara.EnabledBatchNo == false)
                {
                    return;
                }

                // Stops at the first real row using batches; placeholder rows with a null GoodsID
                // never count.
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].EnabledBatchNo == true)
                    {
                        blnIsHasBatchFlag = true;
                        break;
                    }
                }

                if (blnIsHasBatchFlag == false)
                {
                    return;
                }

                chkSynBatchNo.Visibility = Visibility.Visible;
                // 批次号
                grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible;
                // 生产日期/有效期至
                if (gVar.SysPara.EnabledExpirationDate)
                {
                    grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible;
                }

                // Batch stock is shown only alongside the inventory checkbox, which is why both
                // checkbox handlers call this method again.
                if (chkShowInventory.IsChecked == true)
                {
                    grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// True when the user has any of the add, edit or admin rights and the form is not
        /// view-only. Example: a user with only InternalStockInEdit opening the form in add mode
        /// still gets true.
        /// </summary>
        private bool CanAddEdit(int intOpType)
        {
            if (gVar.gUser.InternalStockInAdd == 1 || gVar.gUser.InternalStockInEdit == 1 || gVar.gUser.IsAdmin == 1)
            {
                if (intOpType != Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Applies the user's rights to the form, and is called last in InitAsync so it overrides
        /// the visibility set earlier by InitCtrls.
        /// </summary>
        private void Permission(int intOpType)
        {
            try
            {
                bool blnCanAddEdit = CanAddEdit(intOpType);

                cboReceivedFrom.IsEnabled = blnCanAddEdit;
                dateVoucher.IsEnabled = blnCanAddEdit;
                txtDesc.IsEnabled = blnCanAddEdit;

                // Save is set to Hidden rather than Collapsed, so it keeps its place in the layout
                // while invisible; Save-and-new is collapsed and reappears only in add mode.
                btnSaveAndNew.Visibility = Visibility.Collapsed;

                btnSave.Visibility = Visibility.Hidden;

                if (blnCanAddEdit == true)
                {
                    btnSave.Visibility = Visibility.Visible;
                    if (intOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_ADD))
                    {
                        btnSaveAndNew.Visibility = Visibility.Visible;
                    }

                    txtKeywords.Visibility = Visibility.Visible;

                    // The keyword box hint depends on whether barcodes are enabled; the texts come
                    // from the language table by id.
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10088"));
                    }
                    else
                    {
                        HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10863"));
                    }

                    btnSelectGoods.Visibility = Visibility.Visible;

                    chkSynWarehouse.Visibility = Visibility.Visible;
                    chkSynQTY.Visibility = Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Collapsed;

                    btnSelectGoods.Visibility = Visibility.Collapsed;
                    chkSynWarehouse.Visibility = Visibility.Collapsed;
                    chkSynQTY.Visibility = Visibility.Collapsed;
                }

                // Preview, print, export and printer settings depend only on the print right or
                // admin, independent of the add and edit rights.
                if (gVar.gUser.InternalStockInPrint == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnPreview.Visibility = Visibility.Visible;
                    btnPrint.Visibility = Visibility.Visible;
                    btnExport.Visibility = Visibility.Visible;
                    btnPrinterSettings.Visibility = Visibility.Visible;
                }
                else
                {
                    btnPreview.Visibility = Visibility.Collapsed;
                    btnPrint.Visibility = Visibility.Collapsed;
                    btnExport.Visibility = Visibility.Collapsed;
                    btnPrinterSettings.Visibility = Visibility.Collapsed;
                }

                // Column and checkbox visibility for inventory depend on mintOpType, which
                // InitAsync has already set.
                SetVisibleInventory();

                // New is offered only with the add right or admin outside view-only; the return
                // skips the collapse below.
                if (gVar.gUser.InternalStockInAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    if (intOpType != Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY))
                    {
                        btnNew.Visibility = Visibility.Visible;
                        return;
                    }
                }

                btnNew.Visibility = Visibility.Collapsed;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region event

        /// <summary>
        /// 初始化界面控件
        /// </summary>
        private async Task InitCtrls()
        {
            // Resets the form before data is loaded: date, search list, description limit, time
            // and department combos, barcode box and grid binding.
            try
            {
                dateVoucher.SelectedDate = DateTime.Now;

                GridClass.SetListViewVisible(lsvSearchGoods);

                // While this flag is true, goods-name typing does not open the search popup and no
                // background inventory read starts; UserControl_Loaded clears it.
                mblnIsFirstTimeLoading = true;
                txtDesc.MaxLength = 1000;

                ///清空 mcolGoodsChose
                mcolGoodsChose.Clear();

                // Fills the hour, minute and second combos that edit mode uses to set the voucher
                // time.
                gFun.cboLoadTime(cboHour, cboMinute, cboSecond,false);

                await sysFun.cboLoadDept(this.cboDept);

                // Permission later sets this box Visible or Collapsed according to the user's
                // rights, so this barcode-based setting does not decide the final state.
                if (gVar.SysPara.EnabledBarcode == true)
                {
                    this.txtKeywords.Visibility = Visibility.Visible;
                }
                else
                {
                    this.txtKeywords.Visibility = Visibility.Hidden;
                }

                // Passes the barcode, model and spec column indexes; -1 is passed for the
                // remaining index argument.
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1, INDEX_MODEL, INDEX_SPEC);

                // Clearing ItemsSource first makes the assignment a real change even though the
                // same collection instance is assigned each time, so the grid rebinds.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolGoodsChose;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the header row by row_id through a parameter; date(voucher_date) supplies the
        /// date-only value for the date picker, while the full voucher_date feeds the time combos
        /// and mstrOldDateTime. When no row matches, the text fields keep their values.
        /// </summary>
        private async Task LoadBaseInfo(string strId)
        {
            string strReceivedFrom = null;
            string sql;
            try
            {
                sql = "select * ,date(voucher_date) as voucher_date_short from internal_stockin  where row_id=@row_id";

                using (MySqlConnector.MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlConnector.MySqlCommand cmd = new MySqlConnector.MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@row_id", strId);
                        using (MySqlConnector.MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                txtVoucherNo.Text = dr["voucher_no"].ToString();

                                strReceivedFrom = dr["handled_by"].ToString();

                                dateVoucher.SelectedDate = Convert.ToDateTime(dr["voucher_date_short"]);
                                DateTime dateTime = Convert.ToDateTime(dr["voucher_date"]);
                                gFun.ShowTime(cboHour, cboMinute, cboSecond, dateTime);
                                mstrOldDateTime = gFun.FormatDateTime(dateTime, false);

                                txtDesc.Text = dr["description"].ToString();
                                // total_qty is parsed as a decimal and redisplayed with
                                // gFun.Thousands at QtyDP decimal places.
                                txtTotalQty.Text = gFun.Thousands(decimal.Parse(dr["total_qty"].ToString()), gVar.SysPara.QtyDP);
                            }
                        }

                    }
                }

                // Set after the reader and connection are disposed; if no row was read the value
                // is null and the combo gets no selected value.
                cboReceivedFrom.SelectedValue = strReceivedFrom;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Same count that is shown in txtTotalRows, computed by sysFun.GetTotalRows from the bound
        /// list.
        /// </summary>
        public int GetTotalSelectedGoods()
        {
            return sysFun.GetTotalRows(mcolGoodsChose);
        }

        /// <summary>
        /// Adds a goods item or merges it into an existing row. With duplicate checking on and
        /// AllowSameItemOnList set, the user is asked (unless blnShowMsgIfExist is false): Yes adds
        /// a second row, No returns false. Without that setting, a popup pick is refused, and
        /// otherwise the quantity is added to the existing row. Example: an existing QTY of "2"
        /// plus 1 becomes "3", and a UnitPrice of "5.5" gives an Amount of 16.5 rounded to
        /// AmountDP.
        /// </summary>
        public async Task<bool> AddToCart(string strGoodsID, bool blnCheckIfAlreadyAdded = true, 
            decimal decQtyToAdd = 1, bool blnSpecifyUnit = false, 
            int intIsUsingSU = (int)gVar.YesNo.Yes,
            bool blnIsFromPopup = false, int intSNPopup = -1,bool blnShowMsgIfExist = true,GS1Class oGS1 = null)
        {

            bool success = false;
            int intIndex = -1;
            try
            {
                if (blnCheckIfAlreadyAdded == true)
                {
                    for (int i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                        {
                            if (gVar.SysPara.AllowSameItemOnList == true)
                            {
                                // The question is skipped when blnShowMsgIfExist is false; any
                                // answer other than No, or no question at all, breaks out of the
                                // search and a new row is added below.
                                if (blnShowMsgIfExist == false || MessageBox.Show(gFun.ReadTextFromLanguage("30212") +
                                    "\n" + gFun.ReadTextFromLanguage("30213") + mcolGoodsChose[i].GoodsCode + "\n" + 
                                    gFun.ReadTextFromLanguage("10072") + mcolGoodsChose[i].GoodsName,
                                    gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.No)
                                {
                                    break;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                // With duplicates disallowed, a popup pick would replace a row
                                // with goods already on the list, so it is refused with a message.
                                if (blnIsFromPopup == true)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("11628"));
                                    return false;
                                }
                                // A row whose QTY is null or empty is left unchanged, yet the
                                // method still reports true.
                                if (mcolGoodsChose[i].QTY != null)
                                {
                                    if (mcolGoodsChose[i].QTY.Length > 0)
                                    {
                                        // Adds to the parsed quantity; a QTY that decimal.Parse
                                        // cannot read throws and ends in the catch with false.
                                        decimal total = decimal.Parse(mcolGoodsChose[i].QTY) + decQtyToAdd;
                                        mcolGoodsChose[i].QTY = total.ToString();

                                        if (mcolGoodsChose[i].UnitPrice != null)
                                        {
                                            mcolGoodsChose[i].Amount =
                                                    gFun.MyRound(total * decimal.Parse(mcolGoodsChose[i].UnitPrice), gVar.SysPara.AmountDP)
                                                    .ToString();
                                        }
                                        UpdateTotalQty();
                                    }
                                }
                                return true;
                            }
                        }
                    }
                }

                // For a popup pick, the target row is found from mintSNPopup, the SN of the
                // focused name box; otherwise intIndex stays -1.
                if (blnIsFromPopup == true)
                {
                    if (mintSNPopup >= 0)
                    {
                        intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSNPopup.ToString());
                    }
                }

                (bool goodsDataExisting, int intSNTemp) = await sysFun.AddItemToListFromDB((int)MsgId.EmployeeReturnsGoods,
                    mcolGoodsChose, strGoodsID,
                    mintSN, null, gVar.PrimaryCurrency, grd, null, chkShowInventory.IsChecked == true,
                    false, blnIsFromPopup, intIndex, decQtyToAdd, blnSpecifyUnit, intIsUsingSU, oGS1);
                success = goodsDataExisting;
                // Keeps the SN counter the helper advanced, so later rows get SNs that follow it.
                mintSN = intSNTemp;
                UpdateTotalQty();
                // The added goods may use batch numbers, so the batch columns are re-evaluated;
                // row numbers are renumbered next.
                SetVisibleBatchNo();

                //变更序号
                sysFun.UpdateAllRowNo(mcolGoodsChose);

                // Picked up by SelectGoods after its dialog closes to refresh the totals once.
                mblnNeedToRefreshTotalQTY = true;

                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Applies the batches chosen in the batch window to the row at intIndex through
        /// sysFun.HandleSelectBatchNo and keeps the SN counter it returns. When two or more batches
        /// were checked, the row count, row numbers and scroll position to the last row are
        /// refreshed; a single choice skips these steps.
        /// </summary>
        public async Task<bool> AddBatchNo(int intIndex, int intTotalChecked,DataTable dataTable)
        {

            bool success = false;
            try
            {
                (bool result, int intCurSN) = await sysFun.HandleSelectBatchNo(mcolGoodsChose, intIndex, dataTable,mintSN);
                mintSN = intCurSN;

                if (intTotalChecked >= 2)
                {
                    txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                    sysFun.UpdateAllRowNo(mcolGoodsChose);
                    sysFun.DatagridScrollIntoRow(grd, mcolGoodsChose.Count - 1, false);
                }

                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }
        /// <summary>
        /// 保存成功后继续新增需要在本处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnSaveAndNew_Click(object sender, RoutedEventArgs e)
        {
            // Shows the success message, resets the cursor and marks Save-and-new, so after a
            // successful add Save calls ClearData for the next voucher.
            await Save(sender, e,true, true,true);
        }

        /// <summary>
        /// Empties the lines and resets the totals, description and voucher number panel;
        /// blnAddEmptyRow=false is used by btnNew_Click before it opens a fresh add tab.
        /// </summary>
        private void ClearData(bool blnAddEmptyRow = true)
        {
            try
            {
                mcolGoodsChose.Clear();
                if (blnAddEmptyRow)
                {
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 3, txtTotalRows, 1);
                }

                // Set after AddEmptyGoodsItem, which also receives txtTotalRows, so the count
                // shown ends as "0".
                txtTotalRows.Text = "0";

                txtTotalQty.Text = "0";

                txtDesc.Text = "";

                spVoucherNo.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sums the quantities of real rows that parse as decimals and shows the sum rounded to
        /// QtyDP. Example: quantities "2", "1.5", "" and "abc" give 3.5; the empty and non-numeric
        /// ones are skipped.
        /// </summary>
        private void UpdateTotalQty()
        {
            int intI;
            decimal decTotalQty;

            decTotalQty = 0;

            try
            {
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (mcolGoodsChose[intI].QTY != null && mcolGoodsChose[intI].QTY.Trim().Length > 0 &&
                            gFun.IsDecimal(mcolGoodsChose[intI].QTY))
                        {
                            decTotalQty = decTotalQty + decimal.Parse(mcolGoodsChose[intI].QTY);
                        }
                    }
                }

                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                txtTotalQty.Text = gFun.MyRound(decTotalQty, gVar.SysPara.QtyDP).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Handles a warehouse picked in a grid row. A choice that differs from the stored default
        /// is written as the new default for this screen. With warehouse sync checked, every
        /// enabled real row gets the warehouse and its stock is reread one row after another;
        /// otherwise only the row whose SN is in the combo's Tag has its stock reread.
        /// </summary>
        private async void cboWarehouseGrd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strSN;
            string strGoodsID = null;
            string strWarehouseID;
            string strWarehouseName;
            try
            {
                // Selection changes made while the combo is not focused, such as those from
                // binding when rows load, are ignored.
                if (mblnFocuscboWarehouse == false)
                {
                    return;
                }

                if ((sender as ComboBox).SelectedItem == null)
                {
                    return;
                }

                strWarehouseID = ((WarehouseModel)(sender as ComboBox).SelectedItem).WarehouseID;
                strWarehouseName = ((WarehouseModel)(sender as ComboBox).SelectedItem).WarehouseName;


                // int.Parse throws for a non-numeric warehouse id, which ends in the catch before
                // anything is written.
                int intDefWarehouseID = WarehouseUtil.GetDefaultWarehouseID((int)MsgId.EmployeeReturnsGoods, mcolGoodsChose);
                if (int.Parse(strWarehouseID) != intDefWarehouseID)
                {
                    sysFun.WriteIniByMsgIDAndUser((int)MsgId.EmployeeReturnsGoods, "DEF_WAREHOUSE_ID", strWarehouseID);
                }

                // The Tag carries the row SN; without it the change cannot be tied to a row,
                // although the default warehouse may already have been updated above.
                if ((sender as ComboBox).Tag != null)
                {
                    strSN = (sender as ComboBox).Tag.ToString();
                }
                else
                {
                    return;
                }

                if (chkSynWarehouse.IsChecked == true)
                {
                    for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                    {
                        if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].IsEnabled == true)
                        {
                            mcolGoodsChose[intI].WarehouseID = strWarehouseID;
                            mcolGoodsChose[intI].WarehouseName = strWarehouseName;
                            mcolGoodsChose[intI].Inventory =
                                await InventoryClass.ReadInventory(
                                    mcolGoodsChose[intI].GoodsID, mcolGoodsChose[intI].WarehouseID,
                                    mcolGoodsChose[intI].UsingSmallUnit, null, null, null, null, null
                                    );

                            // Batch stock is read only when batches are enabled and the row has a
                            // batch id; otherwise it is cleared so no stale figure stays in the
                            // row.
                            if (gVar.SysPara.EnabledBatchNo == true &&
                                mcolGoodsChose[intI].BatchID != null &&
                                mcolGoodsChose[intI].BatchID.Length > 0)
                            {
                                mcolGoodsChose[intI].BatchNoInventory =
                                await InventoryClass.ReadInventory(
                                    mcolGoodsChose[intI].GoodsID, mcolGoodsChose[intI].WarehouseID,
                                    mcolGoodsChose[intI].UsingSmallUnit, null, null,
                                    mcolGoodsChose[intI].BatchID, null, null);
                            }
                            else
                            {
                                mcolGoodsChose[intI].BatchNoInventory = null;
                            }
                        }
                    }
                    return;
                }

                strGoodsID = sysFun.GetGoodsIDFromSN(mcolGoodsChose, strSN);
                ShowInventory(strWarehouseID, strSN, strGoodsID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the modal goods picker, passing the last row's warehouse as default, the current
        /// row count and any keywords. The window receives this control, and after it closes the
        /// totals are refreshed once if mblnNeedToRefreshTotalQTY was raised.
        /// </summary>
        private async void SelectGoods(string strKeywords = null)
        {
            string strDefWarehouseID = null;
            try
            {
                if (mcolGoodsChose.Count>0)
                {
                    strDefWarehouseID = mcolGoodsChose[mcolGoodsChose.Count - 1].WarehouseID;
                }

                int intTotalRows = 0;
                if (txtTotalRows.Text.Length > 0)
                {
                    // int.Parse throws if txtTotalRows holds something other than a plain integer,
                    // which ends in the catch without opening the window.
                    intTotalRows = int.Parse(txtTotalRows.Text);
                }

                seltalor.GoodsFolder.SelectGoodsWindow oWindow = new seltalor.GoodsFolder.SelectGoodsWindow();
                oWindow.Owner = Window.GetWindow(this) as MainWindow;

                await oWindow.InitAsync(this, (int)MsgId.EmployeeReturnsGoods, intTotalRows,
                    strKeywords, strDefWarehouseID);
                oWindow.ShowDialog();

                if (mblnNeedToRefreshTotalQTY)
                {
                    UpdateTotalQty();
                    mblnNeedToRefreshTotalQTY = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            // The picker starts with the trimmed keyword text, which may be empty.
            SelectGoods(txtKeywords.Text.Trim());
        }

        /// <summary>
        /// Finds the real row whose SN is in the image's Tag and opens the batch picker for it; the
        /// window gets this control and the row index, which AddBatchNo later receives back.
        /// </summary>
        private async void imgSelectBatchNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int intI;
            int intIndex = -1;

            try
            {
                string strSN = (sender as Image).Tag.ToString();

                if (strSN == null || strSN.Length <= 0)
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].SN.Equals(strSN))
                    {
                        intIndex = intI;
                        break;
                    }
                }

                if (intIndex >= 0)
                {
                    seltalor.GoodsFolder.SelectBatchNoWindow oWindow = new seltalor.GoodsFolder.SelectBatchNoWindow();
                    oWindow.Owner = Window.GetWindow(this) as MainWindow;
                    await oWindow.InitAsync(this, (int)MsgId.EmployeeReturnsGoods, intIndex, mcolGoodsChose[intIndex]);
                    oWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// With batch sync checked and batches enabled, copies the typed batch number into every
        /// real row that uses batches. Only BatchNo is copied; BatchID is resolved for the edited
        /// row in txtBatchNo_LostFocus, and an emptied box is not propagated.
        /// </summary>
        private void txtBatchNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if ((sender as TextBox).Text.Trim().Length <= 0)
                {
                    return;
                }

                int intI;

                string strBatchNo = (sender as TextBox).Text.Trim();

                if (gVar.SysPara.EnabledBatchNo == true)
                {
                    if (chkSynBatchNo.IsChecked == true)
                    {
                        for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                        {
                            if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].EnabledBatchNo == true)
                            {
                                mcolGoodsChose[intI].BatchNo = strBatchNo;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// With quantity sync checked, writes the new quantity, formatted by gFun.Thousands to
        /// QtyDP places, into every other enabled real row; the edited row is excluded because its
        /// own box already holds the typed text. Totals are always refreshed.
        /// </summary>
        private void UpdateQty(string strSN, decimal decNewQTY)
        {
            try
            {
                int intI;
                if (chkSynQTY.IsChecked == true)
                {
                    for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                    {
                        if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].IsEnabled == true
                            && !mcolGoodsChose[intI].SN.Equals(strSN))
                        {
                            mcolGoodsChose[intI].QTY =
                            gFun.Thousands(decNewQTY, gVar.SysPara.QtyDP);
                        }
                    }

                }
                UpdateTotalQty();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs only for user typing in a focused quantity box, ignores empty or non-decimal text,
        /// and rounds the value to QtyDP places with gFun.MyRound before UpdateQty applies it.
        /// </summary>
        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnFocusQty == false)
                {
                    return;
                }

                if (mblnIsChangingQty == true)
                {
                    return;
                }

                TextBox txtQty = sender as TextBox;

                string strQTY = txtQty.Text.Trim().ToString();
                if (strQTY.Length <= 0)
                {
                    return;
                }

                if (!gFun.IsDecimal(strQTY))
                {
                    return;
                }

                
                // Set before writing to other rows, whose boxes may raise TextChanged; those calls
                // return at the guard. It is cleared on both the normal and the exception path.
                mblnIsChangingQty = true;

                string strSN = txtQty.Tag.ToString();
                decimal decNewQTY = gFun.MyRound(decimal.Parse(strQTY), gVar.SysPara.QtyDP);

                UpdateQty(strSN, decNewQTY);

                mblnIsChangingQty = false;
            }
            catch (Exception ex)
            {
                mblnIsChangingQty = false;
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Rereads stock for the row with the given SN, using that row's own goods, warehouse and
        /// unit flag, and its batch stock when batches are enabled and a batch id is set; otherwise
        /// batch stock is cleared.
        /// </summary>
        private async void ShowInventory(string strWarehouseID, string strSN, string strGoodsID)
        {
            try
            {
                int intI;

                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].SN.Equals(strSN))
                    {
                        mcolGoodsChose[intI].Inventory =
                            await InventoryClass.ReadInventory(mcolGoodsChose[intI].GoodsID, mcolGoodsChose[intI].WarehouseID, 
                            mcolGoodsChose[intI].UsingSmallUnit, null, null, null, null, null);

                        if (gVar.SysPara.EnabledBatchNo == true &&
                            mcolGoodsChose[intI].BatchID != null &&
                            mcolGoodsChose[intI].BatchID.Length > 0)
                        {
                            mcolGoodsChose[intI].BatchNoInventory =
                            await InventoryClass.ReadInventory(
                                mcolGoodsChose[intI].GoodsID, mcolGoodsChose[intI].WarehouseID, 
                                mcolGoodsChose[intI].UsingSmallUnit, null, null, mcolGoodsChose[intI].BatchID, null,null);
                        }
                        else
                        {
                            mcolGoodsChose[intI].BatchNoInventory = null;
                        }
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 用于 切换大小单位
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int intI = 0;
            try
            {
                string strSN = (sender as Image).Tag.ToString();


                intI = 0;
                for (; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].SN.Equals(strSN))
                    {
                        string strUnitID = mcolGoodsChose[intI].UnitID;
                        string strUnitName = mcolGoodsChose[intI].UnitName;

                        string strSmallUnitID = mcolGoodsChose[intI].SmallUnitID;
                        string strSmallUnitName = mcolGoodsChose[intI].SmallUnitName;

                        string strBigUnitID = mcolGoodsChose[intI].BigUnitID;
                        string strBigUnitName = mcolGoodsChose[intI].BigUnitName;

                        if(strUnitID.Equals(strSmallUnitID))
                        {
                            mcolGoodsChose[intI].UnitID = strBigUnitID;

                            mcolGoodsChose[intI].UnitName = strBigUnitName;

                            mcolGoodsChose[intI].UsingSmallUnit = false;
                        }
                        else
                        {
                            mcolGoodsChose[intI].UnitID = strSmallUnitID;

                            mcolGoodsChose[intI].UnitName = strSmallUnitName;

                            mcolGoodsChose[intI].UsingSmallUnit = true;
                        }

                        UpdateTotalQty();

                        mcolGoodsChose[intI].Inventory =
                        await InventoryClass.ReadInventory(mcolGoodsChose[intI].GoodsID, mcolGoodsChose[intI].WarehouseID, 
                        mcolGoodsChose[intI].UsingSmallUnit,
                            null, null, null, null, null);

                        return;
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Deletes the row whose SN is in the image Tag, including placeholder rows, but refuses
        /// when the only row is already empty. In edit mode a deleted real row is kept in
        /// mcolGoodsRemove so SaveStockDetail can delete it from stock_io.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mcolGoodsChose.Count == 1)
                {
                    if (mcolGoodsChose[0].GoodsID == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11618"));
                        return;
                    }
                }

                int intI;

                string strSN = (sender as Image).Tag.ToString();

                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].SN.Equals(strSN))
                    {
                        if (mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_EDIT))
                        {
                            if (mcolGoodsChose[intI].GoodsID != null)
                            {
                                mcolGoodsRemove.Add(mcolGoodsChose[intI]);
                            }
                        }

                        mcolGoodsChose.RemoveAt(intI);
                        // The grid is never left empty: removing the last row adds a new
                        // placeholder.
                        if (mcolGoodsChose.Count == 0)
                        {
                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 3, txtTotalRows, 1);
                        }

                        sysFun.UpdateAllRowNo(mcolGoodsChose);
                        UpdateTotalQty();

                        SetVisibleBatchNo();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the highest internal_stockin row_id for the current owner and user, which
        /// callers take as the id of the voucher just inserted; errors are shown and give null.
        /// </summary>
        private async Task<string> GetDAfterAdd()
        {
            string strId = null;

            try
            {
                string sql = "select max(row_id) as max_id from internal_stockin  where owner_id=" +
                    gVar.gstrOwnerID + " and created_by=" + gVar.gUser.UserID;
                strId = await MySqlUtil.GetSingleValueAsync(sql);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strId;
        }

        /// <summary>
        /// The voucher number and time panels appear only in edit and view; in add mode the number
        /// is generated during Save and no time is entered.
        /// </summary>
        private void SetCtrlsVisible(int intOpType)
        {
            try
            {
                if (intOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_ADD))
                {
                    spVoucherNo.Visibility = Visibility.Collapsed;
                    spTime.Visibility = Visibility.Collapsed;
                }
                else if (intOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_EDIT) ||
                    intOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY))
                {
                    spVoucherNo.Visibility = Visibility.Visible;
                    spTime.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 保存 internal_stockin 头表
        /// </summary>
        private async Task<int> SaveVoucher(MySqlConnector.MySqlTransaction tran, string strReceivedFrom,
            string strVoucherDate, string strDesc,string strVoucherNo)
        {
            // Writes the header row inside the caller's transaction and returns the affected-row
            // count, or -1 on any failure. The department is the selected value, else the id
            // looked up from the typed code, else "-1"; the description travels as the
            // @description parameter, and the total quantity comes from txtTotalQty.
            int intResult = -1;
            string sql = null;
            string strDeptID = "-1";
            string strDeptCode = null;

            try
            {
                if (cboDept.SelectedValue != null)
                {
                    strDeptID = cboDept.SelectedValue.ToString();
                }
                else
                {
                    strDeptCode = cboDept.Text.Trim();
                    if (strDeptCode.Length > 0)
                    {
                        strDeptID = await sysFun.GetDeptID(strDeptCode, null);
                    }
                    else
                    {
                        strDeptID = "-1";
                    }
                }

                // Add inserts with the generated voucher number and creator; edit updates date,
                // description, total, handler, department and the modified fields of the row with
                // mstrID.
                if (mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_ADD))
                {
                    sql = "insert into internal_stockin(owner_id,voucher_no,voucher_date,description,total_qty,handled_by,created_by,dept_id)value(" +
                        gVar.gstrOwnerID + "," + gFun.SngQuote(strVoucherNo) + "," + gFun.SngQuote(strVoucherDate) + "," +
                        "@description," + gFun.StandardSQLNumber(txtTotalQty.Text) + "," + strReceivedFrom + "," +
                        gVar.gUser.UserID.ToString() + "," + strDeptID + ")";
                }
                else
                {
                    sql = "update internal_stockin set  voucher_date=" + gFun.SngQuote(strVoucherDate) + "," +
                        "description=@description," + "total_qty=" + gFun.StandardSQLNumber(txtTotalQty.Text) + "," +
                        "modified_by=" + gVar.gUser.UserID.ToString() + "," +
                        "modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime()) + "," +
                        "handled_by=" + strReceivedFrom + ",dept_id=" + strDeptID +
                        " where row_id =" + mstrID;

                    // Checked after the statement is built but before it runs, so an edit without
                    // an id returns -1 and Save rolls back.
                    if (mstrID == null || mstrID.Length <= 0)
                    {
                        intResult = -1;

                        MessageBox.Show(gFun.ReadTextFromLanguage("30286"));
                        return intResult;
                    }
                }
                intResult = await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null,
                    new MySqlConnector.MySqlParameter("@description", strDesc));

            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }

            return intResult;
        }

        private async Task<int> SaveStockDetail(MySqlConnector.MySqlTransaction tran, string docId,
            string strVoucherNo, string strVoucherDate)
        {
            // Writes the detail lines into stock_io within the transaction. Edit first deletes the
            // removed lines, then each real row becomes an insert (all rows in add mode, rows
            // marked IsNewAdded in edit) or an update by DetailID. Statements are sent in batches
            // of up to 500, and any validation or execution failure returns -1 so Save rolls back.
            int intResult = -1;
            string strId = null;
            string strQTY;
            string strQtySmallUnit;
            string isSmallUnit;
            string strBatchNo="";
            string strBatchID="-1";

            try
            {
                int intVoucherType =Convert.ToInt32(gVar.VoucherType.StockInInternal);
                if (mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_ADD))
                {
                    strId = docId;
                }
                else if (mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_EDIT))
                {

                    strId = mstrID;

                    //删除已移除的分录
                    string strRemoveIDs = "";
                    // Joins the DetailIDs of removed rows, skipping nulls. Example: "12", null and
                    // "15" give "12,15" and delete from stock_io where row_id in (12,15).
                    for (int intJ = 0; intJ < mcolGoodsRemove.Count; intJ++)
                    {
                        if (mcolGoodsRemove[intJ].DetailID != null)
                        {
                            if (strRemoveIDs.Length > 0)
                            {
                                strRemoveIDs = strRemoveIDs + ",";
                            }
                            strRemoveIDs = strRemoveIDs + mcolGoodsRemove[intJ].DetailID;
                        }
                    }

                    if (strRemoveIDs.Length > 0)
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(
                            "delete from stock_io where row_id in (" + strRemoveIDs + ")", tran);
                        if (intResult == -1)
                        {
                            return intResult;
                        }
                    }
                }

                // Inserts are collected into one multi-row statement that starts with this column
                // list and appends a "(...)" group per row.
                string strHead = "insert into stock_io(owner_id,voucher_type_id,voucher_id,voucher_date,warehouse_id,goods_id,unit_id,qty,qty_small_unit,is_small_unit,remark,batch_id,sort_id)values ";
                bool blnAddNew = false;
                int intCountInsert = 0;
                int intCountUpdate = 0;
                string strSqlInsert = "";
                string strSqlUpdate = "";
                List<MySqlConnector.MySqlParameter> lstInsertParams = new List<MySqlConnector.MySqlParameter>();
                List<MySqlConnector.MySqlParameter> lstUpdateParams = new List<MySqlConnector.MySqlParameter>();

                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        // In add mode every row is new; in edit, IsNewAdded separates rows added
                        // since loading from rows that already have a DetailID.
                        if (mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_ADD))
                        {
                            blnAddNew = true;
                        }
                        else if (mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_EDIT))
                        {
                            if (mcolGoodsChose[intI].IsNewAdded == true)
                            {
                                blnAddNew = true;
                            }
                            else
                            {
                                blnAddNew = false;
                            }
                        }

                        // A row without a batch number stores batch_id -1; otherwise the batch id
                        // is looked up or created inside the same transaction, and a null result
                        // aborts the save.
                        if (mcolGoodsChose[intI].BatchNo == null ||
                         mcolGoodsChose[intI].BatchNo.Length <= 0)
                        {
                            strBatchNo = "";
                            strBatchID = "-1";
                        }
                        else
                        {
                            strBatchNo = mcolGoodsChose[intI].BatchNo;
                            string expirationDate = gFun.FormatDate(mcolGoodsChose[intI].ExpirationDate);

                            strBatchID = await sysFun.GetOrCreateBatchId(
                                tran
                                , mcolGoodsChose[intI].GoodsID
                                , strBatchNo
                                , true
                                , expirationDate
                                , mcolGoodsChose[intI].DisplayedExpirationDate
                            );

                            if (strBatchID == null)
                            {
                                return -1;
                            }
                        }
                        // An empty or non-decimal quantity stops the save with a message naming
                        // the row number, before anything for that row is added to the batch.
                        if (mcolGoodsChose[intI].QTY == null  || mcolGoodsChose[intI].QTY.Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30345") 
                                + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);

                            return -1;

                        }
                        if (!gFun.IsDecimal(mcolGoodsChose[intI].QTY))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" 
                                + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                            return -1;

                        }
                        else
                        {
                            // The sign is dropped, so negative input is stored as a positive
                            // quantity. Example: QTY "-3" in the big unit with UnitConversionRate
                            // 12 stores qty 3, qty_small_unit 36 and is_small_unit 0; in the small
                            // unit both quantities are 3.
                            decimal decQty = System.Math.Abs(decimal.Parse(mcolGoodsChose[intI].QTY));
                            strQTY = decQty.ToString();

                            if (mcolGoodsChose[intI].UsingSmallUnit == true)
                            {
                                isSmallUnit = "1";
                                strQtySmallUnit = strQTY;
                            }
                            else
                            {
                                isSmallUnit = "0";
                                strQtySmallUnit = System.Math.Abs(decQty * mcolGoodsChose[intI].UnitConversionRate).ToString();
                            }

                            // Converted with gFun.StandardSQLNumber because the numbers are
                            // concatenated into the SQL text.
                            strQTY = gFun.StandardSQLNumber(strQTY);
                            strQtySmallUnit = gFun.StandardSQLNumber(strQtySmallUnit);
                        }

                        // Remark is bound as @remark plus the row index, so each name is distinct
                        // within a batch; a null remark is sent as DBNull.
                        string strRemarkParam = "@remark" + intI.ToString();
                        object objRemark = (object)mcolGoodsChose[intI].Remark ?? DBNull.Value;

                        if (blnAddNew == true)
                        {
                            intCountInsert = intCountInsert + 1;
                            if(strSqlInsert.Length <= 0)
                            {
                                strSqlInsert = strHead;
                            }
                            else
                            {
                                strSqlInsert = strSqlInsert + ",";
                            }

                            // sort_id is taken from the row number, so the stored order follows
                            // the grid order at save time.
                            strSqlInsert = strSqlInsert + "(" +
                                gVar.gstrOwnerID + "," +
                                intVoucherType.ToString() + "," +
                                strId + "," +
                                gFun.SngQuote(strVoucherDate) + "," +
                                mcolGoodsChose[intI].WarehouseID + "," +
                                mcolGoodsChose[intI].GoodsID + "," +
                                mcolGoodsChose[intI].UnitID + "," +
                                strQTY + "," +
                                strQtySmallUnit + "," +
                                isSmallUnit + "," +
                                strRemarkParam + "," +
                                strBatchID + "," +
                                mcolGoodsChose[intI].RowNo + ")";
                            lstInsertParams.Add(new MySqlConnector.MySqlParameter(strRemarkParam, objRemark));

                            // After 500 rows the insert batch is executed and must report exactly
                            // one affected row per inserted line; then the text and parameter list
                            // start over.
                            if (intCountInsert >= 500)
                            {
                                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null, lstInsertParams.ToArray());
                                if (intResult != intCountInsert)
                                {
                                    return -1;
                                }
                                intCountInsert = 0;
                                strSqlInsert = "";
                                lstInsertParams.Clear();
                            }
                        }
                        else
                        {
                            // Updates are separate statements joined by ";" and sent together,
                            // each limited to its DetailID and the current owner.
                            intCountUpdate = intCountUpdate + 1;
                            if (strSqlUpdate.Length > 0)
                            {
                                strSqlUpdate = strSqlUpdate + ";";
                            }

                            strSqlUpdate = strSqlUpdate + "update stock_io set " +
                                "voucher_date="+ gFun.SngQuote(strVoucherDate)+ "," +
                                "warehouse_id=" + mcolGoodsChose[intI].WarehouseID + "," +
                                "goods_id=" + mcolGoodsChose[intI].GoodsID + "," +
                                "unit_id =" + mcolGoodsChose[intI].UnitID + "," +
                                "qty="+ strQTY + "," +
                                "qty_small_unit=" + strQtySmallUnit + "," +
                                "is_small_unit=" + isSmallUnit +"," +
                                "remark=" + strRemarkParam + "," +
                                "batch_id="+ strBatchID +","+
                                "sort_id="+ mcolGoodsChose[intI].RowNo +
                                " where row_id =" + mcolGoodsChose[intI].DetailID +
                                " and owner_id="+ gVar.gstrOwnerID;
                            lstUpdateParams.Add(new MySqlConnector.MySqlParameter(strRemarkParam, objRemark));

                            // Update batches are also flushed at 500; only a negative result
                            // counts as failure here.
                            if (intCountUpdate >= 500)
                            {
                                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran, null, lstUpdateParams.ToArray());
                                if (intResult < 0)
                                {
                                    return -1;
                                }
                                intCountUpdate = 0;
                                strSqlUpdate = "";
                                lstUpdateParams.Clear();
                            }
                        }
                    }
                }

                //最后不足500的批量执行
                if (strSqlInsert.Length>0)
                {
                    // Sends whatever is left after the loop; this final insert is checked only for
                    // a negative result, not for the row count.
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null, lstInsertParams.ToArray());
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }

                if (strSqlUpdate.Length > 0)
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran, null, lstUpdateParams.ToArray());
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }
            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            // Holds the result of the last statement executed; Save treats any value of zero or
            // more as success.
            return intResult;
        }

        /// <summary>
        /// On Enter, a non-empty keyword is read as a code. With GS1 enabled and a successful
        /// parse, the GTIN is used for the lookup and the parsed data goes to AddToCart. A known
        /// code is added with duplicate merging and no duplicate prompt, then the page scrolls to
        /// the end and the box is cleared; an unknown code opens the goods picker with the keyword.
        /// </summary>
        private async void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            GS1Class oGS1 = null;

            try
            {
                if (e.Key == Key.Enter)
                {
                    string strKeywords = txtKeywords.Text.Trim();

                    if (strKeywords.Length <= 0)
                    {
                        return;
                    }
                    
                    string strBarcode = strKeywords;
                    if (gVar.SysPara.enabledGs1DatabarExpandedComposite == true)
                    {
                        oGS1 = sysFun.ParseGS1(strBarcode);
                        if (oGS1 != null)
                        {
                            strBarcode = oGS1.GTIN;
                        }
                    }
                    string strGoodsID = await sysFun.GetGoodsIDFromCode(strBarcode);
                    if (strGoodsID != null)
                    {
                        await AddToCart(strGoodsID, true, 1, false,
                                (int)gVar.YesNo.Yes, false, -1,false,oGS1);

                        gFun.ScrollToEnd(scrMain);
                        UpdateTotalQty();
                        txtKeywords.Text = "";
                        txtKeywords.Focus();
                    }
                    else
                    {
                        SelectGoods(strKeywords);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 用于，计算界面没有编辑前的老值
        /// </summary>
        /// <returns></returns>
        private string GetFlagForNeedSave()
        {
            // Concatenates the receiver, voucher date, total quantity, description and, for each
            // real row, warehouse, unit, quantity and remark, then hashes the text to a
            // 32-character MD5. Fields left out, such as batch numbers, expiration dates and the
            // time combos, do not make NeedSave report a change.
            string strFlagForNeedSave = null;
            string strOrigin = "";

            try
            {
                if (cboReceivedFrom.SelectedValue != null)
                {
                    strOrigin = strOrigin + cboReceivedFrom.SelectedValue.ToString();
                }

                if (dateVoucher.SelectedDate != null)
                {
                    strOrigin = strOrigin + gFun.FormatDate(dateVoucher.SelectedDate.Value);
                }

                strOrigin = strOrigin + txtTotalQty.Text.ToString().Trim();

                strOrigin = strOrigin + txtDesc.Text.ToString().Trim();

                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (mcolGoodsChose[intI].WarehouseID != null)
                        {
                            strOrigin = strOrigin + mcolGoodsChose[intI].WarehouseID;
                        }

                        if (mcolGoodsChose[intI].UnitID != null)
                        {
                            strOrigin = strOrigin + mcolGoodsChose[intI].UnitID;
                        }

                        if (mcolGoodsChose[intI].QTY != null)
                        {
                            strOrigin = strOrigin + mcolGoodsChose[intI].QTY;
                        }

                        if (mcolGoodsChose[intI].Remark != null)
                        {
                            strOrigin = strOrigin + mcolGoodsChose[intI].Remark;
                        }
                    }
                }

                strFlagForNeedSave = EncryptClass.GetMd5(strOrigin, 32);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strFlagForNeedSave;
        }

        /// <summary>
        /// True when the current fingerprint differs from the one taken at load or at the last edit
        /// save; an exception leaves the result false.
        /// </summary>
        private bool NeedSave()
        {
            bool blnIsNeedSaveValue = false;
            try
            {
                mstrNewFlagSave = GetFlagForNeedSave();

                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    blnIsNeedSaveValue = false;
                }
                else
                {
                    blnIsNeedSaveValue = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnIsNeedSaveValue;
        }

        /// <summary>
        /// Renames this screen's tab header and reruns InitAsync in edit mode with mstrID, which
        /// reloads the header, lines, snapshot and fingerprint from the database.
        /// </summary>
        private async Task ChangeFromAddToEdit()
        {
            try
            {
                MainWindow mainWindow = Window.GetWindow(this) as MainWindow;
                string strHeader = gFun.ReadTextFromLanguage("10504");
                mainWindow.TabIsOpened((int)MsgId.EmployeeReturnsGoods).Header = strHeader;
                await InitAsync(Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_EDIT), mstrID);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shared by print (1), preview (2) and export (3). Printing first requires a configured,
        /// existing printer. Add mode saves first and then switches to edit, or clears the form
        /// after a direct print. Edit mode offers to save unsaved changes, and declining prints the
        /// last stored lines from mcolGoodsOriginal.
        /// </summary>
        private async Task HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            bool blnNotYetSetPrinter = false;
            bool blnIsAddAndPrint = false;
            bool blnUseOldDataWhenPrint = false;
            string strDocNo = null;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = false;

                // The printer name is read from the local ini under "active_printer" keyed by this
                // screen's id; a missing or unknown name sets the flag that opens printer settings
                // in finally.
                if (intPrintType == 1)
                {
                    string strDefPrinterName = gVar.giniLocal.ReadString("active_printer",
                    ((int)MsgId.EmployeeReturnsGoods).ToString(), "");
                    if (strDefPrinterName.Length <= 0)
                    {
                        blnNotYetSetPrinter = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                        return;

                    }
                    else
                    {
                        if (PrinterClass.ExistedPrinterName(strDefPrinterName) == false)
                        {
                            blnNotYetSetPrinter = true;
                            MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                            return;
                        }
                    }

                }
                // Placeholder rows are dropped before saving or printing, so they appear neither
                // in the database nor on the printout.
                sysFun.RemoveEmptyRows(mcolGoodsChose);


                switch (mintOpType)
                {
                    case (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD:
                        if (gVar.gUser.InternalStockInAdd == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            // Saved without a success message and without resetting the cursor,
                            // which stays busy until this method's finally.
                            if (await Save(sender, e, false, false) == false)
                            {
                                return;
                            }

                            mstrID = await GetDAfterAdd();

                            if (mstrID == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30294"));
                                return;
                            }

                            // Preview and export switch the form to edit mode so the saved voucher
                            // stays open; a direct print leaves add mode and is followed by
                            // ClearData in finally.
                            if (intPrintType != 1)
                            {
                                await ChangeFromAddToEdit();

                                strDocNo = txtVoucherNo.Text;

                            }
                            else
                            {
                                blnIsAddAndPrint = true;
                            }
                        }
                        else
                        {
                            return;
                        }
                        break;

                    case (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT:
                        if (gVar.gUser.InternalStockInEdit == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            if (NeedSave() == true)
                            {
                                if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"),
                                    gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) ==
                                        MessageBoxResult.Yes)
                                {
                                    if (await Save(sender, e, false, false) == false)
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    // The user declined to save, so printing uses the deep copy
                                    // taken when the voucher was last loaded or saved instead of
                                    // the edited lines.
                                    blnUseOldDataWhenPrint = true;
                                }
                            }
                        }
                        strDocNo = txtVoucherNo.Text;
                        break;
                    default:
                        strDocNo = txtVoucherNo.Text;
                        break;
                }

                if (blnUseOldDataWhenPrint == true)
                {
                    await ExcelHelper.PrintDoc(
                        (int)MsgId.EmployeeReturnsGoods,
                        mcolGoodsOriginal, mstrID, intPrintType,
                        null,strDocNo, "[goods_name]"
                        );
                }
                else
                {
                    await ExcelHelper.PrintDoc(
                        (int)MsgId.EmployeeReturnsGoods,
                        mcolGoodsChose, mstrID, intPrintType,
                        null, strDocNo, "[goods_name]"
                        );
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The buttons and cursor are restored on every path, including the early returns
                // above.
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;

                Mouse.OverrideCursor = null;
                if (blnNotYetSetPrinter == true)
                {
                    // Opens printer settings by raising the button's Click event through the
                    // dispatcher, after the message about the missing printer.
                    btnPrint.Dispatcher.Invoke((Action)(() =>
                    {
                        btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                    }), null);
                }
                else if (blnIsAddAndPrint == true)
                {
                    // After a direct print from add mode, the form is reset with one empty row for
                    // the next voucher.
                    ClearData();
                }
            }
        }

        private async void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 2);
        }

        /// <summary>
        /// Accepts input that is digits with at most one dot, or a dot followed by digits, and
        /// refuses a dot when the box already contains one. Example: typing "." into "1.2" or
        /// typing "a" anywhere is blocked.
        /// </summary>
        private static void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$"); 
            if (re.IsMatch(e.Text))
            {
                if(e.Text == "." && ((TextBox)sender).Text.Contains(e.Text))
                {
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        private void txtQty_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Ends the window in which txtQty_TextChanged reacts, so later changes from
                // binding are ignored.
                mblnFocusQty = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await HandlePrint(sender, e, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtQty_GotFocus(object sender, RoutedEventArgs e)
        {
            // Marks the quantity box as being edited by the user and selects its text so typing
            // replaces it.
            mblnFocusQty = true;
            GridClass.SelectAllText(sender, e);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {

            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e,
                (int)MsgId.InternalStockInList, -1, null, null, null, null, null, null);
        }

        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            // The settings window receives this screen's id, the same id HandlePrint uses to look
            // up the active printer.
            Settings.PrinterSetupWindow printerSetupWindow = new Settings.PrinterSetupWindow();
            printerSetupWindow.Owner = Window.GetWindow(this) as MainWindow;
            printerSetupWindow.ReceiverData((int)MsgId.EmployeeReturnsGoods);
            printerSetupWindow.ShowDialog();
        }

        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            // gFun.AllowTextBoxDecimal decides, with QtyDP, which keys are blocked in the quantity
            // box.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, false);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // From here on, goods-name typing opens the search popup and the inventory checkbox
            // may start a background read.
            if (mblnIsFirstTimeLoading==true)
            {
                mblnIsFirstTimeLoading = false;
            }
        }

        /// <summary>
        /// When a batch box loses focus, the matching real row gets its batch resolved. Empty text
        /// clears the batch id, number and stock; otherwise sysFun.GetOrCreateBatchId runs outside
        /// any transaction, and the batch stock is read when batches are enabled and an id came
        /// back.
        /// </summary>
        private async void txtBatchNo_LostFocus(object sender, RoutedEventArgs e)
        {
            int intI = 0;
            string strSNMatched = null;
            string strBatchNo = "";

            try
            {

                strSNMatched = (sender as TextBox).Tag.ToString();
                if (strSNMatched == null)
                {
                    return;
                }

                string strSN = strSNMatched;

                strBatchNo = (sender as TextBox).Text.Trim().ToString();

                intI = 0;
                while (intI < mcolGoodsChose.Count)
                {
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].SN.Equals(strSN))
                    {
                        if (strBatchNo.Length <= 0)
                        {
                            mcolGoodsChose[intI].BatchID = null;
                            mcolGoodsChose[intI].BatchNo = null;
                            mcolGoodsChose[intI].BatchNoInventory = null;
                            return;
                        }

                        string strBatchID = await sysFun.GetOrCreateBatchId(null
                            , mcolGoodsChose[intI].GoodsID, strBatchNo, false, null, "");

                        mcolGoodsChose[intI].BatchID = strBatchID;

                        mcolGoodsChose[intI].BatchNo = strBatchNo;

                        if (gVar.SysPara.EnabledBatchNo == true &&
                            strBatchID != null && 
                            strBatchID.Length > 0)
                        {
                            mcolGoodsChose[intI].BatchNoInventory =
                            await InventoryClass.ReadInventory(
                                mcolGoodsChose[intI].GoodsID, mcolGoodsChose[intI].WarehouseID, 
                                mcolGoodsChose[intI].UsingSmallUnit, null, null,
                                mcolGoodsChose[intI].BatchID, null, null);
                        }
                        else
                        {
                            mcolGoodsChose[intI].BatchNoInventory = null;
                        }

                        break;
                    }
                    intI = intI + 1;
                }

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        private void btnSelectBatchNo_Click(object sender, RoutedEventArgs e)
        {
            // Batch selection from the button is handled entirely by sysFun.HandelOnSelectBatchNo
            // with this screen's id and the bound list.
            sysFun.HandelOnSelectBatchNo((int)MsgId.EmployeeReturnsGoods, this, sender, mcolGoodsChose,null);
        }

        private void cboWarehouseGrd_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocuscboWarehouse = true;
        }

        private void cboWarehouseGrd_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocuscboWarehouse = false;
        }

        /// <summary>
        /// Checking shows the inventory columns and starts one background read of all rows' stock;
        /// unchecking only hides the columns.
        /// </summary>
        private void chkShowInventory_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                SetVisibleInventory();
                SetVisibleBatchNo();
                BeginThreadDelegateReadInventory();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkShowInventory_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                SetVisibleInventory();
                SetVisibleBatchNo();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The inventory column follows IsVisibleOfInventory, while the checkbox itself is offered
        /// only in edit mode.
        /// </summary>
        private void SetVisibleInventory()
        {
            try
            {
                if (IsVisibleOfInventory())
                {
                    grd.Columns[INDEX_INVENTORY].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_INVENTORY].Visibility = Visibility.Collapsed;
                }

                if (mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_EDIT))
                {
                    chkShowInventory.Visibility = Visibility.Visible;
                }
                else
                {
                    chkShowInventory.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// View-only never shows inventory, edit follows the checkbox, and any other mode,
        /// including add, always shows it.
        /// </summary>
        private bool IsVisibleOfInventory()
        {
            bool blnIsVisible = false;
            try
            {

                if (mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY))
                {
                    blnIsVisible = false;
                }
                else if (mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_EDIT))
                {
                    if (chkShowInventory.IsChecked == true)
                    {
                        blnIsVisible = true;
                    }
                    else
                    {
                        blnIsVisible = false;
                    }
                }
                else
                {
                    blnIsVisible = true;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnIsVisible;
        }
        private delegate void ThreadDelegate();

        //持续读取，读不完， worker 线程不会释放， 所以开了 solo 线程读取
        //读完了，并且流程await 成功，就会释放
        private void BeginThreadDelegateReadInventory()
        {
            // Starts a stock read for all rows unless one is already running or the control is
            // still in its first loading phase; DoBackgroudWork is started through the delegate's
            // BeginInvoke, and the running flag is set right after.
            try
            {
                if (mblnIsThreadRunning == true)
                {
                    return;
                }

                if (mblnIsFirstTimeLoading == true)
                    return;

                ThreadDelegate tdReadInventory = new ThreadDelegate(DoBackgroudWork);
                tdReadInventory.BeginInvoke(null, null);
                mblnIsThreadRunning = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void DoBackgroudWork()
        {
            try
            {
                // Posts the async read back to the UI dispatcher, so ReadAllInventoryForChoseGoods
                // works on the UI thread that owns mcolGoodsChose; the running flag is cleared
                // only after the read has been awaited.
                ThreadDelegate worker = new ThreadDelegate(

                    async () =>
                {
                    await InventoryClass.ReadAllInventoryForChoseGoods(mcolGoodsChose, false);
                    mblnIsThreadRunning = false;

                });

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, worker);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Clears the form without a placeholder row, resets the date and asks the main window to
        /// open this screen in add mode.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                ClearData(false);

                //显示当前系统日期
                dateVoucher.SelectedDate = DateTime.Now;

                int intMenuID = (int)MsgId.EmployeeReturnsGoods;
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e,
                intMenuID, (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD, null, null, null, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 自动选择文本框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtBatchNo_GotFocus(object sender, RoutedEventArgs e)
        {
            GridClass.SelectAllText(sender, e);
        }

        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 3);
        }

        private async Task<bool> Save(object sender, RoutedEventArgs e,
            bool blnShowMsgOfSuccess = true, bool blnSetCursorToBeNull = true, 
            bool blnIsClickedSaveAndNewButton = false, bool blnIsClickedSaveButton = false)
        {
            // Validates, then saves header, lines and cost flags in one MySQL transaction: commit
            // only when every step succeeds, otherwise roll back. In finally, on success, it sets
            // refresh flags and stores the first row's warehouse as default. Add then clears the
            // form for Save-and-new or switches to edit for Save; edit reloads as needed and
            // resets the fingerprint.
            string strReceivedFrom = "-1";
            string strVoucherDate = null;
            string strVoucherNo = "";
            bool success = false;
            bool blnFinalSuccess = false;
            string strId = null;

            try
            {
                if (cboReceivedFrom.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30295"));
                    return false;
                }

                strReceivedFrom = cboReceivedFrom.SelectedValue.ToString();


                // Placeholder rows are removed before the empty-voucher check, so a form with only
                // empty rows is refused.
                sysFun.RemoveEmptyRows(mcolGoodsChose);

                if (mcolGoodsChose.Count <= 0||(mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return false;
                }

                if (!dateVoucher.SelectedDate.HasValue)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30026"));
                    return success;
                }

                strVoucherDate = gFun.FormatDate(dateVoucher.SelectedDate.Value);

                DateTime oDate = dateVoucher.SelectedDate.Value;

                // Add uses the date picker value formatted as a date-time and checks the voucher
                // quantity restriction for that date; edit combines the date with the hour, minute
                // and second combos.
                if (mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_ADD))
                {
                    strVoucherDate = gFun.FormatDateTime(oDate, false);

                    bool blnIsOverRestrictedQtyOfVoucher = await sysFun.IsOverRestrictedQtyOfVoucher("internal_stockin", dateVoucher.SelectedDate.Value, true);
                    if (blnIsOverRestrictedQtyOfVoucher == true)
                    {
                        return false;
                    }
                }
                else
                {
                    strVoucherDate = sysFun.AddSpecifyTimeToDate(oDate, cboHour, cboMinute, cboSecond);
                }

                string strDesc = txtDesc.Text.Trim();

                // The cursor is set busy and both save buttons are disabled until finally, so a
                // second click cannot start another save.
                Mouse.OverrideCursor = Cursors.Wait;
                this.btnSaveAndNew.IsEnabled = false;
                this.btnSave.IsEnabled = false;

                using (MySqlConnector.MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlConnector.MySqlTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            if (mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_ADD))
                            {
                                // The voucher number is generated inside the transaction; an empty
                                // result skips all writes and leads to a rollback.
                                strVoucherNo =
                                    await sysFun.GetNewDocNo(tran, gVar.gstrOwnerID, gVar.gUser.UserID, dateVoucher.SelectedDate.Value, Convert.ToInt32(gVar.VoucherType.StockInInternal), false);
                            }

                            if (mintOpType != Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_ADD) ||
                                (strVoucherNo != null && strVoucherNo.Length > 0))
                            {
                                int intResult = await SaveVoucher(tran, strReceivedFrom, strVoucherDate, strDesc, strVoucherNo);
                                if (intResult >= 0)
                                {
                                    if (mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_ADD))
                                    {
                                        // Read on the same transaction right after the header
                                        // insert and before SaveStockDetail inserts into stock_io,
                                        // which would otherwise change the last insert id.
                                        strId = await MySqlUtil.GetLastInsertIdAsync(tran);
                                    }
                                    else
                                    {
                                        strId = mstrID;
                                    }

                                    intResult = await SaveStockDetail(tran, strId, strVoucherNo, strVoucherDate);
                                    if (intResult >= 0)
                                    {
                                        if (await CostClass.UpdateFlagWhenSave(tran,
                                            Convert.ToInt32(gVar.VoucherType.StockInInternal), strId, strVoucherDate,
                                            mstrOldDateTime,
                                            mintOpType, mcolGoodsChose, mcolGoodsRemove, mcolGoodsOriginal) == true)
                                        {
                                            success = true;
                                        }

                                    }
                                }
                            }

                            if (success)
                            {
                                await tran.CommitAsync();
                            }
                            else
                            {
                                await tran.RollbackAsync();
                            }
                        }
                        catch
                        {
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // HandlePrint passes false here to keep the busy cursor until it has finished
                // printing.
                if (blnSetCursorToBeNull == true)
                {
                    Mouse.OverrideCursor = null;
                }

                this.btnSaveAndNew.IsEnabled = true;

                this.btnSave.IsEnabled = true;

                if (success == true)
                {
                    gVar.NeedRefresh_InventoryReport = true;
                    gVar.NeedRefresh_InventoryDetail = true;
                    gVar.NeedRefresh_BatchNoList = true;
                    gVar.NeedRefreshInternalStockinQuery = true;

                    // After RemoveEmptyRows and the checks above, the first row is a real row, and
                    // its warehouse becomes the default for the next voucher on this screen.
                    sysFun.WriteIniByMsgIDAndUser((int)MsgId.EmployeeReturnsGoods,
                        "DEF_WAREHOUSE_ID", mcolGoodsChose[0].WarehouseID);

                    blnFinalSuccess = true;

                    if (mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_ADD))
                    {
                        if (blnIsClickedSaveAndNewButton == true)
                        {
                            ClearData();
                        }
                        else if (blnIsClickedSaveButton == true)
                        {
                            // The new voucher's id is looked up before switching to edit mode, so
                            // InitAsync loads what was just saved.
                            mstrID = await GetDAfterAdd();
                            await ChangeFromAddToEdit();
                        }
                    }
                    else if (mintOpType == Convert.ToInt32(gVar.ENUM_OP_TYPE.OP_TYPE_EDIT))
                    {
                        // The removed lines have been deleted from stock_io, so the list is
                        // emptied to avoid deleting them again.
                        mcolGoodsRemove.Clear();

                        // SaveStockDetail does not write DetailID back into the rows, so when this
                        // check reports true the lines are reloaded from the database and the
                        // snapshot and SN counter are rebuilt from them.
                        if (SalesClass.ExistNullRowIDOfDocDetail(mcolGoodsChose)==true)
                        {
                            //保存成功后，重载资料
                            await sysFun.LoadDocDetailsFromDB((int)MsgId.EmployeeReturnsGoods,
                                mintOpType, mstrID,gVar.PrimaryCurrency, mcolGoodsChose, mcolGoodsRemove);

                            //重新深度拷贝
                            mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);

                            mintSN = mcolGoodsChose.Count;
                        }

                        if (chkShowInventory.IsChecked == true)
                        {
                            //重读库存
                            BeginThreadDelegateReadInventory();
                        }


                        // The saved state becomes the new baseline for NeedSave, and the saved
                        // date the baseline for the next CostClass update.
                        mstrNewFlagSave = GetFlagForNeedSave();
                        mstrOldFlagSave = mstrNewFlagSave;
                        mstrOldDateTime = strVoucherDate;
                    }

                    if (blnShowMsgOfSuccess == true)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }
                }
            }
            return blnFinalSuccess;
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // sysFun.InsertRow adds a new row relative to the row whose SN is in the clicked
            // image's Tag and advances the SN counter.
            sysFun.InsertRow(grd, mcolGoodsChose, (sender as Image).Tag.ToString(), ref mintSN, 3, 
                "txtQty", txtTotalRows, "1");
        }

        private void txtGoodsName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Text changes during first loading or in an unfocused name box, such as those
                // from binding, do not start a goods search.
                if (mblnIsFirstTimeLoading == true)
                {
                    return;
                }

                if (mblnFoucusGoodsName == false)
                {
                    return;
                }
                mtxtCurGoodsName = sender as TextBox;

                string strSN = (sender as TextBox).Tag.ToString();

                int intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strSN);

                // The search popup, its list and paging texts are driven by GridClass for the row
                // found through the box's SN.
                GridClass.SearchTextBox_TextChanged(sender as TextBox, grd, intIndex,
                    popSearchGoods, lsvSearchGoods, spResult,
                    txtCurPage, txtTotalPage, txtTotalRecords, true);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // While the goods popup or one of the checked drop-downs is open, the page is not
            // scrolled by the wheel.
            if (popSearchGoods.IsOpen == false && IsDropDownOpen() == false)
            {
                sysFun.ScrollViewerPreviewMouseWheel(sender, e);
            }
        }

        private bool IsDropDownOpen()
        {
            bool blnIsOpen = false;

            try
            {
                // Only cboReceivedFrom and the hour, minute and second combos are checked here.
                if (cboReceivedFrom.IsDropDownOpen == true)
                {
                    return true;
                }

                if (cboHour.IsDropDownOpen == true)
                {
                    return true;
                }

                if (cboMinute.IsDropDownOpen == true)
                {
                    return true;
                }

                if (cboSecond.IsDropDownOpen == true)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnIsOpen;
        }

        private void txtGoodsName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key handling in a goods-name box, including moving into the popup list, is delegated
            // to GridClass for the row found by the box's SN.
            int intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose
                , (sender as TextBox).Tag.ToString());

            GridClass.HandletxtGoodsNamePreviewDown(sender, e, grd, intIndex,
                popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords, true);
        }

        private void txtGoodsName_GotFocus(object sender, RoutedEventArgs e)
        {
            // Records which name box and which row SN a later popup pick applies to.
            mblnFoucusGoodsName = true;
            mtxtCurGoodsName = sender as TextBox;

            if ((sender as TextBox).Tag != null)
            {
                mintSNPopup = int.Parse((sender as TextBox).Tag.ToString());
            }
            else
            {
                mintSNPopup = -1;
            }
            GridClass.SelectAllText(sender, e);
        }

        private void txtGoodsName_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFoucusGoodsName = false;
        }

        private async Task HandleConfirmGoodsPopup()
        {
            // Applies the goods picked in the popup to the row of the focused name box. Picking
            // the goods the row already holds only closes the popup and restores the name text
            // when the box is empty or already shows it. Otherwise AddToCart replaces or fills the
            // row, and a filled last row gets a new empty row below with focus moved to the
            // quantity box.
            bool blnReplaceOldData = false;

            try
            {
                if (mstrGoodsIDOnListView != null)
                {
                    string strSN = mtxtCurGoodsName.Tag.ToString();
                    int intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strSN);

                    // int.Parse on both ids compares them numerically, so differently formatted
                    // strings for the same number still count as the same goods.
                    blnReplaceOldData = mcolGoodsChose[intIndex].GoodsID != null;
                    if (blnReplaceOldData &&
                        int.Parse(mstrGoodsIDOnListView) == int.Parse(mcolGoodsChose[intIndex].GoodsID))
                    {
                        popSearchGoods.IsOpen = false;
                        if (mtxtCurGoodsName.Text.Trim().Length <= 0 ||
                            mcolGoodsChose[intIndex].GoodsName.Equals(mtxtCurGoodsName.Text.Trim()))
                        {
                            mtxtCurGoodsName.Text = mcolGoodsChose[intIndex].GoodsName;
                        }
                        mtxtCurGoodsName.Focus();
                        return;
                    }


                    if ((await AddToCart(mstrGoodsIDOnListView, true, 1, false,
                                    (int)gVar.YesNo.Yes, true, mintSNPopup)) == true)
                    {
                        if (blnReplaceOldData == false &&
                            mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null)
                        {
                            // Finds the row whose SN equals the counter before the new empty row
                            // advances it, and later moves focus to that row's quantity box.
                            intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSN.ToString());

                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 3, txtTotalRows, 1);
                            sysFun.FocusTextBoxOnGrid(grd, intIndex, "txtQty");
                        }
                        else
                        {
                            mtxtCurGoodsName.Focus();
                        }

                        sysFun.UpdateAllRowNo(mcolGoodsChose);

                        lsvSearchGoods.ItemsSource = null;
                        popSearchGoods.IsOpen = false;

                    }
                    else
                    {
                        // A refused pick, such as a disallowed duplicate, leaves the popup open
                        // and scrolls its list back to the first row.
                        popSearchGoods.IsOpen = true;
                        GridClass.ListViewScrollIntoRow(lsvSearchGoods, 0, true);

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void lsv_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // GridClass handles keys in the popup list with the name box currently in focus.
            GridClass.ListViewPreviewKeyDown(lsvSearchGoods, popSearchGoods, mtxtCurGoodsName, e);
        }

        /// <summary>
        /// 用于 鼠标双击选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void lsv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            await HandleConfirmGoodsPopup();
        }

        /// <summary>
        /// 用于 回车选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void lsv_KeyDown(object sender, KeyEventArgs e)
        {
            //如果按下回车
            if (e.Key == Key.Enter)
            {
                await HandleConfirmGoodsPopup();
            }
        }

        private void lsv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Remembers the goods id of the highlighted list item for HandleConfirmGoodsPopup; it
            // is not applied until Enter or a double click.
            mstrGoodsIDOnListView = GridClass.lsv_SelectionChanged(sender);
        }

        private void imgPrevPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pages the popup results using the current name text; 2 is passed from the
            // previous-page image and 3 from the next-page image.
            GridClass.ListViewPaging(2, sender, lsvSearchGoods,
                txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }

        private void imgNextPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ListViewPaging(3, sender, lsvSearchGoods,
                txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }

        private void grd_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            try
            {
                // Grid keys go to GridClass only while the goods popup is closed, leaving keys to
                // the popup when it is open.
                if (popSearchGoods.IsOpen == false)
                {
                    GridClass.HandleGridPreviewKeyDown(sender, e);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtVoucherNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the voucher number copies it and shows the small tooltip, which the
            // mouse-leave handlers close.
            sysFun.CopyAndShowTooltip((sender as TextBlock).Text);
        }

        private void txtVoucherNo_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Marks the Save button, so after a successful add the form switches to edit mode on
            // the new voucher.
            await Save(sender, e,true,true,false,true);
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        private void dateExpiration_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // A changed expiration date in a grid row is written into the matching item of the
            // bound list.
            sysFun.UpdateDisplayedExpirationToColGoodsChose(sender as DatePicker, mcolGoodsChose);
        }

        private void txtBatchNo_KeyDown(object sender, KeyEventArgs e)
        {
            // With GS1 enabled, Enter in a batch box parses the scanned text; a successful parse
            // updates batch number and expiration for the row whose SN is in the box's Tag.
            if (e.Key == Key.Enter && gVar.SysPara.enabledGs1DatabarExpandedComposite == true)
            {
                string strBarcode = (sender as TextBox).Text.Trim();
                if (strBarcode.Length <= 0)
                {
                    return;
                }
                GS1Class oGS1 = sysFun.ParseGS1(strBarcode);
                if (oGS1 == null)
                {
                    return;
                }
                
                sysFun.UpdateBatchNoAndExpiration(mcolGoodsChose, oGS1, (sender as TextBox).Tag.ToString());
            }
        }

        private void cboReceivedFrom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The employee combo's items are DataRowView, and the department combo follows the
            // dept_id of the chosen employee.
            DataRowView selectedItem = (sender as ComboBox).SelectedItem as DataRowView;
            if (selectedItem != null)
            {
                cboDept.SelectedValue = selectedItem["dept_id"];
            }
        }

        private void btnHidePopup_Click(object sender, RoutedEventArgs e)
        {
            popSearchGoods.IsOpen = false;
        }

        private void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shows the goods picture through GridClass, which also receives the popup, list and
            // paging controls.
            GridClass.ShowPic(sender as Image, popSearchGoods, lsvSearchGoods,
                mtxtCurGoodsName.Text, txtCurPage, txtTotalPage, txtTotalRecords);
        }
        #endregion
    }
}
