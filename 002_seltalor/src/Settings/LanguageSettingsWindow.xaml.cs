/*
 * Lets the user pick the interface language from a fixed list and applies it through
 * gFun.LanguageChange. Choosing an item in the combo box applies the language at once and then
 * refreshes the main window's module title, software name and menus. The save button applies the
 * selected language again, but without that refresh. Each entry pairs a display name with a
 * numeric id kept as a string, and that string is parsed to int before it is passed on.
 */
using seltalor.Util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace seltalor.Settings
{
    /// <summary>
    /// Interaction logic for LanguageSettingsWindow.xaml
    /// </summary>
    public partial class LanguageSettingsWindow : Window
    {
        /// <summary>
        /// When true, the next selection change is ignored once and the flag is cleared again.
        /// </summary>
        bool mblnIsCancel;
        List<IDTextClass> mlistLangugage = new List<IDTextClass>();
        public LanguageSettingsWindow()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The ids are not in display order: English is listed first but has id "2", and Simplified
        /// Chinese has id "0". Clearing the list first keeps a repeated call from adding duplicate
        /// entries.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                mlistLangugage.Clear();
                mlistLangugage.Add(new IDTextClass {text = "English", id = "2"});
                mlistLangugage.Add(new IDTextClass {text = "简体中文 (Simplified Chinese)", id = "0"});
                mlistLangugage.Add(new IDTextClass {text = "繁體中文 (香港、澳門)", id = "1"});
                mlistLangugage.Add(new IDTextClass {text = "繁體中文 (台灣)", id = "14"});
                mlistLangugage.Add(new IDTextClass {text = "日本語 (Japanese)", id = "12"});
                mlistLangugage.Add(new IDTextClass {text = "Bahasa Indonesia (Indonesian)", id = "3"});
                mlistLangugage.Add(new IDTextClass {text = "ไทย (Thai)", id = "4"});
                mlistLangugage.Add(new IDTextClass {text = "Tiếng Việt (Vietnamese)", id = "5"});
                mlistLangugage.Add(new IDTextClass {text = "ខ្មែរ (Khmer)", id = "13"});
                mlistLangugage.Add(new IDTextClass {text = "Deutsch (German)", id = "9"});
                mlistLangugage.Add(new IDTextClass {text = "Español (Spanish)", id = "7"});
                mlistLangugage.Add(new IDTextClass {text = "Français (French)", id = "6"});
                mlistLangugage.Add(new IDTextClass {text = "Português (Portuguese Brazil)", id = "8"});
                mlistLangugage.Add(new IDTextClass {text = "Русский (Russian)", id = "11"});                

                // SelectedValue is set after ItemsSource so the current language id can be matched
                // against the loaded items.
                this.cbo.ItemsSource = mlistLangugage;
                this.cbo.SelectedValue = gVar.gintCurLanguageID;                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region event handlers
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {            
            try
            {
                // With nothing selected, the user gets a message and no language change is made.
                if (this.cbo.SelectedValue == null)
                {
                  MessageBox.Show(gFun.ReadTextFromLanguage("30258"));
                    return;
                }

                // The selected id string is parsed, so "14" becomes 14. A non-numeric value would
                // throw, and the catch would show the message.
                gFun.LanguageChange(int.Parse(this.cbo.SelectedValue.ToString()));                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cbo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MainWindow oParentWindow = null;
            try
            {
                // A set cancel flag swallows exactly one selection change.
                if (mblnIsCancel == true)
                {
                    mblnIsCancel = false;
                    return;
                }

                // SelectedValue is null when the selection is cleared, so there is no language to
                // apply.
                if (this.cbo.SelectedValue == null)
                {
                    return;
                }

                //find main window to refresh
                foreach (Window w in System.Windows.Application.Current.Windows)
                {
                  // Compares the exact type, so a subclass of MainWindow would not match; the loop
                  // stops at the first match.
                  if (w.GetType() == typeof(MainWindow))
                  {
                    oParentWindow = (MainWindow)w;
                    break;
                  }
                }                

                // The language is changed before the main window is refreshed, so its title,
                // software name and menus pick up the new texts. If no main window is open, only
                // the language change happens.
                gFun.LanguageChange(int.Parse(this.cbo.SelectedValue.ToString()));
                if (oParentWindow != null)
                {                  
                  oParentWindow.RefreshModuleTitle();                  
                    oParentWindow.ShowSoftwareName();
                    oParentWindow.RefefreshMenuWhenChangeLanguage();
                }
            }            
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
    }
}
