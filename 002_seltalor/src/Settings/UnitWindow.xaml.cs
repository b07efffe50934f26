/*
 * Shows the current owner's units in a grid, and the user's rights decide whether adding, editing
 * and deleting are offered. Window_Loaded fills the grid first and then applies permissions,
 * keeping a wait cursor until both steps end. Add and edit open UnitSetupWindow as a modal dialog
 * around the shared gVar.NeedRefreshUnit_Unit flag. The flag is cleared before the dialog and
 * checked after it closes to decide whether to reload. A row selection caches the unit id for
 * double-click editing, and a delete is blocked while the unit is still in use.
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
namespace seltalor.Settings
{
    public partial class UnitWindow : Window
    {
        /// <summary>
        /// Cached unit_id of the selected row, or null with no selection. Only grd_SelectionChanged
        /// writes it.
        /// </summary>
        private string mstrID;
        private string mstrName;
        public UnitWindow()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                await LoadDataFromDB();
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs in finally so the wait cursor never stays on after a failure.
                Mouse.OverrideCursor = null;
            }
        }


        private void Permission()
        {
            try
            {
                // The add image appears for admins or holders of the add right. Hidden makes it
                // invisible but still reserves its place in the layout.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.UnitAdd == 1)
                {
                    imgAdd.Visibility = Visibility.Visible;
                }
                else
                {
                    imgAdd.Visibility = Visibility.Hidden;
                }

                // The first grid column holds the row actions. It collapses only when the user is
                // not an admin and has neither the edit nor the delete right.
                if (gVar.gUser.IsAdmin == 0 && gVar.gUser.UnitEdit == 0 && gVar.gUser.UnitDelete == 0)
                {
                    grd.Columns[0].Visibility = Visibility.Collapsed;
                }
                else
                {
                    grd.Columns[0].Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async Task LoadDataFromDB()
        {
            try
            {
                // Rights are turned into constant columns, so each row of the result has identical
                // flag values. A non-admin with the edit right but without the delete right gets
                // "select *,1 as has_right_edit ,0 as has_right_delete  from unit  where
                // owner_id=@owner_id order by unit_name asc".
                string sql = "select *";
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.UnitEdit == 1)
                {
                    sql = sql + ",1 as has_right_edit ";
                }
                else
                {
                    sql = sql + ",0 as has_right_edit ";
                }
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.UnitDelete == 1)
                {
                    sql = sql + ",1 as has_right_delete ";
                }
                else
                {
                    sql = sql + ",0 as has_right_delete ";
                }
                sql = sql + " from unit  where owner_id=@owner_id";
                sql += " order by unit_name asc";
                DataTable dt = await MySqlUtil.GetDataTableAsync(sql, null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                grd.ItemsSource = dt.DefaultView;
                txtTotal.Text = dt.Rows.Count.ToString();
                // Resetting the flag after a reload keeps an old true value from causing another
                // reload later.
                gVar.NeedRefreshUnit_Unit = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void ShowEdit(string strId)
        {
            // The flag starts false here, so only a change reported while this dialog is open
            // leads to the reload below.
            gVar.NeedRefreshUnit_Unit = false;
            try
            {
                UnitSetupWindow oWindow = new UnitSetupWindow();
                oWindow.Owner = (Window)System.Windows.Window.GetWindow(this);
                // The form is filled before it is shown. ShowDialog returns only when the dialog
                // closes, so the flag is checked after the dialog has finished.
                await oWindow.InitAsync(2, strId);
                oWindow.ShowDialog();
                if (gVar.NeedRefreshUnit_Unit)
                {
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
            // The image's Tag carries the unit id of its row.
            string strId = (sender as Image).Tag.ToString();
            ShowEdit(strId);
        }

        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strId = (sender as Image).Tag.ToString();
                // A unit that is still in use is rejected before the user is asked to confirm.
                if (await sysFun.IsUsedUnit(strId))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30060"));
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (await DeleteClass.DeleteUnit(strId))
                    {
                        // The reload happens only when the delete reports success, and it runs
                        // before the message.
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

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrID == null)
                {
                    return;
                }
                // Only the edit right is checked here, because the action column can also be
                // visible when the user holds just the delete right.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.UnitEdit == 1)
                {
                    ShowEdit(mstrID);
                }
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

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView rowview = (DataRowView)grd.SelectedItem;
                    // The unit grid uses unit_id and unit_name as its key and name columns.
                    mstrID = rowview.Row["unit_id"].ToString();
                    mstrName = rowview.Row["unit_name"].ToString();
                }
                else
                {
                    // With no selection the cached id becomes null, so a double-click returns
                    // without opening the dialog.
                    mstrID = null;
                    mstrName = null;
                }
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

        private async void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Add uses the same flag protocol as ShowEdit, with operation type 1 and no id.
            gVar.NeedRefreshUnit_Unit = false;
            UnitSetupWindow oWindow = new UnitSetupWindow();
            oWindow.Owner = (Window)System.Windows.Window.GetWindow(this);
            await oWindow.InitAsync(1);
            oWindow.ShowDialog();
            if (gVar.NeedRefreshUnit_Unit)
            {
                await LoadDataFromDB();
            }
        }


    }
}
