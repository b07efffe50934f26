/*
 * A WPF window lets the user pick an Excel file of customers and import it through ExcelHelper,
 * showing progress on a bar. The import click first checks the path, then sets the wait cursor,
 * disables the button and raises a static importing flag. It awaits ExcelHelper.ImportCustomer and
 * sets the bar to 100 on success, also flagging gVar so other windows reload the customer grid, or
 * to 0 on failure. Closing during an import asks for confirmation and, if confirmed, sets a global
 * cancel flag in gVar.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;

namespace seltalor.Sales
{
    /// <summary>
    /// CustomerImportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerImportWindow : Window
    {
        #region 变量
        /// <summary>
        /// The signature matches SetValue(DependencyProperty, object), so the bar's SetValue can be
        /// passed to Dispatcher.Invoke.
        /// </summary>
        delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        /// <summary>
        /// Static, so it is shared by every instance, and it is reassigned on each import click.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;

        /// <summary>
        /// Static, so it is shared by every open instance of this window; Window_Closing reads it
        /// to decide whether to ask before closing.
        /// </summary>
        private static bool mblnIsImportingData = false;
        #endregion

        #region 窗体
        // 构造函数
        public CustomerImportWindow()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        // 初始化控件
        private void InitCtrls()
        {
            this.txtVersionNo.Text = "V2.2";
            // Both flags are reset when a window is built, so a cancel request left over from an
            // earlier window does not carry into a new import.
            CustomerImportWindow.mblnIsImportingData = false;
            gVar.gblnNeedToCancelImportCustomer = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ExcelHelper.DownloadExcelTemplate(1);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
        #endregion

        #region 用户事件
        private void btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strFilePath = ExcelHelper.OpenExcelDialog();
                // A null path leaves the previously chosen path in place.
                if (strFilePath != null)
                {
                    this.txtFilePath.Text = strFilePath;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        // 导入
        private async void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strFilePath = this.txtFilePath.Text;
                // An empty path shows a localized message and returns before the cursor, button or
                // flag are changed.
                if (strFilePath.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30077"));
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                btnImport.IsEnabled = false;
                CustomerImportWindow.mblnIsImportingData = true;

                // This must be assigned before ShowProgressBar is first called, since that method
                // invokes it.
                mDelegateProgressBar = new UpdateProgressBarDelegate(this.progressBar.SetValue);
                ShowProgressBar(1);

                if (await ExcelHelper.ImportCustomer(strFilePath))
                {
                    ShowProgressBar(100);

                    //让打开的窗口加载数据
                    gVar.NeedReloadCustomerGrid = true;
                }
                else
                {
                    ShowProgressBar(0);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                // Runs on success, failure or exception, so the window never stays locked in the
                // importing state.
                btnImport.IsEnabled = true;
                Mouse.OverrideCursor = null;
                CustomerImportWindow.mblnIsImportingData = false;
            }
        }

        // 显示进度条，表示当前处理的进度
        public void ShowProgressBar(double dblProgress)
        {
            // Invoke waits for the delegate to run on the UI thread at Background priority, so the
            // call works from any thread.
            this.Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background,
                                   new object[] { ProgressBar.ValueProperty, dblProgress });
        }
        #endregion

        #region 系统事件
        // 窗体开始关闭的事件
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (CustomerImportWindow.mblnIsImportingData == true)
            {
                // Yes lets the close go ahead and asks the import to stop; any other answer keeps
                // the window open.
                if (System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30082"), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    e.Cancel = false;
                    gVar.gblnNeedToCancelImportCustomer = true;
                    return;
                }
                e.Cancel = true;
            }
        }
        #endregion
    }
}
