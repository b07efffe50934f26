/*
 * Lists the delivery_way rows that belong to the current owner in a grid, and lets the user add,
 * edit and delete them through a modal DeliveryMethodsSetupWindow. LoadDataFromDB fills the grid
 * and gives each row edit and delete rights taken from gVar.gUser. Permission shows or hides the
 * add icon from the same user record. Adding and editing follow one pattern: clear
 * gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow, open the dialog modally, and reload only
 * if the flag was set while the dialog was open. The selected row's id is kept in mstrID so that a
 * double-click on the grid can open the editor.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;

namespace seltalor.Settings
{
    public partial class DeliveryMethodsWindow : System.Windows.Window
    {
        /// <summary>
        /// Holds the row_id of the grid's selected row as text, or null when nothing is selected.
        /// grd_SelectionChanged writes it and grd_MouseDoubleClick reads it.
        /// </summary>
        private string mstrID;
        public DeliveryMethodsWindow()
        {
            InitializeComponent();
        }
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor covers both the load and the permission check, and the finally
                // block restores the default cursor even when either one throws.
                Mouse.OverrideCursor = Cursors.Wait;
                await LoadDataFromDB();
                // LoadDataFromDB catches its own errors, so Permission still runs after a failed
                // load and the add icon still follows the user's rights.
                Permission();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        private void Permission()
        {
            try
            {
                // An IsAdmin value of 1 overrides the specific add right; any other value falls
                // through to the DeliveryMethodsAdd check.
                if (gVar.gUser.IsAdmin == 1 ||
                    gVar.gUser.DeliveryMethodsAdd == 1)
                {
                    imgAdd.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden, unlike Collapsed, keeps the icon's layout space, so the controls
                    // around it do not move for users without the right.
                    imgAdd.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        private async System.Threading.Tasks.Task LoadDataFromDB()
        {
            try
            {
                // The two literal zero columns give every row has_right_edit and has_right_delete
                // fields for the loop below to overwrite, because a DataTable only accepts values
                // for columns it already has.
                DataTable oDT = await MySqlUtil.GetDataTableAsync($"select *, " +
                                              " 0 as has_right_edit, 0 as has_right_delete " +
                                              " from delivery_way " +
                                              " where owner_id=" + gVar.gstrOwnerID + " order by row_id asc");
                // The rights depend only on the logged-in user, so every row gets the same pair.
                // For example, a non-admin with edit 1 and delete 0 gets 1 and 0 on each row,
                // while an admin gets 1 and 1.
                for (int i = 0; i < oDT.Rows.Count; i++)
                {
                    int intRightEdit = 0;
                    int intRightDelete = 0;
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intRightEdit = 1;
                        intRightDelete = 1;
                    }
                    else
                    {
                        if (gVar.gUser.DeliveryMethodsEdit == 1)
                        {
                            intRightEdit = 1;
                        }
                        if (gVar.gUser.DeliveryMethodsDelete == 1)
                        {
                            intRightDelete = 1;
                        }
                    }
                    oDT.Rows[i]["has_right_edit"] = intRightEdit;
                    oDT.Rows[i]["has_right_delete"] = intRightDelete;
                }
                // Binding to DefaultView makes each grid item a DataRowView, which
                // grd_SelectionChanged casts back to read row_id.
                grd.ItemsSource = oDT.DefaultView;
                txtTotal.Text = oDT.Rows.Count.ToString();
                // Clearing the flag after a load means a dialog must set it again before the next
                // reload happens.
                gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow = false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Because this is async void, callers carry on at once and cannot catch its errors, so it
        /// reports them itself. The flag is cleared first so that only a change made inside this
        /// dialog triggers the reload.
        /// </summary>
        private async void ShowEdit(string strId)
        {
            gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow = false;
            try
            {
                DeliveryMethodsSetupWindow oWindow = new DeliveryMethodsSetupWindow();
                // Making this window the dialog's Owner keeps the dialog in front of it while it
                // is open.
                oWindow.Owner = (DeliveryMethodsWindow)System.Windows.Window.GetWindow(this);
                // InitAsync is awaited before ShowDialog so the dialog is fully set up when it
                // appears. Edit passes 2 and the row id, where both add handlers pass 1 and no id.
                // ShowDialog blocks until the dialog closes.
                await oWindow.InitAsync(2, strId);
                oWindow.ShowDialog();
                if (gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow)
                {
                    await LoadDataFromDB();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked icon's Tag carries the row_id of its grid row, which becomes the id
            // handed to the editor.
            string strId = (sender as Image).Tag.ToString();
            ShowEdit(strId);
        }
        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strId = (sender as Image).Tag.ToString();
                // An id that sysFun.IsUsedDeliveryMethods reports as in use is refused with a
                // localized message before any confirmation is asked.
                if (await sysFun.IsUsedDeliveryMethods(strId))
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30060"));
                    return;
                }
                // Only a Yes answer goes on to the delete; answering No leaves everything
                // unchanged.
                if (System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30020"),
                    gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // When DeleteDeliveryMethod returns false, nothing is reloaded and no message
                    // is shown.
                    if (await DeleteClass.DeleteDeliveryMethod(strId))
                    {
                        // The shared flag is set and the grid reloaded before the success message,
                        // so the message appears over a grid that already lacks the deleted row.
                        sysFun.SetFlagOfDeliveryMethods(true);
                        await LoadDataFromDB();
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Runs the same steps as imgAdd_MouseLeftButtonDown: clear the refresh flag, open the
        /// setup dialog with type 1 and no id, then reload only if the flag came back set.
        /// </summary>
        private async void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow = false;
            DeliveryMethodsSetupWindow oWindow = new DeliveryMethodsSetupWindow();
            oWindow.Owner = (DeliveryMethodsWindow)System.Windows.Window.GetWindow(this);
            await oWindow.InitAsync(1);
            oWindow.ShowDialog();
            if (gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow)
            {
                await LoadDataFromDB();
            }
        }
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // mstrID stays null until a row is selected, so a double-click with no selection
                // does nothing.
                if (mstrID == null)
                {
                    return;
                }
                // Uses the same rule as the per-row edit right: admin, or DeliveryMethodsEdit
                // equal to 1.
                if (gVar.gUser.IsAdmin == 1 ||
                    gVar.gUser.DeliveryMethodsEdit == 1)
                {
                    ShowEdit(mstrID);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared gVar.SmallTooltip once the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The shared tooltip is also closed on every change of selection.
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    var row = (DataRowView)grd.SelectedItem;
                    // row_id is stored as text because it is passed unchanged to ShowEdit and from
                    // there to the dialog.
                    mstrID = row["row_id"].ToString();
                }
                else
                {
                    mstrID = null;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // sysFun.CopyGridCell receives the click event and the grid, and it decides which cell
            // is copied.
            sysFun.CopyGridCell(e, grd);
        }
        /// <summary>
        /// Opens the setup dialog in the add mode (type 1, no id) and reloads the grid only if the
        /// refresh flag was set while the dialog was open.
        /// </summary>
        private async void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow = false;
            DeliveryMethodsSetupWindow oWindow = new DeliveryMethodsSetupWindow();
            oWindow.Owner = (DeliveryMethodsWindow)System.Windows.Window.GetWindow(this);
            await oWindow.InitAsync(1);
            oWindow.ShowDialog();
            if (gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow)
            {
                await LoadDataFromDB();
            }
        }
    }
}
