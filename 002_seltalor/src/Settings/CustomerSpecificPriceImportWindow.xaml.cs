/*
 * Imports customer-specific prices from an Excel file the user picks, and can also download a
 * template. The import handler reads the path from the text box and passes it to
 * ExcelHelper.ImportCustomerSpecificPriceFromExcelAsync. It sets the progress bar to 1, then to
 * 100 and marks exclusive-price data for refresh on success, or back to 0 on failure. The static
 * importing flag links the import to Window_Closing: while it is set, closing asks the user first,
 * and a Yes raises the global cancel flag gVar.gblnNeedToCancelImportEP.
 */
using seltalor.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Settings
{
    /// <summary>
    /// Interaction logic for CustomerSpecificPriceImportWindow.xaml
    /// </summary>
    public partial class CustomerSpecificPriceImportWindow : Window
    {
        /// <summary>
        /// Matches the signature of DependencyObject.SetValue, so ShowProgressBar can route a
        /// property write through the dispatcher.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

        /// <summary>
        /// Static, so every instance of this window shares it; it is assigned in btnImport_Click
        /// before the first ShowProgressBar call, which relies on it.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar = null;
        private static bool mblnIsImportingData = false;

        public CustomerSpecificPriceImportWindow()
        {
            try
            {
                InitializeComponent();               

                // Clearing both flags here means a new window starts not importing and without a
                // cancel request left over from an earlier window.
                mblnIsImportingData = false;
                gVar.gblnNeedToCancelImportEP = false;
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



        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ExcelHelper.DownloadExcelTemplate(3);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strFilePath = ExcelHelper.OpenExcelDialog();
                if (strFilePath != null)
                {
                    txtFilePath.Text = strFilePath;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strFilePath = txtFilePath.Text;
                // An empty path returns before the cursor, button or flag change, so nothing needs
                // restoring.
                if (strFilePath.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30077"));
                    return;
                }

                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                this.btnImport.IsEnabled = false;
                mblnIsImportingData = true;

                // Created before the first ShowProgressBar call so the dispatcher has a target to
                // invoke.
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                ShowProgressBar(1);
                // Only a true result sets the exclusive-price refresh flag; false puts the bar
                // back to 0.
                if (await ExcelHelper.ImportCustomerSpecificPriceFromExcelAsync(strFilePath))
                {
                    ShowProgressBar(100);                    
                    gVar.NeedRefreshData_ExclusivePrice = true;
                }
                else
                {
                    ShowProgressBar(0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs after success, failure or an exception, so the button, cursor and importing
                // flag are always restored.
                this.btnImport.IsEnabled = true;
                Mouse.OverrideCursor = null;
                mblnIsImportingData = false;
            }
        }

        public void ShowProgressBar(double dblProgress)
        {
            // Dispatcher.Invoke runs progressBar.SetValue(ValueProperty, dblProgress)
            // synchronously on the UI thread at Background priority, so callers on any thread can
            // report progress.
            this.Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background, new object[] { ProgressBar.ValueProperty, dblProgress});
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (mblnIsImportingData == true)
            {
                // Yes lets the window close and sets the global cancel flag; No cancels the close.
                // When no import is running, the window closes without asking.
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30082"), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    e.Cancel = false;
                    gVar.gblnNeedToCancelImportEP = true;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }
        #endregion
    }
}
