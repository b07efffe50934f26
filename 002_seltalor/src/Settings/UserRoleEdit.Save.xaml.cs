/*
 * Saves the permission set of one role from this editor to the role table when the save button is
 * clicked. The handler awaits IsValid, then turns each permission checkbox into a 0 or 1 local.
 * Most checkboxes are read only when their module's master checkbox (sales, purchase, inventory,
 * fund or settings) is ticked. It then builds an INSERT or an UPDATE against the role table,
 * chosen by mintOpType, with the flags written as literal numbers and the name, description, owner
 * id and role id passed as MySqlParameter values. After MySqlUtil.ExecuteNonQueryAsync returns a
 * non-negative count it sets gVar.NeedRefresh_Roles and shows a message, and for an insert it
 * clears the text boxes. Any exception is shown in a message box.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.Settings
{
    /// <summary>
    /// UserRoleEdit.xaml 的交互逻辑
    /// </summary>
    public partial class UserRoleEdit : UserControl
    {
        /// <summary>
        /// The handler is async void, so no caller can await it or see its failures. That is why
        /// everything after the declarations sits inside one try/catch that reports errors on
        /// screen. The steps run in a fixed order: validate, collect the flags, build the SQL,
        /// execute, then update shared state and the form. Every flag starts at 0 and can only be
        /// raised to 1. A permission is therefore saved as granted only when its own checkbox, and
        /// any checkbox it is nested under, is ticked at the moment of the click.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // These global flags are not tied to any module master checkbox. They are read before
            // the module blocks and are stored even when every module is switched off.
            // intSetSalesPrices also gates intAllowBelowLimitPriceSales, which is declared further
            // down.
            int intViewCost = 0;
            int intViewProfit = 0;
            int intEditOtherVoucher = 0;
            int intSetSalesPrices = 0;

            // intSalesM is written to enabled_sales_m. The three EP flags are declared beside it
            // and follow enabled_sales_m in both statements, but their checkboxes are read inside
            // the settings block, so they depend on chkSettings rather than chkSalesM. EP has only
            // view, edit and delete flags and no add flag.
            int intSalesM = 0;
            int intViewEP = 0;
            int intEditEP = 0;
            int intDeleteEP = 0;

            // The Sq flags map one to one onto the sq_ columns. intExportSqList can only become 1
            // when intViewSqListSummary also does, because its checkbox is tested inside the
            // summary-view branch.
            int intViewSq = 0;
            int intAddSq = 0;
            int intEditSq = 0;
            int intDeleteSq = 0;
            int intPrintSq = 0;
            int intViewSqListSummary = 0;
            int intExportSqList = 0;

            // This group has the same seven-flag shape as the Sq group and is written to the so_
            // columns. intExportSoList is likewise nested under its summary-view checkbox.
            int intViewSo = 0;
            int intAddSo = 0;
            int intEditSo = 0;
            int intDeleteSo = 0;
            int intPrintSo = 0;
            int intViewSoListSummary =0;
            int intExportSoList = 0;

            // The Sb flags feed the sb_ columns under the same nesting rule: sb_list_export stays
            // 0 unless the Sb summary view is also granted.
            int intViewSb = 0;
            int intAddSb = 0;
            int intEditSb = 0;
            int intDeleteSb = 0;
            int intPrintSb = 0;
            int intViewSbListSummary =0;
            int intExportSbList = 0;

            // The picking flags are read inside the sales block, so chkSalesM must be ticked for
            // either to be saved as 1. They are written to picking_view and picking_print.
            int intViewPicking = 0;
            int intPrintPicking = 0;

            // This flag is also read only under chkSalesM. It is written to
            // receive_money_in_batch, right after the picking pair, in both statements.
            int intReceiveMoneyInBatch = 0;

            // This is the master flag for purchasing, stored as enabled_purchase_m. The Po, Pi,
            // supplier and purchase detail flags are read only when chkPurchaseM is ticked.
            int intPurchaseM = 0;

            int intViewPo = 0;
            int intAddPo = 0;
            int intEditPo = 0;
            int intDeletePo = 0;
            int intPrintPo = 0;
            // These two are saved under different column names. intViewCreatePOFromSO goes to
            // purchase_adviser_view, and intCreatePOFromSO, read from chkAddPOFromSO, goes to
            // purchase_adviser_edit. A search of the schema by the local names will not find them.
            int intViewCreatePOFromSO = 0;
            int intCreatePOFromSO = 0;

            int intViewPi = 0;
            int intAddPi = 0;
            int intEditPi = 0;
            int intDeletePi = 0;
            int intPrintPi = 0;
            // The purchase detail flags are collected in the purchase block, but in the INSERT
            // their columns come right after enabled_inventory_m. That position only matters for
            // lining up with the VALUES list, not for which checkbox gates them.
            int intViewPurchaseDetails = 0;
            int intExportPurchaseDetails = 0;

            // This is the master flag for inventory, taken from chkInventory and stored as
            // enabled_inventory_m. It gates the goods, barcode, goods category, transfer, stock
            // count, internal stock and inventory report flags.
            int intInventoryM = 0;

            // The Trans flags come from the chkXxxInventoryTrans checkboxes and are saved to the
            // stock_transfer_ columns.
            int intViewTrans = 0;
            int intAddTrans = 0;
            int intEditTrans = 0;
            int intDeleteTrans = 0;
            int intPrintTrans = 0;

            // The stock count flags fill six stock_count_ columns, including import and export.
            // The import flag is read from the checkbox named chkImprotStockCount.
            int intViewStockCount = 0;
            int intAddStockCount = 0;
            int intEditStockCount = 0;
            int intDeleteStockCount = 0;
            int intImportStockCount = 0;
            int intExportStockCount = 0;

            // The inventory report flags are written to stock_statistics_view and
            // stock_statistics_export, not to a column with "inventory report" in its name.
            int intViewInventoryReport = 0;
            int intExportInventoryReport = 0;

            // These feed internal_stock_in_out_details_view and
            // internal_stock_in_out_details_export. In the INSERT they sit near the end of the
            // column list, just before the dept columns, and the VALUES list mirrors that
            // position.
            int intViewStockInOutDetails = 0;
            int intExportStockInOutDetails = 0;

            // These map straight to stock_in_out_summary_report_view and
            // stock_in_out_summary_report_export and are read under chkInventory.
            int intViewStockInOutSummaryReport = 0;
            int intExportStockInOutSummaryReport = 0;

            // Internal stock-in and stock-out each use the five-flag view/add/edit/delete/print
            // shape. They are saved to internal_stockin_ and internal_stockout_ columns, a
            // spelling that differs from the internal_stock_in_out_details pair.
            int intViewInternalStockIn = 0;
            int intAddInternalStockIn = 0;
            int intEditInternalStockIn = 0;
            int intDeleteInternalStockIn = 0;
            int intPrintInternalStockIn = 0;

            int intViewInternalStockOut = 0;
            int intAddInternalStockOut = 0;
            int intEditInternalStockOut = 0;
            int intDeleteInternalStockOut = 0;
            int intPrintInternalStockOut = 0;

            // The batch number list pair is read under chkInventory and written to
            // batch_no_list_view and batch_no_list_export.
            int intViewBatchNoList = 0;
            int intExportBatchNoList = 0;

            // This is the master flag for the fund module, stored as enabled_fund_m. Receipts,
            // payments, statements, dues, income, expense and running account flags are read only
            // under it.
            int intFundM = 0;

            int intViewReceipt = 0;
            int intAddReceipt = 0;
            int intEditReceipt = 0;
            int intDeleteReceipt = 0;
            int intPrintReceipt = 0;

            // The payment flags come from the chkXxxPaymentBill checkboxes and go to payment_
            // columns. They are separate from the payment_terms_ flags, which are read in the
            // settings block.
            int intViewPayment = 0;
            int intAddPayment = 0;
            int intEditPayment = 0;
            int intDeletePayment = 0;
            int intPrintPayment = 0;

            // In both statements the customer and supplier statement pairs are interleaved:
            // customer view, customer export, supplier view, supplier export. The due pairs follow
            // the same pattern, so the VALUES list follows that order rather than the order of
            // these declarations.
            int intViewCustomerStatement = 0;
            int intExportCustomerStatement = 0;

            int intViewCustomerDue = 0;
            int intExportCustomerDue = 0;

            int intViewSupplierStatement = 0;
            int intExportSupplierStatement = 0;

            int intViewSupplierDue = 0;
            int intExportSupplierDue = 0;


            // The warehouse and currency flags are read inside the settings block and depend on
            // chkSettings.
            int intViewWarehouse = 0;
            int intAddWarehouse = 0;
            int intEditWarehouse = 0;
            int intDeleteWarehouse = 0;

            int intViewCurrency = 0;
            int intAddCurrency = 0;
            int intEditCurrency = 0;
            int intDeleteCurrency = 0;

            // The goods flags are read in the inventory block. intGoodsModifyInBatch comes from
            // chkEditGoodsInBatch and is stored as goods_modify_in_batch_when_import, between
            // goods_import and goods_export.
            int intViewGoods = 0;
            int intAddGoods = 0;
            int intEditGoods = 0;
            int intDeleteGoods = 0;
            int intImportGoods = 0;
            int intGoodsModifyInBatch = 0;
            int intExportGoods = 0;

            // The goods category flags depend on chkInventory. The unit and spec flags declared
            // next depend on chkSettings.
            int intViewGoodsCategory = 0;
            int intAddGoodsCategory = 0;
            int intEditGoodsCategory = 0;
            int intDeleteGoodsCategory = 0;

            int intViewUnit = 0;
            int intAddUnit = 0;
            int intEditUnit = 0;
            int intDeleteUnit = 0;

            int intViewSpec = 0;
            int intAddSpec = 0;
            int intEditSpec = 0;
            int intDeleteSpec = 0;


            // The customer flags depend on chkSalesM and the supplier flags below depend on
            // chkPurchaseM. Each group has view, add, edit, delete, import and export.
            int intViewCustomer = 0;
            int intAddCustomer = 0;
            int intEditCustomer = 0;
            int intDeleteCustomer = 0;
            int intImportCustomer = 0;
            int intExportCustomer = 0;

            int intViewSupplier = 0;
            int intAddSupplier = 0;
            int intEditSupplier = 0;
            int intDeleteSupplier = 0;
            int intImportSupplier = 0;
            int intExportSupplier = 0;

            // The SA flags are read in the settings block and map to sa_view, sa_add, sa_edit and
            // sa_delete.
            int intViewSA = 0;
            int intAddSA = 0;
            int intEditSA = 0;
            int intDeleteSA = 0;

            // The payment terms, delivery method and delivery status flags are all read under
            // chkSettings, each as a view/add/edit/delete group.
            int intViewPaymentTerms = 0;
            int intAddPaymentTerms = 0;
            int intEditPaymentTerms = 0;
            int intDeletePaymentTerms = 0;

            int intViewDeliveryMethods = 0;
            int intAddDeliveryMethods = 0;
            int intEditDeliveryMethods = 0;
            int intDeleteDeliveryMethods = 0;

            int intViewDeliveryStatus = 0;
            int intAddDeliveryStatus = 0;
            int intEditDeliveryStatus = 0;
            int intDeleteDeliveryStatus = 0;

            // The barcode flags are read in the inventory block from chkAutoGenBarcode_Add and
            // chkPrintBarcode. They are stored as barcode_auto_gen and barcode_print, right after
            // the goods columns.
            int intAutoGenBarcode = 0;
            int intPrintBarcode = 0;


            // The income and expense category flags are governed by chkSettings. The income and
            // expense flags just below are governed by chkFundM, so a role can hold one set of
            // rights without the other.
            int intViewIncomeCategory = 0;
            int intAddIncomeCategory = 0;
            int intEditIncomeCategory = 0;
            int intDeleteIncomeCategory = 0;

            int intViewExpenseCategory = 0;
            int intAddExpenseCategory = 0;
            int intEditExpenseCategory = 0;
            int intDeleteExpenseCategory = 0;

            int intViewIncome = 0;
            int intAddIncome = 0;
            int intEditIncome = 0;
            int intDeleteIncome = 0;

            int intViewExpense = 0;
            int intAddExpense = 0;
            int intEditExpense = 0;
            int intDeleteExpense = 0;
            
            // The running account pair is read under chkFundM and written to running_account_view
            // and running_account_export.
            int intViewRunningAccount = 0;
            int intExportRunningAccount = 0;

            // This is the master flag for settings, stored as enabled_settings_m. It gates the
            // widest group, including company info, system parameters, users, EP, master data
            // lists and both category lists.
            int intSettingsM = 0;

            int intViewSysPara = 0;
            int intEditSysPara = 0;

            int intViewUser = 0;
            int intAddUser = 0;
            int intEditUser = 0;
            int intDeleteUser = 0;

            int intViewEmployee = 0;
            int intAddEmployee = 0;
            int intEditEmployee = 0;
            int intDeleteEmployee = 0;

            int intViewDept = 0;
            int intAddDept = 0;
            int intEditDept = 0;
            int intDeleteDept = 0;

            // This single flag has no view counterpart. It is read under chkSettings and stored in
            // print_template_edit.
            int intEditPrintTemplate = 0;

            int intViewCompanyInfo = 0;
            int intEditCompanyInfo = 0;

            int intViewStartLetters = 0;
            int intEditStartLetters = 0;

            // The SSByGoods pair is written to sales_statistics_by_goods_view and
            // sales_statistics_by_goods_export and is read under chkSalesM.
            int intViewSSByGoods = 0;
            int intExportSSByGoods = 0;

            // The sales performance pair is read under chkSalesM. Its export checkbox is tested
            // separately from the view checkbox.
            int intViewSalesPerformance = 0;
            int intExportSalesPerformance = 0;

            // intAllowBelowLimitPriceSales can only become 1 when intSetSalesPrices is 1.
            // intViewMinPrice is independent of that and is read outside every module block.
            int intAllowBelowLimitPriceSales = 0;
            int intViewMinPrice = 0;

            // The sales details pair is read under chkSalesM and written to sales_details_view and
            // sales_details_export, near the end of both statements.
            int intViewSalesDetails = 0;
            int intExportSalesDetails = 0;

            // This flag is read before any module block and stored in can_recalculate_cost.
            int intRecalculateCost = 0;

            // The SoFollowUp pair is read under chkSalesM and stored in so_follow_up_view and
            // so_follow_up_export. Its export is not nested under its view.
            int intViewSoFollowUp = 0;
            int intExportSoFollowUp = 0;

            // The try covers validation as well as the database call. An exception thrown while
            // awaiting IsValid is therefore also shown in the message box instead of leaving the
            // async void handler.
            try
            {
                // IsValid is awaited before any checkbox is read. When it reports false, the
                // handler returns with nothing written and no message from this method.
                if (await IsValid() == false)
                {
                    return;
                }

                // IsChecked is a nullable bool. Comparing it with true treats both unchecked
                // (false) and indeterminate (null) as not granted, and the same rule applies to
                // every test below.
                if (chkViewCost.IsChecked == true)
                {
                    intViewCost = 1;
                }
                if (chkViewProfit.IsChecked == true)
                {
                    intViewProfit = 1;
                }
                // Recalculate-cost is a global right and does not depend on any module checkbox.
                if (chkRecalculateCost.IsChecked == true)
                {
                    intRecalculateCost = 1;
                }
                // This flag is saved as edit_other_voucher and is read regardless of which modules
                // are enabled.
                if (chkEditVoucherCreatedByOthers.IsChecked == true)
                {
                    intEditOtherVoucher = 1;
                }
                // For example, with edit prices ticked and below-min ticked, edit_sales_prices=1
                // and allow_below_limit_price_sales=1. With edit prices unticked, both are 0
                // whatever the below-min box shows, because that box is only checked inside this
                // branch.
                if (chkEditSalesPrices.IsChecked == true)
                {
                    intSetSalesPrices = 1;
                    if (chkAllowBelowMinPrice.IsChecked == true)
                    {
                        intAllowBelowLimitPriceSales = 1;
                    }
                }
                else
                {
                    // This keeps the flag at 0 for an unticked box, the same value it was declared
                    // with.
                    intSetSalesPrices = 0;
                }

                // The view-min-price flag is read outside every module gate, so it is saved even
                // when the sales module is off.
                if (chkViewMinPrice.IsChecked == true)
                {
                    intViewMinPrice = 1;
                }
                else
                {
                    intViewMinPrice = 0;
                }


                // This is a module gate. For example, with chkSalesM unticked and chkViewSq
                // ticked, none of the nested tests run, intSalesM stays 0 and sq_view is saved as
                // 0. Sub-permission checkboxes under an unticked master are always saved as 0.
                if (chkSalesM.IsChecked == true)
                {
                    intSalesM = 1;

                    // Customer rights are collected here in the sales block, so a role without the
                    // sales module cannot keep customer rights.
                    if (chkViewCustomer.IsChecked == true)
                    {
                        intViewCustomer = 1;
                    }
                    if (chkAddCustomer.IsChecked == true)
                    {
                        intAddCustomer = 1;
                    }
                    if (chkEditCustomer.IsChecked == true)
                    {
                        intEditCustomer = 1;
                    }
                    if (chkDeleteCustomer.IsChecked == true)
                    {
                        intDeleteCustomer = 1;
                    }
                    if (chkImportCustomer.IsChecked == true)
                    {
                        intImportCustomer = 1;
                    }
                    if (chkExportCustomer.IsChecked == true)
                    {
                        intExportCustomer = 1;
                    }

                    // Each Sq checkbox is tested on its own. Add, edit, delete and print do not
                    // require view here, so any combination is stored exactly as ticked.
                    if (chkViewSq.IsChecked == true)
                    {
                        intViewSq = 1;
                    }
                    if(chkAddSq.IsChecked == true)
                    {
                        intAddSq = 1;
                    }
                    if(chkEditSq.IsChecked == true)
                    {
                        intEditSq = 1;
                    }
                    if(chkDeleteSq.IsChecked == true)
                    {
                        intDeleteSq = 1;
                    }
                    if(chkPrintSq.IsChecked == true)
                    {
                        intPrintSq = 1;
                    }
                    // This is nested: if the summary-view box is unticked, sq_list_export is saved
                    // as 0 even when the export box is ticked.
                    if(chkViewSqListSummary.IsChecked == true)
                    {
                        intViewSqListSummary = 1;

                        if(chkExportSqList.IsChecked == true)
                        {
                            intExportSqList = 1;
                        }
                    }

                    // The checkbox names use SalesOrder while the locals and columns use So. The
                    // values still land in so_view, so_add and the rest.
                    if (chkViewSalesOrder.IsChecked == true)
                    {
                        intViewSo = 1;
                    }
                    if(chkAddSalesOrder.IsChecked == true)
                    {
                        intAddSo = 1;
                    }
                    if(chkEditSalesOrder.IsChecked == true)
                    {
                        intEditSo = 1;
                    }
                    if(chkDeleteSalesOrder.IsChecked == true)
                    {
                        intDeleteSo = 1;
                    }
                    if(chkPrintSalesOrder.IsChecked == true)
                    {
                        intPrintSo = 1;
                    }
                    // The So list export follows the same rule as Sq: it is inspected only when
                    // the So summary view is ticked.
                    if(chkViewSoListSummary.IsChecked == true)
                    {
                        intViewSoListSummary = 1;

                        if (chkExportSoList.IsChecked == true)
                        {
                            intExportSoList = 1;
                        }
                    }

                    // Unlike the list summaries, the follow-up export is not nested. It can be
                    // saved as 1 while so_follow_up_view is 0.
                    if (chkViewSalesOrderFollowUp.IsChecked == true)
                    {
                        intViewSoFollowUp = 1;
                    }
                    if(chkExportSalesOrderFollowUp.IsChecked == true)
                    {
                        intExportSoFollowUp = 1;
                    }

                    // The SalesBill checkboxes feed the Sb flags and sb_ columns.
                    if (chkViewSalesBill.IsChecked == true)
                    {
                        intViewSb = 1;
                    }
                    if(chkAddSalesBill.IsChecked == true)
                    {
                        intAddSb = 1;
                    }
                    if(chkEditSalesBill.IsChecked == true)
                    {
                        intEditSb = 1;
                    }
                    if(chkDeleteSalesBill.IsChecked == true)
                    {
                        intDeleteSb = 1;
                    }
                    if(chkPrintSalesBill.IsChecked == true)
                    {
                        intPrintSb = 1;
                    }
                    // The Sb list export is stored only together with the Sb summary view, as with
                    // Sq and So.
                    if(chkViewSbListSummary.IsChecked == true)
                    {
                        intViewSbListSummary = 1;

                        if (chkExportSbList.IsChecked == true)
                        {
                            intExportSbList = 1;
                        }
                    }

                    // The sales details and the two statistics pairs below test view and export
                    // independently.
                    if (chkViewSalesDetails.IsChecked == true)
                    {
                        intViewSalesDetails = 1;
                    }
                    if(chkExportSalesDetails.IsChecked == true)
                    {
                        intExportSalesDetails = 1;
                    }

                    // The SSByGoods checkboxes feed sales_statistics_by_goods_view and
                    // sales_statistics_by_goods_export.
                    if (chkViewSSByGoods.IsChecked == true)
                    {
                        intViewSSByGoods = 1;
                    }
                    if(chkExportSSByGoods.IsChecked == true)
                    {
                        intExportSSByGoods = 1;
                    }

                    // Sales performance export can be granted without view, because each box is
                    // tested on its own.
                    if (chkViewSalesPerformance.IsChecked == true)
                    {
                        intViewSalesPerformance = 1;
                    }
                    if(chkExportSalesPerformance.IsChecked == true)
                    {
                        intExportSalesPerformance = 1;
                    }

                    // The picking view and print are independent. Both are discarded if chkSalesM
                    // is unticked.
                    if (chkViewPicking.IsChecked == true)
                    {
                        intViewPicking = 1;
                    }
                    if (chkPrintPicking.IsChecked == true)
                    {
                        intPrintPicking = 1;
                    }

                    // This is the last check in the sales block. Like everything above it in the
                    // block, it is skipped when the sales master is off.
                    if (chkReceiveMoneyInBatch.IsChecked == true)
                    {
                        intReceiveMoneyInBatch = 1;
                    }
                }


                // Purchase module gate. With chkPurchaseM unticked, the supplier, Po, Pi and
                // purchase detail flags all stay 0 and enabled_purchase_m is 0.
                if (chkPurchaseM.IsChecked == true)
                {
                    intPurchaseM = 1;

                    // Supplier rights are tied to the purchase module in the same way that
                    // customer rights are tied to sales.
                    if (chkViewSupplier.IsChecked == true)
                    {
                        intViewSupplier = 1;
                    }
                    if (chkAddSupplier.IsChecked == true)
                    {
                        intAddSupplier = 1;
                    }
                    if (chkEditSupplier.IsChecked == true)
                    {
                        intEditSupplier = 1;
                    }
                    if (chkDeleteSupplier.IsChecked == true)
                    {
                        intDeleteSupplier = 1;
                    }
                    if (chkImportSupplier.IsChecked == true)
                    {
                        intImportSupplier = 1;
                    }
                    if (chkExportSupplier.IsChecked == true)
                    {
                        intExportSupplier = 1;
                    }

                    // The Po checkboxes map one to one onto po_view through po_print. There is no
                    // summary or export pair for Po.
                    if (chkViewPO.IsChecked == true)
                    {
                        intViewPo = 1;
                    }
                    if(chkAddPO.IsChecked == true)
                    {
                        intAddPo = 1;
                    }
                    if(chkEditPO.IsChecked == true)
                    {
                        intEditPo = 1;
                    }
                    if(chkDeletePO.IsChecked == true)
                    {
                        intDeletePo = 1;
                    }
                    if(chkPrintPO.IsChecked == true)
                    {
                        intPrintPo = 1;
                    }

                    // The view flag here becomes purchase_adviser_view in the SQL.
                    if (chkViewCreatePOFromSO.IsChecked == true)
                    {
                        intViewCreatePOFromSO = 1;
                    }
                    // chkAddPOFromSO sets intCreatePOFromSO, which is stored as
                    // purchase_adviser_edit.
                    if(chkAddPOFromSO.IsChecked == true)
                    {
                        intCreatePOFromSO = 1;
                    }

                    // The Pi group has five flags (view/add/edit/delete/print) mapped to the pi_
                    // columns.
                    if (chkViewPI.IsChecked == true)
                    {
                        intViewPi = 1;
                    }
                    if(chkAddPI.IsChecked == true)
                    {
                        intAddPi = 1;
                    }
                    if(chkEditPI.IsChecked == true)
                    {
                        intEditPi = 1;
                    }
                    if(chkDeletePI.IsChecked == true)
                    {
                        intDeletePi = 1;
                    }
                    if(chkPrintPI.IsChecked == true)
                    {
                        intPrintPi = 1;
                    }

                    // The purchase details pair is read here under the purchase gate, even though
                    // its columns follow enabled_inventory_m in the INSERT.
                    if (chkViewPurchaseDetails.IsChecked == true)
                    {
                        intViewPurchaseDetails = 1;
                    }
                    if(chkExportPurchaseDetails.IsChecked == true)
                    {
                        intExportPurchaseDetails = 1;
                    }

                }

                // Inventory module gate, read from chkInventory. It controls goods, barcodes,
                // goods categories, transfers, stock counts, internal stock movements and the
                // inventory reports.
                if (chkInventory.IsChecked == true)
                {
                    intInventoryM = 1;

                    // Goods rights depend on the inventory module, not on settings.
                    if (chkViewGoods.IsChecked == true)
                    {
                        intViewGoods = 1;
                    }
                    if (chkAddGoods.IsChecked == true)
                    {
                        intAddGoods = 1;
                    }
                    if (chkEditGoods.IsChecked == true)
                    {
                        intEditGoods = 1;
                    }
                    if (chkDeleteGoods.IsChecked == true)
                    {
                        intDeleteGoods = 1;
                    }
                    if (chkImportGoods.IsChecked == true)
                    {
                        intImportGoods = 1;
                    }
                    // chkEditGoodsInBatch drives the goods_modify_in_batch_when_import column.
                    if (chkEditGoodsInBatch.IsChecked == true)
                    {
                        intGoodsModifyInBatch = 1;
                    }
                    if (chkExportGoods.IsChecked == true)
                    {
                        intExportGoods = 1;
                    }
                    // Both barcode checkboxes are tested independently here and stored next to the
                    // goods columns.
                    if (chkAutoGenBarcode_Add.IsChecked == true)
                    {
                        intAutoGenBarcode = 1;
                    }
                    if (chkPrintBarcode.IsChecked == true)
                    {
                        intPrintBarcode = 1;
                    }

                    // The goods category flags are under the inventory gate, while unit and spec
                    // are under settings.
                    if (chkViewGoodsCategory.IsChecked == true)
                    {
                        intViewGoodsCategory = 1;
                    }
                    if (chkAddGoodsCategory.IsChecked == true)
                    {
                        intAddGoodsCategory = 1;
                    }
                    if (chkEditGoodsCategory.IsChecked == true)
                    {
                        intEditGoodsCategory = 1;
                    }
                    if (chkDeleteGoodsCategory.IsChecked == true)
                    {
                        intDeleteGoodsCategory = 1;
                    }

                    // The InventoryTrans checkboxes fill the stock_transfer_ columns.
                    if (chkViewInventoryTrans.IsChecked == true)
                    {
                        intViewTrans = 1;
                    }
                    if(chkAddInventoryTrans.IsChecked == true)
                    {
                        intAddTrans = 1;
                    }
                    if (chkEditInventoryTrans.IsChecked == true)
                    {
                        intEditTrans = 1;
                    }
                    if(chkDeleteInventoryTrans.IsChecked == true)
                    {
                        intDeleteTrans = 1;
                    }
                    if(chkPrintInventoryTrans.IsChecked == true)
                    {
                        intPrintTrans = 1;
                    }

                    // The stock count group has six independent flags, the most of any inventory
                    // document.
                    if (chkViewStockCount.IsChecked == true)
                    {
                        intViewStockCount = 1;
                    }
                    if(chkAddStockCount.IsChecked == true)
                    {
                        intAddStockCount = 1;
                    }
                    if(chkEditStockCount.IsChecked == true)
                    {
                        intEditStockCount = 1;
                    }
                    if(chkDeleteStockCount.IsChecked == true)
                    {
                        intDeleteStockCount = 1;
                    }
                    // The checkbox name is used here exactly as declared. It sets the
                    // stock_count_import column.
                    if(chkImprotStockCount.IsChecked == true)
                    {
                        intImportStockCount = 1;
                    }
                    if(chkExportStockCount.IsChecked == true)
                    {
                        intExportStockCount = 1;
                    }

                    // Internal stock-in uses five flags stored in internal_stockin_ columns.
                    if (chkViewInternalStockIn.IsChecked == true)
                    {
                        intViewInternalStockIn = 1;
                    }
                    if(chkAddInternalStockIn.IsChecked == true)
                    {
                        intAddInternalStockIn = 1;
                    }
                    if(chkEditInternalStockIn.IsChecked == true)
                    {
                        intEditInternalStockIn = 1;
                    }
                    if(chkDeleteInternalStockIn.IsChecked == true)
                    {
                        intDeleteInternalStockIn = 1;
                    }
                    if(chkPrintInternalStockIn.IsChecked == true)
                    {
                        intPrintInternalStockIn = 1;
                    }

                    // Internal stock-out mirrors stock-in and is stored in internal_stockout_
                    // columns.
                    if (chkViewInternalStockOut.IsChecked == true)
                    {
                        intViewInternalStockOut = 1;
                    }
                    if(chkAddInternalStockOut.IsChecked == true)
                    {
                        intAddInternalStockOut = 1;
                    }
                    if(chkEditInternalStockOut.IsChecked == true)
                    {
                        intEditInternalStockOut = 1;
                    }
                    if(chkDeleteInternalStockOut.IsChecked == true)
                    {
                        intDeleteInternalStockOut = 1;
                    }
                    if(chkPrintInternalStockOut.IsChecked == true)
                    {
                        intPrintInternalStockOut = 1;
                    }

                    // These flags end up in the internal_stock_in_out_details_ columns.
                    if (chkViewStockInOutDetails.IsChecked == true)
                    {
                        intViewStockInOutDetails = 1;
                    }
                    if(chkExportStockInOutDetails.IsChecked == true)
                    {
                        intExportStockInOutDetails = 1;
                    }

                    // The inventory report checkboxes are saved to the stock_statistics_ columns.
                    if (chkViewInventoryReport.IsChecked == true)
                    {
                        intViewInventoryReport = 1;
                    }
                    if(chkExportInventoryReport.IsChecked == true)
                    {
                        intExportInventoryReport = 1;
                    }

                    // The summary report view and export are independent flags.
                    if (chkViewStockInOutSummaryReport.IsChecked == true)
                    {
                        intViewStockInOutSummaryReport = 1;
                    }
                    if(chkExportStockInOutSummaryReport.IsChecked == true)
                    {
                        intExportStockInOutSummaryReport = 1;
                    }

                    // This is the last pair in the inventory block and is discarded when
                    // chkInventory is off.
                    if (chkViewBatchNoList.IsChecked == true)
                    {
                        intViewBatchNoList = 1;
                    }
                    if(chkExportBatchNoList.IsChecked == true)
                    {
                        intExportBatchNoList = 1;
                    }
                }

                // Fund module gate. Receipts, payments, statements, dues, income, expense and
                // running account are read only when chkFundM is ticked.
                if (chkFundM.IsChecked == true)
                {
                    intFundM = 1;

                    // The receipt flags map one to one onto receipt_view through receipt_print.
                    if (chkViewReceipt.IsChecked == true)
                    {
                        intViewReceipt = 1;
                    }
                    if (chkAddReceipt.IsChecked == true)
                    {
                        intAddReceipt = 1;
                    }
                    if (chkEditReceipt.IsChecked == true)
                    {
                        intEditReceipt = 1;
                    }
                    if (chkDeleteReceipt.IsChecked == true)
                    {
                        intDeleteReceipt = 1;
                    }
                    if (chkPrintReceipt.IsChecked == true)
                    {
                        intPrintReceipt = 1;
                    }

                    // The PaymentBill checkboxes fill the payment_ columns, not the payment_terms_
                    // columns.
                    if (chkViewPaymentBill.IsChecked == true)
                    {
                        intViewPayment = 1;
                    }
                    if (chkAddPaymentBill.IsChecked == true)
                    {
                        intAddPayment = 1;
                    }
                    if (chkEditPaymentBill.IsChecked == true)
                    {
                        intEditPayment = 1;
                    }
                    if (chkDeletePaymentBill.IsChecked == true)
                    {
                        intDeletePayment = 1;
                    }
                    if (chkPrintPaymentBill.IsChecked == true)
                    {
                        intPrintPayment = 1;
                    }

                    // Customer statement and due rights sit in the fund block, separate from
                    // customer maintenance in the sales block.
                    if (chkViewCustomerStatement.IsChecked == true)
                    {
                        intViewCustomerStatement = 1;
                    }
                    if(chkExportCustomerStatement.IsChecked == true)
                    {
                        intExportCustomerStatement = 1;
                    }

                    // The customer due view and export are independent.
                    if (chkViewCustomerDue.IsChecked == true)
                    {
                        intViewCustomerDue = 1;
                    }
                    if(chkExportCustomerDue.IsChecked == true)
                    {
                        intExportCustomerDue = 1;
                    }

                    // The supplier statement pair follows the customer statement pair in both
                    // statements.
                    if (chkViewSupplierStatement.IsChecked == true)
                    {
                        intViewSupplierStatement = 1;
                    }
                    if(chkExportSupplierStatement.IsChecked == true)
                    {
                        intExportSupplierStatement = 1;
                    }

                    // The supplier due pair is read here and written after the customer due pair.
                    if (chkViewSupplierDue.IsChecked == true)
                    {
                        intViewSupplierDue = 1;
                    }
                    if(chkExportSupplierDue.IsChecked == true)
                    {
                        intExportSupplierDue = 1;
                    }

                    // The income flags are under the fund gate, while their categories are under
                    // the settings gate.
                    if (chkViewIncome.IsChecked == true)
                    {
                        intViewIncome = 1;
                    }
                    if(chkAddIncome.IsChecked == true)
                    {
                        intAddIncome = 1;
                    }
                    if (chkEditIncome.IsChecked == true)
                    {
                        intEditIncome = 1;
                    }
                    if(chkDeleteIncome.IsChecked == true)
                    {
                        intDeleteIncome = 1;
                    }

                    // The expense flags follow the same split: records here, categories under
                    // settings.
                    if (chkViewExpense.IsChecked == true)
                    {
                        intViewExpense = 1;
                    }
                    if(chkAddExpense.IsChecked == true)
                    {
                        intAddExpense = 1;
                    }
                    if (chkEditExpense.IsChecked == true)
                    {
                        intEditExpense = 1;
                    }
                    if(chkDeleteExpense.IsChecked == true)
                    {
                        intDeleteExpense = 1;
                    }

                    // This is the last check in the fund block. running_account_view and
                    // running_account_export are set only while chkFundM is ticked.
                    if (chkViewRunningAccount.IsChecked == true)
                    {
                        intViewRunningAccount = 1;
                    }
                    if(chkExportRunningAccount.IsChecked == true)
                    {
                        intExportRunningAccount = 1;
                    }
                }


                // Settings module gate. Everything from company info down to expense categories is
                // read only when chkSettings is ticked, including the EP, warehouse, currency,
                // unit and spec flags.
                if (chkSettings.IsChecked == true)
                {
                    intSettingsM = 1;

                    // The company info view and edit are independent. Edit can be saved without
                    // view.
                    if (chkViewCompanyInfo.IsChecked == true) 
                    {
                        intViewCompanyInfo = 1;
                    }
                    if (chkEditCompanyInfo.IsChecked == true)
                    {
                        intEditCompanyInfo = 1;
                    }


                    // System parameter rights are saved as sys_para_view and sys_para_edit.
                    if (chkViewSysPara.IsChecked == true)
                    {
                        intViewSysPara = 1;
                    }
                    if (chkEditSysPara.IsChecked == true)
                    {
                        intEditSysPara = 1;
                    }


                    // The StartLetters flags go to voucher_start_letters_view and
                    // voucher_start_letters_edit.
                    if (chkViewStartLetters.IsChecked == true)
                    {
                        intViewStartLetters = 1;
                    }
                    if (chkEditStartLetters.IsChecked == true)
                    {
                        intEditStartLetters = 1;
                    }


                    // User administration rights form a full view/add/edit/delete group under
                    // settings.
                    if (chkViewUser.IsChecked == true)
                    {
                        intViewUser = 1;
                    }
                    if (chkAddUser.IsChecked == true)
                    {
                        intAddUser = 1;
                    }
                    if (chkEditUser.IsChecked == true)
                    {
                        intEditUser = 1;
                    }
                    if (chkDeleteUser.IsChecked == true)
                    {
                        intDeleteUser = 1;
                    }

                    // The print template edit right is a single flag with no view counterpart.
                    if (chkEditPrintTemplateSettings.IsChecked == true)
                    {
                        intEditPrintTemplate = 1;
                    }

                    // The EP checkboxes are read here under settings, although their columns sit
                    // right after enabled_sales_m in the SQL.
                    if (chkViewEP.IsChecked == true)
                    {
                        intViewEP = 1;
                    }
                    if (chkEditEP.IsChecked == true)
                    {
                        intEditEP = 1;
                    }
                    if (chkDeleteEP.IsChecked == true)
                    {
                        intDeleteEP = 1;
                    }


                    // The warehouse, currency, unit and spec groups below each have four flags:
                    // view, add, edit and delete.
                    if (chkViewWarehouse.IsChecked == true)
                    {
                        intViewWarehouse = 1;
                    }
                    if (chkAddWarehouse.IsChecked == true)
                    {
                        intAddWarehouse = 1;
                    }
                    if (chkEditWarehouse.IsChecked == true)
                    {
                        intEditWarehouse = 1;
                    }
                    if (chkDeleteWarehouse.IsChecked == true)
                    {
                        intDeleteWarehouse = 1;
                    }

                    if (chkViewCurrency.IsChecked == true)
                    {
                        intViewCurrency = 1;
                    }
                    if (chkAddCurrency.IsChecked == true)
                    {
                        intAddCurrency = 1;
                    }
                    if (chkEditCurrency.IsChecked == true)
                    {
                        intEditCurrency = 1;
                    }
                    if (chkDeleteCurrency.IsChecked == true)
                    {
                        intDeleteCurrency = 1;
                    }

                    if (chkViewUnit.IsChecked == true)
                    {
                        intViewUnit = 1;
                    }
                    if (chkAddUnit.IsChecked == true)
                    {
                        intAddUnit = 1;
                    }
                    if (chkEditUnit.IsChecked == true)
                    {
                        intEditUnit = 1;
                    }
                    if (chkDeleteUnit.IsChecked == true)
                    {
                        intDeleteUnit = 1;
                    }

                    if (chkViewSpec.IsChecked == true)
                    {
                        intViewSpec = 1;
                    }
                    if (chkAddSpec.IsChecked == true)
                    {
                        intAddSpec = 1;
                    }
                    if (chkEditSpec.IsChecked == true)
                    {
                        intEditSpec = 1;
                    }
                    if (chkDeleteSpec.IsChecked == true)
                    {
                        intDeleteSpec = 1;
                    }


                    // The delivery methods and delivery status groups are read under settings and
                    // written near the end of both statements.
                    if (chkViewDeliveryMethods.IsChecked == true)
                    {
                        intViewDeliveryMethods = 1;
                    }
                    if (chkAddDeliveryMethods.IsChecked == true)
                    {
                        intAddDeliveryMethods = 1;
                    }
                    if (chkEditDeliveryMethods.IsChecked == true)
                    {
                        intEditDeliveryMethods = 1;
                    }
                    if (chkDeleteDeliveryMethods.IsChecked == true)
                    {
                        intDeleteDeliveryMethods = 1;
                    }

                    if (chkViewDeliveryStatus.IsChecked == true)
                    {
                        intViewDeliveryStatus = 1;
                    }
                    if (chkAddDeliveryStatus.IsChecked == true)
                    {
                        intAddDeliveryStatus = 1;
                    }
                    if (chkEditDeliveryStatus.IsChecked == true)
                    {
                        intEditDeliveryStatus = 1;
                    }
                    if (chkDeleteDeliveryStatus.IsChecked == true)
                    {
                        intDeleteDeliveryStatus = 1;
                    }

                    // The employee and dept groups each have four flags. The dept columns are the
                    // last block before view_min_price in the INSERT.
                    if (chkViewEmployee.IsChecked == true)
                    {
                        intViewEmployee = 1;
                    }
                    if (chkAddEmployee.IsChecked == true)
                    {
                        intAddEmployee = 1;
                    }
                    if (chkEditEmployee.IsChecked == true)
                    {
                        intEditEmployee = 1;
                    }
                    if (chkDeleteEmployee.IsChecked == true)
                    {
                        intDeleteEmployee = 1;
                    }

                    if (chkViewDept.IsChecked == true)
                    {
                        intViewDept = 1;
                    }
                    if (chkAddDept.IsChecked == true)
                    {
                        intAddDept = 1;
                    }
                    if (chkEditDept.IsChecked == true)
                    {
                        intEditDept = 1;
                    }
                    if (chkDeleteDept.IsChecked == true)
                    {
                        intDeleteDept = 1;
                    }

                    // The SA checkboxes fill the sa_ columns, in the same shape as the other
                    // settings lists.
                    if (chkViewSA.IsChecked == true)
                    {
                        intViewSA = 1;
                    }
                    if (chkAddSA.IsChecked == true)
                    {
                        intAddSA = 1;
                    }
                    if (chkEditSA.IsChecked == true)
                    {
                        intEditSA = 1;
                    }
                    if (chkDeleteSA.IsChecked == true)
                    {
                        intDeleteSA = 1;
                    }


                    // The payment terms flags are kept apart from the payment flags in the fund
                    // block.
                    if (chkViewPaymentTerms.IsChecked == true)
                    {
                        intViewPaymentTerms = 1;
                    }
                    if (chkAddPaymentTerms.IsChecked == true)
                    {
                        intAddPaymentTerms = 1;
                    }
                    if (chkEditPaymentTerms.IsChecked == true)
                    {
                        intEditPaymentTerms = 1;
                    }
                    if (chkDeletePaymentTerms.IsChecked == true)
                    {
                        intDeletePaymentTerms = 1;
                    }

                    // The income category flags are stored independently of the income records
                    // flags.
                    if (chkViewIncomeCategory.IsChecked == true)
                    {
                        intViewIncomeCategory = 1;
                    }
                    if (chkAddIncomeCategory.IsChecked == true)
                    {
                        intAddIncomeCategory = 1;
                    }
                    if (chkEditIncomeCategory.IsChecked == true)
                    {
                        intEditIncomeCategory = 1;
                    }
                    if (chkDeleteIncomeCategory.IsChecked == true)
                    {
                        intDeleteIncomeCategory = 1;
                    }

                    // The expense categories are the last group read under the settings gate.
                    if (chkViewExpenseCategory.IsChecked == true)
                    {
                        intViewExpenseCategory = 1;
                    }
                    if (chkAddExpenseCategory.IsChecked == true)
                    {
                        intAddExpenseCategory = 1;
                    }
                    if (chkEditExpenseCategory.IsChecked == true)
                    {
                        intEditExpenseCategory = 1;
                    }
                    if (chkDeleteExpenseCategory.IsChecked == true)
                    {
                        intDeleteExpenseCategory = 1;
                    }
                }




                // The SQL text is assembled from the flags collected above. Only the name,
                // description, owner and role id reach the database through parameters.
                string strSql = "";

                // When mintOpType is 1 a new role row is inserted. Any other value updates the
                // existing row matched by role_id and owner_id.
                if (mintOpType == 1)
                {
                    // The column list and the VALUES list are two parallel sequences, and each
                    // value must sit at the same position as its column. Every permission is
                    // spliced in as a literal 0 or 1 from int.ToString(). Adding a permission
                    // means adding a column here, a value at the matching position below, and a
                    // SET clause in the UPDATE branch.
                    strSql = "INSERT INTO role (owner_id,"
                           + "role_name,"
                           + "description,"
                           + "view_cost, "
                           + "view_profit, "
                           + "edit_other_voucher, "

                           + "enabled_sales_m,"
                           + "ep_view, "
                           + "ep_edit, "
                           + "ep_delete,"

                           + "sq_view, "
                           + "sq_add, "
                           + "sq_edit, "
                           + "sq_delete, "
                           + "sq_print, "
                           + "sq_summary_view, "
                           + "sq_list_export,"

                           + "so_view, "
                           + "so_add, "
                           + "so_edit, "
                           + "so_delete, "
                           + "so_print, "
                           + "so_summary_view, "
                           + "so_list_export,"

                           + "sb_view, "
                           + "sb_add, "
                           + "sb_edit, "
                           + "sb_delete, "
                           + "sb_print, "
                           + "sb_summary_view, "
                           + "sb_list_export,"

                           + "allow_below_limit_price_sales, "
                           + "edit_sales_prices, "
                           + "picking_view, "
                           + "picking_print, "
                           + "receive_money_in_batch,"

                           + "sales_statistics_by_goods_view, "
                           + "sales_statistics_by_goods_export, "
                           + "sales_performance_view, "
                           + "sales_performance_export,"




                           + "enabled_purchase_m,"

                           + "po_view, "
                           + "po_add, "
                           + "po_edit, "
                           + "po_delete, "
                           + "po_print,"

                           + "purchase_adviser_view, "
                           + "purchase_adviser_edit,"

                           + "pi_view, "
                           + "pi_add, "
                           + "pi_edit, "
                           + "pi_delete, "
                           + "pi_print, "

                           + "enabled_inventory_m,"

                           + "purchase_details_view, "
                           + "purchase_details_export,"

                           + "stock_transfer_view, "
                           + "stock_transfer_add, "
                           + "stock_transfer_edit, "
                           + "stock_transfer_delete, "
                           + "stock_transfer_print,"


                           + "internal_stockin_view, "
                           + "internal_stockin_add, "
                           + "internal_stockin_edit, "
                           + "internal_stockin_delete, "
                           + "internal_stockin_print,"

                           + "internal_stockout_view, "
                           + "internal_stockout_add, "
                           + "internal_stockout_edit, "
                           + "internal_stockout_delete, "
                           + "internal_stockout_print,"


                           + "stock_count_view, "
                           + "stock_count_add, "
                           + "stock_count_edit, "
                           + "stock_count_delete, "
                           + "stock_count_import, "
                           + "stock_count_export,"

                           + "stock_statistics_view, "
                           + "stock_statistics_export,"

                           + "stock_in_out_summary_report_view, "
                           + "stock_in_out_summary_report_export,"

                           + "batch_no_list_view, "
                           + "batch_no_list_export,"

                           + "enabled_fund_m,"

                           + "receipt_view, "
                           + "receipt_add, "
                           + "receipt_edit, "
                           + "receipt_delete, "
                           + "receipt_print,"

                           + "payment_view, "
                           + "payment_add, "
                           + "payment_edit, "
                           + "payment_delete, "
                           + "payment_print,"

                           + "customer_statement_view, "
                           + "customer_statement_export, "
                           + "supplier_statement_view, "
                           + "supplier_statement_export,"

                           + "customer_due_view, "
                           + "customer_due_export, "
                           + "supplier_due_view, "
                           + "supplier_due_export,"

                           + "running_account_view, "
                           + "running_account_export,"

                           + "warehouse_view, "
                           + "warehouse_add, "
                           + "warehouse_edit, "
                           + "warehouse_delete,"

                           + "currency_view, "
                           + "currency_add, "
                           + "currency_edit, "
                           + "currency_delete,"

                           + "goods_view, "
                           + "goods_add, "
                           + "goods_edit, "
                           + "goods_delete, "
                           + "goods_import, "
                           + "goods_modify_in_batch_when_import, "
                           + "goods_export, "
                           + "barcode_auto_gen, "
                           + "barcode_print,"

                           + "goods_category_view, "
                           + "goods_category_add, "
                           + "goods_category_edit, "
                           + "goods_category_delete,"

                           + "unit_view, "
                           + "unit_add, "
                           + "unit_edit, "
                           + "unit_delete,"

                           + "spec_view, "
                           + "spec_add, "
                           + "spec_edit, "
                           + "spec_delete,"

                           + "customer_view, "
                           + "customer_add, "
                           + "customer_edit, "
                           + "customer_delete, customer_import, customer_export,"

                           + "supplier_view, "
                           + "supplier_add, "
                           + "supplier_edit, "
                           + "supplier_delete, supplier_import, supplier_export,"

                           + "employee_view, "
                           + "employee_add, "
                           + "employee_edit, "
                           + "employee_delete,"

                           + "sa_view, "
                           + "sa_add, "
                           + "sa_edit, "
                           + "sa_delete,"

                           + "payment_terms_view, "
                           + "payment_terms_add, "
                           + "payment_terms_edit, "
                           + "payment_terms_delete,"

                           + "income_category_view, "
                           + "income_category_add, "
                           + "income_category_edit, "
                           + "income_category_delete,"

                           + "expense_category_view,"
                           + "expense_category_add,"
                           + "expense_category_edit,"
                           + "expense_category_delete,"

                           + "income_view, "
                           + "income_add, "
                           + "income_edit, "
                           + "income_delete,"

                           + "expense_view, "
                           + "expense_add, "
                           + "expense_edit, "
                           + "expense_delete,"

                           + "enabled_settings_m,"

                           + "sys_para_view, "
                           + "sys_para_edit,"

                           + "company_info_view, "
                           + "company_info_edit,"

                           + "voucher_start_letters_view, "
                           + "voucher_start_letters_edit,"

                           + "user_view, "
                           + "user_add, "
                           + "user_edit, "
                           + "user_delete,"


                           + "sales_details_view, "
                           + "sales_details_export,"

                           + "can_recalculate_cost,"

                           + "delivery_methods_view, "
                           + "delivery_methods_add, "
                           + "delivery_methods_edit, "
                           + "delivery_methods_delete,"

                           + "delivery_status_view, "
                           + "delivery_status_add, "
                           + "delivery_status_edit, "
                           + "delivery_status_delete,"

                           + "so_follow_up_view, "
                           + "so_follow_up_export, "

                           + "print_template_edit,"

                           + "internal_stock_in_out_details_view,"
                           + "internal_stock_in_out_details_export,"

                           + "dept_view,"
                           + "dept_add,"
                           + "dept_edit,"
                           + "dept_delete,"

                           + "view_min_price)"

                           + " VALUES ("
                           + "@owner_id,"
                           + "@role_name"

                           + ",@description"

                           + "," + intViewCost.ToString()
                           + ", " + intViewProfit.ToString()
                           + ", " + intEditOtherVoucher.ToString()

                           + ", " + intSalesM.ToString()
                           + "," + intViewEP.ToString()
                           + ", " + intEditEP.ToString()
                           + ", " + intDeleteEP.ToString()
                           + "," + intViewSq.ToString()
                           + ", " + intAddSq.ToString()
                           + ", " + intEditSq.ToString()
                           + ", " + intDeleteSq.ToString()
                           + ", " + intPrintSq.ToString()
                           + ", " + intViewSqListSummary.ToString()
                           + ", " + intExportSqList.ToString()

                           + "," + intViewSo.ToString()
                           + ", " + intAddSo.ToString()
                           + ", " + intEditSo.ToString()
                           + ", " + intDeleteSo.ToString()
                           + ", " + intPrintSo.ToString()
                           + ", " + intViewSoListSummary.ToString()
                           + ", " + intExportSoList.ToString()

                           + "," + intViewSb.ToString()
                           + ", " + intAddSb.ToString()
                           + ", " + intEditSb.ToString()
                           + ", " + intDeleteSb.ToString()
                           + ", " + intPrintSb.ToString()
                           + ", " + intViewSbListSummary.ToString()
                           + ", " + intExportSbList.ToString()

                           + "," + intAllowBelowLimitPriceSales.ToString()
                           + ", " + intSetSalesPrices.ToString()
                           + ", " + intViewPicking.ToString()
                           + ", " + intPrintPicking.ToString()
                           + ", " + intReceiveMoneyInBatch.ToString()

                           + "," + intViewSSByGoods.ToString()
                           + ", " + intExportSSByGoods.ToString()
                           + ", " + intViewSalesPerformance.ToString()
                           + ", " + intExportSalesPerformance.ToString()


                           + "," + intPurchaseM.ToString()

                           + "," + intViewPo.ToString()
                           + ", " + intAddPo.ToString()
                           + ", " + intEditPo.ToString()
                           + ", " + intDeletePo.ToString()
                           + ", " + intPrintPo.ToString()

                           + "," + intViewCreatePOFromSO.ToString()
                           + ", " + intCreatePOFromSO.ToString()

                           + "," + intViewPi.ToString()
                           + ", " + intAddPi.ToString()
                           + ", " + intEditPi.ToString()
                           + ", " + intDeletePi.ToString()
                           + ", " + intPrintPi.ToString()

                           + ", " + intInventoryM.ToString()

                           + "," + intViewPurchaseDetails.ToString()
                           + ", " + intExportPurchaseDetails.ToString()

                           + "," + intViewTrans.ToString()
                           + ", " + intAddTrans.ToString()
                           + ", " + intEditTrans.ToString()
                           + ", " + intDeleteTrans.ToString()
                           + ", " + intPrintTrans.ToString()

                           + "," + intViewInternalStockIn.ToString()
                           + ", " + intAddInternalStockIn.ToString()
                           + ", " + intEditInternalStockIn.ToString()
                           + ", " + intDeleteInternalStockIn.ToString()
                           + ", " + intPrintInternalStockIn.ToString()

                           + "," + intViewInternalStockOut.ToString()
                           + ", " + intAddInternalStockOut.ToString()
                           + ", " + intEditInternalStockOut.ToString()
                           + ", " + intDeleteInternalStockOut.ToString()
                           + ", " + intPrintInternalStockOut.ToString()

                           + "," + intViewStockCount.ToString()
                           + ", " + intAddStockCount.ToString()
                           + ", " + intEditStockCount.ToString()
                           + ", " + intDeleteStockCount.ToString()
                           + ", " + intImportStockCount.ToString()
                           + ", " + intExportStockCount.ToString()

                           + "," + intViewInventoryReport.ToString()
                           + ", " + intExportInventoryReport.ToString()

                           + "," + intViewStockInOutSummaryReport.ToString()
                           + ", " + intExportStockInOutSummaryReport.ToString()

                           + "," + intViewBatchNoList.ToString()
                           + ", " + intExportBatchNoList.ToString()

                           + "," + intFundM.ToString()

                           + "," + intViewReceipt.ToString()
                           + ", " + intAddReceipt.ToString()
                           + ", " + intEditReceipt.ToString()
                           + ", " + intDeleteReceipt.ToString()
                           + ", " + intPrintReceipt.ToString()

                           + "," + intViewPayment.ToString()
                           + ", " + intAddPayment.ToString()
                           + ", " + intEditPayment.ToString()
                           + ", " + intDeletePayment.ToString()
                           + ", " + intPrintPayment.ToString()

                           + "," + intViewCustomerStatement.ToString()
                           + ", " + intExportCustomerStatement.ToString()
                           + ", " + intViewSupplierStatement.ToString()
                           + ", " + intExportSupplierStatement.ToString()

                           + "," + intViewCustomerDue.ToString()
                           + ", " + intExportCustomerDue.ToString()
                           + ", " + intViewSupplierDue.ToString()
                           + ", " + intExportSupplierDue.ToString()

                           + "," + intViewRunningAccount.ToString()
                           + ", " + intExportRunningAccount.ToString()

                           + "," + intViewWarehouse.ToString()
                           + ", " + intAddWarehouse.ToString()
                           + ", " + intEditWarehouse.ToString()
                           + ", " + intDeleteWarehouse.ToString()

                           + "," + intViewCurrency.ToString()
                           + ", " + intAddCurrency.ToString()
                           + ", " + intEditCurrency.ToString()
                           + ", " + intDeleteCurrency.ToString()

                           + "," + intViewGoods.ToString()
                           + ", " + intAddGoods.ToString()
                           + ", " + intEditGoods.ToString()
                           + ", " + intDeleteGoods.ToString()
                           + ", " + intImportGoods.ToString()

                           + ", " + intGoodsModifyInBatch.ToString()
                           + ", " + intExportGoods.ToString()

                           + ", " + intAutoGenBarcode.ToString()
                           + ", " + intPrintBarcode.ToString()

                           + "," + intViewGoodsCategory.ToString()
                           + ", " + intAddGoodsCategory.ToString()
                           + ", " + intEditGoodsCategory.ToString()
                           + ", " + intDeleteGoodsCategory.ToString()

                           + "," + intViewUnit.ToString()
                           + ", " + intAddUnit.ToString()
                           + ", " + intEditUnit.ToString()
                           + ", " + intDeleteUnit.ToString()

                           + "," + intViewSpec.ToString()
                           + ", " + intAddSpec.ToString()
                           + ", " + intEditSpec.ToString()
                           + ", " + intDeleteSpec.ToString()

                           + "," + intViewCustomer.ToString()
                           + ", " + intAddCustomer.ToString()
                           + ", " + intEditCustomer.ToString()
                           + ", " + intDeleteCustomer.ToString()
                           + ", " + intImportCustomer.ToString()
                           + ", " + intExportCustomer.ToString()

                           + "," + intViewSupplier.ToString()
                           + ", " + intAddSupplier.ToString()
                           + ", " + intEditSupplier.ToString()
                           + ", " + intDeleteSupplier.ToString()
                           + ", " + intImportSupplier.ToString()
                           + ", " + intExportSupplier.ToString()

                           + "," + intViewEmployee.ToString()
                           + ", " + intAddEmployee.ToString()
                           + ", " + intEditEmployee.ToString()
                           + ", " + intDeleteEmployee.ToString()

                           + "," + intViewSA.ToString()
                           + ", " + intAddSA.ToString()
                           + ", " + intEditSA.ToString()
                           + ", " + intDeleteSA.ToString()

                           + "," + intViewPaymentTerms.ToString()
                           + ", " + intAddPaymentTerms.ToString()
                           + ", " + intEditPaymentTerms.ToString()
                           + ", " + intDeletePaymentTerms.ToString()

                           + "," + intViewIncomeCategory.ToString()
                           + ", " + intAddIncomeCategory.ToString()
                           + ", " + intEditIncomeCategory.ToString()
                           + ", " + intDeleteIncomeCategory.ToString()

                           + "," + intViewExpenseCategory.ToString()
                           + ", " + intAddExpenseCategory.ToString()
                           + ", " + intEditExpenseCategory.ToString()
                           + ", " + intDeleteExpenseCategory.ToString()

                           + "," + intViewIncome.ToString()
                           + ", " + intAddIncome.ToString()
                           + ", " + intEditIncome.ToString()
                           + ", " + intDeleteIncome.ToString()

                           + "," + intViewExpense.ToString()
                           + ", " + intAddExpense.ToString()
                           + ", " + intEditExpense.ToString()
                           + ", " + intDeleteExpense.ToString()

                           + "," + intSettingsM.ToString()

                           + ", " + intViewSysPara.ToString()
                           + ", " + intEditSysPara.ToString()

                           + ", " + intViewCompanyInfo.ToString()
                           + ", " + intEditCompanyInfo.ToString()

                           + ", " + intViewStartLetters.ToString()
                           + ", " + intEditStartLetters.ToString()

                           + "," + intViewUser.ToString()
                           + ", " + intAddUser.ToString()
                           + ", " + intEditUser.ToString()
                           + ", " + intDeleteUser.ToString()

                           + "," + intViewSalesDetails.ToString()
                           + ", " + intExportSalesDetails.ToString()

                           + "," + intRecalculateCost.ToString()

                           + "," + intViewDeliveryMethods.ToString()
                           + ", " + intAddDeliveryMethods.ToString()
                           + ", " + intEditDeliveryMethods.ToString()
                           + ", " + intDeleteDeliveryMethods.ToString()

                           + "," + intViewDeliveryStatus.ToString()
                           + ", " + intAddDeliveryStatus.ToString()
                           + ", " + intEditDeliveryStatus.ToString()
                           + ", " + intDeleteDeliveryStatus.ToString()

                           + "," + intViewSoFollowUp.ToString()
                           + ", " + intExportSoFollowUp.ToString()

                           + ", " + intEditPrintTemplate.ToString()

                           + ", " + intViewStockInOutDetails.ToString()
                           + "," + intExportStockInOutDetails.ToString()

                           + "," + intViewDept.ToString()
                           + "," + intAddDept.ToString()
                           + "," + intEditDept.ToString()
                           + "," + intDeleteDept.ToString()

                           + "," + intViewMinPrice.ToString()
                           + ");";
                }
                else
                {
                    // The UPDATE rewrites every permission column plus role_name and description,
                    // so a save always replaces the whole permission set. owner_id appears only in
                    // the WHERE clause, next to role_id, so a role_id that belongs to another
                    // owner matches no row.
                    strSql = "update role set view_cost=" + intViewCost.ToString() + ","
                           + "role_name=@role_name,"
                           + "description=@description,"
                           + "view_profit=" + intViewProfit.ToString() + ","
                           + "edit_other_voucher=" + intEditOtherVoucher.ToString() + ","

                           + "enabled_sales_m=" + intSalesM.ToString() + ","

                           + "ep_view=" + intViewEP.ToString() + ","
                           + "ep_edit=" + intEditEP.ToString() + ","
                           + "ep_delete=" + intDeleteEP.ToString() + ","

                           + "sq_view=" + intViewSq.ToString() + ","
                           + "sq_add=" + intAddSq.ToString() + ","
                           + "sq_edit=" + intEditSq.ToString() + ","
                           + "sq_delete=" + intDeleteSq.ToString() + ","
                           + "sq_print=" + intPrintSq.ToString() + ","
                           + "sq_summary_view=" + intViewSqListSummary.ToString() + ","
                           + "sq_list_export=" + intExportSqList.ToString() + ","


                           + "so_view=" + intViewSo.ToString() + ","
                           + "so_add=" + intAddSo.ToString() + ","
                           + "so_edit=" + intEditSo.ToString() + ","
                           + "so_delete=" + intDeleteSo.ToString() + ","
                           + "so_print=" + intPrintSo.ToString() + ","
                           + "so_summary_view=" + intViewSoListSummary.ToString() + ","
                           + "so_list_export=" + intExportSoList.ToString() + ","


                           + "sb_view=" + intViewSb.ToString() + ","
                           + "sb_add=" + intAddSb.ToString() + ","
                           + "sb_edit=" + intEditSb.ToString() + ","
                           + "sb_delete=" + intDeleteSb.ToString() + ","
                           + "sb_print=" + intPrintSb.ToString() + ","
                           + "sb_summary_view=" + intViewSbListSummary.ToString() + ","
                           + "sb_list_export=" + intExportSbList.ToString() + ","

                           + "allow_below_limit_price_sales=" + intAllowBelowLimitPriceSales.ToString() + ","
                           + "edit_sales_prices=" + intSetSalesPrices.ToString() + ","

                           + "view_min_price=" + intViewMinPrice.ToString() + ","

                           + "picking_view=" + intViewPicking.ToString() + ","
                           + "picking_print=" + intPrintPicking.ToString() + ","

                           + "receive_money_in_batch=" + intReceiveMoneyInBatch.ToString() + ","

                           + "sales_statistics_by_goods_view=" + intViewSSByGoods.ToString() + ","
                           + "sales_statistics_by_goods_export=" + intExportSSByGoods.ToString() + ","

                           + "sales_performance_view=" + intViewSalesPerformance.ToString() + ","
                           + "sales_performance_export=" + intExportSalesPerformance.ToString() + ","



                           + "enabled_purchase_m=" + intPurchaseM.ToString() + ","

                           + "po_view=" + intViewPo.ToString() + ","
                           + "po_add=" + intAddPo.ToString() + ","
                           + "po_edit=" + intEditPo.ToString() + ","
                           + "po_delete=" + intDeletePo.ToString() + ","
                           + "po_print=" + intPrintPo.ToString() + ","


                           + "purchase_adviser_view=" + intViewCreatePOFromSO.ToString() + ","
                           + "purchase_adviser_edit=" + intCreatePOFromSO.ToString() + ","

                           + "pi_view=" + intViewPi.ToString() + ","
                           + "pi_add=" + intAddPi.ToString() + ","
                           + "pi_edit=" + intEditPi.ToString() + ","
                           + "pi_delete=" + intDeletePi.ToString() + ","
                           + "pi_print=" + intPrintPi.ToString() + ","


                           + "enabled_inventory_m=" + intInventoryM.ToString() + ","

                           + "purchase_details_view=" + intViewPurchaseDetails.ToString() + ","
                           + "purchase_details_export=" + intExportPurchaseDetails.ToString() + ","

                           + "stock_transfer_view=" + intViewTrans.ToString() + ","
                           + "stock_transfer_add=" + intAddTrans.ToString() + ","
                           + "stock_transfer_edit=" + intEditTrans.ToString() + ","
                           + "stock_transfer_delete=" + intDeleteTrans.ToString() + ","
                           + "stock_transfer_print=" + intPrintTrans.ToString() + ","

                           + "internal_stockin_view=" + intViewInternalStockIn.ToString() + ","
                           + "internal_stockin_add=" + intAddInternalStockIn.ToString() + ","
                           + "internal_stockin_edit=" + intEditInternalStockIn.ToString() + ","
                           + "internal_stockin_delete=" + intDeleteInternalStockIn.ToString() + ","
                           + "internal_stockin_print=" + intPrintInternalStockIn.ToString() + ","

                           + "internal_stockout_view=" + intViewInternalStockOut.ToString() + ","
                           + "internal_stockout_add=" + intAddInternalStockOut.ToString() + ","
                           + "internal_stockout_edit=" + intEditInternalStockOut.ToString() + ","
                           + "internal_stockout_delete=" + intDeleteInternalStockOut.ToString() + ","
                           + "internal_stockout_print=" + intPrintInternalStockOut.ToString() + ","

                           + "internal_stock_in_out_details_view=" + intViewStockInOutDetails.ToString() + ","
                           + "internal_stock_in_out_details_export=" + intExportStockInOutDetails.ToString() + ","

                           + "stock_count_view=" + intViewStockCount.ToString() + ","
                           + "stock_count_add=" + intAddStockCount.ToString() + ","
                           + "stock_count_edit=" + intEditStockCount.ToString() + ","
                           + "stock_count_delete=" + intDeleteStockCount.ToString() + ","
                           + "stock_count_import=" + intImportStockCount.ToString() + ","
                           + "stock_count_export=" + intExportStockCount.ToString() + ","

                           + "stock_statistics_view=" + intViewInventoryReport.ToString() + ","
                           + "stock_statistics_export=" + intExportInventoryReport.ToString() + ","

                           + "stock_in_out_summary_report_view=" + intViewStockInOutSummaryReport.ToString() + ","
                           + "stock_in_out_summary_report_export=" + intExportStockInOutSummaryReport.ToString() + ","

                           + "batch_no_list_view=" + intViewBatchNoList.ToString() + ","
                           + "batch_no_list_export=" + intExportBatchNoList.ToString() + ","

                           + "enabled_fund_m=" + intFundM.ToString() + ","

                           + "receipt_view=" + intViewReceipt.ToString() + ","
                           + "receipt_add=" + intAddReceipt.ToString() + ","
                           + "receipt_edit=" + intEditReceipt.ToString() + ","
                           + "receipt_delete=" + intDeleteReceipt.ToString() + ","
                           + "receipt_print=" + intPrintReceipt.ToString() + ","

                           + "payment_view=" + intViewPayment.ToString() + ","
                           + "payment_add=" + intAddPayment.ToString() + ","
                           + "payment_edit=" + intEditPayment.ToString() + ","
                           + "payment_delete=" + intDeletePayment.ToString() + ","
                           + "payment_print=" + intPrintPayment.ToString() + ","

                           + "customer_statement_view=" + intViewCustomerStatement.ToString() + ","
                           + "customer_statement_export=" + intExportCustomerStatement.ToString() + ","
                           + "supplier_statement_view=" + intViewSupplierStatement.ToString() + ","
                           + "supplier_statement_export=" + intExportSupplierStatement.ToString() + ","

                           + "customer_due_view=" + intViewCustomerDue.ToString() + ","
                           + "customer_due_export=" + intExportCustomerDue.ToString() + ","
                           + "supplier_due_view=" + intViewSupplierDue.ToString() + ","
                           + "supplier_due_export=" + intExportSupplierDue.ToString() + ","

                           + "running_account_view=" + intViewRunningAccount.ToString() + ","
                           + "running_account_export=" + intExportRunningAccount.ToString() + ","

                           + "warehouse_view=" + intViewWarehouse.ToString() + ","
                           + "warehouse_add=" + intAddWarehouse.ToString() + ","
                           + "warehouse_edit=" + intEditWarehouse.ToString() + ","
                           + "warehouse_delete=" + intDeleteWarehouse.ToString() + ","




                           + "currency_view=" + intViewCurrency.ToString() + ","
                           + "currency_add=" + intAddCurrency.ToString() + ","
                           + "currency_edit=" + intEditCurrency.ToString() + ","
                           + "currency_delete=" + intDeleteCurrency.ToString() + ","

                           + "goods_view=" + intViewGoods.ToString() + ","
                           + "goods_add=" + intAddGoods.ToString() + ","
                           + "goods_edit=" + intEditGoods.ToString() + ","
                           + "goods_delete=" + intDeleteGoods.ToString() + ","
                           + "goods_import=" + intImportGoods.ToString() + ","
                           + "goods_modify_in_batch_when_import=" + intGoodsModifyInBatch.ToString() + ","
                           + "goods_export=" + intExportGoods.ToString() + ","

                           + "barcode_auto_gen=" + intAutoGenBarcode.ToString() + ","
                           + "barcode_print=" + intPrintBarcode.ToString() + ","


                           + "goods_category_view=" + intViewGoodsCategory.ToString() + ","
                           + "goods_category_add=" + intAddGoodsCategory.ToString() + ","
                           + "goods_category_edit=" + intEditGoodsCategory.ToString() + ","
                           + "goods_category_delete=" + intDeleteGoodsCategory.ToString() + ","

                           + "unit_view=" + intViewUnit.ToString() + ","
                           + "unit_add=" + intAddUnit.ToString() + ","
                           + "unit_edit=" + intEditUnit.ToString() + ","
                           + "unit_delete=" + intDeleteUnit.ToString() + ","

                           + "spec_view=" + intViewSpec.ToString() + ","
                           + "spec_add=" + intAddSpec.ToString() + ","
                           + "spec_edit=" + intEditSpec.ToString() + ","
                           + "spec_delete=" + intDeleteSpec.ToString() + ","

                           + "customer_view=" + intViewCustomer.ToString() + ","
                           + "customer_add=" + intAddCustomer.ToString() + ","
                           + "customer_edit=" + intEditCustomer.ToString() + ","
                           + "customer_delete=" + intDeleteCustomer.ToString() + ","
                           + "customer_import=" + intImportCustomer.ToString() + ","
                           + "customer_export=" + intExportCustomer.ToString() + ","

                           + "supplier_view=" + intViewSupplier.ToString() + ","
                           + "supplier_add=" + intAddSupplier.ToString() + ","
                           + "supplier_edit=" + intEditSupplier.ToString() + ","
                           + "supplier_delete=" + intDeleteSupplier.ToString() + ","
                           + "supplier_import=" + intImportSupplier.ToString() + ","
                           + "supplier_export=" + intExportSupplier.ToString() + ","


                           + "employee_view=" + intViewEmployee.ToString() + ","
                           + "employee_add=" + intAddEmployee.ToString() + ","
                           + "employee_edit=" + intEditEmployee.ToString() + ","
                           + "employee_delete=" + intDeleteEmployee.ToString() + ","

                           + "dept_view=" + intViewDept.ToString() + ","
                           + "dept_add=" + intAddDept.ToString() + ","
                           + "dept_edit=" + intEditDept.ToString() + ","
                           + "dept_delete=" + intDeleteDept.ToString() + ","

                           + "sa_view=" + intViewSA.ToString() + ","
                           + "sa_add=" + intAddSA.ToString() + ","
                           + "sa_edit=" + intEditSA.ToString() + ","
                           + "sa_delete=" + intDeleteSA.ToString() + ","

                           + "payment_terms_view=" + intViewPaymentTerms.ToString() + ","
                           + "payment_terms_add=" + intAddPaymentTerms.ToString() + ","
                           + "payment_terms_edit=" + intEditPaymentTerms.ToString() + ","
                           + "payment_terms_delete=" + intDeletePaymentTerms.ToString() + ","

                           + "income_category_view=" + intViewIncomeCategory.ToString() + ","
                           + "income_category_add=" + intAddIncomeCategory.ToString() + ","
                           + "income_category_edit=" + intEditIncomeCategory.ToString() + ","
                           + "income_category_delete=" + intDeleteIncomeCategory.ToString() + ","

                           + "expense_category_view=" + intViewExpenseCategory.ToString() + ","
                           + "expense_category_add=" + intAddExpenseCategory.ToString() + ","
                           + "expense_category_edit=" + intEditExpenseCategory.ToString() + ","
                           + "expense_category_delete=" + intDeleteExpenseCategory.ToString() + ","


                           + "income_view=" + intViewIncome.ToString() + ","
                           + "income_add=" + intAddIncome.ToString() + ","
                           + "income_edit=" + intEditIncome.ToString() + ","
                           + "income_delete=" + intDeleteIncome.ToString() + ","

                           + "expense_view=" + intViewExpense.ToString() + ","
                           + "expense_add=" + intAddExpense.ToString() + ","
                           + "expense_edit=" + intEditExpense.ToString() + ","
                           + "expense_delete=" + intDeleteExpense.ToString() + ","

                           + "enabled_settings_m=" + intSettingsM.ToString() + ","

                           + "sys_para_view=" + intViewSysPara.ToString() + ","
                           + "sys_para_edit=" + intEditSysPara.ToString() + ","

                           + "company_info_view=" + intViewCompanyInfo.ToString() + ","
                           + "company_info_edit=" + intEditCompanyInfo.ToString() + ","

                           + "voucher_start_letters_view=" + intViewStartLetters.ToString() + ","
                           + "voucher_start_letters_edit=" + intEditStartLetters.ToString() + ","



                           + "user_view=" + intViewUser.ToString() + ","
                           + "user_add=" + intAddUser.ToString() + ","
                           + "user_edit=" + intEditUser.ToString() + ","
                           + "user_delete=" + intDeleteUser.ToString() + ","

                           + "sales_details_view=" + intViewSalesDetails.ToString() + ","
                           + "sales_details_export=" + intExportSalesDetails.ToString() + ","
                           + "can_recalculate_cost=" + intRecalculateCost.ToString() + ","

                           + "delivery_methods_view=" + intViewDeliveryMethods.ToString() + ","
                           + "delivery_methods_add=" + intAddDeliveryMethods.ToString() + ","
                           + "delivery_methods_edit=" + intEditDeliveryMethods.ToString() + ","
                           + "delivery_methods_delete=" + intDeleteDeliveryMethods.ToString() + ","

                           + "delivery_status_view=" + intViewDeliveryStatus.ToString() + ","
                           + "delivery_status_add=" + intAddDeliveryStatus.ToString() + ","
                           + "delivery_status_edit=" + intEditDeliveryStatus.ToString() + ","
                           + "delivery_status_delete=" + intDeleteDeliveryStatus.ToString() + ","

                           + "so_follow_up_view=" + intViewSoFollowUp.ToString() + ","
                           + "so_follow_up_export=" + intExportSoFollowUp.ToString() + ","

                           + "print_template_edit=" + intEditPrintTemplate.ToString() + " where role_id=@role_id and owner_id=@owner_id";
                }

                // One parameter array serves both statements. The INSERT refers to @owner_id,
                // @role_name and @description, and the UPDATE to @role_name, @description,
                // @role_id and @owner_id. The name and description are the raw text box contents
                // and are not trimmed here.
                MySqlParameter[] parameters = new MySqlParameter[]
                {
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                    new MySqlParameter("@role_name", txtRoleName.Text),
                    new MySqlParameter("@description", txtDescription.Text),
                    new MySqlParameter("@role_id", mstrRoleID)
                };

                // The statement runs with the two null arguments shown, and the returned count n
                // decides the success branch.
                int n = await MySqlUtil.ExecuteNonQueryAsync(strSql, null, null, parameters);

                // Any non-negative result, including 0, takes the success path.
                if (n >= 0)
                {
                    // The shared flag is set first, so code that checks gVar.NeedRefresh_Roles
                    // sees the change even while the modal message box below is open.
                    gVar.NeedRefresh_Roles = true;
                    // The confirmation text is looked up through gFun.ReadTextFromLanguage rather
                    // than written here.
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));

                    // The name and description boxes are emptied only after an insert. The
                    // checkboxes keep their states, so the next new role starts from the same
                    // permissions. After an update the form is left as it was saved.
                    if (mintOpType == 1)
                    {
                        txtRoleName.Text = null;
                        txtDescription.Text = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from validation, SQL building or execution ends up here and only
                // its message is shown. The shared refresh flag is not set in that case, because
                // it is assigned only after a successful execute.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
