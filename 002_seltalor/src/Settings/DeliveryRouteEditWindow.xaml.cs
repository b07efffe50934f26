/*
 * Adds or renames a delivery route for the current owner in a small dialog. The caller creates the
 * window and must await InitAsync before showing it. Type 1 prepares an empty form. Type 2 also
 * stores the row id and loads the route's note into both the text box and mstrCurName.
 * btnSave_Click reads that state to choose between insert and update, and it rejects empty names
 * and names another route of the same owner already uses. Pressing Enter in the name box runs the
 * same save path, and errors appear in a message box instead of propagating.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;
using MySqlConnector;
using static seltalor.Util.gFun;
using static seltalor.Util.gVar;
using static seltalor.Util.MySqlUtil;
using static seltalor.Util.sysFun;

namespace seltalor.Settings
{
    public partial class DeliveryRouteEditWindow : Window
    {
        /// <summary>
        /// Operation mode set by InitAsync, 1 for add and 2 for edit. The default of -1 makes a
        /// save do nothing until InitAsync has run.
        /// </summary>
        private int mintOpType = -1;
        /// <summary>
        /// Row id of the route being edited. It is set only in edit mode and is the sole key of the
        /// update.
        /// </summary>
        private string mstrCurID = null;
        /// <summary>
        /// Name as loaded from the database. An edit that keeps this exact name can skip the
        /// duplicate check.
        /// </summary>
        private string mstrCurName;
        public DeliveryRouteEditWindow()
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
        /// Any value other than 1 or 2 leaves the title as it is and loads nothing.
        /// </summary>
        public async Task InitAsync(int intOpType, string strCurID = null)
        {
            mintOpType = intOpType;
            if (this.mintOpType == 1)//add
            {
                this.Title = ReadTextFromLanguage("10962");
            }
            else if (this.mintOpType == 2)// edit
            {
                this.Title = ReadTextFromLanguage("10963");
                this.mstrCurID = strCurID;
                await LoadDataFromdBAsync(strCurID);
            }
           
        }
        private async Task LoadDataFromdBAsync(string strId)
        {
            try
            {
                string sql = "select * from route where row_id =@row_id";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {

                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@row_id", strId);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            // Only the first matching row is read. If no row has this id, the text
                            // box stays empty and mstrCurName stays null.
                            if (await dr.ReadAsync())
                            {
                                txtName.Text = dr["note"].ToString();
                                mstrCurName = dr["note"].ToString();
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
            // Raising the button's Click event, instead of calling the handler directly, runs the
            // same validation and save as a mouse click.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                btnSave.RaiseEvent(new System.Windows.RoutedEventArgs(Button.ClickEvent));
            }
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            bool success = false;
            try
            {
                string sql = null;
                string strName = null;
                if (mintOpType == 1)//add
                {
                    // Trimming turns a name of only spaces into an empty string, which is refused.
                    // For example, "  North " is stored as "North".
                    strName = txtName.Text.Trim().ToString();
                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(ReadTextFromLanguage("30012"));
                        return;
                    }
                    // The duplicate check is limited to the current owner, so the same name may
                    // exist under another owner.
                    if(await Util.MySqlUtil.ExistsAsync("select * from route where owner_id=@owner_id and note=@note", null, null, new MySqlParameter("@owner_id", gstrOwnerID), new MySqlParameter("@note", strName)))
                    {
                        MessageBox.Show(ReadTextFromLanguage("30013"));
                        return;
                    }
                    sql = "insert into route(owner_id,note) values(@owner_id,@note)";
                    if (await Util.MySqlUtil.ExecuteNonQueryAsync(sql, null, null, new MySqlParameter("@owner_id", gstrOwnerID), new MySqlParameter("@note", strName))>0)
                    {
                        success = true;
                        MessageBox.Show(ReadTextFromLanguage("30014"));
                        // After a successful add the box is cleared and the window stays open, so
                        // several routes can be entered one after another.
                        txtName.Text = "";
                    }
                }
                else if (mintOpType == 2)//edit
                {
                    strName = txtName.Text.Trim().ToString();
                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(ReadTextFromLanguage("30012"));
                        return;
                    }
                    // The C# comparison is ordinal. Saving "North" unchanged skips the check,
                    // while changing it to "north" runs it. If the load found no row, mstrCurName
                    // is null and the check always runs.
                    if(!strName.Equals(mstrCurName))
                    {
                        if (await Util.MySqlUtil.ExistsAsync("select * from route where owner_id=@owner_id and note=@note", null, null, new MySqlParameter("@owner_id", gstrOwnerID), new MySqlParameter("@note", strName)))
                        {
                            MessageBox.Show(ReadTextFromLanguage("30013"));
                            return;
                        }
                    }
                    // The update is keyed only by row id, not by owner.
                    sql = "update route set note=@note where row_id=@id";
                    // Success depends on the affected-row count. If zero rows change, for example
                    // because the id is unknown, no message is shown and the feedback call is
                    // skipped.
                    if (await Util.MySqlUtil.ExecuteNonQueryAsync(sql, null, null, new MySqlParameter("@note", strName), new MySqlParameter("@id", mstrCurID))>0)
                    {
                        success = true;
                        MessageBox.Show(ReadTextFromLanguage("30014"));
                    }
                }
                // Feedback is called only after a successful save.
                if (success)
                {
                    DeliveryRouteWindow.Feedback(true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
