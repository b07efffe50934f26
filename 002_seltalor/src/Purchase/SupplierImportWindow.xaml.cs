/*
 * Imports suppliers from a chosen Excel file and also offers a template download and a file
 * picker. Clicking import disables the button, shows the progress bar and awaits
 * ExcelHelper.ImportSupplier; on success it sets the supplier flag through sysFun. ShowProgressBar
 * is public and passes progress values to the UI thread through a delegate that only the import
 * click assigns, so it must not be called before an import starts. Cancellation is shared through
 * the global gblnNeedToCancelImportSupplier flag: the constructor clears it, and confirming a
 * close during an import sets it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using seltalor.Util;

namespace seltalor.Purchase
{
    /// <summary>
    /// SupplierImportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SupplierImportWindow : Window
    {
        /// <summary>
        /// Its signature matches DependencyObject.SetValue, so the bar's ValueProperty can be set
        /// through Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        private static UpdateProgressBarDelegate mDelegateProgressBar;

        /// <summary>
        /// Static, so all instances of this window share it; Window_Closing reads it to decide
        /// whether to ask before closing.
        /// </summary>
        private static Boolean mblnIsImportingData = false;//是否正在导入中

        public SupplierImportWindow()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
                SetVisibleProgressBar(false);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// 设置进度条是否显示
        /// </summary>
        private void SetVisibleProgressBar(Boolean blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    this.progressBar.Visibility = Visibility.Visible;
                }
                else
                {
                    this.progressBar.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        //初始化控件
        private void InitCtrls()
        {
            this.txtVersionNo.Text = "V2.2";

            // Both flags are reset each time the window is built, so a cancel request left by an
            // earlier window cannot stop a new import.
            mblnIsImportingData = false;
            Util.gVar.gblnNeedToCancelImportSupplier = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.ExcelHelper.DownloadExcelTemplate(2);//供应商导入模板
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string path = Util.ExcelHelper.OpenExcelDialog();
                if (path != null)
                {
                    this.txtFilePath.Text = path;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private async void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string path =txtFilePath.Text;
                if (path.Length <= 0)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("30077"));//请先选择文件！
                    return;
                }

                // Assigned here, before the first ShowProgressBar call, which would otherwise
                // invoke a null delegate.
                mDelegateProgressBar = this.progressBar.SetValue;
                //进度条从0开始
                SetVisibleProgressBar(true);
                ShowProgressBar(1);


                Mouse.OverrideCursor = Cursors.Wait;
                    this.btnImport.IsEnabled = false;
                    mblnIsImportingData = true;

                    // The UI stays responsive during this await, so the window can be closed
                    // mid-import; Window_Closing relies on mblnIsImportingData being true while it
                    // waits.
                    Boolean blnImportSucc = await Util.ExcelHelper.ImportSupplier(path);
                    if (blnImportSucc)
                    {
                        sysFun.SetFlagOfSupplier(true);
                    }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                // Runs after success, failure or an exception, so the button, cursor and import
                // flag are restored in every case.
                this.btnImport.IsEnabled = true;
                Mouse.OverrideCursor = null;
                mblnIsImportingData = false;
            }
        }

        /// <summary>
        /// 多线程处理滚动条
        /// </summary>
        /// <param name="dblProgress"></param>
        public void ShowProgressBar(double dblProgress)
        {
            //更新进度的值  DispatcherPriority.Background 优先级比loaded低，比send要高
            this.Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background, RangeBase.ValueProperty, dblProgress);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // When no import is running, the close goes ahead without asking.
            if (mblnIsImportingData)
            {
                if (MessageBox.Show(Util.gFun.ReadTextFromLanguage("30082"), "", MessageBoxButton.YesNo) //正在导入数据中，确认要退出导入吗
                    == MessageBoxResult.Yes)
                {
                    e.Cancel = false;
                    // The window closes either way; this global flag is the only signal passed to
                    // the running import.
                    Util.gVar.gblnNeedToCancelImportSupplier = true;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }
    }
}
