/*
 * Adds or renames a unit in the unit table for the current owner. InitAsync stores the mode and
 * id, then LoadDataAsync sets the title and, in edit mode, loads the current unit_name. Saving
 * rejects an empty or duplicate name, inserts or updates, and sets both unit refresh flags so
 * other screens reload. The window stays open, and in add mode the box is cleared for the next
 * entry.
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
    /// UnitSetupWindow.xaml 的互動邏輯
    /// </summary>
    public partial class UnitSetupWindow : Window
    {
        /// <summary>
        /// 1 means add and 2 means edit; it stays -1 until InitAsync runs. Save treats any value
        /// other than 1 as an update.
        /// </summary>
        int mintOpType = -1;
        string mstrID = null;
        /// <summary>
        /// The unit name as loaded in edit mode, used at save to skip the duplicate check when the
        /// name is unchanged.
        /// </summary>
        string mstrName = null;
        public UnitSetupWindow()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Shows the wait cursor while loading and restores it in finally, even on failure.
        /// </summary>
        public async Task InitAsync( int intOpType, string strId = null)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                this.mintOpType = intOpType;
                mstrID = strId;
                await LoadDataAsync();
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

        /// <summary>
        /// In add mode only the title is set; in edit mode the name is also loaded by unit_id and
        /// placed in the text box.
        /// </summary>
        async Task LoadDataAsync()
        {
            try
            {
                if (mintOpType==1)
                {
                    Title = gFun.ReadTextFromLanguage("11339");
                }
                else if (mintOpType==2)
                {
                    Title = gFun.ReadTextFromLanguage("11340");
                    mstrName = await MySqlUtil.GetSingleValueAsync("select unit_name from unit where owner_id=" + gVar.gstrOwnerID + " and unit_id=@id", null, null, new MySqlParameter("@id", mstrID));
                    txtName.Text = mstrName;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loading happens in InitAsync, so nothing is done here.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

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

        private async  void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // The name is trimmed first, so input made only of whitespace counts as empty and
                // is rejected.
                string strName = txtName.Text.Trim().ToString();
                if (strName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11342"));
                    return;
                }
                string strSQL = null;
                if (mintOpType == 1)
                {
                    strSQL = "select unit_id from unit where owner_id=" + gVar.gstrOwnerID + " and unit_name=@name";
                    if(await MySqlUtil.ExistsAsync(strSQL, null, null, new MySqlParameter("@name", strName)))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11343"));
                        return;
                    }
                    strSQL = "insert into unit(owner_id,unit_name) values("
                      + gVar.gstrOwnerID + ","
                      + "@name)";
                    
                }
                else
                {
                    // The duplicate check runs only when the name changed; otherwise the row would
                    // match its own name.
                    if (!strName.Equals(mstrName))
                    {
                        strSQL = "select * from unit where owner_id=" + gVar.gstrOwnerID + " and unit_name=@name";
                        if(await MySqlUtil.ExistsAsync(strSQL, null, null, new MySqlParameter("@name", strName)))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11343"));
                            return;
                        }
                    }

                    strSQL = "update unit set "
                      + "unit_name=@name"
                      + " where unit_id=@id and owner_id=" + gVar.gstrOwnerID;

                    
                   
                }

                // Both parameters are passed for either statement, and the insert does not use
                // @id. Any result of zero or more counts as success.
                if(await MySqlUtil.ExecuteNonQueryAsync(strSQL, null, null, new MySqlParameter("@name", strName), new MySqlParameter("@id", mstrID))>=0)
                {
                    if (mintOpType == 1)
                    {
                        txtName.Text = "";
                    }
                    // Sets both flags, so the unit list and the goods editor each reload units on
                    // their next check.
                    gVar.NeedRefreshUnit_Unit = true;
                    gVar.NeedRefreshUnit_EditGoods = true;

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
