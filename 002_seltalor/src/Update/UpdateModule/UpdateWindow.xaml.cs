/*
 * Shows the installed and available versions and the release notes for an update check result. A
 * caller either shows it modally and reads DialogResult, which is true only after the update
 * button, or shows it modeless after SetEnable(false) as a read-only notice.
 */
using AutoUpdaterDotNET;
using seltalor.Util;
using seltalor.Util.Update;
using System;
using System.Windows;

namespace seltalor.Update.UpdateModule
{
    public partial class UpdateWindow : Window
    {
        private UpdateInfoEventArgs _args;

        public UpdateWindow(UpdateInfoEventArgs args)
        {
            InitializeComponent();
            _args = args;

            Title = $"{sysFun.GetAppName()}";
            txtVersion.Text = $"{gFun.ReadTextFromLanguage("11866")}{args.InstalledVersion}  ➜  {gFun.ReadTextFromLanguage("11867")} {args.CurrentVersion} ,{gFun.ReadTextFromLanguage("11874")}";
            LoadReleaseNotes(args.ChangelogURL);
        }

        public void SetEnable(bool isEnabled)
        {
            BtnUpdate.IsEnabled = isEnabled;
            // Disabling the whole window, not just the button, blocks every input while it stays
            // on screen.
            this.IsEnabled = isEnabled;
        }

        /// <summary>
        /// An empty value shows a localized placeholder page; a value starting with http is
        /// navigated to with the current tick count appended as ?t=..., so each visit asks for a
        /// fresh copy instead of a cached one; anything else is rendered as HTML text.
        /// </summary>
        private void LoadReleaseNotes(string urlOrHtml)
        {
            if (string.IsNullOrEmpty(urlOrHtml))
            {
                wbNotes.NavigateToString($"<html><body>{gFun.ReadTextFromLanguage("11868")}</body></html>");
                return;
            }

            if (urlOrHtml.StartsWith("http"))
            {
                wbNotes.Navigate(urlOrHtml + $"?t={DateTime.Now.Ticks}");
            }
            else
            {
                wbNotes.NavigateToString(urlOrHtml);
                wbNotes.Refresh();
            }
        }

        private void BtnUpdate_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
