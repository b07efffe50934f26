/*
 * Dialog that adds a department, or renames and enables or disables an existing one, for the
 * current owner. The caller must call InitAsync with the operation type before ShowDialog.
 * InitAsync sets the title and, in edit mode, keeps the dept_id in mstrID and fills the fields. On
 * save the name is checked for duplicates within the owner and then inserted or updated, and
 * Dept.Feedback(true) tells the list to reload once the dialog closes.
 */
using MySqlConnector;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.Settings
{
    /// <summary>
    /// DeptEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DeptEditWindow : Window
    {
        /// <summary>
        /// dept_id being edited; set only in edit mode and appended to the duplicate check and the
        /// update.
        /// </summary>
        private string mstrID = null;

        /// <summary>
        /// -1 until InitAsync runs. For any value other than add or edit, btnSave_Click runs only
        /// the duplicate check and saves nothing.
        /// </summary>
        private int mintOpType = -1; //1: 新增,2:Modify

        public DeptEditWindow()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs synchronously despite its name. In add mode the disabled checkbox is hidden,
        /// because the insert sets no is_valid value.
        /// </summary>
        public void InitAsync(int intOpType, string strId = null, string strDeptName = null, bool blnIsValid = true)
        {
            mintOpType = intOpType;

            if (mintOpType == (int)seltalor.Util.gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
            {
                this.Title = seltalor.Util.gFun.ReadTextFromLanguage("11860");
                this.chkDisabled.Visibility = Visibility.Collapsed;
            }
            else if (mintOpType == (int)seltalor.Util.gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
            {
                this.Title = seltalor.Util.gFun.ReadTextFromLanguage("11861");
                mstrID = strId;
                this.txtDeptName.Text = strDeptName;

                this.chkDisabled.Visibility = Visibility.Visible;
                // The checkbox shows the inverse of is_valid: an invalid department starts
                // checked.
                if (!blnIsValid)
                {
                    this.chkDisabled.IsChecked = true;
                }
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
                string strDeptName = this.txtDeptName.Text.Trim();
                // A blank or whitespace-only name is rejected before any query runs.
                if (strDeptName.Length <= 0)
                {
                    System.Windows.MessageBox.Show(seltalor.Util.gFun.ReadTextFromLanguage("30012"));
                    return;
                }

                string strSQL;
                //1.檢查名稱在組織內是否重覆
                strSQL = "select owner_id from dept where owner_id= " + seltalor.Util.gVar.gstrOwnerID
                    + " and dept_name=@dept_name";
                // In edit mode the row itself is excluded, so saving an unchanged name is not
                // reported as a duplicate.
                if (mintOpType == (int)seltalor.Util.gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                {
                    strSQL = strSQL + " and dept_id!=" + mstrID;
                }
                if (await seltalor.Util.MySqlUtil.ExistsAsync(strSQL, null, null, new MySqlParameter("@dept_name", strDeptName)))
                {
                    System.Windows.MessageBox.Show(seltalor.Util.gFun.ReadTextFromLanguage("11862"));
                    return;
                }

                if (mintOpType == (int)seltalor.Util.gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    strSQL = "insert into dept(owner_id,dept_name) values(" + seltalor.Util.gVar.gstrOwnerID + ",@dept_name)";
                    if (await seltalor.Util.MySqlUtil.ExecuteNonQueryAsync(strSQL, null, null, new MySqlParameter("@dept_name", strDeptName)) > 0)
                    {
                        System.Windows.MessageBox.Show(seltalor.Util.gFun.ReadTextFromLanguage("30014"));
                        // The name box is cleared and the window stays open, so several
                        // departments can be added in one session.
                        this.txtDeptName.Text = "";
                        Settings.Dept.Feedback(true);
                    }
                }
                else if (mintOpType == (int)seltalor.Util.gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                {
                    int intIsValid = 1;
                    // Checked means disabled and is stored as is_valid 0; unchecked or
                    // indeterminate stores 1.
                    if (this.chkDisabled.IsChecked == true)
                    {
                        intIsValid = 0;
                    }

                    strSQL = "update dept set dept_name=@dept_name"
                            + ",is_valid=" + intIsValid.ToString()
                            + " where owner_id=" + seltalor.Util.gVar.gstrOwnerID
                            + " and dept_id =" + mstrID;
                    // If no row was changed, no message is shown and the refresh flag is left as
                    // it was.
                    if (await seltalor.Util.MySqlUtil.ExecuteNonQueryAsync(strSQL, null, null, new MySqlParameter("@dept_name", strDeptName)) > 0)
                    {
                        System.Windows.MessageBox.Show(seltalor.Util.gFun.ReadTextFromLanguage("30014"));
                        Settings.Dept.Feedback(true);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtDeptName.Focus();
        }
    }
}
