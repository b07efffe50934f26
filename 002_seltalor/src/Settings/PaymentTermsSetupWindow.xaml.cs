/*
 * Adds or renames a payment term, stored in the note column of payment_terms for the current
 * owner. InitAsync must be called before the window is shown: mode 1 adds, and mode 2 edits and
 * loads the existing note by id. Saving checks for an empty name and a duplicate name, then
 * inserts or updates and sets the payment-terms refresh flag through sysFun. The window stays open
 * after saving, and in add mode the text box is cleared for the next entry.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;
using MySqlConnector;

namespace seltalor.Settings
{
    /// <summary>
    /// PaymentTermsSetupWindow.xaml 的互動邏輯
    /// </summary>
    public partial class PaymentTermsSetupWindow : Window
    {
        /// <summary>
        /// 1 means add and 2 means edit; it stays -1 until InitAsync runs. Save treats any value
        /// other than 1 as an update.
        /// </summary>
        int mintOpType = -1;
        string mstrID = null;
        /// <summary>
        /// The note as loaded in edit mode. Save compares against it so that keeping the same name
        /// skips the duplicate check.
        /// </summary>
        string mstrName = null;
        public PaymentTermsSetupWindow()
        {
            InitializeComponent();

        }
        public async Task InitAsync(int intOpType, string strId = null)
        {
            try
            {
                mintOpType = intOpType;
                if (mintOpType==1)
                {
                    Title = gFun.ReadTextFromLanguage("11282");
                }
                else if(mintOpType==2)
                {
                    Title = gFun.ReadTextFromLanguage("11284");
                    mstrID = strId;
                    mstrName = await MySqlUtil.GetSingleValueAsync("select note from payment_terms where owner_id=" + gVar.gstrOwnerID + " and row_id=@id", null, null, new MySqlParameter("@id", strId));
                    txtName.Text = mstrName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Pressing Enter in the name box runs the same handler as the Save button.
        /// </summary>
        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSave.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                string strName = txtName.Text.Trim().ToString();
                // The name is trimmed first, so input made only of whitespace is rejected.
                if (strName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11285"));
                    return;
                }
                string strSQL = null;
                if (mintOpType == 1)
                {
                    strSQL = "select row_id from payment_terms where owner_id=" + gVar.gstrOwnerID + " and note=@name";
                    if (await MySqlUtil.ExistsAsync(strSQL, null, null, new MySqlParameter("@name", strName)))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11286"));
                        return;
                    }
                    strSQL = "insert into payment_terms(owner_id,note) values("
                      + gVar.gstrOwnerID + ","
                      + "@name)";

                }
                else
                {
                    // The duplicate check runs only when the name changed; otherwise the row would
                    // match its own note.
                    if (!strName.Equals(mstrName))
                    {
                        strSQL = "select * from payment_terms where owner_id=" + gVar.gstrOwnerID + " and note=@name";
                        if (await MySqlUtil.ExistsAsync(strSQL, null, null, new MySqlParameter("@name", strName)))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11286"));
                            return;
                        }
                    }

                    strSQL = "update payment_terms set "
                      + "note=@name"
                      + " where row_id=@id and owner_id=" + gVar.gstrOwnerID;

                }

                // Both parameters are passed for either statement, and the insert does not use
                // @id. Any result of zero or more counts as success, including an update that
                // matched no row.
                if (await MySqlUtil.ExecuteNonQueryAsync(strSQL, null, null, new MySqlParameter("@name", strName), new MySqlParameter("@id", mstrID)) >= 0)
                {
                    if (mintOpType == 1)
                    {
                        txtName.Text = "";
                    }
                    sysFun.SetRefreshFlagPaymentTerms(true);
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


    }


}
