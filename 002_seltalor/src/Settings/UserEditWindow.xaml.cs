/*
 * Provides the dialog for creating or editing a user of the current owner in MySQL. InitAsync
 * stores the operation type and user id, then LoadDataAsync fills the role combo box and, when
 * editing, loads the stored user into the controls. btnSave_Click validates the input and, inside
 * one local transaction, either inserts a user (optionally creating or linking an employee row) or
 * updates the user and the linked employee's full name. In online trial mode the user row is also
 * written through a primary-server connection that lies outside that transaction, so a failed
 * insert removes it by hand. The fields carry state from loading to saving, and two focus flags
 * control copying the username into the full name.
 */
using seltalor.Util;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySqlConnector;

namespace seltalor.Settings
{
    /// <summary>
    /// UserEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserEditWindow : Window
    {
        /// <summary>
        /// Stays -1 until InitAsync sets it; with -1, LoadDataAsync only fills the role list, and a
        /// save opens and then rolls back an empty transaction because neither the 1 nor the 2
        /// branch runs.
        /// </summary>
        private int mintOpType = -1;
        /// <summary>
        /// Null when adding; when editing it is placed directly into the SQL text and parsed with
        /// int.Parse after a successful save, so it must be a numeric id.
        /// </summary>
        private string mstrUserID;
        /// <summary>
        /// Full name as loaded; save compares the new name against it to decide whether linked
        /// employee rows need renaming.
        /// </summary>
        private string mstrOldFullName;
        /// <summary>
        /// 1 marks a system administrator; it stays 0 when adding, so save then takes the role from
        /// the combo box.
        /// </summary>
        private int mintIsAdmin;
        /// <summary>
        /// True only while the full name box has focus.
        /// </summary>
        private bool mblnGotFocusFullname;
        /// <summary>
        /// Set once the user types into the full name box and never reset, after which username
        /// edits stop being copied into the full name.
        /// </summary>
        private bool mblnHasEnteredFullname;

        private Model.ViewModel.RoleViewModel ViewModel { get; set; }

        public UserEditWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called after construction and before the dialog is used; every exception is
        /// shown in a message box and swallowed, so the returned task gives no sign of a failed
        /// load, and the wait cursor is always restored.
        /// </summary>
        public async Task InitAsync(int intOpType, string strUserID = null)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                mintOpType = intOpType;
                mstrUserID = strUserID;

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

        private async Task LoadDataAsync()
        {
            // The role list is loaded first so that LoadUserInfo can select the stored role by tag
            // among existing items.
            await InitCtrls();

            if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
            {
                Title = gFun.ReadTextFromLanguage("30008"); //新建
                // A new user cannot start as forbidden: the box is cleared and its panel hidden,
                // while the password box is shown only in this mode.
                chkFobid.IsChecked = false;
                spSyncAddEmployee.Visibility = Visibility.Visible;
                txtPSW.Visibility = Visibility.Visible;
                spFobid.Visibility = Visibility.Hidden;
            }
            else if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
            {
                Title = gFun.ReadTextFromLanguage("30009"); //修改
                spSyncAddEmployee.Visibility = Visibility.Hidden;
                // LoadUserInfo also hides the password box, so editing never reads or writes a
                // password.
                await LoadUserInfo(mstrUserID);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Handler for the add button inside the role combo box: it asks UserSettings to open the
        /// role editor and closes this dialog, discarding any unsaved input.
        /// </summary>
        private void OnAddNewRole(object sender, RoutedEventArgs e)
        {
            UserSettings.FeedbackOpenRole(true);
            this.Close();
        }

        private async Task InitCtrls()
        {
            // The admin panel is hidden by default; LoadUserInfo shows it only for a user whose
            // is_admin is 1.
            spAdmin.Visibility = Visibility.Hidden;

            // cboRole 数据来源
            string strSqlRole = $"SELECT DISTINCT role_id, role_name  FROM role  WHERE owner_id = " + gVar.gstrOwnerID + " ORDER BY role_name";

            // The add-role button appears only when the logged-in user has IsAdmin or UserAdd
            // equal to 1.
            bool showButton = gVar.gUser.IsAdmin == 1 || gVar.gUser.UserAdd == 1;
            await ComboBoxHelper.LoadWithAddButton(cboRole, strSqlRole, showButton, $"＋ {gFun.ReadTextFromLanguage("10184")}",new RoutedEventHandler(OnAddNewRole), (Style)FindResource("MaterialDesignFlatButton"), true);

        }

        /// <summary>
        /// Reads at most one row; if the id matches nothing, the controls keep their current
        /// values, and any error is shown and swallowed.
        /// </summary>
        private async Task LoadUserInfo(string strUserID)  //初始化用
        {
            string sql;

            try
            {
                txtPSW.Visibility = Visibility.Hidden;
                sql = "select user_id,role_id,username,fullname,is_admin,forbid_login from user where user_id=" + strUserID;
                using MySqlConnection conn =await MySqlUtil.GetOpenConnectionAsync();
                using MySqlCommand cmd = new MySqlCommand(sql, conn);
                cmd.CommandTimeout = 100;

                using MySqlDataReader dr = await cmd.ExecuteReaderAsync();
                {
                    if (await dr.ReadAsync())
                    {
                        // int.Parse throws on an empty or non-numeric value, which lands in the
                        // catch below and leaves the remaining controls unfilled.
                        mintIsAdmin = int.Parse(dr["is_admin"].ToString()!);
                        if (mintIsAdmin == 1)
                        {//系统管理员
                            // An administrator has no selectable role, and save writes role_id 0
                            // for them because mintIsAdmin is 1.
                            cboRole.Visibility = Visibility.Hidden;
                            imgRole.Visibility = Visibility.Hidden;
                            spAdmin.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            ComboBoxHelper.SelectByTag(cboRole, dr["role_id"].ToString());
                            spAdmin.Visibility = Visibility.Hidden;
                        }

                        txtUsername.Text = dr["username"].ToString();
                        txtFullname.Text = dr["fullname"].ToString();
                        // Kept so that save can tell whether the full name changed.
                        mstrOldFullName = dr["fullname"].ToString();

                        if (mintIsAdmin == 1)
                        {
                            // Administrators cannot be forbidden from logging in: the box is
                            // cleared and hidden, so save writes forbid_login 0.
                            chkFobid.IsChecked = false;
                            spFobid.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            spFobid.Visibility = Visibility.Visible;
                            // Only the value 1 checks the box; any other number leaves it
                            // unchecked.
                            if (int.Parse(dr["forbid_login"].ToString()!) == 1)
                            {
                                chkFobid.IsChecked = true;
                            }
                            else
                            {
                                chkFobid.IsChecked = false;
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
            Close();
        }

        /// <summary>
        /// Used after a successful add; only the username and full name are cleared, while role,
        /// password and checkboxes keep their values.
        /// </summary>
        private void ClearCtrls()
        {
            txtUsername.Text = "";
            txtFullname.Text = "";
        }

        /// <summary>
        /// Runs as async void, so every exception is caught here; each early return inside try
        /// still passes through finally, which rolls back because success is still false.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string strRoleID;
            string strUsername;
            string strFullName = null;
            string strPSW;
            string strForbidLogin = "0";
            string strUserID = null;
            bool success = false;
            bool blnBeginedTrans = false;
            bool blnAddedOnPrimaryServer = false;
            MySqlConnection? conn = null;
            MySqlConnection? connPrimaryServer = null;
            MySqlTransaction? tran = null;

            try
            {
                #region 输入检查
                // A role is required only when the combo box is visible and the user is not an
                // administrator; otherwise role id 0 is used.
                if (cboRole.Visibility == Visibility.Visible && mintIsAdmin != 1)
                {
                    if (cboRole.SelectedItem is not ComboBoxItem item)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11801"));
                        return;
                    }
                    strRoleID = item.Tag.ToString()!;
                }
                else
                {//系统管理员
                    strRoleID = "0";
                }

                strUsername = txtUsername.Text.Trim();

                // Input is trimmed first, so a username of only spaces is rejected.
                if (strUsername.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30274"));
                    return;
                }

                strFullName = txtFullname.Text.Trim();
                if (strFullName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30275"));
                    return;
                }

                strPSW = txtPSW.Text.Trim();
                // A password is required only for operation type 1.
                if (mintOpType == 1 && strPSW.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30276"));
                    return;
                }
                #endregion

                // The connection and transaction are opened only after validation passes, so a
                // rejected input never touches the database.
                conn = await MySqlUtil.GetOpenConnectionAsync();
                tran = conn.BeginTransaction();
                blnBeginedTrans = true;

                if (mintOpType == 1)
                {//添加
                    #region 重复检查
                    // The username is checked against the whole user table, not only the current
                    // owner's rows.
                    if (await MySqlUtil.ExistsAsync("select owner_id from user where username = " + gFun.SngQuote(strUsername),tran))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30277"));
                        return;
                    }

                    // When a trial secondary server is in use, the name must also be free on the
                    // primary server.
                    if(gVar.gblnIsUsingOnlineTrial)
                    {
                        if(sysFun.IsUsingTrialSecondaryServer())
                        {
                            connPrimaryServer = await MySqlUtil.GetOpenConnectionAsyncPrimaryServer();
                            if (await MySqlUtil.ExistsAsync("select owner_id from user where username = " + gFun.SngQuote(strUsername),null,connPrimaryServer))
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30277"));
                                return;
                            }
                        }
                    }
                    #endregion

                    #region 插入user

                    // In trial mode the user is inserted on the primary-server connection first;
                    // that insert is not covered by tran.
                    if (gVar.gblnIsUsingOnlineTrial)
                    {
                        if (await MySqlUtil.ExecuteNonQueryAsync("insert into user(owner_id,role_id,username,psw,fullname) values(" + gVar.gstrOwnerID + "," + strRoleID + "," + gFun.SngQuote(strUsername) + "," + gFun.SngQuote(strPSW) + "," +
                                                 gFun.SngQuote(strFullName) + ")", null, connPrimaryServer) < 0)
                        {
                            return;
                        }
                        // Marks that a primary-server row exists, so finally deletes it if the
                        // local work fails.
                        blnAddedOnPrimaryServer = true;
                        // The new id is read back by owner and username, relying on the duplicate
                        // check above for uniqueness.
                        strUserID = await MySqlUtil.GetSingleValueAsync("select user_id from user where owner_id=" + gVar.gstrOwnerID + " and username=" + gFun.SngQuote(strUsername), null, connPrimaryServer);
                        if (sysFun.IsUsingTrialSecondaryServer())
                        {//若是用备份服务器，需要本地插入
                            // The local copy reuses the primary server's user_id so both servers
                            // hold the same id.
                            if (await MySqlUtil.ExecuteNonQueryAsync("insert into user(owner_id,role_id,user_id,username,psw,fullname) values(" + gVar.gstrOwnerID + "," + strRoleID + "," + strUserID + "," + gFun.SngQuote(strUsername) + "," + gFun.SngQuote(strPSW) + "," +
                                                gFun.SngQuote(strFullName) + ")", tran) < 0)
                            {
                                return;
                            }

                        }
                    }
                    else
                    {
                        if (await MySqlUtil.ExecuteNonQueryAsync("insert into user(owner_id,role_id,username,psw,fullname) values(" + gVar.gstrOwnerID + "," + strRoleID + "," + gFun.SngQuote(strUsername) + "," + gFun.SngQuote(strPSW) + "," +
                                                gFun.SngQuote(strFullName) + ")", tran) < 0)
                        {
                            return;
                        }
                        strUserID = await MySqlUtil.GetSingleValueAsync("select user_id from user where owner_id=" + gVar.gstrOwnerID + " and username=" + gFun.SngQuote(strUsername), tran);
                    }


                    #endregion

                    #region 检查考虑是否要插入employee
                    if (chkSyncAddEmployee.IsChecked == true)
                    {
                        // Looks for an employee of this owner with exactly the same full name; if
                        // found, it is linked to the new user instead of creating another
                        // employee.
                        string strEmployeeRowID = await MySqlUtil.GetSingleValueAsync("select row_id from employee where owner_id=" + gVar.gstrOwnerID + " and fullname=" + gFun.SngQuote(strFullName), tran);

                        if (strEmployeeRowID == null || strEmployeeRowID.Length <= 0)
                        {
                            //获取新的Employee Code
                            string strNewEmployeeCode = await sysFun.GetNewEmployeeCode(tran);
                            // An empty code aborts the save, and the user insert is rolled back
                            // with it.
                            if (strNewEmployeeCode == null || strNewEmployeeCode.Length <= 0)
                            {
                                return;
                            }
                            if (await MySqlUtil.ExecuteNonQueryAsync("insert into employee(owner_id,code,fullname,related_user_id) values(" + gVar.gstrOwnerID + "," + gFun.SngQuote(strNewEmployeeCode) + "," +
                                gFun.SngQuote(strFullName) + "," + strUserID + ")", tran) < 0)
                            {
                                return;
                            }


                        }
                        else
                        {
                            if (await MySqlUtil.ExecuteNonQueryAsync("update employee set related_user_id=" + strUserID + " where owner_id=" + gVar.gstrOwnerID + " and row_id=" + strEmployeeRowID, tran) < 0)
                            {
                                return;
                            }

                        }
                    }
                    #endregion

                    success = true;
                }
                else if (mintOpType == 2)//修改
                {
                    #region 重复检查
                    // The user's own row is excluded so that keeping the same username is not
                    // reported as a duplicate.
                    if (await MySqlUtil.ExistsAsync("select user_id from user where username = " + gFun.SngQuote(strUsername) + " and user_id!= " + mstrUserID, tran))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30277"));
                        return;
                    }

                    // Here the primary server is checked whenever a secondary server is in use,
                    // without testing gblnIsUsingOnlineTrial.
                    if (sysFun.IsUsingTrialSecondaryServer())
                    {
                        connPrimaryServer = await MySqlUtil.GetOpenConnectionAsyncPrimaryServer();
                        if (await MySqlUtil.ExistsAsync("select user_id from user where username = " + gFun.SngQuote(strUsername) + " and user_id!= " + mstrUserID, null, connPrimaryServer))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30277"));
                            return;
                        }
                    }
                    #endregion

                    #region 更新user
                    if (chkFobid.IsChecked == true)
                    {
                        strForbidLogin = "1";
                    }
                    else
                    {
                        strForbidLogin = "0";
                    }

                    if (await MySqlUtil.ExecuteNonQueryAsync(" update user set username=" + gFun.SngQuote(strUsername) + ",role_id=" + strRoleID + ",fullname=" + gFun.SngQuote(strFullName) + ",forbid_login=" + strForbidLogin +
                        " where user_id=" + mstrUserID + " and owner_id=" + gVar.gstrOwnerID, tran) < 0)
                    {
                        return;
                    }

                    if (sysFun.IsUsingTrialSecondaryServer())
                    {
                        if (await MySqlUtil.ExecuteNonQueryAsync(" update user set username=" + gFun.SngQuote(strUsername) + ",role_id=" + strRoleID + ",fullname=" + gFun.SngQuote(strFullName) + ",forbid_login=" + strForbidLogin +
                      " where user_id=" + mstrUserID + " and owner_id=" + gVar.gstrOwnerID, null, connPrimaryServer) < 0)
                        {
                            return;
                        }
                    }

                    #endregion

                    #region 同时更新employee
                    // Employees are renamed only when the full name changed, through their
                    // related_user_id link.
                    if (strFullName != mstrOldFullName)
                    {
                        if (await MySqlUtil.ExecuteNonQueryAsync("update employee set fullname=" + gFun.SngQuote(strFullName) + " where owner_id=" + gVar.gstrOwnerID +
                            " and related_user_id=" + mstrUserID, tran) < 0)
                        {
                            return;
                        }
                        // Updated so a second save with the same name skips the employee rename.
                        mstrOldFullName = strFullName;
                    }
                    #endregion
                    success = true;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Commit or rollback happens only once the transaction exists; validation failures
                // return before it is opened.
                if (blnBeginedTrans)
                {
                    if (success)
                    {
                        await tran!.CommitAsync();
                        // UserSettings is notified after commit so it can refresh its list.
                        UserSettings.Feedback(true);

                        //如果当前登陆用户修改自己,修改接口中当前用户名称
                        if (mintOpType == 2 && gVar.gUser.UserID == int.Parse(mstrUserID!))
                        {
                            foreach (var window in Application.Current.Windows)
                            {
                                if (window.GetType() == typeof(MainWindow))
                                {
                                    MainWindow mainWindow = (MainWindow)window;
                                    mainWindow.ChangeFullnameOfCurUser(strFullName!);
                                    break;
                                }
                            }
                        }

                        MessageBox.Show(gFun.ReadTextFromLanguage("30014")); //操作成功！
                        // After an add the fields are cleared and the dialog stays open for the
                        // next entry.
                        if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                        {
                            ClearCtrls();
                        }
                    }
                    else
                    {
                        // Only local work is undone by the rollback; the user added on the primary
                        // server is then deleted by id, when it was added and its id was read.
                        await tran!.RollbackAsync();
                        if (gVar.gblnIsUsingOnlineTrial)
                        {
                            if (blnAddedOnPrimaryServer)
                            {
                                if (strUserID != null)
                                {
                                    await MySqlUtil.ExecuteNonQueryAsync("delete from user where user_id=" + strUserID, null, connPrimaryServer);
                                }
                            }
                        }
                    }
                }

                // Connections are disposed last, after commit or rollback has used them.
                conn?.Dispose();
                connPrimaryServer?.Dispose();
            }
        }

        private void txtFullname_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusFullname = true;
        }

        private void txtFullname_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusFullname = false;
        }

        /// <summary>
        /// The flag is set only while the box has focus, so text copied in by
        /// txtUsername_TextChanged (focus elsewhere) does not count as the user's own entry.
        /// </summary>
        private void txtFullname_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mblnGotFocusFullname)
            {
                if (!mblnHasEnteredFullname)
                {
                    mblnHasEnteredFullname = true;
                }
            }
        }

        /// <summary>
        /// In add mode the username is mirrored into the full name until the user types there:
        /// typing "amy" as the username fills the full name with "amy", but after the full name is
        /// edited once, later username changes leave it alone.
        /// </summary>
        private void txtUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
            {
                if (!mblnHasEnteredFullname)
                {
                    txtFullname.Text = txtUsername.Text;
                }
            }
        }

        private void btnResetPSW_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
