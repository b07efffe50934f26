/*
 * Builds the purchase menu panel and shows only the entries the current user may use, based on the
 * user's permission flags, the admin flag, a system parameter and the license edition. The
 * constructor loads the markup first and then calls Permission, which sets each entry's
 * visibility. Each click handler passes a fixed pair of numbers to the hosting MainWindow's
 * OpenTab. Any exception during setup is shown in a message box instead of being thrown.
 */
using System;
using System.Windows.Controls;
using seltalor.Util;
using System.Windows;
using System.Windows.Input;

namespace seltalor.Purchase
{
    /// <summary>
    /// PurchaseMain.xaml 的交互逻辑
    /// </summary>
    public partial class PurchaseMain : UserControl
    {

        public PurchaseMain()
        {
            try
            {
                // InitializeComponent must run first, because it assigns the named elements that
                // Permission reads; without it the first visibility change would throw.
                InitializeComponent();
                Permission();

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            
        }

        private void Permission()
        {
            try
            {
                // A flag counts only when it equals exactly 1, so 0 or any other value hides the
                // entry. IsAdmin == 1 overrides each per-user flag.
                if (gVar.gUser.SupplierView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spSupplier.Visibility = Visibility.Visible;
                }
                else
                {
                    spSupplier.Visibility = Visibility.Collapsed;
                }

                // The system parameter must also be true, so when EnabledPurchaseBySO is false the
                // entry stays hidden even for an admin.
                if (gVar.SysPara.EnabledPurchaseBySO == true && (gVar.gUser.PurchaseAdviserView == 1 || gVar.gUser.IsAdmin == 1))
                {
                    spPurchaseAdviser.Visibility = Visibility.Visible;
                }
                else
                {
                    spPurchaseAdviser.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.PoAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spPO.Visibility = Visibility.Visible;
                }
                else
                {
                    spPO.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.PoView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spPOQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spPOQuery.Visibility = Visibility.Collapsed;
                }

                // PiAdd controls two entries at once: the PI entry and the purchase return entry
                // appear or disappear together.
                if (gVar.gUser.PiAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spPI.Visibility = Visibility.Visible;
                    spPurchaseReturn.Visibility = Visibility.Visible;
                }
                else
                {
                    spPI.Visibility = Visibility.Collapsed;
                    spPurchaseReturn.Visibility = Visibility.Collapsed;
                }
                
                if (gVar.gUser.PiView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spRIQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spRIQuery.Visibility = Visibility.Collapsed;
                }

                // Starts hidden so that the entry shows only when both the trial-or-edition check
                // and the user permission pass. If either fails, it stays collapsed.
                spRIDetails.Visibility = Visibility.Collapsed;
                if (gVar.gblnIsUsingOnlineTrial || gVar.gLicense.EditionType == 5)
                {
                    if (gVar.gUser.PurchaseDetailsView == 1 || gVar.gUser.IsAdmin == 1)
                        spRIDetails.Visibility = Visibility.Visible;
                }


                // Applies the same VIP icon call with the argument 0 to the three purchase-order
                // icons.
                sysFun.VIPIconsVisible(imgVIPPO,0);
                sysFun.VIPIconsVisible(imgVIPCreatePOFromSO, 0);
                sysFun.VIPIconsVisible(imgVIPPOQuery, 0);
                
            }
            catch (Exception err)
            {
                // An exception stops the remaining steps, so entries after the failing check keep
                // whatever visibility they already had.
                MessageBox.Show(err.Message);             
            }
        }

        /// <summary>
        /// Each handler needs this control to sit inside a MainWindow, since it casts the result of
        /// Window.GetWindow. Handlers for adding documents pass 1 as the last argument, and query
        /// or report handlers pass -1.
        /// </summary>
        private void spSupplier_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 100, -1);
        }

        private void spPI_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 105, 1);
        }

        private void spRIQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 107, -1);
        }

        private void spPO_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 101, 1);
        }

        private void spPOQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 102, -1);
        }

        private void spPurchaseReturn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 106, 1);
        }

        /// <summary>
        /// Permission never changes the visibility of the supplier statement or supplier due
        /// entries, so any user who can see them can open them.
        /// </summary>
        private void spSupplierStatement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 120, -1);
        }

        private void spSupplierDue_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 272, -1);
        }

        private void spPurchaseAdviser_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 103, -1);
        }

        /// <summary>
        /// This entry is visible only when the trial or edition check in Permission passes.
        /// </summary>
        private void spRIDetails_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 122, -1);
        }
    }
}
