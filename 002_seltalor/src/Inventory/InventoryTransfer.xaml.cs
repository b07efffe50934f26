/*
 * Backs a WPF screen that creates, edits, shows and prints one warehouse-to-warehouse goods
 * transfer, stored as a goods_transfer header plus stock_io detail rows. InitAsync picks the mode
 * (1 new, 2 edit, 3 read-only with lines disabled) and loads the header and lines into
 * mcolGoodsChose. That collection is bound to the grid and is the list every handler edits,
 * finding a row by matching a control's Tag to the line's SN. Each line is saved as a pair of
 * stock_io rows: a negative one in the source warehouse and a positive one in the destination.
 * Only the negative rows are read back, and mcolGoodsAll is used to find each partner row.
 * ReadInventory refreshes stock figures for both warehouses after goods, unit or warehouse
 * changes, and Save validates, writes everything in one transaction, then resets, switches mode or
 * reloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using seltalor.Util;
using System.Data;
using System.Windows.Markup;
using System.Windows.Automation;
using MySqlConnector;
using System.ComponentModel;
using System.Windows.Media.TextFormatting;
using MaterialDesignThemes.Wpf;
using seltalor.GoodsFolder;

namespace seltalor.Inventory
{
    public partial class InventoryTransfer : UserControl
    {
        #region Variables
        /// <summary>
        /// Lines shown in grd; rows with a null GoodsID are empty placeholder lines that totals,
        /// saves, inventory reads and the dirty hash all skip.
        /// </summary>
        ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();                  //when open new, or open current
        /// <summary>
        /// Lines removed in edit mode whose stock_io rows must be deleted;
        /// imgRemove_MouseLeftButtonDown queues both rows of a pair, SaveDetail deletes every
        /// DetailID listed, and Save empties the list after a successful update.
        /// </summary>
        ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Set by LoadDetail from sysFun.CopymcolGoodsChose; HandlePrint prints from it when the
        /// user declines to save edits, and Save hands it to CostClass.UpdateFlagWhenSave next to
        /// the current and removed lines.
        /// </summary>
        ObservableCollection<GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<GoodsChoseClass>();               //use to read detail from database;
        /// <summary>
        /// Holds rows of both signs in row_id order; GetRowIDStockIn depends on that order to find
        /// the destination row that follows each source row.
        /// </summary>
        ObservableCollection<GoodsChoseClass> mcolGoodsAll = new ObservableCollection<GoodsChoseClass>();                    //use to store row_id, goods_id, unit_id
        /// <summary>
        /// Stays true until UserControl_Loaded runs, so txtGoodsName_TextChanged ignores text set
        /// while the control is still being built.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        /// <summary>
        /// Set by AddToCart so SelectGoods, once its modal window closes, recomputes totals only if
        /// something was added while it was open.
        /// </summary>
        private bool mblnNeedToRefreshTotalQTY = false;
        //for popup
        private bool mblnFocusQty = false;
        /// <summary>
        /// Row id of the goods_transfer record on screen, null while creating. Being static, it is
        /// shared by every instance of this control, and InitAsync clears it on each call.
        /// </summary>
        public static string mstrID = null;                                                  //can load from local or when open new tab
        /// <summary>
        /// Screen mode compared with INSERT, UPDATE and DELETE: 1 creates, 2 edits, 3 shows the
        /// voucher with lines disabled and editing off. Static, so shared like mstrID.
        /// </summary>
        public static int mintOpType = 1;
        /// <summary>
        /// mintSN is the counter that hands each new line its SN; mintSNPopup holds the SN from the
        /// Tag of the goods-name box last focused, -1 when that box has no Tag.
        /// </summary>
        private int mintSN = 0, mintSNPopup = -1;
        /// <summary>
        /// MD5 hashes from GetFlagForNeedSave: the old one is taken after a load or save, the new
        /// one at check time, and NeedSave compares them.
        /// </summary>
        private string mstrOldFlagSave, mstrNewFlagSave;
        /// <summary>
        /// Voucher date-time as loaded by LoadBaseInfo; Save passes it to
        /// CostClass.UpdateFlagWhenSave together with the date being saved.
        /// </summary>
        private string mstrOldDateTime = null;
        //popup
        private bool mblnFoucusGoodsName = false;
        /// <summary>
        /// Goods-name box that opened the search popup; HandleConfirmGoodsPopup reads its Tag to
        /// find the target line, and the paging and picture handlers reuse its text as the search
        /// term.
        /// </summary>
        private TextBox mtxtCurGoodsName = null;
        /// <summary>
        /// Goods id of the row selected in lsvSearchGoods, set by lsv_SelectionChanged; null means
        /// there is nothing to confirm.
        /// </summary>
        private string mstrGoodsIDOnListView = null;
        /// <summary>
        /// Column positions in grd that must match the grid's column order, since SetVisibleBatchNo
        /// and the shared grid helpers index grd.Columns with them.
        /// </summary>
        private const int INDEX_MODEL = 4;
        private const int INDEX_SPEC = 5;
        private const int INDEX_BATCH_NO = 8;
        private const int INDEX_EXPIRATION_DATE = 9;
        private const int INDEX_BATCH_NO_INVENTORY = 10;
        private const int INDEX_BATCH_NO_INVENTORY_WAREHOUSE_TO = 12;
        private const int INDEX_UDF1 = 14;
        private const int INDEX_BARCODE = 19;
        /// <summary>
        /// Values of mintOpType; InitAsync tests the same numbers as the literals 1, 2 and 3.
        /// </summary>
        private const int INSERT = 1;
        private const int UPDATE = 2;
        private const int DELETE = 3;
        /// <summary>
        /// Result codes: SaveDetail returns FAIL on error, and Save treats any header or detail
        /// result at or above DONE as success.
        /// </summary>
        private const int FAIL = -1;
        private const int DONE = 0;
        /// <summary>
        /// HandlePrint modes: PRINT_SETTING comes from btnPrint and needs a configured printer,
        /// PRINT_PICKUP from btnPreview, PRINT_EXPORT from btnExport.
        /// </summary>
        private const int PRINT_SETTING = 1;
        private const int PRINT_PICKUP = 2;
        private const int PRINT_EXPORT = 3;

        #endregion

        #region Common Functions

        public InventoryTransfer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Prepares the control for one mode, in an order that matters: InitCtrls clears and
        /// rebinds the grid before any line is added, and the employee combo is filled before
        /// LoadBaseInfo selects the handler in it. For modes 2 and 3 the header is read before the
        /// lines. In mode 2 the dirty hash is taken after both, so later edits are compared with
        /// the loaded state. Exceptions are shown in a message box and not rethrown; blnIsReturn is
        /// not read here.
        /// </summary>
        public async Task InitAsync(int intOpType, string strId, bool blnIsReturn = false)
        {
            try
            {
                mintOpType = intOpType;
                mstrID = null;
                InitCtrls();
                InitVar();
                SetVisibleBatchNo();
                sysFun.InitGridUdf(grd, INDEX_UDF1);
                await EmployeeClass.cboLoadEmployee(cboHandleBy, 350, "EMPLOYEE", intOpType == 1);
                sysFun.SetSaveButtonContent(btnSaveAndNew, intOpType);
                if (mintOpType == 1)
                {
                    dateVoucher.SelectedDate = DateTime.Now;
                    EmployeeClass.SelectEmployeeByUser(cboHandleBy);
                    // A new voucher starts with one empty line so the user can type a goods name
                    // straight away.
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 3, txtTotalRows: txtTotalRows);
                }
                else if (mintOpType == 2 || mintOpType == 3)
                {
                    mstrID = strId;
                    await LoadBaseInfo(mstrID);
                    await LoadDetail(mstrID);

                    if (mintOpType == 2)
                    {
                        // Baseline for NeedSave; mode 3 skips it because that mode never saves.
                        mstrOldFlagSave = this.GetFlagForNeedSave();
                    }
                }
                SetCtrlsVisible(intOpType);
                Permission(intOpType);
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Leaves the wheel event unhandled so the grid does not stop it; page scrolling is done in
        /// scrMain_PreviewMouseWheel.
        /// </summary>
        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }

        private void InitVar()
        {
            mstrID = null;
        }

        /// <summary>
        /// Editing needs the add, edit or admin right and is never allowed in mode 3; for example,
        /// a user holding only the edit right gets true in modes 1 and 2.
        /// </summary>
        private bool CanAddEdit(int intOpType)
        {
            if (gVar.gUser.ItemTransferAdd == 1 || gVar.gUser.ItemTransferEdit == 1 || gVar.gUser.IsAdmin == 1)
            {
                if (intOpType != 3) return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the user's rights to the controls: header fields and warehouse combos follow
        /// CanAddEdit, the print and export buttons follow the print right, and btnNew needs the
        /// add right outside mode 3. It runs last in InitAsync, so its txtKeywords visibility
        /// replaces the one InitCtrls chose from the barcode option.
        /// </summary>
        private void Permission(int intOpType)
        {
            try
            {
                bool blnCanAddEdit = CanAddEdit(intOpType);
                cboHandleBy.IsEnabled = blnCanAddEdit;
                dateVoucher.IsEnabled = blnCanAddEdit;
                txtDesc.IsEnabled = blnCanAddEdit;
                // Both save buttons start hidden and are shown again below only for users who may
                // edit; Save-and-new appears only on a new voucher.
                btnSaveAndNew.Visibility = Visibility.Collapsed;
                btnSave.Visibility = Visibility.Hidden;

                if (blnCanAddEdit)
                {
                    btnSave.Visibility = Visibility.Visible;
                    if (intOpType == 1) btnSaveAndNew.Visibility = Visibility.Visible;
                    txtKeywords.Visibility = Visibility.Visible;
                    // Only the hint changes with the barcode option; txtKeywords_KeyDown handles
                    // typed keywords and scanned codes alike.
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10088"));//barcode
                    }
                    else
                    {
                        HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10863"));//search goods;
                    }
                    btnSelectGoods.Visibility = Visibility.Visible;
                    chkSynQTY.Visibility = Visibility.Visible;
                    cboWarehouseFrom.IsEnabled = true;
                    cboWarehouseTo.IsEnabled = true;
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Collapsed;
                    btnSelectGoods.Visibility = Visibility.Collapsed;
                    chkSynQTY.Visibility = Visibility.Collapsed;
                    cboWarehouseFrom.IsEnabled = false;
                    cboWarehouseTo.IsEnabled = false;
                }

                //print
                if (gVar.gUser.ItemTransferPrint == 1 || gVar.gUser.IsAdmin == 1)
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

                if (gVar.gUser.ItemTransferAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    if (intOpType != 3) btnNew.Visibility = Visibility.Visible;
                    else btnNew.Visibility = Visibility.Collapsed;
                }
                else btnNew.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets the screen for a fresh load: empties the lines and the SN counter, fills both
        /// warehouse combos and the time combos, and binds grd to mcolGoodsChose. Setting
        /// ItemsSource to null first drops the old binding before it is set again to the same
        /// collection.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                GridClass.SetListViewVisible(lsvSearchGoods);
                mintSN = 0;
                txtDesc.MaxLength = 1000;
                gFun.cboLoadTime(cboHour, cboMinute, cboSecond, false);
                mcolGoodsChose.Clear();
                if (gVar.SysPara.EnabledBarcode)
                {
                    txtKeywords.Visibility = Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Hidden;
                }

                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1, INDEX_MODEL, INDEX_SPEC);
                WarehouseUtil.cboLoadWarehouse(cboWarehouseFrom);
                WarehouseUtil.cboLoadWarehouse(cboWarehouseTo);
                dateVoucher.SelectedDate = DateTime.Now;
                grd.ItemsSource = null;
                grd.ItemsSource = mcolGoodsChose;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds mcolGoodsChose from the source-side rows of voucher strId, then records
        /// mcolGoodsOriginal, starts the inventory refresh for both warehouses, loads mcolGoodsAll
        /// and updates the batch columns. Only rows with qty&lt;0 are read because each line is
        /// stored as a negative source row plus a positive destination row, so reading both would
        /// list every line twice.
        /// </summary>
        private async Task LoadDetail(string strId)
        {
            string sql;
            try
            {
                mcolGoodsChose.Clear();
                mcolGoodsRemove.Clear();
                mcolGoodsOriginal.Clear();

                // The column list grows with the system options; each optional column (brand,
                // batch, expiration, goods UDFs) is read below only under the same option, so a
                // read added without its flag would hit a missing column.
                sql = "select distinct stock_io.*, goods.goods_code,goods.model,goods.spec,goods.goods_name, goods_category.category_name,goods.enabled_batch_no";
                if (gVar.SysPara.EnabledBrand) sql += ",brand.brand_name";
                if (gVar.SysPara.EnabledBatchNo)
                {
                    sql += ",goods_batch_no.batch_no";
                    if (gVar.SysPara.EnabledExpirationDate) sql += ",goods_batch_no.expiration_date,goods_batch_no.displayed_expiration_date";
                }

                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    sql += " ,goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5";
                }

                sql += " ,goods.track_inventory ,unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name ,unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name ,goods.enabled_double_units,goods.unit_conversion_rate, goods.barcode ,stock_io.warehouse_id ,abs(stock_io.qty) as abs_qty ";
                sql += " from  goods " +
                    " inner join stock_io on stock_io.goods_id=goods.goods_id " +
                    " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id " +
                    " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id " +
                    " left join goods_category on goods_category.category_id=goods.category_id ";
                if (gVar.SysPara.EnabledBatchNo) sql += " left join goods_batch_no on goods_batch_no.batch_id=stock_io.batch_id ";
                if (gVar.SysPara.EnabledBrand) sql += " left join brand on brand.brand_id=goods.brand_id ";
                // Ordering by sort_id, then row_id, gives back the grid order that SaveDetail
                // stored in sort_id.
                sql += " where stock_io.voucher_id=@voucher_id" +
                    " and stock_io.voucher_type_id=" + ((int)gVar.VoucherType.Transfer).ToString() +
                    " and stock_io.qty<0 and goods.owner_id = @owner_id" +
                    " order by stock_io.sort_id asc,stock_io.row_id asc ";

                // SNs restart at 1 for the loaded lines, so the Tags of the row controls match the
                // new numbering.
                mintSN = 0;
                string strQTY;
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    // Timeout is in seconds, and every command in this control uses the same
                    // value.
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@voucher_id", strId);
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            var oGoodsForAdd = new GoodsChoseClass();                            
                            mintSN++;
                            oGoodsForAdd.MaxLengthQty = sysFun.GetMaxLengthQty();
                            oGoodsForAdd.DetailID = dr["row_id"].ToString();
                            oGoodsForAdd.SN = mintSN.ToString();
                            oGoodsForAdd.GoodsID = dr["goods_id"].ToString();
                            if (gVar.SysPara.EnabledBrand) oGoodsForAdd.BrandName = dr["brand_name"].ToString();
                            oGoodsForAdd.GoodsCode = dr["goods_code"].ToString();
                            oGoodsForAdd.Barcode = dr["barcode"].ToString();
                            oGoodsForAdd.GoodsName = dr["goods_name"].ToString();
                            oGoodsForAdd.Model = dr["model"].ToString();
                            oGoodsForAdd.Spec = dr["spec"].ToString();
                            oGoodsForAdd.Category = dr["category_name"].ToString();
                            oGoodsForAdd.TrackInventory = int.Parse(dr["track_inventory"].ToString());
                            oGoodsForAdd.EnabledBatchNo = false;
                            // A line is batch-tracked only when both the system option and the
                            // goods' own flag are on.
                            if (gVar.SysPara.EnabledBatchNo && int.Parse(dr["enabled_batch_no"].ToString()) == 1)
                            {
                                oGoodsForAdd.EnabledBatchNo = true;
                            }
                            oGoodsForAdd.BatchID = null;
                            oGoodsForAdd.BatchNo = null;
                            // batch_no is null when the row's batch_id matches no goods_batch_no
                            // row (left join), and the line then keeps no batch.
                            if (gVar.SysPara.EnabledBatchNo && !(dr["batch_no"] is DBNull))
                            {
                                oGoodsForAdd.BatchID = dr["batch_id"].ToString();
                                oGoodsForAdd.BatchNo = dr["batch_no"].ToString();
                            }
                            // Expiration is read only for batch-tracked lines and only when the
                            // expiration option is on, the same condition under which the query
                            // added those columns.
                            if (oGoodsForAdd.EnabledBatchNo && gVar.SysPara.EnabledExpirationDate)
                            {
                                if (!(dr["expiration_date"] is DBNull))
                                {
                                    oGoodsForAdd.ExpirationDate = Convert.ToDateTime(dr["expiration_date"].ToString());
                                }
                                oGoodsForAdd.DisplayedExpirationDate = dr["displayed_expiration_date"].ToString();
                            }
                            
                            if (gVar.SysPara.EnabledGoodsUDF)
                            {
                                if (!(dr["goods_udf1"] is DBNull)) oGoodsForAdd.UDF1 = dr["goods_udf1"].ToString();
                                if (!(dr["goods_udf2"] is DBNull)) oGoodsForAdd.UDF2 = dr["goods_udf2"].ToString();
                                if (!(dr["goods_udf3"] is DBNull)) oGoodsForAdd.UDF3 = dr["goods_udf3"].ToString();
                                if (!(dr["goods_udf4"] is DBNull)) oGoodsForAdd.UDF4 = dr["goods_udf4"].ToString();
                                if (!(dr["goods_udf5"] is DBNull)) oGoodsForAdd.UDF5 = dr["goods_udf5"].ToString();
                            }

                            oGoodsForAdd.SmallUnitID = dr["small_unit_id"].ToString();
                            oGoodsForAdd.SmallUnitName = dr["small_unit_name"].ToString();
                            // Single-unit goods get rate 1 and no big unit; double-unit goods keep
                            // their rate, rounded to ConversationRateDP, which later converts
                            // stock figures and computes qty_small_unit.
                            if (int.Parse(dr["enabled_double_units"].ToString()) == 0)
                            {
                                oGoodsForAdd.EnabledDoubleUnits = false;
                                oGoodsForAdd.BigUnitID = null;
                                oGoodsForAdd.BigUnitName = null;
                                oGoodsForAdd.UnitConversionRate = 1;
                            }
                            else
                            {
                                oGoodsForAdd.EnabledDoubleUnits = true;
                                oGoodsForAdd.BigUnitID = dr["big_unit_id"].ToString();
                                oGoodsForAdd.BigUnitName = dr["big_unit_name"].ToString();
                                oGoodsForAdd.UnitConversionRate = gFun.MyRound(decimal.Parse(dr["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                            }
                            oGoodsForAdd.UnitID = dr["unit_id"].ToString();
                            // The stored unit_id decides the line's unit: equal to the small unit
                            // id means the small unit, and any other value is taken as the big
                            // unit.
                            if (oGoodsForAdd.UnitID.Equals(oGoodsForAdd.SmallUnitID))
                            {
                                oGoodsForAdd.UnitName = oGoodsForAdd.SmallUnitName;
                                oGoodsForAdd.UsingSmallUnit = true;
                            }
                            else
                            {
                                oGoodsForAdd.UnitName = oGoodsForAdd.BigUnitName;
                                oGoodsForAdd.UsingSmallUnit = false;
                            }

                            // Source rows are stored negative, so the absolute value is shown; for
                            // example, a stored -4 appears as 4, rounded to QtyDP decimals.
                            strQTY = gFun.MyRound(decimal.Parse(dr["abs_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                            oGoodsForAdd.QTY = strQTY;
                            oGoodsForAdd.Remark = dr["remark"].ToString();

                            // Mode 3 loads every line disabled, which also hides its unit switch
                            // icon below.
                            oGoodsForAdd.IsEnabled = !(mintOpType == DELETE);

                            // Loaded lines are marked as not new, so SaveDetail updates their
                            // existing rows instead of inserting.
                            oGoodsForAdd.IsNewAdded = false;
                            if (oGoodsForAdd.EnabledDoubleUnits && oGoodsForAdd.IsEnabled)
                            {
                                oGoodsForAdd.IsVisibleForSwitchUnitIcon = true;
                            }
                            else
                            {
                                oGoodsForAdd.IsVisibleForSwitchUnitIcon = false;
                            }
                            oGoodsForAdd.WarehouseID = dr["warehouse_id"].ToString();

                            mcolGoodsChose.Add(oGoodsForAdd);
                        }
                    }
                }

                sysFun.UpdateAllRowNo(mcolGoodsChose);
                mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose); //dataclone;
                // ReadInventory is async void, so this call returns at its first await and the
                // stock columns fill in later, possibly after the next steps run.
                ReadInventory(true, true, true, true, false, -1);
                await LoadAllRowIDOfGoods(strId);
                SetVisibleBatchNo();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Lists every stock_io row of the voucher, both signs, ordered by row_id; GetRowIDStockIn
        /// and SaveDetail rely on this order to pair source and destination rows.
        /// </summary>
        private async Task LoadAllRowIDOfGoods(string strId)
        {
            string sql;
            try
            {
                mcolGoodsAll.Clear();
                sql = @"select distinct * 
                    from  stock_io 
                    where voucher_id=@voucher_id" + 
                    " and voucher_type_id=" + ((int)gVar.VoucherType.Transfer).ToString() + 
                    " and owner_id = @owner_id" +
                    " order by row_id asc";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@voucher_id", strId);
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            var objGoods = new GoodsChoseClass();
                            objGoods.DetailID = dr["row_id"].ToString();
                            objGoods.GoodsID = dr["goods_id"].ToString();
                            objGoods.UnitID = dr["unit_id"].ToString();
                            mcolGoodsAll.Add(objGoods);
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
        /// Returns the row id that follows strRowIDStockOut in mcolGoodsAll, taken as the
        /// destination row written right after the source row. For example, rows 101 (out) and 102
        /// (in) give 102 for 101. Returns null when the id is not in the list.
        /// </summary>
        private string GetRowIDStockIn(string strRowIDStockOut)
        {
            string strRowIDFound = null;
            try
            {
                for (int i = 0; i < mcolGoodsAll.Count; i++)
                {
                    if (mcolGoodsAll[i].DetailID.Equals(strRowIDStockOut))
                    {
                        strRowIDFound = mcolGoodsAll[i + 1].DetailID;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strRowIDFound;
        }

        /// <summary>
        /// Fills the header controls from goods_transfer row strId: voucher number, handler, the
        /// date part into the picker, the time into the three combos, description and the stored
        /// total. The warehouse ids are kept in locals and selected after the reader and connection
        /// are closed; if no row is found, both combos are set to null.
        /// </summary>
        private async Task LoadBaseInfo(string strId)
        {
            string strSrcWarehouseID = null, strDstWarehouseID = null;
            string sql;
            try
            {
                sql = "select *,date(voucher_date) as voucher_date_short  from goods_transfer  where row_id=@row_id";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@row_id", strId);
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            txtVoucherNo.Text = dr["voucher_no"].ToString();
                            strSrcWarehouseID = dr["warehouse_id_from"].ToString();
                            strDstWarehouseID = dr["warehouse_id_to"].ToString();
                            cboHandleBy.SelectedValue = dr["handled_by_id_from"].ToString();
                            dateVoucher.SelectedDate = Convert.ToDateTime(dr["voucher_date_short"]);
                            DateTime dtm = Convert.ToDateTime(dr["voucher_date"]);
                            gFun.ShowTime(cboHour, cboMinute, cboSecond, dtm);
                            // Kept as the formatted original date-time for the cost update in
                            // Save.
                            mstrOldDateTime = gFun.FormatDateTime(dtm);
                            txtDesc.Text = dr["description"].ToString();
                            txtTotalQty.Text = gFun.MyRound(decimal.Parse(dr["total_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                        }
                    }
                }
                cboWarehouseFrom.SelectedValue = strSrcWarehouseID;
                cboWarehouseTo.SelectedValue = strDstWarehouseID;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region Call Popup
        /// <summary>
        /// Public line count, as computed by sysFun.GetTotalRows over the current lines.
        /// </summary>
        public int GetTotalSelectedGoods()
        {
            return sysFun.GetTotalRows(mcolGoodsChose);
        }

        /// <summary>
        /// Adds goods strGoodsID as a line with quantity decQtyToAdd, or merges it into a line that
        /// already has it, and returns whether anything was done. With duplicates allowed it may
        /// ask first (No returns false) and then adds a second line. Without them, the popup path
        /// refuses with a message, while other callers add decQtyToAdd to the existing line's QTY
        /// and return true without reading inventory. A new line replaces the popup's line, else a
        /// trailing empty line, else it is appended; inventory for this goods is then refreshed.
        /// </summary>
        public async Task<bool> AddToCart(string strGoodsID, decimal decQtyToAdd = decimal.One, bool blnSpecifyUnit = false, int intIsUsingSU = 1,
            bool blnIsFromPopup = false, int intSNPopup = -1, bool blnShowMsgIfExist = true,
            GS1Class oGS1 = null)
        {
            string strWarehouseFromID = null;
            int intIndexGoodsSearch = -1;

            bool success = false;
            string sql;
            try
            {
                if (cboWarehouseFrom.SelectedValue != null) strWarehouseFromID = cboWarehouseFrom.SelectedValue.ToString();

                //check exist
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                    {
                        if (gVar.SysPara.AllowSameItemOnList)
                        {
                            if (blnShowMsgIfExist)
                            {
                                if (System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30212") + "\n"
                                    + gFun.ReadTextFromLanguage("30213") + mcolGoodsChose[i].GoodsCode + "\n"
                                    + gFun.ReadTextFromLanguage("10072") + mcolGoodsChose[i].GoodsName,
                                    gFun.ReadTextFromLanguage("30021"),
                                    MessageBoxButton.YesNo) == MessageBoxResult.No)
                                {
                                    return false;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            break;
                        }
                        else
                        {
                            if (blnIsFromPopup)
                            {
                                System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11628")); //goods in list
                                return false;
                            }
                            else
                            {
                                if (mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Length > 0)
                                {
                                    // For example, an existing QTY of "2" plus 1 becomes "3"; a
                                    // blank QTY is left as it is, and the call still returns true.
                                    decimal decQTY = decimal.Parse(mcolGoodsChose[i].QTY) + decQtyToAdd;
                                    mcolGoodsChose[i].QTY = decQTY.ToString();
                                }
                                return true;
                            }
                        }
                    }
                }

                // The popup's target line is found by SN before the query, and the new line later
                // replaces it whatever goods it held.
                if (blnIsFromPopup && mintSNPopup >= 0)
                {
                    intIndexGoodsSearch = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSNPopup.ToString());
                }

                // Unlike LoadDetail, this query always selects brand, category and UDF columns, so
                // they can be read here without option checks.
                sql = "select goods.*, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, "
                    + " unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, "
                    + " unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, "
                    + " brand.brand_name, goods_category.category_name,goods.track_inventory "
                    + " from  goods "
                    + " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id "
                    + " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id "
                    + " left join brand on brand.brand_id=goods.brand_id "
                    + " left join goods_category on goods_category.category_id=goods.category_id "
                    + " where goods_id=@goods_id";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            var oGoodsForAdd = new GoodsChoseClass();
                            // The new line takes the next SN; DetailID stays null and IsNewAdded
                            // is set below, so SaveDetail inserts it instead of updating.
                            mintSN = mintSN + 1;
                            oGoodsForAdd.MaxLengthQty = sysFun.GetMaxLengthQty();
                            oGoodsForAdd.DetailID = null;
                            oGoodsForAdd.SN = mintSN.ToString();
                            oGoodsForAdd.GoodsID = strGoodsID;
                            if (gVar.SysPara.EnabledBrand) oGoodsForAdd.BrandName = dr["brand_name"].ToString();
                            oGoodsForAdd.Barcode = dr["barcode"].ToString();
                            oGoodsForAdd.GoodsCode = dr["goods_code"].ToString();
                            oGoodsForAdd.Barcode = dr["barcode"].ToString();
                            oGoodsForAdd.GoodsName = dr["goods_name"].ToString();
                            oGoodsForAdd.Model = dr["model"].ToString();
                            oGoodsForAdd.Spec = dr["spec"].ToString();
                            oGoodsForAdd.Category = dr["category_name"].ToString();
                            oGoodsForAdd.Remark = dr["remark"].ToString();
                            oGoodsForAdd.SmallUnitID = dr["small_unit_id"].ToString();
                            oGoodsForAdd.SmallUnitName = dr["small_unit_name"].ToString();
                            oGoodsForAdd.TrackInventory = int.Parse(dr["track_inventory"].ToString());
                            
                            if (int.Parse(dr["enabled_double_units"].ToString()) == 0)
                            {
                                oGoodsForAdd.EnabledDoubleUnits = false;
                                oGoodsForAdd.BigUnitID = null;
                                oGoodsForAdd.BigUnitName = null;
                                oGoodsForAdd.UnitConversionRate = 1;
                            }
                            else
                            {
                                oGoodsForAdd.EnabledDoubleUnits = true;
                                oGoodsForAdd.BigUnitID = dr["big_unit_id"].ToString();
                                oGoodsForAdd.BigUnitName = dr["big_unit_name"].ToString();
                                oGoodsForAdd.UnitConversionRate = gFun.MyRound(decimal.Parse(dr["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                            }

                            // blnSpecifyUnit lets the caller choose the unit: intIsUsingSU 1 means
                            // the small unit and any other value the big unit; without it the
                            // small unit is used.
                            if (blnSpecifyUnit)
                            {
                                if (intIsUsingSU == 1)
                                {
                                    oGoodsForAdd.UnitID = oGoodsForAdd.SmallUnitID;
                                    oGoodsForAdd.UnitName = oGoodsForAdd.SmallUnitName;
                                }
                                else
                                {
                                    oGoodsForAdd.UnitID = oGoodsForAdd.BigUnitID;
                                    oGoodsForAdd.UnitName = oGoodsForAdd.BigUnitName;
                                }
                                oGoodsForAdd.UsingSmallUnit = (intIsUsingSU == 1);
                            }
                            else
                            {
                                oGoodsForAdd.UnitID = oGoodsForAdd.SmallUnitID;
                                oGoodsForAdd.UnitName = oGoodsForAdd.SmallUnitName;
                                oGoodsForAdd.UsingSmallUnit = true;
                            }
                            oGoodsForAdd.QTY = decQtyToAdd.ToString();
                            oGoodsForAdd.IsEnabled = true;
                            oGoodsForAdd.IsNewAdded = true;
                            if (oGoodsForAdd.EnabledDoubleUnits && oGoodsForAdd.IsEnabled)
                            {
                                oGoodsForAdd.IsVisibleForSwitchUnitIcon = true;
                            }
                            else
                            {
                                oGoodsForAdd.IsVisibleForSwitchUnitIcon = false;
                            }
                            oGoodsForAdd.EnabledBatchNo = false;
                            if (gVar.SysPara.EnabledBatchNo)
                            {
                                if (int.Parse(dr["enabled_batch_no"].ToString()) == 1)
                                {
                                    oGoodsForAdd.EnabledBatchNo = true;
                                }
                                //gs1
                                if (oGS1 != null && gVar.SysPara.enabledGs1DatabarExpandedComposite)
                                {
                                    oGoodsForAdd.BatchNo = oGS1.BatchNo;
                                    oGoodsForAdd.DisplayedExpirationDate = oGS1.DisplayedExpirationDate;
                                    oGoodsForAdd.ExpirationDate = oGS1.ExpirationDate;
                                }
                            }
                            if (!(dr["goods_udf1"] is DBNull)) oGoodsForAdd.UDF1 = dr["goods_udf1"].ToString();
                            if (!(dr["goods_udf2"] is DBNull)) oGoodsForAdd.UDF2 = dr["goods_udf2"].ToString();
                            if (!(dr["goods_udf3"] is DBNull)) oGoodsForAdd.UDF3 = dr["goods_udf3"].ToString();
                            if (!(dr["goods_udf4"] is DBNull)) oGoodsForAdd.UDF4 = dr["goods_udf4"].ToString();
                            if (!(dr["goods_udf5"] is DBNull)) oGoodsForAdd.UDF5 = dr["goods_udf5"].ToString();
                            // The source warehouse at the time of adding; ReadInventory later
                            // overwrites it on every goods line with the current source warehouse.
                            oGoodsForAdd.WarehouseID = strWarehouseFromID;

                            if (blnIsFromPopup)
                            {
                                mcolGoodsChose[intIndexGoodsSearch] = oGoodsForAdd;
                            }
                            else
                            {
                                if (mcolGoodsChose.Count > 0 && mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID == null)
                                {
                                    mcolGoodsChose[mcolGoodsChose.Count - 1] = oGoodsForAdd;
                                }
                                else
                                {
                                    mcolGoodsChose.Add(oGoodsForAdd);
                                }
                            }

                            txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                            sysFun.UpdateAllRowNo(mcolGoodsChose);

                        }
                    }
                }

                // Refreshes both warehouses for this goods id only; int.Parse expects the id to be
                // numeric.
                ReadInventory(true, true, true, true, true, int.Parse(strGoodsID));
                SetVisibleBatchNo();
                // Tells SelectGoods to recompute totals once its window closes.
                mblnNeedToRefreshTotalQTY = true;
                success = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs on failure too, so the view always ends at the last line.
                sysFun.DatagridScrollIntoRow(grd,mcolGoodsChose.Count - 1, false);
            }
            return success;
        }

        /// <summary>
        /// Hands a batch selection from dataTable for the line at intIndex to
        /// sysFun.HandleSelectBatchNo, which returns the updated SN counter that is stored back in
        /// mintSN. When two or more batches were checked, the row count, row numbers and scroll
        /// position are refreshed, since lines may have been added.
        /// </summary>
        public async Task<bool> AddBatchNo(int intIndex, int intTotalChecked, DataTable dataTable)
        {
            bool success = false;
            try
            {
                (bool isSuccess, int intNewSN) = await sysFun.HandleSelectBatchNo(mcolGoodsChose, intIndex, dataTable, mintSN);
                this.mintSN = intNewSN;
               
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

        #endregion

        /// <summary>
        /// Hides the batch checkbox and the four batch columns, then shows them again only when
        /// batch numbers are on and at least one goods line is batch-tracked; the expiration column
        /// also needs the expiration option. Called after lines are loaded, added or removed so the
        /// columns follow the lines.
        /// </summary>
        private void SetVisibleBatchNo()
        {
            bool blnEnabledBatchNo = false;
            try
            {
                chkSynBatchNo.Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO_INVENTORY_WAREHOUSE_TO].Visibility = Visibility.Collapsed;

                if (gVar.SysPara.EnabledBatchNo)
                {
                    for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                    {
                        if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].EnabledBatchNo)
                        {
                            blnEnabledBatchNo = true;
                            break;
                        }
                    }

                    if (blnEnabledBatchNo)
                    {
                        chkSynBatchNo.Visibility = Visibility.Visible;
                        grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible;
                        if (gVar.SysPara.EnabledExpirationDate)
                            grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_BATCH_NO_INVENTORY_WAREHOUSE_TO].Visibility = Visibility.Visible;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        
        /// <summary>
        /// Save-and-new: on success in mode 1, Save clears the screen for the next voucher.
        /// </summary>
        private async void btnSaveAndNew_Click(object sender, RoutedEventArgs e)
        {
            await Save(blnIsClickedSaveAndNewButton: true);
        }

        /// <summary>
        /// Empties the lines (optionally leaving one empty line), the total and the description,
        /// and sets mintSN back to 0 after the empty line has taken its SN. Warehouses, date and
        /// handler are kept.
        /// </summary>
        private void ClearData(bool blnAddEmptyRow = true)
        {
            try
            {
                mcolGoodsChose.Clear();
                if (blnAddEmptyRow)
                {
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 3, txtTotalRows: txtTotalRows);
                }
                txtTotalQty.Text = "0";
                txtDesc.Text = "";
                mintSN = 0;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sums QTY over goods lines with non-blank text, whatever their unit, and writes the row
        /// count and the rounded total; for example, lines of 2 boxes and 5 pieces give 7. A
        /// non-numeric QTY makes decimal.Parse throw, and the catch shows the message.
        /// </summary>
        private void UpdateTotalQty()
        {
            decimal decQuantity = 0;
            try
            {
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].QTY != null && mcolGoodsChose[intI].QTY.Trim().Length > 0)
                    {
                        decQuantity = decQuantity + decimal.Parse(mcolGoodsChose[intI].QTY);
                    }
                }
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                txtTotalQty.Text = gFun.MyRound(decQuantity, gVar.SysPara.QtyDP).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the goods selection window modally with the current line count, the keywords and
        /// the source warehouse. The window receives this control, and the
        /// mblnNeedToRefreshTotalQTY check afterwards picks up any AddToCart calls made while it
        /// was open. Being async void, callers go on at its first await.
        /// </summary>
        private async void SelectGoods(string strKeywords = null)
        {
            string strWarehouseID = null;
            try
            {
                if (cboWarehouseFrom.SelectedValue != null) strWarehouseID = cboWarehouseFrom.SelectedValue.ToString();
                int intCount = 0;
                // An empty row-count text counts as 0.
                if(this.txtTotalRows.Text.Length>0) intCount = int.Parse(this.txtTotalRows.Text);
                var oWindow = new seltalor.GoodsFolder.SelectGoodsWindow();
                oWindow.Owner = MainWindow.GetWindow(this);
                await oWindow.InitAsync(this, 350, intCount, strKeywords, strWarehouseID);
                oWindow.ShowDialog();

                if (mblnNeedToRefreshTotalQTY)
                {
                    this.UpdateTotalQty();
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
        /// With chkSynQTY ticked, copies the new quantity to every other enabled goods line; for
        /// example, typing 5 on line SN 2 sets every other line to 5. Totals are recomputed in
        /// either case.
        /// </summary>
        private void UpdateQty(string strSN, decimal decNewQTY)
        {
            try
            {
                if (chkSynQTY.IsChecked == true)
                {
                    for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                    {
                        if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].IsEnabled && !mcolGoodsChose[intI].SN.Equals(strSN))
                        {
                            mcolGoodsChose[intI].QTY = decNewQTY.ToString();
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
        /// Reacts to typing in a quantity box. Blank text, a lone minus sign or non-numeric text
        /// only refreshes the totals. A number is rounded to QtyDP and passed to UpdateQty with the
        /// box's Tag as the line SN.
        /// </summary>
        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusQty) return;
                TextBox txtCurQty = sender as TextBox;
                string strCurQty = txtCurQty.Text.Trim().ToString();
                if (strCurQty.Length <= 0 || strCurQty.Equals("-") || !gFun.IsDecimal(strCurQty))
                {
                    UpdateTotalQty();
                }
                else
                {
                    string strSN = txtCurQty.Tag.ToString();
                    decimal decNewQty = gFun.MyRound(decimal.Parse(strCurQty), gVar.SysPara.QtyDP);
                    UpdateQty(strSN, decNewQty);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region ReadInventory MULTIPLE RECORDS

        /// <summary>
        /// Fills the stock columns of the lines: InventoryWarehouseFrom and BatchNoInventory for
        /// the source, InventoryWarehouseTo and BatchNoInventoryWarehouseTo for the destination.
        /// The first loop collects comma-separated goods and batch ids per warehouse, and the
        /// second queries each warehouse and writes formatted figures back by goods id. The refresh
        /// flags choose between rereading every line and only lines whose figure is still null, and
        /// blnSpecifyGoods limits the goods list to intCurGoodsID. It is async void, so callers
        /// cannot await it.
        /// </summary>
        private async void ReadInventory(bool blnGetSrcWarehouseInventory = true, bool blnNeedRefreshSrcWarehouse = true
, bool blnGetDstWarehouseInventory = true, bool blnNeedRefreshDstWarehouse = true
, bool blnSpecifyGoods = false, int intCurGoodsID = -1)
        {
            string strAllGoodsIDs = "";
            string strSrcAllGoodsID = "";
            string strDstAllGoodsID = "";
            string strAllBatchID = "";
            string strSrcAllBatchID = "";
            string strDstAllBatchID = "";

            DataTable dtblInventory = null;
            string strSrcWarehouseID = null, strDstWarehouseID = null;
            try
            {

                // Nothing is read without lines, or when neither warehouse is chosen; the finally
                // block still resets the cursor.
                if (mcolGoodsChose.Count == 0) return;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                if (cboWarehouseFrom.SelectedValue != null) strSrcWarehouseID = cboWarehouseFrom.SelectedValue.ToString();
                if (cboWarehouseTo.SelectedValue != null) strDstWarehouseID = cboWarehouseTo.SelectedValue.ToString();
                if (strSrcWarehouseID == null && strDstWarehouseID == null) return;
                //get goods and batch id
                for (int intG = 0; intG < mcolGoodsChose.Count; intG++)
                {
                    if (mcolGoodsChose[intG].GoodsID != null)
                    {
                        // Every goods line gets the current source warehouse here, so the
                        // WarehouseID that GetFlagForNeedSave hashes follows the combo.
                        mcolGoodsChose[intG].WarehouseID = strSrcWarehouseID;
                        //get src warehouse inventory
                        if (strSrcWarehouseID != null & blnGetSrcWarehouseInventory)
                        {
                            bool blnGoods = false;
                            if (blnNeedRefreshSrcWarehouse)
                            {
                                blnGoods = true;
                            }
                            else
                            {
                                if (mcolGoodsChose[intG].InventoryWarehouseFrom == null) blnGoods = true;
                            }

                            if (blnGoods)
                            {
                                bool blnOk = false;
                                if (blnSpecifyGoods)
                                {
                                    if (int.Parse(mcolGoodsChose[intG].GoodsID) == intCurGoodsID) blnOk = true;
                                }
                                else
                                {
                                    blnOk = true;
                                }

                                if (blnOk)
                                {
                                    if (strSrcAllGoodsID.Length > 0) strSrcAllGoodsID = strSrcAllGoodsID + ",";
                                    strSrcAllGoodsID = strSrcAllGoodsID + mcolGoodsChose[intG].GoodsID;
                                }
                            }

                            bool blnBatchNo = false;
                            // Batch ids are gathered only for batch-tracked lines that have a
                            // batch number, and this list is not narrowed by blnSpecifyGoods.
                            if (gVar.SysPara.EnabledBatchNo && mcolGoodsChose[intG].EnabledBatchNo && mcolGoodsChose[intG].BatchNo != null)
                            {
                                if (blnNeedRefreshSrcWarehouse)
                                {
                                    blnBatchNo = true;
                                }
                                else { 
                                    if (mcolGoodsChose[intG].BatchNoInventory == null) blnBatchNo = true;
                                }
                            }

                            if (blnBatchNo)
                            {
                                if (strSrcAllBatchID.Length > 0) strSrcAllBatchID = strSrcAllBatchID + ",";
                                // A typed batch number without an id is resolved first through
                                // sysFun.GetBatchID, and the id is kept on the line.
                                if (mcolGoodsChose[intG].BatchID == null && mcolGoodsChose[intG].BatchNo != null)
                                {
                                    mcolGoodsChose[intG].BatchID = await sysFun.GetBatchID(mcolGoodsChose[intG].GoodsID, mcolGoodsChose[intG].BatchNo);
                                }
                                strSrcAllBatchID = strSrcAllBatchID + mcolGoodsChose[intG].BatchID;
                            }
                        }

                        //get dst warehouse inventory
                        if (strDstWarehouseID != null & blnGetDstWarehouseInventory)
                        {
                            bool blnGoods = false;
                            if(blnNeedRefreshDstWarehouse)
                            {
                                blnGoods = true;
                            }
                            else { 
                                if (mcolGoodsChose[intG].InventoryWarehouseTo == null) blnGoods = true;
                            }
                            if (blnGoods)
                            {
                                bool blnOk = false;
                                if (blnSpecifyGoods)
                                {
                                    if (int.Parse(mcolGoodsChose[intG].GoodsID) == intCurGoodsID) blnOk = true;
                                }
                                else
                                {
                                    blnOk = true;
                                }

                                if (blnOk)
                                {
                                    if (strDstAllGoodsID.Length > 0) strDstAllGoodsID = strDstAllGoodsID + ",";
                                    strDstAllGoodsID = strDstAllGoodsID + mcolGoodsChose[intG].GoodsID;
                                }
                            }

                            bool blnBatchNo = false;
                            if (gVar.SysPara.EnabledBatchNo && mcolGoodsChose[intG].EnabledBatchNo && mcolGoodsChose[intG].BatchNo != null)
                            {
                                if (blnNeedRefreshDstWarehouse)
                                {
                                    blnBatchNo = true;
                                }
                                else { 
                                    if (mcolGoodsChose[intG].BatchNoInventoryWarehouseTo == null) blnBatchNo = true;
                                }
                            }

                            if (blnBatchNo)
                            {
                                if (strDstAllBatchID.Length > 0) strDstAllBatchID = strDstAllBatchID + ",";
                                if (mcolGoodsChose[intG].BatchID == null && mcolGoodsChose[intG].BatchNo != null)
                                {
                                    mcolGoodsChose[intG].BatchID = await sysFun.GetBatchID(mcolGoodsChose[intG].GoodsID, mcolGoodsChose[intG].BatchNo);
                                }
                                strDstAllBatchID = strDstAllBatchID + mcolGoodsChose[intG].BatchID;
                            }
                        }
                    }
                }

                // Pass 1 queries the source warehouse and pass 2 the destination, each with the
                // lists gathered above.
                for (int intW = 1; intW <= 2; intW++)
                {
                    bool blnWarehouse;
                    string strWarehouseID;

                    if (intW == 1)
                    {
                        blnWarehouse = blnGetSrcWarehouseInventory;
                        strWarehouseID = strSrcWarehouseID;
                        strAllGoodsIDs = strSrcAllGoodsID;
                        strAllBatchID = strSrcAllBatchID;
                    }
                    else
                    {
                        blnWarehouse = blnGetDstWarehouseInventory;
                        strWarehouseID = strDstWarehouseID;
                        strAllGoodsIDs = strDstAllGoodsID;
                        strAllBatchID = strDstAllBatchID;
                    }

                    // The helper takes the list in brackets; for example, "7,9" becomes "(7,9)".
                    if (strAllGoodsIDs.Length > 0) strAllGoodsIDs = "(" + strAllGoodsIDs + ")";

                    if (blnWarehouse && strWarehouseID != null && strAllGoodsIDs.Length > 0)
                    {
                        dtblInventory = await InventoryClass.GetInventoryQtyInBaseUnit(
                            strWarehouseID: strWarehouseID,
                            strGoodsIDsWithBrackets: strAllGoodsIDs);

                        // Figures come in the base (small) unit, and each result row is written to
                        // every line with that goods id.
                        if (dtblInventory.Rows.Count > 0)
                        {
                            for (int intR = 0; intR < dtblInventory.Rows.Count; intR++)
                            {
                                int intGoodsID = int.Parse(dtblInventory.Rows[intR]["goods_id"].ToString());
                                for (int intG = 0; intG < mcolGoodsChose.Count; intG++)
                                {
                                    if (mcolGoodsChose[intG].GoodsID != null && int.Parse(mcolGoodsChose[intG].GoodsID) == intGoodsID)
                                    {
                                        decimal decInventory = decimal.Parse(dtblInventory.Rows[intR]["inventory_qty_su"].ToString());
                                        string strInventoryQty;
                                        // A line in the small unit shows the figure with thousands
                                        // grouping; a line in the big unit shows it converted with
                                        // the line's rate and both unit names.
                                        if (mcolGoodsChose[intG].UsingSmallUnit)
                                        {
                                            strInventoryQty = gFun.Thousands(decInventory, gVar.SysPara.QtyDP);
                                        }
                                        else
                                        {
                                            strInventoryQty = InventoryClass.ConvertToLargeUnit(decInventory, mcolGoodsChose[intG].UnitConversionRate, mcolGoodsChose[intG].SmallUnitName, mcolGoodsChose[intG].BigUnitName);
                                        }

                                        if (intW == 1)
                                            mcolGoodsChose[intG].InventoryWarehouseFrom = strInventoryQty;
                                        else
                                            mcolGoodsChose[intG].InventoryWarehouseTo = strInventoryQty;
                                    }
                                }
                            }
                        }

                        //get inventory batch no
                        if (gVar.SysPara.EnabledBatchNo && strAllBatchID.Length > 0)
                        {
                            // Batch figures use the same goods list plus the batch id list, and
                            // each result row carries goods_id and batch_id.
                            dtblInventory = await InventoryClass.GetInventoryQtyInBaseUnit(
                            strWarehouseID: strWarehouseID,
                            strGoodsIDsWithBrackets: strAllGoodsIDs,
                            strAllBatchID: strAllBatchID);

                            if (dtblInventory.Rows.Count > 0)
                            {
                                for (int intR = 0; intR < dtblInventory.Rows.Count; intR++)
                                {
                                    int intGoodsID = int.Parse(dtblInventory.Rows[intR]["goods_id"].ToString());
                                    int intBatchID = int.Parse(dtblInventory.Rows[intR]["batch_id"].ToString());
                                    for (int intG = 0; intG < mcolGoodsChose.Count; intG++)
                                    {
                                        // For each result row only the first line with that goods
                                        // id is considered, and nothing is written when that line
                                        // is not batch-tracked.
                                        if (mcolGoodsChose[intG].GoodsID != null && int.Parse(mcolGoodsChose[intG].GoodsID) == intGoodsID)
                                        {
                                            if (mcolGoodsChose[intG].EnabledBatchNo == false) break;

                                            decimal decInventory = decimal.Parse(dtblInventory.Rows[intR]["inventory_qty_su"].ToString());
                                            string strInventoryQty;
                                            if (mcolGoodsChose[intG].UsingSmallUnit)
                                            {
                                                strInventoryQty = gFun.Thousands(decInventory, gVar.SysPara.QtyDP);
                                            }
                                            else
                                            {
                                                strInventoryQty = InventoryClass.ConvertToLargeUnit(decInventory, mcolGoodsChose[intG].UnitConversionRate, mcolGoodsChose[intG].SmallUnitName, mcolGoodsChose[intG].BigUnitName);
                                            }

                                            if (intW == 1)
                                            {
                                                mcolGoodsChose[intG].BatchNoInventory = strInventoryQty;
                                                break;
                                            } 
                                            else
                                            {
                                                mcolGoodsChose[intG].BatchNoInventoryWarehouseTo = strInventoryQty;
                                                break;                                                
                                            } 
                                        }
                                    }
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
            finally
            {
                // The cursor is reset on every exit, including the early returns.
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        #endregion ReadInventory

        /// <summary>
        /// Toggles the line whose SN is on the clicked image between its small and big unit. The
        /// typed quantity is kept as is, so 3 pieces become 3 boxes. Totals and that goods' stock
        /// figures in both warehouses are refreshed so they show in the new unit.
        /// </summary>
        private void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int intIndexGoodsSearch = 0;
            try
            {
                string strSNOnImage = (sender as Image).Tag.ToString();
                intIndexGoodsSearch = 0;
                for (; intIndexGoodsSearch < mcolGoodsChose.Count; intIndexGoodsSearch++)
                {
                    if (mcolGoodsChose[intIndexGoodsSearch].GoodsID != null && mcolGoodsChose[intIndexGoodsSearch].SN.Equals(strSNOnImage))
                    {
                        string strCurUnitID = mcolGoodsChose[intIndexGoodsSearch].UnitID;
                        string strCurUnitName = mcolGoodsChose[intIndexGoodsSearch].UnitName;
                        string strSmallUnitID = mcolGoodsChose[intIndexGoodsSearch].SmallUnitID;
                        string strSmallUnitName = mcolGoodsChose[intIndexGoodsSearch].SmallUnitName;
                        string strBigUnitID = mcolGoodsChose[intIndexGoodsSearch].BigUnitID;
                        string strBigUnitName = mcolGoodsChose[intIndexGoodsSearch].BigUnitName;
                        if (strCurUnitID.Equals(strSmallUnitID))
                        {
                            mcolGoodsChose[intIndexGoodsSearch].UnitID = strBigUnitID;
                            mcolGoodsChose[intIndexGoodsSearch].UnitName = strBigUnitName;
                            mcolGoodsChose[intIndexGoodsSearch].UsingSmallUnit = false;
                        }
                        else
                        {
                            mcolGoodsChose[intIndexGoodsSearch].UnitID = strSmallUnitID;
                            mcolGoodsChose[intIndexGoodsSearch].UnitName = strSmallUnitName;
                            mcolGoodsChose[intIndexGoodsSearch].UsingSmallUnit = true;
                        }

                        UpdateTotalQty();
                        ReadInventory(true, true, true, true, true, int.Parse(mcolGoodsChose[intIndexGoodsSearch].GoodsID));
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
        /// Removes the line whose SN is on the clicked image. In edit mode a saved line queues its
        /// source row and, through GetRowIDStockIn, its destination row in mcolGoodsRemove for
        /// SaveDetail to delete. If the partner is not found, a message names the goods code and
        /// only the source row is queued. A lone empty line cannot be removed, and removing the
        /// last line leaves a new empty one.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11618"));
                    return;
                }
                string strSNOnImage = (sender as Image).Tag.ToString();

                for (int intIndexGoodsSearch = 0; intIndexGoodsSearch < mcolGoodsChose.Count; intIndexGoodsSearch++)
                {
                    if (mcolGoodsChose[intIndexGoodsSearch].SN.Equals(strSNOnImage))
                    {
                        if (mintOpType == 2 && mcolGoodsChose[intIndexGoodsSearch].GoodsID != null)
                        {
                            string strDetailID = mcolGoodsChose[intIndexGoodsSearch].DetailID;

                            if (strDetailID != null && strDetailID.Length > 0)
                            {
                                mcolGoodsRemove.Add(mcolGoodsChose[intIndexGoodsSearch]);

                                //remove 2 rows
                                string strRowStockIn;
                                // Holder that carries only the destination row id; SaveDetail
                                // reads nothing but DetailID from removed items.
                                GoodsChoseClass oTransferIn = new GoodsChoseClass();

                                strRowStockIn = GetRowIDStockIn(strDetailID);
                                if (strRowStockIn == null)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30285") + "\n"
                                    + gFun.ReadTextFromLanguage("30213") + mcolGoodsChose[intIndexGoodsSearch].GoodsCode);
                                }
                                else
                                {
                                    oTransferIn.DetailID = strRowStockIn;
                                    mcolGoodsRemove.Add(oTransferIn);
                                }

                            }
                        }

                        mcolGoodsChose.RemoveAt(intIndexGoodsSearch);
                        if (mcolGoodsChose.Count == 0)
                        {
                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 3, txtTotalRows: txtTotalRows);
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
        /// Returns the highest goods_transfer row id created by the current user for the current
        /// owner, taken as the voucher just inserted; HandlePrint treats a null result as failure.
        /// </summary>
        private async Task<string> GetIDAfterAdd()
        {
            string strId = null;
            try
            {
                string sql = "select max(row_id) as max_id from goods_transfer " +
                    " where owner_id=" + gVar.gstrOwnerID +
                    " and created_by=" + gVar.gUser.UserID.ToString();
                strId = await MySqlUtil.GetSingleValueAsync(sql);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strId;
        }

        /// <summary>
        /// Hides the voucher number and time panels for a new voucher and shows them in modes 2 and
        /// 3. Save generates the number, and for a new voucher it takes the time from the date
        /// picker instead of the time combos.
        /// </summary>
        private void SetCtrlsVisible(int intOpType)
        {
            try
            {
                switch (intOpType)
                {
                    case INSERT:
                        spSaleVoucherNo.Visibility = Visibility.Collapsed;
                        spTime.Visibility = Visibility.Collapsed;
                        break;
                    case UPDATE:
                    case DELETE:
                        spSaleVoucherNo.Visibility = Visibility.Visible;
                        spTime.Visibility = Visibility.Visible;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes the header inside tran. Mode 1 inserts it with the new voucher number and
        /// creator. Other modes update row mstrID, keeping the voucher number and stamping the
        /// modifier and current time. Returns the affected row count, or -1 on a missing id or an
        /// exception, which makes Save's &gt;= DONE check fail. total_qty is taken from txtTotalQty
        /// as shown on screen.
        /// </summary>
        private async Task<int> SaveGoodsTransfer(MySqlTransaction tran,
            string strSrcWarehouseID,
            string strDstWarehouseID,
            string strHandledBy,
            string strVoucherNo,
            string strVoucherDate,
            string strDesc)
        {
            int intResult = 0;
            try
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    cmd.CommandTimeout = 100;
                    cmd.Connection = tran.Connection;
                    cmd.Transaction = tran;

                    if (mintOpType == INSERT)
                    {
                        cmd.CommandText = @"
                                INSERT INTO goods_transfer
                                (
                                    owner_id,
                                    warehouse_id_from,
                                    warehouse_id_to,
                                    handled_by_id_from,
                                    voucher_no,
                                    voucher_date,
                                    description,
                                    total_qty,
                                    created_by
                                )
                                VALUES
                                (
                                    @owner_id,
                                    @warehouse_id_from,
                                    @warehouse_id_to,
                                    @handled_by_id_from,
                                    @voucher_no,
                                    @voucher_date,
                                    @description,
                                    @total_qty,
                                    @created_by
                                )";

                        cmd.Parameters.Add("@owner_id", MySqlDbType.Int32).Value = gVar.gstrOwnerID;
                        cmd.Parameters.Add("@warehouse_id_from", MySqlDbType.Int32).Value = strSrcWarehouseID;
                        cmd.Parameters.Add("@warehouse_id_to", MySqlDbType.Int32).Value = strDstWarehouseID;
                        cmd.Parameters.Add("@handled_by_id_from", MySqlDbType.Int32).Value = strHandledBy;
                        cmd.Parameters.Add("@voucher_no", MySqlDbType.VarChar).Value = strVoucherNo;
                        cmd.Parameters.Add("@voucher_date", MySqlDbType.VarChar).Value = strVoucherDate;
                        cmd.Parameters.Add("@description", MySqlDbType.VarChar).Value = strDesc;
                        cmd.Parameters.Add("@total_qty", MySqlDbType.Decimal).Value = txtTotalQty.Text;
                        cmd.Parameters.Add("@created_by", MySqlDbType.Int32).Value = gVar.gUser.UserID;
                    }
                    else
                    {
                        // An update without a loaded id is refused before any SQL runs.
                        if (string.IsNullOrEmpty(mstrID))
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30286"));
                            return -1;
                        }

                        cmd.CommandText = @"
                            UPDATE goods_transfer SET
                                warehouse_id_from = @warehouse_id_from,
                                warehouse_id_to = @warehouse_id_to,
                                handled_by_id_from = @handled_by_id_from,
                                voucher_date = @voucher_date,
                                description = @description,
                                total_qty = @total_qty,
                                modified_by = @modified_by,
                                modified_datetime = @modified_datetime
                            WHERE row_id = @row_id";

                        cmd.Parameters.Add("@warehouse_id_from", MySqlDbType.Int32).Value = strSrcWarehouseID;
                        cmd.Parameters.Add("@warehouse_id_to", MySqlDbType.Int32).Value = strDstWarehouseID;
                        cmd.Parameters.Add("@handled_by_id_from", MySqlDbType.Int32).Value = strHandledBy;
                        cmd.Parameters.Add("@voucher_date", MySqlDbType.VarChar).Value = strVoucherDate;
                        cmd.Parameters.Add("@description", MySqlDbType.VarChar).Value = strDesc;
                        cmd.Parameters.Add("@total_qty", MySqlDbType.Decimal).Value = txtTotalQty.Text;
                        cmd.Parameters.Add("@modified_by", MySqlDbType.Int32).Value = gVar.gUser.UserID;
                        cmd.Parameters.Add("@modified_datetime", MySqlDbType.VarChar).Value = gFun.GetNowDateTime();

                        cmd.Parameters.Add("@row_id", MySqlDbType.Int32).Value = mstrID;
                    }

                    intResult = await cmd.ExecuteNonQueryAsync();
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
        /// Writes the stock_io rows of all goods lines inside tran. In edit mode the removed rows
        /// are deleted first. Each line then yields a negative row for the source warehouse and a
        /// positive row for the destination, inserted for new lines and updated by row id for
        /// loaded ones. Inserts go out as multi-row statements and updates as ;-joined statements,
        /// flushed every MAX_ROW_ALLOW rows and once more at the end. Returns FAIL on a bad
        /// quantity, a missing partner row, a failed batch lookup or a database error, else the
        /// result of the last statement run.
        /// </summary>
        private async Task<int> SaveDetail(MySqlTransaction tran,
            string strSrcWarehouseID,
            string strDstWarehouseID,
            string strVoucherDate,
            string strId = null)
        {
            int intResult = -1;
            // Counted in stock_io rows, not lines: with two rows per line a flush happens every
            // 250 lines, and because the limit is even a pair is never split across two
            // statements.
            const int MAX_ROW_ALLOW = 500;
            string strRowIDStockIn;
            string strRowId = "";
            string strSmallQty;
            string strQty = "";
            string strBatchID = "NULL";
            bool blnAddNew = false;
            int intCountInsert = 0;
            int intCountUpdate = 0;
            string strSqlInsert = "";
            string strSqlUpdate = "";
            List<MySqlParameter> lstInsertParams = new List<MySqlParameter>();
            List<MySqlParameter> lstUpdateParams = new List<MySqlParameter>();
            string strHeadInsert;
            int intVoucherType = (int)gVar.VoucherType.Transfer;
            try
            {
                if (mintOpType == UPDATE)
                {
                    //remove detail not in guvm
                    if (mintOpType == UPDATE)
                    {
                        string strAllRowID = "";
                        for (int intI = 0; intI < mcolGoodsRemove.Count; intI++)
                        {
                            if (mcolGoodsRemove[intI].DetailID != null && mcolGoodsRemove[intI].DetailID.Length > 0)
                            {
                                if (mcolGoodsRemove[intI].DetailID != null)
                                {
                                    if (strAllRowID.Length > 0)
                                    {
                                        strAllRowID = strAllRowID + ",";
                                    }
                                    strAllRowID = strAllRowID + mcolGoodsRemove[intI].DetailID;
                                }
                            }
                        }

                        if (strAllRowID.Length > 0)
                        {
                            // The queued ids are joined into one IN list; for example, removed
                            // rows 101 and 102 give "in (101,102)".
                            intResult = await MySqlUtil.ExecuteNonQueryAsync("delete from stock_io where row_id in (" + strAllRowID + ")", tran);
                            if (intResult == FAIL)
                            {
                                return intResult;
                            }
                        }
                    }
                }

                strHeadInsert = "insert into stock_io"
                    + "(owner_id,voucher_type_id,voucher_id,voucher_date,warehouse_id,goods_id,unit_id,qty,qty_small_unit,is_small_unit,remark,batch_id,sort_id)"
                    + "values ";

                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        // Mode 1 inserts every line; mode 2 inserts only lines added since loading
                        // (IsNewAdded) and updates the rest.
                        if (mintOpType == INSERT)
                        {
                            blnAddNew = true;
                        }
                        else if (mintOpType == UPDATE)
                        {
                            if (mcolGoodsChose[intI].IsNewAdded)
                            {
                                blnAddNew = true;
                            }
                            else
                            {
                                blnAddNew = false;
                            }
                        }

                        // A line without a batch number is stored with batch_id -1. Otherwise the
                        // batch is looked up or created inside this transaction together with its
                        // expiration, and a null id stops the save.
                        if (mcolGoodsChose[intI].BatchNo == null || mcolGoodsChose[intI].BatchNo.Length <= 0)
                        {
                            strBatchID = "-1";
                        }
                        else
                        {
                            string strBatchNo = mcolGoodsChose[intI].BatchNo;
                            string strExpirationDate = gFun.FormatDate(mcolGoodsChose[intI].ExpirationDate);
                            strBatchID = await sysFun.GetOrCreateBatchId(tran, mcolGoodsChose[intI].GoodsID, strBatchNo, true, strExpirationDate, mcolGoodsChose[intI].DisplayedExpirationDate);
                            if (strBatchID == null) return FAIL;
                        }

                        // Pass 1 writes the source row and pass 2 the destination row, in that
                        // order, which is the order GetRowIDStockIn assumes when pairing rows by
                        // row_id.
                        for (int intJ = 1; intJ <= 2; intJ++)
                        {
                            // The quantity checks run in pass 1, before anything for the line is
                            // queued, and fail the whole save with the line's row number.
                            if (mcolGoodsChose[intI].QTY == null || mcolGoodsChose[intI].QTY.Length <= 0)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30345") + "\n"
                        + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                                return FAIL;
                            }
                            if (!gFun.IsDecimal(mcolGoodsChose[intI].QTY))
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n"
                                    + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                                return FAIL;
                            }

                            string strWarehouseID;
                            // qty keeps the entered number in the line's unit and qty_small_unit
                            // holds it in the small unit. For example, 3 boxes at rate 12 give qty
                            // -3 and qty_small_unit -36 at the source, and 3 and 36 at the
                            // destination. A small-unit line stores the same number in both, with
                            // is_small_unit 1.
                            decimal decQty = decimal.Parse(mcolGoodsChose[intI].QTY);
                            string strQtyAbs = Math.Abs(decQty).ToString();

                            if (intJ == 1)
                            {
                                strWarehouseID = strSrcWarehouseID;
                                strQtyAbs = "-" + strQtyAbs;
                            }
                            else
                            {
                                strWarehouseID = strDstWarehouseID;
                            }

                            if (mcolGoodsChose[intI].UsingSmallUnit)
                            {
                                strQty = strQtyAbs;
                                strSmallQty = "1";
                            }
                            else
                            {
                                strSmallQty = "0";
                                // A zero conversion rate stores 0 as the small-unit quantity.
                                if (mcolGoodsChose[intI].UnitConversionRate != 0)
                                {
                                    strQty = Math.Abs(decQty * mcolGoodsChose[intI].UnitConversionRate).ToString();
                                    if (intJ == 1) strQty = "-" + strQty;
                                }
                                else
                                {
                                    strQty = "0";
                                }
                            }

                            strQtyAbs = gFun.StandardSQLNumber(strQtyAbs);
                            strQty = gFun.StandardSQLNumber(strQty);

                            if (blnAddNew)
                            {
                                intCountInsert = intCountInsert + 1;
                                if (strSqlInsert.Length <= 0)
                                {
                                    strSqlInsert = strHeadInsert;
                                }
                                else
                                {
                                    strSqlInsert = strSqlInsert + ",";
                                }

                                // Each row's parameters get their own prefix, such as @i3_, so
                                // many rows can share one statement; updates use @u the same way.
                                string strP = "@i" + intCountInsert.ToString() + "_";
                                strSqlInsert = strSqlInsert + "(" + strP + "owner_id," + strP + "voucher_type_id," +
                                    strP + "voucher_id," + strP + "voucher_date," + strP + "warehouse_id," + strP + "goods_id," +
                                    strP + "unit_id," +
                                    strP + "qty," + strP + "qty_small_unit," + strP + "is_small_unit,"
                                    + strP + "remark,"
                                    + strP + "batch_id,"
                                    + strP + "sort_id)";
                                lstInsertParams.Add(new MySqlParameter(strP + "owner_id", gVar.gstrOwnerID));
                                lstInsertParams.Add(new MySqlParameter(strP + "voucher_type_id", intVoucherType));
                                lstInsertParams.Add(new MySqlParameter(strP + "voucher_id", strId));
                                lstInsertParams.Add(new MySqlParameter(strP + "voucher_date", strVoucherDate));
                                lstInsertParams.Add(new MySqlParameter(strP + "warehouse_id", strWarehouseID));
                                lstInsertParams.Add(new MySqlParameter(strP + "goods_id", mcolGoodsChose[intI].GoodsID));
                                lstInsertParams.Add(new MySqlParameter(strP + "unit_id", mcolGoodsChose[intI].UnitID));
                                lstInsertParams.Add(new MySqlParameter(strP + "qty", strQtyAbs));
                                lstInsertParams.Add(new MySqlParameter(strP + "qty_small_unit", strQty));
                                lstInsertParams.Add(new MySqlParameter(strP + "is_small_unit", strSmallQty));
                                lstInsertParams.Add(new MySqlParameter(strP + "remark", mcolGoodsChose[intI].Remark ?? ""));
                                lstInsertParams.Add(new MySqlParameter(strP + "batch_id", strBatchID));
                                lstInsertParams.Add(new MySqlParameter(strP + "sort_id", mcolGoodsChose[intI].RowNo));

                                // A full batch must insert exactly as many rows as were queued, or
                                // the save fails.
                                if (intCountInsert >= MAX_ROW_ALLOW)
                                {
                                    intResult = await ExecuteDetailSqlAsync(tran, strSqlInsert, lstInsertParams);

                                    if (intResult != intCountInsert)
                                    {
                                        return FAIL;
                                    }
                                    intCountInsert = 0;
                                    strSqlInsert = "";
                                    lstInsertParams = new List<MySqlParameter>();
                                }
                            }
                            else
                            {
                                // For a loaded line, pass 1 updates its own row (the source row)
                                // and pass 2 the row GetRowIDStockIn pairs with it; a missing
                                // partner fails the save.
                                if (intJ == 1)
                                    strRowId = mcolGoodsChose[intI].DetailID;
                                else
                                {
                                    strRowIDStockIn = GetRowIDStockIn(mcolGoodsChose[intI].DetailID);
                                    if (strRowIDStockIn == null)
                                    {
                                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30285") + "\n"
                                            + gFun.ReadTextFromLanguage("30213") + mcolGoodsChose[intI].GoodsID);
                                        return FAIL;
                                    }
                                    strRowId = strRowIDStockIn;
                                }

                                intCountUpdate = intCountUpdate + 1;
                                if (strSqlUpdate.Length > 0)
                                {
                                    strSqlUpdate = strSqlUpdate + ";";
                                }

                                string strU = "@u" + intCountUpdate.ToString() + "_";
                                strSqlUpdate = strSqlUpdate + "update stock_io set "
                                    + "voucher_date=" + strU + "voucher_date,warehouse_id=" + strU + "warehouse_id,unit_id =" + strU + "unit_id,qty=" + strU + "qty"
                                    + ",qty_small_unit=" + strU + "qty_small_unit,is_small_unit=" + strU + "is_small_unit"
                                    + ",remark=" + strU + "remark"
                                    + ",batch_id=" + strU + "batch_id"
                                    + ",sort_id=" + strU + "sort_id"
                                    + " where row_id =" + strU + "row_id and owner_id=" + strU + "owner_id";
                                lstUpdateParams.Add(new MySqlParameter(strU + "voucher_date", strVoucherDate));
                                lstUpdateParams.Add(new MySqlParameter(strU + "warehouse_id", strWarehouseID));
                                lstUpdateParams.Add(new MySqlParameter(strU + "unit_id", mcolGoodsChose[intI].UnitID));
                                lstUpdateParams.Add(new MySqlParameter(strU + "qty", strQtyAbs));
                                lstUpdateParams.Add(new MySqlParameter(strU + "qty_small_unit", strQty));
                                lstUpdateParams.Add(new MySqlParameter(strU + "is_small_unit", strSmallQty));
                                lstUpdateParams.Add(new MySqlParameter(strU + "remark", mcolGoodsChose[intI].Remark ?? ""));
                                lstUpdateParams.Add(new MySqlParameter(strU + "batch_id", strBatchID));
                                lstUpdateParams.Add(new MySqlParameter(strU + "sort_id", mcolGoodsChose[intI].RowNo));
                                lstUpdateParams.Add(new MySqlParameter(strU + "row_id", strRowId));
                                lstUpdateParams.Add(new MySqlParameter(strU + "owner_id", gVar.gstrOwnerID));

                                if (intCountUpdate >= MAX_ROW_ALLOW)
                                {
                                    intResult = await ExecuteDetailSqlAsync(tran, strSqlUpdate, lstUpdateParams);
                                    if (intResult < 0)
                                    {
                                        return FAIL;
                                    }
                                    intCountUpdate = 0;
                                    strSqlUpdate = "";
                                    lstUpdateParams = new List<MySqlParameter>();
                                }
                            }

                        }
                    }
                }


                //execute last causing count<500
                if (strSqlInsert.Length > 0)
                {
                    intResult = await ExecuteDetailSqlAsync(tran, strSqlInsert, lstInsertParams);
                    if (intResult < 0)
                    {
                        return FAIL;
                    }
                }

                if (strSqlUpdate.Length > 0)
                {
                    intResult = await ExecuteDetailSqlAsync(tran, strSqlUpdate, lstUpdateParams);
                    if (intResult < 0)
                    {
                        return FAIL;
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
        /// Runs one batched statement on the transaction's connection with its collected parameters
        /// and returns the affected row count; exceptions reach SaveDetail's catch.
        /// </summary>
        private static async Task<int> ExecuteDetailSqlAsync(MySqlTransaction tran, string sql, List<MySqlParameter> lstParams)
        {
            using (MySqlCommand cmd = new MySqlCommand(sql, tran.Connection, tran))
            {
                cmd.CommandTimeout = 100;
                cmd.Parameters.AddRange(lstParams.ToArray());
                return await cmd.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// With chkSynBatchNo ticked, each non-blank batch number typed is copied to every
        /// batch-tracked goods line, including the one being edited.
        /// </summary>
        private void txtBatchNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if ((sender as TextBox).Text.Trim().Length <= 0) return;

                string strBatchNo = (sender as TextBox).Text.Trim();

                if (gVar.SysPara.EnabledBatchNo)
                {
                    if (chkSynBatchNo.IsChecked == true)
                    {
                        for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                        {
                            if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].EnabledBatchNo)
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
        /// Opens the batch selection window modally for the line whose SN is on the image, passing
        /// this control, the line's index and the line itself.
        /// </summary>
        private async void imgSelectBatchNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int intI;
            int intIndexGoodsSearch = -1;
            try
            {
                string strSNOnImage = (sender as Image).Tag.ToString();
                if (strSNOnImage == null || strSNOnImage.Length <= 0) return;
                Mouse.OverrideCursor = Cursors.Wait;
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].SN.Equals(strSNOnImage))
                    {
                        intIndexGoodsSearch = intI;
                        break;
                    }
                }

                if (intIndexGoodsSearch >= 0)
                {
                    var oWindow = new seltalor.GoodsFolder.SelectBatchNoWindow();
                    oWindow.Owner = MainWindow.GetWindow(this);
                    await oWindow.InitAsync(this, 350, intIndexGoodsSearch, mcolGoodsChose[intIndexGoodsSearch]);
                    oWindow.ShowDialog();
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// On Enter, treats the text as a code. With GS1 parsing on, a parsed GS1 string is looked
        /// up by its GTIN and its batch data is passed on. A match adds one unit through AddToCart
        /// without the duplicate prompt, so when duplicates are not allowed a repeated scan raises
        /// the existing line's quantity. It then scrolls, recomputes totals and clears the box for
        /// the next scan. No match opens the selection window with the text.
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
                    if (strKeywords.Length <= 0) return;
                    string strGoodsID = null, strBarcodeToSearch = strKeywords;
                    //gs1
                    if (gVar.SysPara.enabledGs1DatabarExpandedComposite)
                    {
                        oGS1 = sysFun.ParseGS1(strBarcodeToSearch);
                        if (oGS1 != null)
                        {
                            strBarcodeToSearch = oGS1.GTIN;
                        }
                    }

                    strGoodsID = await sysFun.GetGoodsIDFromCode(strBarcodeToSearch);
                    if (strGoodsID != null)
                    {
                        await AddToCart(strGoodsID, 1, blnShowMsgIfExist: false, oGS1: oGS1);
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
        /// Builds an MD5 over the warehouses, date, total and description, and for each goods line
        /// its warehouse, unit, quantities, price, amount and remark, concatenated with no
        /// separators. Only these fields take part; for example, changing the handler or a batch
        /// number alone leaves the hash the same.
        /// </summary>
        private string GetFlagForNeedSave()
        {
            string strFlag = null, strAllData = "";
            try
            {
                if (cboWarehouseFrom.SelectedValue != null)
                {
                    strAllData = cboWarehouseFrom.SelectedValue.ToString();
                }

                if (cboWarehouseTo.SelectedValue != null)
                {
                    strAllData = strAllData + cboWarehouseTo.SelectedValue.ToString();
                }

                if (dateVoucher.SelectedDate.HasValue)
                {
                    strAllData = strAllData + gFun.FormatDate(dateVoucher.SelectedDate.Value);
                }

                strAllData = strAllData + txtTotalQty.Text.ToString().Trim();
                strAllData = strAllData + txtDesc.Text.ToString().Trim();

                //goods
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (mcolGoodsChose[intI].WarehouseID != null) strAllData = strAllData + mcolGoodsChose[intI].WarehouseID;
                        if (mcolGoodsChose[intI].UnitID != null) strAllData = strAllData + mcolGoodsChose[intI].UnitID;
                        if (mcolGoodsChose[intI].OrderQTY != null) strAllData = strAllData + mcolGoodsChose[intI].OrderQTY;
                        if (mcolGoodsChose[intI].QTY != null) strAllData = strAllData + mcolGoodsChose[intI].QTY;
                        if (mcolGoodsChose[intI].DiscPrice != null) strAllData = strAllData + mcolGoodsChose[intI].DiscPrice;
                        if (mcolGoodsChose[intI].Amount != null) strAllData = strAllData + mcolGoodsChose[intI].Amount;
                        if (mcolGoodsChose[intI].Remark != null) strAllData = strAllData + mcolGoodsChose[intI].Remark;

                    }
                }

                strFlag = EncryptClass.GetMd5(strAllData);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strFlag;
        }

        /// <summary>
        /// True when the current hash differs from the one taken after the last load or save; the
        /// new hash is also kept in mstrNewFlagSave.
        /// </summary>
        private bool NeedSave()
        {
            bool blnSave = false;
            try
            {
                mstrNewFlagSave = GetFlagForNeedSave();
                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    blnSave = false;
                }
                else
                {
                    blnSave = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnSave;
        }

        /// <summary>
        /// Turns a just-saved new voucher into an edit screen: renames the tab of menu 350 and
        /// reruns InitAsync in mode 2. mstrID is passed as an argument, so InitAsync clearing the
        /// static field first does not lose the id.
        /// </summary>
        private async Task ChangeFromAddToEdit()
        {
            try
            {
                MainWindow owner = (MainWindow)Window.GetWindow(this);
                string strHeaderContent = gFun.ReadTextFromLanguage("10510");
                owner.TabIsOpened(350).Header = strHeaderContent;

                await this.InitAsync(UPDATE, mstrID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shared by print, preview and export. It checks the active printer for PRINT_SETTING,
        /// drops empty lines, and makes sure the voucher is stored. A new voucher is saved and its
        /// id fetched. An edited one is saved after a prompt, or printed from mcolGoodsOriginal if
        /// the user declines. Both warehouses must be chosen before ExcelHelper.PrintDoc runs. The
        /// finally block re-enables the buttons, opens printer setup when no usable printer was
        /// found, and clears the screen after a new voucher was saved and printed.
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

                if (intPrintType == PRINT_SETTING)
                {
                    // The printer name is read from the local ini with 350 as the entry, and it
                    // must also exist on this machine.
                    string strActivePrinter = gVar.giniLocal.ReadString("active_printer", 350.ToString(), "");
                    if (strActivePrinter.Length <= 0)
                    {
                        blnNotYetSetPrinter = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                        return;
                    }
                    else if (!PrinterClass.ExistedPrinterName(strActivePrinter))
                    {
                        blnNotYetSetPrinter = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                        return;
                    }
                }

                sysFun.RemoveEmptyRows(mcolGoodsChose);
                switch (mintOpType)
                {
                    case INSERT:
                        if (gVar.gUser.ItemTransferAdd == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            if (!await Save(blnShowMsgOfSuccess: false, blnSetCursorToBeNull: false))
                            {
                                return;
                            }
                            mstrID = await GetIDAfterAdd();
                            if (mstrID == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30025"));
                                return;
                            }

                            // Preview and export switch the screen to edit mode first, so the new
                            // voucher number is shown and printed; plain printing keeps insert
                            // mode and clears the screen afterwards.
                            if (intPrintType != PRINT_SETTING)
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

                    case UPDATE:
                        if (gVar.gUser.ItemTransferEdit == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            if (this.NeedSave())
                            {
                                if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    if (!await Save(blnShowMsgOfSuccess: false, blnSetCursorToBeNull: false))
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    // The user declined to save, so the document is printed from
                                    // the lines as last loaded instead of the edited ones.
                                    blnUseOldDataWhenPrint = true;
                                }
                            }
                            strDocNo = txtVoucherNo.Text;
                        }
                        else
                        {
                            strDocNo = txtVoucherNo.Text;
                        }
                        break;

                    default:
                        strDocNo = txtVoucherNo.Text;
                        break;

                }

                if (cboWarehouseFrom.SelectedValue == null)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30287"));
                    return;
                }
                string strSrcWarehouseID = cboWarehouseFrom.SelectedValue.ToString();
                string strSrcWarehouseDesc = cboWarehouseFrom.Text.ToString();

                if (cboWarehouseTo.SelectedValue == null)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30288"));
                    return;
                }
                string strDstWarehouseID = cboWarehouseTo.SelectedValue.ToString();
                string strDstWarehouseDesc = cboWarehouseTo.Text.ToString();

                if (blnUseOldDataWhenPrint)
                {
                    await ExcelHelper.PrintDoc(350, mcolGoodsOriginal, mstrID, intPrintType, null, strDocNo: strDocNo);
                }
                else
                {
                    await ExcelHelper.PrintDoc(350, mcolGoodsChose, mstrID, intPrintType, null, strDocNo: strDocNo);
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
                    // Printer setup is opened by raising btnPrinterSettings' Click event, which
                    // reaches whatever Click handler that button has.
                    btnPrint.Dispatcher.Invoke(() =>
                     {
                         btnPrinterSettings.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                     });

                }
                else if (blnIsAddAndPrint)
                {
                    ClearData(true);
                }

            }
        }

        private async void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, PRINT_PICKUP);
        }

        /// <summary>
        /// Accepts typed text made of digits with at most one dot, and refuses a dot when the box
        /// already holds one; for example, "7" passes, "a" is refused, and "." typed into "1.5" is
        /// refused.
        /// </summary>
        private void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            if (regex.IsMatch(e.Text))
            {
                // A lone "." matches the pattern, so this Contains check is what blocks a second
                // decimal point.
                if (e.Text != "." || !((TextBox)sender).Text.Contains(e.Text))
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Closes the focus gate for txtQty_TextChanged and turns a quantity of exactly zero into
        /// 1; blank or non-numeric text is left for Save to reject.
        /// </summary>
        private void txtQty_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnFocusQty = false;
                string strCurrentQO = (sender as TextBox).Text.Trim();
                if (strCurrentQO.Length > 0 && gFun.IsDecimal(strCurrentQO))
                {
                    if (decimal.Parse(strCurrentQO) == decimal.Zero)
                    {
                        (sender as TextBox).Text = "1";
                        UpdateTotalQty();
                    }
                }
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
                await HandlePrint(sender, e, PRINT_SETTING);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A blank box becomes 0 when it loses focus.
        /// </summary>
        private void txtThisPayment_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as TextBox).Text.Trim().Length <= 0)
            {
                (sender as TextBox).Text = "0";
            }
        }

        /// <summary>
        /// Opens the gate for txtQty_TextChanged and selects the text so typing replaces it.
        /// </summary>
        private void txtQty_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusQty = true;
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Discount rates allow 2 decimal places, while prices and quantities use PriceDP and QtyDP
        /// below.
        /// </summary>
        private void txtDiscountRate_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, 2);
        }

        private void txtDiscPrice_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP);
        }

        /// <summary>
        /// Changing either warehouse rereads stock for every line in both warehouses; a cleared
        /// selection does nothing.
        /// </summary>
        private void cboWarehouseFrom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cboWarehouseFrom.SelectedValue == null) return;
                ReadInventory(true, true, true, true, false, -1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboWarehouseTo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cboWarehouseTo.SelectedValue == null) return;
                ReadInventory(true, true, true, true, false, -1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Asks the main window to open the tab for menu id 351.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            MainWindow owner = (MainWindow)Window.GetWindow(this);
            owner.OpenTab(sender, e, 351);
        }

        /// <summary>
        /// Opens printer setup for menu id 350 as a modal dialog.
        /// </summary>
        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            var oSettingPrinter = new seltalor.Settings.PrinterSetupWindow();
            oSettingPrinter.Owner = MainWindow.GetWindow(this);
            oSettingPrinter.ReceiverData(350);
            oSettingPrinter.ShowDialog();
        }

        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP);
        }

        /// <summary>
        /// Resolves the batch typed on the line whose SN is in the box's Tag. Blank text clears the
        /// batch id, number and source batch stock. Otherwise sysFun.GetOrCreateBatchId is called
        /// without a transaction, and the line's source-warehouse stock for that batch is read, or
        /// cleared when no id comes back or batches are off. The destination batch figure is not
        /// touched here.
        /// </summary>
        private async void txtBatchNo_LostFocus(object sender, RoutedEventArgs e)
        {
            int intIndexGoodsSearch = 0;
            string strSN = null;
            string strBatchNo = "";
            string strSrcWarehouseID = null;
            try
            {
                strSN = (sender as TextBox).Tag.ToString();
                if (strSN == null) return;
                string strCurSN = strSN;
                strBatchNo = (sender as TextBox).Text.Trim().ToString();
                if (cboWarehouseFrom.SelectedValue != null) strSrcWarehouseID = cboWarehouseFrom.SelectedValue.ToString();

                for (intIndexGoodsSearch = 0; intIndexGoodsSearch < mcolGoodsChose.Count; intIndexGoodsSearch++)
                {
                    if (mcolGoodsChose[intIndexGoodsSearch].GoodsID != null && mcolGoodsChose[intIndexGoodsSearch].SN.Equals(strCurSN))
                    {
                        if (strBatchNo.Length <= 0)
                        {
                            mcolGoodsChose[intIndexGoodsSearch].BatchID = null;
                            mcolGoodsChose[intIndexGoodsSearch].BatchNo = null;
                            mcolGoodsChose[intIndexGoodsSearch].BatchNoInventory = null;
                            break;
                        }

                        string strBatchID = await sysFun.GetOrCreateBatchId(null, mcolGoodsChose[intIndexGoodsSearch].GoodsID, 
                            strBatchNo, false, null, "");
                        mcolGoodsChose[intIndexGoodsSearch].BatchID = strBatchID;
                        mcolGoodsChose[intIndexGoodsSearch].BatchNo = strBatchNo;

                        if (gVar.SysPara.EnabledBatchNo && strBatchID != null && strBatchID.Length > 0)
                        {
                            mcolGoodsChose[intIndexGoodsSearch].BatchNoInventory =
                                await InventoryClass.ReadInventory(
                                    mcolGoodsChose[intIndexGoodsSearch].GoodsID,
                                    strSrcWarehouseID,
                                    mcolGoodsChose[intIndexGoodsSearch].UsingSmallUnit,
                                    strBatchID: mcolGoodsChose[intIndexGoodsSearch].BatchID);
                        }
                        else
                        {
                            mcolGoodsChose[intIndexGoodsSearch].BatchNoInventory = null;
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void btnSelectBatchNo_Click(object sender, RoutedEventArgs e)
        {
            sysFun.HandelOnSelectBatchNo(350, this, sender, mcolGoodsChose);
        }

        /// <summary>
        /// Clears the lines, resets the date and asks the main window to open menu 350 in INSERT
        /// mode.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearData(true);
                dateVoucher.SelectedDate = DateTime.Now;
                MainWindow owner = (MainWindow)Window.GetWindow(this);
                int intMenuId = 350;
                owner.OpenTab(sender, e, intMenuId, INSERT);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, PRINT_EXPORT);
        }

        private void txtBatchNo_GotFocus(object sender, RoutedEventArgs e)
        {
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Only flips the first-load flag, which lets txtGoodsName_TextChanged start searching.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
            {
                mblnIsFirstTimeLoading = false;
            }
        }

        /// <summary>
        /// Validates and writes the voucher in one transaction and returns true only after a
        /// commit. Both warehouses must be set and different, at least one goods line must remain
        /// after empty lines are dropped, and every quantity must be non-blank, numeric and
        /// non-zero. The header, the details, the exceed-inventory check and the cost flag update
        /// must each succeed before the commit. Any failure rolls back, and an exception rolls back
        /// and is rethrown to the outer catch, which shows it.
        /// </summary>
        private async Task<bool> Save(bool blnShowMsgOfSuccess = true, bool blnSetCursorToBeNull = true
            , bool blnIsClickedSaveAndNewButton = false, bool blnIsClickedSaveButton = false)
        {
            bool blnFinalSuccess = false;
            string strVoucherNo = "";
            // -1 is stored as the handler when none is selected.
            string strHandledBy = "-1";
            string strId, strSrcWarehouseID, strDstWarehouseID, strVoucherDate, strDesc;
            bool success = false;
            try
            {
                if (cboWarehouseFrom.SelectedValue == null)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30287"));
                    return false;
                }

                strSrcWarehouseID = cboWarehouseFrom.SelectedValue.ToString();

                if (cboWarehouseTo.SelectedValue == null)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30288"));
                    return false;
                }

                strDstWarehouseID = cboWarehouseTo.SelectedValue.ToString();

                if (strSrcWarehouseID.Equals(strDstWarehouseID))
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30291"));
                    return false;
                }

                if (cboHandleBy.SelectedValue != null)
                {
                    strHandledBy = cboHandleBy.SelectedValue.ToString();
                }

                sysFun.RemoveEmptyRows(mcolGoodsChose);
                if (mcolGoodsChose.Count <= 0 || (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null))
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return false;
                }


                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        string strCurQty = mcolGoodsChose[intI].QTY;
                        if (strCurQty.Length <= 0)
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30292"));
                            return false;
                        }

                        if (!gFun.IsDecimal(mcolGoodsChose[intI].QTY))
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11594")
                                + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].SN);
                            return false;
                        }

                        if (decimal.Parse(strCurQty) == 0m)
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30289"));
                            return false;
                        }

                    }
                }

                strDesc = txtDesc.Text.Trim();

                Mouse.OverrideCursor = Cursors.Wait;

                // The save buttons are disabled during the write so a second click cannot start
                // another save; finally re-enables them.
                btnSaveAndNew.IsEnabled = false;
                btnSave.IsEnabled = false;

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            DateTime dtm = dateVoucher.SelectedDate.Value;
                            // A new voucher gets its number inside the transaction; an empty
                            // number returns false without a commit.
                            if (mintOpType == INSERT)
                            {
                                strVoucherNo = await sysFun.GetNewDocNo(tran, gVar.gstrOwnerID, gVar.gUser.UserID,
                                    dateVoucher.SelectedDate.Value, (int)gVar.VoucherType.Transfer);
                                if (strVoucherNo == null || strVoucherNo.Length <= 0)
                                {
                                    return false;
                                }
                                // A new voucher stores the picker's value; an edit combines the
                                // picked date with the time combos, which are visible only in edit
                                // mode.
                                strVoucherDate = gFun.FormatDateTime(dtm);
                            }
                            else
                            {
                                strVoucherDate = sysFun.AddSpecifyTimeToDate(dtm, cboHour, cboMinute, cboSecond);
                            }

                            if (await SaveGoodsTransfer(tran, strSrcWarehouseID, strDstWarehouseID, strHandledBy,
                                strVoucherNo, strVoucherDate, strDesc) >= DONE)
                            {
                                if (mintOpType == INSERT)
                                {
                                    // Id of the header just inserted, read on the same transaction
                                    // so the detail rows point to it.
                                    strId = await MySqlUtil.GetLastInsertIdAsync(tran);
                                }
                                else
                                {
                                    strId = mstrID;
                                }
                                if (await SaveDetail(tran, strSrcWarehouseID, strDstWarehouseID, strVoucherDate, strId) >= DONE)
                                {
                                    // The check runs after the details are written and inside the
                                    // transaction, so a refusal rolls back the header and details
                                    // too.
                                    if(await sysFun.CanContinueIfExceedInventory(tran,mcolGoodsChose))
                                    {
                                        if (await CostClass.UpdateFlagWhenSave(tran,
                                            (int)gVar.VoucherType.Transfer, strId, strVoucherDate,
                                            mstrOldDateTime, mintOpType,
                                            mcolGoodsChose, mcolGoodsRemove, mcolGoodsOriginal))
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
                // HandlePrint passes false so the wait cursor stays on through saving and
                // printing.
                if (blnSetCursorToBeNull)
                {
                    Mouse.OverrideCursor = null;
                }

                btnSaveAndNew.IsEnabled = true;
                btnSave.IsEnabled = true;

                // After a commit: marks the report and query screens for refresh, then clears the
                // screen (Save-and-new), switches a new voucher to edit mode (Save), or in edit
                // mode reloads the lines and resets the dirty hash. Calls from HandlePrint set
                // neither button flag, so a new voucher's screen is left to HandlePrint.
                if (success) //if success
                {
                    blnFinalSuccess = true;
                    gVar.NeedRefresh_InventoryReport = true;
                    gVar.NeedRefresh_InventoryDetail = true;
                    gVar.NeedRefresh_BatchNoList = true;
                    gVar.NeedRefreshGoodsTransferQuery = true;
                    if (mintOpType == INSERT)
                    {
                        if (blnIsClickedSaveAndNewButton)
                        {
                            ClearData(true);
                        }
                        else if (blnIsClickedSaveButton)
                        {
                            mstrID = await GetIDAfterAdd();
                            await ChangeFromAddToEdit();
                        }

                    }
                    else if (mintOpType == UPDATE)
                    {
                        // The removed rows are gone from the database now, so the queue is emptied
                        // before reloading.
                        mcolGoodsRemove.Clear();
                        await LoadDetail(mstrID);
                        mstrNewFlagSave = GetFlagForNeedSave();
                        mstrOldFlagSave = mstrNewFlagSave;
                    }

                    if (blnShowMsgOfSuccess)
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }
                }
            }
            return blnFinalSuccess;
        }

        /// <summary>
        /// Inserts a line through sysFun.InsertRow relative to the line whose SN is on the image,
        /// with quantity 1 and focus in its txtQty box.
        /// </summary>
        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sysFun.InsertRow(grd, mcolGoodsChose, (sender as Image).Tag.ToString(), ref mintSN, 3, txtTotalRows: txtTotalRows, strTextBoxName: "txtQty", strQty: "1");
        }

        /// <summary>
        /// Runs the goods search popup for the typed text, only after the control has loaded and
        /// while the box has focus, so text set from code does not open the popup.
        /// </summary>
        private void txtGoodsName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading) return;
                if (!mblnFoucusGoodsName) return;
                mtxtCurGoodsName = (sender as TextBox);
                string strSNOnTextBox = (sender as TextBox).Tag.ToString();
                int intIndexGoodsSearch = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strSNOnTextBox);

                GridClass.SearchTextBox_TextChanged(sender as TextBox, grd, intIndexGoodsSearch, popSearchGoods, lsvSearchGoods,
                    spResult, txtCurPage, txtTotalPage, txtTotalRecords);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Page scrolling is skipped while the search popup or any combo drop-down is open, leaving
        /// the wheel to them.
        /// </summary>
        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (popSearchGoods.IsOpen || IsDropDownOpen()) return;
            sysFun.ScrollViewerPreviewMouseWheel(sender, e);
        }

        /// <summary>
        /// True as soon as any of the six combos has its drop-down open.
        /// </summary>
        private bool IsDropDownOpen()
        {
            bool blnIsOpen = false;
            try
            {
                if (cboWarehouseFrom.IsDropDownOpen) return true;
                if (cboWarehouseTo.IsDropDownOpen) return true;
                if (cboHandleBy.IsDropDownOpen) return true;
                if (cboHour.IsDropDownOpen) return true;
                if (cboMinute.IsDropDownOpen) return true;
                if (cboSecond.IsDropDownOpen) return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnIsOpen;
        }   

        /// <summary>
        /// Key handling in the goods-name box is left to GridClass, given the index of the box's
        /// line and the popup controls.
        /// </summary>
        private void txtGoodsName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int intIndexGoodsSearch = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, (sender as TextBox).Tag.ToString());

            GridClass.HandletxtGoodsNamePreviewDown(sender, e, grd, intIndexGoodsSearch,
                popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords);
        }

        /// <summary>
        /// Records this box as the popup's owner and its line SN in mintSNPopup, which AddToCart
        /// uses to find the line to replace.
        /// </summary>
        private void txtGoodsName_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFoucusGoodsName = true;
            mtxtCurGoodsName = (sender as TextBox);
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

        /// <summary>
        /// Applies the goods picked in lsvSearchGoods to the line of mtxtCurGoodsName. Picking the
        /// goods the line already has just closes the popup and restores the name. Otherwise
        /// AddToCart replaces the line, keeping its quantity, or 1 if blank. When an empty line was
        /// filled and is the last, a new empty line is added and focus moves to the filled line's
        /// quantity. If AddToCart refuses, for example a duplicate picked from the popup, the popup
        /// stays open on its first row.
        /// </summary>
        private async Task HandleConfirmGoodsPopup( )
        {
            bool blnReplaceOldData = false;
            try
            {
                if (mstrGoodsIDOnListView != null)
                {
                    string strSNOnTextBox = mtxtCurGoodsName.Tag.ToString();
                    int intIndexGoodsSearch = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strSNOnTextBox);

                    blnReplaceOldData = (mcolGoodsChose[intIndexGoodsSearch].GoodsID != null);

                    if (blnReplaceOldData)
                    {
                        if (int.Parse(mstrGoodsIDOnListView) == int.Parse(mcolGoodsChose[intIndexGoodsSearch].GoodsID))
                        {
                            //current goods
                            popSearchGoods.IsOpen = false;
                            // The full name is put back when the box is blank or already shows it.
                            if (mtxtCurGoodsName.Text.Trim().Length <= 0 || mcolGoodsChose[intIndexGoodsSearch].GoodsName.Equals(mtxtCurGoodsName.Text.Trim()))
                            {
                                mtxtCurGoodsName.Text = mcolGoodsChose[intIndexGoodsSearch].GoodsName;
                            }
                            mtxtCurGoodsName.Focus();
                            return;
                        }
                    }

                    string strQty = mcolGoodsChose[intIndexGoodsSearch].QTY;
                    if (strQty == null || strQty.Length <= 0) strQty = "1";
                    if (await AddToCart(mstrGoodsIDOnListView, decimal.Parse(strQty), blnIsFromPopup: true, intSNPopup: mintSNPopup))
                    {
                        if (!blnReplaceOldData && mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null)
                        {
                            // The filled line holds the SN that AddToCart just took from mintSN,
                            // so its index is found before AddEmptyGoodsItem, which takes mintSN
                            // by reference.
                            intIndexGoodsSearch = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSN.ToString());
                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 3, txtTotalRows: txtTotalRows);
                            sysFun.FocusTextBoxOnGrid(grd,intIndexGoodsSearch, "txtQty");
                        }
                        else
                        {
                            mtxtCurGoodsName.Focus();
                        }
                        UpdateTotalQty();
                        sysFun.UpdateAllRowNo(mcolGoodsChose);
                        lsvSearchGoods.ItemsSource = null;
                        popSearchGoods.IsOpen = false;
                    }
                    else
                    {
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
        /// <summary>
        /// Keeps the selected row's goods id for HandleConfirmGoodsPopup.
        /// </summary>
        private void lsv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mstrGoodsIDOnListView = GridClass.lsv_SelectionChanged(sender);
        }

        /// <summary>
        /// Paging reruns the search with the current goods-name text.
        /// </summary>
        private void imgPrevPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ListViewPaging(
                gVar.ENUM_MOVE_PAGE.MOVE_PAGE_PREV,
                sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords,
                mtxtCurGoodsName.Text);
        }

        private void imgNextPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ListViewPaging(
                gVar.ENUM_MOVE_PAGE.MOVE_PAGE_NEXT,
                sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords,
                mtxtCurGoodsName.Text);
        }

        /// <summary>
        /// Grid key handling is skipped while the popup is open, so keys go to the popup.
        /// </summary>
        private void grd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (popSearchGoods.IsOpen) return;
                GridClass.HandleGridPreviewKeyDown(sender, e);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void btnHidePopup_Click(object sender, RoutedEventArgs e)
        {
            popSearchGoods.IsOpen = false;
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            await Save(blnIsClickedSaveButton: true);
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
            sysFun.UpdateDisplayedExpirationToColGoodsChose(sender as DatePicker, mcolGoodsChose);
        }

        /// <summary>
        /// On Enter with GS1 parsing on, a GS1 string typed or scanned into a batch box sets the
        /// batch number and expiration of the line whose SN is in the Tag; other text stays as
        /// typed.
        /// </summary>
        private void txtBatchNo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (!gVar.SysPara.enabledGs1DatabarExpandedComposite) return;

                string strBatchNo = (sender as TextBox).Text.Trim();
                if (strBatchNo.Length <= 0) return;
                GS1Class oGS1 = sysFun.ParseGS1(strBatchNo);
                if (oGS1 != null)
                {
                    sysFun.UpdateBatchNoAndExpiration(mcolGoodsChose, oGS1, (sender as TextBox).Tag.ToString());
                }
            }
        }

        /// <summary>
        /// Shows the picture for the clicked image, passing the popup's list and paging controls
        /// and the current goods-name text.
        /// </summary>
        private void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ShowPic(sender as Image, popSearchGoods, lsvSearchGoods,
                mtxtCurGoodsName.Text, txtCurPage, txtTotalPage, txtTotalRecords);
        }
    }
}
