/*
 * Lists the current owner's income categories in a grid, sorted by name, and lets the user add,
 * edit or delete them according to the permission flags on gVar.gUser. Add and edit open
 * IncomeCategoryEditWindow modally; that dialog calls Feedback(true) after a successful save, and
 * the grid is reloaded once the dialog closes if the flag is set. Deleting is refused while
 * money_io holds an income voucher using the category; otherwise the user confirms and
 * DeleteClass.DeleteIncomeCategory removes it before the grid is reloaded.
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
    /// IncomeCategoryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IncomeCategoryWindow : Window
    {
        /// <summary>
        /// Static, so it is shared by every instance and can be set by IncomeCategoryEditWindow
        /// through Feedback; it is reset before each dialog opens and read after ShowDialog
        /// returns.
        /// </summary>
        static bool mblnNeedRefersh = false;
        /// <summary>
        /// Category id of the selected row, taken from category_id in grd_SelectionChanged and null
        /// when nothing is selected.
        /// </summary>
        private string mstrRowID;
        public IncomeCategoryWindow()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The wait cursor is cleared in finally, so it is restored even if loading throws.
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
                // Admins and users with the income-category add right see the add icon; the
                // per-row edit and delete rights are set separately in LoadDataFromDB.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.IncomeCategoryAdd == 1)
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

            // The two constant 0 columns give the DataTable has_right_edit and has_right_delete
            // columns that the loop below overwrites per row.
            try
            {
                // 查询语句
                DataTable tb = await MySqlUtil.GetDataTableAsync("select *,  0 as has_right_edit, 0 as has_right_delete " +
        " from income_category " +
          " where owner_id=@owner_id"
          + " order by category_name ", null, null,
          new MySqlParameter("@owner_id", gVar.gstrOwnerID)
          );




                //计算权限

                for (int i = 0; i < tb.Rows.Count; i++)
                {
                    // Rights depend only on the current user, so each row gets the same pair: a
                    // non-admin with IncomeCategoryEdit = 1 and IncomeCategoryDelete = 0 gets 1
                    // and 0, an admin gets 1 and 1.
                    int intEdit = 0;
                    int intDel = 0;


                    if (gVar.gUser.IsAdmin == 1)

                    {
                        intEdit = 1;
                        intDel = 1;

                    }
                    else
                    {
                        if (gVar.gUser.IncomeCategoryEdit == 1)
                            intEdit = 1;

                        if (gVar.gUser.IncomeCategoryDelete == 1)
                            intDel = 1;
                    }

                    tb.Rows[i]["has_right_edit"] = intEdit;
                    tb.Rows[i]["has_right_delete"] = intDel;

                }




                // On an exception the message is shown and the grid and total keep their previous
                // contents.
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
                IncomeCategoryEditWindow oWindow = new IncomeCategoryEditWindow();
                oWindow.Owner = Window.GetWindow(this);
                // Mode 2 is edit; InitAsync loads the category name before ShowDialog blocks until
                // the dialog closes.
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
                // Each edit icon's Tag carries its row's category id; a null Tag or a non-Image
                // sender throws and is reported by the catch.
                string strId = (sender as Image).Tag.ToString();
                ShowEdit(strId); // 2-edit

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }









        /// <summary>
        /// Called with true by IncomeCategoryEditWindow after a successful insert or update.
        /// </summary>
        public static void Feedback(bool blnNeedRefersh)
        {
            mblnNeedRefersh = blnNeedRefersh;

        }



          private async Task<bool> IsUsed(string strId)
        {
            bool isUsed = false;
            // Only money_io rows whose voucher_type_id is the Income voucher type and whose owner
            // matches count as uses; the type value is written into the SQL text, the ids are
            // parameters. If the query throws, the message is shown and false is returned.
            try
            {
                // 检验： 收费类型是否在 money_io表里 

                if (await MySqlUtil.ExistsAsync("select row_id from money_io where income_expense_category_id=@category_id" +
                    " and voucher_type_id=" +
                    ((int)gVar.VoucherType.Income).ToString()
                    + " and owner_id=@owner_id"
                    + "  limit 0,1", null, null,
                    new MySqlParameter("@category_id", strId),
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
                // The usage check runs before the confirmation prompt, so a category in use is
                // refused without asking.
                if (await IsUsed(strId) == true)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30015"));
                    return;
                }



                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {

                    // The grid is reloaded and the message shown only when DeleteIncomeCategory
                    // returns true.
                    if ((await DeleteClass.DeleteIncomeCategory(strId)) == true)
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




        /// <summary>
        /// Both check-state changes reload the list through LoadDataFromDB.
        /// </summary>
        private async void chkShowInValidWarehouses_Checked(object sender, RoutedEventArgs e)
        {
            await LoadDataFromDB();
        }

        private async void chkShowInValidWarehouses_Unchecked(object sender, RoutedEventArgs e)
        {
            await LoadDataFromDB();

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
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.IncomeCategoryEdit == 1)
                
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
                // The shared gVar.SmallTooltip popup is closed whenever the selection changes or
                // the pointer leaves the grid.
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView drv = (DataRowView)grd.SelectedItem;

                    mstrRowID = drv.Row["category_id"].ToString();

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
            // Same sequence as ShowEdit but in add mode (1) without an id; the dialog clears its
            // name box after each insert, so several categories can be added before one reload.
            mblnNeedRefersh = false;
            IncomeCategoryEditWindow oWindow = new IncomeCategoryEditWindow();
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
