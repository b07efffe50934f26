/*
 * Runs the internal goods-issue voucher screen. It is a WPF user control where the user builds a
 * list of goods rows and sets their quantities, units, warehouses and batch numbers. On save it
 * writes the voucher header to internal_stockout and one negative stock movement per row to
 * stock_io, all in one MySQL transaction. InitAsync records the operation type and id, then
 * LoadDataAsync fills the controls; in edit or view mode it also loads the header and rows into
 * mcolGoodsChose, the collection bound to the grid. Grid handlers find their row by matching a
 * control's Tag against each row's SN, change that row, and let UpdateTotalQty recompute the
 * totals. Inventory and unit cost are re-read through dispatcher callbacks guarded by running
 * flags, and Save, HandlePrint and the unit switch return early while the inventory flag is set.
 */
using seltalor.GoodsFolder;
using seltalor.Settings;
using seltalor.Util;
using MaterialDesignThemes.Wpf;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace seltalor.Inventory
{
    //內部領料
    /// <summary>
    /// InternalGoodsIssue.xaml 的交互邏輯
    /// </summary>
    public partial class InternalGoodsIssue : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Column positions in grd.Columns, used to show or hide grid columns; a column added or
        /// moved in the XAML shifts these positions and must be matched here.
        /// </summary>
        private const int INDEX_MODEL = 4;
        private const int INDEX_SPEC = 5;
        private readonly static int INDEX_UNIT_COST = 7;
        private readonly static int INDEX_AMOUNT = 8;
        private readonly static int INDEX_INVENTORY = 10;
        private readonly static int INDEX_BATCH_NO = 11;
        private readonly static int INDEX_EXPIRATION_DATE = 12;
        private readonly static int INDEX_BATCH_NO_INVENTORY = 13;
        /// <summary>
        /// Also passed to sysFun.InitGridUdf, used as the voucher type id when numbering and
        /// costing the document, and written as voucher_type_id into every stock_io row.
        /// </summary>
        readonly static int INDEX_UDF1 = 15;
        private readonly static int INDEX_BARCODE = 20;
        /// <summary>
        /// The rows bound to the grid through grd.ItemsSource; the instance is only cleared and
        /// refilled, never replaced, so the binding set in InitCtrls stays valid. Rows with a null
        /// GoodsID are blank placeholder rows and are skipped by totals, saving and hashing.
        /// </summary>
        ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// In edit mode, rows removed from the grid that had goods; SaveStockDetail deletes their
        /// stock_io records by DetailID, and Save clears the list after a successful commit.
        /// </summary>
        ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Copy of the rows as loaded or last saved; HandlePrint prints it when the user declines
        /// to save edits, and CostClass.UpdateFlagWhenSave receives it alongside the current rows.
        /// </summary>
        ObservableCollection<GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<GoodsChoseClass>();

        /// <summary>
        /// Set by AddToCart so that SelectGoods recomputes totals once after its modal dialog
        /// closes, rather than after every item the dialog adds.
        /// </summary>
        bool mblnNeedToRefreshTotalQTY = false;

        /// <summary>
        /// Stays -1 until InitAsync sets gVar.ENUM_OP_TYPE.OP_TYPE_ADD, OP_TYPE_EDIT or OP_TYPE_QUERY.
        /// </summary>
        int mintOpType = -1;
        /// <summary>
        /// True only while a quantity box has focus, so txtQty_TextChanged reacts to typing and not
        /// to text set by code or binding.
        /// </summary>
        bool mblnFocusQty = false;
        /// <summary>
        /// True only while a grid warehouse combo has focus, so cboWarehouseGrd_SelectionChanged
        /// ignores selection changes made by loading or by the synchronisation loop.
        /// </summary>
        bool mblnFocuscboWarehouse = false;
        /// <summary>
        /// Re-entry guard for txtQty_TextChanged: UpdateQty writes QTY into other rows, which fires
        /// their TextChanged while the focus flag is still true.
        /// </summary>
        bool mblnIsChangingQty = false;
        /// <summary>
        /// Running serial number handed to and returned by the sysFun row helpers; each row's SN is
        /// put in the Tag of that row's controls, which is how handlers find the row.
        /// </summary>
        int mintSN = 0;
        string mstrID = null;

        /// <summary>
        /// Both flag strings are MD5 hashes from GetFlagForNeedSave; NeedSave compares them to
        /// decide whether the edited voucher differs from what was loaded or last saved.
        /// </summary>
        string mstrOldFlagSave = null; //刚开单时的所有栏位的值，用以判断是否需要存档
        string mstrNewFlagSave = null; //存档前的所有栏位的值，用以判断是否需要存档
        /// <summary>
        /// Full voucher date and time as stored before editing, passed to
        /// CostClass.UpdateFlagWhenSave and reset to the saved value after each successful edit
        /// save.
        /// </summary>
        string mstrOldDateTime = null;

        /// <summary>
        /// While true, the Checked, warehouse and name-search handlers ignore changes made by
        /// loading. Set by InitAsync and cleared on Loaded, or at its end once the control is shown.
        /// </summary>
        bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// Set when an inventory re-read is queued and cleared by the dispatcher callback after
        /// ReadAllInventoryForChoseGoods finishes; while true, saving, printing, unit switching and
        /// warehouse changes return early.
        /// </summary>
        bool mblnIsThreadRunningReadInventory = false;

        /// <summary>
        /// The running flag stops a second cost read from being queued; the end flag is polled row
        /// by row in HandleCalCost so an unload or an unchecked cost box stops the loop.
        /// </summary>
        private bool mblnIsThreadRunningReadCost = false;
        private bool mblnNeedEndThreadReadCost = false;

        /// <summary>
        /// Set for the duration of imgSwitchUnit_MouseLeftButtonDown so the warehouse handler
        /// ignores grid changes made while a row switches unit.
        /// </summary>
        bool mblnIsSwitchingUnit = false;


        /// <summary>
        /// State of the goods-name search popup: which name box is active and which goods id is
        /// selected in the result list; HandleConfirmGoodsPopup reads both.
        /// </summary>
        bool mblnFoucusGoodsName = false;
        TextBox mtxtCurGoodsName;
        string mstrGoodsIDOnListView;

        /// <summary>
        /// Parsed from the focused name box's Tag in txtGoodsName_GotFocus; AddToCart uses it to
        /// find the row a popup choice replaces.
        /// </summary>
        int mintSNPopup = -1; //當添加物品時，如果是在彈出式窗口裡面添加物品，則須要指定替換掉那一行的物品

        public InternalGoodsIssue()
        {
            InitializeComponent();
        }

        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Leaves the wheel event unhandled so it keeps bubbling to scrMain, whose handler does
            // the scrolling.
            e.Handled = false;
        }
        /// <summary>
        /// Entry point that the hosting window and ChangeFromAddToEdit call; the wait cursor covers
        /// the whole load and is restored even when loading throws.
        /// </summary>
        public async Task InitAsync(int intOpType, string strId)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                mintOpType = intOpType;
                mstrID = strId;
                mblnIsFirstTimeLoading = true;
                // mblnIsFirstTimeLoading is set just before, so checkbox, warehouse and search
                // handlers fired by the controls being filled are ignored.
                await LoadDataAsync();
                // Loaded does not fire again when ChangeFromAddToEdit reloads the shown control.
                if (IsLoaded) mblnIsFirstTimeLoading = false;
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
        public string GetID()
        {
            return mstrID;
        }
        public int GetOPType()
        {
            return mintOpType;
        }
        /// <summary>
        /// Order matters: InitCtrls clears the rows and loads the cost checkbox before
        /// SetVisibleForCost reads it, and the employee list must exist before LoadBaseInfo selects
        /// the handler. Exceptions are shown and swallowed, so InitAsync cannot tell a failed load
        /// from a good one.
        /// </summary>
        public async Task LoadDataAsync()
        {
            try
            {
                await InitCtrls();
                SetVisibleForCost();
                sysFun.InitGridUdf(grd, INDEX_UDF1);
                // At this point the rows have just been cleared, so the batch columns are hidden;
                // they are evaluated again after the rows are loaded.
                SetVisibleBatchNo();
                sysFun.SetSaveButtonContent(btnSaveAndNew, mintOpType);
                await EmployeeClass.cboLoadEmployee(cboHandledBy, MsgId.GoodsRequisition, "EMPLOYEE", mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD, true, false, false, false, false, false);
                if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    dateVoucher.SelectedDate = DateTime.Now;
                    // Setting the checkbox here fires chkShowInventory_Checked, which returns at
                    // once because the first-load flag is still true.
                    chkShowInventory.IsChecked = true;
                    // A new voucher starts with one blank placeholder row for typing a goods name.
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 3, txtTotalRows, 1);

                }
                else if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_EDIT || mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                {
                    // Edit and view start with the inventory column off; in edit mode the user can
                    // turn it on, which queues a full inventory read.
                    chkShowInventory.IsChecked = false;
                    await LoadBaseInfo(mstrID);
                    await sysFun.LoadDocDetailsFromDB(MsgId.GoodsRequisition, mintOpType, mstrID, gVar.PrimaryCurrency, mcolGoodsChose, mcolGoodsRemove, false);
                    // Snapshot taken right after loading so printing the unsaved state and cost
                    // flagging can compare against the database rows.
                    mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);
                    // Continues numbering after the loaded rows, so rows added later get SNs that
                    // do not clash with loaded ones, assuming the loader numbers from 1 to Count.
                    mintSN = mcolGoodsChose.Count;
                    UpdateTotalQty();
                    if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                    {
                        // Baseline hash for NeedSave; taken after UpdateTotalQty because the total
                        // quantity text is part of the hash.
                        mstrOldFlagSave = GetFlagForNeedSave();
                    }
                }
                SetCtrlsVisible(mintOpType);
                // Second call, now that rows exist, so the batch columns appear when any loaded
                // row's goods use batch numbers.
                SetVisibleBatchNo();
                Permission(mintOpType);
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
            {
                mblnIsFirstTimeLoading = false;
            }
        }

        /// <summary>
        /// Copies the batch number typed in the shared box into every batch-enabled row when
        /// synchronisation is on and the feature is enabled. Blank text returns early, so clearing
        /// the box does not wipe the rows' batch numbers.
        /// </summary>
        private void txtBatchNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if ((sender as TextBox).Text.Trim().Length <= 0)
                {
                    return;
                }
                int i;
                String strBatchNo = (sender as TextBox).Text.Trim();
                if (gVar.SysPara.EnabledBatchNo)
                {
                    if ((bool)chkSynBatchNo.IsChecked)
                    {
                        for (i = 0; i < mcolGoodsChose.Count; i++)
                        {
                            if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].EnabledBatchNo)
                            {
                                mcolGoodsChose[i].BatchNo = strBatchNo;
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
        /// Opens the batch picker for the row whose SN equals the image's Tag; no window opens when
        /// no row with goods has that SN.
        /// </summary>
        private async void imgSelectBatchNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int i;
            int intRowIndex = -1;
            try
            {
                String strTag = (sender as System.Windows.Controls.Image).Tag.ToString();
                if (strTag == null || strTag.Length <= 0)
                {
                    return;
                }
                Mouse.OverrideCursor = Cursors.Wait;
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].SN.Equals(strTag))
                    {
                        intRowIndex = i;
                        break;
                    }
                }
                if (intRowIndex >= 0)
                {
                    SelectBatchNoWindow oWindow = new SelectBatchNoWindow();
                    // The owner is the main window, so the dialog is centred over it and stays in
                    // front while modal.
                    oWindow.Owner = System.Windows.Window.GetWindow(this) as MainWindow;
                    // Receives this control, the row index and the row itself, so the picker can
                    // work with the same row object the grid shows.
                    await oWindow.InitAsync(this, MsgId.GoodsRequisition, intRowIndex, mcolGoodsChose[intRowIndex]);
                    oWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// True when the user has add, edit or admin rights and the voucher is not view-only; a
        /// view-only voucher stays read-only even for administrators.
        /// </summary>
        private bool CanAddEdit(int intOpType)
        {
            //是否可以新增或修改
            if (gVar.gUser.InternalStockOutAdd == gVar.YesNo.Yes || gVar.gUser.InternalStockOutEdit == gVar.YesNo.Yes || gVar.gUser.IsAdmin == gVar.YesNo.Yes)
            {
                if (intOpType != gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies rights to the form: header fields are enabled only when add or edit is allowed.
        /// Save-and-new is collapsed but Save is hidden, so Save's space stays in the layout when
        /// the user cannot edit.
        /// </summary>
        private void Permission(int intOpType)
        {
            try
            {
                bool blnCanAddEdit = CanAddEdit(intOpType);
                cboHandledBy.IsEnabled = blnCanAddEdit;
                dateVoucher.IsEnabled = blnCanAddEdit;
                txtDesc.IsEnabled = blnCanAddEdit;

                btnSaveAndNew.Visibility = System.Windows.Visibility.Collapsed;
                btnSave.Visibility = System.Windows.Visibility.Hidden;
                if (blnCanAddEdit)
                {
                    btnSave.Visibility = System.Windows.Visibility.Visible;
                    // Save-and-new is offered only for new vouchers, since it clears the form for
                    // another one.
                    if (intOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                    {
                        btnSaveAndNew.Visibility = System.Windows.Visibility.Visible;
                    }
                    txtKeywords.Visibility = System.Windows.Visibility.Visible;
                    // The hint text for the keyword box depends on whether barcode scanning is
                    // enabled.
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10088")); //請輸入商品代號，名稱拼音...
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
                    txtKeywords.Visibility = System.Windows.Visibility.Hidden;
                    btnSelectGoods.Visibility = Visibility.Hidden;
                    chkSynWarehouse.Visibility = Visibility.Hidden;
                    chkSynQTY.Visibility = Visibility.Hidden;
                }
                // Preview, print, export and printer settings follow the print right alone,
                // independent of whether the voucher can be edited.
                if (gVar.gUser.InternalStockOutPrint == gVar.YesNo.Yes || gVar.gUser.IsAdmin == gVar.YesNo.Yes)
                {
                    btnPreview.Visibility = System.Windows.Visibility.Visible;
                    btnPrint.Visibility = System.Windows.Visibility.Visible;
                    btnExport.Visibility = System.Windows.Visibility.Visible;
                    btnPrinterSettings.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnPreview.Visibility = System.Windows.Visibility.Collapsed;
                    btnPrint.Visibility = System.Windows.Visibility.Collapsed;
                    btnExport.Visibility = System.Windows.Visibility.Collapsed;
                    btnPrinterSettings.Visibility = System.Windows.Visibility.Collapsed;
                }
                SetVisibleInventory();
                // The New button needs the add right or admin, and never shows on a view-only
                // voucher.
                if (gVar.gUser.InternalStockOutAdd == gVar.YesNo.Yes || gVar.gUser.IsAdmin == gVar.YesNo.Yes)
                {
                    if (intOpType != gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                    {
                        btnNew.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        btnNew.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    btnNew.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets the list and the controls that do not depend on the operation type; it runs at
        /// the start of each load, including the reload after a new voucher is saved.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {
                GridClass.SetListViewVisible(lsvSearchGoods);


                // Resets the serial counter together with clearing the rows, so the next rows
                // added are numbered from the start again.
                mintSN = 0;
                txtDesc.MaxLength = 1000;
                mcolGoodsChose.Clear();
                progressBar.Visibility = Visibility.Hidden;
                gFun.cboLoadTime(cboHour, cboMinute, cboSecond, false);
                await sysFun.cboLoadDept(cboDept); //讀取部門
                if (gVar.SysPara.EnabledBarcode)
                {
                    txtKeywords.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = System.Windows.Visibility.Hidden;
                }
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1, INDEX_MODEL, INDEX_SPEC);
                // The cost checkbox comes from the per-user ini value SHOW_COST only when the user
                // may see costs; for other users it stays unchecked, which keeps cost columns
                // hidden. A non-numeric ini value makes int.Parse throw, and the catch below shows
                // the message.
                chkShowCost.IsChecked = false;
                if (gVar.gUser.CanViewCost())
                {
                    if (int.Parse(sysFun.ReadIniByMsgIDAndUser(MsgId.GoodsRequisition, "SHOW_COST", "0")) == gVar.YesNo.Yes)
                    {
                        // The list has just been cleared, so chkShowCost_Checked returns at once
                        // and neither reads costs nor rewrites the ini value.
                        chkShowCost.IsChecked = true;
                    }
                    else
                    {
                        chkShowCost.IsChecked = false;
                    }
                }

                dateVoucher.SelectedDate = DateTime.Now;
                // Binds the grid to the shared collection; later changes to mcolGoodsChose show up
                // in the grid without rebinding.
                grd.ItemsSource = mcolGoodsChose;
                txtCodeAndSymbolTotalAmount.Text = gVar.PrimaryCurrency.CurrencySymbol;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hides the unit cost, amount and total amount first, then shows them only when the user
        /// may view costs and the cost box is checked, so every other case ends hidden.
        /// </summary>
        private void SetVisibleForCost()
        {
            grd.Columns[INDEX_UNIT_COST].Visibility = System.Windows.Visibility.Collapsed;
            grd.Columns[INDEX_AMOUNT].Visibility = System.Windows.Visibility.Collapsed;
            spTotalAmount.Visibility = System.Windows.Visibility.Collapsed;
            if (gVar.gUser.ViewCost == gVar.YesNo.Yes || gVar.gUser.IsAdmin == gVar.YesNo.Yes)
            {
                if ((bool)chkShowCost.IsChecked)
                {
                    chkShowCost.Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[INDEX_UNIT_COST].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[INDEX_AMOUNT].Visibility = System.Windows.Visibility.Visible;
                    spTotalAmount.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Fills the header from the internal_stockout row with the given row_id. The reader and
        /// connection are disposed before the handler and department combos are set; if no row
        /// matches, those combos get null values.
        /// </summary>
        private async Task LoadBaseInfo(String strId)
        {
            String strHandledBy = null;
            String strDeptID = null;
            string sql;
            try
            {
                // voucher_date_short is the date part used for the date picker; the full
                // voucher_date still supplies the hour, minute and second combos.
                sql = "select *,date(voucher_date) as voucher_date_short from internal_stockout  where row_id=@row_id";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@row_id", strId);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                txtVoucherNo.Text = dr["voucher_no"].ToString();
                                strHandledBy = dr["handled_by"].ToString();
                                strDeptID = dr["dept_id"].ToString();
                                dateVoucher.SelectedDate = Convert.ToDateTime(dr["voucher_date_short"]);
                                DateTime tempDate = Convert.ToDateTime(dr["voucher_date"]);
                                gFun.ShowTime(cboHour, cboMinute, cboSecond, tempDate);
                                // Kept as the pre-edit timestamp that Save passes to
                                // CostClass.UpdateFlagWhenSave.
                                mstrOldDateTime = gFun.FormatDateTime(tempDate);
                                txtDesc.Text = dr["description"].ToString();
                                // Totals shown from the stored header until UpdateTotalQty
                                // recomputes them from the rows.
                                txtTotalQty.Text = gFun.Thousands(decimal.Parse(dr["total_qty"].ToString()), gVar.SysPara.QtyDP);
                                txtTotalAmount.Text = gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), gVar.SysPara.AmountDP);
                            }
                        }
                    }
                }
                cboHandledBy.SelectedValue = strHandledBy;
                cboDept.SelectedValue = strDeptID;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Counts rows through sysFun.GetTotalRows, the same count shown in txtTotalRows.
        /// </summary>
        public int GetTotalSelectedGoods()
        {
            return sysFun.GetTotalRows(mcolGoodsChose);
        }
        /// <summary>
        /// Adds goods by id, or merges with an existing row. When the goods are already listed and
        /// duplicates are allowed, the user is asked unless blnShowMsgIfExist is false; No returns
        /// false. When duplicates are not allowed, a popup choice is refused, while a scan or
        /// dialog choice adds decQtyToAdd to the existing row and returns true without a database
        /// read.
        /// </summary>
        public async Task<bool> AddToCart(String strGoodsID, bool blnCheckIfAlreadyAdded = true, decimal decQtyToAdd = 1, bool blnSpecifyUnit = false, int intIsUsingSU = gVar.YesNo.Yes, bool blnIsFromPopup = false, int intSNPopup = -1, bool blnShowMsgIfExist = true, GS1Class oGS1 = null)
        {
            bool success = false;
            int i;
            int intIndexOfGoodsToBeReplace = -1;
            try
            {
                if (blnCheckIfAlreadyAdded)
                {
                    for (i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                        {
                            // Breaking out here falls through to adding a separate row for the
                            // same goods.
                            if (gVar.SysPara.AllowSameItemOnList)
                            {
                                if (!blnShowMsgIfExist || MessageBox.Show(gFun.ReadTextFromLanguage("30212") + "\n" + gFun.ReadTextFromLanguage("30213") + mcolGoodsChose[i].GoodsCode + "\n" + gFun.ReadTextFromLanguage("10072") + mcolGoodsChose[i].GoodsName, gFun.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.No)
                                {
                                    break;
                                }
                                else return false;
                            }
                            else
                            {
                                if (blnIsFromPopup)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("11628"));//该商品己在明细表中了
                                    return false;
                                }
                                else
                                {
                                    if (mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Length > 0)
                                    {
                                        // Example: existing QTY "2", decQtyToAdd 1, UnitPrice "5"
                                        // gives QTY "3" and Amount 15 rounded to AmountDP places.
                                        // A row with blank QTY is left unchanged but still reports
                                        // true.
                                        decimal oldQty = decimal.Parse(mcolGoodsChose[i].QTY) + decQtyToAdd;
                                        mcolGoodsChose[i].QTY = oldQty.ToString();
                                        if (mcolGoodsChose[i].UnitPrice != null)
                                        {
                                            mcolGoodsChose[i].Amount = gFun.MyRound(oldQty * decimal.Parse(mcolGoodsChose[i].UnitPrice), gVar.SysPara.AmountDP).ToString();
                                        }
                                        UpdateTotalQty();
                                    }

                                    return true;
                                }
                            }
                        }
                    }
                }

                // A popup choice replaces the row whose SN was recorded when its name box got
                // focus; otherwise the index stays -1 and the helper is given -1 as the row to
                // replace.
                if (blnIsFromPopup && mintSNPopup >= 0)
                {
                    intIndexOfGoodsToBeReplace = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSNPopup.ToString());
                }
                (success, mintSN) = await sysFun.AddItemToListFromDB(MsgId.GoodsRequisition, mcolGoodsChose, strGoodsID, mintSN, null,
                    gVar.PrimaryCurrency, grd, null, (bool)chkShowInventory.IsChecked, false, blnIsFromPopup, intIndexOfGoodsToBeReplace, decQtyToAdd, blnSpecifyUnit, intIsUsingSU, oGS1);
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                // Row numbers are renumbered after every add, because a replaced or inserted row
                // shifts the positions of the rows after it.
                sysFun.UpdateAllRowNo(mcolGoodsChose);
                UpdateTotalQty();
                SetVisibleBatchNo();
                if ((bool)chkShowCost.IsChecked)
                {
                    // With costs shown, a cost read for all rows is queued with reread true, since
                    // the new row has no unit cost yet.
                    BeginThreadDelegateReadCost(true);
                }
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
        /// Returns the average unit cost as text, or null after showing an error. For a new voucher
        /// the picked date is formatted directly; for an edited one the hour, minute and second
        /// combos are applied to it, matching the timestamp Save writes.
        /// </summary>
        private string GetUnitCost(GoodsChoseClass oGoods)
        {
            string strUnitCost = null;
            try
            {
                DateTime oVoucherDate = dateVoucher.SelectedDate.Value;
                string strVoucherDate;
                if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    strVoucherDate = gFun.FormatDateTime(oVoucherDate);
                }
                else
                {
                    strVoucherDate = sysFun.AddSpecifyTimeToDate(oVoucherDate, cboHour, cboMinute, cboSecond);
                }

                int intRowIDOfSODetail;
                // Rows without a sales-order detail id are passed as -1.
                if (oGoods.RowIDOfSODetail == null) intRowIDOfSODetail = -1;
                else intRowIDOfSODetail = int.Parse(oGoods.RowIDOfSODetail);
                // The cost is computed for the row's current unit, so switching between small and
                // big unit changes the result by the conversion rate.
                strUnitCost = CostClass.GetAvgUnitCost(oGoods.GoodsID, strVoucherDate, intRowIDOfSODetail, oGoods.UsingSmallUnit, oGoods.UnitConversionRate).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strUnitCost;
        }

        /// <summary>
        /// When a row's batch box loses focus, its text is resolved to a batch id for that goods.
        /// Blank text clears the row's batch id, number and batch inventory; batch inventory is
        /// read only when batch numbers are enabled and an id was found.
        /// </summary>
        private async void txtBatchNo_LostFocus(object sender, RoutedEventArgs e)
        {
            int i = 0;
            String strTag = null;
            String strBatchNo = "";
            try
            {
                strTag = (sender as TextBox).Tag.ToString();
                if (strTag == null) return;
                String oTag = strTag;
                strBatchNo = (sender as TextBox).Text.Trim().ToString();
                i = 0;
                while (i < mcolGoodsChose.Count)
                {
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].SN.Equals(oTag))
                    {
                        if (strBatchNo.Length <= 0)
                        {
                            mcolGoodsChose[i].BatchID = null;
                            mcolGoodsChose[i].BatchNo = null;
                            mcolGoodsChose[i].BatchNoInventory = null;
                            return;
                        }
                        // Called without a transaction; Save resolves the batch again inside its
                        // own transaction when writing the rows.
                        string strBatchID = await sysFun.GetOrCreateBatchId(null, mcolGoodsChose[i].GoodsID, strBatchNo, false, null, "");
                        mcolGoodsChose[i].BatchID = strBatchID;
                        mcolGoodsChose[i].BatchNo = strBatchNo;
                        if (!gVar.SysPara.EnabledBatchNo || strBatchID == null || strBatchID.Length <= 0)
                        {
                            mcolGoodsChose[i].BatchNoInventory = null;
                        }
                        else
                        {
                            mcolGoodsChose[i].BatchNoInventory = await InventoryClass.ReadInventory(mcolGoodsChose[i].GoodsID, mcolGoodsChose[i].WarehouseID, mcolGoodsChose[i].UsingSmallUnit, strBatchID: mcolGoodsChose[i].BatchID);
                        }
                        return;
                    }
                    i++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hands the chosen batches in dataTable to sysFun.HandleSelectBatchNo for the row at
        /// intIndex. When two or more were checked, totals, row numbers and scrolling are
        /// refreshed, since the list has more rows than before.
        /// </summary>
        public async Task<bool> AddBatchNo(int intIndex, int intTotalChecked, DataTable dataTable)
        {
            bool success = false;
            try
            {
                (success, mintSN) = await sysFun.HandleSelectBatchNo(mcolGoodsChose, intIndex, dataTable, mintSN);
                if (intTotalChecked >= 2)
                {
                    txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                    sysFun.UpdateAllRowNo(mcolGoodsChose);
                    sysFun.DatagridScrollIntoRow(grd, mcolGoodsChose.Count - 1);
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
        /// Starts with all batch columns and the sync checkbox collapsed and shows them only when
        /// batch numbers are enabled and at least one row's goods use them; the expiration column
        /// also needs its own setting, and batch inventory needs the inventory box checked.
        /// </summary>
        private void SetVisibleBatchNo()
        {
            int i;
            bool blnIsEnabledBatchNo = false;
            try
            {
                chkSynBatchNo.Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = System.Windows.Visibility.Collapsed;
                if (gVar.SysPara.EnabledBatchNo)
                {
                    for (i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].EnabledBatchNo)
                        {
                            blnIsEnabledBatchNo = true;
                            break;
                        }
                    }
                    if (blnIsEnabledBatchNo)
                    {
                        chkSynBatchNo.Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[INDEX_BATCH_NO].Visibility = System.Windows.Visibility.Visible;
                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            grd.Columns[INDEX_EXPIRATION_DATE].Visibility = System.Windows.Visibility.Visible;
                        }
                        if ((bool)chkShowInventory.IsChecked)
                        {
                            grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = System.Windows.Visibility.Visible;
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
        /// Saves with a success message and a wait cursor reset; because the save-and-new flag is
        /// true, a new voucher clears the form for the next one afterwards.
        /// </summary>
        private async void btnSaveAndNew_Click(object sender, RoutedEventArgs e)
        {
            await Save(sender, e, true, true, true, false);
        }

        /// <summary>
        /// Resets rows, totals and description for another new voucher; the voucher number panel is
        /// collapsed because a new voucher has no number until saved. The header, date and
        /// department are left as they are.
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
                txtTotalQty.Text = "0";
                txtTotalRows.Text = "0";
                txtDesc.Text = "";
                spVoucherNo.Visibility = System.Windows.Visibility.Collapsed;
                mintSN = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Recomputes row count, total quantity and, when costs are shown, total amount from rows
        /// with goods. Blank or non-numeric quantities are skipped. Example: quantities "2" and
        /// "3.5" give 5.5, formatted with QtyDP places and thousands separators.
        /// </summary>
        private void UpdateTotalQty()
        {
            int i;
            decimal decTotalQty;
            decimal decTotalAmount;
            decTotalQty = 0;
            decTotalAmount = 0;
            try
            {
                //計算總數量
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        if (mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Trim().Length > 0 && gFun.IsDecimal(mcolGoodsChose[i].QTY))
                        {
                            decTotalQty += decimal.Parse(mcolGoodsChose[i].QTY);
                        }
                        if ((bool)chkShowCost.IsChecked)
                        {
                            if (mcolGoodsChose[i].Amount != null && mcolGoodsChose[i].Amount.Trim().Length > 0)
                            {
                                decTotalAmount += decimal.Parse(mcolGoodsChose[i].Amount);
                            }
                        }
                    }
                }
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP).ToString();
                // With costs hidden, txtTotalAmount keeps its previous text, which SaveVoucher
                // still writes as total_amount.
                if ((bool)chkShowCost.IsChecked)
                {
                    txtTotalAmount.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP).ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Responds only to a user choice in a grid warehouse combo: loading, an unfocused combo, a
        /// running inventory read or a unit switch all return early.
        /// </summary>
        private async void cboWarehouseGrd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            String strWarehouseID, strTag0;
            int i;
            bool blnSetAllSame = false;
            try
            {
                if (!mblnFocuscboWarehouse) return;
                if (mblnIsFirstTimeLoading) return;
                if ((sender as ComboBox).SelectedItem == null) return;
                if (mblnIsThreadRunningReadInventory) return;
                if (mblnIsSwitchingUnit) return;


                strWarehouseID = (((sender as ComboBox).SelectedItem) as WarehouseModel).WarehouseID;
                // The picked warehouse is saved as this user's default for new rows only when it
                // differs from the current default.
                int WarehouseIDBeforeChange = WarehouseUtil.GetDefaultWarehouseID(MsgId.GoodsRequisition, mcolGoodsChose);
                if (int.Parse(strWarehouseID) != WarehouseIDBeforeChange)
                {
                    sysFun.WriteIniByMsgIDAndUser(MsgId.GoodsRequisition, "DEF_WAREHOUSE_ID", strWarehouseID);
                }

                // The Tag's part before the first hyphen is the row's SN; a combo without a Tag
                // stops here after the default has already been written.
                if ((sender as ComboBox).Tag != null)
                {
                    String strTag = (sender as ComboBox).Tag.ToString();
                    strTag0 = gFun.SeparateStr(strTag, 0, '-');
                }
                else return;

                // With sync on, every other enabled row with goods takes the picked warehouse, and
                // one full inventory read is queued only if at least one row actually changed.
                if ((bool)chkSynWarehouse.IsChecked)
                {
                    for (i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].IsEnabled && !mcolGoodsChose[i].SN.Equals(strTag0))
                        {
                            if (strWarehouseID != mcolGoodsChose[i].WarehouseID)
                            {
                                if (!blnSetAllSame)
                                {
                                    blnSetAllSame = true;
                                }
                                mcolGoodsChose[i].WarehouseID = strWarehouseID;
                            }
                        }
                    }

                    if (!mblnIsThreadRunningReadInventory & blnSetAllSame)
                    {
                        BeginThreadDelegateReadInventory();
                    }
                }
                else if ((bool)chkShowInventory.IsChecked)
                {
                    if (!mblnIsThreadRunningReadInventory)
                    {
                        for (i = 0; i < mcolGoodsChose.Count; i++)
                        {
                            if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].SN.Equals(strTag0))
                            {
                                await InventoryClass.ReadInventoryForChoseGoods(mcolGoodsChose[i], true);
                                return;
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
        /// Opens the modal goods selector, seeded with the keywords, the current row count and the
        /// last row's warehouse as default. The selector adds goods through this control, so totals
        /// are refreshed here once after it closes.
        /// </summary>
        private async void SelectGoods(String strKeywords = null)
        {
            String strWarehouseID = null;
            try
            {
                if (mcolGoodsChose.Count > 0)
                {
                    strWarehouseID = mcolGoodsChose[mcolGoodsChose.Count - 1].WarehouseID;
                }
                int intTotalRows = 0;
                if (txtTotalRows.Text.Length > 0)
                {
                    intTotalRows = int.Parse(txtTotalRows.Text);
                }

                SelectGoodsWindow oWindow = new SelectGoodsWindow();
                oWindow.Owner = System.Windows.Window.GetWindow(this) as MainWindow;
                await oWindow.InitAsync(this, MsgId.GoodsRequisition, intTotalRows, strKeywords, strWarehouseID);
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
            SelectGoods(txtKeywords.Text.Trim());
        }
        /// <summary>
        /// Applies a new quantity. With sync on, every other enabled row with goods gets the same
        /// quantity and its amount recomputed; otherwise only the edited row's amount is
        /// recomputed. Example: UnitPrice "4" and QTY "2.5" give Amount 10 with AmountDP places.
        /// </summary>
        private void UpdateQty(String strSN, decimal decNewQTY)
        {
            int i;
            try
            {
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        if ((bool)chkSynQTY.IsChecked)
                        {
                            if (mcolGoodsChose[i].IsEnabled && !mcolGoodsChose[i].SN.Equals(strSN))
                            {
                                // Written in display format with QtyDP places, so it also feeds
                                // the hash and the later save parse.
                                mcolGoodsChose[i].QTY = gFun.Thousands(decNewQTY, gVar.SysPara.QtyDP);
                                if (mcolGoodsChose[i].UnitPrice != null)
                                {
                                    mcolGoodsChose[i].Amount = gFun.Thousands(decimal.Parse(mcolGoodsChose[i].UnitPrice) * decimal.Parse(mcolGoodsChose[i].QTY), gVar.SysPara.AmountDP);
                                }
                            }
                        }
                        else
                        {
                            if (mcolGoodsChose[i].IsEnabled && mcolGoodsChose[i].SN.Equals(strSN))
                            {
                                if (mcolGoodsChose[i].UnitPrice != null && mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Length > 0)
                                {
                                    mcolGoodsChose[i].Amount = gFun.Thousands(decimal.Parse(mcolGoodsChose[i].UnitPrice) * decimal.Parse(mcolGoodsChose[i].QTY), gVar.SysPara.AmountDP);
                                }
                                break;
                            }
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
        /// Handles typing in a quantity box. Blank or non-numeric text is ignored so partial input
        /// such as "-" does not throw, and the value is rounded to QtyDP places before being
        /// applied.
        /// </summary>
        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            String strValue, strTag;
            decimal decNewQTY;
            try
            {
                if (!mblnFocusQty) return;
                if (mblnIsChangingQty) return;

                TextBox txtBox = (sender as TextBox);
                strValue = txtBox.Text.Trim().ToString();
                if (strValue.Length <= 0) return;
                if (!gFun.IsDecimal(strValue)) return;
                // Raised before UpdateQty writes other rows' quantities, whose TextChanged events
                // would otherwise re-enter here; it is also cleared in the catch so one error does
                // not block later edits.
                mblnIsChangingQty = true;
                strTag = txtBox.Tag.ToString();

                decNewQTY = gFun.MyRound(decimal.Parse(strValue), gVar.SysPara.QtyDP);
                UpdateQty(strTag, decNewQTY);
                mblnIsChangingQty = false;
            }
            catch (Exception ex)
            {
                mblnIsChangingQty = false;
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Toggles a row between its small and big unit. The Tag holds "SN-GoodsID". The quantity
        /// number is kept as typed; only the unit, the cost for that unit and, when shown, the
        /// inventory in that unit change.
        /// </summary>
        private async void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int i = 0;
            string strTag = null;
            string strCheckGoodsID;
            string strCheckUnitID;
            string strCheckSmallUnitID;
            string strCheckSmallUnitName;
            string strCheckBigUnitID;
            string strCheckBigUnitName;
            string strVoucherDate;
            try
            {
                if (mblnIsThreadRunningReadInventory)
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                mblnIsSwitchingUnit = true;
                strTag = (sender as System.Windows.Controls.Image).Tag.ToString();
                string strSN = gFun.SeparateStr(strTag, 0, '-');
                string strGoodsID = gFun.SeparateStr(strTag, 1, '-');

                strVoucherDate = gFun.FormatDate((DateTime)dateVoucher.SelectedDate);
                i = 0;
                while (i < mcolGoodsChose.Count)
                {
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        strCheckGoodsID = mcolGoodsChose[i].GoodsID;
                        strCheckUnitID = mcolGoodsChose[i].UnitID;
                        strCheckSmallUnitID = mcolGoodsChose[i].SmallUnitID;
                        strCheckSmallUnitName = mcolGoodsChose[i].SmallUnitName;
                        strCheckBigUnitID = mcolGoodsChose[i].BigUnitID;
                        strCheckBigUnitName = mcolGoodsChose[i].BigUnitName;
                        // A row currently in its small unit switches to the big one; any other
                        // unit id switches to the small one.
                        if (strCheckUnitID.Equals(strCheckSmallUnitID))
                        {
                            mcolGoodsChose[i].UnitID = strCheckBigUnitID;
                            mcolGoodsChose[i].UnitName = strCheckBigUnitName;
                            mcolGoodsChose[i].UsingSmallUnit = false;
                        }
                        else
                        {
                            mcolGoodsChose[i].UnitID = strCheckSmallUnitID;
                            mcolGoodsChose[i].UnitName = strCheckSmallUnitName;
                            mcolGoodsChose[i].UsingSmallUnit = true;
                        }

                        if ((bool)chkShowCost.IsChecked)
                        {
                            mcolGoodsChose[i].UnitPrice = GetUnitCost(mcolGoodsChose[i]);
                            mcolGoodsChose[i].Amount = gFun.Thousands(decimal.Parse(mcolGoodsChose[i].UnitPrice) * decimal.Parse(mcolGoodsChose[i].QTY), gVar.SysPara.AmountDP);
                        }
                        UpdateTotalQty();
                        if ((bool)chkShowInventory.IsChecked)
                        {
                            mcolGoodsChose[i].Inventory = await InventoryClass.ReadInventory(strGoodsID, mcolGoodsChose[i].WarehouseID, mcolGoodsChose[i].UsingSmallUnit, strBatchID: mcolGoodsChose[i].BatchID);
                        }
                        break;
                    }
                    i++;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared in finally so a failed lookup does not leave the warehouse handler
                // blocked.
                mblnIsSwitchingUnit = false;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Deletes the row whose SN matches the Tag. The single blank placeholder cannot be
        /// removed, and when the last real row goes, a new placeholder is added so the grid is
        /// never empty.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int i;
            try
            {
                if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11618"));
                    return;
                }
                String strTag = gFun.SeparateStr((sender as System.Windows.Controls.Image).Tag.ToString(), 0, '-');
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].SN.Equals(strTag))
                    {
                        // Only edit mode remembers removed rows, because only rows already in the
                        // database have stock_io records to delete.
                        if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                        {
                            if (mcolGoodsChose[i].GoodsID != null)
                            {
                                mcolGoodsRemove.Add(mcolGoodsChose[i]);
                            }
                        }
                        mcolGoodsChose.RemoveAt(i);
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
        /// Returns the largest internal_stockout row_id created by the current user for the current
        /// owner; it is used as the id of the voucher just saved. Null is returned when the query
        /// fails.
        /// </summary>
        private async Task<string> GetDAfterAdd()
        {
            String strId = null;
            try
            {
                strId = await MySqlUtil.GetSingleValueAsync("select max(row_id) as max_id from internal_stockout  where owner_id=@owner_id and created_by=@created_by", null, null,
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@created_by", gVar.gUser.UserID));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strId;
        }



        /// <summary>
        /// Shows the voucher number and time pickers only for edit and view; a new voucher has no
        /// number yet and its time is taken from the system when saved.
        /// </summary>
        private void SetCtrlsVisible(int intOpType)
        {
            try
            {
                switch (intOpType)
                {
                    case gVar.ENUM_OP_TYPE.OP_TYPE_ADD:
                        spVoucherNo.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    case gVar.ENUM_OP_TYPE.OP_TYPE_EDIT:
                    case gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY:
                        spVoucherNo.Visibility = System.Windows.Visibility.Visible;
                        break;
                }
                if (intOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    spTime.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    spTime.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes the header row and returns the affected row count, or -1 on a missing id or an
        /// error; callers treat any value of zero or more as success. It runs inside the caller's
        /// transaction so a later failure rolls it back.
        /// </summary>
        private async Task<int> SaveVoucher(MySqlTransaction tran, string strHandledBy, string strVoucherDate, string strDesc, string strVoucherNo)
        {
            int intResult = -1;
            string strSql = null;
            string strDeptID = "-1";
            string strInputDepartment = null;
            try
            {

                // A typed department name that is not in the list is resolved through
                // sysFun.GetDeptID in the same transaction; an empty entry is stored as -1.
                if (cboDept.SelectedValue != null)
                {
                    strDeptID = cboDept.SelectedValue.ToString();
                }
                else
                {
                    strInputDepartment = cboDept.Text.Trim();
                    if (strInputDepartment.Length > 0)
                    {
                        strDeptID = await sysFun.GetDeptID(strInputDepartment, tran);
                    }
                    else
                    {
                        strDeptID = "-1";
                    }
                }
                if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    // Totals are taken from the displayed text boxes after StandardSQLNumber, so
                    // the header reflects whatever UpdateTotalQty last showed.
                    strSql = "insert into internal_stockout(owner_id,voucher_no,voucher_date,description,total_qty,total_amount,handled_by,created_by,dept_id)value(" + gVar.gstrOwnerID + "," +
                                                "@voucher_no,@voucher_date," +
                                                "@description," +
                                                gFun.StandardSQLNumber(txtTotalQty.Text) + "," + gFun.StandardSQLNumber(txtTotalAmount.Text) + "," +
                                                strHandledBy + "," + gVar.gUser.UserID.ToString() + "," + strDeptID + ")";
                }
                else
                {
                    // Edit mode needs the loaded row id; without it the update is refused with a
                    // message and no SQL runs.
                    if (mstrID == null || mstrID.Length <= 0)
                    {
                        intResult = -1;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30286"));
                        return intResult;
                    }
                    strSql = "update internal_stockout set  voucher_date=@voucher_date,description=@description,total_qty=" + gFun.StandardSQLNumber(txtTotalQty.Text) + ",total_amount=" + gFun.StandardSQLNumber(txtTotalAmount.Text) + ",modified_by=" + gVar.gUser.UserID.ToString() + ",modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime()) + ",handled_by=" + strHandledBy + ",dept_id=" + strDeptID + " where row_id =" + mstrID;
                }
                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, null,
                    new MySqlParameter("@voucher_no", strVoucherNo),
                    new MySqlParameter("@voucher_date", strVoucherDate),
                    new MySqlParameter("@description", strDesc));
            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }

        /// <summary>
        /// Writes the stock movements for the voucher. In edit mode it first deletes the records of
        /// removed rows. Each row with goods then becomes an insert (new voucher or newly added
        /// row) or an update by DetailID, batched up to 500 statements per call. Any invalid row
        /// aborts with -1, so the caller rolls the transaction back.
        /// </summary>
        private async Task<int> SaveStockDetail(MySqlTransaction tran, string strVoucherNo, string strVoucherDate, string strDocID)
        {
            int intResult = -1;
            string strSql;
            int i;
            string strQty, strQtySU;
            string strUnitPrice;
            string strUnitCostSU;
            string strAmount;
            string strExpirationDate;
            String strBatchNo = "";
            String strBatchID = "-1";
            bool blnAddNew = false;
            int intCountInsert = 0;
            int intCountUpdate = 0;
            String strSqlInsert = "";
            String strSqlUpdate = "";
            List<MySqlParameter> lstInsertParams = new List<MySqlParameter>();
            List<MySqlParameter> lstUpdateParams = new List<MySqlParameter>();
            String strHeadInsert;
            decimal decQty;
            int intVoucherType = INDEX_UDF1;
            try
            {
                if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    //什么都不做
                }
                else if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                {
                    //删除明细数据
                    strSql = "";
                    i = 0;
                    // Joins the DetailIDs of removed rows; example: ids 17 and 23 give "delete
                    // from stock_io where row_id in (17,23)". Rows without a DetailID were never
                    // stored and are skipped.
                    while (i < mcolGoodsRemove.Count)
                    {
                        if (mcolGoodsRemove[i].DetailID != null)
                        {
                            if (strSql.Length > 0)
                            {
                                strSql = strSql + ",";
                            }
                            strSql = strSql + mcolGoodsRemove[i].DetailID;
                        }
                        i++;
                    }

                    if (strSql.Length > 0)
                    {
                        strSql = "delete from stock_io where row_id in (" + strSql + ")";
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                        if (intResult == -1) return intResult;
                    }
                }

                strHeadInsert = "insert into stock_io(owner_id,voucher_type_id,voucher_id,voucher_date,warehouse_id,goods_id,unit_id,qty,qty_small_unit,is_small_unit,remark,batch_id,avg_unit_cost_su,unit_price,taxed_price,price_after_discount,taxed_disc_price,amount,taxed_amount,currency_id,sort_id) values ";
                i = 0;
                while (i < mcolGoodsChose.Count)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                        {
                            blnAddNew = true;
                        }
                        else if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                        {
                            if (mcolGoodsChose[i].IsNewAdded)
                            {
                                blnAddNew = true;
                            }
                            else
                            {
                                blnAddNew = false;
                            }
                        }

                        // Rows without a batch number are stored with batch_id -1; otherwise the
                        // batch is found or created inside the transaction, with its expiration
                        // date, and a null id aborts the save.
                        if (mcolGoodsChose[i].BatchNo == null || mcolGoodsChose[i].BatchNo.Length <= 0)
                        {
                            strBatchNo = "";
                            strBatchID = "-1";
                        }
                        else
                        {
                            strBatchNo = mcolGoodsChose[i].BatchNo;
                            strExpirationDate = gFun.FormatDate(mcolGoodsChose[i].ExpirationDate);
                            strBatchID = await sysFun.GetOrCreateBatchId(tran, mcolGoodsChose[i].GoodsID, strBatchNo, true, strExpirationDate, mcolGoodsChose[i].DisplayedExpirationDate);
                            if (strBatchID == null)
                            {
                                return -1;
                            }
                        }

                        strUnitPrice = mcolGoodsChose[i].UnitPrice;
                        if (strUnitPrice == null) strUnitPrice = "0";
                        else strUnitPrice = gFun.StandardSQLNumber(strUnitPrice);
                        strAmount = mcolGoodsChose[i].Amount;
                        if (strAmount == null) strAmount = "0";
                        else strAmount = gFun.StandardSQLNumber(strAmount);

                        // Blank or non-numeric quantities stop the save with a message naming the
                        // row number.
                        if (mcolGoodsChose[i].QTY == null || mcolGoodsChose[i].QTY.Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30345") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                            return -1;
                        }
                        if (!gFun.IsDecimal(mcolGoodsChose[i].QTY))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                            return -1;
                        }
                        // An issue is stored as a negative movement whatever sign the user typed;
                        // example: QTY "3" or "-3" becomes "-3".
                        decQty = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY));
                        strQty = "-" + decQty.ToString();
                        string strIsSmallUnit;
                        if (mcolGoodsChose[i].UsingSmallUnit)
                        {
                            strIsSmallUnit = "1";
                            strQtySU = strQty;
                            strUnitCostSU = strUnitPrice;
                        }
                        else
                        {
                            strIsSmallUnit = "0";
                            // For a big-unit row, quantity and cost are converted to the small
                            // unit. Example: QTY 3, conversion rate 12 and unit price 24 give
                            // qty_small_unit -36 and a small-unit cost of 2, rounded to UnitCostDP
                            // places.
                            strQtySU = "-" + Math.Abs(decQty * mcolGoodsChose[i].UnitConversionRate).ToString();
                            strUnitCostSU = gFun.MyRound((decimal.Parse(strUnitPrice) / mcolGoodsChose[i].UnitConversionRate), gVar.SysPara.UnitCostDP).ToString();
                            strUnitCostSU = gFun.StandardSQLNumber(strUnitCostSU);
                        }
                        strQty = gFun.StandardSQLNumber(strQty);
                        strQtySU = gFun.StandardSQLNumber(strQtySU);
                        // The parameter name uses the row's index in the whole list, which never
                        // resets, so names stay unique across batches; each flushed batch clears
                        // its parameter list.
                        string strRemarkParam = "@remark" + i.ToString();

                        if (blnAddNew)
                        {
                            intCountInsert += 1;
                            if (strSqlInsert.Length <= 0)
                            {
                                strSqlInsert = strHeadInsert;
                            }
                            else
                            {
                                strSqlInsert=strSqlInsert + ",";
                            }
                            strSqlInsert = strSqlInsert + "(" +
                                    gVar.gstrOwnerID + "," +
                                    intVoucherType + "," + strDocID + "," +
                                    gFun.SngQuote(strVoucherDate) + "," +
                                    mcolGoodsChose[i].WarehouseID + "," +
                                    mcolGoodsChose[i].GoodsID + "," +
                                    mcolGoodsChose[i].UnitID + "," +
                                    strQty + "," +
                                    strQtySU + "," +
                                    strIsSmallUnit + "," +
                                    strRemarkParam + "," +
                                    strBatchID + "," +
                                    strUnitCostSU + "," +
                                    strUnitPrice + "," +
                                    strUnitPrice + "," +
                                    strUnitPrice + "," +
                                    strUnitPrice + "," +
                                    strAmount + "," +
                                    strAmount + "," +
                                    gVar.PrimaryCurrency.CurrencyID + "," +
                                    mcolGoodsChose[i].RowNo +
                                    ")";
                            lstInsertParams.Add(new MySqlParameter(strRemarkParam, mcolGoodsChose[i].Remark ?? ""));

                            // A full batch of inserts must report exactly as many affected rows as
                            // were queued, or the save fails with -1.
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
                            intCountUpdate += 1;
                            if (strSqlUpdate.Length > 0)
                            {
                                strSqlUpdate = strSqlUpdate + ";";
                            }
                            // Updates are separate statements joined with semicolons and sent
                            // together, each limited to the row's DetailID and the current owner.
                            strSqlUpdate = strSqlUpdate + "update stock_io set voucher_date=" + gFun.SngQuote(strVoucherDate) +
                                                                                ",warehouse_id=" + mcolGoodsChose[i].WarehouseID +
                                                                                ",goods_id=" + mcolGoodsChose[i].GoodsID +
                                                                                ",unit_id =" + mcolGoodsChose[i].UnitID +
                                                                                ",qty=" + strQty +
                                                                                ",qty_small_unit=" + strQtySU +
                                                                                ",is_small_unit=" + strIsSmallUnit +
                                                                                ",remark=" + strRemarkParam +
                                                                                ",batch_id=" + strBatchID +
                                                                                ",unit_price=" + strUnitPrice +
                                                                                ",taxed_price=" + strUnitPrice +
                                                                                ",price_after_discount=" + strUnitPrice +
                                                                                ",taxed_disc_price=" + strUnitPrice +
                                                                                ",amount=" + strAmount +
                                                                                ",taxed_amount=" + strAmount +
                                                                                ",sort_id=" + mcolGoodsChose[i].RowNo +
                                                                                " where row_id =" + mcolGoodsChose[i].DetailID + " and owner_id=" + gVar.gstrOwnerID;
                            lstUpdateParams.Add(new MySqlParameter(strRemarkParam, mcolGoodsChose[i].Remark ?? ""));
                            // A full batch of updates fails only on a negative result, since an
                            // update that changes nothing can report zero rows.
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
                    i++;
                }

                // Flushes the remaining inserts and updates; intResult then holds the last call's
                // count, which the caller checks for being zero or more.
                if (strSqlInsert.Length > 0)
                {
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
            return intResult;
        }

        /// <summary>
        /// Enter in the keyword box looks the text up as a goods code. When GS1 parsing is enabled
        /// and succeeds, its GTIN is used as the code and the parsed data goes to AddToCart. Found
        /// goods are added with quantity 1 without a duplicate prompt and the box is cleared for
        /// the next scan; otherwise the selector opens with the text.
        /// </summary>
        private async void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            GS1Class oGS1 = null;
            String strKeywords;
            try
            {
                if (e.Key == Key.Return)
                {
                    strKeywords = txtKeywords.Text.Trim();
                    if (strKeywords.Length <= 0)
                    {
                        return;
                    }
                    String strGoodsID;
                    string strInBarcodeFormat = strKeywords;
                    if (gVar.SysPara.enabledGs1DatabarExpandedComposite)
                    {
                        oGS1 = sysFun.ParseGS1(strInBarcodeFormat);
                        if (oGS1 != null)
                        {
                            strInBarcodeFormat = oGS1.GTIN;
                        }
                    }

                    strGoodsID = await sysFun.GetGoodsIDFromCode(strInBarcodeFormat);
                    if (strGoodsID != null)
                    {
                        await AddToCart(strGoodsID, true, 1, false, gVar.YesNo.Yes, false, -1, false, oGS1);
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
        /// Builds the change-detection hash: handler, date, total quantity, description, then each
        /// goods row's warehouse, unit, quantity and remark, concatenated and hashed with MD5. Only
        /// these values feed the hash; other fields do not change it.
        /// </summary>
        string GetFlagForNeedSave()
        {
            String strFlag = null;
            string str = "";
            try
            {
                if (cboHandledBy.SelectedValue != null)
                {
                    str = str + cboHandledBy.SelectedValue.ToString();
                }
                if (dateVoucher.SelectedDate != null)
                {
                    str = str + gFun.FormatDate((DateTime)dateVoucher.SelectedDate);
                }

                str = str + txtTotalQty.Text.ToString().Trim();
                str = str + txtDesc.Text.ToString().Trim();

                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        if (mcolGoodsChose[i].WarehouseID != null)
                        {
                            str = str + mcolGoodsChose[i].WarehouseID;
                        }
                        if (mcolGoodsChose[i].UnitID != null)
                        {
                            str = str + mcolGoodsChose[i].UnitID;
                        }
                        if (mcolGoodsChose[i].QTY != null)
                        {
                            str = str + mcolGoodsChose[i].QTY;
                        }
                        if (mcolGoodsChose[i].Remark != null)
                        {
                            str = str + mcolGoodsChose[i].Remark;
                        }
                    }
                }
                strFlag = EncryptClass.GetMd5(str, 32);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strFlag;
        }

        /// <summary>
        /// Compares the current hash with the baseline stored at load or after the last save; it
        /// also refreshes mstrNewFlagSave. An exception is shown and reported as no change needed.
        /// </summary>
        bool NeedSave()
        {
            bool blnNeedSave = false;
            try
            {
                mstrNewFlagSave = GetFlagForNeedSave();
                if (mstrNewFlagSave.Equals(mstrOldFlagSave)) blnNeedSave = false;
                else blnNeedSave = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnNeedSave;
        }

        /// <summary>
        /// Prints, previews or exports the voucher. Printing first checks that a printer is
        /// configured and installed. A new voucher is saved first, without a message, and then
        /// either switched to edit mode or, when intPrintType is 1, cleared after printing. An
        /// edited voucher with changes asks whether to save; answering No prints the last loaded
        /// rows instead.
        /// </summary>
        async Task HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            bool blnNotYetSetPrinter = false;
            bool blnIsAddAndPrint = false;
            bool blnUseOldDataWhenPrint = false;
            String strDocNo = null;
            try
            {
                if (mblnIsThreadRunningReadInventory)
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = false;
                String strPrinter=null;
                if (intPrintType == gVar.ENUM_PRINT_TYPES.PRINT_TYPE_PRINTER)
                {
                    // The active printer is read per module from the local ini; a missing or
                    // uninstalled printer ends here and the finally block opens printer settings.
                    strPrinter = gVar.giniLocal.ReadString("active_printer", MsgId.GoodsRequisition.ToString(), "");
                    if (strPrinter.Length <= 0)
                    {
                        blnNotYetSetPrinter = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                        return;
                    }
                    else
                    {
                        if (!PrinterClass.ExistedPrinterName(strPrinter))
                        {
                            blnNotYetSetPrinter = true;
                            MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                            return;
                        }
                    }
                }

                // Blank placeholder rows are dropped before saving or printing so they do not
                // appear in the output.
                sysFun.RemoveEmptyRows(mcolGoodsChose);
                switch (mintOpType)
                {
                    case gVar.ENUM_OP_TYPE.OP_TYPE_ADD:
                        if (gVar.gUser.InternalStockOutAdd == gVar.YesNo.Yes || gVar.gUser.IsAdmin == gVar.YesNo.Yes)
                        {
                            // Saves with no success message and no cursor reset, so the wait
                            // cursor stays until printing finishes.
                            if (!await Save(sender, e, false, false, false))
                            {
                                return;
                            }
                            // The id of the just-saved voucher is needed for printing and for
                            // switching to edit mode.
                            mstrID = await GetDAfterAdd();
                            if (mstrID == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30294"));
                                return;
                            }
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
                    case gVar.ENUM_OP_TYPE.OP_TYPE_EDIT:
                        // Without the edit right the voucher is printed as shown, without any save
                        // prompt.
                        if (gVar.gUser.InternalStockOutEdit == gVar.YesNo.Yes || gVar.gUser.IsAdmin == gVar.YesNo.Yes)
                        {
                            if (NeedSave())
                            {
                                if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                                {
                                    if (!await Save(sender, e, false, false, false))
                                    {
                                        return;
                                    }
                                }
                                else
                                {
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
                if (blnUseOldDataWhenPrint)
                {
                    await ExcelHelper.PrintDoc(MsgId.GoodsRequisition, mcolGoodsOriginal, mstrID, intPrintType, null, strDocNo, "[goods_name]");
                }
                else
                {
                    await ExcelHelper.PrintDoc(MsgId.GoodsRequisition, mcolGoodsChose, mstrID, intPrintType, null, strDocNo, "[goods_name]");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                Mouse.OverrideCursor = null;
                if (blnNotYetSetPrinter)
                {
                    // Opens printer settings by raising the settings button's click, so the user
                    // can pick a printer after the message.
                    btnPrint.Dispatcher.Invoke(() =>
                    {
                        btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    });
                }
                else if (blnIsAddAndPrint)
                {
                    ClearData();
                }
            }
        }

        private async void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, gVar.ENUM_PRINT_TYPES.PRINT_TYPE_PREVIEW);
        }


        /// <summary>
        /// Accepts only input that looks like part of a decimal number and rejects a second dot;
        /// example: with "12.5" in the box, typing "." is blocked, while "7" is accepted.
        /// </summary>
        private void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            if (regex.IsMatch(e.Text))
            {
                if (e.Text.Equals(".") && ((TextBox)sender).Text.Contains(e.Text))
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
                // Clearing the flag makes later code-driven text changes in the quantity box
                // bypass txtQty_TextChanged.
                mblnFocusQty = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Turns the saved new voucher into an edit of itself: the tab header is renamed and the
        /// control reloads in edit mode with mstrID. Because the control is already loaded,
        /// InitAsync clears the first-load flag itself.
        /// </summary>
        private async Task ChangeFromAddToEdit()
        {
            try
            {
                MainWindow oMainWindow= (MainWindow)Window.GetWindow(this);
                string strFunName = gFun.ReadTextFromLanguage("10507");
                // Finds the tab already open for this module in the main window.
                TabItem oTab= oMainWindow.TabIsOpened(MsgId.GoodsRequisition);
                oTab.Header = strFunName;
                await InitAsync(gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, mstrID);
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
                await HandlePrint(sender, e, gVar.ENUM_PRINT_TYPES.PRINT_TYPE_PRINTER);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtQty_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusQty = true;
            GridClass.SelectAllText(sender, e);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);
            // Opens the main window's tab for module 357.
            oMainWindow.OpenTab(sender, e, 357);
        }



        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            PrinterSetupWindow oWindow = new PrinterSetupWindow();
            oWindow.Owner = System.Windows.Window.GetWindow(this) as MainWindow;
            // The printer setup works on the same module key HandlePrint reads the active printer
            // from.
            oWindow.ReceiverData(MsgId.GoodsRequisition);
            oWindow.ShowDialog();
        }

        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            // Key filtering lets gFun.AllowTextBoxDecimal decide which keys are allowed, given
            // QtyDP decimal places.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, false);
        }

        private void btnSelectBatchNo_Click(object sender, RoutedEventArgs e)
        {
            sysFun.HandelOnSelectBatchNo(MsgId.GoodsRequisition, this, sender, mcolGoodsChose);
        }

        /// <summary>
        /// These two handlers bracket user interaction with a warehouse combo; see
        /// mblnFocuscboWarehouse.
        /// </summary>
        private void cboWarehouseGrd_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocuscboWarehouse = true;
        }

        private void cboWarehouseGrd_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocuscboWarehouse = false;
        }

        private delegate void ThreadDelegateReadInventory();

        /// <summary>
        /// 启动线程读取库存
        /// </summary>
        private void BeginThreadDelegateReadInventory()
        {
            // Queues at most one full inventory read, and none during first load. The delegate's
            // BeginInvoke starts DoBackgroudWorkReadInventory away from the caller, and the
            // running flag blocks saving and printing until the read finishes.
            try
            {
                if (mblnIsThreadRunningReadInventory)
                {
                    return;
                }
                if (mblnIsFirstTimeLoading)
                {
                    return;
                }
                ThreadDelegateReadInventory oThreadDelegateReadInventory = new ThreadDelegateReadInventory(DoBackgroudWorkReadInventory);
                oThreadDelegateReadInventory.BeginInvoke(null, null);

                mblnIsThreadRunningReadInventory = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Sends the inventory read back to the UI dispatcher, since it changes rows bound to the
        /// grid; the running flag is cleared inside the callback after the read completes.
        /// </summary>
        private async void DoBackgroudWorkReadInventory()
        {
            try
            {
                ThreadDelegateReadInventory threadDelegateReadInventory = new ThreadDelegateReadInventory(async () =>
                {
                    await InventoryClass.ReadAllInventoryForChoseGoods(mcolGoodsChose, false);
                    mblnIsThreadRunningReadInventory = false;
                });
                await this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, threadDelegateReadInventory);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 结束启动线程读取成本，需时间利用线程计算
        /// </summary>
        private void EndThreadReadCost()
        {
            // Sets the flag HandleCalCost polls, so a cost loop in progress returns at its next
            // row.
            mblnNeedEndThreadReadCost = true;
        }
        private delegate void ThreadDelegateReadCost(bool blnReread);

        /// <summary>
        /// 启动线程读取成本，需时间利用线程计算
        /// </summary>
        private void BeginThreadDelegateReadCost(bool blnReread)
        {
            // Queues at most one cost read; the end flag is cleared first so an earlier cancel
            // does not stop the new run at once.
            try
            {
                if (mblnIsThreadRunningReadCost)
                {
                    return;
                }
                mblnNeedEndThreadReadCost = false;
                ThreadDelegateReadCost oThreadDelegateReadCost = new ThreadDelegateReadCost(DoBackgroudWorkReadCost);
                oThreadDelegateReadCost.BeginInvoke(blnReread, null, null);

                mblnIsThreadRunningReadCost = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Runs HandleCalCost synchronously on the UI dispatcher, because it updates grid-bound
        /// rows and the cursor, then clears the running flag.
        /// </summary>
        private void DoBackgroudWorkReadCost(bool blnReread)
        {
            try
            {
                ThreadDelegateReadCost threadDelegateReadCost = new ThreadDelegateReadCost((Reread) =>
                {
                    HandleCalCost(blnReread);
                    this.mblnIsThreadRunningReadCost = false;
                });
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, threadDelegateReadCost, blnReread);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// When the inventory box is checked after loading, the columns are refreshed and a full
        /// inventory read is queued; unchecking only hides the columns.
        /// </summary>
        private void chkShowInventory_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading) return;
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
                if (mblnIsFirstTimeLoading) return;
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
                    grd.Columns[INDEX_INVENTORY].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_INVENTORY].Visibility = System.Windows.Visibility.Collapsed;
                }
                if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                {
                    chkShowInventory.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    chkShowInventory.Visibility = System.Windows.Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Inventory is always shown for a new voucher, never for view-only, and in edit mode only
        /// when the inventory box is checked.
        /// </summary>
        private bool IsVisibleOfInventory()
        {
            bool blnVisible = false;
            try
            {
                if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                {
                    blnVisible = false;
                }
                else if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                {
                    if ((bool)chkShowInventory.IsChecked)
                    {
                        blnVisible = true;
                    }
                    else
                    {
                        blnVisible = false;
                    }
                }
                else
                {
                    blnVisible = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnVisible;
        }

        /// <summary>
        /// Clears this form without a placeholder row and asks the main window to open the module
        /// in add mode.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearData(false);
                dateVoucher.SelectedDate = DateTime.Now;
                MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);
                int intMODULE_ID = MsgId.GoodsRequisition;
                oMainWindow.OpenTab(sender, e, intMODULE_ID, gVar.ENUM_OP_TYPE.OP_TYPE_ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills in unit cost and amount for rows with goods: rows with no cost, or every row when
        /// blnReread is true. Example: cost 2.5 and quantity 4 give Amount 10. Totals and cost
        /// columns are refreshed only if the loop was not cancelled.
        /// </summary>
        private void HandleCalCost(bool blnReread)
        {
            int i;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Nothing to cost when the list is empty or holds only the blank placeholder.
                if (mcolGoodsChose.Count <= 0
                    || (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null))
                {
                    return;
                }

                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        // Checked before each row so the loop stops promptly once
                        // EndThreadReadCost is called.
                        if (mblnNeedEndThreadReadCost)
                        {
                            return;
                        }
                        if (mcolGoodsChose[i].UnitPrice == null | blnReread)
                        {
                            mcolGoodsChose[i].UnitPrice = GetUnitCost(mcolGoodsChose[i]);
                            mcolGoodsChose[i].Amount = gFun.Thousands(decimal.Parse(mcolGoodsChose[i].UnitPrice) * decimal.Parse(mcolGoodsChose[i].QTY), gVar.SysPara.AmountDP);
                        }
                    }
                }
                if (mblnNeedEndThreadReadCost)
                {
                    return;
                }
                UpdateTotalQty();
                SetVisibleForCost();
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
        /// Re-reads costs for all rows and saves the choice as the user's SHOW_COST setting. An
        /// empty list returns early, so the setting is not written then.
        /// </summary>
        private void chkShowCost_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mcolGoodsChose.Count <= 0)
                {
                    return;
                }
                BeginThreadDelegateReadCost(true);
                sysFun.WriteIniByMsgIDAndUser(MsgId.GoodsRequisition, "SHOW_COST", gVar.YesNo.Yes.ToString());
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
        /// Costs depend on the voucher date, so in add mode a date change re-reads all costs when
        /// costs are shown.
        /// </summary>
        private void dateVoucher_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((bool)chkShowCost.IsChecked && mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
            {
                if (mcolGoodsChose.Count > 0)
                {
                    BeginThreadDelegateReadCost(true);
                }
            }
        }

        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, gVar.ENUM_PRINT_TYPES.PRINT_TYPE_EXPORT);
        }

        /// <summary>
        /// Stops any cost loop in progress when the control leaves the visual tree.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            EndThreadReadCost();
        }

        private void txtBatchNo_GotFocus(object sender, RoutedEventArgs e)
        {
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Cancels any cost read, hides the cost columns and saves the choice as the user's
        /// setting.
        /// </summary>
        private void chkShowCost_Unchecked(object sender, RoutedEventArgs e)
        {
            EndThreadReadCost();
            SetVisibleForCost();
            sysFun.WriteIniByMsgIDAndUser(MsgId.GoodsRequisition, "SHOW_COST", gVar.YesNo.No.ToString());
        }

        /// <summary>
        /// Validates, then writes header, details and cost flags in one transaction, committing
        /// only if every step succeeds. Validation needs a handler, at least one goods row and a
        /// date; for a new voucher it also checks the restricted voucher count for the date. The
        /// flags choose whether to show a message, reset the cursor, and what to do after a new
        /// voucher is saved.
        /// </summary>
        private async Task<bool> Save(object sender, RoutedEventArgs e, bool blnShowMsgOfSuccess = true, bool blnSetCursorToBeNull = true, bool blnIsClickedSaveAndNewButton = false, bool blnIsClickedSaveButton = false)
        {
            string strHandledBy = "-1";
            string strVoucherDate = null;
            String strVoucherNo = "";
            bool success = false;
            bool blnFinalSuccess = false;
            try
            {
                if (mblnIsThreadRunningReadInventory) return false;
                if (cboHandledBy.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30305"));
                    return false;
                }
                strHandledBy = cboHandledBy.SelectedValue.ToString();

                // Blank placeholder rows are removed before the empty check, so a list of only
                // placeholders is refused.
                sysFun.RemoveEmptyRows(mcolGoodsChose);
                if (mcolGoodsChose.Count <= 0 || (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return false;
                }

                if (dateVoucher.SelectedDate == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30026"));
                    return success;
                }

                string strDateShortOfUI = dateVoucher.SelectedDate.Value.ToShortDateString();
                DateTime dateShort = gFun.StrToDate(strDateShortOfUI);
                if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    if (await sysFun.IsOverRestrictedQtyOfVoucher("internal_stockout", (DateTime)dateVoucher.SelectedDate))
                    {
                        return false;
                    }
                    // A new voucher gets the current system time; an edited one keeps the time
                    // from its hour, minute and second combos.
                    strVoucherDate = sysFun.AddSystemTimeToDate(dateShort);
                }
                else
                {
                    strVoucherDate = sysFun.AddSpecifyTimeToDate(dateShort, cboHour, cboMinute, cboSecond);
                }

                string strDesc = txtDesc.Text.Trim();

                Mouse.OverrideCursor = Cursors.Wait;
                btnSaveAndNew.IsEnabled = false;
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                            {//取單號
                                // The voucher number is drawn inside the transaction, so a
                                // rolled-back save does not keep the number.
                                strVoucherNo = await sysFun.GetNewDocNo(tran, gVar.gstrOwnerID, gVar.gUser.UserID, (DateTime)dateVoucher.SelectedDate, INDEX_UDF1, false);
                                if (strVoucherNo != null && strVoucherNo.Length > 0)
                                {
                                    if (await SaveVoucher(tran, strHandledBy, strVoucherDate, strDesc, strVoucherNo) >= 0)
                                    {
                                        // The header's auto-increment id, read on the same
                                        // transaction's connection, becomes voucher_id for every
                                        // detail row.
                                        string strId = await MySqlUtil.GetLastInsertIdAsync(tran);
                                        if (await SaveStockDetail(tran, strVoucherNo, strVoucherDate, strId) >= 0)
                                        {
                                            // After the rows are written,
                                            // sysFun.CanContinueIfExceedInventory must allow going
                                            // on before cost flags are updated.
                                            if (await sysFun.CanContinueIfExceedInventory(tran, mcolGoodsChose))
                                            {
                                                if (await CostClass.UpdateFlagWhenSave(tran, INDEX_UDF1, strId, strVoucherDate, mstrOldDateTime, mintOpType, mcolGoodsChose, mcolGoodsRemove, mcolGoodsOriginal))
                                                {
                                                    success = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                            {
                                if (await SaveVoucher(tran, strHandledBy, strVoucherDate, strDesc, strVoucherNo) >= 0)
                                {
                                    if (await SaveStockDetail(tran, strVoucherNo, strVoucherDate, mstrID) >= 0)
                                    {
                                        if (await sysFun.CanContinueIfExceedInventory(tran, mcolGoodsChose))
                                        {
                                            if (await CostClass.UpdateFlagWhenSave(tran, INDEX_UDF1, mstrID, strVoucherDate, mstrOldDateTime, mintOpType, mcolGoodsChose, mcolGoodsRemove, mcolGoodsOriginal))
                                            {
                                                success = true;
                                            }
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
                            // Rolls back and rethrows so the outer catch shows the error and
                            // success stays false.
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
                if (blnSetCursorToBeNull)
                {
                    Mouse.OverrideCursor = null;
                }
                btnSaveAndNew.IsEnabled = true;
                btnSave.IsEnabled = true;
                if (success)
                {
                    gVar.NeedRefreshInternalStockoutQuery = true;
                    gVar.NeedRefresh_InventoryReport = true;
                    gVar.NeedRefresh_InventoryDetail = true;
                    gVar.NeedRefresh_BatchNoList = true;
                    // Safe to read the first row because the list was checked to hold goods before
                    // saving; its warehouse becomes the user's default.
                    sysFun.WriteIniByMsgIDAndUser(MsgId.GoodsRequisition, "DEF_WAREHOUSE_ID", mcolGoodsChose[0].WarehouseID);
                    blnFinalSuccess = true;
                    if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                    {
                        if (blnIsClickedSaveAndNewButton)
                        {
                            ClearData();
                        }
                        else if (blnIsClickedSaveButton)
                        {
                            // Only the Save button turns a new voucher into an edit of itself;
                            // print callers handle that themselves.
                            mstrID = await GetDAfterAdd();
                            await ChangeFromAddToEdit();
                        }
                    }
                    else if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                    {
                        mcolGoodsRemove.Clear();
                        // Newly inserted rows have no DetailID yet, so the rows are reloaded from
                        // the database to pick up the new ids before the next save, and the
                        // snapshot and counter are reset.
                        if (SalesClass.ExistNullRowIDOfDocDetail(mcolGoodsChose))
                        {
                            await sysFun.LoadDocDetailsFromDB(MsgId.GoodsRequisition, mintOpType, mstrID, gVar.PrimaryCurrency, mcolGoodsChose, mcolGoodsRemove, false);
                            mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);
                            mintSN = mcolGoodsChose.Count;
                        }
                        if ((bool)chkShowInventory.IsChecked)
                        {
                            BeginThreadDelegateReadInventory();
                        }
                        // Resets the change baseline and the pre-edit timestamp to what was just
                        // saved, so the next save compares against it.
                        mstrNewFlagSave = GetFlagForNeedSave();
                        mstrOldFlagSave = mstrNewFlagSave;
                        mstrOldDateTime = strVoucherDate;
                    }
                    if (blnShowMsgOfSuccess)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }
                }
            }
            return blnFinalSuccess;
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Inserts a blank row at the position of the row whose SN is the Tag, with quantity
            // "1", and moves to its quantity box.
            sysFun.InsertRow(grd, mcolGoodsChose, (sender as Image).Tag.ToString(), ref mintSN, 3, "txtQty", txtTotalRows, "1");
        }

        /// <summary>
        /// Runs the goods search popup while the user types in a row's name box; the Tag gives the
        /// row the choice will replace.
        /// </summary>
        private void txtGoodsName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading) return;
                if (!mblnFoucusGoodsName) return;
                mtxtCurGoodsName = sender as TextBox;
                string strTag = (sender as TextBox).Tag.ToString();
                int indexOfGoodsToBeReplace = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strTag);
                GridClass.SearchTextBox_TextChanged(sender as TextBox, grd, indexOfGoodsToBeReplace, popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The page scrolls only when the search popup and the header drop-downs are closed, so
            // the wheel scrolls those lists instead.
            if (!popSearchGoods.IsOpen && !IsDropDownOpen())
            {
                sysFun.ScrollViewerPreviewMouseWheel(sender, e);
            }
        }

        /// <summary>
        /// Reports whether the handler, hour, minute or second drop-down is open.
        /// </summary>
        private bool IsDropDownOpen()
        {
            bool y = false;
            try
            {
                if (cboHandledBy.IsDropDownOpen)
                {
                    return true;
                }
                if (cboHour.IsDropDownOpen)
                {
                    return true;
                }
                if (cboMinute.IsDropDownOpen)
                {
                    return true;
                }
                if (cboSecond.IsDropDownOpen)
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return y;
        }

        private void txtGoodsName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int indexOfGoodsToBeReplace = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, (sender as TextBox).Tag.ToString());
            GridClass.HandletxtGoodsNamePreviewDown(sender, e, grd, indexOfGoodsToBeReplace, popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords);
        }

        private void txtGoodsName_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFoucusGoodsName = true;
            mtxtCurGoodsName = sender as TextBox;
            if ((sender as TextBox).Tag != null)
            {
                // The name box's Tag is the row SN and must be an integer, or int.Parse throws.
                mintSNPopup = int.Parse((sender as TextBox).Tag.ToString());
            }
            else mintSNPopup = -1;
            GridClass.SelectAllText(sender, e);
        }

        private void txtGoodsName_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFoucusGoodsName = false;
        }

        /// <summary>
        /// Applies the goods picked in the search popup to the row being edited. Picking the goods
        /// already on that row closes the popup and restores the name. Otherwise AddToCart replaces
        /// the row; if the row was blank and the last row now has goods, a new blank row is
        /// appended and focus moves to the quantity box of the row whose SN equals mintSN before
        /// the append.
        /// </summary>
        private async Task HandleConfirmGoodsPopup()
        {
            bool blnReplaceOldData = false;
            try
            {
                if (mstrGoodsIDOnListView != null)
                {
                    string strSN = mtxtCurGoodsName.Tag.ToString();
                    int intIndexOfGoodsToBeReplace = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strSN);
                    blnReplaceOldData = mcolGoodsChose[intIndexOfGoodsToBeReplace].GoodsID != null;
                    if (blnReplaceOldData)
                    {
                        // Ids are compared as integers, so the same goods id written with
                        // different leading zeros still matches.
                        if (int.Parse(mstrGoodsIDOnListView) == int.Parse(mcolGoodsChose[intIndexOfGoodsToBeReplace].GoodsID))
                        {
                            popSearchGoods.IsOpen = false;
                            if (mtxtCurGoodsName.Text.Trim().Length <= 0 || mcolGoodsChose[intIndexOfGoodsToBeReplace].GoodsName.Equals(mtxtCurGoodsName.Text.Trim()))
                            {
                                mtxtCurGoodsName.Text = mcolGoodsChose[intIndexOfGoodsToBeReplace].GoodsName;
                            }
                            mtxtCurGoodsName.Focus();
                            return;
                        }
                    }
                    if (await AddToCart(mstrGoodsIDOnListView, true, 1, false, gVar.YesNo.Yes, true, mintSNPopup, true))
                    {
                        if (!blnReplaceOldData && mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null)
                        {
                            intIndexOfGoodsToBeReplace = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSN.ToString());
                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 3, txtTotalRows, 1);
                            sysFun.FocusTextBoxOnGrid(grd, intIndexOfGoodsToBeReplace, "txtQty");
                        }
                        else
                            mtxtCurGoodsName.Focus();
                        sysFun.UpdateAllRowNo(mcolGoodsChose);
                        lsvSearchGoods.ItemsSource = null;
                        popSearchGoods.IsOpen = false;
                    }
                    else      //遇到無庫存，詢問是否需要替換庫倉後等情形，此時仍要開著后窗
                    {
                        // A refused choice keeps the popup open at its first result so the user
                        // can pick again.
                        popSearchGoods.IsOpen = true;
                        GridClass.ListViewScrollIntoRow(lsvSearchGoods, 0);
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
            // Passes list navigation keys to GridClass with the active name box, so focus can
            // return to it.
            GridClass.ListViewPreviewKeyDown(lsvSearchGoods, popSearchGoods, mtxtCurGoodsName, e);
        }

        private async void lsv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            await HandleConfirmGoodsPopup();
        }

        private async void lsv_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                await HandleConfirmGoodsPopup();
            }
        }

        private void lsv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the highlighted goods id for HandleConfirmGoodsPopup; double-click or Enter
            // confirms it.
            mstrGoodsIDOnListView = GridClass.lsv_SelectionChanged(sender);
        }

        private void imgPrevPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Both paging handlers re-run the search with the active name box's text; they pass 2
            // and 3 to GridClass.ListViewPaging.
            GridClass.ListViewPaging(2, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }

        private void imgNextPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ListViewPaging(3, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }

        private void grd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Grid keyboard handling is skipped while the search popup is open, so its list
                // keeps the keys.
                if (!popSearchGoods.IsOpen)
                {
                    GridClass.HandleGridPreviewKeyDown(sender, e);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Saves with a message and cursor reset; the save-button flag makes a new voucher
            // switch to edit mode afterwards.
            await Save(sender, e, true, true, false, true);
        }

        private void txtVoucherNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the voucher number copies it and shows a small tooltip, which closes when
            // the mouse leaves.
            sysFun.CopyAndShowTooltip((sender as TextBlock).Text);
        }

        private void txtVoucherNo_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Keeps the row's displayed expiration text in step with the date picker, since Save
        /// passes both when creating a batch.
        /// </summary>
        private void dateExpiration_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            sysFun.UpdateDisplayedExpirationToColGoodsChose(sender as DatePicker, mcolGoodsChose);
        }

        /// <summary>
        /// Enter in a batch box, with GS1 parsing enabled, fills the row's batch number and
        /// expiration from the scanned code; text that does not parse changes nothing.
        /// </summary>
        private void txtBatchNo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (gVar.SysPara.enabledGs1DatabarExpandedComposite)
                {
                    string strIn = (sender as TextBox).Text.Trim();
                    if (strIn.Length <= 0) return;
                    GS1Class oGS1 = sysFun.ParseGS1(strIn);
                    if (oGS1 != null)
                    {
                        sysFun.UpdateBatchNoAndExpiration(mcolGoodsChose, oGS1, (sender as TextBox).Tag.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Picking a handler sets the department to that employee's dept_id, which the user can
        /// still change.
        /// </summary>
        private void cboHandledBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView rowSelected = (sender as ComboBox).SelectedItem as DataRowView;

            if (rowSelected != null)
            {
                cboDept.SelectedValue = rowSelected["dept_id"];
            }
        }

        private void btnHidePopup_Click(object sender, RoutedEventArgs e)
        {
            popSearchGoods.IsOpen = false;
        }

        private void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shows the picture for the clicked result, keeping the popup's search text and
            // paging.
            GridClass.ShowPic(sender as Image, popSearchGoods, lsvSearchGoods, mtxtCurGoodsName.Text, txtCurPage, txtTotalPage, txtTotalRecords);
        }
    }

}
