/*
 * Sales menu panel: on construction it localizes a few labels, then shows or collapses each menu
 * entry based on the current user's permission flags, the license edition, trial state and system
 * parameters, all read from gVar. Each entry's left-click handler finds the hosting MainWindow and
 * asks it to open a tab, passing a numeric id and a second argument of 1 or -1. Some handlers wrap
 * that call in their own try/catch, while others go through the private OpenTab helper, which
 * passes -1. Exceptions are shown in a message box instead of being rethrown, so a failed click
 * leaves the panel usable.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using seltalor.Util;
namespace seltalor.Sale
{
    public partial class SaleMain : UserControl
    {
        public SaleMain()
        {
            try
            {
                // InitializeComponent has to run first because InitCtrls and Permission touch
                // named elements created from the XAML. An exception in either step is caught
                // here, so the steps after it are skipped.
                InitializeComponent();

                InitCtrls();
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Replaces label text with language-file strings looked up by id, but only when the
        /// international flag is false. Otherwise the content set in the XAML stays as it is.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                if (!gVar.gblnIsInstalledInternationalSW)
                {
                    lblBillOfSale.Content = gFun.ReadTextFromLanguage("20414");
                    lblBillOfSaleQuery.Content = gFun.ReadTextFromLanguage("11749");
                    lblBillOfSaleQuery.ToolTip = gFun.ReadTextFromLanguage("11787");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #region * Permission 

        /// <summary>
        /// Each entry follows the same rule: it is visible when its own flag equals exactly 1 or
        /// IsAdmin equals 1, and any other value collapses it. Collapsed, unlike Hidden, also frees
        /// the entry's layout space.
        /// </summary>
        private void Permission()
        {
            try
            {

                // Example: CustomerAdd 0 and IsAdmin 0 collapse the customer entry, while
                // CustomerAdd 0 with IsAdmin 1 shows it.
                if (gVar.gUser.CustomerAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spCustomer.Visibility = Visibility.Visible;
                }
                else
                {
                    spCustomer.Visibility = Visibility.Collapsed;
                }
                if (gVar.gUser.SqAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spSq.Visibility = Visibility.Visible;
                }
                else
                {
                    spSq.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.SqView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spSqQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spSqQuery.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.SoAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spSaleOrder.Visibility = Visibility.Visible;
                }
                else
                {
                    spSaleOrder.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.SoView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spSaleOrderQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spSaleOrderQuery.Visibility = Visibility.Collapsed;
                }

    
                // This entry starts collapsed and becomes visible only when both checks pass:
                // online trial or edition type 5, and the follow-up view flag or admin. For
                // example, edition 5 with SoFollowUpView 0 and a non-admin user stays collapsed.
                spSOFollowUp.Visibility = Visibility.Collapsed;
                if (gVar.gblnIsUsingOnlineTrial || gVar.gLicense.EditionType == 5)
                {
                    if (gVar.gUser.SoFollowUpView == 1 || gVar.gUser.IsAdmin == 1)
                    {
                        spSOFollowUp.Visibility = Visibility.Visible;
                    }
                }

                if (gVar.gUser.SbView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spSaleBillQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spSaleBillQuery.Visibility = Visibility.Collapsed;
                }

                // The single SbAdd flag controls both the sale bill entry and the sale return
                // entry, so they are always shown or hidden together.
                if (gVar.gUser.SbAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spSaleBill.Visibility = Visibility.Visible;
                    //添加销售退货权限
                    spSaleReturn.Visibility = Visibility.Visible;
                    
                }
                else
                {
                    spSaleBill.Visibility = Visibility.Collapsed;
                    //添加销售退货权限
                    spSaleReturn.Visibility = Visibility.Collapsed;

                }


              
                spSalesDetails.Visibility = Visibility.Collapsed;
                // Unlike the follow-up gate above, the trial path here also requires that the
                // trial has not expired. An expired trial therefore hides sales details unless the
                // edition type is 5.
                if ((gVar.gblnIsUsingOnlineTrial && !gVar.gblnHasExpired) || gVar.gLicense.EditionType == 5)
                {
                    if (gVar.gUser.SalesDetailsView == 1 || gVar.gUser.IsAdmin == 1)
                    {
                        spSalesDetails.Visibility = Visibility.Visible;
                    }
                }

                if (gVar.gUser.SalesQtyView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spSaleStatisticsByGoods.Visibility = Visibility.Visible;
                }
                else
                {
                    spSaleStatisticsByGoods.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.SalesPerformanceView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spEmployeePerformance.Visibility = Visibility.Visible;
                }
                else
                {
                    spEmployeePerformance.Visibility = Visibility.Collapsed;
                }
                // Picking is shown only when the picking feature is enabled in the system
                // parameters and the user has PickingView or admin rights. With the feature
                // disabled, even an admin gets a collapsed entry.
                if (gVar.SysPara.EnabledPicking)
                {
                    if (gVar.gUser.PickingView == 1 || gVar.gUser.IsAdmin == 1)
                    {
                        spPicking.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spPicking.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    spPicking.Visibility = Visibility.Collapsed;
                }

              
                spPicking.Visibility = Visibility.Collapsed;
                if (gVar.SysPara.EnabledPicking)
                {
                    if (gVar.gUser.PickingView == 1 || gVar.gUser.IsAdmin == 1)
                    {
                        spPicking.Visibility = Visibility.Visible;
                    }
                }

                //为这几个菜单特效先隐藏特效图片
                sysFun.VIPIconsVisible(imgVIPSO, 0, false);
                sysFun.VIPIconsVisible(imgVIPSQ, 0, false);
                sysFun.VIPIconsVisible(imgVIPSOQuery, 0, false);
                sysFun.VIPIconsVisible(imgVIPSqQuery, 0, false);
                sysFun.VIPIconsVisible(imgVIPEmployeePerformance, 0, false);
                // The follow-up and sold icons pass 1 as the second argument, while the icons
                // above pass 0. All of them pass false as the third argument.
                sysFun.VIPIconsVisible(imgVIPSOFollowUp, 1, false);
                sysFun.VIPIconsVisible(imgVIPSold, 1, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion
        //报价
        private void spSq_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Window.GetWindow returns the window that hosts this control. If it is null the
                // OpenTab call fails, and if it is not a MainWindow the cast fails. Either
                // exception is caught below and shown as a message.
                MainWindow win = (MainWindow)Window.GetWindow(this);
                // Quotation opens tab id 1 with second argument 1.
                win.OpenTab(sender, e, 1, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //订单
        private void spSaleOrder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainWindow win = (MainWindow)Window.GetWindow(this);
                win.OpenTab(sender, e, 3, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //销售出库
        private void spSaleBill_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainWindow win = (MainWindow)Window.GetWindow(this);
                // Sales outbound opens tab id 10 with second argument 1.
                win.OpenTab(sender, e, 10, 1);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //客户
        private void spCustomer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Goes through the local helper, so customers open tab id 30 with -1 as the second
            // argument and get the helper's error handling.
            this.OpenTab(sender, e, 30);
        }
        //销售退货
        private void spSaleReturn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainWindow win = (MainWindow)Window.GetWindow(this);
                // Sales return opens tab id 11 and also passes null and the string "-1", produced
                // by formatting the integer -1, as the two extra OpenTab arguments.
                win.OpenTab(sender, e, 11, 1, null, (-1).ToString());

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //销售订单
        private void spSaleOrderFollowUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens tab id 5, the same id the spSOFollowUp handler opens at the end of the class.
            this.OpenTab(sender, e, 5);

        }


        /// <summary>
        /// Shared helper for handlers that need only a tab id. It forwards the sender and event
        /// args, fixes the second argument at -1, and reports any exception in a message box.
        /// </summary>
        private void OpenTab(object sender, MouseButtonEventArgs e, int msgId)
        {
            try
            {
                MainWindow win = (MainWindow)Window.GetWindow(this);
                win.OpenTab(sender, e, msgId, -1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //账上收款
        private void spReceipt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainWindow win = (MainWindow)Window.GetWindow(this);
                // Account receipt opens tab id 250 with second argument 1. Unlike most entries,
                // its visibility is not changed by Permission.
                win.OpenTab(sender, e, 250, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //销售订单统计
        private void spSaleOrderQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Sale order query opens tab id 4 through the helper, with second argument -1.
            this.OpenTab(sender, e, 4);
        }

        //销售统计
        private void spSaleBillQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainWindow win = (MainWindow)Window.GetWindow(this);
                // Sale bill query opens tab id 12 with -1. It builds the call inline, which gives
                // the same result as calling the helper with 12.
                win.OpenTab(sender, e, 12, -1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        //销售统计（按产品）
        private void spSaleStatisticsByGoods_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.OpenTab(sender, e, 50);

        }
        //销售员业绩 
        private void spEmployeePerformance_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Employee performance opens tab id 52. Its visibility depends on SalesPerformanceView
            // or admin.
            this.OpenTab(sender, e, 52);
        }
        //客户对账单
        private void spCustomerStatement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Customer statement opens tab id 264. Its visibility is not set in Permission.
            this.OpenTab(sender, e, 264);
        }
        //客户欠款
        private void spCustomerDue_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Customer due opens tab id 271. Its visibility is also not set in Permission.
            this.OpenTab(sender, e, 271);
        }

        //报价统计
        private void spSqQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainWindow win = (MainWindow)Window.GetWindow(this);
                // Quotation query opens tab id 2 with second argument -1.
                win.OpenTab(sender, e, 2, -1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void spPicking_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainWindow win = (MainWindow)Window.GetWindow(this);
                // Picking opens tab id 13 with -1. The entry is reachable only when Permission has
                // left it visible.
                win.OpenTab(sender, e, 13, -1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void spSalesDetails_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Sales details opens tab id 53 through the helper.
            this.OpenTab(sender, e, 53);
        }

        private void lblHint_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           
        }

        private void spSOFollowUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens tab id 5 through the helper, the same call the spSaleOrderFollowUp handler
            // makes.
            this.OpenTab(sender, e, 5);
        }

    
    }

}
