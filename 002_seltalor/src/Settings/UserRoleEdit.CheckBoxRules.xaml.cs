/*
 * Handlers for a role-permission editor that keep dependent checkboxes consistent with their
 * parent boxes, and that bulk-set the checkboxes inside dockMain through sysFun helpers. Module
 * boxes for sales, purchase, inventory, fund and settings show or collapse their panels. Viewing
 * cost gates the supplier-statement boxes. Editing sales prices gates the below-minimum-price box,
 * depending on gVar.SysPara.EnabledMinPrice. Summary-view boxes show or hide the matching export
 * box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using seltalor.Util;

namespace seltalor.Settings
{
    /// <summary>
    /// UserRoleEdit.xaml 的交互逻辑
    /// </summary>
    public partial class UserRoleEdit : UserControl
    {
        private void chkSalesM_Checked(object sender, RoutedEventArgs e)
        {

            spAllSaleM.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Collapsing the panel does not touch the IsChecked values of the boxes inside it, so
        /// hidden permissions keep whatever state they had. The other module handlers below work
        /// the same way.
        /// </summary>
        private void chkSalesM_Unchecked(object sender, RoutedEventArgs e)
        {
            spAllSaleM.Visibility = Visibility.Collapsed;
        }

        private void chkPurchaseM_Unchecked(object sender, RoutedEventArgs e)
        {
            spAllPurchase.Visibility = Visibility.Collapsed;
        }

        private void chkPurchaseM_Checked(object sender, RoutedEventArgs e)
        {
            spAllPurchase.Visibility = Visibility.Visible;
        }

        private void chkInventory_Checked(object sender, RoutedEventArgs e)
        {
            spAllInventory.Visibility = Visibility.Visible;
        }

        private void chkInventory_Unchecked(object sender, RoutedEventArgs e)
        {
            spAllInventory.Visibility = Visibility.Collapsed;

        }

        private void chkFundM_Unchecked(object sender, RoutedEventArgs e)
        {
            spAllFound.Visibility = Visibility.Collapsed;
        }

        private void chkFundM_Checked(object sender, RoutedEventArgs e)
        {
            spAllFound.Visibility = Visibility.Visible;
        }

        private void chkSettings_Unchecked(object sender, RoutedEventArgs e)
        {
            spAllSettings.Visibility = Visibility.Collapsed;
        }

        private void chkSettings_Checked(object sender, RoutedEventArgs e)
        {
            spAllSettings.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Red marks the two supplier-statement permissions as available once cost viewing is
        /// granted.
        /// </summary>
        private void chkViewCost_Checked(object sender, RoutedEventArgs e)
        {
            this.chkViewSupplierStatement.IsEnabled = true;
            this.chkExportSupplierStatement.IsEnabled = true;
            this.chkViewSupplierStatement.Foreground = Brushes.Red;
            this.chkExportSupplierStatement.Foreground = Brushes.Red;
        }

        /// <summary>
        /// Both boxes are disabled, greyed and cleared here. Clearing them means a role without
        /// cost viewing cannot keep supplier-statement rights that the user can no longer change.
        /// </summary>
        private void chkViewCost_Unchecked(object sender, RoutedEventArgs e)
        {
            this.chkViewSupplierStatement.IsEnabled = false;
            this.chkExportSupplierStatement.IsEnabled = false;
            this.chkViewSupplierStatement.Foreground = Brushes.Gray;
            this.chkExportSupplierStatement.Foreground = Brushes.Gray;
            this.chkViewSupplierStatement.IsChecked = false;
            this.chkExportSupplierStatement.IsChecked = false;
        }

        private void chkAddPOFromSO_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, so this test is true only for a definite false and leaves a
            // null (indeterminate) state alone. Granting creation of a purchase order from a sales
            // order also grants the matching view permission, but unchecking this box does not
            // revoke it.
            if (this.chkViewCreatePOFromSO.IsChecked == false)
            {
                this.chkViewCreatePOFromSO.IsChecked = true;
            }
        }

        private void chkEditSalesPrices_Checked(object sender, RoutedEventArgs e)
        {
            // When the minimum-price feature is off, checking this box leaves
            // chkAllowBelowMinPrice exactly as it was.
            if (gVar.SysPara.EnabledMinPrice)
            {
                this.chkAllowBelowMinPrice.IsEnabled = true;
                this.chkAllowBelowMinPrice.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The below-minimum box is always disabled and cleared here, whatever the system setting.
        /// It is collapsed only when the minimum-price feature is on, so with the feature off it
        /// stays visible but disabled.
        /// </summary>
        private void chkEditSalesPrices_Unchecked(object sender, RoutedEventArgs e)
        {
            this.chkAllowBelowMinPrice.IsEnabled = false;
            this.chkAllowBelowMinPrice.IsChecked = false;
            if (gVar.SysPara.EnabledMinPrice)
            {
                this.chkAllowBelowMinPrice.Visibility = Visibility.Collapsed;
            }
        }

        private void chkPrintSq_Checked(object sender, RoutedEventArgs e)
        {

        }
        private void btnCheckAll_Click(object sender, RoutedEventArgs e)
        {
              // In WPF, changing IsChecked from code raises Checked or Unchecked. If the helper
              // sets IsChecked, the handlers above therefore run, showing or hiding panels and
              // dependent boxes as if the user had clicked.
              sysFun.SetAllCheckBoxes(this.dockMain, true);
        }
        private void btnUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetAllCheckBoxes(this.dockMain, false);
        }

        private void btnUncheckEdit_Click(object sender, RoutedEventArgs e)
        {
            // The same helper is used by the other Edit, Delete, Print, Export and Import buttons.
            // It takes the target state and a name text, so each pair of buttons differs only in
            // those two arguments.
            sysFun.SetCheckBoxesWithName(this.dockMain, false, "Edit");
        }

        private void btnCheckDelete_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, true, "Delete");
        }

        private void btnUncheckDelete_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, false, "Delete");
        }

        private void btnReadOnly_Click(object sender, RoutedEventArgs e)
        {
            // These four boxes are cleared after the helper runs, so they end up false no matter
            // what the helper set. If chkViewCost was checked, clearing it raises its Unchecked
            // handler, which also disables and clears both supplier-statement boxes.
            sysFun.SetCheckBoxesReadOnly(this.dockMain);
            chkViewCost.IsChecked = false;
            chkViewProfit.IsChecked = false;
            chkRecalculateCost.IsChecked = false;
            chkEditVoucherCreatedByOthers.IsChecked = false;
        }

        private void btnCheckEdit_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, true, "Edit");

        }

        private void btnCheckPrint_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, true, "Print");
        }

        private void btnUncheckPrint_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, false, "Print");
        }

        private void btnCheckExport_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, true, "Export");
        }

        private void btnUncheckExport_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, false, "Export");
        }

        private void btnCheckImport_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, true, "Import");
        }

        private void btnUncheckImport_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, false, "Import");
        }



        /// <summary>
        /// Each summary-view box only toggles the visibility of its export box. Hiding the export
        /// box on uncheck does not clear its checked state.
        /// </summary>
        private void chkViewSqListSummary_Checked(object sender, RoutedEventArgs e)
        {
            this.chkExportSqList.Visibility = Visibility.Visible;
        }

        private void chkViewSqListSummary_Unchecked(object sender, RoutedEventArgs e)
        {
            this.chkExportSqList.Visibility = Visibility.Collapsed;
        }

        private void chkViewSoListSummary_Checked(object sender, RoutedEventArgs e)
        {
            this.chkExportSoList.Visibility = Visibility.Visible;
        }

        private void chkViewSoListSummary_Unchecked(object sender, RoutedEventArgs e)
        {
            this.chkExportSoList.Visibility = Visibility.Collapsed;
        }

        private void chkViewSummarySb_Checked(object sender, RoutedEventArgs e)
        {
            this.chkExportSbList.Visibility = Visibility.Visible;
        }

        private void chkViewSummarySb_Unchecked(object sender, RoutedEventArgs e)
        {
            this.chkExportSbList.Visibility = Visibility.Collapsed;
        }
 
    }
}
