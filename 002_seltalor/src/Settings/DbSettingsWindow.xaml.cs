/*
 * Lets the user enter MySQL server, port, user name and password, pick a database from the
 * server's list, and save the settings. On load the saved INI values fill the boxes, and the list
 * is fetched through a connection opened without a database. Saving opens a connection to the
 * chosen database first, so nothing is written unless the settings actually connect; it then
 * writes the INI and runs the structure upgrade on that same connection. Editing the server or
 * password empties the list, so the user fetches names again for the new login. Every connection
 * comes from GetConnectionString, which checks the fields and reports the first empty one itself.
 */
using seltalor.Util;
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using MySqlConnector;
using System.Threading.Tasks;

namespace seltalor.Settings
{
    /// <summary>
    /// DbSettingsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DbSettingsWindow : Window
    {
        /// <summary>
        /// Set while Ctrl+R runs its HTTP licence check, so a repeated key press during that call
        /// is ignored; the finally block resets it.
        /// </summary>
        private bool mblnIsReadingHttp = false;

        public DbSettingsWindow()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The finally block clears the wait cursor again, even when an await below throws.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;               
                InitCtrls();
                LoadConfigFromINI();

                // False means no database is named in the connection, so the list can load before
                // any database is selected.
                await HandleGetAllDBName(false);                
               
                return;
              
            }//try
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        private void InitCtrls()
        {
            try
            {
                // The language switch is shown only when the international flag is set; otherwise
                // it is collapsed and takes no space.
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
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (mblnIsReadingHttp == true)
                    return;
                if (e.KeyStates == Keyboard.GetKeyStates(Key.R) && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    if (gVar.gLicense != null && gVar.gLicense.LicenceCode != null && gVar.gLicense.LicenceCode.Length > 0 )
                    {
                        mblnIsReadingHttp = true;
                        // This call is synchronous, so the window waits for the HTTP reply before
                        // the trial window can open.
                        if (HttpHelper.CanAddCompany(gVar.gLicense.LicenceCode,false)) 
                        {
                            TrialRegisterWindow objTrial = new TrialRegisterWindow();
                            objTrial.InitAsync(true);
                            objTrial.Show();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                mblnIsReadingHttp = false;
            }
        }
        private void LoadConfigFromINI()
        {
            try
            {
                // The INI is read first so that the MySqlUtil values copied into the boxes below
                // are current.
                MySqlUtil.LoadMySqlIniConfig();

                this.txtServer.Text = MySqlUtil.DBSever;
                this.txtPort.Text = MySqlUtil.Port;
                this.txtUsername.Text = MySqlUtil.Username;
                this.psbPSW.Password = MySqlUtil.Password;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }       
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string strDBServer, strPort, strUsername, strPSW, strDBName;              
            try
            {
                btnSave.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // A database must be chosen before saving, because the test connection below names
                // it.
                if (cboDBName.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30268"));
                    return;
                }
                strDBName = cboDBName.SelectedValue.ToString();
                strDBServer = txtServer.Text.Trim();
                strPort = txtPort.Text.Trim();
                strUsername = txtUsername.Text.Trim();
                strPSW = psbPSW.Password.ToString().Trim();
                // The values read above and the connection string come from the same boxes, so the
                // settings saved are the ones just tested. A null connection means its error was
                // already shown, and returning inside try still runs the finally block that
                // re-enables the button.
                using (MySqlConnection conn = await GetOpenTempConnectionAsync(true))
                {
                    if (conn == null)
                    {
                        return;
                    }

                    if (MySqlUtil.SaveMySqlIniConfig(strDBServer, strPort, strUsername, strPSW, strDBName))
                    {
                        // Runs only after the INI is written, so later connections from MySqlUtil
                        // are built from the new settings.
                        MySqlUtil.ClearConnectionStr();
                    
                        if (await DBClass.UpdateDBStructure(conn)) //对于DB进行必要升级，可用作更新数据库结构，如增改表，字段，数据类型等
                        {
                            // The success message appears only if both the INI save and the
                            // structure upgrade succeed.
                            MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                          
                        }
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                btnSave.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void ClearcboDBName()
        {
            // The combo box may not exist yet, since change events can fire while the XAML is
            // still loading.
            if (this.cboDBName != null)
                this.cboDBName.ItemsSource = null;
        }
        private async Task HandleGetAllDBName(bool blnWithDbName)
        {
            try
            {              
                // The old list is cleared first, so a failed connection leaves the box empty
                // rather than showing names from another server.
                cboDBName.ItemsSource = null;

                using (MySqlConnection conn = await GetOpenTempConnectionAsync(blnWithDbName))
                {
                    if (conn == null)
                    {
                        return;
                    }

                    // The saved database name is selected only if the list loaded; when that name
                    // is not on this server, nothing is selected.
                    if (await GetAllDBName(conn))
                        this.cboDBName.SelectedValue = MySqlUtil.DBName;

                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnGetAllDBName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnGetAllDBName.IsEnabled = false;
                await HandleGetAllDBName(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnGetAllDBName.IsEnabled = true;
            }
        }
        
        private async Task<bool> GetAllDBName(MySqlConnection conn)
        {
            bool success = false;
            try
            {
                // System schemas are left out and names are sorted; the view is bound directly,
                // and a failure returns false.
                DataTable dt = await MySqlUtil.GetDataTableAsync("SELECT SCHEMA_NAME FROM information_schema.SCHEMATA where SCHEMA_NAME not in ('information_schema','mysql','performance_schema','sys','__recycle_bin__') order by  SCHEMA_NAME asc", null, conn);
                
                this.cboDBName.ItemsSource = dt.DefaultView;
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }     
        /// <summary>
        /// Returns an open connection that the caller owns and disposes through its using block, or
        /// null after a message was shown. Null can come from a field check in GetConnectionString
        /// or from a failed open.
        /// </summary>
        private async Task<MySqlConnection> GetOpenTempConnectionAsync(bool blnWithDbName)
        {
            MySqlConnection conn = null;
            try
            {
                string strConn = GetConnectionString(blnWithDbName);
                if (strConn == null)
                {
                    return null;
                }
                conn = new MySqlConnection(strConn);
                await conn.OpenAsync();
            }
            catch (Exception ex)
            {
                conn = null;
                MessageBox.Show(ex.Message);
            }
            return conn;
        } 

        private string GetConnectionString(bool blnWithDbName)
        {
            string strDBServer, strPort, strUsername, strPSW;
            string strConn = null;
            string strDBName = null;
            try
            {
                strDBServer = this.txtServer.Text.Trim();
                // Fields are checked in order (server, port, user, password, then database if
                // needed), and only the first empty one is reported. Values are trimmed, so input
                // made only of spaces counts as empty.
                if (strDBServer.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30265"));
                    return null;
                }

                strPort = this.txtPort.Text.Trim();
                if (strPort.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30266"));
                    return null;
                }
                strUsername = this.txtUsername.Text.Trim();
                if (strUsername.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30267"));
                    return null;
                }
                strPSW = this.psbPSW.Password.ToString().Trim();
                if (strPSW.Length <= 0 )
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("20111"));
                    return null;
                }
                if (blnWithDbName)
                {
                    if (this.cboDBName.SelectedValue == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30268"));
                        return null;
                    }
                    strDBName = this.cboDBName.SelectedValue.ToString();
                }
                // Example: server host1, port 3306, user root, password pw and no database give
                // "server=host1;port=3306;user=root; password=pw", followed by any SSL part and
                // the fixed pool and timeout options.
                strConn = "server=" + strDBServer + ";port=" + strPort +
                   ";user=" + strUsername + "; password=" + strPSW;
                if (blnWithDbName)
                    strConn += ";database=" + strDBName;

                // The SSL part depends on the server name and is appended before the fixed
                // options.
                strConn += MySqlUtil.GetSslModeIfNeeded(strDBServer);

                strConn += ";CharSet=utf8mb4;Pooling=true;Min Pool Size=2;Max Pool Size=20;Connection Timeout=15;Keepalive=60";
                return strConn;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strConn;
        }
     
        private void txtServer_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                // A different server may hold different databases, so the old list is dropped.
                ClearcboDBName();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void psbPSW_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ClearcboDBName();
        }

        private void txtPort_KeyDown(object sender, KeyEventArgs e)
        {
            // A true result marks the key as handled, which keeps it out of the port box.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, 0);
        }

        private void imgSwitchLanguage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LanguageSettingsWindow objWin = new LanguageSettingsWindow();
            // Setting the owner keeps the language window above this one while ShowDialog blocks
            // until it closes.
            objWin.Owner = Window.GetWindow(this);
            objWin.ShowDialog();
        }
    }
}
