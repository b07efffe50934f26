/*
 * Provides the add-and-edit dialog for one delivery_status entry, whose only editable field is its
 * note. InitAsync must run before ShowDialog: it stores the operation type (1 add, 2 edit) and,
 * when editing, reads the current note into txtName and mstrName. btnSave_Click trims the text,
 * then rejects empty input and notes the same owner already uses. It then inserts or updates, and
 * calls sysFun.SetFlagOfDeliveryStatus(true) on success. Pressing Enter in the name box runs the
 * same save path.
 */
using System;
using System.Windows;
using MySqlConnector;
using seltalor.Util;

namespace seltalor.Settings
{
    public partial class DeliveryStatusSetupWindow : System.Windows.Window
    {
        /// <summary>
        /// Holds the row_id of the entry being edited. It is set only in edit mode and used in the
        /// update's where clause.
        /// </summary>
        private string mstrID;
        /// <summary>
        /// Holds the note as loaded for editing; btnSave_Click compares it with the new text so an
        /// unchanged name skips the duplicate check.
        /// </summary>
        private string mstrName;
        /// <summary>
        /// Stays -1 until InitAsync runs. With -1, btnSave_Click validates the text but matches
        /// neither branch, so nothing is saved.
        /// </summary>
        private int mintOpType = -1;
        public DeliveryStatusSetupWindow()
        {
            // Any error raised while building the window's content is shown in a message box
            // rather than passed to the caller.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        public async System.Threading.Tasks.Task InitAsync(int intOpType, string strId = null)
        {
            mintOpType = intOpType;
            if (mintOpType == 1)
            {
                Title = gFun.ReadTextFromLanguage("11600");
            }
            else if (mintOpType == 2)
            {
                Title = gFun.ReadTextFromLanguage("11601");
                mstrID = strId;
                // Reads the single note value for the row so the text box opens with the current
                // name.
                mstrName = await MySqlUtil.GetSingleValueAsync($"select note from delivery_status where row_id={strId}");
                txtName.Text = mstrName;
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void txtName_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Raising ClickEvent on btnSave runs btnSave_Click just as a mouse click would, so
                // Enter and the button share one validation path.
                btnSave.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Trimming means input of only spaces counts as empty: "  " becomes "" with length
                // 0 and is rejected.
                string strName = txtName.Text.Trim().ToString();
                if (strName.Length <= 0)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11602"));
                    return;
                }
                if (mintOpType == 1)
                {
                    // The duplicate check covers only the current owner's rows, and the note is
                    // passed as a parameter.
                    if (await MySqlUtil.ExistsAsync($"select * from delivery_status where owner_id={gVar.gstrOwnerID} and note=@note", null, null, new MySqlParameter("@note", strName)))
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11603"));
                        return;
                    }
                    // A result above 0 means a row was inserted. Only then is the flag set and the
                    // box cleared, and the dialog stays open for another entry.
                    if (await MySqlUtil.ExecuteNonQueryAsync($"insert into delivery_status(owner_id,note) values({gVar.gstrOwnerID},@note)", null, null, new MySqlParameter("@note", strName)) > 0)
                    {
                        sysFun.SetFlagOfDeliveryStatus(true);
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                        txtName.Text = "";
                    }
                }
                else if (mintOpType == 2)
                {
                    // Without this comparison, saving an edit with an unchanged name would match
                    // its own row and be refused as a duplicate.
                    if (!strName.Equals(mstrName))
                    {
                        if (await MySqlUtil.ExistsAsync($"select * from delivery_status where owner_id={gVar.gstrOwnerID} and note=@note", null, null, new MySqlParameter("@note", strName)))
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11603"));
                            return;
                        }
                    }
                    // When no row is affected, no message is shown and the flag is not set.
                    if (await MySqlUtil.ExecuteNonQueryAsync($"update delivery_status set note=@note where row_id={mstrID}", null, null, new MySqlParameter("@note", strName)) > 0)
                    {
                        sysFun.SetFlagOfDeliveryStatus(true);
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
