/*
 * Builds the finance menu as a WPF user control whose clickable panels open finance screens in the
 * main window. When the control is constructed, Permission reads the current user's flags from
 * gVar.gUser and shows or collapses each panel. Each mouse handler then asks the hosting
 * MainWindow to open a tab, passing its own sender and event args, a numeric code and a second
 * argument of 1 or -1. Visibility is set only once, so permission changes made later are not
 * reflected until a new FundsMain is created.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;

namespace seltalor.Finance
{
    /// <summary>
    /// FundsMain
    /// </summary>
    public partial class FundsMain : UserControl
    {
        /// <summary>
        /// InitializeComponent must run before Permission, because the named panels it toggles are
        /// null until the XAML is loaded. Any exception is shown in a message box and swallowed, so
        /// the control is still constructed, possibly with no visibility settings applied.
        /// </summary>
        public FundsMain()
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

        /// <summary>
        /// Each panel is Visible only when its own flag equals 1 or IsAdmin equals 1. Any other
        /// value, such as 0 or 2, collapses it, which removes it from layout entirely instead of
        /// leaving an empty gap.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.ReceivePaymentAdd == 1 || gVar.gUser.IsAdmin == 1)
                    spReceipt.Visibility = Visibility.Visible;
                else
                    spReceipt.Visibility = Visibility.Collapsed;

                if (gVar.gUser.ReceivePaymentView == 1 || gVar.gUser.IsAdmin == 1)
                    spReceiptQuery.Visibility = Visibility.Visible;
                else
                    spReceiptQuery.Visibility = Visibility.Collapsed;

                if (gVar.gUser.MakePaymentAdd == 1 || gVar.gUser.IsAdmin == 1)
                    spPaymentBill.Visibility = Visibility.Visible;
                else
                    spPaymentBill.Visibility = Visibility.Collapsed;

                if (gVar.gUser.MakePaymentView == 1 || gVar.gUser.IsAdmin == 1)
                    spPaymentBillQuery.Visibility = Visibility.Visible;
                else
                    spPaymentBillQuery.Visibility = Visibility.Collapsed;

                if (gVar.gUser.IncomeView == 1 || gVar.gUser.IsAdmin == 1)
                    spIncomeQuery.Visibility = Visibility.Visible;
                else
                    spIncomeQuery.Visibility = Visibility.Collapsed;

                if (gVar.gUser.IncomeAdd == 1 || gVar.gUser.IsAdmin == 1)
                    spIncome.Visibility = Visibility.Visible;
                else
                    spIncome.Visibility = Visibility.Collapsed;

                if (gVar.gUser.ExpenseView == 1 || gVar.gUser.IsAdmin == 1)
                    spExpenseQuery.Visibility = Visibility.Visible;
                else
                    spExpenseQuery.Visibility = Visibility.Collapsed;

                if (gVar.gUser.ExpenseAdd == 1 || gVar.gUser.IsAdmin == 1)
                    spExpense.Visibility = Visibility.Visible;
                else
                    spExpense.Visibility = Visibility.Collapsed;

                if (gVar.gUser.RunningAccountView == 1 || gVar.gUser.IsAdmin == 1)
                    spRunningAccount.Visibility = Visibility.Visible;
                else
                    spRunningAccount.Visibility = Visibility.Collapsed;

                if (gVar.gUser.CustomerStatementView == 1 || gVar.gUser.IsAdmin == 1)
                    spCustomerStatement.Visibility = Visibility.Visible;
                else
                    spCustomerStatement.Visibility = Visibility.Collapsed;

                if (gVar.gUser.CustomerDueView == 1 || gVar.gUser.IsAdmin == 1)
                    spCustomerDue.Visibility = Visibility.Visible;
                else
                    spCustomerDue.Visibility = Visibility.Collapsed;

                // This panel alone needs two flags. For example, SupplierStatementView 1 and
                // ViewCost 0 for a non-admin user collapses it, even though the view flag is set.
                if ((gVar.gUser.SupplierStatementView == 1 && gVar.gUser.ViewCost == 1) || gVar.gUser.IsAdmin == 1)
                    spSupplierStatement.Visibility = Visibility.Visible;
                else
                    spSupplierStatement.Visibility = Visibility.Collapsed;

                if (gVar.gUser.SupplierDueView == 1 || gVar.gUser.IsAdmin == 1)
                    spSupplierDue.Visibility = Visibility.Visible;
                else
                    spSupplierDue.Visibility = Visibility.Collapsed;

                // A single flag controls both profit panels, so they are always shown or hidden
                // together.
                if (gVar.gUser.ViewProfit == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spGrossProfit.Visibility = Visibility.Visible;
                    spNetProfit.Visibility = Visibility.Visible;
                }
                else
                {
                    spGrossProfit.Visibility = Visibility.Collapsed;
                    spNetProfit.Visibility = Visibility.Collapsed;
                }

                // This call runs after all the panel checks, whatever their outcome, and any
                // exception it throws goes to the same catch.
                sysFun.VIPIconsVisible(imgVIPNetProfit, 0, false);
            }
            catch (Exception ex)
            {
                // If a flag read throws partway through, panels set earlier keep their new
                // visibility and the rest keep their XAML defaults.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Window.GetWindow returns null when the control is not inside a window, and the handlers
        /// below then throw NullReferenceException. If the host window is not a MainWindow, the
        /// cast throws InvalidCastException instead.
        /// </summary>
        private MainWindow Main
        {
            get { return (MainWindow)Window.GetWindow(this); }
        }

        /// <summary>
        /// The handlers for the four entry panels (receipt, payment bill, expense, income) pass 1
        /// as the second argument, and every query or report panel passes -1. None of the handlers
        /// catches exceptions, so a failure in OpenTab propagates to WPF.
        /// </summary>
        private void spReceipt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Main.OpenTab(sender, e, 250, 1, null, null, null, null, null, null);
        }

        private void spCustomerStatement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Main.OpenTab(sender, e, 264, -1, null, null, null, null, null, null);
        }

        private void spReceiptQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Main.OpenTab(sender, e, 251, -1, null, null, null, null, null, null);
        }

        private void spSupplierStatement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Its code, 120, falls outside the 250 to 281 range that every other handler here
            // uses.
            Main.OpenTab(sender, e, 120, -1, null, null, null, null, null, null);
        }

        private void spPaymentBillQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Main.OpenTab(sender, e, 253, -1, null, null, null, null, null, null);
        }

        private void spPaymentBill_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Main.OpenTab(sender, e, 252, 1, null, null, null, null, null, null);
        }

        private void spExpense_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Main.OpenTab(sender, e, 258, 1, null, null, null, null, null, null);
        }

        private void spIncome_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Main.OpenTab(sender, e, 260, 1, null, null, null, null, null, null);
        }

        private void spExpenseQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Main.OpenTab(sender, e, 259, -1, null, null, null, null, null, null);
        }

        private void spIncomeQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Main.OpenTab(sender, e, 261, -1, null, null, null, null, null, null);
        }

        /// <summary>
        /// Net profit passes 280 and gross profit passes 281, so swapping these two handlers would
        /// open each other's tab.
        /// </summary>
        private void spNetProfit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Main.OpenTab(sender, e, 280, -1, null, null, null, null, null, null);
        }

        private void spGrossProfit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Main.OpenTab(sender, e, 281, -1, null, null, null, null, null, null);
        }

        private void spCustomerDue_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Main.OpenTab(sender, e, 271, -1, null, null, null, null, null, null);
        }

        private void spSupplierDue_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Main.OpenTab(sender, e, 272, -1, null, null, null, null, null, null);
        }

        private void spRunningAccount_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The remaining arguments are null in every handler, so OpenTab receives no extra
            // context from this menu.
            Main.OpenTab(sender, e, 273, -1, null, null, null, null, null, null);
        }
    }
}
