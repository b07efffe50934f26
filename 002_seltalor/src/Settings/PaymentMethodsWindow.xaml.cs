/*
 * Lists the current owner's settlement accounts as payment methods and lets the user add, edit or
 * delete them according to the user's rights. LoadDataFromDB fetches the accounts with reserved
 * ones first and writes edit and delete rights into placeholder columns. It then binds the grid
 * and clears the global gVar.NeedRefreshPaymentMode flag. Add and edit clear that same flag, open
 * PaymentMethodSetupWindow modally, and reload only if the flag is set when the dialog closes.
 * Reserved accounts never receive the delete right, and delete also asks sysFun.IsUsedSA whether
 * the account is in use.
 */
using System;
using System.Data;
using System.Linq;
using MySqlConnector;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;
namespace seltalor.Settings
{
    /// <summary>
    /// PaymentMethodsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PaymentMethodsWindow : Window
    {
        /// <summary>
        /// Account id of the selected grid row, set by grd_SelectionChanged and read on
        /// double-click; null when nothing is selected.
        /// </summary>
        private string mstrID = null;
        public PaymentMethodsWindow()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
           // The wait cursor covers the load, and the finally block resets it even after an
           // exception.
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
                Mouse.OverrideCursor = null;
            }
        }

        private void Permission()
        {
            try
            {

                // Admins or users with the add right see the add image; otherwise it is collapsed.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.PaymentModeAdd == 1)
                {
                    imgAdd.Visibility = Visibility.Visible;
                }
                else
                {
                    imgAdd.Visibility = Visibility.Collapsed;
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
                // The constant columns give the DataTable has_right_edit and has_right_delete
                // columns to assign below; is_reserved desc puts reserved (nonzero) accounts above
                // the others, then names ascend.
                string sqlStr = "select *,  0 as has_right_edit, 0 as has_right_delete  from settlement_account "
                   + " where owner_id=@owner_id"
                   + " order by is_reserved desc,account_name asc";

                DataTable dt = await MySqlUtil.GetDataTableAsync(sqlStr, null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID));


                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    int intHasRightEdit = 0;

                    int intHasRightDelete = 0;

                    // int.Parse throws on a null or non-numeric is_reserved; the catch then shows
                    // the message and the grid is not rebound.
                    int intIsReserved= int.Parse(dt.Rows[i]["is_reserved"].ToString());

                    // Examples: an admin on a row with is_reserved 1 gets edit 1 and delete 0; a
                    // non-admin with the delete right on a row with is_reserved 0 gets delete 1.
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
                        if (gVar.gUser.PaymentModeEdit == 1)
                        {
                            intHasRightEdit = 1;
                        }

                        if (gVar.gUser.PaymentModeDelete == 1)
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

                grd.ItemsSource = dt.DefaultView;
                txtTotal.Text = dt.Rows.Count.ToString();


                // Reached only after a successful load, so a flag set after this point marks a
                // change made since the grid was filled.
                gVar.NeedRefreshPaymentMode = false;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void ShowEdit(string strId)
        {
            // The flag is global and cleared before the dialog opens, so only a change during this
            // dialog triggers the reload.
            gVar.NeedRefreshPaymentMode = false;

            

            try
            {
                PaymentMethodSetupWindow oWindow = new PaymentMethodSetupWindow();

                // GetWindow(this) returns this window itself, so the cast matches here.
                oWindow.Owner = (PaymentMethodsWindow)Window.GetWindow(this);

                await oWindow.InitAsync(gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, strId);

                // ShowDialog blocks until the dialog closes, so the flag is read only after any
                // save inside it.
                oWindow.ShowDialog();

                if (gVar.NeedRefreshPaymentMode)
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

            // The image's Tag holds the account id of its grid row.
            String strId = (sender as Image).Tag.ToString();

            ShowEdit(strId);
        }

        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                String strId = (sender as Image).Tag.ToString();

                // An account reported as in use gets a localized message and is not deleted.
                if (await sysFun.IsUsedSA(strId))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30060"));
                    return;
                }


                // Deletion requires a Yes answer to the confirmation prompt.
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // After a successful delete, SetFlagOfPaymentMode is called with true before
                    // the reload, and the reload then clears gVar.NeedRefreshPaymentMode again.
                    if (await DeleteClass.DeleteSA(strId))
                    {
                        sysFun.SetFlagOfPaymentMode(true);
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

        /// <summary>
        /// Same sequence as imgAdd_MouseLeftButtonDown, so this button and the add image open the
        /// dialog the same way in add mode.
        /// </summary>
        private async void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            gVar.NeedRefreshPaymentMode=false;

            PaymentMethodSetupWindow oWindow = new PaymentMethodSetupWindow();

            oWindow.Owner = (PaymentMethodsWindow)Window.GetWindow(this);

            await oWindow.InitAsync(gVar.ENUM_OP_TYPE.OP_TYPE_ADD);

            oWindow.ShowDialog();

            if (gVar.NeedRefreshPaymentMode)
            {
                await LoadDataFromDB();
            }
        }

        /// <summary>
        /// 判断是否有修改的权限
        /// </summary>
        /// <returns></returns>
        private bool HasRightModify(string strId, bool blnShowMsg = true)
        {
            // Returns true only for admins or users with the edit right; strId and blnShowMsg do
            // not affect the result.
            bool blnReturn = false;

            try
            {
                

                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.PaymentModeEdit == 1)
                {
                    blnReturn = true;
                }
                else
                {
                    blnReturn = false;
                }
                    
                
                
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnReturn;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double-click with no selected row does nothing.
                if (mstrID == null)
                {
                    return;

                }

                // Applies the same edit right that decides has_right_edit for the rows.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.PaymentModeEdit == 1)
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
            // The shared tooltip is closed when the mouse leaves the grid and when the selection
            // changes, so it does not stay over another row.
            gVar.SmallTooltip.IsOpen=false;
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView dataRow = (DataRowView)grd.SelectedItem;
                    mstrID = dataRow.Row["account_id"].ToString();
                }
                else
                {
                    mstrID = null;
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

        /// <summary>
        /// Shown only when Permission allows adding; clears the flag, opens the dialog in add mode
        /// and reloads if the flag was set.
        /// </summary>
        private async void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            gVar.NeedRefreshPaymentMode=false;

            PaymentMethodSetupWindow oWindow = new PaymentMethodSetupWindow();

            oWindow.Owner = (PaymentMethodsWindow)Window.GetWindow(this);

            await oWindow.InitAsync(gVar.ENUM_OP_TYPE.OP_TYPE_ADD);

            oWindow.ShowDialog();

            if (gVar.NeedRefreshPaymentMode)
            {
                await LoadDataFromDB();
            }
        }
    }
}
