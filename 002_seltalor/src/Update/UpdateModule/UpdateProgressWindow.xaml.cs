/*
 * Progress window whose setters marshal onto its own UI thread through Dispatcher.Invoke, so a
 * download running anywhere can report a percentage and a status line.
 */
using seltalor.Util;
using System.Windows;

namespace seltalor.Update.UpdateModule
{
    public partial class UpdateProgressWindow : Window
    {
        public UpdateProgressWindow()
        {
            InitializeComponent();
            Title = $"{sysFun.GetAppName()} {gFun.ReadTextFromLanguage("11871")}";
            SetProgress(0);
        }

        /// <summary>
        /// value is a percentage shown with one decimal, so 42.37 displays as 42.4%; Invoke is
        /// synchronous, so the caller waits until the UI has been updated.
        /// </summary>
        public void SetProgress(double value)
        {
            Dispatcher.Invoke(() =>
            {
                progressBar.Value = value;
                txtPercent.Text = $"{value:0.0}%";
            });
        }

        public void SetStatus(string text)
        {
            Dispatcher.Invoke(() => txtStatus.Text = text);
        }
    }  
}
