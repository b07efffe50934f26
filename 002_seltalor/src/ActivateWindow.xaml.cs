/*
 * Takes a 16-character code and a company name and passes both to HttpHelper.RegPC. A result of 1
 * counts as success: the cached database server setting and all MySQL connection pools are
 * cleared, and then the application shuts down and starts its own executable again. The
 * constructor first builds the controls, clears the shared owner ID, loads the INI file and then
 * sets up the controls. The language switch is shown only when the international flag is set.
 */
using seltalor.Settings;
using seltalor.Util;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Window = System.Windows.Window;

namespace seltalor
{
    /// <summary>
    /// Interaction logic for ActivateWindow.xaml
    /// </summary>
    public partial class ActivateWindow : Window
    {
        /// <summary>
        /// InitCtrls runs last because it touches spSwitchLanguage and txtS, which
        /// InitializeComponent creates. An exception at any step is shown in a message box, and the
        /// window stays open with whatever was set up before the failure.
        /// </summary>
        public ActivateWindow()
        {
            try
            {
                InitializeComponent();
                InitVar();
                sysFun.InitINIFile();
                InitCtrls();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void InitVar()
        {
            // Resets the shared owner ID to null before activation.
            gVar.gstrOwnerID = null;
        }

        private void InitCtrls()
        {
            if (gVar.gblnIsInstalledInternationalSW)
            {
                spSwitchLanguage.Visibility = Visibility.Visible;
            }
            else
            {
                spSwitchLanguage.Visibility = Visibility.Collapsed;
            }

            // The limit matches the exact-length check in btnR_Click, so typing can't go past 16
            // characters; shorter input is still rejected there.
            txtS.MaxLength = 16;
        }

        /// <summary>
        /// The checks run in order: empty code, then a code whose length isn't 16, then an empty
        /// company name. Each shows its localized message and returns before any server call. For
        /// example, "ABC" trims to length 3 and stops at the length check.
        /// </summary>
        private void btnR_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strS = txtS.Text.Trim();
                if (strS.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("20304"));
                    return;
                }
                if (strS.Length != 16)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("20305"));
                    return;
                }

                string strCompanyName = txtCompanyName.Text.Trim();
                if (strCompanyName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("20108"));
                    return;
                }


                // Only a return value of 1 continues; any other value leaves the window open and
                // shows no message from this handler.
                if (HttpHelper.RegPC(strS, strCompanyName, true) == 1)
                {
                    MySqlUtil.DBSever = null;

                    MessageBox.Show(gFun.ReadTextFromLanguage("20307"));

                    MySqlConnector.MySqlConnection.ClearAllPools();

                    // Shutdown asks the application to exit, and Process.Start then launches the
                    // same executable path, so the program restarts once activation succeeds.
                    Application.Current.Shutdown();
                    Process.Start(Application.ResourceAssembly.Location); // 重新启动 

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            sysFun.BuyNow();
        }

        private void imgSwitchLanguage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LanguageSettingsWindow objWin = new LanguageSettingsWindow() { Owner = Window.GetWindow(this) };
            objWin.ShowDialog();
        }
    }
}
