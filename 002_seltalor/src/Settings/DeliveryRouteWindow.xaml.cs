/*
 * Lists the current owner's delivery routes in a grid and lets the user add, edit or delete them
 * according to the permission flags on gVar.gUser. On load, LoadDataFromDB fills the grid and
 * Permission shows or hides the add icon. The add and edit paths open DeliveryRouteEditWindow
 * modally and reload the grid afterwards if the static refresh flag was set through Feedback while
 * the dialog was open. Deleting first checks that no customer or supplier address refers to the
 * route, then asks for confirmation before calling DeleteClass.DeleteRoute and reloading.
 */
using System;
using System.Data;



using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using MySqlConnector;
using System.Threading.Tasks;
using seltalor.Util;
using System.Windows.Controls;

namespace seltalor.Settings
{
    /// <summary>
    /// DeliveryRouteWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DeliveryRouteWindow : Window
    {
        /// <summary>
        /// Static, so one flag is shared by every instance of this window and can be set through
        /// Feedback without a reference to the instance; it is reset before each dialog opens and
        /// read after ShowDialog returns.
        /// </summary>
        static bool mblnNeedRefersh = false;
        /// <summary>
        /// Id of the selected grid row, taken from the row_id column in grd_SelectionChanged and
        /// null when nothing is selected; grd_MouseDoubleClick relies on it.
        /// </summary>
        private string mstrRowID;
        public DeliveryRouteWindow()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The wait cursor is cleared in finally, so it is restored even if loading or the
            // permission check throws.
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

        // 权限控制
        private void Permission()
        {
            try
            {
                // Admins and users with the route-add right see the add icon; Hidden rather than
                // Collapsed keeps its layout space.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.RouteAdd == 1)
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

        private async Task LoadDataFromDB()
        {

            // The query selects two constant 0 columns so the DataTable already has has_right_edit
            // and has_right_delete columns that the loop below overwrites per row; rows are
            // limited to the current owner and sorted by note.
            try
            {
                // 查询语句
                DataTable tb = await MySqlUtil.GetDataTableAsync("select *,  0 as has_right_edit, 0 as has_right_delete " +
        " from route " +
          " where owner_id=@owner_id"
          + " order by note ", null, null,
          new MySqlParameter("@owner_id", gVar.gstrOwnerID));




                //计算权限

                for (int i = 0; i < tb.Rows.Count; i++)
                {
                    // Rights depend only on the current user, so each row gets the same pair: a
                    // non-admin with RouteEdit = 1 and RouteDelete = 0 gets 1 and 0, an admin gets
                    // 1 and 1.
                    int intEdit = 0;
                    int intDel = 0;


                    if (gVar.gUser.IsAdmin == 1)

                    {
                        intEdit = 1;
                        intDel = 1;

                    }
                    else
                    {
                        if (gVar.gUser.RouteEdit == 1)
                            intEdit = 1;

                        if (gVar.gUser.RouteDelete == 1)
                            intDel = 1;
                    }

                    tb.Rows[i]["has_right_edit"] = intEdit;
                    tb.Rows[i]["has_right_delete"] = intDel;

                }




                // On an exception the message is shown and the previous ItemsSource and total stay
                // as they were.
                grd.ItemsSource = tb.DefaultView;

                txtTotal.Text = tb.Rows.Count.ToString();


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private async void ShowEdit(string strId)
        {
            try

            {
                // Cleared first so a true value left from an earlier dialog does not trigger a
                // reload.
                mblnNeedRefersh = false;
                DeliveryRouteEditWindow oWindow = new DeliveryRouteEditWindow();
                oWindow.Owner = Window.GetWindow(this);
                // Mode 2 is edit; InitAsync is awaited before ShowDialog so the dialog's fields
                // are loaded first, and ShowDialog then blocks until the dialog closes.
                await oWindow.InitAsync(2, strId);

                oWindow.ShowDialog();

                if (mblnNeedRefersh == true)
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
            try
            {
                // Each edit icon's Tag carries its row's route id; a null Tag or a non-Image
                // sender throws and is reported by the catch.
                string strId = (sender as Image).Tag.ToString();
                ShowEdit(strId); // 2-edit

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }









        public static void Feedback(bool blnNeedRefersh)
        {
            mblnNeedRefersh = blnNeedRefersh;

        }



          /// <summary>
          /// Reports whether any address of the current owner refers to the route; limit 0,1 stops
          /// at the first match. If the query throws, the message is shown and false is returned.
          /// </summary>
          private async Task<bool> IsUsed(string strId)
        {
            bool isUsed = false;
            try
            {

                //路线检查，检查路线是否存在客户或供应商内
                if (await MySqlUtil.ExistsAsync("select address_id from customer_supplier_addr where route_id=@route_id"
                    + " and owner_id=@owner_id"
                    + "  limit 0,1", null, null,
                    new MySqlParameter("@route_id", strId),
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID)) == true)
                {
                    isUsed = true;
                    return isUsed;
                }






            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return isUsed;
            

        }

        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {


                string strId = (sender as Image).Tag.ToString();
                // The usage check runs before the confirmation prompt, so a referenced route is
                // refused without asking.
                if (await IsUsed(strId) == true)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30015"));
                    return;
                }



                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {

                    // The grid is reloaded and the message shown only when DeleteRoute returns
                    // true; false leaves the grid unchanged with no message here.
                    if ((await DeleteClass.DeleteRoute(strId)) == true)
                    {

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
                if (mstrRowID == null)
                {
                    return;
                }

                // The edit right is checked again because a double-click does not go through the
                // edit icon.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.RouteEdit == 1)
                
                {
                    this.ShowEdit(mstrRowID); // 2-edit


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
                    DataRowView drv = (DataRowView)grd.SelectedItem;

                    mstrRowID = drv.Row["row_id"].ToString();

                }
                else
                {
                    mstrRowID = null;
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

        private async  void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same sequence as ShowEdit but in add mode (1) without an id.
            mblnNeedRefersh = false;
            DeliveryRouteEditWindow oWindow = new DeliveryRouteEditWindow();
            oWindow.Owner = Window.GetWindow(this);
            await oWindow.InitAsync(1); // 1-add

            oWindow.ShowDialog();

            if (mblnNeedRefersh == true)
            {
                await LoadDataFromDB();
            }
        }
    }
}
