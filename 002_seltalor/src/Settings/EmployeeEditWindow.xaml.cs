/*
 * A WPF dialog that creates or edits one row of the MySQL employee table, always scoped to the
 * current owner ID. Callers must await InitAsync with op type 1 (new) or 2 (modify plus row ID)
 * before the window is used. InitAsync fills the department combo, then either proposes a new code
 * or reads the stored row into the controls. Save checks the code and full name, resolves the
 * department, then inserts or updates and calls Employee.Feedback. The password button writes a
 * generated password into the user table for the ID held in mstrID.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MySqlConnector;
using seltalor.Util;

namespace seltalor.Settings
{
    /// <summary>
    /// Interaction logic for EmployeeEditWindow.xaml
    /// </summary>
    public partial class EmployeeEditWindow : Window
    {
        /// <summary>
        /// Stays -1 until InitAsync runs; 1 means new and 2 means modify. With any other value,
        /// Save still runs its checks but neither inserts nor updates.
        /// </summary>
        private int mintOpType = -1;
        /// <summary>
        /// Row ID of the employee being edited. It is set only in modify mode and stays null in new
        /// mode.
        /// </summary>
        private string mstrID;

        public EmployeeEditWindow()
        {
            InitializeComponent();
        }

        public async Task InitAsync(int intOpType, string strId = null)
        {
            mintOpType = intOpType;
            // The department items are loaded first so that LoadData's SelectedValue assignment
            // has items to match against.
            await sysFun.cboLoadDept(cboDept);
            if (mintOpType == 1)
            {
                txtCode.Text = await sysFun.GetNewEmployeeCode(null);
                // A new employee starts with all four role boxes ticked.
                chkIsSalesperson.IsChecked = true;
                chkIsBuyer.IsChecked = true;
                chkIsPayer.IsChecked = true;
                chkIsPayee.IsChecked = true;

                Title = gFun.ReadTextFromLanguage("10724"); //new employee
                // The on-job/resign panel is hidden because the insert never writes on_job, so the
                // column's own default applies.
                spStatus.Visibility = Visibility.Collapsed;
            }
            else if (mintOpType == 2)
            {
                Title = gFun.ReadTextFromLanguage("10725");  // Modify Employee 
                spStatus.Visibility = Visibility.Visible;
                mstrID = strId;
                await LoadData(strId);
            }
        }

        private async Task LoadData(string strId)
        {
            string strSql;
            try
            {
                // Filtering on owner_id as well as row_id keeps the lookup within the current
                // owner. If no row matches, ReadAsync returns false and the controls keep their
                // current contents.
                strSql = "select * from employee where "
                    + " owner_id=@owner_id and row_id=@row_id";
                using (MySqlConnection mcon = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(strSql, mcon))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        cmd.Parameters.AddWithValue("@row_id", strId);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                // load data
                                txtCode.Text = dr["code"].ToString();
                                txtFullname.Text = dr["fullname"].ToString();
                                
                                txtMobile.Text = dr["mobile"].ToString();
                                txtEmail.Text = dr["email"].ToString();
                                txtRemark.Text = dr["remark"].ToString();
                                // The ID is set in string form. If no combo value matches it, no
                                // department appears selected.
                                cboDept.SelectedValue = dr["dept_id"].ToString();

                                // int.Parse throws on a NULL column because DBNull becomes an
                                // empty string. The catch below then shows the error, and every
                                // field after the failing one keeps its earlier value.
                                if (int.Parse(dr["on_job"].ToString())==1)
                                {
                                    rdoOnJob.IsChecked = true;
                                }
                                else
                                {
                                    rdoResign.IsChecked = true;
                                }
                                if (int.Parse(dr["is_salesperson"].ToString())==1)
                                {
                                    chkIsSalesperson.IsChecked = true;
                                }
                                else
                                {
                                    chkIsSalesperson.IsChecked = false;
                                }
                                if (int.Parse(dr["is_buyer"].ToString()) == 1)
                                {
                                    chkIsBuyer.IsChecked = true;
                                }
                                else
                                {
                                    chkIsBuyer.IsChecked = false;
                                }
                                if (int.Parse(dr["is_payer"].ToString()) == 1)
                                {
                                    chkIsPayer.IsChecked = true;
                                }
                                else
                                {
                                    chkIsPayer.IsChecked = false;
                                }
                                if (int.Parse(dr["is_payee"].ToString()) == 1)
                                {
                                    chkIsPayee.IsChecked = true;
                                }
                                else
                                {
                                    chkIsPayee.IsChecked = false;
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Connection, query and parse errors are only shown in a message box. The window
                // stays open.
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only the text boxes are reset. The department combo and the role boxes keep their values
        /// for the next new entry.
        /// </summary>
        private void ClearCtrls()
        {
            txtCode.Text = "";
            txtFullname.Text = "";
            
            txtMobile.Text = "";
            txtEmail.Text = "";
            txtRemark.Text = "";
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string strSql;
            string strCode;
            string strFullName;
            string strIsSalesperson;
            string strIsBuyer;
            string strIsPayer;
            string strIsPayee;

            string strMobile;
            string strEmail;
            string strRemark;
            string strOnJob = "1";
            // "-1" is written as dept_id when the combo has no selection and no typed text.
            string strDeptID = "-1";
            string strDeptName = null;

            try
            {
                #region check valid
                // Trimming first means a code made only of spaces counts as empty.
                strCode = txtCode.Text.Trim();
                if (strCode.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10726")); //code cannot be empty
                    return;
                }
                // Each role box becomes the literal "1" or "0", which is later concatenated into
                // the SQL. A null (indeterminate) IsChecked counts as "0".
                if (chkIsSalesperson.IsChecked==true)
                {
                    strIsSalesperson = "1";
                }
                else
                {
                    strIsSalesperson = "0";
                }

                if (chkIsBuyer.IsChecked == true)
                {
                    strIsBuyer = "1";
                }
                else
                {
                    strIsBuyer = "0";
                }
                if (chkIsPayer.IsChecked == true)
                {
                    strIsPayer = "1";
                }
                else
                {
                    strIsPayer = "0";
                }
                if (chkIsPayee.IsChecked == true)
                {
                    strIsPayee = "1";
                }
                else
                {
                    strIsPayee = "0";
                }
             
                // Both sides are lowercased, so "E01" clashes with an existing "e01". In modify
                // mode the edited row is excluded, so saving an unchanged code passes. The @row_id
                // parameter is passed in both modes but is only referenced in modify mode.
                strSql = "select code from employee where"
                    + " owner_id=@owner_id and lower(code)=@code";
                if (mintOpType == 2)
                {
                    strSql += " and row_id!=@row_id";
                }
                if (await MySqlUtil.ExistsAsync(strSql, null, null,
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                    new MySqlParameter("@code", strCode.ToLower()),
                    new MySqlParameter("@row_id", mstrID)))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10727")); //code already exists. please select another code
                    return;
                }

                strFullName = txtFullname.Text.Trim();
                if (strFullName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30275")); //Fullname cannot be empty
                    return;
                }

                // A selected item wins. Otherwise the typed name is looked up through GetDeptID,
                // and an empty text leaves "-1".
                if (cboDept.SelectedValue != null)
                {
                    strDeptID = cboDept.SelectedValue.ToString();
                }
                else
                {
                    strDeptName = cboDept.Text.Trim();
                    if (strDeptName.Length > 0)
                    {
                        strDeptID = await sysFun.GetDeptID(strDeptName);
                    }
                    else
                    {
                        strDeptID = "-1";
                    }
                }
                
                strMobile = txtMobile.Text.Trim();
                strEmail = txtEmail.Text.Trim();
                strRemark = txtRemark.Text.Trim();

                if (mintOpType == 1)
                {
                    // The insert omits on_job, and it omits row_id, whose value comes from the
                    // database.
                    strSql = "insert into employee(owner_id,code,fullname,dept_id,mobile,email,remark,"
                        + "is_salesperson,is_buyer,is_payer,is_payee)"
                        + " values(@owner_id,@code,@fullname,@dept_id,"
                        + "@mobile,@email,@remark,"
                        + strIsSalesperson + "," + strIsBuyer + "," + strIsPayer + "," + strIsPayee
                        + ")";
                    // Success is reported only when at least one row was affected. Otherwise
                    // nothing is shown.
                    if (await MySqlUtil.ExecuteNonQueryAsync(strSql, null, null,
                        new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                        new MySqlParameter("@code", strCode),
                        new MySqlParameter("@fullname", strFullName),
                        new MySqlParameter("@dept_id", strDeptID),
                        new MySqlParameter("@mobile", strMobile),
                        new MySqlParameter("@email", strEmail),
                        new MySqlParameter("@remark", strRemark)) > 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014")); //operation completed
                        // After an insert the form is cleared and a fresh code is fetched, so
                        // another employee can be entered without reopening the window.
                        ClearCtrls();
                        txtCode.Text = await sysFun.GetNewEmployeeCode(null);
                        Employee.Feedback(true);
                    }
                }
                else if (mintOpType == 2)
                {
                    // on_job is 1 only when the on-job radio is checked. A resign selection, or
                    // neither radio checked, writes 0.
                    if (rdoOnJob.IsChecked == true)
                    {
                        strOnJob = "1";
                    }
                    else
                    {
                        strOnJob = "0";
                    }
                    strSql = "update employee set code=@code"
                        + ", fullname=@fullname, dept_id=@dept_id, mobile=@mobile"
                        + ", email=@email, remark=@remark"
                        + ", is_salesperson=" + strIsSalesperson
                        + ", is_buyer=" + strIsBuyer
                        + ", is_payer=" + strIsPayer
                        + ", is_payee=" + strIsPayee
                        + ", on_job=" + strOnJob
                        + " where owner_id=@owner_id and row_id =@row_id";
                    // The parameters are bound by name, so their order here need not follow the
                    // SQL.
                    if (await MySqlUtil.ExecuteNonQueryAsync(strSql, null, null,
                        new MySqlParameter("@code", strCode),
                        new MySqlParameter("@fullname", strFullName),
                        new MySqlParameter("@dept_id", strDeptID),
                        new MySqlParameter("@mobile", strMobile),
                        new MySqlParameter("@email", strEmail),
                        new MySqlParameter("@remark", strRemark),
                        new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                        new MySqlParameter("@row_id", mstrID)) > 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014")); //operation completed
                        // Unlike an insert, an update leaves the controls filled and the window
                        // open.
                        Employee.Feedback(true);
                    }
                }
                
                #endregion

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        
        /// <summary>
        /// After a Yes confirmation, a password from UserSettings.GenerateResetPassword is written
        /// to the user row whose user_id equals the employee row ID.
        /// </summary>
        private async void btnResetPSW_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30278"), gFun.ReadTextFromLanguage("30279"), MessageBoxButton.YesNo)
                    == MessageBoxResult.Yes)
                {
                    var strNewPsw = UserSettings.GenerateResetPassword();
                    // The check is >= 0, so the completion message also appears when no user row
                    // was changed.
                    if (await MySqlUtil.ExecuteNonQueryAsync("update user set psw=@psw"
                        + " where user_id=@user_id", null, null,
                        new MySqlParameter("@psw", strNewPsw),
                        new MySqlParameter("@user_id", mstrID)) >= 0)
                    {
                        // Every "?" in the language text is replaced with the new password, so it
                        // can be passed to the employee.
                        MessageBox.Show(gFun.ReadTextFromLanguage("30280").Replace("?", strNewPsw));  // reset password completed; shows the new password.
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
