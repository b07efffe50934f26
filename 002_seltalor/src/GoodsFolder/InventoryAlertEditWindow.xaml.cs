/*
 * Lets a user view and edit one goods item's per-warehouse inventory alert thresholds (minimum
 * quantity in the small unit) and turn alerting on or off for that item. InitAsync must run first:
 * it stores the goods ID, applies permissions, reads the goods header and small unit name, then
 * fills the shared mlstData list through LoadDataFromDB, which falls back to one default row per
 * warehouse when nothing is stored. Add and remove clicks only change mlstData in memory, and
 * removal just hides a row. btnSave_Click writes the enable flag and every row change in one MySQL
 * transaction, then reloads the list from the database.
 */
using MySqlConnector;
using seltalor.Util;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// InventoryAlertEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InventoryAlertEditWindow : Window
    {
        /// <summary>
        /// Goods key set by InitAsync and reused by every later query and save, so InitAsync must
        /// run before any save or reload.
        /// </summary>
        private string mstrGoodsID;

        //尝试在添加新记录时，用它来取诶没个个系统设置的小单位名称，但必建连接池内存，所以这变通一下
        private string mstrSmallUnitName;

        /// <summary>
        /// Each window of this type has its own list. Each load clears it first.
        /// </summary>
        private ObservableCollection<InventoryAlertClass> mlstData = new ObservableCollection<InventoryAlertClass>();

        /// <summary>
        /// The window shows no data until InitAsync is awaited with a goods ID.
        /// </summary>
        public InventoryAlertEditWindow()
        {
            InitializeComponent();
        }

        public async Task InitAsync(string strGoodsID)
        {
            try
            {
                // Stored before anything else so later saves and reloads target the same goods
                // row.
                mstrGoodsID = strGoodsID;

                // Reset so a failed header read cannot leave a unit name from an earlier call for
                // new rows.
                mstrSmallUnitName = null;
                
                InitCtrls();

                Permission();

                // The inner join on unit means a goods row without a matching small unit returns
                // nothing, leaving the header boxes untouched and mstrSmallUnitName null.
                string sql = "select goods_code,goods_name,model,spec,enabled_inventory_alert,unit.unit_name "
                 + ",brand.brand_name,enabled_batch_no  "
                  + " from goods "
                 + " inner join unit on unit.unit_id=goods.small_unit_id "
                 + " left join brand on brand.brand_id=goods.brand_id "
                 + " where goods_id=@goods_id";
                using(var conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100; //改为100秒
                    cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            txtGoodsCode.Text = dr["goods_code"].ToString();
                            txtBrand.Text = dr["brand_name"].ToString();
                            txtGoodsName.Text = dr["goods_name"].ToString();
                            txtModel.Text = dr["model"].ToString();
                            txtSpec.Text = dr["spec"].ToString();
                            mstrSmallUnitName = dr["unit_name"].ToString();
                            // Only the value 1 counts as enabled, and the grid is shown or hidden
                            // to match the checkbox.
                            if (int.Parse(dr["enabled_inventory_alert"].ToString()) == 1)
                            {
                                chkEnableInventoryAlert.IsChecked= true;
                                grd.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                chkEnableInventoryAlert.IsChecked = false;
                                grd.Visibility = Visibility.Hidden;
                            }
                        }
                    }
                }

                // Runs after the header read because new rows copy mstrSmallUnitName as their unit
                // label.
                await LoadDataFromDB(strGoodsID, mstrSmallUnitName);
           
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Clears mlstData and builds one unsaved row per warehouse in the application's
        /// "WarehouseSource" resource, numbering them SN 1..n; with three warehouses the rows get
        /// SN 1, 2 and 3, each with RowID -1, so saving inserts them.
        /// </summary>
        private string ShowInitWarehouses()
        {
            int iI = 0;
            string strErr = null;

            try
            {
                WarehouseCollection lst = Application.Current.Resources["WarehouseSource"] as WarehouseCollection;
                mlstData.Clear();
                for (iI = 0; iI < lst.Count; iI++)
                {
                    InventoryAlertClass temp  = new InventoryAlertClass();
                    temp.SN = iI + 1;
                    // RowID -1 marks a row that has no database record yet; the save and delete
                    // logic branch on this value.
                    temp.RowID = -1;
                    temp.IsVisible = true;
                    temp.UnitName = mstrSmallUnitName;
                    temp.WarehouseID = lst[iI].WarehouseID;
                    temp.WarehouseName = lst[iI].WarehouseName;
                    temp.IsVisibleRemoveBtn = true;
                    mlstData.Add(temp);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return strErr;
            }
            return strErr;
        }

        private void InitCtrls()
        {
           
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        /// <summary>
        /// Users who are admin or have GoodsEdit may toggle alerting and see Save; for others the
        /// checkbox is disabled and Save is collapsed.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsEdit == 1)
                {
                    chkEnableInventoryAlert.IsEnabled = true;
                    btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    chkEnableInventoryAlert.IsEnabled = false;
                    btnSave.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Hides the first row whose SN matches; hidden rows stay in mlstData so btnSave_Click can
        /// delete their database records.
        /// </summary>
        private void RemoveData(int intSN)
        {
            try
            {
                //只标识删除，不真正清除，以方便用户能够恢复
                for (int intI = 0; intI < mlstData.Count; intI++)
                {
                    if (mlstData[intI].SN == intSN)
                    {
                        mlstData[intI].IsVisible = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The remove image's Tag carries the row's SN, which identifies the row because
                // SNs are never reused within a load.
                string strSN = (sender as Image).Tag.ToString();
                if (strSN == null)
                {
                    return;
                }
                // Asks for confirmation, showing two language texts followed by the row's SN,
                // before hiding the row.
                if (MessageBox.Show(gFun.ReadTextFromLanguage("10694") + "\n" + gFun.ReadTextFromLanguage("30089") + strSN, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    RemoveData(int.Parse(strSN));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// 是否有重复的仓库选择
        /// </summary>
        /// <returns></returns>
        private bool ExistDuplicateWarehouse()
        {
            bool blnExistDuplicate = false;
            try
            {
                int iI;
                int iJ;
                for (iI = 0; iI < mlstData.Count; iI++)
                {
                    if (mlstData[iI].IsVisible
                        && null != mlstData[iI].WarehouseID)
                    {
                        int iWarehouseID = int.Parse(mlstData[iI].WarehouseID);

                        for (iJ = 0; iJ < mlstData.Count; iJ++)
                        {
                            if (iJ != iI
                                && mlstData[iJ].IsVisible
                                && null != mlstData[iJ].WarehouseID
                                && iWarehouseID == int.Parse(mlstData[iJ].WarehouseID)
                                )
                            {
                                blnExistDuplicate = true;
                                MessageBox.Show(gFun.ReadTextFromLanguage("10915") + "\n" + gFun.ReadTextFromLanguage("30089")
                                  + mlstData[iI].SN + "," + mlstData[iJ].SN);
                                return blnExistDuplicate;
                            }
                        }
                    }
                }
                return blnExistDuplicate;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return blnExistDuplicate;
            }
        }


        /// <summary>
        /// Validates the rows, then in one transaction updates the goods enable flag and, only when
        /// alerting is on, inserts, updates or deletes each alert row; on success it reloads the
        /// list and shows a confirmation.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            int intI;
            string strMinQty;
            string sql;
            int intEnabledInventoryAlert = 0;
            bool success = false;
            try
            {
                // Every visible row must have a warehouse even when alerting is being turned off;
                // the message names the first offending SN.
                for (intI = 0; intI < mlstData.Count; intI++)
                {
                    if (mlstData[intI].IsVisible
                        && null == mlstData[intI].WarehouseID)
                    {//用户没有必填项目
                        MessageBox.Show(gFun.ReadTextFromLanguage("30052") + "\n" + gFun.ReadTextFromLanguage("30089") + mlstData[intI].SN);
                        return;
                    }
                }

                if (chkEnableInventoryAlert.IsChecked == true)
                {
                    intEnabledInventoryAlert = 1;
                    // Duplicate warehouses are only checked when rows will actually be written.
                    if (ExistDuplicateWarehouse())
                    {
                        return;
                    }
                }
                else
                {
                    intEnabledInventoryAlert = 0;
                }
                //开始修改数据表

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {

                        sql = "update goods set enabled_inventory_alert=@enabled"
                           + " where goods_id=@goods_id and owner_id=@owner_id";
                        // The goods update is limited to the current owner; a negative result is
                        // treated as failure and rolled back, leaving success false so no reload
                        // happens.
                        if (await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null,
                                new MySqlParameter("@enabled", intEnabledInventoryAlert),
                                new MySqlParameter("@goods_id", mstrGoodsID),
                                new MySqlParameter("@owner_id", gVar.gstrOwnerID)) < 0) {
                            await tran.RollbackAsync();
                            return;
                        }

                        // When alerting is turned off, stored rows and hidden rows are left as
                        // they are in the database.
                        if (intEnabledInventoryAlert == 1)
                        {
                            //开启库存预警才能保存库存预差记录
                            for (intI = 0; intI < mlstData.Count; intI++)
                            {
                                if (mlstData[intI].IsVisible)
                                {
                                    // A blank minimum quantity is saved as 0.
                                    if (mlstData[intI].MinQty == null)
                                    {
                                        strMinQty = "0";
                                    }
                                    else
                                    {
                                        strMinQty = mlstData[intI].MinQty;
                                    }

                                    if (mlstData[intI].RowID == -1)
                                    {//新建
                                        sql = "insert into goods_inventory_alert(owner_id,goods_id,warehouse_id,min_qty_small_unit) values(@owner_id,@goods_id,@warehouse_id,@min_qty)";
                                    }
                                    else
                                    {
                                        sql = "update goods_inventory_alert set "
                                           + " warehouse_id=@warehouse_id, min_qty_small_unit=@min_qty"
                                          + " where owner_id=@owner_id"
                                           + " and row_id=@row_id"
                                           + " and goods_id=@goods_id";
                                    }
                                    // The same five parameters go to both statements; the insert
                                    // text does not use @row_id.
                                    if (await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null,
                                            new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                            new MySqlParameter("@goods_id", mstrGoodsID),
                                            new MySqlParameter("@warehouse_id", mlstData[intI].WarehouseID),
                                            new MySqlParameter("@min_qty", strMinQty),
                                            new MySqlParameter("@row_id", mlstData[intI].RowID)) < 0)
                                    {
                                        await tran.RollbackAsync();
                                        return;
                                    }
                                }
                                else
                                {//删除：  
                                    // A hidden row with RowID -1 was never stored, so it is simply
                                    // dropped.
                                    if (mlstData[intI].RowID != -1)
                                    {//不删除新建项目
                                        sql = "delete from goods_inventory_alert "
                                            + " where owner_id=@owner_id"
                                            + " and goods_id=@goods_id"
                                            + " and row_id=@row_id";
                                        if (await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null,
                                                new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                                new MySqlParameter("@goods_id", mstrGoodsID),
                                                new MySqlParameter("@row_id", mlstData[intI].RowID)) < 0)
                                        {
                                            await tran.RollbackAsync();
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                        // Set after the commit; the finally block reloads and reports success
                        // only when this is true.
                        await tran.CommitAsync();
                        success = true;
                    } catch {
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                // Reloading gives inserted rows their real RowIDs; without it they would keep
                // RowID -1 and a second save would insert them again. The finally also runs after
                // early returns, but success is false there.
                if (success)
                {
                    //应因为在没有保存的情况下（中途退出），用户查看了库存预警记录
                    await LoadDataFromDB(mstrGoodsID, mstrSmallUnitName);

                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                }
            }
        }


        /// <summary>
        /// Rebuilds mlstData from goods_inventory_alert for this goods and owner in row_id order,
        /// numbering rows SN 1..n, and shows default warehouse rows when none are stored.
        /// </summary>
        private async Task LoadDataFromDB(string strGoodsID, string strSmallUnitName)
        {
            int intI = 0;
            bool blnIsVisibleRemoveBtn = true;
            string sql;
            try
            {
                mlstData.Clear();

                // The remove button on loaded rows uses the same admin-or-GoodsEdit rule as
                // Permission.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsEdit == 1)
                {
                    blnIsVisibleRemoveBtn = true;
                }
                else
                {
                    blnIsVisibleRemoveBtn = false;
                }

                sql = "select goods_inventory_alert.*,warehouse.warehouse_name "
                     + " from goods_inventory_alert "
                    + " left join warehouse on warehouse.warehouse_id=goods_inventory_alert.warehouse_id "
                    + " where goods_inventory_alert.goods_id=@goods_id"
                    + " and goods_inventory_alert.owner_id=@owner_id"
                    + " order by goods_inventory_alert.row_id asc";
                intI = 0;
                using(var conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100; //改为100秒
                    cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            intI += 1;
                            InventoryAlertClass temp = new InventoryAlertClass();
                            temp.SN = intI;
                            temp.IsVisible = true;
                            temp.RowID = int.Parse(dr["row_id"].ToString());
                            temp.WarehouseID = dr["warehouse_id"].ToString();
                            temp.WarehouseName = dr["warehouse_name"].ToString();
                            // Stored quantities are shown rounded by gFun.MyRound to
                            // gVar.SysPara.QtyDP decimal places.
                            temp.MinQty = gFun.MyRound(decimal.Parse(dr["min_qty_small_unit"].ToString()), gVar.SysPara.QtyDP).ToString();
                            // When no unit name was passed, UnitName keeps its default value.
                            if (strSmallUnitName != null)
                            {//新建记录传入这个参数
                                temp.UnitName = strSmallUnitName;
                            }
                            temp.IsVisibleRemoveBtn = blnIsVisibleRemoveBtn;
                            mlstData.Add(temp);
                        }
                    }
                }

                // No stored rows, so the list is filled with one unsaved row per warehouse
                // instead.
                if (mlstData.Count <= 0)
                {
                    ShowInitWarehouses();
                }
                // Clearing ItemsSource first forces the grid to rebind even though the same
                // collection instance is assigned again.
                grd.ItemsSource = null;
                grd.ItemsSource = mlstData;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtMinQty_KeyDown(object sender, KeyEventArgs e)
        {
            // gFun.AllowTextBoxDecimal, given the quantity decimal places, decides whether the key
            // event is marked handled.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, false);
        }
        /// <summary>
        /// Appends an unsaved row with no warehouse, so Save rejects it until a warehouse is chosen
        /// or the row is removed.
        /// </summary>
        private void NewRow(int intSN)
        {
            try
            {
                InventoryAlertClass temp = new InventoryAlertClass();
                temp.SN = intSN;
                temp.RowID = -1;
                temp.IsVisible = true;
                temp.UnitName = mstrSmallUnitName;
                temp.WarehouseID = null;
                temp.WarehouseName = null;
                temp.IsVisibleRemoveBtn = true;
                mlstData.Add(temp);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void chkEnableInventoryAlert_Checked(object sender, RoutedEventArgs e)
        {
            grd.Visibility = Visibility.Visible;
        }

        private void chkEnableInventoryAlert_Unchecked(object sender, RoutedEventArgs e)
        {
            // Hidden keeps the grid's layout space, unlike the Collapsed used for the Save button.
            grd.Visibility = Visibility.Hidden;
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int intSN;
                // The new SN is one more than the last row's SN, hidden rows included: with rows
                // 1, 2 and 3 where row 2 is hidden, the new row gets 4, so SNs stay unique.
                if (mlstData.Count > 0)
                {
                    intSN = mlstData[mlstData.Count - 1].SN + 1;
                }
                else
                {
                    intSN = 1;
                }
                NewRow(intSN);

                // Scrolls the grid to the appended last row.
                sysFun.DatagridScrollIntoRow(grd, mlstData.Count - 1, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
