/*
 * Lists the current owner's expense categories in a grid and lets the user add, edit or delete
 * them according to the user's rights. LoadDataFromDB fetches the rows, writes edit and delete
 * rights into placeholder columns and binds the grid, and Permission shows or hides the add image.
 * Add and edit open ExpenseCategoryEditWindow modally. The static flag mblnNeedRefersh is cleared
 * before the dialog opens, set by the dialog through Feedback, and read after ShowDialog returns
 * to decide whether to reload. Delete first checks whether any expense voucher uses the category,
 * then asks for confirmation.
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
    /// ExpenseCategoryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ExpenseCategoryWindow : Window
    {
        /// <summary>
        /// Static so the edit dialog can set it through Feedback without holding a reference to
        /// this window; it is therefore shared by every instance of this window.
        /// </summary>
        private static bool mblnNeedRefersh = false;
        /// <summary>
        /// Key of the selected grid row, kept by grd_SelectionChanged for the double-click handler;
        /// null when nothing is selected.
        /// </summary>
        private string mstrRowID = null;
        public ExpenseCategoryWindow()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The wait cursor covers the load, and the finally block restores it even when an
            // exception escapes.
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

                // Admins or users with the add right see the add image; Collapsed hides it without
                // reserving layout space.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.ExpenseCategoryAdd == 1)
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
                // The two constant columns exist so the DataTable has has_right_edit and
                // has_right_delete columns to write into below; without them the row assignments
                // would throw.
                string sqlStr = "select *,  0 as has_right_edit, 0 as has_right_delete  from expense_category "
                   + " where owner_id=@owner_id"
                   + " order by category_name ";
                DataTable dt = await MySqlUtil.GetDataTableAsync(sqlStr, null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID));


                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    int intHasRightEdit = 0;

                    int intHasRightDelete = 0;

                    // An admin gets both rights; otherwise each comes from its own flag. For
                    // example, edit 1 and delete 0 gives a row that is editable but not deletable.
                    // Every row gets the same values because they depend only on the user.
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intHasRightEdit = 1;

                        intHasRightDelete = 1;
                    }
                    else
                    {
                        if (gVar.gUser.ExpenseCategoryEdit == 1)
                        {
                            intHasRightEdit = 1;
                        }

                        if (gVar.gUser.ExpenseCategoryDelete == 1)
                        {
                            intHasRightDelete = 1;
                        }
                    }

                    dt.Rows[i]["has_right_edit"] = intHasRightEdit;

                    dt.Rows[i]["has_right_delete"] = intHasRightDelete;

                }

                // Binding the DefaultView shows rows in the query's name order, and txtTotal shows
                // the row count, which is 0 for an empty result.
                grd.ItemsSource = dt.DefaultView;
                txtTotal.Text = dt.Rows.Count.ToString();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// async void so click handlers can call it without awaiting, with errors caught here;
        /// clearing the flag first means only a save made in this dialog causes the reload.
        /// </summary>
        private async void ShowEdit(string strId)
        {

            try
            {
                mblnNeedRefersh = false;

                var oWindow = new ExpenseCategoryEditWindow();

                oWindow.Owner = Window.GetWindow(this);

                await oWindow.InitAsync(gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, strId);

                // ShowDialog blocks until the dialog closes, so the flag is read only after any
                // save inside it.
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
                // The image's Tag holds the category id of its grid row.
                String strId = (sender as Image).Tag.ToString();

                ShowEdit(strId);


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Called by the edit dialog after a successful insert or update.
        /// </summary>
        public static void Feedback(bool blnNeedRefersh)
        {
            mblnNeedRefersh = blnNeedRefersh;
        }

        private async Task<bool> IsUsed(string strId)
        {
            bool isUsed = false;

            try
            {
                // The expense voucher type goes into the SQL as its integer value; limit 0,1 stops
                // at the first matching row because only existence matters.
                string sqlStr = "select row_id from money_io where income_expense_category_id=@category_id"
                    + " and voucher_type_id=" + ((int)gVar.VoucherType.Expense).ToString()
                    + " and owner_id=@owner_id  limit 0,1";
                if (await MySqlUtil.ExistsAsync(sqlStr, null, null, new MySqlParameter("@category_id", strId), new MySqlParameter("@owner_id", gVar.gstrOwnerID))==true)
                {
                    isUsed = true;
                    return isUsed;
                }
                


            }
            catch (Exception ex)
            {
                // On an error the message is shown and false is returned, so the caller goes on to
                // the confirmation prompt.
                MessageBox.Show(ex.Message);
            }

            return isUsed;
        }
        private async void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                String strId = (sender as Image).Tag.ToString();

                if (await IsUsed(strId))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30015"));
                    return;
                }


                // Deletion requires a Yes answer; the list is reloaded and the success message
                // shown only when DeleteExpenseCategory returns true.
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (await DeleteClass.DeleteExpenseCategory(strId))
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
        /// Both checkbox handlers only reload; the query itself reads no checkbox state.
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
                // A double-click with no selected row does nothing.
                if (mstrRowID == null)
                {
                    return;

                }

                // Applies the same edit right that decides has_right_edit for the rows.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.ExpenseCategoryEdit == 1)
                {
                    ShowEdit(mstrRowID);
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
                // The shared tooltip is closed on selection change and on mouse leave so it does
                // not stay open over another row.
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView dataRow = (DataRowView)grd.SelectedItem;
                    mstrRowID = dataRow.Row["category_id"].ToString();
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

        /// <summary>
        /// Same flag sequence as ShowEdit, but opens the dialog in add mode with no id.
        /// </summary>
        private async void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mblnNeedRefersh = false;

            
            var oWindow = new ExpenseCategoryEditWindow();

            oWindow.Owner = Window.GetWindow(this);

            await oWindow.InitAsync(gVar.ENUM_OP_TYPE.OP_TYPE_ADD);

            oWindow.ShowDialog();

            if (mblnNeedRefersh == true)
            {
                await LoadDataFromDB();
            }
        }
    }
}
