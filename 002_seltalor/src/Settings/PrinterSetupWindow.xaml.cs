/*
 * Lets the user pick the installed printer used for one numeric message ID and saves it to the
 * local ini file in the "active_printer" section under that ID. The constructor fills the printer
 * list; the caller must then call ReceiverData, which records the ID, shows the paper-size choice
 * for IDs 9 to 11 and preselects the saved printer. Saving writes the printer, and for IDs 10 and
 * 11 also stores the page size.
 */
using System;
using System.Windows;
using System.Windows.Input;

using seltalor.Util;

namespace seltalor.Settings
{
    /// <summary>
    /// Interaction logic for PrinterSetupWindow.xaml
    /// </summary>
    public partial class PrinterSetupWindow : Window
    {
        /// <summary>
        /// Set only by ReceiverData; if that is never called it stays 0, and saving writes under
        /// key "0".
        /// </summary>
        private int mintMsgID;

        public PrinterSetupWindow()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// IDs 9, 10 and 11 show the paper panel and preselect POS receipt or A4 from
        /// sysFun.IsUsingPosReceiptPageSize; every other ID hides it.
        /// </summary>
        private void SetVisilbe(int msgId)
        {
            try
            {
                switch (msgId)
                {
                    case 9:
                    case 10:
                    case 11:
                        spPrintPager.Visibility = Visibility.Visible;
                        if (sysFun.IsUsingPosReceiptPageSize(msgId))
                        {
                            rdobtnPosReceipt.IsChecked = true;
                        }
                        else
                        {
                            rdobtnA4.IsChecked = true;
                        }
                        break;
                    default:
                        spPrintPager.Visibility = Visibility.Hidden;
                        break;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        public void ReceiverData(int msgId)
        {
            try
            {
                mintMsgID = msgId;

                //Show Hide Control
                SetVisilbe(msgId);

                // Falls back to an empty string when no printer is saved for this ID, leaving the
                // combo text blank.
                string strActivePrinter = gVar.giniLocal.ReadString("active_printer", msgId.ToString(), "");
                cboPrinter.Text = strActivePrinter;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void InitCtrls()
        {
            try
            {
                PrinterClass.cboLoadInstalledPrinters(cboPrinter);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //Close
            Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strPrinter = cboPrinter.Text;

                // Rejects an empty printer name before anything is written.
                if (strPrinter.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30270")); //Please Select Printer
                    return;
                }

                //save to File object ,Transaction Save
                gVar.giniLocal.WriteString("active_printer", mintMsgID.ToString(), strPrinter);

                //Save resceipt printer size
                if (mintMsgID == 10 || mintMsgID == 11)
                {
                    int intPageSize;
                    if (rdobtnPosReceipt.IsChecked == true)
                    {
                        intPageSize = 1;
                    }
                    else
                    {
                        intPageSize = 0;
                    }
                    // Stores 1 for POS receipt size and 0 for A4, under the key
                    // sysFun.GetPosIniFieldName returns for this ID.
                    gVar.giniLocal.WriteInt("pos_receipt_page_size", sysFun.GetPosIniFieldName(mintMsgID), intPageSize);

                    //如果是打收據，則打印機就指定到收據打印機
                    if (intPageSize == 1)
                    {
                        // Overwrites ID 9's printer whenever ID 10 or 11 is saved with the receipt
                        // size; choosing A4 leaves ID 9 unchanged.
                        gVar.giniLocal.WriteString("active_printer", 9.ToString(), strPrinter);
                    }
                }

                MessageBox.Show(gFun.ReadTextFromLanguage("30014"));//登錄成功
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void txtRows_KeyDown(object sender, KeyEventArgs e)
        {
            // The key is suppressed whenever gFun.AllowTextBoxDecimal returns true.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, 0, false);//Interger
        }
    }
}
