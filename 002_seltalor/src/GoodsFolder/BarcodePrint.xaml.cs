/*
 * Prints barcode labels for a table of goods passed in through ReceiverData, on a printer picked
 * from the installed list. The chosen printer is saved to the local ini file before each print,
 * and the copy count must be a positive integer. Printing runs synchronously through
 * ExcelHelper.PrintBarcode, which receives the cancel flag by reference. Closing the window during
 * a print asks for confirmation and sets that flag. Progress values reach the bar through a
 * dispatcher call.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using seltalor.Util;

namespace seltalor.GoodsFolder
{
    public partial class BarcodePrint : Window
    {
        /// <summary>
        /// Rows to print, set by ReceiverData; it must be set before printing because
        /// ShowProgressBar and PrintBarcode both read it.
        /// </summary>
        private DataTable mdt;
        private bool mblnIsCancelledPrinting = false; //是否取消打印
        private bool mblnIsPrinting = false; //是否正在打印
        /// <summary>
        /// Lets Window_Loaded move focus to the copies box only on the first load.
        /// </summary>
        private bool mblnIsFirstTime = true;

        private delegate void UpdateProgressBarDelegate(
            System.Windows.DependencyProperty dp, Object value);

        /// <summary>
        /// Static, so it is shared by all instances. btnPrint_Click binds it to the current
        /// window's progressBar.SetValue before the first ShowProgressBar call.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;

        public BarcodePrint()
        {
            InitializeComponent();
            InitCtrls();
            SetVisibleProgrossBar(false);
        }
        private void SetVisibleProgrossBar(bool blnVisible)
        {
            if (blnVisible == true)
            {
                progressBar.Visibility = Visibility.Visible;
                spProgressText.Visibility = Visibility.Visible;
            }
            else
            {
                progressBar.Visibility = Visibility.Collapsed;
                spProgressText.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Runs the setter through Dispatcher.Invoke at Background priority, so queued
        /// higher-priority work such as rendering runs first. intI is a zero-based row index shown
        /// one-based: progress 50 with intI 4 and 10 rows shows "50% (5 / 10)". A negative intI
        /// updates only the bar.
        /// </summary>
        public void ShowProgressBar(double dblProgress, int intI = -1)
        {
            this.Dispatcher.Invoke(mDelegateProgressBar,
                System.Windows.Threading.DispatcherPriority.Background,
                new object[] { ProgressBar.ValueProperty, dblProgress });
            if (intI >= 0)
            {
                intI += 1;
                txtProgress.Text = dblProgress.ToString() + "% (" +
                        intI.ToString() + " / " + mdt.Rows.Count.ToString() + ")";
            }
        }

        /// <summary>
        /// blnIsBatch only selects which text key supplies the title; the table itself is kept as
        /// given.
        /// </summary>
        public void ReceiverData(DataTable dt, bool blnIsBatch)
        {
            try
            {
                mdt = dt;
                if (blnIsBatch == true)
                {
                    Title = gFun.ReadTextFromLanguage("11674");
                }
                else
                {
                    Title = gFun.ReadTextFromLanguage("11660");
                }
                txtTotalGoods.Text = dt.Rows.Count.ToString();
                // The printer choice is stored under the MsgId.Barcode key and restored here.
                string selectedPrinter = gVar.giniLocal.ReadString("active_printer", ((int)MsgId.Barcode).ToString(), "");
                cboPrinter.Text = selectedPrinter;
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
                PrinterClass.cboLoadInstalledPrinters(cboPrinter);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Checks run in order: printer chosen, copies entered, copies positive; each failure shows
        /// its message and returns before anything prints.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            int intCopies;
            string strCopies;
            string selectedPrinter;
            try
            {
                selectedPrinter = cboPrinter.Text;
                if (selectedPrinter.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30270"));
                    return;
                }
                // Saved before the copy count is checked, so the printer choice persists even if
                // printing is then refused.
                gVar.giniLocal.WriteString("active_printer", ((int)MsgId.Barcode).ToString(), selectedPrinter);

                strCopies = txtCopies.Text;
                if (strCopies.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11661"));
                    return;
                }
                // The key filter limits what can be typed; int.Parse still throws on overflow, and
                // the catch below shows that error.
                intCopies = int.Parse(strCopies);
                if (intCopies <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11662"));
                    return;
                }
                ((Button)sender).IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                mblnIsPrinting = true;
                mblnIsCancelledPrinting = false;
                mDelegateProgressBar = new UpdateProgressBarDelegate(this.progressBar.SetValue);
                ShowProgressBar(0, 0);
                SetVisibleProgrossBar(true);
                // Runs on the UI thread until done. Because the cancel flag is passed by ref,
                // setting it in Window_Closing during the call is visible to the callee. 100% is
                // forced only when more than one row was printed.
                if (ExcelHelper.PrintBarcode((int)MsgId.Barcode,
                    1, // 1 prints, 2 previews
                    mdt, ref mblnIsCancelledPrinting,
                    intCopies) == true)
                {
                    if (mdt.Rows.Count > 1)
                    {
                        ShowProgressBar(100, -1);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Both flags are cleared however printing ended, so a later close is not treated
                // as closing during a print.
                mblnIsPrinting = false;
                mblnIsCancelledPrinting = false;
                ((Button)sender).IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void txtCopies_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, 0, false); 
        }

        /// <summary>
        /// Only while printing: Yes sets the cancel flag and lets the window close; No or Cancel
        /// keeps it open.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (mblnIsPrinting == true)
            {
                if (MessageBox.Show(gFun.ReadTextFromLanguage("11675"), "", MessageBoxButton.YesNoCancel) == MessageBoxResult.Yes)
                {
                    mblnIsCancelledPrinting = true;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        private void txtCopies_GotFocus(object sender, RoutedEventArgs e)
        {
            txtCopies.SelectAll();
        }

        /// <summary>
        /// Loaded can fire more than once, so the flag limits the focus move to the first time.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (mblnIsFirstTime == true)
            {
                txtCopies.Focus();
                mblnIsFirstTime = false;
            }
        }
    }
}
