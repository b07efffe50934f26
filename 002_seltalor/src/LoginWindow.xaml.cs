/*
 * Drives the login window: on first load it works out which company ID to use, fills the username
 * combo box from that company's user list in the local INI file, and restores a remembered
 * password decrypted from that file. The login button checks the username and password against the
 * MySQL user table joined to its role and copies the role columns into the global user object. It
 * then writes the company ID, username list, last-login name and remember-password state back to
 * the INI file and opens the main window. Online-trial mode adds a server ID lookup before the
 * check, and a login-log insert plus an expiry check after it. mstrCompanyID and mlstUsers are
 * shared by the load path, the selection handler, the remove-user menu and the save helpers, so
 * InitCtrls must run before those read them.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Company ID the window works with, chosen in InitCtrls and null until then. The
        /// selection, remove-user and uncheck handlers read it to build INI section names.
        /// </summary>
        private string mstrCompanyID;
        /// <summary>
        /// True until the first Loaded event finishes, so InitCtrls runs only once even if Loaded
        /// is raised again. The finally block in winLogin_Loaded clears it whether or not
        /// initialization threw.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;       
        /// <summary>
        /// Users of the current company, bound as the combo box ItemsSource. SaveUsernameToINI
        /// reuses this same instance when the company matches, and the remove-user menu changes it
        /// in place.
        /// </summary>
        private List<Util.IDTextClass> mlstUsers = new List<Util.IDTextClass>();
        public LoginWindow()
        {
            // SetVisible must follow InitializeComponent because it touches imgSettings and
            // btnActivate, which exist only after the XAML is loaded.
            InitializeComponent();
            SetVisible();
        }

        /// <summary>
        /// Loaded handler: awaits InitCtrls on the first load only, then focuses the password box
        /// so the user can type at once. It is async void, so its own try/catch is what keeps an
        /// exception from reaching the dispatcher.
        /// </summary>
        private async void winLogin_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                {
                    await InitCtrls();
                }

                pswPassword.Focus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }

                // Clears any wait cursor left by an earlier step, on every exit path.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Returns whether the local MySQL service is running, or true whenever the check does not
        /// apply: online trial, a server name containing ".com", or no MySQL bin directory at the
        /// path configured in the INI. An error is shown and also yields true, because the flag
        /// starts as true.
        /// </summary>
        private bool CheckMySQLService()
        {
            bool blnIsActivatedGarrorixCloud = true;
            try
            {
          
                if (Util.gVar.gblnIsUsingOnlineTrial == true)
                {
                    return true;
                }
                // Loads the server settings lazily when no server name has been read yet, so the
                // ".com" test below has a value to examine.
                if (Util.MySqlUtil.DBSever == null || Util.MySqlUtil.DBSever.Length <= 0)
                {
                    Util.MySqlUtil.LoadMySqlIniConfig();
                }
                // A host name ending in .com is treated as remote, so no local service is checked
                // and the method returns true.
                if (Util.MySqlUtil.DBSever.ToLower().Contains(".com") == true)
                {
                    return true;
                }


                // The default bin path is used when the INI has no "dir_mysql_bin" key. A missing
                // directory means no local server is expected, so the check passes.
                if (Directory.Exists(Util.gVar.giniLocal.ReadString("settings", "dir_mysql_bin", @"C:\Program Files\MySQL\MySQL Server 5.7\bin")) == false)
                {
                    return true;
                }

                // An empty service name falls back to "MySQL", and that default is written back to
                // the INI so later reads find it.
                string strServiceName = Util.gVar.giniLocal.ReadString("settings", "service_name_mysql", "");
                if (strServiceName == null || strServiceName.Length <= 0)
                {
                    strServiceName = "MySQL";
                    Util.gVar.giniLocal.WriteString("settings", "service_name_mysql", "MySQL");
                }
                // The result is simply whether that named service is running at this moment.
                if (Util.MySqlUtil.IsMySqlServiceRunning(strServiceName) == true)
                {
                    blnIsActivatedGarrorixCloud = true;
                    return blnIsActivatedGarrorixCloud;

                }
                else
                {
                    blnIsActivatedGarrorixCloud = false;
                    return blnIsActivatedGarrorixCloud;
                }
            }
            catch (Exception ex)
            {
                // After the error is shown, control falls through and returns the initial true.
                MessageBox.Show(ex.Message);
            }

            return blnIsActivatedGarrorixCloud;
        }


        private void SetVisible()
        {
            // Online trial hides the settings image and shows the activate button; otherwise the
            // reverse.
            if (Util.gVar.gblnIsUsingOnlineTrial == true)
            {
                imgSettings.Visibility = Visibility.Hidden;
                btnActivate.Visibility = Visibility.Visible;
            }
            else
            {
                imgSettings.Visibility = Visibility.Visible;
                btnActivate.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Fills the password for the selected user only while the password box is still empty, so
        /// a password already restored by LoadUsersFromINI or by the selection handler is not
        /// replaced.
        /// </summary>
        private void InitRememberPSW(string strCompanyID)
        {

            try
            {
                if (cboUsername.SelectedValue != null && pswPassword.Password.Length <= 0)
                {
                    string strUsername = cboUsername.SelectedValue.ToString();
                    pswPassword.Password = "";
                    // ReadPSWFromINI also sets the checkbox to match the stored remember flag for
                    // this user.
                    ReadPSWFromINI(strCompanyID, strUsername);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the INI section name for a company: ID "42" gives "company_id42". That section
        /// holds the pipe-separated "users" list, "user_name_last_login", and the per-user keys
        /// "remember_psw_&lt;name&gt;" and "kk_&lt;name&gt;". A null ID gives just "company_id".
        /// </summary>
        private string GetFiledNameCompanyID(string strCompanyID)
        {
            return "company_id" + strCompanyID;
        }

        /// <summary>
        /// Splits the company's "users" INI value on '|' into id/text pairs, with both set to the
        /// username; for example "u1|u2" yields two items. An empty or missing company ID or value
        /// yields an empty list, never null.
        /// </summary>
        private List<Util.IDTextClass> GetUsersFromINI(string strCompanyID)
        {
            string strUserNameListInIni;
            string strUserName;
            int i = 0;
            List<Util.IDTextClass> lstUsers = new List<Util.IDTextClass>();

            try
            {
                if (strCompanyID != null && strCompanyID.Length > 0)
                {
                    strUserNameListInIni = Util.gVar.giniLocal.ReadString(GetFiledNameCompanyID(strCompanyID), "users", "");
                    if (strUserNameListInIni.Length > 0)
                    {
                        // Reads piece i until SeparateStr returns null or empty. The first empty
                        // piece ends the list.
                        while (true)
                        {
                            strUserName = Util.gFun.SeparateStr(strUserNameListInIni, i, '|');
                            if (strUserName == null || strUserName.Length <= 0)
                            {
                                break;
                            }

                            Util.IDTextClass oIDTextClass = new Util.IDTextClass();
                            oIDTextClass.id = strUserName;
                            oIDTextClass.text = strUserName;

                            lstUsers.Add(oIDTextClass);
                            i++;
                        }

                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return lstUsers;


        }

        /// <summary>
        /// Loads the company's users into the combo box and picks a default selection. When the INI
        /// lists no users and this is not an online trial, it rebuilds a one-user list from the
        /// last-login user ID and the user table.
        /// </summary>
        private async Task LoadUsersFromINI(string strCompanyID)
        {

            try
            {

                if (strCompanyID != null && strCompanyID.Length > 0)
                {
                    // Replaces the shared list with a fresh one read from the INI and rebinds the
                    // combo box to it.
                    mlstUsers = GetUsersFromINI(strCompanyID);
                    cboUsername.ItemsSource = mlstUsers;
                    // One user is selected outright. With two or more, the last-login name is
                    // selected by value, and nothing ends up selected if that name is not in the
                    // list. Setting the selection raises cboUsername_SelectionChanged, which
                    // restores that user's remembered password.
                    if (cboUsername.Items.Count == 1)
                    {
                        cboUsername.SelectedIndex = 0;
                    }
                    else if (cboUsername.Items.Count >= 2)
                    {
                        cboUsername.SelectedValue = Util.gVar.giniLocal.ReadString(GetFiledNameCompanyID(strCompanyID), "user_name_last_login", "");
                    }


                    // Fallback for an empty INI list: reads the last-login user ID from the LOGIN
                    // section, where the default -1 or a value of 0 means none.
                    if (mlstUsers.Count == 0 && Util.gVar.gblnIsUsingOnlineTrial == false)
                    {
                        int intUserIDLastLogin = Util.gVar.giniLocal.ReadInt("LOGIN", "user_id_last_login", -1);


                        if (intUserIDLastLogin > 0)
                        {
                            // Looks up the username by owner and user ID through query parameters.
                            // A null or empty result leaves the list empty.
                            string strUserName = await Util.MySqlUtil.GetSingleValueAsync("select username from user where owner_id=@owner_id and user_id=@user_id", null, null,
                                new MySqlParameter[] { new MySqlParameter("@owner_id", strCompanyID), new MySqlParameter("@user_id", intUserIDLastLogin) });
                            if (strUserName != null && strUserName.Length > 0)
                            {
                                Util.IDTextClass oIDTextClass = new Util.IDTextClass();
                                oIDTextClass.id = strUserName;
                                oIDTextClass.text = strUserName;
                                mlstUsers.Add(oIDTextClass);
                                cboUsername.ItemsSource = mlstUsers;
                                // Selecting index 0 raises SelectionChanged before the lines below
                                // run, so any password assigned further down overrides what that
                                // handler filled in.
                                cboUsername.SelectedIndex = 0;
                                // Seeds the company's "users" value with this single name, so
                                // later loads take the normal INI path.
                                Util.gVar.giniLocal.WriteString(GetFiledNameCompanyID(strCompanyID), "users", strUserName);


                                // The remember state here is read from sections keyed by the
                                // numeric user ID, not from the per-company "remember_psw_<name>"
                                // keys used elsewhere. A flag of 1 with a non-empty stored value
                                // restores the decrypted password and ticks the checkbox.
                                if (Util.gVar.giniLocal.ReadInt("remember_psw", intUserIDLastLogin.ToString(), 0) == 1)
                                {
                                    string strEncryptedPSW = Util.gVar.giniLocal.ReadString("kk", intUserIDLastLogin.ToString(), "");
                                    if (strEncryptedPSW.Length > 0)
                                    {

                                        // Decrypts with the same key and IV arguments that
                                        // SavePSWToINI uses to encrypt.
                                        string strPSW = Util.EncryptClass.DESDecrypt(strEncryptedPSW, "<DESKEY>", "<DES_IV>");

                                        chkRememberPSW.IsChecked = true;

                                        pswPassword.Password = strPSW;
                                    }
                                }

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


        /// <summary>
        /// Linear, case-sensitive search that compares the username with each item's text. Returns
        /// false for an empty list. A null username throws inside the loop when the list is not
        /// empty; that is caught and reported, and false is returned.
        /// </summary>
        private bool ExistUsernameOnList(List<Util.IDTextClass> lstUsers, string strUsername)
        {
            bool blnIsExisted = false;
            try
            {
                for (int i = 0; i < lstUsers.Count; i++)
                {
                    if (strUsername.Equals(lstUsers[i].text) == true)
                    {
                        blnIsExisted = true;
                        break;
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnIsExisted;


        }


        /// <summary>
        /// Removes the first item whose text equals the name, rewrites the company's "users" value
        /// from the remaining items, and blanks that name's "kk_" stored password. Returns false
        /// and writes nothing when the name is not found. The list is changed in place; the ref
        /// parameter is never reassigned.
        /// </summary>
        private bool RemoveUsernameFromList(ref List<Util.IDTextClass> lstUsers, string strCompanyID, string strUsernameToRemove)
        {

            bool blnIsRemoved = false;
            try
            {
                for (int i = 0; i < lstUsers.Count; i++)
                {
                    if (strUsernameToRemove.Equals(lstUsers[i].text) == true)
                    {
                        lstUsers.RemoveAt(i);
                        blnIsRemoved = true;
                        break;
                    }
                }


                if (blnIsRemoved == true)
                {
                    //ini 中去掉被删除用户名
                    string strNewUserNameListInIni = "";
                    string strUserNamefieldNameInIni = GetFiledNameCompanyID(strCompanyID);
                    // Rejoins the remaining names with '|' only between items: [u1, u3] becomes
                    // "u1|u3", and an empty list writes an empty value.
                    for (int i = 0; i < lstUsers.Count; i++)
                    {
                        if (strNewUserNameListInIni.Length > 0)
                        {
                            strNewUserNameListInIni += "|";
                        }
                        strNewUserNameListInIni += lstUsers[i].text;

                    }
                    Util.gVar.giniLocal.WriteString(strUserNamefieldNameInIni, "users", strNewUserNameListInIni);

                    // Only the stored password under "kk_<name>" is blanked. The name's
                    // "remember_psw_" key is not written here.
                    Util.gVar.giniLocal.WriteString(strUserNamefieldNameInIni, GetIniFiledNameWithUsername("kk", strUsernameToRemove), "");


                    // Setting ItemsSource to null and back makes the combo box rebind, because a
                    // plain List does not announce removals. When an item was selected, clearing
                    // the source drops the selection and raises SelectionChanged, which empties
                    // the password box.
                    cboUsername.ItemsSource = null;
                    cboUsername.ItemsSource = lstUsers;

                    // With no users left, the password box is also emptied directly.
                    if (lstUsers.Count <= 0)
                    {
                        pswPassword.Password = null;

                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnIsRemoved;
        }


        /// <summary>
        /// Appends a username to the company's "users" INI value unless it is already listed. For
        /// the current company it starts from mlstUsers, otherwise from the INI. Only the INI value
        /// is updated; the in-memory list is left unchanged. A null company ID throws on Equals,
        /// and that is caught and reported.
        /// </summary>
        private void SaveUsernameToINI(string strCompanyID, string strUsername)
        {
            List<Util.IDTextClass> lstUsers = new List<Util.IDTextClass>();
            try
            {
                //获取该公司所有账户
                if (strCompanyID.Equals(mstrCompanyID) == false)
                {
                    lstUsers = GetUsersFromINI(strCompanyID);
                }
                else
                {
                    lstUsers = mlstUsers;
                }

                // Rebuilds the joined string and appends the new name: [u1, u2] plus u3 gives
                // "u1|u2|u3", and an empty list plus u3 gives "u3".
                if (ExistUsernameOnList(lstUsers, strUsername) == false)
                {
                    string strUserNameListInIni = "";
                    for (int i = 0; i < lstUsers.Count; i++)
                    {
                        if (strUserNameListInIni.Length > 0)
                        {
                            strUserNameListInIni += "|";
                        }
                        strUserNameListInIni += lstUsers[i].text;

                    }
                    if (strUserNameListInIni.Length > 0)
                    {
                        strUserNameListInIni += "|";
                    }
                    strUserNameListInIni += strUsername;
                    Util.gVar.giniLocal.WriteString(GetFiledNameCompanyID(strCompanyID), "users", strUserNameListInIni);




                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// Sets the title, resolves the company ID and loads its users. Priority: the global owner
        /// ID if already set, else the trial company ID in online-trial mode, else the "company_id"
        /// key of the INI "official" section. With no ID the combo box stays empty.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {

                this.Title = Util.sysFun.GetAppName();

                // Reset first, so a failure below leaves no company from an earlier run.
                mstrCompanyID = null;


                if (Util.gVar.gstrOwnerID == null)
                {
                    if (Util.gVar.gblnIsUsingOnlineTrial == true)
                    {

                        mstrCompanyID = Util.sysFun.GetTrialCompanyID().ToString();
                    }
                    else
                    {

                        mstrCompanyID = Util.gVar.giniLocal.ReadString("official", "company_id", "");
                    }

                }
                else
                {
                    mstrCompanyID = Util.gVar.gstrOwnerID;
                }


                // LoadUsersFromINI must finish first, because InitRememberPSW reads the selection
                // it makes.
                if (mstrCompanyID != null && mstrCompanyID.Length > 0)
                {
                    await LoadUsersFromINI(mstrCompanyID);
                    InitRememberPSW(mstrCompanyID);
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// Returns the decrypted "kk_&lt;name&gt;" value from the company section, or "" when
        /// either argument is blank after trimming or nothing is stored.
        /// </summary>
        private string GetPSWFromINI(string strCompanyID, string strUsername)
        {
            string strEncryptedPSW = "";
            try
            {
                if (strCompanyID.Trim().Length <= 0)
                {
                    return "";
                }
                if (strUsername.Trim().Length <= 0)
                {
                    return "";
                }

                strEncryptedPSW = Util.gVar.giniLocal.ReadString(GetFiledNameCompanyID(strCompanyID), GetIniFiledNameWithUsername("kk", strUsername), "");
                if (strEncryptedPSW.Length <= 0)
                {
                    return "";
                }


                return Util.EncryptClass.DESDecrypt(strEncryptedPSW, "<DESKEY>", "<DES_IV>");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strEncryptedPSW;
        }


        private string GetIniFiledNameCompanyIDAndUsername(string strCompanyID, string strUsername)
        {
            return "company_id" + strCompanyID + "_" + strUsername;
        }

        /// <summary>
        /// Joins a key prefix and a username: ("kk", "u1") gives "kk_u1", and ("remember_psw",
        /// "u1") gives "remember_psw_u1".
        /// </summary>
        private string GetIniFiledNameWithUsername(string strFieldName, string strUsername)
        {
            return strFieldName + "_" + strUsername;
        }


        /// <summary>
        /// Saves the checkbox state and password for a user in the company section. The
        /// "remember_psw_&lt;name&gt;" flag is written only when it differs from the stored value.
        /// "kk_&lt;name&gt;" receives the encrypted password when the box is ticked, or an empty
        /// string when it is not.
        /// </summary>
        private void SavePSWToINI(string strCompanyID, string strUsername, string strPSW)
        {
            try
            {
                int intRememberPSW;
                string strFieldCompanyID = GetFiledNameCompanyID(strCompanyID);

                int intOldRememberPSW = Util.gVar.giniLocal.ReadInt(strFieldCompanyID, GetIniFiledNameWithUsername("remember_psw", strUsername), 0);

                if (chkRememberPSW.IsChecked == true)
                {
                    intRememberPSW = 1;
                }
                else
                {
                    intRememberPSW = 0;
                }

                if (intRememberPSW != intOldRememberPSW)
                {
                    Util.gVar.giniLocal.WriteInt(strFieldCompanyID, GetIniFiledNameWithUsername("remember_psw", strUsername), intRememberPSW);
                }
                if (chkRememberPSW.IsChecked == true)
                {
                    string strEncryptedPSW = Util.EncryptClass.DESEncrypt(strPSW, "<DESKEY>", "<DES_IV>");
                    Util.gVar.giniLocal.WriteString(strFieldCompanyID, GetIniFiledNameWithUsername("kk", strUsername), strEncryptedPSW);
                }
                else
                {
                    Util.gVar.giniLocal.WriteString(strFieldCompanyID, GetIniFiledNameWithUsername("kk", strUsername), "");
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Syncs the checkbox and password box with the stored flag for a user: flag 0 or absent
        /// unticks the box and clears the password; any other value ticks it and fills the
        /// decrypted password. Null or empty arguments return without touching either control.
        /// </summary>
        private void ReadPSWFromINI(string strCompanyID, string strUsername)
        {
            try
            {
                if (strCompanyID == null || strCompanyID.Length <= 0)
                {
                    return;
                }

                if (strUsername == null || strUsername.Length <= 0)
                {
                    return;
                }


                if (Util.gVar.giniLocal.ReadInt(GetFiledNameCompanyID(strCompanyID), GetIniFiledNameWithUsername("remember_psw", strUsername), 0) == 0)
                {
                    chkRememberPSW.IsChecked = false;
                    pswPassword.Password = "";
                }
                else
                {
                    chkRememberPSW.IsChecked = true;
                    pswPassword.Password = GetPSWFromINI(strCompanyID, strUsername);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// Writes one row to log_login for the owner and user, but only in online trial or when the
        /// license is a local trial. Returns true only if at least one row was inserted, and false
        /// in every other case, including a caught error.
        /// </summary>
        private async Task<bool> InsertLog(string strUserID, string strOwnerID)
        {
            bool success = false;
            try
            {
                if (Util.gVar.gblnIsUsingOnlineTrial == true || Util.gVar.gLicense.IsLocalTrial == 1)
                {
                    // Parameterized insert; both IDs are passed as strings.
                    int intRowsAffected = await Util.MySqlUtil.ExecuteNonQueryAsync("insert into log_login(owner_id,user_id) values(@owner_id,@user_id)", null, null,
                        new MySqlParameter[] { new MySqlParameter("@owner_id", strOwnerID), new MySqlParameter("@user_id", strUserID) });
                    if (intRowsAffected > 0)
                    {
                        success = true;
                    }
                    else
                    {
                        success = false;
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }

            return success;
        }

        /// <summary>
        /// Looks up the owner's server_id for a username through the user and owner tables, stores
        /// it in the global ServerID and returns true. No matching row shows the login-failed
        /// message and returns false. Only the first row read is used.
        /// </summary>
        private async Task<bool> GetServerIDFromPrimaryServer(string strUsername)
        {
            bool success = false;
            try
            {
                using (MySqlConnection conn = await Util.MySqlUtil.GetOpenConnectionAsync())
                {
                    string strSql = "select owner.server_id from user  inner join owner on owner.owner_id=user.owner_id  where user.username=@username";
                    using (var cmd = new MySqlCommand(strSql, conn))
                    {
                        cmd.Parameters.AddWithValue("@username", strUsername);
                        // Command timeout in seconds.
                        cmd.CommandTimeout = 100;
                        using (DbDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                // Convert.ToInt32 throws on a DBNull server_id. The catch reports
                                // it and false is returned.
                                Util.gVar.ServerID = Convert.ToInt32(dr["server_id"]);




                                success = true;


                            }
                            else
                            {
                                //20209=登录失败,正确的用户名和密码.
                                MessageBox.Show(Util.gFun.ReadTextFromLanguage("20209"));

                            }
                        }
                    }

                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }


            return success;
        }

        /// <summary>
        /// Login handler. It is async void, so every failure must be handled inside it. Flow:
        /// validate inputs, look up the server for online trial, open a connection, update the
        /// schema and old data, read the user and role row, check the password and the forbid flag,
        /// fill the global user, save INI state, then open the main window in the finally block
        /// only if success was reached.
        /// </summary>
        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {

            bool success = false;
            bool blnIsActivatedGarrorixCloud = false;

            string strUserID = null;
            try
            {
                // Uses the combo box text rather than the selected value, so a typed username that
                // is not in the list can still log in.
                string strUsername = cboUsername.Text;
                if (cboUsername.Text.Length <= 0)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("30274"));
                    return;
                }
                // The password is trimmed here and again below, so leading or trailing spaces
                // never reach the comparison.
                string strPSW = pswPassword.Password.Trim();
                if (strPSW.Length <= 0)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("30259"));
                    return;
                }

                // Disabled during the awaits below, so a second click or Enter cannot start a
                // parallel login. The finally block re-enables it on every path.
                btnLogin.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                if (Util.gVar.gblnIsUsingOnlineTrial == true)
                {
                    //primary server-get serverID by username                                                                                                       
                    if (!await GetServerIDFromPrimaryServer(strUsername))
                    {
                        return;
                    }

                }








                // Reset before every attempt. It is set again only by the expiry check after a
                // successful online-trial login.
                Util.gVar.gblnHasExpired = false;


                // Re-read after the awaited server lookup, so the values match the controls at
                // this point.
                strUsername = cboUsername.Text;
                strPSW =pswPassword.Password.Trim();
                using (MySqlConnection conn = await Util.MySqlUtil.GetOpenConnectionAsync())
                {

                    // If either maintenance step fails, the attempt ends with success still false
                    // and the finally block leaves this window open.
                    if (!await Util.DBClass.UpdateDBStructure(conn))
                    {
                        return;
                    }

                    if (!await Util.DBClass.FixOldData(conn, Util.gVar.DBVersion))
                    {
                        return;
                    }


                    // The left join keeps users without a role row. Their role columns then come
                    // back as DBNull, which the non-admin branch detects through view_cost.
                    string strSql = "select user.user_id,user.owner_id,user.username,user.fullname,user.psw,user.role_id,user.on_job,user.forbid_login,user.is_admin "
                                + ",role.* "
                                + "from user "
                                + " left join role on role.role_id=user.role_id  "
                                + "where user.username=@username";

                    using (var cmd = new MySqlCommand(strSql, conn))
                    {

                        cmd.Parameters.AddWithValue("@username", strUsername);
                        cmd.CommandTimeout = 100;
                        using (DbDataReader dr = await cmd.ExecuteReaderAsync())
                        {

                            // No row means the username is unknown, and the else branch shows the
                            // login-failed message. The password check is an exact, case-sensitive
                            // comparison between the trimmed input and the stored psw column.
                            if (await dr.ReadAsync())
                            {

                                //20208==密码错误.
                                if (strPSW.Equals(dr["psw"].ToString()) == false)
                                {
                                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("20208"));
                                    return;
                                }


                                // Kept in a local variable for the login-log insert after the
                                // reader closes.
                                strUserID = dr["user_id"].ToString();

                                // Only the value 1 blocks login; any other integer passes. A
                                // DBNull here makes int.Parse throw, and the outer catch reports
                                // it.
                                if (int.Parse(dr["forbid_login"].ToString()) == 1)
                                {
                                    //20211==该用户已禁止登录.                         
                                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("20211"));
                                    return;

                                }

                                // The global owner and user are assigned from here on, before the
                                // role checks below, so they stay set even if a later step returns
                                // early.
                                Util.gVar.gstrOwnerID = dr["owner_id"].ToString();

                                Util.gVar.gUser = new Util.UserClass();
                                Util.gVar.gUser.UserID = int.Parse(dr["user_id"].ToString());
                                Util.gVar.gUser.Username = dr["username"].ToString();
                                Util.gVar.gUser.Fullname = dr["fullname"].ToString();
                                Util.gVar.gUser.IsAdmin = int.Parse(dr["is_admin"].ToString());
                                // Admins get the five flags below set to 1 without reading the
                                // role. Every other permission on an admin's user object keeps its
                                // default value.
                                if (Util.gVar.gUser.IsAdmin == 1)
                                {
                                    Util.gVar.gUser.ViewCost = 1;
                                    Util.gVar.gUser.ViewProfit = 1;
                                    Util.gVar.gUser.EditOtherVoucher = 1;
                                    Util.gVar.gUser.CanRecalculateCost = 1;
                                    Util.gVar.gUser.EditSalesPrices = 1;
                                }
                                else
                                {


                                    // A null view_cost is taken to mean no role row, and the login
                                    // stops with a message.
                                    if (dr["view_cost"] is DBNull)
                                    {
                                        MessageBox.Show(Util.gFun.ReadTextFromLanguage("11826"));
                                        return;
                                    }
                                    // Each role column is parsed with int.Parse, so a null or
                                    // non-numeric value in any of them throws, is reported by the
                                    // outer catch, and ends the login.
                                    Util.gVar.gUser.ViewCost = int.Parse(dr["view_cost"].ToString());
                                    Util.gVar.gUser.ViewProfit = int.Parse(dr["view_profit"].ToString());
                                    Util.gVar.gUser.EditOtherVoucher = int.Parse(dr["edit_other_voucher"].ToString());
                                    Util.gVar.gUser.CanRecalculateCost = int.Parse(dr["can_recalculate_cost"].ToString());
                                    Util.gVar.gUser.EditSalesPrices = int.Parse(dr["edit_sales_prices"].ToString());

                                    Util.gVar.gUser.ViewMinPrice = int.Parse(dr["view_min_price"].ToString());
                                    Util.gVar.gUser.EditExRate = int.Parse(dr["ex_rate_edit"].ToString());
                                    Util.gVar.gUser.EPView = int.Parse(dr["ep_view"].ToString());
                                    Util.gVar.gUser.EPEdit = int.Parse(dr["ep_edit"].ToString());
                                    Util.gVar.gUser.EPDelete = int.Parse(dr["ep_delete"].ToString());
                                    Util.gVar.gUser.EPExport = int.Parse(dr["ep_export"].ToString());
                                    Util.gVar.gUser.EnabledSalesManagement = int.Parse(dr["enabled_sales_m"].ToString());
                                    Util.gVar.gUser.SqView = int.Parse(dr["sq_view"].ToString());
                                    Util.gVar.gUser.SqAdd = int.Parse(dr["sq_add"].ToString());
                                    Util.gVar.gUser.SqEdit = int.Parse(dr["sq_edit"].ToString());
                                    Util.gVar.gUser.SqDelete = int.Parse(dr["sq_delete"].ToString());
                                    Util.gVar.gUser.SqPrint = int.Parse(dr["sq_print"].ToString());
                                    Util.gVar.gUser.SqViewSummary = int.Parse(dr["sq_summary_view"].ToString());
                                    Util.gVar.gUser.SqListExport = int.Parse(dr["sq_list_export"].ToString());
                                    Util.gVar.gUser.SoView = int.Parse(dr["so_view"].ToString());
                                    Util.gVar.gUser.SoAdd = int.Parse(dr["so_add"].ToString());
                                    Util.gVar.gUser.SoEdit = int.Parse(dr["so_edit"].ToString());
                                    Util.gVar.gUser.SoDelete = int.Parse(dr["so_delete"].ToString());
                                    Util.gVar.gUser.SoPrint = int.Parse(dr["so_print"].ToString());
                                    Util.gVar.gUser.SoViewSummary = int.Parse(dr["so_summary_view"].ToString());
                                    Util.gVar.gUser.SoListExport = int.Parse(dr["so_list_export"].ToString());
                                    Util.gVar.gUser.SoFollowUpView = int.Parse(dr["so_follow_up_view"].ToString());
                                    Util.gVar.gUser.SoFollowUpExport = int.Parse(dr["so_follow_up_export"].ToString());
                                    Util.gVar.gUser.SbView = int.Parse(dr["sb_view"].ToString());
                                    Util.gVar.gUser.SbAdd = int.Parse(dr["sb_add"].ToString());
                                    Util.gVar.gUser.SbEdit = int.Parse(dr["sb_edit"].ToString());
                                    Util.gVar.gUser.SbDelete = int.Parse(dr["sb_delete"].ToString());
                                    Util.gVar.gUser.SbPrint = int.Parse(dr["sb_print"].ToString());
                                    Util.gVar.gUser.SbViewSummary = int.Parse(dr["sb_summary_view"].ToString());
                                    Util.gVar.gUser.SbListExport = int.Parse(dr["sb_list_export"].ToString());
                                    Util.gVar.gUser.SalesDetailsView = int.Parse(dr["sales_details_view"].ToString());
                                    Util.gVar.gUser.SalesDetailsExport = int.Parse(dr["sales_details_export"].ToString());
                                    // The sales_statistics_by_goods_* columns feed the SalesQty
                                    // flags.
                                    Util.gVar.gUser.SalesQtyView = int.Parse(dr["sales_statistics_by_goods_view"].ToString());
                                    Util.gVar.gUser.SalesQtyExport = int.Parse(dr["sales_statistics_by_goods_export"].ToString());
                                    Util.gVar.gUser.SalesPerformanceView = int.Parse(dr["sales_performance_view"].ToString());
                                    Util.gVar.gUser.SalesPerformanceExport = int.Parse(dr["sales_performance_export"].ToString());
                                    Util.gVar.gUser.AllowBelowLimitPriceSales = int.Parse(dr["allow_below_limit_price_sales"].ToString());
                                    Util.gVar.gUser.EnabledPurchaseManagement = int.Parse(dr["enabled_purchase_m"].ToString());
                                    Util.gVar.gUser.PurchaseAdviserView = int.Parse(dr["purchase_adviser_view"].ToString());
                                    Util.gVar.gUser.PurchaseAdviserEdit = int.Parse(dr["purchase_adviser_edit"].ToString());
                                    Util.gVar.gUser.PoView = int.Parse(dr["po_view"].ToString());
                                    Util.gVar.gUser.PoAdd = int.Parse(dr["po_add"].ToString());
                                    Util.gVar.gUser.PoEdit = int.Parse(dr["po_edit"].ToString());
                                    Util.gVar.gUser.PoDelete = int.Parse(dr["po_delete"].ToString());
                                    Util.gVar.gUser.PoPrint = int.Parse(dr["po_print"].ToString());
                                    Util.gVar.gUser.PiView = int.Parse(dr["pi_view"].ToString());
                                    Util.gVar.gUser.PiAdd = int.Parse(dr["pi_add"].ToString());
                                    Util.gVar.gUser.PiEdit = int.Parse(dr["pi_edit"].ToString());
                                    Util.gVar.gUser.PiDelete = int.Parse(dr["pi_delete"].ToString());
                                    Util.gVar.gUser.PiPrint = int.Parse(dr["pi_print"].ToString());
                                    Util.gVar.gUser.PurchaseDetailsView = int.Parse(dr["purchase_details_view"].ToString());
                                    Util.gVar.gUser.PurchaseDetailsExport = int.Parse(dr["purchase_details_export"].ToString());
                                    Util.gVar.gUser.EnabledInventoryManagement = int.Parse(dr["enabled_inventory_m"].ToString());
                                    // The stock_transfer_* columns feed the ItemTransfer flags.
                                    Util.gVar.gUser.ItemTransferView = int.Parse(dr["stock_transfer_view"].ToString());
                                    Util.gVar.gUser.ItemTransferAdd = int.Parse(dr["stock_transfer_add"].ToString());
                                    Util.gVar.gUser.ItemTransferEdit = int.Parse(dr["stock_transfer_edit"].ToString());
                                    Util.gVar.gUser.ItemTransferDelete = int.Parse(dr["stock_transfer_delete"].ToString());
                                    Util.gVar.gUser.ItemTransferPrint = int.Parse(dr["stock_transfer_print"].ToString());
                                    Util.gVar.gUser.StockCountView = int.Parse(dr["stock_count_view"].ToString());
                                    Util.gVar.gUser.StockCountAdd = int.Parse(dr["stock_count_add"].ToString());
                                    Util.gVar.gUser.StockCountEdit = int.Parse(dr["stock_count_edit"].ToString());
                                    Util.gVar.gUser.StockCountDelete = int.Parse(dr["stock_count_delete"].ToString());
                                    Util.gVar.gUser.StockCountImport = int.Parse(dr["stock_count_import"].ToString());
                                    Util.gVar.gUser.StockCountExport = int.Parse(dr["stock_count_export"].ToString());
                                    Util.gVar.gUser.InternalStockInView = int.Parse(dr["internal_stockin_view"].ToString());
                                    Util.gVar.gUser.InternalStockInAdd = int.Parse(dr["internal_stockin_add"].ToString());
                                    Util.gVar.gUser.InternalStockInEdit = int.Parse(dr["internal_stockin_edit"].ToString());
                                    Util.gVar.gUser.InternalStockInDelete = int.Parse(dr["internal_stockin_delete"].ToString());
                                    Util.gVar.gUser.InternalStockInPrint = int.Parse(dr["internal_stockin_print"].ToString());
                                    Util.gVar.gUser.InternalStockOutView = int.Parse(dr["internal_stockout_view"].ToString());
                                    Util.gVar.gUser.InternalStockOutAdd = int.Parse(dr["internal_stockout_add"].ToString());
                                    Util.gVar.gUser.InternalStockOutEdit = int.Parse(dr["internal_stockout_edit"].ToString());
                                    Util.gVar.gUser.InternalStockOutDelete = int.Parse(dr["internal_stockout_delete"].ToString());
                                    Util.gVar.gUser.InternalStockOutPrint = int.Parse(dr["internal_stockout_print"].ToString());
                                    Util.gVar.gUser.InternalStockInOutDetailsView = int.Parse(dr["internal_stock_in_out_details_view"].ToString());
                                    Util.gVar.gUser.InternalStockInOutDetailsExport = int.Parse(dr["internal_stock_in_out_details_export"].ToString());
                                    // The stock_statistics_* columns feed the InventoryReport
                                    // flags.
                                    Util.gVar.gUser.InventoryReportView = int.Parse(dr["stock_statistics_view"].ToString());
                                    Util.gVar.gUser.InventoryReportExport = int.Parse(dr["stock_statistics_export"].ToString());
                                    Util.gVar.gUser.StockInOutSummaryReportView = int.Parse(dr["stock_in_out_summary_report_view"].ToString());
                                    Util.gVar.gUser.StockInOutSummaryReportExport = int.Parse(dr["stock_in_out_summary_report_export"].ToString());
                                    Util.gVar.gUser.BatchNoListView = int.Parse(dr["batch_no_list_view"].ToString());
                                    Util.gVar.gUser.BatchNoListExport = int.Parse(dr["batch_no_list_export"].ToString());
                                    Util.gVar.gUser.EnabledFundManagement = int.Parse(dr["enabled_fund_m"].ToString());
                                    // The receipt_* columns feed the ReceivePayment flags, and the
                                    // payment_* columns below feed MakePayment.
                                    Util.gVar.gUser.ReceivePaymentView = int.Parse(dr["receipt_view"].ToString());
                                    Util.gVar.gUser.ReceivePaymentAdd = int.Parse(dr["receipt_add"].ToString());
                                    Util.gVar.gUser.ReceivePaymentEdit = int.Parse(dr["receipt_edit"].ToString());
                                    Util.gVar.gUser.ReceivePaymentDelete = int.Parse(dr["receipt_delete"].ToString());
                                    Util.gVar.gUser.ReceivePaymentPrint = int.Parse(dr["receipt_print"].ToString());
                                    Util.gVar.gUser.MakePaymentView = int.Parse(dr["payment_view"].ToString());
                                    Util.gVar.gUser.MakePaymentAdd = int.Parse(dr["payment_add"].ToString());
                                    Util.gVar.gUser.MakePaymentEdit = int.Parse(dr["payment_edit"].ToString());
                                    Util.gVar.gUser.MakePaymentDelete = int.Parse(dr["payment_delete"].ToString());
                                    Util.gVar.gUser.MakePaymentPrint = int.Parse(dr["payment_print"].ToString());
                                    Util.gVar.gUser.CustomerStatementView = int.Parse(dr["customer_statement_view"].ToString());
                                    Util.gVar.gUser.CustomerStatementExport = int.Parse(dr["customer_statement_export"].ToString());
                                    Util.gVar.gUser.CustomerDueView = int.Parse(dr["customer_due_view"].ToString());
                                    Util.gVar.gUser.CustomerDueExport = int.Parse(dr["customer_due_export"].ToString());
                                    Util.gVar.gUser.SupplierStatementView = int.Parse(dr["supplier_statement_view"].ToString());
                                    Util.gVar.gUser.SupplierStatementExport = int.Parse(dr["supplier_statement_export"].ToString());
                                    Util.gVar.gUser.SupplierDueView = int.Parse(dr["supplier_due_view"].ToString());
                                    Util.gVar.gUser.SupplierDueExport = int.Parse(dr["supplier_due_export"].ToString());
                                    Util.gVar.gUser.IncomeView = int.Parse(dr["income_view"].ToString());
                                    Util.gVar.gUser.IncomeAdd = int.Parse(dr["income_add"].ToString());
                                    Util.gVar.gUser.IncomeEdit = int.Parse(dr["income_edit"].ToString());
                                    Util.gVar.gUser.IncomeDelete = int.Parse(dr["income_delete"].ToString());
                                    Util.gVar.gUser.ExpenseView = int.Parse(dr["expense_view"].ToString());
                                    Util.gVar.gUser.ExpenseAdd = int.Parse(dr["expense_add"].ToString());
                                    Util.gVar.gUser.ExpenseEdit = int.Parse(dr["expense_edit"].ToString());
                                    Util.gVar.gUser.ExpenseDelete = int.Parse(dr["expense_delete"].ToString());
                                    Util.gVar.gUser.RunningAccountView = int.Parse(dr["running_account_view"].ToString());
                                    Util.gVar.gUser.RunningAccountExport = int.Parse(dr["running_account_export"].ToString());
                                    Util.gVar.gUser.EnabledBaseDataManagement = int.Parse(dr["enabled_base_data_m"].ToString());
                                    Util.gVar.gUser.WarehouseView = int.Parse(dr["warehouse_view"].ToString());
                                    Util.gVar.gUser.WarehouseAdd = int.Parse(dr["warehouse_add"].ToString());
                                    Util.gVar.gUser.WarehouseEdit = int.Parse(dr["warehouse_edit"].ToString());
                                    Util.gVar.gUser.WarehouseDelete = int.Parse(dr["warehouse_delete"].ToString());
                                    Util.gVar.gUser.CurrencyView = int.Parse(dr["currency_view"].ToString());
                                    Util.gVar.gUser.CurrencyAdd = int.Parse(dr["currency_add"].ToString());
                                    Util.gVar.gUser.CurrencyEdit = int.Parse(dr["currency_edit"].ToString());
                                    Util.gVar.gUser.CurrencyDelete = int.Parse(dr["currency_delete"].ToString());
                                    Util.gVar.gUser.GoodsView = int.Parse(dr["goods_view"].ToString());
                                    Util.gVar.gUser.GoodsAdd = int.Parse(dr["goods_add"].ToString());
                                    Util.gVar.gUser.GoodsEdit = int.Parse(dr["goods_edit"].ToString());
                                    Util.gVar.gUser.GoodsDelete = int.Parse(dr["goods_delete"].ToString());
                                    Util.gVar.gUser.GoodsImport = int.Parse(dr["goods_import"].ToString());
                                    Util.gVar.gUser.GoodsModifyInBatch = int.Parse(dr["goods_modify_in_batch_when_import"].ToString());
                                    Util.gVar.gUser.GoodsExport = int.Parse(dr["goods_export"].ToString());
                                    Util.gVar.gUser.BarcodeAutoGen = int.Parse(dr["barcode_auto_gen"].ToString());
                                    Util.gVar.gUser.BarcodePrint = int.Parse(dr["barcode_print"].ToString());
                                    Util.gVar.gUser.GoodsCategoryView = int.Parse(dr["goods_category_view"].ToString());
                                    Util.gVar.gUser.GoodsCategoryAdd = int.Parse(dr["goods_category_add"].ToString());
                                    Util.gVar.gUser.GoodsCategoryEdit = int.Parse(dr["goods_category_edit"].ToString());
                                    Util.gVar.gUser.GoodsCategoryDelete = int.Parse(dr["goods_category_delete"].ToString());
                                    Util.gVar.gUser.UnitView = int.Parse(dr["unit_view"].ToString());
                                    Util.gVar.gUser.UnitAdd = int.Parse(dr["unit_add"].ToString());
                                    Util.gVar.gUser.UnitEdit = int.Parse(dr["unit_edit"].ToString());
                                    Util.gVar.gUser.UnitDelete = int.Parse(dr["unit_delete"].ToString());
                                    Util.gVar.gUser.SpecView = int.Parse(dr["spec_view"].ToString());
                                    Util.gVar.gUser.SpecAdd = int.Parse(dr["spec_add"].ToString());
                                    Util.gVar.gUser.SpecEdit = int.Parse(dr["spec_edit"].ToString());
                                    Util.gVar.gUser.SpecDelete = int.Parse(dr["spec_delete"].ToString());
                                    Util.gVar.gUser.CustomerView = int.Parse(dr["customer_view"].ToString());
                                    Util.gVar.gUser.CustomerAdd = int.Parse(dr["customer_add"].ToString());
                                    Util.gVar.gUser.CustomerEdit = int.Parse(dr["customer_edit"].ToString());
                                    Util.gVar.gUser.CustomerDelete = int.Parse(dr["customer_delete"].ToString());
                                    Util.gVar.gUser.CustomerImport = int.Parse(dr["customer_import"].ToString());
                                    Util.gVar.gUser.CustomerExport = int.Parse(dr["customer_export"].ToString());
                                    Util.gVar.gUser.DeliveryMethodsView = int.Parse(dr["delivery_methods_view"].ToString());
                                    Util.gVar.gUser.DeliveryMethodsAdd = int.Parse(dr["delivery_methods_add"].ToString());
                                    Util.gVar.gUser.DeliveryMethodsEdit = int.Parse(dr["delivery_methods_edit"].ToString());
                                    Util.gVar.gUser.DeliveryMethodsDelete = int.Parse(dr["delivery_methods_delete"].ToString());
                                    Util.gVar.gUser.DeliveryStatusView = int.Parse(dr["delivery_status_view"].ToString());
                                    Util.gVar.gUser.DeliveryStatusAdd = int.Parse(dr["delivery_status_add"].ToString());
                                    Util.gVar.gUser.DeliveryStatusEdit = int.Parse(dr["delivery_status_edit"].ToString());
                                    Util.gVar.gUser.DeliveryStatusDelete = int.Parse(dr["delivery_status_delete"].ToString());
                                    Util.gVar.gUser.SupplierView = int.Parse(dr["supplier_view"].ToString());
                                    Util.gVar.gUser.SupplierAdd = int.Parse(dr["supplier_add"].ToString());
                                    Util.gVar.gUser.SupplierEdit = int.Parse(dr["supplier_edit"].ToString());
                                    Util.gVar.gUser.SupplierDelete = int.Parse(dr["supplier_delete"].ToString());
                                    Util.gVar.gUser.SupplierImport = int.Parse(dr["supplier_import"].ToString());
                                    Util.gVar.gUser.SupplierExport = int.Parse(dr["supplier_export"].ToString());
                                    Util.gVar.gUser.EmployeeView = int.Parse(dr["employee_view"].ToString());
                                    Util.gVar.gUser.EmployeeAdd = int.Parse(dr["employee_add"].ToString());
                                    Util.gVar.gUser.EmployeeEdit = int.Parse(dr["employee_edit"].ToString());
                                    Util.gVar.gUser.EmployeeDelete = int.Parse(dr["employee_delete"].ToString());
                                    Util.gVar.gUser.DeptView = int.Parse(dr["dept_view"].ToString());
                                    Util.gVar.gUser.DeptAdd = int.Parse(dr["dept_add"].ToString());
                                    Util.gVar.gUser.DeptEdit = int.Parse(dr["dept_edit"].ToString());
                                    Util.gVar.gUser.DeptDelete = int.Parse(dr["dept_delete"].ToString());
                                    // The sa_* columns feed the PaymentMode flags.
                                    Util.gVar.gUser.PaymentModeView = int.Parse(dr["sa_view"].ToString());
                                    Util.gVar.gUser.PaymentModeAdd = int.Parse(dr["sa_add"].ToString());
                                    Util.gVar.gUser.PaymentModeEdit = int.Parse(dr["sa_edit"].ToString());
                                    Util.gVar.gUser.PaymentModeDelete = int.Parse(dr["sa_delete"].ToString());
                                    Util.gVar.gUser.PaymentTermsView = int.Parse(dr["payment_terms_view"].ToString());
                                    Util.gVar.gUser.PaymentTermsAdd = int.Parse(dr["payment_terms_add"].ToString());
                                    Util.gVar.gUser.PaymentTermsEdit = int.Parse(dr["payment_terms_edit"].ToString());
                                    Util.gVar.gUser.PaymentTermsDelete = int.Parse(dr["payment_terms_delete"].ToString());
                                    Util.gVar.gUser.IncomeCategoryView = int.Parse(dr["income_category_view"].ToString());
                                    Util.gVar.gUser.IncomeCategoryAdd = int.Parse(dr["income_category_add"].ToString());
                                    Util.gVar.gUser.IncomeCategoryEdit = int.Parse(dr["income_category_edit"].ToString());
                                    Util.gVar.gUser.IncomeCategoryDelete = int.Parse(dr["income_category_delete"].ToString());
                                    Util.gVar.gUser.ExpenseCategoryView = int.Parse(dr["expense_category_view"].ToString());
                                    Util.gVar.gUser.ExpenseCategoryAdd = int.Parse(dr["expense_category_add"].ToString());
                                    Util.gVar.gUser.ExpenseCategoryEdit = int.Parse(dr["expense_category_edit"].ToString());
                                    Util.gVar.gUser.ExpenseCategoryDelete = int.Parse(dr["expense_category_delete"].ToString());
                                    Util.gVar.gUser.RouteView = int.Parse(dr["route_view"].ToString());
                                    Util.gVar.gUser.RouteAdd = int.Parse(dr["route_add"].ToString());
                                    Util.gVar.gUser.RouteEdit = int.Parse(dr["route_edit"].ToString());
                                    Util.gVar.gUser.RouteDelete = int.Parse(dr["route_delete"].ToString());
                                    Util.gVar.gUser.PickingView = int.Parse(dr["picking_view"].ToString());
                                    Util.gVar.gUser.PickingPrint = int.Parse(dr["picking_print"].ToString());
                                    Util.gVar.gUser.ReceiveMoneyInBatch = int.Parse(dr["receive_money_in_batch"].ToString());
                                    Util.gVar.gUser.EnabledSettingsManagement = int.Parse(dr["enabled_settings_m"].ToString());
                                    Util.gVar.gUser.CompanyInfoView = int.Parse(dr["company_info_view"].ToString());
                                    Util.gVar.gUser.CompanyInfoEdit = int.Parse(dr["company_info_edit"].ToString());
                                    Util.gVar.gUser.SysParaView = int.Parse(dr["sys_para_view"].ToString());
                                    Util.gVar.gUser.SysParaEdit = int.Parse(dr["sys_para_edit"].ToString());
                                    Util.gVar.gUser.VoucherStartLettlersView = int.Parse(dr["voucher_start_letters_view"].ToString());
                                    Util.gVar.gUser.VoucherStartLettlersEdit = int.Parse(dr["voucher_start_letters_edit"].ToString());
                                    Util.gVar.gUser.UserView = int.Parse(dr["user_view"].ToString());
                                    Util.gVar.gUser.UserAdd = int.Parse(dr["user_add"].ToString());
                                    Util.gVar.gUser.UserEdit = int.Parse(dr["user_edit"].ToString());
                                    Util.gVar.gUser.UserDelete = int.Parse(dr["user_delete"].ToString());
                                    Util.gVar.gUser.PrintTemplateEdit = int.Parse(dr["print_template_edit"].ToString());
                                }



                                // Remembers the company. Trial mode stores the owner ID together
                                // with the server ID through SaveTrialCompanyIDToIni. Otherwise
                                // the owner ID goes into the "official" section, where InitCtrls
                                // reads it on the next start.
                                if (Util.gVar.gblnIsUsingOnlineTrial == true)
                                {
                                    Util.sysFun.SaveTrialCompanyIDToIni(Util.gVar.gstrOwnerID, Util.gVar.ServerID);

                                }
                                else
                                {
                                    Util.gVar.giniLocal.WriteString("official", "company_id", Util.gVar.gstrOwnerID);
                                }


                                // Saves under the logged-in owner ID, which may differ from the
                                // company the window loaded. In that case SaveUsernameToINI reads
                                // that other company's list from the INI.
                                SaveUsernameToINI(Util.gVar.gstrOwnerID, Util.gVar.gUser.Username);


                                // Stored per company so LoadUsersFromINI can preselect this name
                                // next time when several users are listed.
                                Util.gVar.giniLocal.WriteString(GetFiledNameCompanyID(Util.gVar.gstrOwnerID), "user_name_last_login", Util.gVar.gUser.Username);


                                // Stores the trimmed password that matched, encrypted, or blanks
                                // it, according to the checkbox.
                                SavePSWToINI(Util.gVar.gstrOwnerID, Util.gVar.gUser.Username, strPSW);


                                // Set last inside the reader, so any earlier return leaves success
                                // false.
                                success = true;
                            }
                            else
                            {
                                //20209=登录失败,正确的用户名和密码.
                                MessageBox.Show(Util.gFun.ReadTextFromLanguage("20209"));
                            }
                        }
                    }

                    // Runs after the reader is disposed, while the same connection is still open.
                    if (success && Util.gVar.gblnIsUsingOnlineTrial == true)
                    {
                        await InsertLog(strUserID, Util.gVar.gstrOwnerID);

                        // The result goes to the global gblnHasExpired. Because success is already
                        // true, an exception thrown here is reported by the catch, and the finally
                        // block still opens the main window.
                        Util.gVar.gblnHasExpired = await Util.TrialClass.TrialExpired(Util.gVar.gstrOwnerID, true, Util.gVar.gLicense.IsLocalTrial);
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

                // The finally block still runs after this return.
                return;
            }
            finally
            {
                // Runs on every exit, including the early returns for validation and failed
                // checks.
                btnLogin.IsEnabled = true;
                Mouse.OverrideCursor = null;

                if (success)
                {
                    // MainWindow is fully initialized with InitAsync before it is shown, and this
                    // window closes only after that.
                    if (blnIsActivatedGarrorixCloud == false)
                    {
                        MainWindow oMainWindow = new MainWindow();
                        await oMainWindow.InitAsync();
                        oMainWindow.Show();
                    }
                    // A failed attempt skips this, so the window stays open for another try.
                    this.Close();

                }


            }
        }




        /// <summary>
        /// Restores the stored password state for the newly selected user. A cleared selection, for
        /// example when the remove-user code resets ItemsSource, empties the password box.
        /// </summary>
        private void cboUsername_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cboUsername.SelectedValue != null)
                {
                    ReadPSWFromINI(mstrCompanyID, cboUsername.SelectedValue.ToString());
                }
                else
                {
                    pswPassword.Password = null;
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// Writes the remember flag 0 at once, keyed by the trimmed combo text; a null
        /// mstrCompanyID gives the section "company_id". Setting IsChecked to false in code, as
        /// ReadPSWFromINI does, also raises this handler.
        /// </summary>
        private void chkRememberPSW_Unchecked(object sender, RoutedEventArgs e)
        {
            string strUsername = cboUsername.Text.Trim();
            Util.gVar.giniLocal.WriteInt(GetFiledNameCompanyID(mstrCompanyID), GetIniFiledNameWithUsername("remember_psw", strUsername), 0);
        }

        /// <summary>
        /// Enter in the password box raises the login button's Click event, so btnLogin_Click runs
        /// as if the button were clicked.
        /// </summary>
        private void pswPassword_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    btnLogin.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Enter in the username box moves focus to an empty password box, or starts the login when
        /// a password is already present.
        /// </summary>
        private void cboUsername_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    if (pswPassword.Password.Trim().Length <= 0)
                    {
                        pswPassword.Focus();
                    }
                    else
                    {
                        btnLogin.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the activation dialog modally, owned by this window.
        /// </summary>
        private void btnActivate_Click(object sender, RoutedEventArgs e)
            
        {
            try
            {
                ActivateWindow activateWindow = new ActivateWindow();
                activateWindow.Owner = this;
                activateWindow.ShowDialog();  
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Needs a selected user and asks for Yes/No confirmation, with the name appended to the
        /// message. It then removes the name from mlstUsers and from the INI.
        /// </summary>
        private void mnuitemRemoveUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cboUsername.SelectedValue == null)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("11507"));
                    return;
                }
                string strUsername = cboUsername.SelectedValue.ToString();
                if (MessageBox.Show(Util.gFun.ReadTextFromLanguage("11508") + "\n" + Util.gFun.ReadTextFromLanguage("11509") + strUsername, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The returned flag is not used here; a name that is not found leaves the list
                    // and the INI unchanged.
                    RemoveUsernameFromList(ref mlstUsers, mstrCompanyID, strUsername);
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Opens the database settings dialog modally. Its owner is the window that hosts this
        /// control, which here is the login window itself.
        /// </summary>
        private void imgSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            Settings.DbSettingsWindow dbSettingsWindow = new Settings.DbSettingsWindow();
            dbSettingsWindow.Owner = (Window)Window.GetWindow(this);
            dbSettingsWindow.ShowDialog();
        }
    }
}
