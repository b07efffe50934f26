/*
 * Provides a dialog that adds (mode 1) or renames (mode 2) a delivery method, stored in the note
 * column of delivery_way. InitAsync must be called first: it sets the mode and title. When
 * editing, it also loads the current note into the text box and keeps a copy for comparison. Save
 * rejects empty names and names this owner already uses, writes the row, raises the
 * delivery-methods flag through sysFun and reports success. Pressing Enter in the name box runs
 * the same save.
 */
using seltalor.Util;

using System;
using System.Threading.Tasks;
using System.Windows;
using MySqlConnector;
using System.Windows.Input;

namespace seltalor.Settings
{
    public partial class DeliveryMethodsSetupWindow : Window
    {

        /// <summary>
        /// Mode from InitAsync: 1 adds and 2 edits. With any other value, Save does nothing after
        /// the empty-name check.
        /// </summary>
        private int mintOpType = -1;
        String mstrID;
        /// <summary>
        /// Name loaded for editing. Saving an unchanged name skips the duplicate check, which would
        /// otherwise find this same row.
        /// </summary>
        String mstrName;

        public DeliveryMethodsSetupWindow()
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

        public async Task InitAsync(int intOpType, String strId =null)
        {  
            mintOpType = intOpType;

            if (mintOpType == 1)
            {
                this.Title = gFun.ReadTextFromLanguage("11607");
            }
            else if (mintOpType == 2)
            {
                this.Title = gFun.ReadTextFromLanguage("11608");
                
                mstrID = strId;

                // Looks up the note by row_id alone and shows it in the text box.
                this. mstrName= await MySqlUtil.GetSingleValueAsync("select note from delivery_way where row_id=@row_id", null, null, new MySqlParameter("@row_id", strId));

                this.txtName.Text = this.mstrName;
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
               

                String strName = txtName.Text.Trim().ToString();

                if (strName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11609"));
                    return;
                }

                if (mintOpType == 1)
                {
                    // Any row of this owner with the same note blocks the add.
                    if (await MySqlUtil.ExistsAsync("select * from delivery_way where owner_id=" + gVar.gstrOwnerID + " and note=@note", null, null, new MySqlParameter("@note", strName)))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11610"));
                        return;
                    }


                    // Only a positive affected count raises the flag, shows success and clears the
                    // box for the next entry.
                    if (await MySqlUtil.ExecuteNonQueryAsync("insert into delivery_way(owner_id,note) values(" + gVar.gstrOwnerID + ",@note)", null, null, new MySqlParameter("@note", strName)) > 0)
                    {
                        sysFun.SetFlagOfDeliveryMethods(true);

                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                        txtName.Text = "";
                    }
                }
                else if (mintOpType == 2)
                {
                    if(strName.Equals(mstrName) == false) {
                        if (await MySqlUtil.ExistsAsync("select * from delivery_way where owner_id=" + gVar.gstrOwnerID + " and note=@note", null, null, new MySqlParameter("@note", strName)))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11610"));
                            return;
                        }
                    }


                    // The rename matches on row_id only. As with adding, only a positive affected
                    // count raises the flag and reports success.
                    if (await MySqlUtil.ExecuteNonQueryAsync("update delivery_way set note=@note where row_id=@row_id", null, null, new MySqlParameter("@note", strName), new MySqlParameter("@row_id", mstrID)) > 0)
                    {
						sysFun.SetFlagOfDeliveryMethods(true);
						MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Enter raises the Save button's Click event, so the same validation and write run as for
        /// a mouse click.
        /// </summary>
        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                btnSave.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
        }
    }
}
