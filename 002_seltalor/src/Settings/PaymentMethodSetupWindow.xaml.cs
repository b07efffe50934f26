/*
 * Adds or renames a settlement account belonging to the current owner. InitAsync must run before
 * the window is shown: mode 1 adds, and mode 2 loads the existing name for the given account_id
 * into the text box. Save rejects an empty name or a name the owner already uses, then inserts or
 * updates and calls sysFun.SetFlagOfPaymentMode(true) on success. In add mode the box is cleared
 * after saving, so several accounts can be entered without reopening the window.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Settings
{
    public partial class PaymentMethodSetupWindow : Window
    {
        /// <summary>
        /// account_id and its name as loaded in edit mode; mstrName lets save skip the duplicate
        /// check when the name is unchanged.
        /// </summary>
        string mstrID;
        string mstrName;

        public PaymentMethodSetupWindow()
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
        /// 1 means add and 2 means edit; with the default -1, save does nothing beyond the
        /// empty-name check.
        /// </summary>
        int mintOpType = -1;
        public async Task InitAsync(int intOpType, string strId = null)
        {
            mintOpType = intOpType;
            if (mintOpType == 1)
            {
                this.Title = gFun.ReadTextFromLanguage("30331");
            }
            else if (mintOpType == 2)
            {
                this.Title = gFun.ReadTextFromLanguage("30332");
                mstrID = strId;
                mstrName = await MySqlUtil.GetSingleValueAsync("select account_name from settlement_account where account_id=@account_id", null, null, new MySqlParameter("@account_id", strId));
                txtName.Text = mstrName;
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
                btnSave.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The name is trimmed before every check, so " Cash " is saved and compared as
                // "Cash".
                string strName = txtName.Text.Trim().ToString();
                if (strName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30334"));
                    return;
                }
                else if (mintOpType == 1)
                {
                    // The duplicate check is limited to owner_id, so other owners may use the same
                    // name.
                    if (await MySqlUtil.ExistsAsync("select * from settlement_account where owner_id=@owner_id and account_name=@account_name", null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@account_name", strName)))
                    { 
                        MessageBox.Show(gFun.ReadTextFromLanguage("30335"));
                        return;
                    }
                    else
                    {
                        int intRes =await MySqlUtil.ExecuteNonQueryAsync("insert into settlement_account(owner_id,account_name) values(@owner_id,@account_name)", null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@account_name", strName));
                        if (intRes > 0)
                        {
                            sysFun.SetFlagOfPaymentMode(true);
                            MessageBox.Show(gFun.ReadTextFromLanguage("30014"));

                            txtName.Text = "";
                            return;
                        }
                    }
                }
                else if (mintOpType == 2)
                {
                    // Comparing with the loaded name keeps an unchanged name from matching its own
                    // row as a duplicate; Equals is case-sensitive, so a change of case alone is
                    // still checked against the database.
                    if (!strName.Equals(mstrName))
                    {
                        if (await MySqlUtil.ExistsAsync("select * from settlement_account where owner_id=@owner_id and account_name=@account_name", null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@account_name", strName)))
                        { 
                            MessageBox.Show(gFun.ReadTextFromLanguage("30335"));
                            return;
                        }
                    }
                    // The update filters on account_id only, and the window stays open afterwards.
                    int intRes = await MySqlUtil.ExecuteNonQueryAsync("update settlement_account set account_name=@account_name where account_id=@account_id", null, null, new MySqlParameter("@account_name", strName), new MySqlParameter("@account_id", mstrID));
                    if (intRes > 0)
                    {
                        sysFun.SetFlagOfPaymentMode(true);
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
