/*
 * Provides a dialog for adding a new expense category for the current owner or renaming an
 * existing one. The caller must await InitAsync before ShowDialog. InitAsync records the operation
 * type and sets the title. For edits, it also loads the stored name into the text box and into
 * mstrCurName. The save handler validates the trimmed name and checks that the owner has no other
 * category with that name. It then writes an insert or update and calls
 * ExpenseCategoryWindow.Feedback(true), so the list window reloads after the dialog closes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MySqlConnector;
using seltalor.Util;

namespace seltalor.Settings
{
    /// <summary>
    /// ExpenseCategoryEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ExpenseCategoryEditWindow : Window
    {
        /// <summary>
        /// Category key of the row being edited, set only in edit mode and used as the where value
        /// of the update.
        /// </summary>
        private string mstrCurID = null;

        /// <summary>
        /// Name as loaded from the database, compared on save so the duplicate check can be skipped
        /// when the name is unchanged.
        /// </summary>
        private string mstrCurName = null;
       
        
       
        /// <summary>
        /// Operation type from InitAsync; while it stays -1, neither branch of the save handler
        /// matches and saving does nothing.
        /// </summary>
        private int mintOpType = -1;
        public ExpenseCategoryEditWindow()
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

        /// <summary>
        /// Sets mode and title, and in edit mode awaits the load so the text box is filled before
        /// the caller opens the dialog; any other operation value leaves the title as it is.
        /// </summary>
        public async Task InitAsync(int intOpType,string strCurID=null)
        {
            mintOpType = intOpType;

            if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
            {
                this.Title = gFun.ReadTextFromLanguage("30000");
            }
            else if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
            {
                this.Title = gFun.ReadTextFromLanguage("30001");

                mstrCurID = strCurID;

                await LoadDataFromdB(strCurID);

            }
            
        }
        

       

        private async Task LoadDataFromdB(string strId)
        {
            try
            {

                string sql = "select * from expense_category where category_id=@category_id";


                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {

                        cmd.CommandTimeout = 100;

                        cmd.Parameters.AddWithValue("@category_id", strId);


                        // ExecuteReaderAsync returns the base DbDataReader type, so the cast is
                        // needed to get the MySql reader.
                        using (MySqlDataReader dr = (MySqlDataReader)(await cmd.ExecuteReaderAsync()))
                        {
                            // Only the first row is read; if no row matches, the text box stays
                            // empty and mstrCurName stays null, so a later save always runs the
                            // duplicate check.
                            if (await dr.ReadAsync() == true)
                            {


                                txtName.Text = dr["category_name"].ToString();

                                mstrCurName = dr["category_name"].ToString();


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

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                string strName=null;
               

                if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    // Trimming means a name of only spaces ends up with length 0 and is rejected
                    // with a localized message.
                    strName = txtName.Text.Trim().ToString();

                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30012"));
                        return;
                    }

                    // One owner may not have two categories with the same name; the check runs
                    // before the insert so the user gets a message instead of a second row.
                    if (await MySqlUtil.ExistsAsync("select * from expense_category where owner_id=@owner_id and category_name=@category_name", null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@category_name", strName)))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30013"));

                        return;
                    }
                    

                    string sqlInsert = "insert into expense_category(owner_id,category_name) values(@owner_id,@category_name)";

                    if (await MySqlUtil.ExecuteNonQueryAsync(sqlInsert, null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@category_name", strName)) > 0)
                    {
                        ExpenseCategoryWindow.Feedback(true);

                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));


                        // The dialog stays open after a successful add and the box is cleared so
                        // another category can be entered at once.
                        txtName.Text = "";

                    }
                    
                }
                else if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                {
                   
                    strName = txtName.Text.Trim().ToString();

                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30012"));
                        return;
                    }

                    // Example: loaded "Food", typed " Food " trims to "Food", which is equal, so
                    // the check is skipped; otherwise the lookup would find this row itself and
                    // block the save. The comparison is case-sensitive, so "food" still runs the
                    // check.
                    if (!strName.Equals(mstrCurName))
                    {
                        if (await MySqlUtil.ExistsAsync("select * from expense_category where owner_id=@owner_id and category_name=@category_name", null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@category_name", strName)))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30013"));

                            return;
                        }
                    }
                    
                    

                    string sqlupdate = "update expense_category set category_name=@category_name where category_id=@category_id";

                    // Only a positive affected-row count sets the refresh flag and shows the
                    // success message; with zero rows reported nothing is shown.
                    if (await MySqlUtil.ExecuteNonQueryAsync(sqlupdate, null, null, new MySqlParameter("@category_name", strName), new MySqlParameter("@category_id", mstrCurID)) > 0)
                    {

                        ExpenseCategoryWindow.Feedback(true);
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
