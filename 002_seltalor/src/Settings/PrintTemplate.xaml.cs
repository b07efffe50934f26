/*
 * Settings panel that lists printable document kinds and opens the print template file behind each
 * one when its panel is clicked. The constructor builds the XAML tree and then calls Permission,
 * which shows or hides panels from global install flags and the license. Each click handler passes
 * the clicked StackPanel, a template file name and a numeric id to OpenTemplateFile. Most names
 * come from GetPrintTemplateName with that id, while two handlers pass a fixed file name. Some
 * handlers first pass a VIP check, and two other handlers open the print settings dialog and the
 * template folder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Settings
{
    public partial class PrintTemplate : UserControl
    {
        /// <summary>
        /// Permission must run after InitializeComponent because it sets the named elements that
        /// call creates; an exception from either is only shown in a message box, leaving the
        /// control partly set up.
        /// </summary>
        public PrintTemplate()
        {
            try
            {
                InitializeComponent();
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //根据权限设置各个按钮的显示与隐藏
        private void Permission()
        {
            try
            {
                // Both icons get the same 0 argument that the VIP checks in the click handlers
                // pass to CanUseVIPFeature.
                Util.sysFun.VIPIconsVisible(imgVIPSalesOrder, 0);
                Util.sysFun.VIPIconsVisible(imgVIPPO, 0);

                //是国际版显示
                if (Util.gVar.gblnIsInstalledInternationalSW)
                {
                    spInvoice.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spInvoice.Visibility = System.Windows.Visibility.Collapsed;
                }

                // A null license is treated like one without pickup, and only the value 1 shows
                // the panel.
                if (Util.gVar.gLicense != null && Util.gVar.gLicense.CanUsePickup == 1)
                {
                    spPicking.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spPicking.Visibility = System.Windows.Visibility.Collapsed;
                }

                // When gblnIsFromMSStore is true the folder icon is hidden, so
                // imgFolder_MouseLeftButtonDown cannot be reached by clicking it.
                if (Util.gVar.gblnIsFromMSStore) //ms
                {
                    imgFolder.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    imgFolder.Visibility = System.Windows.Visibility.Visible;
                }

                //条码打印default false
                spBarcode.Visibility = System.Windows.Visibility.Collapsed;

                //是否可使用条码，免费、STD版没有此功能
                if (Util.sysFun.CanUseBarcode())
                {
                    // The Collapsed assignment just above is the default, so the barcode panel
                    // becomes visible only when CanUseBarcode returns true.
                    spBarcode.Visibility = System.Windows.Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region excel表
        //Sales order
        private void spSalesOrder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //VIP检查
            if (!Util.sysFun.CanUseVIPFeature(0))
            {
                // The handler returns without any message of its own; any prompt shown for a
                // failed check comes from CanUseVIPFeature.
                return;
            }
            OpenTemplateFile(sender, Util.ExcelHelper.GetPrintTemplateName(3), 3);
        }

        //Sales bill
        private void spSalesBill_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The file name here is a literal instead of a lookup by id, but the id 10 is
                // still passed along.
                OpenTemplateFile(sender, "bill_of_sale.xlsx", 10);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //Purchase order
        private void spPO_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //VIP检查
            if (!Util.sysFun.CanUseVIPFeature(0))
            {
                return;
            }

            OpenTemplateFile(sender, Util.ExcelHelper.GetPrintTemplateName(101), 101);
        }

        //Purchase Invoice
        private void spPI_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTemplateFile(sender, Util.ExcelHelper.GetPrintTemplateName(105), 105);
        }

        //Customer statement
        private void spCustomerStatement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //VIP检查
            if (!Util.sysFun.CanUseVIPFeature(0))
            {
                return;
            }

            OpenTemplateFile(sender, Util.ExcelHelper.GetPrintTemplateName(264), 264);
        }

        //Supplier statement
        private void spSupplierStatement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //VIP检查
            if (!Util.sysFun.CanUseVIPFeature(0))
            {
                return;
            }

            OpenTemplateFile(sender, Util.ExcelHelper.GetPrintTemplateName(120), 120);
        }

        /// <summary>
        /// 打开excel，如果选中的文档不存在，使用默认文档。
        /// </summary>
        private void OpenTemplateFile(object sender, string strTemplateFileName, int msgId)
        {
            // The wait cursor and the disabled panel are set before the open, and the finally
            // block undoes both whether the open succeeds or throws. The disabled panel blocks
            // repeated clicks while the call runs. The sender is expected to be a StackPanel.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                (sender as StackPanel).IsEnabled = false;

                // Both the resolved file name and the id are passed, so the caller's id and name
                // must refer to the same template.
                Util.ExcelHelper.OpenPrintTemplate(strTemplateFileName, msgId);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Setting OverrideCursor to null returns cursor control to the elements under the
                // mouse.
                Mouse.OverrideCursor = null;
                (sender as StackPanel).IsEnabled = true;
            }
        }

        #endregion

        #region bill表

        /// <summary>
        /// This handler opens template id 1 with no VIP check.
        /// </summary>
        private void spSq_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTemplateFile(sender, Util.ExcelHelper.GetPrintTemplateName(1), 1);
        }

        //receipt
        private void spReceipt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Like the sales bill handler, this passes a literal file name together with id 9.
                OpenTemplateFile(sender, "receipt.xlsx", 9);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //invoice
        private void spInvoice_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Permission shows this panel only on an international install; the handler itself
            // does not check that flag.
            OpenTemplateFile(sender, Util.ExcelHelper.GetPrintTemplateName(20), 20);
        }

        //Inventory Transfer
        private void spInventoryTransfer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTemplateFile(sender, Util.ExcelHelper.GetPrintTemplateName(350), 350);
        }

        //Goods Requisition
        private void spGoodsRequisition_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTemplateFile(sender, Util.ExcelHelper.GetPrintTemplateName(356), 356);
        }

        //Return goods
        private void spReturnGoods_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTemplateFile(sender, Util.ExcelHelper.GetPrintTemplateName(354), 354);
        }


        //Picking
        private void spPicking_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The panel is shown only when the license allows pickup; the handler itself does not
            // repeat that check.
            OpenTemplateFile(sender, Util.ExcelHelper.GetPrintTemplateName(13), 13);
        }

        #endregion       

        private void spPrintSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The dialog is owned by the window hosting this control. The explicit cast requires
            // that window to be a MainWindow.
            SysParaPrintWindow w = new SysParaPrintWindow
            {
                Owner = (MainWindow)Window.GetWindow(this)
            };

            // ShowDialog blocks this handler until the settings window is closed.
            w.ShowDialog();
        }

        #region Payment & Transfer
        //Receive Payment
        private void spReceivePayment_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTemplateFile(sender, Util.ExcelHelper.GetPrintTemplateName(250), 250);
        }

        //Make Payment
        private void spMakePayment_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTemplateFile(sender, Util.ExcelHelper.GetPrintTemplateName(252), 252);
        }
        #endregion

        #region Purchase
        /// <summary>
        /// This handler opens template id 11 with no VIP check.
        /// </summary>
        private void spSR_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTemplateFile(sender, Util.ExcelHelper.GetPrintTemplateName(11), 11);
        }
        //Purchase Receipt
        private void spPR_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTemplateFile(sender, Util.ExcelHelper.GetPrintTemplateName(106), 106);
        }

        #endregion

        #region Extra

        //Goods Issue 
        private void spDN_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTemplateFile(sender, Util.ExcelHelper.GetPrintTemplateName(16), 16);
        }
        #endregion

        private void imgFolder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The two strings are joined with no separator added, so the path depends on one
                // of them supplying it. Process.Start hands the resulting folder path to the shell
                // to open.
                System.Diagnostics.Process.Start(Util.sysFun.GetLocalDir() + Util.ExcelHelper.GetPrintTemplateFolderName(true));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //打印条码
        private void spBarcode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Permission shows this panel only when CanUseBarcode returns true; the handler itself
            // does not check again.
            OpenTemplateFile(sender, Util.ExcelHelper.GetPrintTemplateName(212), 212);
        }
    }
}
