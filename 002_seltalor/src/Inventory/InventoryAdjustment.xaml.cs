/*
 * Drives the stock-count adjustment voucher screen. It loads a voucher header from stock_count and
 * its lines from stock_io (voucher type 31), keeps every line as a GoodsChoseClass in
 * mcolGoodsChose, and shows one page of that collection at a time in grd. For each line it works
 * out the book inventory as of the chosen deadline and warehouse, the unit cost, the adjustment
 * quantity (counted minus book) and the amount (adjustment times cost), mostly through
 * UpdateInventoryAndCost, which chains UpdateInventory, UpdateUnitCost or UpdateProfitLoss and
 * then UpdateTotal. The warehouse, deadline, voucher ID and operation mode are static fields
 * shared by every instance, and the static UpdateFlag is how a newly chosen warehouse or date is
 * reported back. InitAsync must run first, goods can only be added once a warehouse and deadline
 * exist, and Save writes the header, the lines and the cost flags in one MySQL transaction before
 * reloading the screen in edit mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using MaterialDesignThemes.Wpf;
using seltalor.GoodsFolder;
using seltalor.Settings;
using seltalor.Util;



namespace seltalor.Inventory
{
    /// <summary>
    /// InventoryAdjustment.xaml 的交互逻辑
    /// </summary>
    public partial class InventoryAdjustment : UserControl
    {
        ////grid中各列的顺序
        private const int INDEX_MODEL = 4;

        /// <summary>
        /// Column positions in grd.Columns. They must match the column order declared in the XAML,
        /// because Permission, InitCtrls and SetVisibleBatchNo show or hide columns purely by these
        /// indexes, so a shifted column would hide the wrong one.
        /// </summary>
        private const int INDEX_SPEC = 5;

        /// <summary>
        /// The warehouse column is always collapsed by InitCtrls, because every line shares the
        /// voucher's single warehouse.
        /// </summary>
        private const int INDEX_WAREHOUSE = 7;

        /// <summary>
        /// Batch-number column. SetVisibleBatchNo shows it only when batch numbers are enabled
        /// system-wide and at least one real line uses them.
        /// </summary>
        private const int INDEX_BATCH_NO = 8;

        /// <summary>
        /// The unit cost and amount columns are collapsed by Permission unless the user has the
        /// ViewCost right or is an administrator.
        /// </summary>
        private const int INDEX_UNIT_COST = 11;

        private const int INDEX_AMOUNT = 12;

        /// <summary>
        /// First UDF column. sysFun.InitGridUdf receives this index when it labels the UDF columns
        /// at load time.
        /// </summary>
        private const int INDEX_UDF1 = 14;

        /// <summary>
        /// Barcode column index, handed to sysFun.SetVisibleGridForItemBase together with the model
        /// and spec indexes.
        /// </summary>
        private const int INDEX_BARCODE = 19;

        //仓储
        private static string mstrWarehouseID = null;

        /// <summary>
        /// The warehouse ID and name are static so the static UpdateFlag can write them, which
        /// means every open instance of this control shares one warehouse. InitCtrls clears both,
        /// LoadBaseInfo fills them from the voucher header, LoadDetail and UpdateQty copy them into
        /// each line, and UpdateInventory passes the ID to its inventory query.
        /// </summary>
        private static string mstrWarehouseName = null;        

        //静态变量，是否已经更新了库存量
        private static Boolean mblnNeedUpdateInventory = false;

        //静态变量，是否已经更新了成本价
        private static Boolean mblnNeedUpdateCost = false;

        //交货用的截止日期
        private static DateTime mdtDeadline;

        /// <summary>
        /// mdtDeadline is the cut-off: inventory and cost are read only for records dated on or
        /// before it. This field keeps the deadline as it was when the voucher was loaded.
        /// LoadBaseInfo sets both to the same value, IsDataChanged treats any difference as "every
        /// line changed", and Save passes the formatted old value to CostClass.UpdateFlagWhenSave
        /// alongside the new one.
        /// </summary>
        private static DateTime mdtOldDeadline;

        //单号ID
        public static string mstrID = null;

        /// <summary>
        /// mintOpType and mstrID are public static, so they are shared across instances and
        /// readable from outside. Mode 1 is new, 2 is edit and 3 is view. The mode decides
        /// permissions, whether lines are enabled, whether UpdateQty and UpdateInventoryAndCost do
        /// anything, and whether SaveDocument inserts or updates. mstrID holds the stock_count
        /// row_id; InitAsync sets it for edit and view, and Save sets it after a first insert.
        /// </summary>
        public static int mintOpType = -1;//操作类型，1：新建 2：修改 3：查看

        //记录盘点盈亏表格的下一个序号
        private int mintSN = 0;

        //页面数,从1开始
        private int mintCurPage = 1;

        //每页的行数
        private int mintPageSize = 50;

        //总共有几页
        private int mintTotalPage = 0;

        //mintOpType=2时记录原始标志
        private string mstrOldFlagSave;

        /// <summary>
        /// Fingerprints produced by GetFlagForNeedSave. The old one is captured right after loading
        /// in edit mode, the new one is taken by NeedSave when exporting, and a mismatch means
        /// there are unsaved edits.
        /// </summary>
        private string mstrNewFlagSave;

        //更新进度条委托
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        /// <summary>
        /// Wraps this instance's progressBar.SetValue and is built in InitCtrls. Because the field
        /// is static, ShowProgressBar always updates the bar of whichever instance ran InitCtrls
        /// most recently.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;

        #region #用于更新库存、成本价的线程#
        /// <summary>
        /// Signature shared by BeginThreadDelegate and DoBackgroudWork for the recalculate buttons.
        /// Both invoke their delegates directly or through Dispatcher.Invoke, so the work runs on
        /// the UI thread. mblnIsThreadRunning stops a second recalculation from starting while one
        /// is flagged as running, and mblnNeedEndThread is polled inside UpdateUnitCost and
        /// UpdateProfitLoss to abandon a run.
        /// </summary>
        private delegate void ThreadDelegate(bool blnRecalInventory, bool blnRecalCost);
        //是否已经开启了更新库存、成本价的线程
        private Boolean mblnIsThreadRunning;

        //要求终止线程
        private Boolean mblnNeedEndThread = false;
        #endregion

        #region #列出和移除商品项集合类#
        //列出商品项
        ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();

        //因在单据上删除了商品项，而需要从数据库中删除的数据
        ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();

        //在打开此单的时候原始的商品项集合
        private ObservableCollection<GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<GoodsChoseClass>();
        #endregion
        //在允许输入的datagrid列中获得焦点的部分
        private Boolean mblnFoucusCountQty = false;
        /// <summary>
        /// Deferred-recalculation flag. While a dialog is open, AddInBatch and AddToCart (when
        /// called from the selection window) raise it instead of querying once per item.
        /// SelectGoods and btnImport_Click check it after their dialog closes, run one
        /// UpdateInventoryAndCost, then clear it. mblnFoucusCountQty, just above, is true only
        /// while a counted-quantity box has focus, so txtCountedQty_TextChanged ignores text that
        /// bindings set.
        /// </summary>
        private Boolean mblnNeedUpdateInventoryAndCost = false;

        //品名输入框是否获得焦点
        private Boolean mblnFoucusGoodsName = false;

        //当前的品名输入框
        private TextBox mtxtCurGoodsName;

        //弹出列表中选中的商品ID
        private string mstrGoodsIDOnListView;

        //弹出列表所对应行的序号
        private int mintSNPopup = -1;

        /// <summary>
        /// The control cannot be used until InitAsync runs, because that is where the mode, the
        /// lines, the paging and the progress-bar delegate are set up.
        /// </summary>
        public InventoryAdjustment()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="intOpType">1:新建 2:编辑 3:查看</param>
        /// <param name="strId">单号的ID</param>
        /// <returns></returns>
        public async Task InitAsync(int intOpType, string strId,
            Boolean blnIsReturn = false)
        {
            try
            {
                // The mode is stored before anything else, because InitCtrls, LoadDetail,
                // UpdateQty and Permission all read mintOpType.
                mintOpType = intOpType;

                // The ID is cleared before loading so a reused control does not keep the previous
                // voucher's ID. For edit and view it is reassigned from strId below.
                mstrID = null;
                // InitCtrls also resets the static warehouse fields and clears the lines, so
                // LoadBaseInfo has to run after it.
                InitCtrls();

                //读取udf对应的名称
                sysFun.InitGridUdf(grd, INDEX_UDF1);
                InitVar();

                //显示批号
                SetVisibleBatchNo();

                // A new voucher starts with the collection seeded by sysFun.AddEmptyGoodsItem and
                // with no warehouse or deadline. The user is asked for those the first time goods
                // are added.
                if (mintOpType == 1)
                {
                    //新建要
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 3, txtTotalRows);

                    ShowPage(1);
                }
                else if (mintOpType == 2 || mintOpType == 3)
                {
                    //编辑或查看
                    mstrID = strId;
                    // The header must load before the lines. LoadBaseInfo sets mstrWarehouseID,
                    // mstrWarehouseName and both deadlines, which LoadDetail copies into every
                    // line and UpdateQty relies on.
                    await LoadBaseInfo(mstrID);
                    await LoadDetail(mstrID);

                    // The fingerprint is taken after LoadDetail has filled the grid and the
                    // totals, so it reflects the voucher exactly as loaded. NeedSave later
                    // compares against it.
                    if (mintOpType == 2)
                    {
                        //保存文档标志
                        mstrOldFlagSave = GetFlagForNeedSave();
                    }
                }

                SetCtrlsVisible(intOpType);

                //所有使用文档详细情况的权限都一样
                //mintOpType=1:新建
                //mintOpType=2:编辑
                //mintOpType=3:查看
                Permission(intOpType);

                // The row count is recomputed here because the new-voucher branch never reaches
                // UpdateTotal.
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

        }

        //获取总页数
        private int GetTotalPage()
        {
            // The page count is the number of whole pages plus one for any remainder. For example,
            // 120 lines at 50 per page gives 120/50 = 2 with remainder 20, so 3 pages. An empty
            // collection gives 0 pages. The initial value of 1 is returned only if the calculation
            // throws.
            int intTemp = 1;
            try
            {
                //获得总行数
                int intTotalItems = mcolGoodsChose.Count;

                //先计算出有多少个整页
                intTemp = intTotalItems / mintPageSize;

                //再加上最后不足一页的行数
                if (intTotalItems % mintPageSize > 0)
                {
                    intTemp++;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

            return intTemp;
        }

        //翻页
        private void ShowPage(int intPageDirection)
        {
            try
            {
                // Rebuilds the visible page. intPageDirection is 1 for first, 2 for previous, 3
                // for next, 4 for last, and 5 to keep the current page but clamp it into range,
                // which callers use after adding, removing or jumping to a line. Any other value
                // returns without touching the grid. The wait cursor is always cleared in finally.
                Mouse.OverrideCursor = Cursors.Wait;
                mintTotalPage = GetTotalPage();

                switch (intPageDirection)
                {
                    case 1: //第一页
                        mintCurPage = 1;
                        break;
                    case 3: //下一页
                        mintCurPage++;
                        if (mintCurPage > mintTotalPage)
                        {
                            mintCurPage = mintTotalPage;
                        }
                        break;
                    case 2: //上一页
                        mintCurPage--;
                        if (mintCurPage < 1)
                        {
                            mintCurPage = 1;
                        }
                        break;
                    case 4: //最后一页
                        mintCurPage = mintTotalPage;
                        break;
                    // Case 5 only clamps the page. After deletions the old page can exceed the new
                    // total; for example, page 3 of 3 becomes page 2 when the total drops to 2
                    // pages.
                    case 5:

                        if (mintCurPage > mintTotalPage)
                        {
                            mintCurPage = mintTotalPage;
                        }
                        else if (mintCurPage < 0)
                        {
                            mintCurPage = 1;
                        }

                        break;
                    default:
                        return;
                }

                //显示总页数
                txtCurPageNo.Text = mintCurPage.ToString() + " / " + mintTotalPage.ToString();

                //表格为空时,不好出现页数
                if (mcolGoodsChose.Count == 0)
                {
                    spCurPage.Visibility = Visibility.Hidden;
                }
                else
                {
                    spCurPage.Visibility = Visibility.Visible;
                }

                //如果只有一页，前后按钮都不可见
                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else
                {
                    //如果是第一页，则“第一页”和“上一页”按钮不可见，“下一页”和“最后一页”可见
                    if (mintCurPage == 1)
                    {
                        btnFirstPage.Visibility = Visibility.Hidden;
                        btnPrevPage.Visibility = Visibility.Hidden;
                        btnNextPage.Visibility = Visibility.Visible;
                        btnLastPage.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (mintCurPage > 1 && mintCurPage < mintTotalPage)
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
                    }
                }

                int intSkip = (mintCurPage - 1) * mintPageSize;
                grd.ItemsSource = mcolGoodsChose.Skip(intSkip).Take(mintPageSize).ToList();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }



        /// <summary>
        /// Keeps the first line of each GoodsID and drops later ones. A dropped line that already
        /// has a DetailID is queued in mcolGoodsRemove so SaveDetail deletes its stock_io row. For
        /// example, lines for goods 5, 7 and 5 again (with DetailID 90) leave 5 and 7, and row 90
        /// is queued for deletion. Save calls this before writing. Blank lines (GoodsID null) are
        /// skipped, and GoodsID must parse as an int.
        /// </summary>
        private void RemoveDuplicates()
        {
            try
            {
                HashSet<int> seenItems = new HashSet<int>();
                List<GoodsChoseClass> toBeRemoved = new List<GoodsChoseClass>();
                //检查重复项
                foreach (var item in mcolGoodsChose)
                {
                    // HashSet.Add returns false when the ID has already been seen, and that is
                    // what marks a later duplicate.
                    if ((item.GoodsID != null) && (!seenItems.Add(int.Parse(item.GoodsID))))
                    {
                        toBeRemoved.Add(item);
                        if (!string.IsNullOrEmpty(item.DetailID))
                        {
                            mcolGoodsRemove.Add(item);
                        }
                    }
                }
                // Removal happens after the scan because an ObservableCollection cannot be
                // modified while it is being enumerated. Totals and the page are refreshed only
                // when something was actually removed.
                if (toBeRemoved.Count > 0)
                {
                    //移除重复项
                    foreach (var item in toBeRemoved)
                    {
                        mcolGoodsChose.Remove(item);
                    }
                    UpdateTotal();
                    ShowPage(mintCurPage);
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        //鼠标滚轮在单据明细项的表格上滑动时，不改变表格中的内容；
        //实则，改为由单据明细项的表格的上几级表格（ScrollViewer）捕获
        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }

        public void SetProgressBarVisible(bool blnIsVisible)
        {
            // Showing the bar also resets it to 0, so a new run never starts from the previous
            // run's value.
            if (blnIsVisible)
            {
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);
            }
            else
            {
                progressBar.Visibility = Visibility.Hidden;
            }
        }

        public void ShowProgressBar(double dblProgress)
        {
            // When Dispatcher.Invoke is called on the UI thread at Background priority, the
            // dispatcher first runs higher-priority queued work such as rendering, which lets the
            // bar repaint while UpdateUnitCost loops. mDelegateProgressBar must already exist, so
            // InitCtrls has to have run.
            Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background, ProgressBar.ValueProperty, dblProgress);
        }

        private void Permission(int intOpType)
        {
            try
            {
                // Editing is allowed only when CanAddEdit says so. That one answer shows or hides
                // the deadline picker, the recalculate panel, the keyword box, the goods buttons
                // and Save. View mode always lands in the read-only branch.
                Boolean blnCanSave = CanAddEdit(intOpType);

                txtDesc.IsEnabled = blnCanSave;

                if (blnCanSave)
                {
                    //显示imgDeadline
                    imgDeadline.Visibility = Visibility.Visible;

                    //显示重算库存
                    spReCalculateInventory.Visibility = Visibility.Visible;

                    //显示过滤框
                    txtKeywords.Visibility = Visibility.Visible;

                    //按条码查询开关
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        // The keyword box hint depends on whether barcode lookup is on. The text
                        // is read from the language table by ID.
                        HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10088"));
                    }
                    else
                    {
                        HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10863"));

                    }

                    //显示选择商品
                    btnSelectGoods.Visibility = Visibility.Visible;

                    //显示清空所有商品
                    btnClearAllGoods.Visibility = Visibility.Visible;

                    //显示保存
                    btnSave.Visibility = Visibility.Visible;
                }
                else
                {

                    //隐藏imgDeadline
                    imgDeadline.Visibility = Visibility.Collapsed;

                    //隐藏重算库存
                    spReCalculateInventory.Visibility = Visibility.Collapsed;

                    //隐藏过滤框
                    txtKeywords.Visibility = Visibility.Collapsed;

                    //隐藏选择商品
                    btnSelectGoods.Visibility = Visibility.Collapsed;

                    //隐藏清空所有商品
                    btnClearAllGoods.Visibility = Visibility.Collapsed;

                    //隐藏保存
                    btnSave.Visibility = Visibility.Hidden;
                }

                //设定"导出"
                if ((gVar.gUser.StockCountExport == 1) || (gVar.gUser.IsAdmin == 1))
                {
                    // Export does not depend on edit rights. It needs the export right or admin,
                    // so a user who can only view may still export.
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }

                //设定成本价和金额是否可见
                if ((gVar.gUser.ViewCost == 1) || (gVar.gUser.IsAdmin == 1))
                {
                    // The cost columns and the totals panel are shown or hidden together, so a
                    // user without ViewCost sees neither the unit cost and amount columns nor the
                    // totals panel.
                    grd.Columns[INDEX_UNIT_COST].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Visible;

                    spTotal.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_UNIT_COST].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Collapsed;
                    spTotal.Visibility = Visibility.Collapsed;
                }

                //新建时，不显示"仓库/截止日期"
                if (intOpType == 1)
                {
                    // A new voucher has no warehouse or deadline yet, so this panel stays
                    // collapsed until SelectDeadlineWarehouse makes it visible.
                    spWarehouseAndDeadline.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spWarehouseAndDeadline.Visibility = Visibility.Visible;
                }

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Static, so a caller without a reference to this instance can report a chosen warehouse
        /// and date. Nothing changes when both match the stored values. Otherwise the ID, name and
        /// deadline are all overwritten and mblnNeedUpdateInventory is raised. For example, keeping
        /// the same warehouse but moving the deadline by a day raises the flag, while choosing the
        /// same pair again does nothing. In this code it is the only place that raises the flag;
        /// SelectDeadlineWarehouse clears the flag before its dialog and reads it afterwards.
        /// </summary>
        public static void UpdateFlag(string strWarehouseID, string strWarehouseName, DateTime dateNew)
        {
            try
            {
                //若仓储发生变化或截止日期发生变化，则
                if ((mstrWarehouseID != strWarehouseID) || (mdtDeadline != dateNew))
                {
                    mblnNeedUpdateInventory = true;

                    mstrWarehouseID = strWarehouseID;
                    mstrWarehouseName = strWarehouseName;
                    mdtDeadline = dateNew;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void InitVar()
        {
            // Clears only the voucher ID. InitAsync calls this after InitGridUdf, so any ID set
            // before that point is discarded.
            mstrID = null;
        }

        private Boolean CanAddEdit(int intOpType)
        {
            // Any one of the add, edit or admin rights allows editing, but view mode (3) always
            // returns false. For example, a user with only the add right who opens an existing
            // voucher in edit mode can still edit it.
            if ((gVar.gUser.StockCountAdd == 1) ||
                (gVar.gUser.StockCountEdit == 1) ||
                (gVar.gUser.IsAdmin == 1))
            {
                //查看单据状态权限不相像
                if (intOpType != 3)
                {
                    return true;
                }
            }

            return false;
        }

        private void InitCtrls()
        {
            try
            {
                // Resets per-voucher state before loading: the row counter, the static warehouse,
                // the line collection and the grid source. Nothing from a previously shown voucher
                // survives a reinitialisation.
                GridClass.SetListViewVisible(lsvSearchGoods);

                mintSN = 0;
                txtDesc.MaxLength = 1000;

                mstrWarehouseID = null;
                mstrWarehouseName = null;

                mcolGoodsChose.Clear();

                //按条码查询开关
                if (gVar.SysPara.EnabledBarcode)
                {
                    txtKeywords.Visibility = Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Hidden;
                }

                //设定商品编码，品名不断股
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1, INDEX_MODEL, INDEX_SPEC);

                //不显示仓库列
                grd.Columns[INDEX_WAREHOUSE].Visibility = Visibility.Collapsed;
                // The grid source is dropped until ShowPage assigns the first page snapshot.
                grd.ItemsSource = null;

                // The page size comes from a per-user setting for this screen, with "50" as the
                // default. cboPageSize_SelectionChanged writes it back when the user picks a new
                // size.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(352, "PAGE_SIZE", "50"), 100);
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());

                //更新进度条委托
                mDelegateProgressBar = new UpdateProgressBarDelegate(this.progressBar.SetValue);

                //初始化进度条
                progressBar.Visibility = Visibility.Hidden;

                //权限控制“重单成本”
                if (gVar.gUser.CanViewCost())
                {
                    // The recalculate-cost button follows the user's cost-visibility right,
                    // matching the cost columns in Permission.
                    btnReCalculateCost.Visibility = Visibility.Visible;
                }
                else
                {
                    btnReCalculateCost.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Entry point for a batch-number selection. sysFun.HandleSelectBatchNo applies the chosen
        /// batches from dataTable to the line at intIndex and returns a pair, of which only the
        /// updated row counter is kept. When two or more batches are checked, extra lines exist, so
        /// the row count, row numbers and scroll position are refreshed. Book inventory is then
        /// re-read for every line without touching cost. The result is true when no exception
        /// escaped.
        /// </summary>
        public async Task<bool> AddBatchNo(int intIndex, int intTotalChecked, DataTable dataTable)
        {
            bool success = false;
            try
            {
                //只取返回的序号
                (_, mintSN) = await sysFun.HandleSelectBatchNo(mcolGoodsChose, intIndex, dataTable, mintSN);

                if (intTotalChecked >= 2)
                {
                    txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();

                    //所有goods的序号（mstrGoodsChose们）需要变化
                    sysFun.UpdateAllRowNo(mcolGoodsChose);

                    sysFun.DatagridScrollIntoRow(grd, mcolGoodsChose.Count - 1, false);
                }

                // Arguments in order: update inventory yes, cost no, profit/loss yes, re-read
                // existing inventory yes, re-read existing cost no, no single goods.
                await UpdateInventoryAndCost(true, false, true, true, false, false);

                success = true;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            return success;
        }

        private async Task LoadDetail(string strId)
        {
            //只有编辑时会调用此sql
            string strSql;

            // Replaces the lines with those saved for voucher strId, and also resets the removal
            // queue and the original snapshot, so edits made to a previous voucher cannot leak
            // into this one's save.
            try
            {
                //清空盘点盈亏数据集合
                mcolGoodsChose.Clear();

                mcolGoodsRemove.Clear();
                mcolGoodsOriginal.Clear();

                // The select list grows with the system settings, and the reader below reads the
                // optional columns under the same flags. Adding a column on one side without the
                // other makes dr[...] throw for a missing field.
                strSql = "select distinct stock_io.* ,goods.goods_code,goods.goods_name";

                if (gVar.SysPara.EnabledModel)
                {
                    strSql += ",goods.model";
                }

                if (gVar.SysPara.EnabledSpec)
                {
                    strSql += ",goods.spec";
                }

                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    strSql += " ,goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5";
                }

                if (gVar.SysPara.EnabledBarcode)
                {
                    strSql += ",goods.barcode";
                }

                strSql += ",goods.enabled_batch_no";

                if (gVar.SysPara.EnabledBatchNo)
                {
                    strSql += ",goods_batch_no.batch_no";
                }

                strSql += ",goods.enabled_batch_no,unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name,unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name,goods.enabled_double_units,goods.unit_conversion_rate";

                strSql += " from  goods  inner join stock_io on stock_io.goods_id=goods.goods_id";
                strSql += "  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id ";
                strSql += "  left join unit as unit_b on unit_b.unit_id=goods.big_unit_id ";

                if (gVar.SysPara.EnabledBatchNo)
                {
                    strSql += " left join goods_batch_no on goods_batch_no.batch_id=stock_io.batch_id ";
                }

                // Only voucher-type-31 lines for this owner are read. They are ordered by sort_id
                // and then row_id, so the grid shows lines in the order SaveDetail stored as
                // sort_id.
                strSql = strSql + " where stock_io.voucher_id=" + strId + " and stock_io.voucher_type_id=" + "31" + " and goods.owner_id = " + gVar.gstrOwnerID + " order by stock_io.sort_id asc,stock_io.row_id asc ";

                // mintSN restarts at 0 so the loaded lines get SN 1 to n. SN is the key that grid
                // Tags and helpers such as GetIndexOfmcolGoods use to find a line.
                mintSN = 0;
                string strTemp = null;
                decimal decTemp;
                decimal decAverageUnitCost;

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (var cmd = new MySqlConnector.MySqlCommand(strSql, conn))
                    {
                        cmd.CommandTimeout = 100;

                        using (var dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                GoodsChoseClass oGoods = new GoodsChoseClass();

                                mintSN++;
                                //小数位数的设定
                                oGoods.MaxLengthQty = sysFun.GetMaxLengthQty();

                                // DetailID is stock_io.row_id, and its presence marks a saved
                                // line. SaveDetail updates or deletes such a line instead of
                                // inserting it, and UpdateInventory excludes it from the book
                                // inventory.
                                oGoods.DetailID = dr["row_id"].ToString();
                                oGoods.SN = mintSN.ToString();
                                oGoods.GoodsID = dr["goods_id"].ToString();

                                // Each line takes the header's warehouse, which LoadBaseInfo has
                                // already set.
                                oGoods.WarehouseID = mstrWarehouseID;
                                oGoods.WarehouseName = mstrWarehouseName;
                                oGoods.GoodsCode = dr["goods_code"].ToString();
                                oGoods.GoodsName = dr["goods_name"].ToString();

                                if (gVar.SysPara.EnabledModel)
                                {
                                    oGoods.Model = dr["model"].ToString();
                                }
                                if (gVar.SysPara.EnabledSpec)
                                {
                                    oGoods.Spec = dr["spec"].ToString();
                                }

                                if (gVar.SysPara.EnabledBarcode)
                                {
                                    oGoods.Barcode = dr["barcode"].ToString();
                                }

                                // Batch fields default to none. They are filled only when batch
                                // numbers are enabled and the line's joined batch_no is not NULL,
                                // with batch_id read from stock_io.* itself.
                                oGoods.BatchID = null;
                                oGoods.BatchNo = null;
                                oGoods.EnabledBatchNo = false;


                                if (gVar.SysPara.EnabledBatchNo)
                                {
                                    if (int.Parse(dr["enabled_batch_no"].ToString()) == 1)
                                    {
                                        oGoods.EnabledBatchNo = true;
                                    }

                                    if (!(dr["batch_no"] is DBNull))
                                    {
                                        oGoods.BatchID = dr["batch_id"].ToString();
                                        oGoods.BatchNo = dr["batch_no"].ToString();
                                    }
                                }

                                if (gVar.SysPara.EnabledGoodsUDF)
                                {
                                    if (!(dr["goods_udf1"] is DBNull))
                                    {
                                        oGoods.UDF1 = dr["goods_udf1"].ToString();
                                    }
                                    if (!(dr["goods_udf2"] is DBNull))
                                    {
                                        oGoods.UDF2 = dr["goods_udf2"].ToString();
                                    }
                                    if (!(dr["goods_udf3"] is DBNull))
                                    {
                                        oGoods.UDF3 = dr["goods_udf3"].ToString();
                                    }
                                    if (!(dr["goods_udf4"] is DBNull))
                                    {
                                        oGoods.UDF4 = dr["goods_udf4"].ToString();
                                    }
                                    if (!(dr["goods_udf5"] is DBNull))
                                    {
                                        oGoods.UDF5 = dr["goods_udf5"].ToString();
                                    }

                                }

                                oGoods.SmallUnitID = dr["small_unit_id"].ToString();
                                oGoods.SmallUnitName = dr["small_unit_name"].ToString();

                                // Single-unit goods get a conversion rate of 1 and no big unit, so
                                // later multiplications by UnitConversionRate leave their values
                                // unchanged.
                                if (int.Parse(dr["enabled_double_units"].ToString()) == 0)
                                {
                                    oGoods.EnabledDoubleUnits = false;
                                    oGoods.BigUnitID = null;
                                    oGoods.BigUnitName = null;
                                    oGoods.UnitConversionRate = 1;
                                }
                                else
                                {
                                    oGoods.EnabledDoubleUnits = true;
                                    oGoods.BigUnitID = dr["big_unit_id"].ToString();
                                    oGoods.BigUnitName = dr["big_unit_name"].ToString();
                                    oGoods.UnitConversionRate = gFun.MyRound(decimal.Parse(dr["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                                }

                                // The saved unit_id decides which unit the line displays. If it
                                // matches the small unit, UsingSmallUnit is set; any other value
                                // is treated as the big unit.
                                oGoods.UnitID = dr["unit_id"].ToString();

                                if (oGoods.UnitID.Equals(oGoods.SmallUnitID))
                                {
                                    oGoods.UnitName = oGoods.SmallUnitName;
                                    oGoods.UsingSmallUnit = true;
                                }
                                else
                                {
                                    oGoods.UnitName = oGoods.BigUnitName;
                                    oGoods.UsingSmallUnit = false;
                                }

                                //平均成本
                                decAverageUnitCost = gFun.MyRound(decimal.Parse(dr["avg_unit_cost_su"].ToString()), gVar.SysPara.UnitCostDP);

                                //库存量
                                strTemp = gFun.MyRound(decimal.Parse(dr["qty"].ToString()), gVar.SysPara.QtyDP).ToString();

                                //当前库存量
                                oGoods.Inventory = gFun.MyRound(decimal.Parse(dr["qty_inventory"].ToString()), gVar.SysPara.QtyDP).ToString();

                                //实盘量
                                oGoods.QTYStockCount = gFun.MyRound(decimal.Parse(dr["qty_stock_count"].ToString()), gVar.SysPara.QtyDP).ToString();

                                //修改的库存量
                                oGoods.QTY = strTemp;

                                //成本价--填入小单位时的成本价
                                oGoods.UnitPrice = gFun.Thousands(decAverageUnitCost, gVar.SysPara.UnitCostDP);

                                //金额--填入小单位时的成本价
                                decTemp = gFun.MyRound(decimal.Parse(dr["qty_small_unit"].ToString()), gVar.SysPara.QtyDP);
                                // Amount is the small-unit quantity times the small-unit cost, so
                                // it is correct whatever unit the line displays. For example,
                                // qty_small_unit -24 at a cost of 2.5 gives -60, formatted to
                                // AmountDP.
                                oGoods.Amount = gFun.Thousands(decTemp * decAverageUnitCost, gVar.SysPara.AmountDP);

                                oGoods.Remark = dr["remark"].ToString();



                                // View mode disables each line. IsNewAdded is false so SaveDetail
                                // treats the line as an existing row.
                                if (mintOpType == 3)
                                {
                                    oGoods.IsEnabled = false;
                                }
                                else
                                {
                                    oGoods.IsEnabled = true;
                                }

                                oGoods.IsNewAdded = false;

                                // The unit-switch icon is shown only for two-unit goods on
                                // editable lines.
                                if (oGoods.EnabledDoubleUnits && oGoods.IsEnabled)
                                {
                                    oGoods.IsVisibleForSwitchUnitIcon = true;
                                }
                                else
                                {
                                    oGoods.IsVisibleForSwitchUnitIcon = false;
                                }

                                CurrencyClass.SetCurrencyToGoodsObject(3, oGoods, gVar.PrimaryCurrency);

                                //查找出的商品项加到集合
                                mcolGoodsChose.Add(oGoods);
                            }
                        }
                    }
                }

                //所有goods的序号（mstrGoodsChose们）需要变化
                sysFun.UpdateAllRowNo(mcolGoodsChose);

                //显示批号
                SetVisibleBatchNo();

                //在打开此单的时候原始的商品项集合
                mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);

                // The original snapshot is taken before UpdateQty, so it holds the stored values.
                // In edit mode the adjustment quantities are then recomputed from the stored book
                // and counted quantities, and IsDataChanged later compares lines against that
                // snapshot.
                if (mintOpType==2)
                {
                    UpdateQty(false, null);
                }

                //更新合计
                UpdateTotal();

                ShowPage(1);

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private async Task LoadBaseInfo(string strId)
        {
            string strTemp = null;
            string strSql;

            // Reads the stock_count header row together with its warehouse name. The date is
            // formatted to text in SQL and parsed back with Convert.ToDateTime. mdtOldDeadline is
            // set to the same value, so IsDataChanged sees no date change until the user picks a
            // new one. If no header row is found, nothing on screen or in the static fields is
            // set.
            try
            {
                strSql = "select stock_count.*,warehouse.warehouse_name  ,DATE_FORMAT(voucher_date, '%Y-%m-%d %H:%i:%s')  as voucher_date_new  from stock_count ";
                strSql += " left join warehouse on warehouse.warehouse_id=stock_count.warehouse_id ";
                strSql += " where row_id=" + strId;

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (var cmd = new MySqlConnector.MySqlCommand(strSql, conn))
                    {
                        cmd.CommandTimeout = 100;

                        using (var dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                txtVoucherNo.Text = dr["voucher_no"].ToString();

                                string strWarehouseTemp = dr["warehouse_id"].ToString();
                                strTemp = dr["warehouse_name"].ToString();

                                mstrWarehouseID = strWarehouseTemp;
                                mstrWarehouseName = strTemp;

                                txtWarehouse.Text = strTemp;

                                mdtDeadline = Convert.ToDateTime(dr["voucher_date_new"]);
                                mdtOldDeadline = mdtDeadline;

                                ShowDeadline(mdtDeadline);

                                txtDesc.Text = dr["description"].ToString();

                                //合计
                                txtTotalInventory.Text = gFun.Thousands(decimal.Parse(dr["total_inventory"].ToString()), gVar.SysPara.QtyDP);

                                // The stored totals are shown first. LoadDetail's UpdateTotal then
                                // overwrites them with sums over the loaded lines.
                                txtTotalActualQty.Text = gFun.Thousands(decimal.Parse(dr["total_count"].ToString()), gVar.SysPara.QtyDP);
                                txtTotalQtyOfPL.Text = gFun.Thousands(decimal.Parse(dr["total_qty"].ToString()), gVar.SysPara.QtyDP);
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

        private void txtBatchNo_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        public int GetTotalSelectedGoods()
        {
            // Public wrapper over sysFun.GetTotalRows for the current lines, the same count shown
            // in txtTotalRows.
            return sysFun.GetTotalRows(mcolGoodsChose);
        }

        public Boolean AddInBatch(DataTable dataTable, int msgId = 352)
        {
            int intGoodsID;
            int intIndex;
            Boolean blnSuccess = false;

            // Adds goods from a DataTable that must have a goods_id column. The IDs already on the
            // voucher are collected once, up front. New goods are appended through
            // sysFun.AddItemFromDataSet, and the first failure returns false at once without
            // renumbering. No database recalculation happens here: mblnNeedUpdateInventoryAndCost
            // is raised so the caller's dialog handler recalculates once.
            try
            {
                var seenItems = new HashSet<int>(
                                    mcolGoodsChose
                                    .Where(x => !string.IsNullOrEmpty(x.GoodsID))
                                    .Select(x => int.Parse(x.GoodsID))
                                );

                for (intIndex = 0; intIndex < dataTable.Rows.Count; intIndex++)
                {
                    intGoodsID = int.Parse(dataTable.Rows[intIndex]["goods_id"].ToString());

                    if (!seenItems.Contains(intGoodsID))
                    {
                        // 将商品添加到购物车
                        if (!sysFun.AddItemFromDataSet(msgId, dataTable, intIndex, mcolGoodsChose, ref mintSN))
                        {
                            return false;
                        }

                        if (!mblnNeedUpdateInventoryAndCost)
                            mblnNeedUpdateInventoryAndCost = true;
                    }
                    else
                    {
                        if (msgId == 365)
                        {
                            GoodsChoseClass goodsChoseClass = mcolGoodsChose.FirstOrDefault(x => x.GoodsID != null && int.Parse(x.GoodsID) == intGoodsID);
                            if (goodsChoseClass != null)
                            {
                                goodsChoseClass.QTYStockCount = dataTable.Rows[intIndex]["actual_qty"].ToString();

                                if (!mblnNeedUpdateInventoryAndCost)
                                    mblnNeedUpdateInventoryAndCost = true;
                            }
                        }
                    }
                }

                //排序
                sysFun.UpdateAllRowNo(mcolGoodsChose);

                //更新小计、合计
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();

                // Lines are renumbered and the view returns to page 1 once all rows are in.
                ShowPage(1);

                blnSuccess = true;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

            return blnSuccess;
        }

        public async Task<Boolean> AddToCart(bool blnFromSelectWindows, string strGoodsID, bool blnIsFromPopup = false,
                    int intSNPopup = -1, GS1Class oGS1 = null)
        {
            int intIndex;
            int intPopupIndex = -1;
            bool success = false;

            try
            {
                // Adds one goods line by ID. A goods already on the voucher is refused with a
                // message and false is returned. When the call comes from the search popup, the
                // index of the line being typed into is found from mintSNPopup (set when a
                // goods-name box gets focus), so sysFun.AddItemToListFromDB fills that line
                // instead of appending a new one.
                int intGoodsID = int.Parse(strGoodsID);

                for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    if ((mcolGoodsChose[intIndex].GoodsID != null) && (int.Parse(mcolGoodsChose[intIndex].GoodsID) == intGoodsID))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11628"));
                        return false;
                    }
                }

                //如果是在弹出窗口中改变计价单位，则反向从集合中找到计价单位改变的项的索引
                if (blnIsFromPopup && mintSNPopup >= 0)
                {
                    intPopupIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSNPopup.ToString());
                }

                (success, mintSN) = await sysFun.AddItemToListFromDB(352, mcolGoodsChose, strGoodsID, mintSN, null, gVar.PrimaryCurrency, grd, "0", true,
                                false, blnIsFromPopup, intPopupIndex, 1, false, 1, oGS1, 0);

                if (success)
                {
                    txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                }

                // From the selection window, recalculation is deferred to SelectGoods through the
                // flag. Otherwise lines are renumbered and inventory and cost are fetched at once
                // for this goods only.
                if (blnFromSelectWindows)
                {
                    if (success && !mblnNeedUpdateInventoryAndCost)
                        mblnNeedUpdateInventoryAndCost = true;
                }
                else
                {
                    if (success)
                    {
                        sysFun.UpdateAllRowNo(mcolGoodsChose);

                        // Arguments: inventory yes, cost yes, profit/loss yes, no forced re-read,
                        // single goods strGoodsID.
                        await UpdateInventoryAndCost(true, true, true, false, false, true, int.Parse(strGoodsID));

                        //最好处理这个
                        SetVisibleBatchNo();

                        //批量重算成本
                        if ((btnReCalculateInventory.Visibility != Visibility.Visible) && (mcolGoodsChose.Count > 0))
                        {
                            btnReCalculateInventory.Visibility = Visibility.Visible;
                        }
                    }

                }

                //跳转到最后一个
                if (blnIsFromPopup)
                {
                    //在弹出窗口里的跳转
                    ShowPage(5);
                }
                else
                {
                    // Popup additions keep the current page (5). Other additions jump to the last
                    // page, where appended lines land.
                    ShowPage(4);
                }

                success = true;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            return success;
        }

        private void SetVisibleBatchNo()
        {

            try
            {
                // The batch column is visible only when batch numbers are on and at least one real
                // line has EnabledBatchNo. Otherwise it is collapsed, so it disappears again once
                // the last such line is removed.
                int intIndex;
                Boolean blnExist = false;

                //设定批号的显示
                if (gVar.SysPara.EnabledBatchNo)
                {
                    for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                    {
                        if (mcolGoodsChose[intIndex].GoodsID != null && mcolGoodsChose[intIndex].EnabledBatchNo)
                        {
                            blnExist = true;
                            break;
                        }
                    }

                    if (blnExist)
                    {
                        grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                    }

                }
                else
                {
                    grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

        }

        private async Task ChangeFromAddToEdit()
        {
            try
            {
                // After the first save of a new voucher, the open tab registered under 352 is
                // relabelled and the whole control is reinitialised in edit mode with the new
                // mstrID, so later saves update the voucher instead of inserting another. The
                // window must be a MainWindow or the cast throws.
                MainWindow oParent = (MainWindow)Window.GetWindow(this);

                oParent.TabIsOpened(352).Header = gFun.ReadTextFromLanguage("10513");

                //刷新界面
                await InitAsync(2, mstrID);

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            await Save();
        }

        private void ClearData()
        {

            try
            {
                // Empties the lines and zeroes the totals. mintSN is reset after
                // AddEmptyGoodsItem, so numbering restarts for the next added line.
                mcolGoodsChose.Clear();

                //添加一行空行
                sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 3, txtTotalRows);

                //更新小计
                txtTotalRows.Text = "0";
                txtTotalActualQty.Text = "0";
                txtTotalQtyOfPL.Text = "0";
                txtTotalAmount.Text = "0";
                txtDesc.Text = "";

                mintSN = 0;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        //更新合计金额
        private void UpdateTotal()
        {
            // Sums book inventory, counted quantity, adjustment and amount over the real lines,
            // skipping blank values, and writes the sums formatted into the totals. decimal.Parse
            // accepts the thousands separators that gFun.Thousands adds, so formatted line values
            // still sum. For example, book 10 and 5 with counted 8 and 6 gives totals of 15, 14
            // and -1. SaveDocument stores these text boxes as the header totals.
            int intIndex;
            Decimal decTotalAmountTemp = 0;
            Decimal decTotalOrderQty = 0;
            Decimal decTotalCountedQty = 0;
            Decimal decTotalDifftQty = 0;

            try
            {

                for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    if (mcolGoodsChose[intIndex].GoodsID != null)
                    {
                        if ((mcolGoodsChose[intIndex].Inventory != null) && (mcolGoodsChose[intIndex].Inventory.Trim().Length > 0))
                        {
                            decTotalOrderQty = decTotalOrderQty + decimal.Parse(mcolGoodsChose[intIndex].Inventory);
                        }

                        if ((mcolGoodsChose[intIndex].QTYStockCount != null) && (mcolGoodsChose[intIndex].QTYStockCount.Trim().Length > 0))
                        {
                            decTotalCountedQty = decTotalCountedQty + decimal.Parse(mcolGoodsChose[intIndex].QTYStockCount);
                        }

                        if ((mcolGoodsChose[intIndex].QTY != null) && (mcolGoodsChose[intIndex].QTY.Trim().Length > 0))
                        {
                            decTotalDifftQty = decTotalDifftQty + decimal.Parse(mcolGoodsChose[intIndex].QTY);
                        }

                        //总金额
                        if ((mcolGoodsChose[intIndex].Amount != null) && (mcolGoodsChose[intIndex].Amount.Trim().Length > 0))
                        {
                            decTotalAmountTemp = decTotalAmountTemp + decimal.Parse(mcolGoodsChose[intIndex].Amount);
                        }

                    }
                }

                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                txtTotalInventory.Text = gFun.Thousands(decTotalOrderQty, gVar.SysPara.QtyDP).ToString();
                txtTotalActualQty.Text = gFun.Thousands(decTotalCountedQty, gVar.SysPara.QtyDP).ToString();
                txtTotalQtyOfPL.Text = gFun.Thousands(decTotalDifftQty, gVar.SysPara.QtyDP).ToString();

                txtCodeAndSymbol.Text = gVar.PrimaryCurrency.CurrencySymbol;

                txtTotalAmount.Text = gFun.Thousands(decTotalAmountTemp, gVar.SysPara.AmountDP).ToString();

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        //保存数据是否先效
        private Boolean IsValid()
        {
            // Valid means a warehouse name and a deadline are shown. Callers such as SelectGoods,
            // ReCalculate and the import handler open SelectDeadlineWarehouse when this returns
            // false.
            Boolean blnResult = false;

            try
            {

                if (txtWarehouse.Text.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30346"));
                    return false;
                }

                if (txtDeadline.Text.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10981"));
                    return false;
                }

                blnResult = true;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

            return blnResult;
        }

        private async void SelectGoods(string strKeywords = null)
        {
            string strWarehouseID = null;

            // async void, so callers cannot await it, and errors end in a message box. A missing
            // warehouse or deadline opens the picker instead. The recalculation flag is cleared
            // before the dialog so only additions made while it is open count. The window receives
            // this control, the current row count and the warehouse. After the modal dialog
            // closes, lines still missing inventory or cost are filled in one pass, and finally
            // always re-enables the button.
            try
            {
                if (!IsValid())
                {
                    SelectDeadlineWarehouse();
                    return;
                }

                btnSelectGoods.IsEnabled = false;

                //重新初始化标志
                mblnNeedUpdateInventoryAndCost = false;

                strWarehouseID = mstrWarehouseID;

                //不能超过totalrow
                int intI = 0;
                if (txtTotalRows.Text.Length > 0)
                {
                    intI = int.Parse(txtTotalRows.Text);
                }

                SelectGoodsWindow oWindow = new SelectGoodsWindow();
                oWindow.Owner = (MainWindow)Window.GetWindow(this);

                await oWindow.InitAsync(this, 352, intI, strKeywords, strWarehouseID);
                oWindow.ShowDialog();

                if (mblnNeedUpdateInventoryAndCost)
                {
                    //更新库存量
                    await UpdateInventoryAndCost(true, true, true, false, false);

                    mblnNeedUpdateInventoryAndCost = false;
                }

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                btnSelectGoods.IsEnabled = true;
            }
        }

        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            SelectGoods(txtKeywords.Text.Trim());
        }

        //计算出数格盈亏的值
        private void UpdateQty(bool blnSpecifyGoods, string strGoodsID = null)
        {
            // The adjustment quantity is counted minus book, rounded to QtyDP; for example, book
            // 12 and counted 9.5 gives -2.5. Every visited line is also stamped with the voucher's
            // warehouse. With blnSpecifyGoods, only the first line whose GoodsID equals strGoodsID
            // is processed, and the loop stops there even when its values are missing. Otherwise
            // all lines are processed, and lines with a null or non-numeric value keep their old
            // QTY. View mode changes nothing.
            int intIndex;
            string strInventory;
            string strQTYStockCount;
            decimal decQTY;

            try
            {
                if (mintOpType == 3)
                {
                    return;
                }

                for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    if (mcolGoodsChose[intIndex].GoodsID != null)
                    {
                        if (blnSpecifyGoods)
                        {
                            //由单独的使用盈亏单项的函数调用
                            if (mcolGoodsChose[intIndex].GoodsID.Equals(strGoodsID))
                            {
                                //当前库存量
                                mcolGoodsChose[intIndex].WarehouseID = mstrWarehouseID;
                                mcolGoodsChose[intIndex].WarehouseName = mstrWarehouseName;
                                strInventory = mcolGoodsChose[intIndex].Inventory;

                                //实盘量
                                strQTYStockCount = mcolGoodsChose[intIndex].QTYStockCount;

                                if ((strInventory == null) || (strQTYStockCount == null))
                                {
                                    break;
                                }

                                if ((!gFun.IsDecimal(strInventory)) || (!gFun.IsDecimal(strQTYStockCount)))
                                {
                                    break;
                                }

                                //调整数量
                                decQTY = gFun.MyRound(decimal.Parse(strQTYStockCount) - decimal.Parse(strInventory), gVar.SysPara.QtyDP);
                                mcolGoodsChose[intIndex].QTY = decQTY.ToString();
                                break;
                            }
                        }
                        else
                        {
                            //由调整数量、单位成本的函数调用
                            //仓库
                            mcolGoodsChose[intIndex].WarehouseID = mstrWarehouseID;
                            mcolGoodsChose[intIndex].WarehouseName = mstrWarehouseName;

                            //当前库存量
                            strInventory = mcolGoodsChose[intIndex].Inventory;

                            //实盘量
                            strQTYStockCount = mcolGoodsChose[intIndex].QTYStockCount;

                            //只有当前库存量，实盘量能正确读出时，才需要计算调整数量
                            if (strInventory != null && strQTYStockCount != null)
                            {
                                //调整数量
                                if (gFun.IsDecimal(strInventory) && gFun.IsDecimal(strQTYStockCount))
                                {
                                    decQTY = gFun.MyRound(decimal.Parse(strQTYStockCount) - decimal.Parse(strInventory), gVar.SysPara.QtyDP);
                                    mcolGoodsChose[intIndex].QTY = decQTY.ToString();
                                }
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

        //批量计算库存量
        private async Task<Boolean> UpdateInventory(string strDeadline,
            Boolean blnNeedUpdateInventory, Boolean blnReupdateInventoryIfExist, Boolean blnSpecifyGoods = false, int intSpecifyGoodsID = -1)
        {
            // Fetches book inventory as of the deadline for the selected lines. A line is selected
            // when it is the given goods, or, on whole-list runs, when its inventory is empty or
            // blnReupdateInventoryIfExist is set. Its GoodsID goes into an IN list and its
            // DetailID into an exclusion list, so this voucher's own saved stock_io rows do not
            // count toward the book figure; when batch lines exist, a per-batch condition is added
            // too. Returns true without querying when blnNeedUpdateInventory is false or nothing
            // is selected.
            int intTempGoodsID;
            int intInventoryIndex;

            Boolean blnFound;
            Boolean success = false;

            //所有的相关的商品的ID集合必须用“（）”包裹起来
            string strAllGoodsIDs = "";
            string strAllExcludedRowID = "";
            string strWhere = "";

            string strWhereGoodsBatchNo;
            string strWhereExcludeRowID;
            DataTable dtblInventoryQty = null;

            try
            {
                //recordId是以前的主键（对应voucher_id)，row_id是明细项的主键

                if (blnNeedUpdateInventory)
                {
                    //是否存在有批号商品
                    Boolean blnExistBatchNo=false;

                    // Whole-list runs scan for any batch line up front. A single-goods run decides
                    // this from that goods' own line inside the loop.
                    if (gVar.SysPara.EnabledBatchNo && !blnSpecifyGoods)
                    {
                        for (int intG = 0; intG < mcolGoodsChose.Count; intG++)
                        {
                            if (mcolGoodsChose[intG].GoodsID != null && mcolGoodsChose[intG].EnabledBatchNo && mcolGoodsChose[intG].BatchNo != null)
                            {
                                blnExistBatchNo = true;
                                break;
                            }
                        }
                    }


                    for (intInventoryIndex = 0; intInventoryIndex < mcolGoodsChose.Count; intInventoryIndex++)
                    {
                        if (mcolGoodsChose[intInventoryIndex].GoodsID != null)
                        {
                            blnFound = false;

                            //是否找到了，若能找到。则只对该项进行更新库存
                            if (blnSpecifyGoods)
                            {
                                //非常重要，若是已删除且序号为1（第一行）,则GoodsID为null
                                intTempGoodsID = int.Parse(mcolGoodsChose[intInventoryIndex].GoodsID);
                                if (intTempGoodsID == intSpecifyGoodsID)
                                {
                                    blnFound = true;

                                    if (mcolGoodsChose[intInventoryIndex].EnabledBatchNo && mcolGoodsChose[intInventoryIndex].BatchNo != null)
                                    {
                                        blnExistBatchNo = true;
                                    }
                                }

                            }
                            else
                            {
                                if ((mcolGoodsChose[intInventoryIndex].Inventory == null || !(mcolGoodsChose[intInventoryIndex].Inventory.Length > 0))
                                    || blnReupdateInventoryIfExist
                                    )
                                {
                                    blnFound = true;
                                }
                            }

                            if (blnFound)
                            {
                                //表示第1个商品时此值的长度=0，其他的商品ID间用“，”隔开。
                                if (strAllGoodsIDs.Length > 0)
                                {
                                    strAllGoodsIDs = strAllGoodsIDs + ",";
                                }
                                strAllGoodsIDs = strAllGoodsIDs + mcolGoodsChose[intInventoryIndex].GoodsID;

                                //排除掉要修改的那个detail
                                if ((mcolGoodsChose[intInventoryIndex].DetailID != null))
                                {
                                    if (strAllExcludedRowID.Length > 0)
                                    {
                                        strAllExcludedRowID = strAllExcludedRowID + ",";
                                    }
                                    strAllExcludedRowID = strAllExcludedRowID + mcolGoodsChose[intInventoryIndex].DetailID;
                                }

                                if (blnExistBatchNo)
                                {
                                    if (mcolGoodsChose[intInventoryIndex].EnabledBatchNo && mcolGoodsChose[intInventoryIndex].BatchNo != null)
                                    {
                                        if (strWhere.Length > 0)
                                        {
                                            strWhere = strWhere + " or ";
                                        }

                                        // A batch the user typed may not have an ID yet, so it is
                                        // looked up by goods and batch number before the condition
                                        // is built.
                                        if (mcolGoodsChose[intInventoryIndex].BatchID == null)
                                        {
                                            mcolGoodsChose[intInventoryIndex].BatchID = await sysFun.GetBatchID(mcolGoodsChose[intInventoryIndex].GoodsID, mcolGoodsChose[intInventoryIndex].BatchNo);
                                        }

                                        strWhere = strWhere + "(goods_id=" + mcolGoodsChose[intInventoryIndex].GoodsID + " and batch_id=" + mcolGoodsChose[intInventoryIndex].BatchID + ")";
                                    }
                                }
                            }
                        }
                    }

                    // Example: goods 5 and 7 with saved rows 90 and 91, where goods 5 uses batch
                    // 3, give the IDs "(5,7)", the exclusions "(90,91)", the filter " and
                    // ((goods_id=5 and batch_id=3))", and then a date filter on voucher_date<= the
                    // quoted deadline followed by " and stock_io.row_id not in (90,91)".
                    if (strAllGoodsIDs.Length > 0)
                    {
                        strAllGoodsIDs = "(" + strAllGoodsIDs + ")";
                    }
                    if (strAllExcludedRowID.Length > 0)
                    {
                        strAllExcludedRowID = "(" + strAllExcludedRowID + ")";
                    }

                    if (strAllGoodsIDs.Length > 0)
                    {
                        if (strWhere.Length > 0)
                        {
                            strWhere = " and (" + strWhere + ")";
                        }

                        strWhereGoodsBatchNo = strWhere;

                        strWhereExcludeRowID = strWhere + " and voucher_date<=" + gFun.SngQuote(strDeadline);
                        if (strAllExcludedRowID.Length > 0)
                        {
                            strWhereExcludeRowID = strWhereExcludeRowID + " and stock_io.row_id not in " + strAllExcludedRowID;
                        }

                        // InventoryClass.GetInventoryQtyInBaseUnit returns rows with goods_id and
                        // inventory_qty_su, a quantity in small units.
                        dtblInventoryQty = await InventoryClass.GetInventoryQtyInBaseUnit(mstrWarehouseID, strAllGoodsIDs, null, strWhereGoodsBatchNo, strWhereExcludeRowID, null, null, null, "1", null, null);

                        if ((dtblInventoryQty.Rows.Count > 0))
                        {
                            for (int intI = 0; intI < dtblInventoryQty.Rows.Count; intI++)
                            {
                                int intGoodsID = int.Parse(dtblInventoryQty.Rows[intI]["goods_id"].ToString());

                                for (intInventoryIndex = 0; intInventoryIndex < mcolGoodsChose.Count; intInventoryIndex++)
                                {
                                    if (mcolGoodsChose[intInventoryIndex].GoodsID != null && int.Parse(mcolGoodsChose[intInventoryIndex].GoodsID) == intGoodsID)
                                    {
                                        // Each result row updates only the first line with that
                                        // goods ID. The raw small-unit figure is kept in
                                        // InventorySmallUnit. The displayed Inventory is formatted
                                        // in small units, or converted by
                                        // InventoryClass.ConvertToLargeUnit using the conversion
                                        // rate and unit names for big-unit lines.
                                        decimal result = decimal.Parse(dtblInventoryQty.Rows[intI]["inventory_qty_su"].ToString());
                                        //企业管理需要Inventory的小单位信息备用
                                        mcolGoodsChose[intInventoryIndex].InventorySmallUnit = result.ToString();

                                        if(mcolGoodsChose[intInventoryIndex].UsingSmallUnit)
                                        {
                                            mcolGoodsChose[intInventoryIndex].Inventory = gFun.Thousands(result, gVar.SysPara.QtyDP);
                                        }
                                        else
                                        {
                                            mcolGoodsChose[intInventoryIndex].Inventory= InventoryClass.ConvertToLargeUnit(result,
                                                                            mcolGoodsChose[intInventoryIndex].UnitConversionRate,
                                                                           mcolGoodsChose[intInventoryIndex].SmallUnitName,
                                                                           mcolGoodsChose[intInventoryIndex].BigUnitName);
                                        }

                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                success = true;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

            return success;
        }


        private async Task<bool> UpdateUnitCost(string strDeadline,
            Boolean blnNeedUpdateCost, Boolean blnReupdateCostIfExist, bool blnSpecifyGoods = false, int intSpecifyGoodsID = -1)
        {

            // Fills the unit cost for the selected lines as of the deadline and recomputes their
            // adjustment and amount. Selection mirrors UpdateInventory: the given goods, or lines
            // with no cost, or all lines when blnReupdateCostIfExist is set. It first runs
            // CostClass.CaculateAllCost for those goods. It then reads from stock_io, per goods,
            // the rows carrying the latest voucher_date on or before the deadline, newest row_id
            // first, and takes avg_unit_cost_su. Returns true at once when cost is not requested
            // or nothing is selected, and false if cost calculation fails or a stop is requested.
            int intInventoryIndex;
            int intCostIndex;
            int intTempGoodsID;
            string strAllGoodsIDs = "";
            Boolean blnFound = false;
            Boolean success = false;

            try
            {
                if (!blnNeedUpdateCost)
                {
                    return true;
                }

                //计算一系列商品的成本
                for (intInventoryIndex = 0; intInventoryIndex < mcolGoodsChose.Count; intInventoryIndex++)
                {
                    if (mcolGoodsChose[intInventoryIndex].GoodsID != null)
                    {
                        blnFound = false;
                        if (blnSpecifyGoods)
                        {
                            intTempGoodsID = int.Parse(mcolGoodsChose[intInventoryIndex].GoodsID);
                            if (intTempGoodsID == intSpecifyGoodsID)
                            {
                                blnFound = true;
                            }
                        }
                        else
                        {
                            if ((mcolGoodsChose[intInventoryIndex].UnitPrice == null || !(mcolGoodsChose[intInventoryIndex].UnitPrice.Length > 0))
                            || blnReupdateCostIfExist
                            )
                            {
                                blnFound = true;
                            }

                        }

                        if (blnFound)
                        {
                            //表示第1个商品时此值的长度=0，其他的商品ID间用“，”隔开。
                            if (strAllGoodsIDs.Length > 0)
                            {
                                strAllGoodsIDs = strAllGoodsIDs + ",";
                            }
                            strAllGoodsIDs = strAllGoodsIDs + mcolGoodsChose[intInventoryIndex].GoodsID;

                            if (blnSpecifyGoods)
                            {
                                break;
                            }
                        }
                    }
                }

                //所有的相关的商品的ID集合必须用“（）”包裹起来
                if (strAllGoodsIDs.Length <= 0)
                {
                    return true;
                }

                strAllGoodsIDs = "(" + strAllGoodsIDs + ")";

                if (!await CostClass.CaculateAllCost(352, this, true, strAllGoodsIDs))
                {
                    return false;
                }

                //cost表中需要获得截止日期之前（含截止日期）的加权平均成本
                //ACost表中需要获得截止日期之前（含截止日期）的日期最大的那行记录的加权平均成本
               
                DataTable dtblUnitCost = await MySqlUtil.GetDataTableAsync("select s.goods_id,s.voucher_date as latest_date,s.avg_unit_cost_su  from stock_io s "
                 + " where s.owner_id=" + gVar.gstrOwnerID + " and s.goods_id in " + strAllGoodsIDs
                 + " and s.voucher_date=(select max(t.voucher_date) from stock_io t where t.owner_id=s.owner_id and t.goods_id=s.goods_id"
                 + " and t.voucher_date<=" + gFun.SngQuote(strDeadline) + ") order by s.goods_id,s.row_id desc ");

                //从截止日期最大的那条记录的成本价，它有可能是上月的，
                //给商品表批量的商品的设置一个成本，从大到小，否则大的可能不会生效
                int intI = 0;
                int iGoodsId;
                decimal decGoodsPrice;
                string strGoodsPrice;
                string strGoodsID;
                Boolean blnFoundItem;

                // First pass, driven by the query result: each result row sets the cost on the
                // first matching line. A blank cost falls back to GetInitialCostOrPurchasePrice.
                // Otherwise the small-unit cost is used as is, or multiplied by the conversion
                // rate for big-unit lines; for example, 2.5 per piece with 12 pieces per box shows
                // 30 per box.
                while (intI < dtblUnitCost.Rows.Count)
                {
                    iGoodsId = int.Parse(dtblUnitCost.Rows[intI]["goods_id"].ToString());
                    strGoodsID = iGoodsId.ToString();
                    blnFoundItem = false;

                    //查找整个集合，若存在商品就更新
                    blnFound = false;

                    for (intCostIndex = 0; intCostIndex < mcolGoodsChose.Count; intCostIndex++)
                    {
                        if (mcolGoodsChose[intCostIndex].GoodsID != null && int.Parse(mcolGoodsChose[intCostIndex].GoodsID) == iGoodsId)
                        {
                            blnFoundItem = true;
                            decGoodsPrice = 0;

                            strGoodsPrice = dtblUnitCost.Rows[intI]["avg_unit_cost_su"].ToString();
                            if (strGoodsPrice == null || strGoodsPrice.Length <= 0)
                            {
                                decGoodsPrice = await GetInitialCostOrPurchasePrice(strGoodsID, mstrWarehouseID);
                            }
                            else
                            {
                                if(mcolGoodsChose[intCostIndex].UsingSmallUnit)
                                {
                                    decGoodsPrice = decimal.Parse(strGoodsPrice);
                                }
                                else
                                {
                                    decGoodsPrice = decimal.Parse(strGoodsPrice) * mcolGoodsChose[intCostIndex].UnitConversionRate;
                                }
                            }

                            mcolGoodsChose[intCostIndex].UnitPrice = gFun.Thousands(decGoodsPrice, gVar.SysPara.UnitCostDP);
                            break;
                        }
                    }

                    if (!blnFoundItem)
                    {
                        decGoodsPrice = await GetInitialCostOrPurchasePrice(strGoodsID, mstrWarehouseID);
                        mcolGoodsChose[intCostIndex].UnitPrice = decGoodsPrice.ToString();
                    }


                    // Adjustment and amount are recomputed only when counted quantity, book
                    // inventory and cost are all present. For example, counted 8, book 10 and cost
                    // 30 give an adjustment of -2 and an amount of -60.
                    if ((mcolGoodsChose[intCostIndex].QTYStockCount != null) && (mcolGoodsChose[intCostIndex].QTYStockCount.Length > 0) && (mcolGoodsChose[intCostIndex].Inventory != null) && (mcolGoodsChose[intCostIndex].Inventory.Length > 0) && (mcolGoodsChose[intCostIndex].UnitPrice != null) && (mcolGoodsChose[intCostIndex].UnitPrice.Length > 0))
                    {
                        if (mblnNeedEndThread)
                        {
                            return false;
                        }

                        mcolGoodsChose[intCostIndex].QTY = gFun.MyRound(decimal.Parse(mcolGoodsChose[intCostIndex].QTYStockCount) - decimal.Parse(mcolGoodsChose[intCostIndex].Inventory), gVar.SysPara.QtyDP).ToString();
                        decGoodsPrice = decimal.Parse(mcolGoodsChose[intCostIndex].UnitPrice);

                        mcolGoodsChose[intCostIndex].Amount = gFun.Thousands(decimal.Parse(mcolGoodsChose[intCostIndex].QTY) * decGoodsPrice, gVar.SysPara.AmountDP);
                    }

                    if (!blnSpecifyGoods)
                    {
                        //显示进度条
                        double dblTemp = Convert.ToDouble((intCostIndex + 1) * 100 / mcolGoodsChose.Count);
                        // The percentage uses integer division before conversion: the 25th of 50
                        // lines gives 25*100/50 = 50, and the 1st of 3 gives 33.
                        ShowProgressBar(dblTemp);
                    }

                    if (blnSpecifyGoods && blnFound)
                    {
                        break;
                    }

                    if (mblnNeedEndThread)
                    {
                        return false;
                    }
                    intI++;
                }

                //判断是否要退出循环--不可以少了此判断，否则dtblUnitCost.Rows.Count可能=0，则会出现iIndex变量对应的值不对的问题
                for (intCostIndex = 0; intCostIndex < mcolGoodsChose.Count; intCostIndex++)
                {
                    // Second pass, driven by the lines: every selected line (every line on a
                    // whole-list run) looks its goods up in the query result. Goods with no
                    // stock_io row before the deadline therefore still get a cost from
                    // GetInitialCostOrPurchasePrice, and their adjustment and amount are
                    // recomputed the same way.
                    if (mcolGoodsChose[intCostIndex].GoodsID != null)
                    {
                        blnFound = false;
                        strGoodsID = mcolGoodsChose[intCostIndex].GoodsID;
                        iGoodsId = int.Parse(strGoodsID);

                        if (blnSpecifyGoods)
                        {
                            if (iGoodsId == intSpecifyGoodsID)
                            {
                                blnFound = true;
                            }
                        }
                        else
                        {
                            blnFound = true;
                        }

                        if (blnFound)
                        {
                            blnFoundItem = false;

                            //查找整个集合，若存在商品就更新
                            for (intI = 0; intI < dtblUnitCost.Rows.Count; intI++)
                            {
                                if (int.Parse(dtblUnitCost.Rows[intI]["goods_id"].ToString()) == iGoodsId)
                                {
                                    blnFoundItem = true;
                                    decGoodsPrice = 0;

                                    strGoodsPrice = dtblUnitCost.Rows[intI]["avg_unit_cost_su"].ToString();
                                    if (strGoodsPrice == null || strGoodsPrice.Length <= 0)
                                    {
                                        decGoodsPrice = await GetInitialCostOrPurchasePrice(strGoodsID, mstrWarehouseID);
                                    }
                                    else
                                    {
                                        if(mcolGoodsChose[intCostIndex].UsingSmallUnit)
                                        {
                                            decGoodsPrice = decimal.Parse(strGoodsPrice);
                                        }
                                        else
                                        {
                                            decGoodsPrice = decimal.Parse(strGoodsPrice) * mcolGoodsChose[intCostIndex].UnitConversionRate;
                                        }
                                    }

                                    mcolGoodsChose[intCostIndex].UnitPrice = gFun.Thousands(decGoodsPrice, gVar.SysPara.UnitCostDP);
                                    break;
                                }
                            }

                            if (!blnFoundItem)
                            {
                                decGoodsPrice = await GetInitialCostOrPurchasePrice(strGoodsID, mstrWarehouseID);
                                mcolGoodsChose[intCostIndex].UnitPrice = decGoodsPrice.ToString();
                            }

                            if ((mcolGoodsChose[intCostIndex].QTYStockCount != null) && (mcolGoodsChose[intCostIndex].QTYStockCount.Length > 0) && (mcolGoodsChose[intCostIndex].Inventory != null) && (mcolGoodsChose[intCostIndex].Inventory.Length > 0) && (mcolGoodsChose[intCostIndex].UnitPrice != null) && (mcolGoodsChose[intCostIndex].UnitPrice.Length > 0))
                            {
                                if (mblnNeedEndThread)
                                {
                                    return false;
                                }

                                mcolGoodsChose[intCostIndex].QTY = gFun.MyRound(decimal.Parse(mcolGoodsChose[intCostIndex].QTYStockCount) - decimal.Parse(mcolGoodsChose[intCostIndex].Inventory), gVar.SysPara.QtyDP).ToString();
                                decGoodsPrice = decimal.Parse(mcolGoodsChose[intCostIndex].UnitPrice);

                                mcolGoodsChose[intCostIndex].Amount = gFun.Thousands(decimal.Parse(mcolGoodsChose[intCostIndex].QTY) * decGoodsPrice, gVar.SysPara.AmountDP);
                            }

                        }

                        if (!blnSpecifyGoods)
                        {
                            //显示进度条
                            double dblTemp = Convert.ToDouble((intCostIndex + 1) * 100 / mcolGoodsChose.Count);
                            ShowProgressBar(dblTemp);
                        }

                        if (blnSpecifyGoods && blnFound)
                        {
                            break;
                        }

                        if (mblnNeedEndThread)
                        {
                            return false;
                        }

                    }
                }

                success = true;

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

            return success;
        }

        private Boolean UpdateProfitLoss(Boolean blnNeedUpdateProfitLoss, bool blnSpecifyGoods = false, int intSpecifyGoodsID = -1)
        {
            // Recomputes adjustment and amount from the values already on the lines, without any
            // query, for all lines or only the first line of the given goods. Lines missing the
            // counted or book quantity are left alone. Otherwise UnitPrice must parse as a number;
            // an empty price makes the parse throw, and the method reports the error and returns
            // false. It also returns false early when a stop is requested.
            int intIndex;
            Boolean blnFound;

            Boolean blnResult = false;
            decimal decGoodsPrice;

            try
            {
                for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    if (mcolGoodsChose[intIndex].GoodsID != null)
                    {
                        if (blnSpecifyGoods)
                        {
                            if (int.Parse(mcolGoodsChose[intIndex].GoodsID) == intSpecifyGoodsID)
                            {
                                blnFound = true;
                            }
                            else
                            {
                                blnFound = false;
                            }
                        }
                        else
                        {
                            blnFound = true;
                        }

                        if (blnFound)
                        {
                            if ((mcolGoodsChose[intIndex].QTYStockCount != null) && (mcolGoodsChose[intIndex].QTYStockCount.Length > 0) && (mcolGoodsChose[intIndex].Inventory != null) && (mcolGoodsChose[intIndex].Inventory.Length > 0))
                            {
                                mcolGoodsChose[intIndex].QTY = gFun.MyRound(decimal.Parse(mcolGoodsChose[intIndex].QTYStockCount) - decimal.Parse(mcolGoodsChose[intIndex].Inventory), gVar.SysPara.QtyDP).ToString();
                                decGoodsPrice = decimal.Parse(mcolGoodsChose[intIndex].UnitPrice);

                                mcolGoodsChose[intIndex].Amount = gFun.Thousands(decimal.Parse(mcolGoodsChose[intIndex].QTY) * decGoodsPrice, gVar.SysPara.AmountDP);
                            }

                            if (blnSpecifyGoods)
                            {
                                break;
                            }
                        }

                        if (mblnNeedEndThread)
                        {
                            return false;
                        }
                    }

                }

                blnResult = true;

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

            return blnResult;
        }

        private async Task<bool> UpdateInventoryAndCost(bool blnNeedUpdateInventory,
            bool blnNeedUpdateCost,
            bool blnNeedUpdateProfitLoss = true,
            bool blnReupdateInventoryIfExist = false,
            bool blnReupdateCostIfExist = false,
            bool blnSpecifyGoods = false, int intSpecifyGoodsID = -1)
        {
            // Central recalculation used by every edit path. In view mode, without a warehouse, or
            // with no lines, nothing runs and false is returned. Inventory is fetched first
            // because the cost step recomputes adjustments from it. The cost step already
            // recomputes adjustment and amount, so UpdateProfitLoss runs only when cost is not
            // requested. Whole-list runs show progress and rebuild the page snapshot; single-goods
            // runs from typing or batch edits do neither. Totals are always refreshed. The cursor
            // is cleared in finally, but the progress bar is hidden only on success.
            bool success = false;

            string strDeadline;

            try
            {

                if (mintOpType == 3)
                {
                    return false;
                }

                if (mstrWarehouseID == null || mstrWarehouseID.Length <= 0)
                {
                    return false;
                }

                if (mcolGoodsChose.Count == 0)
                {
                    return false;
                }

                if (!blnSpecifyGoods)
                {
                    progressBar.Visibility = Visibility.Visible;
                    ShowProgressBar(0);
                }

                Mouse.OverrideCursor = Cursors.Wait;

                // The deadline is formatted once and passed to both queries, so inventory and cost
                // use the same cut-off.
                strDeadline = gFun.FormatDateTime(mdtDeadline, false, false);

                if (!await UpdateInventory(strDeadline,blnNeedUpdateInventory, blnReupdateInventoryIfExist, blnSpecifyGoods, intSpecifyGoodsID))
                {
                    return false;
                }

                if (blnNeedUpdateCost)
                {
                    if (!await UpdateUnitCost(strDeadline, blnNeedUpdateCost, blnReupdateCostIfExist, blnSpecifyGoods, intSpecifyGoodsID))
                    {
                        return false;
                    }
                }
                else if (blnNeedUpdateProfitLoss == true)
                {
                    if (!UpdateProfitLoss(blnNeedUpdateProfitLoss, blnSpecifyGoods,intSpecifyGoodsID))
                    {
                        return false;
                    }
                }

                if (!blnSpecifyGoods)
                {
                    ShowPage(5);
                }

                UpdateTotal();

                success = true;

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;

                if (success)
                {
                    progressBar.Visibility = Visibility.Hidden;
                }
            }

            return success;
        }

        private async Task<decimal> GetInitialCostOrPurchasePrice(string strGoodsID, string strWarehouseID)
        {

            // Fallback cost for goods without a usable average cost. It uses the goods' initial
            // unit cost from goods_initial when that is present and non-zero, otherwise the goods'
            // purchase price, both rounded to UnitCostDP. For example, an initial cost of NULL or
            // 0 with a purchase price of 8 gives 8. When no goods row is found, the result is 0.
            decimal decAvgUnitCost = 0;

            string strSql;
            bool foundPrice;
            try
            {
                //先查找初始成本，若没有初始成本则查找采购价
                strSql = "select goods.purchase_price, goods_initial.initial_unit_cost "
                    + " from goods "
                    + " left join goods_initial on goods_initial.goods_id=goods.goods_id "
                    + " where goods.owner_id= " + gVar.gstrOwnerID + " and goods.goods_id=" + strGoodsID;


                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (var cmd = new MySqlConnector.MySqlCommand(strSql, conn))
                    {
                        cmd.CommandTimeout = 100;

                        using (var dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                if (!(dr["initial_unit_cost"] is DBNull))
                                {
                                    decAvgUnitCost = gFun.MyRound(decimal.Parse(dr["initial_unit_cost"].ToString()), gVar.SysPara.UnitCostDP);
                                    foundPrice = decAvgUnitCost != 0;
                                }
                                else
                                    foundPrice = false;

                                if (!foundPrice)
                                {
                                    decAvgUnitCost = gFun.MyRound(decimal.Parse(dr["purchase_price"].ToString()), gVar.SysPara.UnitCostDP);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

            return decAvgUnitCost;
        }

        private void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Removes the line whose GoodsID matches the image Tag; only the first matching line
            // is removed. The lone blank line cannot be removed. In edit mode a saved line (one
            // with a DetailID) is queued in mcolGoodsRemove so SaveDetail deletes it. An emptied
            // list gets a fresh blank line, and then the row numbers, page, totals and batch
            // column are refreshed.
            try
            {
                if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11618"));
                    return;
                }

                Int32 intIndex;
                Int32 intGoodsID;
                String strTemp;

                //找到该图片对应的商品项的tag属性
                strTemp = (sender as Image).Tag.ToString();

                if (strTemp == null)
                {
                    return;
                }
                intGoodsID = int.Parse(strTemp);

                for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    if (mcolGoodsChose[intIndex].GoodsID != null && int.Parse(mcolGoodsChose[intIndex].GoodsID) == intGoodsID)
                    {
                        if ((mintOpType == 2) && (mcolGoodsChose[intIndex].GoodsID != null))
                        {
                            strTemp = mcolGoodsChose[intIndex].DetailID;

                            if ((strTemp != null) && (strTemp.Length > 0))
                            {
                                mcolGoodsRemove.Add(mcolGoodsChose[intIndex]);
                            }
                        }

                        mcolGoodsChose.RemoveAt(intIndex);

                        if (mcolGoodsChose.Count == 0)
                        {
                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 3, txtTotalRows);
                        }

                        //更新小计
                        txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();

                        sysFun.UpdateAllRowNo(mcolGoodsChose);

                        ShowPage(5);

                        //更新小计
                        UpdateTotal();
                        SetVisibleBatchNo();
                        break;
                    }
                }

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private async Task<string> GetIDAfterAdd()
        {
            // Takes the highest stock_count row_id created by the current user for this owner.
            // HandlePrint calls this right after the first save of a new voucher.
            string strId = null;

            try
            {
                //获得id
                strId = await MySqlUtil.GetSingleValueAsync("select max(row_id) as max_id from stock_count "
                                        + " where owner_id=" + gVar.gstrOwnerID + " and created_by=" + gVar.gUser.UserID.ToString());
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

            return strId;
        }

        private void SetCtrlsVisible(int intOpType)
        {
            // The voucher-number panel is hidden for a new voucher, which has no number until Save
            // assigns one.
            try
            {
                switch (intOpType)
                {
                    case 1:
                        spSaleVoucherNo.Visibility = Visibility.Collapsed;
                        break;
                    case 2:
                    case 3:
                        spSaleVoucherNo.Visibility = Visibility.Visible;
                        break;

                    default:
                        break;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// 返回单据主键
        /// </summary>
        /// <returns>单据id</returns>
        private async Task<int> SaveDocument(MySqlConnector.MySqlTransaction tran, string strWarehouseID,
                                        string strVoucherNo, string strVoucherDateTime, string strDesc)
        {
            // Writes the header inside the caller's transaction. Totals come from the total text
            // boxes, normalised by gFun.StandardSQLNumber, so they must already reflect the lines;
            // the description is passed as the @description parameter. Mode 1 inserts the new
            // voucher number and creator. Other modes update row mstrID, and return -1 with a
            // message if there is no ID. The return value is ExecuteNonQueryAsync's result, or -1
            // after any exception; Save treats any value of 0 or more as success.
            int intResult = -1;

            try
            {
                string strSql;
                string strNumTotalInventory = gFun.StandardSQLNumber(txtTotalInventory.Text);
                string strNumTotalQty = gFun.StandardSQLNumber(txtTotalActualQty.Text);
                string strNumTotalQtyOfAdjustment = gFun.StandardSQLNumber(txtTotalQtyOfPL.Text);
                String strNumTotalAmount = gFun.StandardSQLNumber(txtTotalAmount.Text);

                //描述以参数方式传入
                var paraDesc = new MySqlConnector.MySqlParameter("@description", strDesc ?? "");

                if (mintOpType == 1)
                {
                    //添加订单时用
                    strSql = "insert into stock_count(owner_id,warehouse_id,voucher_no,voucher_date,description,total_amount,created_by,total_inventory,total_count,total_qty) value("
                        + gVar.gstrOwnerID + "," + strWarehouseID + "," + gFun.SngQuote(strVoucherNo) + "," + gFun.SngQuote(strVoucherDateTime) + ",@description," + strNumTotalAmount + "," + gVar.gUser.UserID.ToString() + "," + strNumTotalInventory + "," + strNumTotalQty + "," + strNumTotalQtyOfAdjustment + ")";
                }
                else
                {
                    if (mstrID == null || mstrID.Length <= 0)
                    {
                        intResult = -1;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30286"));
                        return intResult;
                    }

                    strSql = "update stock_count set  warehouse_id=" + strWarehouseID
                        + ",voucher_date=" + gFun.SngQuote(strVoucherDateTime)
                        + ",description=@description"
                        + ",total_qty=" + strNumTotalQtyOfAdjustment
                        + ",total_amount=" + strNumTotalAmount
                        + ",modified_by=" + gVar.gUser.UserID.ToString()
                        + ",modified_datetime=" + gFun.SngQuote(strVoucherDateTime)
                        + ",total_inventory=" + strNumTotalInventory
                        + ",total_count=" + strNumTotalQty
                        + " where row_id =" + mstrID;
                }

                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, null, paraDesc);
            }
            catch (Exception exp)
            {
                intResult = -1;

                MessageBox.Show(exp.Message);
            }

            return intResult;
        }

        /// <summary>
        /// 保存单据明细
        /// </summary>
        /// <param name="strWarehouseID">仓储ID</param>
        /// <param name="strId">单据ID，添加或更新时为null</param>
        private async Task<int> SaveDetail(MySqlConnector.MySqlTransaction tran, string strWarehouseID, string strDatetime, string strId = null)
        {
            // Writes the lines inside the caller's transaction. In edit mode the queued removals
            // are deleted first. Each real line is then validated, converted to small units, and
            // appended either to a multi-row INSERT (new voucher or IsNewAdded) or to a chain of
            // UPDATE statements (existing line). Both are flushed every 500 lines and once more at
            // the end. Any failed check or statement returns -1 so Save rolls back. Otherwise the
            // last statement's result is returned, or 1 when nothing ran.
            int intCountInsert = 0;
            int intCountUpdate = 0;
            int intResult = 1;
            string strSqlInsert = "";
            string strSqlUpdate = "";
            string strRowId;
            string strBatchID = "-1";
            //strAllDetailIDToDelete的值是形如：（123,322,432）
            string strAllDetailIDToDelete = "";
            string strBatchNo = "";

            Boolean blnAddNew = false;

            int intVoucherType = 31;
            int intI;
            decimal decDifferenceQty;

            String strHeadInsert, strQty, strUnitCostSU, strQtySU, strIsUsingSmallUnit;

            //备注以参数方式传入
            List<MySqlConnector.MySqlParameter> lstParaInsert = new List<MySqlConnector.MySqlParameter>();
            List<MySqlConnector.MySqlParameter> lstParaUpdate = new List<MySqlConnector.MySqlParameter>();
            string strParaName;

            try
            {
                //修改时才有可能需要删除明细
                //检查那些是新添加的和那些是未修改的
                if (mintOpType == 2)
                {

                    for (intI = 0; intI < mcolGoodsRemove.Count; intI++)
                    {
                        if ((mcolGoodsRemove[intI].DetailID != null) && (mcolGoodsRemove[intI].DetailID.Length > 0))
                        {
                            if ((mcolGoodsRemove[intI].DetailID != null))
                            {
                                if (strAllDetailIDToDelete.Length > 0)
                                {
                                    strAllDetailIDToDelete = strAllDetailIDToDelete + ",";
                                }

                                strAllDetailIDToDelete = strAllDetailIDToDelete + mcolGoodsRemove[intI].DetailID;
                            }
                        }
                    }

                    if (strAllDetailIDToDelete.Length > 0)
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync("delete from stock_io where row_id in (" + strAllDetailIDToDelete + ")", tran);
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }

                }

                // Column order of the INSERT. Each value tuple built below must list its values in
                // exactly this order.
                strHeadInsert = "insert into stock_io(owner_id,voucher_type_id,voucher_id,voucher_date,warehouse_id,goods_id,unit_id,qty_inventory,qty_stock_count,qty,qty_small_unit,is_small_unit,remark,batch_id,avg_unit_cost_su,sort_id)";
                strHeadInsert = strHeadInsert + "values ";
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (mintOpType == 1)
                        {
                            blnAddNew = true;
                        }
                        else if (mintOpType == 2)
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

                        // A line needs book inventory, counted quantity, adjustment and cost
                        // before it can be saved. The message names the line's row number, or its
                        // SN when the cost is missing.
                        if (mcolGoodsChose[intI].Inventory == null || mcolGoodsChose[intI].Inventory.Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11196") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                            return -1;
                        }

                        if (mcolGoodsChose[intI].QTYStockCount == null || mcolGoodsChose[intI].QTYStockCount.Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30299") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                            return -1;
                        }

                        if (!gFun.IsDecimal(mcolGoodsChose[intI].QTYStockCount))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                            return -1;
                        }

                        if (mcolGoodsChose[intI].QTY == null || mcolGoodsChose[intI].QTY.Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11197") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                            return -1;
                        }

                        if (!gFun.IsDecimal(mcolGoodsChose[intI].QTY))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                            return -1;
                        }

                        //成本=不能为空
                        if (mcolGoodsChose[intI].UnitPrice == null || mcolGoodsChose[intI].UnitPrice.Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11198") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].SN);
                            return -1;
                        }

                        // QTY is the adjustment expressed in the line's own unit.
                        decDifferenceQty = decimal.Parse(mcolGoodsChose[intI].QTY);
                        strQty = decDifferenceQty.ToString();

                        strUnitCostSU = gFun.StandardSQLNumber(mcolGoodsChose[intI].UnitPrice);

                        //更新附加单位字段
                        if (mcolGoodsChose[intI].UsingSmallUnit)
                        {
                            // Quantities and costs are stored per small unit. For a big-unit line
                            // the adjustment is multiplied by the conversion rate and the cost
                            // divided by it. For example, -2 boxes at 30 per box with 12 pieces
                            // per box store qty_small_unit -24 and avg_unit_cost_su 2.5. A zero
                            // rate stores 0 as the small-unit quantity and leaves the cost as
                            // entered.
                            strQtySU = strQty;
                            strIsUsingSmallUnit = "1";
                        }
                        else
                        {
                            strIsUsingSmallUnit = "0";

                            if (mcolGoodsChose[intI].UnitConversionRate != 0)
                            {
                                strQtySU = (decDifferenceQty * mcolGoodsChose[intI].UnitConversionRate).ToString();
                                strUnitCostSU =(decimal.Parse(mcolGoodsChose[intI].UnitPrice) / mcolGoodsChose[intI].UnitConversionRate).ToString();
                            }
                            else
                            {
                                strQtySU = "0";
                            }

                        }

                        // A line with no batch stores batch_id -1. A batch number is resolved or
                        // created through sysFun.GetOrCreateBatchId inside the same transaction,
                        // and a null ID aborts the save.
                        if (mcolGoodsChose[intI].BatchNo == null || mcolGoodsChose[intI].BatchNo.Length <= 0)
                        {
                            strBatchNo = "";
                            strBatchID = "-1";
                        }
                        else
                        {
                            strBatchNo = mcolGoodsChose[intI].BatchNo;
                            //批号ID
                            strBatchID = await sysFun.GetOrCreateBatchId(tran, mcolGoodsChose[intI].GoodsID, strBatchNo, true, null, "");
                            if (strBatchID == null)
                            {
                                return -1;
                            }
                        }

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

                            // Parameter names carry the line index, such as @remark_i7, so every
                            // remark in one multi-row statement has a distinct name. The parameter
                            // list is cleared at each flush.
                            strParaName = "@remark_i" + intI.ToString();
                            lstParaInsert.Add(new MySqlConnector.MySqlParameter(strParaName, mcolGoodsChose[intI].Remark ?? ""));

                            strSqlInsert = strSqlInsert + "(" + gVar.gstrOwnerID + "," + intVoucherType.ToString()
                                 + "," + strId + "," + gFun.SngQuote(strDatetime)
                                 + "," + strWarehouseID
                                 + "," + mcolGoodsChose[intI].GoodsID + "," + mcolGoodsChose[intI].UnitID
                                 + "," + gFun.StandardSQLNumber(mcolGoodsChose[intI].Inventory)
                                 + "," + gFun.StandardSQLNumber(mcolGoodsChose[intI].QTYStockCount)
                                 + "," + gFun.StandardSQLNumber(strQty)
                                 + "," + gFun.StandardSQLNumber(strQtySU)

                                 + "," + strIsUsingSmallUnit
                                 + "," + strParaName
                                 + "," + strBatchID + "," + strUnitCostSU
                                 + "," + mcolGoodsChose[intI].RowNo
                                 + ")";

                            // A flushed INSERT must report exactly as many affected rows as the
                            // tuples it carried.
                            if (intCountInsert >= 500)
                            {
                                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null, lstParaInsert.ToArray());
                                if (intResult != intCountInsert)
                                {
                                    return -1;
                                }
                                intCountInsert = 0;
                                strSqlInsert = "";
                                lstParaInsert.Clear();
                            }

                        }
                        else
                        {
                            strRowId = mcolGoodsChose[intI].DetailID;
                            //检查明细是否已经修改，再执行update检查可以避免执行大量的update
                            Boolean blnChanged = IsDataChanged(strRowId, strDatetime);

                            // Updates are joined with ";" into one batch. Unchanged lines still
                            // get a short statement that rewrites only sort_id, so a new line
                            // order is saved without rewriting the rest of the line.
                            intCountUpdate = intCountUpdate + 1;
                            if (strSqlUpdate.Length > 0)
                            {
                                strSqlUpdate = strSqlUpdate + ";";
                            }

                            if (blnChanged)
                            {
                                strParaName = "@remark_u" + intI.ToString();
                                lstParaUpdate.Add(new MySqlConnector.MySqlParameter(strParaName, mcolGoodsChose[intI].Remark ?? ""));

                                strSqlUpdate = strSqlUpdate + "update stock_io set  voucher_date=" + gFun.SngQuote(strDatetime)
                                   + " ,unit_id=" + mcolGoodsChose[intI].UnitID

                                   + " ,qty_inventory=" + gFun.StandardSQLNumber(mcolGoodsChose[intI].Inventory)
                                   + " ,qty_stock_count=" + gFun.StandardSQLNumber(mcolGoodsChose[intI].QTYStockCount)
                                   + " ,qty=" + gFun.StandardSQLNumber(strQty)

                                   + " ,qty_small_unit=" + gFun.StandardSQLNumber(strQtySU)
                                   + " ,is_small_unit=" + strIsUsingSmallUnit
                                   + " ,remark=" + strParaName
                                   + " ,batch_id=" + strBatchID
                                   + " ,avg_unit_cost_su=" + strUnitCostSU
                                   + ",sort_id=" + mcolGoodsChose[intI].RowNo
                                   + " where row_id =" + strRowId;
                            }
                            else
                            {

                                strSqlUpdate = strSqlUpdate + "update stock_io set  sort_id=" + mcolGoodsChose[intI].RowNo + " where row_id =" + strRowId;
                            }

                            // Updates are also flushed every 500 lines, and here only a negative
                            // result counts as failure.
                            if (intCountUpdate >= 500)
                            {
                                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran, null, lstParaUpdate.ToArray());
                                if (intResult < 0)
                                {
                                    return -1;
                                }

                                intCountUpdate = 0;
                                strSqlUpdate = "";
                                lstParaUpdate.Clear();
                            }
                        }
                    }
                }

                if (strSqlInsert.Length > 0)
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null, lstParaInsert.ToArray());
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }

                if (strSqlUpdate.Length > 0)
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran, null, lstParaUpdate.ToArray());
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }
            }
            catch (Exception exp)
            {
                intResult = -1;
                MessageBox.Show(exp.Message);
            }

            return intResult;
        }

        private Boolean IsDataChanged(string strRowID, string strDateTime)
        {
            //找出集合从前向后
            int intIndex1;
            int intIndex2;
            Boolean blnChanged = false;

            Boolean blnBatchChanged;

            // Decides whether an existing line needs a full UPDATE. A changed deadline marks every
            // line as changed, because each stock_io row stores the voucher date. Otherwise the
            // current and original lines with this DetailID are compared field by field as
            // strings, so 10 and 10.00 count as different. Batch IDs are compared only when batch
            // numbers are on. A line with no original counterpart is reported as unchanged.
            try
            {
                //日期与旧值比
                if (mdtDeadline != mdtOldDeadline)
                {
                    return true;
                }

                for (intIndex1 = 0; intIndex1 < mcolGoodsChose.Count; intIndex1++)
                {
                    if (mcolGoodsChose[intIndex1].GoodsID != null)
                    {
                        if (strRowID == mcolGoodsChose[intIndex1].DetailID)
                        {
                            for (intIndex2 = 0; intIndex2 < mcolGoodsOriginal.Count; intIndex2++)
                            {
                                if (mcolGoodsOriginal[intIndex2].GoodsID != null)
                                {
                                    if (strRowID == mcolGoodsOriginal[intIndex2].DetailID)
                                    {

                                        blnBatchChanged = false;

                                        if (gVar.SysPara.EnabledBatchNo)
                                        {
                                            if (mcolGoodsChose[intIndex1].BatchID != null && mcolGoodsChose[intIndex1].BatchID.CompareTo(mcolGoodsOriginal[intIndex2].BatchID) != 0)
                                            {
                                                blnBatchChanged = true;
                                            }
                                            else if (mcolGoodsChose[intIndex1].BatchID == null && mcolGoodsOriginal[intIndex2].BatchID != null)
                                            {
                                                blnBatchChanged = true;
                                            }
                                        }

                                        if ((mcolGoodsChose[intIndex1].Inventory != mcolGoodsOriginal[intIndex2].Inventory || mcolGoodsChose[intIndex1].QTYStockCount != mcolGoodsOriginal[intIndex2].QTYStockCount || mcolGoodsChose[intIndex1].QTY != mcolGoodsOriginal[intIndex2].QTY || mcolGoodsChose[intIndex1].UnitPrice != mcolGoodsOriginal[intIndex2].UnitPrice || mcolGoodsChose[intIndex1].Amount != mcolGoodsOriginal[intIndex2].Amount || mcolGoodsChose[intIndex1].UnitID != mcolGoodsOriginal[intIndex2].UnitID || mcolGoodsChose[intIndex1].Remark != mcolGoodsOriginal[intIndex2].Remark || blnBatchChanged))
                                        {
                                            blnChanged = true;
                                        }

                                        break;
                                    }
                                }
                            }

                            break;

                        }
                    }
                }

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

            return blnChanged;

        }

        private async void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            GS1Class oGS1 = null;

            try
            {
                // Enter in the keyword box. With GS1 composite parsing on, a parsed code is
                // replaced by its GTIN before lookup. A code that resolves to a goods ID is added
                // directly, which recalculates that goods at once; the view then scrolls to the
                // end, totals refresh and the box is cleared for the next scan. A code that does
                // not resolve opens the selection window prefilled with the keywords.
                if (e.Key == Key.Return)
                {
                    string strKeywords = txtKeywords.Text.Trim();

                    if (strKeywords.Length <= 0)
                    {
                        return;
                    }

                    string strBarcode;
                    string strComposite = strKeywords;

                    //扫复合二维码
                    if (gVar.SysPara.enabledGs1DatabarExpandedComposite)
                    {
                        //先找从结果里GS1\国标的内容
                        oGS1 = sysFun.ParseGS1(strComposite);

                        //在提取出来的内容里的goods_code
                        if (oGS1 != null)
                        {
                            strComposite = oGS1.GTIN;                  
                        }
                    }

                    strBarcode = await sysFun.GetGoodsIDFromCode(strComposite);

                    if (strBarcode != null)
                    {
                        await AddToCart(false, strBarcode,false, -1, oGS1);

                        //滚到最后行
                        gFun.ScrollToEnd(scrMain);

                        UpdateTotal();
                        txtKeywords.Text = "";

                        //重新获得焦点时出现了黑色的盖，这是因为它的enable是true，但它没有显示出来
                        txtKeywords.Focus();
                    }
                    else
                    {
                        SelectGoods(strKeywords);
                    }

                }

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        //指定内容计算保存标志
        private string GetFlagForNeedSave()
        {
            // Builds an edit fingerprint from the header texts, then, for each real line, its
            // warehouse, unit, OrderQTY, QTY, DiscPrice, Amount and Remark. These are concatenated
            // in line order and hashed with EncryptClass.GetMd5 to 32 characters. Edits to counted
            // quantities show up through QTY and the header totals. The result is null if building
            // it throws.
            string strTemp = null;
            string strResult = "";

            try
            {
                //列头信息
                strResult = txtWarehouse.Text;
                strResult += txtDeadline.Text;

                strResult += txtTotalActualQty.Text.ToString().Trim();
                strResult += txtTotalQtyOfPL.Text.ToString().Trim();

                strResult += txtDesc.Text.ToString().Trim();

                //记录修改的内容对象
                for (int  iCounter = 0; iCounter < mcolGoodsChose.Count; iCounter++)
                {
                    if (mcolGoodsChose[iCounter].GoodsID != null)
                    {
                        if (mcolGoodsChose[iCounter].WarehouseID != null)
                        {
                            strResult += mcolGoodsChose[iCounter].WarehouseID;
                        }

                        if (mcolGoodsChose[iCounter].UnitID != null)
                        {
                            strResult += mcolGoodsChose[iCounter].UnitID;
                        }

                        if (mcolGoodsChose[iCounter].OrderQTY != null)
                        {
                            strResult += mcolGoodsChose[iCounter].OrderQTY;
                        }

                        if (mcolGoodsChose[iCounter].QTY != null)
                        {
                            strResult += mcolGoodsChose[iCounter].QTY;
                        }

                        if (mcolGoodsChose[iCounter].DiscPrice != null)
                        {
                            strResult += mcolGoodsChose[iCounter].DiscPrice;
                        }

                        if (mcolGoodsChose[iCounter].Amount != null)
                        {
                            strResult += mcolGoodsChose[iCounter].Amount;
                        }

                        if (mcolGoodsChose[iCounter].Remark != null)
                        {
                            strResult += mcolGoodsChose[iCounter].Remark;
                        }
                    }
                }

                strTemp = EncryptClass.GetMd5(strResult, 32);


            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

            return strTemp;
        }

        private Boolean NeedSave()
        {
            // True when the current fingerprint differs from the one captured at load. With no
            // captured fingerprint, Equals against null is false, so a change is reported.
            Boolean blnNeedSave = false;

            try
            {
                mstrNewFlagSave = GetFlagForNeedSave();

                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    blnNeedSave = false;
                }
                else
                {
                    blnNeedSave = true;
                }



            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

            return blnNeedSave;
        }
        private async Task HandlePrint()
        {
            // Exports the voucher through ExcelHelper.ExportInventoryCount. A warehouse is
            // required, and blank lines are removed first. A new voucher needs the add right; it
            // is saved silently (no success message, wait cursor kept) and its ID is fetched. An
            // edited voucher with unsaved changes prompts to save, and declining exports the lines
            // as loaded instead of the edited ones. View mode exports as is. Export and Save stay
            // disabled throughout and are re-enabled in finally.
            Boolean blnUseOldDataWhenPrint = false;

            string strVoucherNo = null;

            try
            {
                btnExport.IsEnabled = false;
                btnSave.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                if (txtWarehouse.Text.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30052"));
                    return;
                }

                //移除无商品项的行
                sysFun.RemoveEmptyRows(mcolGoodsChose);

                switch (mintOpType)
                {
                    case 1: //新建
                        if ((gVar.gUser.StockCountAdd == 1) || (gVar.gUser.IsAdmin == 1))
                        {

                            if (!await Save(false, false))
                            {
                                return;
                            }

                            //获得单据的ID
                            mstrID = await GetIDAfterAdd();

                            if (mstrID == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30025"));
                                return;
                            }

                            strVoucherNo = txtVoucherNo.Text;
                        }
                        else
                        {
                            return;
                        }
                        break;

                    case 2: //编辑
                        strVoucherNo = txtVoucherNo.Text;

                        if ((gVar.gUser.StockCountEdit == 1) || (gVar.gUser.IsAdmin == 1))
                        {
                            if (NeedSave())
                            {
                                if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {

                                    if (!await Save(false, false))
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

                        break;

                    default: //"查看，不需要保存
                        strVoucherNo = txtVoucherNo.Text;
                        break;
                }

                ObservableCollection<GoodsChoseClass> colGoodsChose;

                if (blnUseOldDataWhenPrint)
                {
                    colGoodsChose = mcolGoodsOriginal;
                }
                else
                {
                    colGoodsChose = mcolGoodsChose;
                }

                ExcelHelper.ExportInventoryCount(352, this, colGoodsChose, strVoucherNo, txtWarehouse.Text, txtDeadline.Text, txtTotalInventory.Text,
                    txtTotalActualQty.Text, txtTotalQtyOfPL.Text, txtCodeAndSymbol.Text + txtTotalAmount.Text,   txtDesc.Text);

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                btnSave.IsEnabled = true;
                btnExport.IsEnabled = true;

                Mouse.OverrideCursor = null;
            }
        }

        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(); 
        }

        //限制文本框中只能输入整数及小数点后2位的小数；
        private void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Checks only the typed fragment, not the whole text. Digits with at most one dot pass
            // and anything else is blocked; a dot is also blocked when the box already contains
            // one. The number of decimal places is not limited here. For example, typing 5 passes,
            // typing a is blocked, and a second dot is blocked.
            Regex objRegex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");//只可输入0-9数字

            if (objRegex.IsMatch(e.Text))
            {
                //对文本框中最惠只能出现一个小数点的限制
                if (e.Text == "." && ((TextBox)sender).Text.Contains(e.Text))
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

        private void txtCountedQty_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFoucusCountQty = false;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
        }

        private void txtCountedQty_GotFocus(object sender, RoutedEventArgs e)
        {
            // While this flag is set, txtCountedQty_TextChanged recalculates. Text that bindings
            // set while the box is unfocused is ignored.
            mblnFoucusCountQty = true;
            GridClass.SelectAllText(sender, e);
        }

        private void txtDiscPrice_KeyDown(object sender, KeyEventArgs e)
        {
            // Key filter for price boxes, using gFun.AllowTextBoxDecimal with PriceDP decimals.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP, false);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Opens the tab registered under 353 through the main window.
            MainWindow oParent = (MainWindow)Window.GetWindow(this);

            oParent.OpenTab(sender, e, 353);
        }

        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            // Opens the printer setup dialog for this screen's ID, 352.
            PrinterSetupWindow set = new PrinterSetupWindow();
            set.Owner = (MainWindow)Window.GetWindow(this);
            set.ReceiverData(352);
            set.ShowDialog();

        }

        /// <summary>
        /// Becomes false at the first Loaded event. Until then, goods-name text changes and
        /// page-size changes made during setup are ignored, so InitCtrls filling the combo neither
        /// starts a search nor writes the page size back to the settings.
        /// </summary>
        Boolean mblnIsFirstTimeLoading = true;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTimeLoading)
            {
                mblnIsFirstTimeLoading = false;
            }
        }

        private void txtCountedQty_KeyDown(object sender, KeyEventArgs e)
        {
            // Key filter for counted quantities, using gFun.AllowTextBoxDecimal with QtyDP
            // decimals.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, false);
        }

        private void btnClearAllGoods_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears every line after confirmation. An empty list or a lone blank line has
                // nothing to clear. All lines go to mcolGoodsRemove, but SaveDetail deletes only
                // those with a DetailID, so lines that were never saved simply vanish. A fresh row
                // is then inserted and page 1 shown.
                int intIndex;

                //一个不选，也是可以清除的
                if (mcolGoodsChose.Count <= 0)
                {
                    return;
                }
                else if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)
                {
                    return;
                }

                MessageBoxResult result = MessageBox.Show(gFun.ReadTextFromLanguage("30298"), "", MessageBoxButton.YesNo);

                if (result != MessageBoxResult.Yes)
                {
                    return;
                }

                for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    mcolGoodsRemove.Add(mcolGoodsChose[intIndex]);
                }

                mcolGoodsChose.Clear();

                UpdateTotal();

                sysFun.InsertRow(grd, mcolGoodsChose, mintSN.ToString(), ref mintSN, 3, "txtGoodsName", null, "1");

                ShowPage(1);

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        private async void imgSelectBatchNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Finds the line whose SN matches the image Tag and opens SelectBatchNoWindow for it,
            // passing this control, the line's index and the line itself.
            int intIndex;
            int intCurGoodsIndex = -1;

            try
            {
                //找到该图片对应的商品项的tag属性
                string strSN = (sender as Image).Tag.ToString();
                if (strSN == null || strSN.Length <= 0)
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    if (mcolGoodsChose[intIndex].GoodsID != null && mcolGoodsChose[intIndex].SN.Equals(strSN))
                    {
                        intCurGoodsIndex = intIndex;
                        break;
                    }
                }

                if (intCurGoodsIndex >= 0)
                {
                    SelectBatchNoWindow oWindow = new SelectBatchNoWindow();

                    oWindow.Owner = (MainWindow)Window.GetWindow(this);

                    await oWindow.InitAsync(this, 352, intCurGoodsIndex, mcolGoodsChose[intCurGoodsIndex], null);

                    oWindow.ShowDialog();
                }

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private async void txtBatchNo_LostFocus(object sender, RoutedEventArgs e)
        {
            // The Tag holds the line's SN. After the batch number is edited, book inventory is
            // re-read for that goods only and the adjustment is recomputed, without touching cost.
            int intIndex = 0;

            string strSN = null;

            try
            {
                //改变当前行的tag属性
                strSN = (sender as TextBox).Tag.ToString();
                if (strSN == null)
                {
                    return;
                }

                //找到要被编辑的绝对的行
                for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    if (mcolGoodsChose[intIndex].GoodsID != null)
                    {
                        if (mcolGoodsChose[intIndex].SN.Equals(strSN))
                        {
                            await UpdateInventoryAndCost(true, false, true, false, false, true, int.Parse(mcolGoodsChose[intIndex].GoodsID));
                            return;
                        }
                    }
                }




            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void btnSelectBatchNo_Click(object sender, RoutedEventArgs e)
        {
            // Batch selection is handled entirely by sysFun.HandelOnSelectBatchNo, given this
            // screen's ID, the lines and the warehouse.
            sysFun.HandelOnSelectBatchNo(352,
        this,
        sender,
        mcolGoodsChose, mstrWarehouseID);
        }

        private async void txtCountedQty_TextChanged(object sender, TextChangedEventArgs e)
        {

            // Recalculates as the user types a counted quantity. It is ignored while the box is
            // unfocused, has no Tag, or does not hold a decimal. Here the Tag is parsed as the
            // goods ID and passed as the single goods, so only that goods' adjustment and amount
            // are recomputed, from its existing book quantity and cost and without a query.
            try
            {

                if (!mblnFoucusCountQty)
                {
                    return;
                }

                if ((sender as TextBox).Tag == null)
                {
                    return;
                }

                if (!gFun.IsDecimal((sender as TextBox).Text))
                {
                    return;
                }

                //找到该输入框对应的商品项的tag属性
                string strIndex = (sender as TextBox).Tag.ToString();

                await UpdateInventoryAndCost(false, false, true, false, false, true, int.Parse(strIndex));
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void ReCalculate(bool blnRecalInventory, bool blnRecalCost)
        {
            // Shared by the recalculate buttons. It needs a warehouse and a deadline (otherwise it
            // opens the picker) and at least one real line, then starts the run through
            // BeginThreadDelegate.
            try
            {
                if (!IsValid())
                {
                    SelectDeadlineWarehouse();
                    return;
                }

                if (mcolGoodsChose.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return;
                }
                else if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return;
                }

                BeginThreadDelegate(blnRecalInventory, blnRecalCost);

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void btnReCalculateCost_Click(object sender, RoutedEventArgs e)
        {
            // Cost only: re-reads the cost for all lines and recomputes the amounts.
            ReCalculate(false, true);
        }

        //定位到货品的第一行的单元格
        private void btnSearchGoods_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // Case-insensitive substring match on the goods code. The first match's absolute
                // index is used to scroll the grid, which holds only the current page.
                int intIndex;

                var strSearchItem = txtGoodsCode.Text.Trim().ToLower();

                if (strSearchItem.Length <= 0)
                {
                    return;
                }

                for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    if (mcolGoodsChose[intIndex].GoodsID != null && mcolGoodsChose[intIndex].GoodsCode.ToLower().Contains(strSearchItem))
                    {
                        //只在当前页的表格中搜索，不做整个表格的搜索
                        sysFun.DatagridScrollIntoRow(grd, intIndex, true);

                        break;
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void txtGoodsCode_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    FindItem();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void FindItem()
        {
            try
            {
                // Finds the first line whose code contains the text, switches to its page, then
                // scrolls to its position on that page. For example, index 120 with 50 rows per
                // page gives 121/50 = 2 with remainder 21, so page 3, at position 120 - 100 = 20.
                int intIndex;
                int intPage;
                int intIndexOfCurPage;

                string strSearchItem = txtGoodsCode.Text.Trim().ToLower();

                if (strSearchItem.Length <= 0)
                {
                    return;
                }

                for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {

                    if (mcolGoodsChose[intIndex].GoodsID != null && mcolGoodsChose[intIndex].GoodsCode.ToLower().Contains(strSearchItem))
                    {
                        GetTotalPage();

                        intPage = (intIndex + 1) / mintPageSize;
                        if ((intIndex + 1) % mintPageSize != 0)
                        {
                            intPage++;
                        }

                        if (mintCurPage != intPage)
                        {
                            mintCurPage = intPage;
                            // ShowPage(5) rebuilds the snapshot for the page that was just set.
                            ShowPage(5);
                        }

                        intIndexOfCurPage = intIndex - (mintCurPage - 1) * mintPageSize;

                        //只在当前页的表格中搜索，不做整个表格的搜索
                        sysFun.DatagridScrollIntoRow(grd, intIndexOfCurPage, true);

                        break;
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void imgFind_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FindItem();
        }

        private async void SelectDeadlineWarehouse()
        {
            // Opens the warehouse and date dialog. Both flags are cleared first, so only a change
            // reported during the dialog counts; UpdateFlag raises mblnNeedUpdateInventory only
            // when the warehouse or date actually differs. On a change, the shown warehouse and
            // deadline are refreshed and every line is re-read with both re-read switches set,
            // because the old book figures and costs belong to the previous warehouse or date. The
            // panel is made visible whether or not anything changed.
            try
            {
                mblnNeedUpdateInventory = false;
                mblnNeedUpdateCost = false;

                SelectWarehouseDate deadlineWarehouse = new SelectWarehouseDate();
                deadlineWarehouse.Owner = Window.GetWindow(this);
                deadlineWarehouse.InitAsync(mstrWarehouseID, mdtDeadline);
                deadlineWarehouse.ShowDialog();

                spWarehouseAndDeadline.Visibility = Visibility.Visible;

                if (mblnNeedUpdateInventory || mblnNeedUpdateCost)
                {
                    txtWarehouse.Text = mstrWarehouseName;
                    ShowDeadline(mdtDeadline);

                    //需要结存或选中非“”选项
                    await UpdateInventoryAndCost(mblnNeedUpdateInventory, true, mblnNeedUpdateCost, true, true);

                    mblnNeedUpdateInventory = false;
                    mblnNeedUpdateCost = false;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        private void imgDeadline_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectDeadlineWarehouse();
        }

        private void EndThread()
        {
        }
        private void txtBatchNo_GotFocus(object sender, RoutedEventArgs e)
        {
            GridClass.SelectAllText(sender, e);
        }

        private void BeginThreadDelegate(bool blnRecalInventory, bool blnRecalCost)
        {
            // Starts a recalculation unless one is already marked as running. It clears the stop
            // request, marks the run as started, and then calls DoBackgroudWork directly through
            // the delegate.
            try
            {
                //若线程已经开启了,不应该重复开启
                if (mblnIsThreadRunning)
                {
                    return;
                }

                //指示线程可以运行
                mblnNeedEndThread = false;
                mblnIsThreadRunning = true;

                ThreadDelegate threadSave = new ThreadDelegate(DoBackgroudWork);
                threadSave(blnRecalInventory, blnRecalCost);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void DoBackgroudWork(bool blnRecalInventory, bool blnRecalCost)
        {
            string strMsg;

            try
            {
                // Disables both recalculate buttons, then runs through Dispatcher.Invoke a handler
                // that recalculates every line with both re-read switches set. On success it shows
                // a completion message chosen by whether inventory was requested. finally restores
                // the cursor and the buttons and clears the running flag.
                Mouse.OverrideCursor = Cursors.Wait;

                btnReCalculateInventory.IsEnabled = false;
                btnReCalculateCost.IsEnabled = false;

                ThreadDelegate threadDelegate = new ThreadDelegate(async (blnRecalInventory2, blnRecalCost2) => {

                    if (await UpdateInventoryAndCost(blnRecalInventory, blnRecalCost, true, true, true))
                    {
                        if (blnRecalInventory)
                        {
                            strMsg = gFun.ReadTextFromLanguage("11119");
                        }
                        else
                        {
                            strMsg = gFun.ReadTextFromLanguage("11121");
                        }

                        MessageBox.Show(strMsg);
                    }

                    mblnIsThreadRunning = false;

                    return;

                });

                this.Dispatcher.Invoke(DispatcherPriority.Normal, threadDelegate, blnRecalInventory, blnRecalCost);

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                btnReCalculateInventory.IsEnabled = true;
                btnReCalculateCost.IsEnabled = true;

                mblnIsThreadRunning = false;
            }
        }

        private void btnReCalculateInventory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Inventory only: re-reads book inventory for all lines and recomputes the
                // adjustments.
                ReCalculate(true, false);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void ShowDeadline(DateTime oDT)
        {
            // Shows the deadline as the culture's short date plus a zero-padded 24-hour time, so
            // 9:05:03 becomes 09:05:03. IsValid and the save fingerprint both read this text.
            try
            {
                string strTime;
                string strHour;
                string strMinute;
                string strSecond;

                strHour = string.Format("{0:D2}", int.Parse(oDT.Hour.ToString()));
                strMinute = string.Format("{0:D2}", int.Parse(oDT.Minute.ToString()));
                strSecond = string.Format("{0:D2}", int.Parse(oDT.Second.ToString()));

                strTime = oDT.ToShortDateString();
                strTime = strTime + " " + strHour + ":"
                            + strMinute + ":" + strSecond;

                txtDeadline.Text = strTime;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private async Task<bool> Save(bool blnShowMsgOfSuccess = true, bool blnSetCursorToBeNull = true)
        {

            // Saves the header, the lines and the cost flags in one transaction. It first requires
            // a warehouse and at least one real line after blanks are removed, then collapses
            // duplicates. In new mode the voucher number comes from sysFun.GetNewDocNo inside the
            // transaction, and the new row_id is read back by voucher number and creator. Header,
            // lines and CostClass.UpdateFlagWhenSave must all succeed for a commit; anything else
            // rolls back, and an exception rolls back and is rethrown to the outer handler.
            string strVoucherNo = "";
            bool success = false;
            bool blnFinalSuccess = false;

            try
            {
                btnSave.IsEnabled = false;
                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                if (txtWarehouse.Text.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30052"));
                    return false;
                }

                var strWarehouseID = mstrWarehouseID;

                //移除无商品项的行
                sysFun.RemoveEmptyRows(mcolGoodsChose);

                if (mcolGoodsChose.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return false;
                }
                else if (mcolGoodsChose.Count == 1)
                {
                    if (mcolGoodsChose[0].GoodsID == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                        return false;
                    }
                }

                // The new and the loaded deadlines are formatted the same way. SaveDetail writes
                // the new one to every line, and CostClass.UpdateFlagWhenSave receives both.
                var strVoucherDateTime = gFun.FormatDateTime(mdtDeadline, false, false);
                var strOldDateTime = gFun.FormatDateTime(mdtOldDeadline, false, false);
                var strDesc = txtDesc.Text.Trim();

                RemoveDuplicates();
                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (var tran = conn.BeginTransaction())
                    {
                        try
                        {
                            bool blnHasVoucherNo = true;

                            //获取新单号，添加时使用
                            if (mintOpType == 1)
                            {                                
                                strVoucherNo = await sysFun.GetNewDocNo(tran, gVar.gstrOwnerID, gVar.gUser.UserID, mdtDeadline, 31, false);

                                if ((strVoucherNo == null || strVoucherNo.Length <= 0))
                                {
                                    blnHasVoucherNo = false;
                                }
                            }

                            if (blnHasVoucherNo && await SaveDocument(tran, strWarehouseID, strVoucherNo, strVoucherDateTime, strDesc) >= 0)
                            {
                                //保存单据明细
                                string strId;

                                if (mintOpType == 1)
                                {
                                    strId = await MySqlUtil.GetSingleValueAsync("select row_id from stock_count"
                                    + " where voucher_no=" + gFun.SngQuote(strVoucherNo) + " and created_by=" + gVar.gUser.UserID.ToString() + " order by row_id desc", tran);

                                    mstrID = strId;
                                }
                                else
                                {
                                    strId = mstrID;
                                }

                                if (await SaveDetail(tran, strWarehouseID, strVoucherDateTime, strId) >= 0)
                                {

                                    if (await CostClass.UpdateFlagWhenSave(tran, 31, strId, strVoucherDateTime, strOldDateTime, mintOpType,
                                        mcolGoodsChose, mcolGoodsRemove, mcolGoodsOriginal))
                                    {                                       
                                        success = true;
                                    }
                                }
                            }

                            if (success)
                            {
                                //事物提交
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
                            throw; // Re-throw to propagate the exception
                        }
                    }
                }

                // After the commit, dependent screens are flagged to refresh and the control is
                // reloaded. A new voucher switches to edit mode, and an edited one reloads from
                // the database, so the snapshots and the fingerprint match what was saved.
                if (success)
                {
                    btnSave.IsEnabled = true;
                    btnExport.IsEnabled = true;

                    //重置标志
                    blnFinalSuccess = true;

                    gVar.NeedRefreshStockCountQuery = true;
                    gVar.NeedRefreshGoods_Goods = true;
                    gVar.NeedRefresh_InventoryReport = true;
                    gVar.NeedRefresh_InventoryDetail = true;
                    gVar.NeedRefresh_BatchNoList = true;

                    if (mintOpType == 1)
                    {
                        //切换到修改界面
                        await ChangeFromAddToEdit();
                    }
                    else
                    {
                        //正在查看或编辑--重新初始化界面上的值
                        await InitAsync(mintOpType, mstrID, false);
                    }

                    if (blnShowMsgOfSuccess)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }
                }

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                //失败时需要设置鼠标指针
                if (blnSetCursorToBeNull)
                {
                    // HandlePrint passes false here to keep the wait cursor through its export.
                    // The buttons are always re-enabled.
                    Mouse.OverrideCursor = null;
                }

                btnSave.IsEnabled = true;
                btnExport.IsEnabled = true;
            }
            return blnFinalSuccess;
        }
        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // Inserts a line at the position given by the image Tag through sysFun.InsertRow, then
            // re-clamps and redraws the current page.
            sysFun.InsertRow(grd, mcolGoodsChose, (sender as Image).Tag.ToString(), ref mintSN, 3, "txtGoodsName",txtTotalRows);
            ShowPage(5);
        }

        private void txtGoodsName_TextChanged(object sender, TextChangedEventArgs e)
        {

            try
            {
                // Live goods search while typing a name. It is ignored before the first load and
                // when the box lacks focus, and it requires a warehouse and deadline. The line is
                // located by the box's Tag (its SN), and the search popup is driven by
                // GridClass.SearchTextBox_TextChanged.
                if (mblnIsFirstTimeLoading)
                {
                    return;
                }

                if (!mblnFoucusGoodsName)
                {
                    return;
                }

                if (!IsValid())
                {
                    SelectDeadlineWarehouse();
                    return;
                }

                mtxtCurGoodsName = sender as TextBox;

                //找到该输入框对应的商品项的tag属性
                string strSN = (sender as TextBox).Tag.ToString();

                int intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strSN);

                GridClass.SearchTextBox_TextChanged(sender as TextBox,
                                                  grd,
                                              intIndex,
                                              popSearchGoods,
                                              lsvSearchGoods, spResult,
                                              txtCurPage,
                                              txtTotalPage,
                                              txtTotalRecordsPop,
                                              true);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

        }

        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // While the search popup is open, the wheel is left to the popup instead of scrolling
            // the page.
            if (!popSearchGoods.IsOpen)
            {
                sysFun.ScrollViewerPreviewMouseWheel(sender, e);
            }

        }

        private void txtGoodsName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard handling between the name box and the popup list is delegated to GridClass,
            // after the same warehouse and deadline check as typing.
            if (!IsValid())
            {
                SelectDeadlineWarehouse();
                return;
            }

            string strTag = (sender as TextBox).Tag.ToString();
            int intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strTag);
            GridClass.HandletxtGoodsNamePreviewDown(sender,
                                                   e,
                                                   grd,
                                                   intIndex,
                                                   popSearchGoods,
                                                   lsvSearchGoods,
                                                   spResult,
                                                   txtCurPage,
                                                   txtTotalPage,
                                                   txtTotalRecordsPop,
                                                   true);
        }

        private void txtGoodsName_GotFocus(object sender, RoutedEventArgs e)
        {

            // Remembers the focused name box and its line's SN. AddToCart later uses mintSNPopup
            // to fill this line from the popup.
            mblnFoucusGoodsName = true;
            mtxtCurGoodsName = sender as TextBox;
            if (((TextBox)sender).Tag != null)
            {
                mintSNPopup = int.Parse(((TextBox)sender).Tag.ToString());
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
            Boolean blnReplaceOldData = false;

            try
            {
                // Confirms the popup's selected goods for the current name box. Choosing the goods
                // the line already has only closes the popup and restores the name. Otherwise
                // AddToCart fills the line; if it filled a blank line and the last line is now in
                // use, a new blank line is appended and the lines are renumbered. Focus then moves
                // to the line's counted-quantity box. If AddToCart fails, the popup stays open and
                // scrolls to its first item.
                if (mstrGoodsIDOnListView != null)
                {
                    string currentSN = mtxtCurGoodsName.Tag.ToString();
                    int intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, currentSN);
                    if (intIndex < 0)
                    {
                        return;
                    }

                    blnReplaceOldData = mcolGoodsChose[intIndex].GoodsID != null;

                    //关闭并不改变
                    if (blnReplaceOldData && int.Parse(mstrGoodsIDOnListView) == int.Parse(mcolGoodsChose[intIndex].GoodsID))
                    {
                        //在此处失去焦点

                        popSearchGoods.IsOpen = false;

                        if (mtxtCurGoodsName.Text.Trim().Length <= 0 || mcolGoodsChose[intIndex].GoodsName.Equals(mtxtCurGoodsName.Text.Trim()))
                        {
                            mtxtCurGoodsName.Text = mcolGoodsChose[intIndex].GoodsName;
                        }

                        mtxtCurGoodsName.Focus();

                        return;
                    }

                    if (await AddToCart(false, mstrGoodsIDOnListView, true, mintSNPopup))
                    {
                        if (!blnReplaceOldData && mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null)
                        {
                            //添加空行
                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 3, txtTotalRows);

                            //添加空行时，需要重排序
                            sysFun.UpdateAllRowNo(mcolGoodsChose);

                            ShowPage(5);

                            //定位到实盘量输入框
                            sysFun.FocusTextBoxOnGrid(grd, intIndex, "txtCountedQty");
                        }
                        else
                        {
                            //定位到实盘量输入框
                            sysFun.FocusTextBoxOnGrid(grd, intIndex, "txtCountedQty");
                        }

                        lsvSearchGoods.ItemsSource = null;

                        //有的版本在此处失去焦点，而有的不，为此确保失去焦点
                        popSearchGoods.IsOpen = false;
                    }
                    else
                    {
                        //show the popup
                        popSearchGoods.IsOpen = true;

                        //跳到最前面
                        GridClass.ListViewScrollIntoRow(lsvSearchGoods, 0, true);
                    }

                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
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

        private void lsv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the selected goods ID for HandleConfirmGoodsPopup to use.
            mstrGoodsIDOnListView = GridClass.lsv_SelectionChanged(sender);

        }

        private void txtVoucherNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passes the voucher number to sysFun.CopyAndShowTooltip; the shared small tooltip is
            // closed again on mouse leave.
            sysFun.CopyAndShowTooltip((sender as TextBlock).Text);
        }

        private void txtVoucherNo_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            // The page buttons disable themselves and show the wait cursor while ShowPage runs,
            // restoring both in finally; they pass 1 for first, 2 for previous, 3 for next and 4
            // for last.
            try
            {
                (sender as Button).IsEnabled = false;

                Mouse.OverrideCursor = Cursors.Wait;
                ShowPage(1);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                (sender as Button).IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (sender as Button).IsEnabled = false;

                Mouse.OverrideCursor = Cursors.Wait;

                ShowPage(2);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                (sender as Button).IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (sender as Button).IsEnabled = false;

                Mouse.OverrideCursor = Cursors.Wait;
                ShowPage(3);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                (sender as Button).IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        //复制单元格内容
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        private void txtBatchNo_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter with GS1 composite parsing on: the scanned text is parsed, and
            // sysFun.UpdateBatchNoAndExpiration updates the line named by the box's Tag. Text that
            // does not parse is ignored.
            if (e.Key == Key.Return && gVar.SysPara.enabledGs1DatabarExpandedComposite)
            {
                string strComposite = (sender as TextBox).Text.Trim();

                if (strComposite.Length <= 0)
                {
                    return;
                }

                GS1Class oGS1 = sysFun.ParseGS1(strComposite);

                if (oGS1 != null)
                {
                    sysFun.UpdateBatchNoAndExpiration(mcolGoodsChose, oGS1, (sender as TextBox).Tag.ToString());
                }
            }

        }

        //批量添加商品
        private async void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // Bulk import, which needs a warehouse and deadline first. The import window receives
            // this control, the warehouse name and the deadline text. After it closes, if it added
            // lines (raising the recalculation flag), inventory and cost are fetched for the lines
            // that lack them.
            try
            {
                //检查是否选取了日期和仓库
                if (!IsValid())
                {
                    SelectDeadlineWarehouse();
                    return;
                }

                //打开窗口
                InventoryAdjustmentImportWindow inventoryAdjustmentImport = new InventoryAdjustmentImportWindow();
                inventoryAdjustmentImport.InitAsync(this, mstrWarehouseName, txtDeadline.Text);
                inventoryAdjustmentImport.Owner = (MainWindow)Window.GetWindow(this);
                inventoryAdjustmentImport.ShowDialog();

                if (mblnNeedUpdateInventoryAndCost)
                {
                    await UpdateInventoryAndCost(true, true);
                    mblnNeedUpdateInventoryAndCost = false;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (sender as Button).IsEnabled = false;

                Mouse.OverrideCursor = Cursors.Wait;
                ShowPage(4);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                (sender as Button).IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored before the first load. A cleared selection falls back to 10 rows without
            // saving anything, while a real choice is saved per user for this screen. The view
            // returns to page 1 because the old page numbers no longer match.
            try
            {
                if (!mblnIsFirstTimeLoading)
                {
                    if (cboPageSize.SelectedValue == null)
                    {
                        mintPageSize = 10;
                    }
                    else
                    {
                        mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                        sysFun.WriteIniByMsgIDAndUser(352, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                    }

                    ShowPage(1);
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void imgPrevPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pages the popup list backwards (2) or forwards (3), searching with the current name
            // box's text.
            GridClass.ListViewPaging(2, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecordsPop, mtxtCurGoodsName.Text);
        }

        private void imgNextPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ListViewPaging(3, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecordsPop, mtxtCurGoodsName.Text);
        }

        private void grd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Grid key handling is skipped while the popup is open, so the keys go to the
                // popup.
                if (!popSearchGoods.IsOpen)
                {
                    GridClass.HandleGridPreviewKeyDown(sender,e);
                }

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void btnHidePopup_Click(object sender, RoutedEventArgs e)
        {
            popSearchGoods.IsOpen = false;
        }

        private void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shows a goods picture through GridClass.ShowPic, passing it the current popup list
            // and paging controls.
            GridClass.ShowPic(sender as Image, popSearchGoods, lsvSearchGoods, mtxtCurGoodsName.Text, txtCurPage, txtTotalPage, txtTotalRecordsPop);
        }
    }
}
