/*
 * Lets the user choose the owner's field. On load, cboField is filled from the field table ordered
 * by sort_id, and its selection is set to the field_id stored in the owner row for
 * gVar.gstrOwnerID. Saving requires a selection and writes that field_id back to the owner row,
 * showing a localized message when the update completes.
 */
using MySqlConnector;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;

namespace seltalor.Settings
{
    /// <summary>
    /// FiledSettingsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FiledSettingsWindow : Window
    {
        public FiledSettingsWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The wait cursor is cleared in finally even if loading throws.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                await LoadDataFromDB();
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
        private async System.Threading.Tasks.Task LoadDataFromDB()
        {
            try
            {
                string strSql = "select field_id,field_name from field order by sort_id";
                // The rows supply field_id and field_name. The combo must be filled before the
                // next step so that the stored id has items to match.
                await sysFun.cboLoadFromDB(cboField, strSql, false, false, 0);
                strSql = "select field_id from owner where owner_id=@owner_id";
                // Selection is by value, so a stored id with no matching item leaves nothing
                // selected.
                cboField.SelectedValue = await MySqlUtil.GetSingleValueAsync(strSql, null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID));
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
                // With nothing selected, a localized message is shown and nothing is written.
                if (cboField.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30257"));
                    return;
                }
                string fieldId = cboField.SelectedValue.ToString();
                string strSql = "update owner set field_id=@field_id where owner_id=@owner_id";
                int rowsAffected = await MySqlUtil.ExecuteNonQueryAsync(strSql, null, null, new MySqlParameter("@field_id", fieldId), new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                // Any completed update counts as success, including one that matched zero rows;
                // errors go to the catch instead.
                if (rowsAffected >= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboField_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
