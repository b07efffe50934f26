/*
 * Lists the current owner's payment terms in a grid and gates add, edit and delete by the
 * logged-in user's rights. On load it queries the table and then sets the visibility of the add
 * image and the action column, keeping a wait cursor until both steps finish. Adding and editing
 * open PaymentTermsSetupWindow modally. Each first clears the shared
 * gVar.NeedRefreshPaymentTerms_PaymentTerms flag and reloads the grid only if the flag is true
 * once the dialog closes. Selecting a row caches its id for double-click editing, and deletion is
 * refused for terms still in use.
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
    public partial class PaymentTermsWindow : Window
    {
        /// <summary>
        /// Id of the selected grid row, or null when nothing is selected. Only grd_SelectionChanged
        /// sets it.
        /// </summary>
        private string mstrID;
        private string mstrName;
        public PaymentTermsWindow()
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
                // Reset in finally so the cursor is restored even when loading or the permission
                // step fails.
                Mouse.OverrideCursor = null;
            }
        }


        private void Permission()
        {
            try
            {
                // Either admin status or the add right is enough. Hidden makes the image invisible
                // but keeps its layout space.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.PaymentTermsAdd == 1)
                {
                    imgAdd.Visibility = Visibility.Visible;
                }
                else
                {
                    imgAdd.Visibility = Visibility.Hidden;
                }

                // The action column at index 0 is collapsed only for a non-admin who has neither
                // the edit right nor the delete right. Either right alone keeps it visible.
                if (gVar.gUser.IsAdmin == 0 && gVar.gUser.PaymentTermsEdit == 0 && gVar.gUser.PaymentTermsDelete == 0)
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
                // Rights are evaluated here and selected as constant columns, so every returned
                // row carries the same has_right_edit and has_right_delete values. For an admin
                // the text becomes "select *,1 as has_right_edit ,1 as has_right_delete  from
                // payment_terms  where owner_id=@owner_id order by note asc".
                string sql = "select *";
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.PaymentTermsEdit == 1)
                {
                    sql = sql + ",1 as has_right_edit ";
                }
                else
                {
                    sql = sql + ",0 as has_right_edit ";
                }
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.PaymentTermsDelete == 1)
                {
                    sql = sql + ",1 as has_right_delete ";
                }
                else
                {
                    sql = sql + ",0 as has_right_delete ";
                }
                sql = sql + " from payment_terms  where owner_id=@owner_id";
                sql += " order by note asc";
                DataTable dt = await MySqlUtil.GetDataTableAsync(sql, null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                grd.ItemsSource = dt.DefaultView;
                txtTotal.Text = dt.Rows.Count.ToString();
                // Clearing the flag after each reload stops a leftover true value from triggering
                // another reload later.
                gVar.NeedRefreshPaymentTerms_PaymentTerms = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void ShowEdit(string strId)
        {
            // Clearing the flag before the dialog opens means only a change signalled during this
            // dialog triggers the reload.
            gVar.NeedRefreshPaymentTerms_PaymentTerms = false;
            try
            {
                PaymentTermsSetupWindow oWindow = new PaymentTermsSetupWindow();
                oWindow.Owner = (Window)System.Windows.Window.GetWindow(this);
                // InitAsync is awaited first so the edit form is filled before it appears.
                // ShowDialog blocks until the dialog closes, so the flag is read only afterwards.
                await oWindow.InitAsync(2, strId);
                oWindow.ShowDialog();
                if (gVar.NeedRefreshPaymentTerms_PaymentTerms)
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
            // The Tag of each edit image holds the id of its row.
            string strId = (sender as Image).Tag.ToString();
            ShowEdit(strId);
        }

        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strId = (sender as Image).Tag.ToString();
                // Terms still in use are refused before any confirmation, so the yes/no prompt
                // appears only for rows that may be deleted.
                if (await sysFun.IsUsedPaymentTerms(strId))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30060"));
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (await DeleteClass.DeletePaymentTerms(strId))
                    {
                        // The grid is reloaded before the message is shown, and only when the
                        // delete reports success.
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
                // Double-click checks the edit right by itself, because the action column may be
                // visible through the delete right alone.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.PaymentTermsEdit == 1)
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
                // An empty selection resets the cached id to null, and a later double-click then
                // does nothing.
                if (grd.SelectedItem != null)
                {
                    DataRowView rowview = (DataRowView)grd.SelectedItem;
                    mstrID = rowview.Row["row_id"].ToString();
                    mstrName = rowview.Row["note"].ToString();
                }
                else
                {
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
            // Follows the same refresh protocol as ShowEdit, but uses operation type 1 and passes
            // no id.
            gVar.NeedRefreshPaymentTerms_PaymentTerms = false;
            PaymentTermsSetupWindow oWindow = new PaymentTermsSetupWindow();
            oWindow.Owner = (Window)System.Windows.Window.GetWindow(this);
            await oWindow.InitAsync(1);
            oWindow.ShowDialog();
            if (gVar.NeedRefreshPaymentTerms_PaymentTerms)
            {
                await LoadDataFromDB();
            }
        }


    }
}
