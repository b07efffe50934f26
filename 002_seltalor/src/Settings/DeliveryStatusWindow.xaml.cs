/*
 * Shows the current owner's delivery_status rows in a grid and manages them through the modal
 * DeliveryStatusSetupWindow. LoadDataFromDB loads the rows and stamps each one with edit and
 * delete rights from gVar.gUser, and Permission shows or hides the add icon. Before opening the
 * dialog, every add or edit path clears gVar.NeedRefreshDeliveryStatus_DeliveryStatusWindow and
 * reloads afterwards only if the flag was set meanwhile. A delete first checks whether the status
 * is in use, then asks for confirmation. mstrID tracks the selected row for double-click editing.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;

namespace seltalor.Settings
{
    public partial class DeliveryStatusWindow : System.Windows.Window
    {
        /// <summary>
        /// Holds the selected row's row_id as text, or null when there is no selection.
        /// grd_SelectionChanged sets it and grd_MouseDoubleClick uses it.
        /// </summary>
        private string mstrID;
        public DeliveryStatusWindow()
        {
            InitializeComponent();
        }
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The wait cursor is set before the try, and the finally block restores it whether the
            // load succeeds or throws.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                await LoadDataFromDB();
                // Errors inside LoadDataFromDB are caught there, so this permission step still
                // runs when loading fails.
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
                // An admin gets the add icon regardless of DeliveryStatusAdd; anyone else needs
                // that right equal to 1.
                if (gVar.gUser.IsAdmin == 1 ||
                    gVar.gUser.DeliveryStatusAdd == 1)
                {
                    imgAdd.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden keeps the icon's space in the layout, so nearby controls keep their
                    // positions.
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
                // The zero-valued has_right_edit and has_right_delete columns exist only so the
                // loop can store per-row rights in the table the grid binds to.
                DataTable oDT = await MySqlUtil.GetDataTableAsync($"select *, " +
                                              " 0 as has_right_edit, 0 as has_right_delete " +
                                              " from delivery_status " +
                                              " where owner_id=" + gVar.gstrOwnerID + " order by row_id asc");
                // Every row gets identical values because they come from the user, not the row.
                // For example, a user with IsAdmin 0, edit 0 and delete 1 yields 0 and 1 on each
                // row.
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
                        if (gVar.gUser.DeliveryStatusEdit == 1)
                        {
                            intRightEdit = 1;
                        }
                        if (gVar.gUser.DeliveryStatusDelete == 1)
                        {
                            intRightDelete = 1;
                        }
                    }
                    oDT.Rows[i]["has_right_edit"] = intRightEdit;
                    oDT.Rows[i]["has_right_delete"] = intRightDelete;
                }
                // The grid binds to the DataView, so its selected items are DataRowView objects.
                grd.ItemsSource = oDT.DefaultView;
                txtTotal.Text = oDT.Rows.Count.ToString();
                // Resetting the flag here means that only a later change made in a dialog can
                // request another reload.
                gVar.NeedRefreshDeliveryStatus_DeliveryStatusWindow = false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// This method is async void and catches its own errors, since callers cannot observe them.
        /// Clearing the flag first ties the reload to changes made inside this dialog alone.
        /// </summary>
        private async void ShowEdit(string strId)
        {
            gVar.NeedRefreshDeliveryStatus_DeliveryStatusWindow = false;
            try
            {
                DeliveryStatusSetupWindow oWindow = new DeliveryStatusSetupWindow();
                // This window becomes the dialog's Owner so that the modal dialog stays above it.
                oWindow.Owner = (DeliveryStatusWindow)System.Windows.Window.GetWindow(this);
                // Type 2 with the id puts the dialog in edit mode, and InitAsync loads the current
                // note before ShowDialog blocks until the dialog closes.
                await oWindow.InitAsync(2, strId);
                oWindow.ShowDialog();
                if (gVar.NeedRefreshDeliveryStatus_DeliveryStatusWindow)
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
            // The icon's Tag holds the row_id of the row it sits in.
            string strId = (sender as Image).Tag.ToString();
            ShowEdit(strId);
        }
        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strId = (sender as Image).Tag.ToString();
                // When sysFun.IsUsedDeliveryStatus returns true, a localized message is shown and
                // the delete stops without asking the user.
                if (await sysFun.IsUsedDeliveryStatus(strId))
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30060"));
                    return;
                }
                // The delete runs only when the user answers Yes.
                if (System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30020"),
                    gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // A false result from DeleteDeliveryStatus skips the flag, the reload and the
                    // success message.
                    if (await DeleteClass.DeleteDeliveryStatus(strId))
                    {
                        // Setting the shared flag and reloading come before the success message,
                        // so the grid is already updated when the message appears.
                        sysFun.SetFlagOfDeliveryStatus(true);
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
        /// Uses the same add sequence as imgAdd_MouseLeftButtonDown: type 1 with no id, then a
        /// reload only if the flag was set.
        /// </summary>
        private async void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            gVar.NeedRefreshDeliveryStatus_DeliveryStatusWindow = false;
            DeliveryStatusSetupWindow oWindow = new DeliveryStatusSetupWindow();
            oWindow.Owner = (DeliveryStatusWindow)System.Windows.Window.GetWindow(this);
            await oWindow.InitAsync(1);
            oWindow.ShowDialog();
            if (gVar.NeedRefreshDeliveryStatus_DeliveryStatusWindow)
            {
                await LoadDataFromDB();
            }
        }
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // With no row selected, mstrID is null and the double-click is ignored.
                if (mstrID == null)
                {
                    return;
                }
                // Mirrors the per-row edit right: admin, or DeliveryStatusEdit equal to 1.
                if (gVar.gUser.IsAdmin == 1 ||
                    gVar.gUser.DeliveryStatusEdit == 1)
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
            // The shared tooltip is closed when the mouse leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A new selection also closes the shared tooltip.
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    var row = (DataRowView)grd.SelectedItem;
                    // The id is kept as text because ShowEdit and InitAsync take it as a string.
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
            // The grid and the event are passed to sysFun.CopyGridCell, which performs the copy.
            sysFun.CopyGridCell(e, grd);
        }
        private async void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clears the flag, opens the dialog in add mode, and reloads only if the dialog set
            // the flag.
            gVar.NeedRefreshDeliveryStatus_DeliveryStatusWindow = false;
            DeliveryStatusSetupWindow oWindow = new DeliveryStatusSetupWindow();
            oWindow.Owner = (DeliveryStatusWindow)System.Windows.Window.GetWindow(this);
            await oWindow.InitAsync(1);
            oWindow.ShowDialog();
            if (gVar.NeedRefreshDeliveryStatus_DeliveryStatusWindow)
            {
                await LoadDataFromDB();
            }
        }
    }
}
