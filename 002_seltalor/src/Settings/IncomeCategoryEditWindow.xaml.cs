/*
 * Dialog that adds a new income category for the current owner or renames an existing one, chosen
 * by the mode passed to InitAsync, which the caller must await before ShowDialog. In edit mode the
 * stored name is loaded and remembered so the duplicate check can be skipped when the name is
 * unchanged. After a successful insert or update it calls IncomeCategoryWindow.Feedback(true), so
 * the list reloads once this dialog closes; the dialog itself stays open after saving.
 */
using System;
using System.Windows.Ink;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using MySqlConnector;
using System.Threading.Tasks;
using seltalor.Util;

namespace seltalor.Settings
{
    /// <summary>
    /// IncomeCategoryEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IncomeCategoryEditWindow : Window
    {
        // Operation Type 1-add; 2- edit
        private int mintOpType = -1;
        /// <summary>
        /// Id and stored name of the category being edited; both stay null in add mode, and
        /// mstrCurName also stays null if the lookup finds no row.
        /// </summary>
        private string mstrCurID, mstrCurName;

        public IncomeCategoryEditWindow()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // intOpType  1-add，2-edit
        public async Task InitAsync(int intOpType, string strCurID = null)
        {
            // Stays -1 until InitAsync runs; btnSave_Click does nothing for values other than 1
            // and 2.
            mintOpType = intOpType;

            if (mintOpType == 1)
            {
                Title = gFun.ReadTextFromLanguage("30002");

            }
            else if (mintOpType == 2)
            {
                Title = gFun.ReadTextFromLanguage("30003");
                mstrCurID = strCurID;

                // Awaited so the name box is filled before the caller shows the dialog.
                await LoadDataFromdB(strCurID);
            }
        }


        private async Task LoadDataFromdB(string strId)
        {

            string sql;
            try
            {
                // Looked up by category_id alone; only the first row is read, and if none matches
                // the name box and mstrCurName stay as they were.
                sql = "select * from income_category where category_id=@category_id";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@category_id", strId);

                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                txtName.Text = dr["category_name"].ToString();
                                mstrCurName= dr["category_name"].ToString();
                            }

                        }
                    }
                }




            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the name box raises the Save button's Click, so keyboard saves take the
                // same validation path.
                btnSave.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                string strName = null;

                if (mintOpType == 1)
                {
                     // Trimmed before the empty check, so whitespace-only input counts as empty.
                     strName = txtName.Text.Trim().ToString();

                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30012"));
                        return;
                    }

                    // Duplicate names are checked within the current owner only.
                    if (await MySqlUtil.ExistsAsync("select * from income_category where owner_id=@owner_id"
                       
                       +" and category_name=@category_name", null, null,
                       new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                       new MySqlParameter("@category_name", strName)) == true)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30013"));
                        return;
                    }


                    if (await MySqlUtil.ExecuteNonQueryAsync("insert into income_category(owner_id,category_name) values("
                        + "@owner_id,@category_name)", null, null,
                        new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                        new MySqlParameter("@category_name", strName)) > 0)
                    {
                        IncomeCategoryWindow.Feedback(true);
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                        // Cleared after a successful insert so another category can be entered
                        // without reopening the dialog.
                        txtName.Text = "";
                    }
                }
                else if (mintOpType == 2)
                {
                    strName = txtName.Text.Trim().ToString();

                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30012"));
                        return;
                    }

                    // Exact, case-sensitive comparison with the loaded name: an unchanged "Rent"
                    // typed as " Rent " trims to "Rent", skips the duplicate check and goes
                    // straight to the update, while "rent" is checked like a new name.
                    if(!strName.Equals(mstrCurName))
                    {
                        if (await MySqlUtil.ExistsAsync("select * from income_category where owner_id=@owner_id"
                       
                       +" and category_name=@category_name", null, null,
                       new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                       new MySqlParameter("@category_name", strName)) == true)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30013"));
                            return;
                        }
                    }


                    // The update targets category_id alone; success is judged by at least one
                    // affected row.
                    if (await MySqlUtil.ExecuteNonQueryAsync("update income_category set category_name=@category_name" +
                        
                        " where category_id=@category_id", null, null,
                        new MySqlParameter("@category_name", strName),
                        new MySqlParameter("@category_id", mstrCurID)) > 0)
                    {
                        IncomeCategoryWindow.Feedback(true);
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
