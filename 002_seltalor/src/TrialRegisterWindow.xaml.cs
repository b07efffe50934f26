/*
 * Registers a trial company. It validates the company name, the email username, the password, the
 * contact name and the agreement box, brings the database structure up to date, and rejects an
 * existing company name or username. Trial data is then built through TrialClass. On success it
 * reads back the new owner_id, records the company, server and user in the local INI file, sets
 * the shared owner ID and switches to the login window. InitAsync sets whether this is an extra
 * account set, which hides the login button and may call DisableAddCompany afterward. On load, the
 * language switch is shown or hidden and the server ID is chosen from the time zone.
 */
using seltalor.Settings;
using seltalor.Util;
using MySqlConnector;
using NPOI.SS.Formula.Functions;
using System;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Win32;

namespace seltalor
{
    /// <summary>
    /// Interaction logic for TrialRegisterWindow.xaml
    /// </summary>
    public partial class TrialRegisterWindow : Window
    {
        /// <summary>
        /// False unless InitAsync sets it. It decides whether the login button is visible and
        /// whether the licence call runs after registration.
        /// </summary>
        bool mblnIsAddMultiAccountSet = false;
        public TrialRegisterWindow()
        {
            InitializeComponent();
        }

        public void InitAsync(bool blnIsAddMultiAccountSet)
        {
            try
            {
                mblnIsAddMultiAccountSet = blnIsAddMultiAccountSet;
                if (blnIsAddMultiAccountSet)
                {
                    btnLogin.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnLogin.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitCtrls();
            InitServer();
        }

        private void InitServer()
        {
            try
            {
                // The ServerID chosen here is written to the INI file when registration succeeds.
                // If the lookup throws, a message is shown and ServerID keeps its earlier value.
                gVar.ServerID = MySqlUtil.GetServerIdByTimeZone();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void InitCtrls()
        {
            try
            {
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    spSwitchLanguage.Visibility = Visibility.Visible;
                }
                else
                {
                    spSwitchLanguage.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The login window is shown before this one closes.
        /// </summary>
        private void GoToLogin()
        {
            LoginWindow objNewWindow = new LoginWindow();
            objNewWindow.Show();
            this.Close();
        }

        /// <summary>
        /// Every validation failure shows a localized message and returns before any database call.
        /// For example, "AB" fails the minimum length of 3, and "12345" passes the length check but
        /// is rejected by IsInt with the same message key.
        /// </summary>
        private async void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strCompanyName = txtCompanyName.Text.Trim();
                if (strCompanyName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("20108"));
                    return;
                }
                if (strCompanyName.Length < 3)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11510"));
                    txtCompanyName.Focus();
                    return;

                }
                if (gFun.IsInt(strCompanyName))
                {

                    MessageBox.Show(gFun.ReadTextFromLanguage("11510"));
                    txtCompanyName.Focus();
                    return;

                }

                string strUsername = txtUsername.Text.Trim();
                if (strUsername.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11593"));
                    txtUsername.Focus();
                    return;
                }
                if (!gFun.IsValidEmail(strUsername))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11591"));
                    txtUsername.Focus();
                    return;
                }

                string strPSW = txtPSW.Text.Trim();
                if (strPSW.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("20111"));
                    return;
                }
                // The password is trimmed before the check, so "  abc12 " counts as 5 characters
                // and is rejected.
                if (strPSW.Length < 6)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("20112"));
                    txtPSW.Focus();
                    return;
                }

                string strName = txtName.Text.Trim();
                if (strName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("20109"));
                    txtName.Focus();
                    return;
                }

                // Only an explicit false is rejected; an indeterminate (null) state passes this
                // test.
                if (chkAgreement.IsChecked == false)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("20113"));
                    return;
                }

                //检查最新的数据库字段是否都存在
                await DBClass.UpdateDBStructure();

                // Parameterized lookups stop registration when the company name already exists,
                // and then when the username already exists.
                if (await MySqlUtil.ExistsAsync("select owner_name from owner where owner_name=@owner_name", null, null, new MySqlParameter("@owner_name", strCompanyName)))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11592"));
                    txtCompanyName.Focus();
                    return;
                }

                if (await MySqlUtil.ExistsAsync("select username from user where username=@username", null, null, new MySqlParameter("@username", strUsername)))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30277"));
                    txtUsername.Focus();
                    return;
                }

                // Only a true result continues; a false result leaves the window open with no
                // message from this handler.
                if (await TrialClass.BuildDataWhenRegisterTrial(strCompanyName, strName, strUsername, strPSW))
                {
                    // owner_id is found by company name, which the earlier existence check keeps
                    // unique.
                    string strOwnerID = await MySqlUtil.GetSingleValueAsync("select owner_id from owner where owner_name=@owner_name", null, null, new MySqlParameter("@owner_name", strCompanyName));

                    //将企业的TrialID保存到local.ini文件
                    gVar.giniLocal.WriteString("trial", "company_name", strCompanyName);
                    gVar.giniLocal.WriteString("trial", "company_id", strOwnerID);
                    // ServerID comes from InitServer, run when the window loaded.
                    gVar.giniLocal.WriteInt("trial", "server_id", gVar.ServerID);
                    sysFun.SaveTrialCompanyIDToIni(strOwnerID, gVar.ServerID);

                    // The section name joins the literal with the id, so owner id 42 gives section
                    // "company_id42" with the key users set to the username.
                    gVar.giniLocal.WriteString("company_id" + strOwnerID, "users", strUsername);

                    gVar.gstrOwnerID = strOwnerID;

                    if (mblnIsAddMultiAccountSet)
                    {
                        // The call is skipped when there is no licence, when its code is null, or
                        // when the code equals that literal.
                        if ((gVar.gLicense != null) && (gVar.gLicense.LicenceCode != null) && !(gVar.gLicense.LicenceCode.Equals("YOUR_LICENCE_CODE")))
                        {
                            HttpHelper.DisableAddCompany(gVar.gLicense.LicenceCode, false);
                        }
                    }

                    GoToLogin();

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Input filtering is handed to gFun.PreviewTextInput.
        /// </summary>
        private void txtMobile_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            gFun.PreviewTextInput(sender, e);
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoToLogin();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnAgreement_Click(object sender, RoutedEventArgs e)
        {
            sysFun.OpenAgreement();
        }

        private void imgSwitchLanguage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LanguageSettingsWindow objWin = new LanguageSettingsWindow() { Owner = Window.GetWindow(this) };
            objWin.ShowDialog();
        }

        private void txtPSW_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
