/*
 * Lists the current owner's warehouses in a grid, opens WarehouseEditWindow to add or edit them,
 * and deletes them. On load it sets the show-disabled checkbox from trial and licence state and a
 * per-user INI value, loads the rows, and then shows or hides the add icon by permission.
 * LoadDataFromDB builds the query and writes the user's edit and delete rights into two computed
 * columns of each row. Dialogs report saves through gVar.NeedRefreshWarehouse, which this window
 * turns into gVar.NeedReloadWarehouse. On closing, that flag makes WarehouseUtil reload the shared
 * warehouse list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;

using seltalor.Util;
using MySqlConnector;

namespace seltalor.Settings
{
    public partial class WarehouseWindow : Window
    {


        /// <summary>
        /// warehouse_id of the selected grid row as a string, or null when nothing is selected.
        /// grd_SelectionChanged keeps it current and double-click editing reads it.
        /// </summary>
        string mstrWarehouseID = null;


        public WarehouseWindow()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is cleared in finally so an error does not leave it set.
                Mouse.OverrideCursor = Cursors.Wait;

                // InitCtrls must run first because the query in LoadDataFromDB reads the checkbox
                // state.
                InitCtrls();

                await LoadDataFromDB();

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

        private void InitCtrls()
        {
            try
            {
                // Expired trial users and edition type 1 users are held to valid warehouses. The
                // box is forced off and hidden, so the stored preference is not consulted.
                if (gVar.gblnIsUsingOnlineTrial && gVar.gblnHasExpired)
                {
                    // 试用过期，只显示有效的
                    this.chkShowInValidWarehouses.IsChecked = false;
                    this.chkShowInValidWarehouses.Visibility = Visibility.Collapsed;
                }
                else if (gVar.gLicense != null && gVar.gLicense.EditionType == 1)
                {
                    // 标准免费版  只显示有效的
                    this.chkShowInValidWarehouses.IsChecked = false;
                    this.chkShowInValidWarehouses.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.chkShowInValidWarehouses.Visibility = Visibility.Visible;
                    // Otherwise the saved per-user value decides, with "0" as the default when
                    // unset. 1 checks the box, any other integer unchecks it, and a non-integer
                    // throws into the catch below.
                    if (int.Parse(sysFun.ReadIniByMsgIDAndUser(349, "show_disabled_warehouse", "0")) == 1)
                    {
                        this.chkShowInValidWarehouses.IsChecked = true;
                    }
                    else
                    {
                        this.chkShowInValidWarehouses.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Permission()
        {
            try
            {
                // Hidden rather than Collapsed keeps the icon's space in the layout.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.WarehouseAdd == 1)
                {
                    imgAdd.Visibility = Visibility.Visible;
                }
                else
                {
                    imgAdd.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 从数据库中加载数据
        /// </summary>
        private async Task LoadDataFromDB()
        {
            try
            {
                // The status column is computed in SQL from is_valid, using two localized texts
                // passed as parameters. has_right_edit and has_right_delete start as constant 0
                // columns that the loop below overwrites per row.
                string strSQL = "select warehouse.*, " +
                    " if (is_valid=1,@valid_text,@invalid_text)  as status_name, " +
                    " 0 as has_right_edit, 0 as has_right_delete " +
                    " from warehouse " +
                    " left join status_def on warehouse.is_valid=status_def.status_id " +
                    " where warehouse.owner_id=@owner_id";
                // Unchecked limits the list to is_valid=1, and checked shows all rows. Reserved
                // warehouses sort first, then rows sort by name.
                if (chkShowInValidWarehouses.IsChecked == false)
                {
                    strSQL += " and is_valid= 1 ";
                }
                strSQL += " order by is_reserved desc,warehouse_name asc";
                
                DataTable dt = await MySqlUtil.GetDataTableAsync(strSQL, null, null,
                    new MySqlParameter("@valid_text", gFun.ReadTextFromLanguage("10059")),
                    new MySqlParameter("@invalid_text", gFun.ReadTextFromLanguage("10060")),
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                // An admin may edit every row and delete non-reserved ones. Other users get edit
                // from WarehouseEdit and delete from WarehouseDelete, but still only for
                // non-reserved rows. Example: a non-admin with both rights set to 1, on a row with
                // is_reserved=1, gets edit 1 and delete 0.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    int intHasRightEdit = 0;
                    int intHasRightDelete = 0;
                    
                    // A NULL is_reserved makes int.Parse throw, which aborts the loop before the
                    // grid is rebound, so the previous contents stay.
                    int intIsReserved = int.Parse(dt.Rows[i]["is_reserved"].ToString());

                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intHasRightEdit = 1;

                        if (intIsReserved == 0)
                        {
                            intHasRightDelete = 1;
                        }
                    }
                    else
                    {
                        if (gVar.gUser.WarehouseEdit == 1)
                        {
                            intHasRightEdit = 1;
                        }
                        if (gVar.gUser.WarehouseDelete == 1)
                        {
                            if (intIsReserved == 0)
                            {
                                intHasRightDelete = 1;
                            }
                        }
                    }
                    
                    dt.Rows[i]["has_right_edit"] = intHasRightEdit;
                    dt.Rows[i]["has_right_delete"] = intHasRightDelete;
                }
                // Rebinding replaces the grid contents. The total counts rows after the validity
                // filter.
                this.grd.ItemsSource = dt.DefaultView;
                txtTotal.Text = dt.Rows.Count.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The shared flag is reset first so that only a save in this dialog sets it. ShowDialog
        /// blocks until the dialog closes, and the list is then reloaded only if something was
        /// saved. NeedReloadWarehouse is set for Window_Closing. Being async void, this method
        /// cannot be awaited by callers, so it catches its own errors.
        /// </summary>
        private async void ShowEdit(string strId)
        {
            gVar.NeedRefreshWarehouse = false;

            try
            {
                WarehouseEditWindow oWindow = new WarehouseEditWindow();
                oWindow.Owner = (WarehouseWindow)Window.GetWindow(this);
                await oWindow.InitAsync(2, strId);
                oWindow.ShowDialog();

                if (gVar.NeedRefreshWarehouse)
                {
                    gVar.NeedReloadWarehouse = true;

                    await LoadDataFromDB();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked icon's Tag holds the row's warehouse ID.
            string strId = (sender as System.Windows.Controls.Image).Tag.ToString();
            ShowEdit(strId);
        }

        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strId = (sender as System.Windows.Controls.Image).Tag.ToString();

                // Deletion passes three gates in order: reserved rows are refused, rows that
                // WarehouseUtil.IsUsed reports as in use are refused, and then the user must
                // answer Yes.
                if (await MySqlUtil.ExistsAsync("select * from warehouse where warehouse_id=@warehouse_id and is_reserved=1 ", null, null,
                    new MySqlParameter("@warehouse_id", strId)))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30302"));
                    return;
                }
                if (await WarehouseUtil.IsUsed(strId))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30303"));
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Only on reported success is the shared reload flag set and the list
                    // reloaded. The reload happens before the message, so the grid already lacks
                    // the row when the message shows.
                    if (await DeleteClass.DeleteWarehouse(strId))
                    {
                        gVar.NeedReloadWarehouse = true;

                        await LoadDataFromDB();

                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void chkShowInValidWarehouses_Checked(object sender, RoutedEventArgs e)
        {
            // grd can be null while InitializeComponent is still building the window, in which
            // case this skips both the reload and the preference write. Changes that InitCtrls
            // makes during Window_Loaded also arrive here, so that path can load the data one
            // extra time and rewrite the same preference.
            if (grd != null)
            {
                await LoadDataFromDB();
                // Stored after the reload so that InitCtrls restores this choice the next time the
                // window opens.
                sysFun.WriteIniByMsgIDAndUser(349, "show_disabled_warehouse", "1");
            }
        }

        private async void chkShowInValidWarehouses_Unchecked(object sender, RoutedEventArgs e)
        {
            if (grd != null)
            {
                await LoadDataFromDB();
                sysFun.WriteIniByMsgIDAndUser(349, "show_disabled_warehouse", "0");
            }
        }

        /// <summary>
        /// 判断是否有编辑的权限
        /// </summary>
        private bool HasRightModify(string strId, bool blnShowMsg = true)
        {
            // The result depends only on the user's admin flag or WarehouseEdit right, so it is
            // the same for every row. If an exception occurs, the result stays false.
            bool blnResult = false;

            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.WarehouseEdit == 1)
                {
                    blnResult = true;
                }
                else
                {
                    blnResult = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnResult;
        }


        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // With no selected row there is nothing to edit.
                if (mstrWarehouseID == null)
                {
                    return;
                }

                if (HasRightModify(mstrWarehouseID))
                {
                    ShowEdit(mstrWarehouseID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // gVar.SmallTooltip is shared, so it is closed whenever the pointer leaves the grid or
            // the selection changes.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView driver;

                    // Items are DataRowViews because ItemsSource is the DataTable's DefaultView
                    // set in LoadDataFromDB.
                    driver = (DataRowView)grd.SelectedItem;

                    mstrWarehouseID = driver.Row["warehouse_id"].ToString();
                }
                else
                {
                    mstrWarehouseID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copies the cell under the context menu through sysFun.
            sysFun.CopyGridCell(e, grd);
        }

        private async void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // When sysFun.IsOverRestrictedQtyOfWarehouse returns true, no dialog opens.
            if (await sysFun.IsOverRestrictedQtyOfWarehouse(true))
            {
                return;
            }

            // Same flag protocol as ShowEdit, but with mode 1 and no ID.
            gVar.NeedRefreshWarehouse = false;

            WarehouseEditWindow oWindow = new WarehouseEditWindow();
            oWindow.Owner = (WarehouseWindow)Window.GetWindow(this);
            await oWindow.InitAsync(1, null);
            oWindow.ShowDialog();

            if (gVar.NeedRefreshWarehouse)
            {
                gVar.NeedReloadWarehouse = true;

                await LoadDataFromDB();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            
        }

        private async void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Reloads the shared list only if an add, edit or delete happened while this window
            // was open. The handler does not cancel closing, so the window can close before the
            // reload finishes.
            if (gVar.NeedReloadWarehouse)
            {
                await WarehouseUtil.LoadWarehousesAsync();
            }
        }
    }
}
