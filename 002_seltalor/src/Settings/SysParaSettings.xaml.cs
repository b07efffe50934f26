/*
 * Edits one owner's system settings. These live in the sys_para row, the five user price levels in
 * customer_price_level and the barcode prefix rule in max_barcode. InitAsync prepares the page in
 * a fixed order. InitCtrls fills the fixed combo choices, and LoadData copies stored values into
 * the controls. CheckIfInUseMCurrency then locks multi-currency boxes that are in use, and
 * Permission hides or clears what the user or licence may not use. Checkbox handlers keep
 * dependent panels in step and ask for confirmation once mblnFirstLoad is false. btnSave_Click
 * validates the names, turns the controls into 0/1 values, writes everything in one transaction
 * and reloads the global parameters after commit.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace seltalor.Settings
{
    /// <summary>
    /// Interaction logic for SysParaSettings.xaml
    /// </summary>
    public partial class SysParaSettings : UserControl
    {
        /// <summary>
        /// Kinds accepted by ExistHistoryData. Each kind picks the sales document column tested for
        /// non-zero values: 1 picks shipping, 2 picks other_fees and 3 picks adjustment.
        /// chkEnabledAdjustment_Unchecked passes the literal 3 rather than this constant, so
        /// renumbering TYPE_ADJUSTMENT alone would not retarget that handler.
        /// </summary>
        public const int TYPE_SHIPPING_SALES = 1;
        public const int TYPE_OTHER_FEES = 2;
        public const int TYPE_ADJUSTMENT = 3;

        /// <summary>
        /// True until the first Loaded event. While it is true, the multi-currency and
        /// negative-inventory Checked handlers skip their confirmation prompts, and
        /// ExistHistoryData returns false without querying. Checkboxes set from code before the
        /// control has loaded therefore neither ask questions nor get reversed.
        /// </summary>
        bool mblnFirstLoad = true;

        public SysParaSettings()
        {
            // Only builds the XAML tree. No data is read and no rights are applied until the host
            // awaits InitAsync.
            InitializeComponent();
        }

        /// <summary>
        /// The host must await this before the page is usable, and the order of the four steps
        /// matters. LoadData selects values in combos that InitCtrls fills, so InitCtrls must come
        /// first. CheckIfInUseMCurrency reads the multi-currency boxes as LoadData left them.
        /// Permission runs last, so its forced unchecks (batch number, payment terms, small change,
        /// purchase shipping, inventory alert) override whatever was loaded, and btnSave_Click then
        /// writes 0 for those features.
        /// </summary>
        public async Task InitAsync()
        {
            // The wait cursor is application-wide. The finally block resets it to null on every
            // path, so it cannot stay stuck after an exception.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {       
                InitCtrls();
                await LoadData();
                await CheckIfInUseMCurrency();
                Permission();      
            }
            catch (Exception ex)
            {
                // Each step catches and shows its own exceptions, so a failure inside one step
                // does not stop the later steps. This outer catch only receives what escapes those
                // inner handlers.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

        }

        /// <summary>
        /// Clears mblnFirstLoad on the first Loaded event only. A later Loaded event, such as after
        /// the control is detached and attached again, finds it already false and changes nothing.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (mblnFirstLoad == true)
            {
                mblnFirstLoad = false;
            }
        }

        /// <summary>
        /// Locks a multi-currency checkbox once foreign currency is in use, so the user cannot turn
        /// it off. For each box, three conditions must all hold: the box is checked as loaded from
        /// sys_para, the in-memory gVar.SysPara flag is true, and CurrencyClass reports use. The
        /// box stays checked but is disabled. Nothing in this class enables it again, and
        /// btnSave_Click still reads its IsChecked, so a locked box keeps saving 1.
        /// </summary>
        private async Task CheckIfInUseMCurrency()
        {
            try
            {
                if (chkMultiCurrencyPurchase.IsChecked == true)
                {
                    if (gVar.SysPara.EnableMCurrencyPurchase == true)
                    {
                        if (await CurrencyClass.IsInUseMCurrencyPurchase())
                        {
                            chkMultiCurrencyPurchase.IsEnabled = false;
                        }
                    }

                }

                if (chkMultiCurrencySales.IsChecked == true)
                {
                    if (gVar.SysPara.EnableMCurrencySales == true)
                    {
                        if (await CurrencyClass.IsInUseMCurrencySales())
                        {
                            chkMultiCurrencySales.IsEnabled = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies user rights and licence limits after the data has been loaded. For most features
        /// the rule is to show the feature when it is allowed. When it is not allowed, the feature
        /// is collapsed and its checkbox is also forced off, so the next save stores 0. Some checks
        /// accept blnTrial, but pickup, cost recalculation, the upgrade panel, the save button and
        /// the international or domestic labels ignore it. Exceptions are shown and stop the
        /// remaining checks.
        /// </summary>
        private void Permission()
        {
            bool blnTrial=false;
            try
            {
                blnTrial=gVar.gblnIsUsingOnlineTrial;   //在线使用需放开所有功能。


                //edit
                if (gVar.gUser.SysParaEdit == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    btnSave.Visibility = Visibility.Collapsed;
                    Util.ReadOnlyHelper.SetReadOnlyMode(this.dockMain, true);
                }

                bool blnIsVIP;

                //batch no.
                blnIsVIP = sysFun.CanUseVIPFeature(1, false, false, false, false);
                if (blnTrial == true || blnIsVIP == true)
                {
                    chkEnableBatchNo.Visibility = Visibility.Visible;
                    imgVIPBatchNo.Visibility = Visibility.Collapsed;
                }
                else
                {
                    chkEnableBatchNo.IsChecked = false;
                    chkEnableBatchNo.Visibility = Visibility.Collapsed;
                    imgVIPBatchNo.Visibility = Visibility.Collapsed;
                }

                // Called after the batch-number checkbox has been settled, because the
                // expiration-date panel depends on that box being checked. For example, a non-VIP
                // user just had the box unchecked above, so the panel ends up collapsed.
                SetVisibleExpirationDate();

                //purchase shipping
                if (blnTrial == true || gVar.gLicense != null && gVar.gLicense.CanUsePurchaseShipping == 1 || blnIsVIP == true)
                {
                    spShippingInPurchase.Visibility = Visibility.Visible;
                    chkEnabledShippingPurchase.Visibility = Visibility.Visible;
                }
                else
                {
                    spShippingInPurchase.Visibility = Visibility.Collapsed;
                    chkEnabledShippingPurchase.IsChecked = false;
                }

           
                //inventory alert
                if (blnTrial == true || gVar.gLicense.CanUseInventoryAlert == 1 || sysFun.CanUseVIPFeature(1, false, false, true, false) == true)
                {                    
                    spInventoryAlert.Visibility = Visibility.Visible;
                    imgVIPInventoryAlert.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spInventoryAlert.Visibility = Visibility.Collapsed;
                    chkInventoryAlert.IsChecked = false;
                    imgVIPInventoryAlert.Visibility = Visibility.Collapsed;
                }

                //multi-currencies
                spMultiCurrencies.Visibility = Visibility.Collapsed;
                if (blnTrial == true || sysFun.CanUseVIPFeature(1, false, false, false, false) == true)
                {
                    spMultiCurrencies.Visibility = Visibility.Visible;
                }


                //other fees
                if (blnTrial == true || gVar.gLicense.CanUseSmallChange == 1 || sysFun.CanUseVIPFeature(1, false, false, false, true) == true)
                {
                    chkEnabledSmallChange.Visibility = Visibility.Visible;
                }
                else
                {
                    chkEnabledSmallChange.Visibility = Visibility.Collapsed;
                    chkEnabledSmallChange.IsChecked = false;
                }

                //中国版的没有销售单，因此中国版中delivery,payment terms不支持
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    chkPrintBillOfSale.Visibility = Visibility.Visible;
                    chkEnablePaymentTerms.Visibility = Visibility.Visible;
                    // The minus-quantity label and its two help icons switch together, so exactly
                    // one help icon is visible in either install type.
                    chkAllowMinusQtyInv.Content = gFun.ReadTextFromLanguage("11633");  //only apply to invoice
                    chkHelpAllowMinusQtyInv.Visibility = Visibility.Visible;
                    chkHelpAllowMinusQtySB.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // In the domestic branch only payment terms is forced off. chkPrintBillOfSale
                    // keeps its value, but btnSave_Click ignores it for domestic installs and
                    // always stores 1.
                    chkPrintBillOfSale.Visibility = Visibility.Collapsed;
                    chkEnablePaymentTerms.Visibility = Visibility.Collapsed;
                    chkEnablePaymentTerms.IsChecked = false;
                    chkAllowMinusQtyInv.Content = gFun.ReadTextFromLanguage("11634");  //only apply to sales bill
                    chkHelpAllowMinusQtyInv.Visibility = Visibility.Collapsed;
                    chkHelpAllowMinusQtySB.Visibility = Visibility.Visible;
                }

                // Depends only on the licence flag; trial mode does not show it. btnSave_Click
                // reads chkEnablePickup only while spPickup is visible, so a hidden panel saves
                // enabled_picking as 0.
                if (gVar.gLicense.CanUsePickup == 1)
                {
                    spPickup.Visibility = Visibility.Visible;
                }
                else
                {
                    spPickup.Visibility = Visibility.Collapsed;
                }

                // Two separate flags: blnVisibleTaxedPrice shows the tax-method panel and
                // blnVIPTax shows the VIP badge. Worked cases: in trial mode, the panel and the
                // badge are both shown, because blnVIPTax stays true. With licence edition type 5
                // or CanUseTaxedPrice set to 1, the panel is shown and the badge hidden. Otherwise
                // the panel and the tax-inclusive panel are hidden while the badge stays visible.
                bool blnVisibleTaxedPrice = false;
                bool blnVIPTax = true;
                if (blnTrial == true)
                {
                    blnVisibleTaxedPrice = true;
                }
                else
                {
                    if (gVar.gLicense.EditionType == 5 || gVar.gLicense.CanUseTaxedPrice == 1)
                    {
                        blnVisibleTaxedPrice = true;
                        blnVIPTax = false;
                    }
                }

                // btnSave_Click checks spTaxWay's visibility. While it is hidden, both
                // is_tax_inclusive_for_items_sales_price and enabled_taxed_price are saved as 0,
                // whatever the radio buttons show.
                if (blnVisibleTaxedPrice == true)
                {
                    spTaxWay.Visibility = Visibility.Visible;
                }
                else
                {
                    spTaxWay.Visibility = Visibility.Collapsed;
                    spIsSalesPriceTaxInclusive.Visibility = Visibility.Collapsed;
                }

                if (blnVIPTax == true)
                {
                    imgVIPTax.Visibility = Visibility.Visible;
                }
                else
                {
                    imgVIPTax.Visibility = Visibility.Collapsed;
                }

                // The cost recalculation panel follows user rights only. Neither the licence nor
                // trial mode affects it.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CanRecalculateCost == 1)
                {
                    spCost.Visibility = Visibility.Visible;
                }
                else
                {
                    spCost.Visibility = Visibility.Collapsed;
                }

                // Hides the upgrade section when gblnIsFromMSStore is set. The upgrade-related
                // checkboxes are still read and saved by btnSave_Click either way.
                if (gVar.gblnIsFromMSStore)
                {
                    spUpgrade.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spUpgrade.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets the fixed choices of the form before LoadData fills in values. It does not touch
        /// the database. lstModeUnit is created once and assigned as ItemsSource to all three
        /// default-unit combos, so they offer the same two entries.
        /// </summary>
        private void InitCtrls()
        {
            List<IDTextClass> lstModeUnit = new List<IDTextClass>();
            try
            {
                // Every user-defined and custom-field name box starts collapsed. Only the Checked
                // handlers further down make a box visible again. That includes Checked events
                // raised when LoadData sets a checkbox to true.
                txtUDFName1.Visibility = Visibility.Collapsed;
                txtUDFName2.Visibility = Visibility.Collapsed;
                txtUDFName3.Visibility = Visibility.Collapsed;
                txtUDFName4.Visibility = Visibility.Collapsed;
                txtUDFName5.Visibility = Visibility.Collapsed;

                txtQtnCustomFiled1.Visibility = Visibility.Collapsed;
                txtQtnCustomFiled2.Visibility = Visibility.Collapsed;
                txtQtnCustomFiled3.Visibility = Visibility.Collapsed;
                txtQtnCustomFiled4.Visibility = Visibility.Collapsed;
                txtQtnCustomFiled5.Visibility = Visibility.Collapsed;

                txtSoCustomFiled1.Visibility = Visibility.Collapsed;
                txtSoCustomFiled2.Visibility = Visibility.Collapsed;
                txtSoCustomFiled3.Visibility = Visibility.Collapsed;
                txtSoCustomFiled4.Visibility = Visibility.Collapsed;
                txtSoCustomFiled5.Visibility = Visibility.Collapsed;

                txtSbCustomFiled1.Visibility = Visibility.Collapsed;
                txtSbCustomFiled2.Visibility = Visibility.Collapsed;
                txtSbCustomFiled3.Visibility = Visibility.Collapsed;
                txtSbCustomFiled4.Visibility = Visibility.Collapsed;
                txtSbCustomFiled5.Visibility = Visibility.Collapsed;

                txtPoCustomFiled1.Visibility = Visibility.Collapsed;
                txtPoCustomFiled2.Visibility = Visibility.Collapsed;
                txtPoCustomFiled3.Visibility = Visibility.Collapsed;
                txtPoCustomFiled4.Visibility = Visibility.Collapsed;
                txtPoCustomFiled5.Visibility = Visibility.Collapsed;

                txtRiCustomFiled1.Visibility = Visibility.Collapsed;
                txtRiCustomFiled2.Visibility = Visibility.Collapsed;
                txtRiCustomFiled3.Visibility = Visibility.Collapsed;
                txtRiCustomFiled4.Visibility = Visibility.Collapsed;
                txtRiCustomFiled5.Visibility = Visibility.Collapsed;

                cboDPOfQty.Items.Clear();
                cboDPOfPrice.Items.Clear();
                cboDPOfAmount.Items.Clear();
                cboDPOfConversationRate.Items.Clear();
                // Offers 0 to 6 decimal places for quantity, price, amount, conversion rate, unit
                // cost and exchange rate, and 0 to 4 for tax rate. For example, intI = 5 is added
                // to every combo except cboDPOfTaxRate. The items are plain strings: LoadData
                // selects them by the stored column text, and btnSave_Click writes their Text
                // straight into the SQL.
                for (int intI = 0; intI <= 6; intI++)
                {
                    cboDPOfQty.Items.Add(intI.ToString());
                    cboDPOfPrice.Items.Add(intI.ToString());
                    cboDPOfAmount.Items.Add(intI.ToString());
                    cboDPOfConversationRate.Items.Add(intI.ToString());
                    cboDPOfUnitCost.Items.Add(intI.ToString());
                    cboDPOfExchangeRate.Items.Add(intI.ToString());
                    if (intI <= 4)
                    {
                        cboDPOfTaxRate.Items.Add(intI.ToString());
                    }
                }

                // Only the domestic install relabels these two headings. The international labels
                // come from the XAML as they are.
                if (gVar.gblnIsInstalledInternationalSW == false)
                {
                    txtInvoiceCustomFileds.Text = gFun.ReadTextFromLanguage("11723");  //Delivery Note and Invoice Custom Fileds:
                    txtTitleSB.Text = gFun.ReadTextFromLanguage("20414");  //销售单标题
                }
   
                // btnSave_Click writes each default-unit combo's SelectedValue text into a
                // default_large_unit_* column, and LoadData selects by the stored column text. The
                // ids here must therefore use the same text as the stored values, "0" and "1".
                lstModeUnit.Clear();
                lstModeUnit.Add(new IDTextClass { id = "0", text = gFun.ReadTextFromLanguage("11482") });  // default small units
                lstModeUnit.Add(new IDTextClass { id = "1", text = gFun.ReadTextFromLanguage("11483") });  //default large units

                // Items.Clear must come before the assignment: WPF will not accept an ItemsSource
                // while the Items collection holds entries added directly.
                cboDefaultUnitSales.Items.Clear();
                cboDefaultUnitSales.ItemsSource = lstModeUnit;
                cboDefaultUnitPurchase.Items.Clear();
                cboDefaultUnitPurchase.ItemsSource = lstModeUnit;
                cboDefaultUnitInventory.Items.Clear();
                cboDefaultUnitInventory.ItemsSource = lstModeUnit;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns false at the first enabled field whose name is blank after trimming, so only one
        /// message appears. For example, field 2 enabled with "   " fails. The trimmed text is used
        /// only for this test; btnSave_Click stores the untrimmed Text. Disabled fields may keep
        /// any text, including an empty one.
        /// </summary>
        private bool IsValidUDF()
        {
            string strMsg;

            try
            {
                // One message serves all five fields, so the user is not told which slot is blank.
                strMsg = gFun.ReadTextFromLanguage("30309");
                if (chkEnabledUDF1.IsChecked == true && txtUDFName1.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledUDF2.IsChecked == true && txtUDFName2.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }


                if (chkEnabledUDF3.IsChecked == true && txtUDFName3.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledUDF4.IsChecked == true && txtUDFName4.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledUDF5.IsChecked == true && txtUDFName5.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Same rule as IsValidUDF applied to the five Qtn header name boxes. Checking stops at the
        /// first enabled slot with a blank trimmed name, and that slot's text is saved untrimmed
        /// when it passes.
        /// </summary>
        private bool IsValidQtnCustomFileds()
        {
            string strMsg;

            try
            {
                strMsg = gFun.ReadTextFromLanguage("11713");  //发价单头自定义表头名称不能为空。

                if (chkEnabledQtnCustomFiled1.IsChecked == true && txtQtnCustomFiled1.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledQtnCustomFiled2.IsChecked == true && txtQtnCustomFiled2.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }


                if (chkEnabledQtnCustomFiled3.IsChecked == true && txtQtnCustomFiled3.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledQtnCustomFiled4.IsChecked == true && txtQtnCustomFiled4.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledQtnCustomFiled5.IsChecked == true && txtQtnCustomFiled5.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Same first-failure rule for the five So header name boxes. btnSave_Click runs it after
        /// the Qtn check, so at most one of these messages appears per save attempt.
        /// </summary>
        private bool IsValidSoCustomFileds()
        {
            string strMsg;

            try
            {
                strMsg = gFun.ReadTextFromLanguage("11718");  //销售单头自定义表头名称不能为空。

                if (chkEnabledSoCustomFiled1.IsChecked == true && txtSoCustomFiled1.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledSoCustomFiled2.IsChecked == true && txtSoCustomFiled2.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }


                if (chkEnabledSoCustomFiled3.IsChecked == true && txtSoCustomFiled3.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledSoCustomFiled4.IsChecked == true && txtSoCustomFiled4.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledSoCustomFiled5.IsChecked == true && txtSoCustomFiled5.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Same rule for the five Sb header name boxes. Only the message differs by install type,
        /// matching the Sb group's different heading in the domestic install.
        /// </summary>
        private bool IsValidSbCustomFileds()
        {
            string strMsg;

            try
            {
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    strMsg = gFun.ReadTextFromLanguage("11719");  //销售发票头自定义表头名称不能为空。   
                }
                else
                {
                    strMsg = gFun.ReadTextFromLanguage("11722");  //送货单和发票的自定义表头名称不能为空。
                }

                if (chkEnabledSbCustomFiled1.IsChecked == true && txtSbCustomFiled1.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledSbCustomFiled2.IsChecked == true && txtSbCustomFiled2.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }


                if (chkEnabledSbCustomFiled3.IsChecked == true && txtSbCustomFiled3.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledSbCustomFiled4.IsChecked == true && txtSbCustomFiled4.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledSbCustomFiled5.IsChecked == true && txtSbCustomFiled5.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Same first-failure rule for the five Po header name boxes, using its own message text.
        /// </summary>
        private bool IsValidPoCustomFileds()
        {
            string strMsg;

            try
            {
                strMsg = gFun.ReadTextFromLanguage("11720");  //采购单头自定义表头名称不能为空。

                if (chkEnabledPoCustomFiled1.IsChecked == true && txtPoCustomFiled1.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledPoCustomFiled2.IsChecked == true && txtPoCustomFiled2.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }


                if (chkEnabledPoCustomFiled3.IsChecked == true && txtPoCustomFiled3.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledPoCustomFiled4.IsChecked == true && txtPoCustomFiled4.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledPoCustomFiled5.IsChecked == true && txtPoCustomFiled5.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Same first-failure rule for the five Ri header name boxes. It is the last of the
        /// custom-field validators before the price-level check.
        /// </summary>
        private bool IsValidRiCustomFileds()
        {
            string strMsg;

            try
            {
                strMsg = gFun.ReadTextFromLanguage("11721");  //进货单头自定义表头名称不能为空。

                if (chkEnabledRiCustomFiled1.IsChecked == true && txtRiCustomFiled1.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledRiCustomFiled2.IsChecked == true && txtRiCustomFiled2.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }


                if (chkEnabledRiCustomFiled3.IsChecked == true && txtRiCustomFiled3.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledRiCustomFiled4.IsChecked == true && txtRiCustomFiled4.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }

                if (chkEnabledRiCustomFiled5.IsChecked == true && txtRiCustomFiled5.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(strMsg);
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return true;
        }

        /// <summary>
        /// 是否有存在的价目表名称
        /// </summary>
        private bool ExistPriveLevelName(List<string> lstPriceLevel, string strNew, bool blnShowMsg = true)
        {
            bool blnExistFlag = false;

            try
            {
                foreach (var item in lstPriceLevel)
                {
                    if(item.ToLower().Equals(strNew.ToLower())==true)
                    {
                        if (blnShowMsg == true)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11016"));
                        }
                        blnExistFlag = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnExistFlag;
        }

        /// <summary>
        /// Builds lstPriceLevel from the enabled price-level names in slot order. Each new name is
        /// checked against the names accepted so far, so the later of two equal names is the one
        /// reported. For example, slots 1 and 3 enabled as "Dealer" and "dealer" make slot 3 fail.
        /// Slot 1 meets an empty list, so it only needs to be non-blank. Disabled slots are neither
        /// checked nor added.
        /// </summary>
        private bool IsValidPriceLevelName()
        {
            string strMsg, strNew,strTmp;
            bool blnIsValid = false;
            List<string> lstPriceLevel = new List<string>();

            try
            {
                // Blank-name message shared by all five slots. An enabled slot whose trimmed name
                // is empty fails before the duplicate check runs.
                strMsg = gFun.ReadTextFromLanguage("11015");
   
                if (chkEnabledUDFPrice1.IsChecked == true)
                {
                    strNew = txtUDFPriceName1.Text.Trim();
                    if (strNew.Length <= 0)
                    {
                        MessageBox.Show(strMsg);
                        return false;
                    }
                    lstPriceLevel.Add(strNew);
                }

                if (chkEnabledUDFPrice2.IsChecked == true)
                {
                    strNew = txtUDFPriceName2.Text.Trim();
                    if (strNew.Length <= 0)
                    {
                        MessageBox.Show(strMsg);
                        return false;
                    }

                    if (ExistPriveLevelName(lstPriceLevel, strNew) == true)
                    {
                        return false;
                    }

                    lstPriceLevel.Add(strNew);
                }

                if (chkEnabledUDFPrice3.IsChecked == true)
                {
                    strNew = txtUDFPriceName3.Text.Trim();
                    if (strNew.Length <= 0)
                    {
                        MessageBox.Show(strMsg);
                        return false;
                    }
                    if (ExistPriveLevelName(lstPriceLevel, strNew) == true)
                    {
                        return false;
                    }

                    lstPriceLevel.Add(strNew);
                }

                if (chkEnabledUDFPrice4.IsChecked == true)
                {
                    strNew = txtUDFPriceName4.Text.Trim();
                    if (strNew.Length <= 0)
                    {
                        MessageBox.Show(strMsg);
                        return false;
                    }

                    if (ExistPriveLevelName(lstPriceLevel, strNew) == true)
                    {
                        return false;
                    }


                    lstPriceLevel.Add(strNew);
                }

                if (chkEnabledUDFPrice5.IsChecked == true)
                {
                    strNew = txtUDFPriceName5.Text.Trim();
                    if (strNew.Length <= 0)
                    {
                        MessageBox.Show(strMsg);
                        return false;
                    }

                    if (ExistPriveLevelName(lstPriceLevel, strNew) == true)
                    {
                        return false;
                    }


                    lstPriceLevel.Add(strNew);
                }

                // With at least one enabled name, none may equal the three built-in price names
                // read from the language texts. The search is reversed: the built-in name is
                // looked up inside the user list. blnShowMsg is false so the message can name the
                // clashing text after a line break. With no enabled slots this block is skipped
                // and the result is true.
                if (lstPriceLevel.Count > 0)
                {
                    strMsg = gFun.ReadTextFromLanguage("11017");  //价目表名称不能为下面的名称。

                    strTmp = gFun.ReadTextFromLanguage("10017");  //批发价
                    if (ExistPriveLevelName(lstPriceLevel, strTmp,false) == true)
                    {                 
                        MessageBox.Show(strMsg+"\n"+strTmp);
                        return false;
                    }

                    strTmp = gFun.ReadTextFromLanguage("10018");  //零售价
                    if (ExistPriveLevelName(lstPriceLevel, strTmp,false) == true)
                    {
                        MessageBox.Show(strMsg + "\n" + strTmp);
                        return false;
                    }

                    strTmp = gFun.ReadTextFromLanguage("20418");  //单位成本
                    if (ExistPriveLevelName(lstPriceLevel, strTmp,false) == true)
                    {
                        MessageBox.Show(strMsg + "\n" + strTmp);
                        return false;
                    }
                }

                blnIsValid = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnIsValid;
        }

        private static string AddSqlParameter(List<MySqlParameter> lstParams, object value)
        {
            string strName = "@p" + lstParams.Count.ToString();
            lstParams.Add(new MySqlParameter(strName, value));
            return strName;
        }

        /// <summary>
        /// An async void event handler; the outer catch reports any failure. It runs the seven
        /// validators and stops at the first false, then turns each control into a 0/1 value or a
        /// number text. In one transaction it updates sys_para and the five customer_price_level
        /// rows, and max_barcode when that panel is visible, then writes two INI values. Only when
        /// every step reports success is the transaction committed and the global parameters
        /// reloaded.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string strSingleRowDiscount = "0";
            string strReceiveAllPayment = "0";
            string strAllowNegativeInventory = "0";
            string strDblUnits = "0";
            string strSOSeparateShipDate = "0";
            string strEnabledBarcode = "0";  //enable barcode or not
            string strGoodsLocation = "0";  //enable goods location or not
            string strMultipleSpec = "0";   //if don't enable multiple spec,the spec is single spec
            int intEnableBrand = 0;
            int intEnableModel = 0;
            int intEnableSpec = 0;
            int intEnabledUDF1 = 0;
            int intEnabledUDF2 = 0;
            int intEnabledUDF3 = 0;
            int intEnabledUDF4 = 0;
            int intEnabledUDF5 = 0;
            int intEnabledPrice1 = 0;
            int intEnabledPrice2 = 0;
            int intEnabledPrice3 = 0;
            int intEnabledPrice4 = 0;
            int intEnabledPrice5 = 0;
            string strSql;
            int intI = 0;
            int intEnabledPrice = 0;
            int intEnabledQtnCustomFields = 0;
            int intEnabledQtnCustomField1 = 0;
            int intEnabledQtnCustomField2 = 0;
            int intEnabledQtnCustomField3 = 0;
            int intEnabledQtnCustomField4 = 0;
            int intEnabledQtnCustomField5 = 0;
            int intEnabledSoCustomFields = 0;
            int intEnabledSoCustomField1 = 0;
            int intEnabledSoCustomField2 = 0;
            int intEnabledSoCustomField3 = 0;
            int intEnabledSoCustomField4 = 0;
            int intEnabledSoCustomField5 = 0;
            int intEnabledSbCustomFields = 0;
            int intEnabledSbCustomField1 = 0;
            int intEnabledSbCustomField2 = 0;
            int intEnabledSbCustomField3 = 0;
            int intEnabledSbCustomField4 = 0;
            int intEnabledSbCustomField5 = 0;
            int intEnabledPoCustomFields = 0;
            int intEnabledPoCustomField1 = 0;
            int intEnabledPoCustomField2 = 0;
            int intEnabledPoCustomField3 = 0;
            int intEnabledPoCustomField4 = 0;
            int intEnabledPoCustomField5 = 0;
            int intEnabledRiCustomFields = 0;
            int intEnabledRiCustomField1 = 0;
            int intEnabledRiCustomField2 = 0;
            int intEnabledRiCustomField3 = 0;
            int intEnabledRiCustomField4 = 0;
            int intEnabledRiCustomField5 = 0;
            int intEnabledBatchNo = 0;
            int intEnabledShippingPurchase = 0;
            int intEnabledPurchaseTax = 0;
            int intEnabledShippingSales = 0;
            int intEnabledOtherFees = 0;
            //show date info on sales invoice(实际就是出货单)
            int enabled_expiration_date = 0;
            int show_day_of_expiration_date = 0;
            int enabled_gs1_databar_expanded_composite = 0;
            // These defaults are what gets saved while spExpirationDate is hidden. The three
            // expiration flags are 0 and the separator is ".", which replaces any stored
            // separator.
            string expiration_date_separator = ".";
            string strPurchaseTaxRate = "0";
            int intEnabledCustomerPONo = 0;
            int intEnabledPaymentTerms = 0;
            int intEnabledInvoice = 0;
            // intPrintSB and intPrintDN start at 1, but both are reassigned on every path below,
            // as are intIsSubWarehouseAlert and intAutoUpdatePurchasePrice. Their starting values
            // never reach the database.
            int intPrintSB = 1;
            int intPrintDN = 1;
            int intEnabledSalesAmountAdjustment = 0;
            int intEnabledPurchaseWholeDiscount = 0;
            int intEnabledInventoryAlert = 0;
            int intIsSubWarehouseAlert = 1;
            int intEnabledTaxedPrice = 0;
            // success turns true only after every database write and the INI writes succeed. It
            // decides between commit and rollback and whether parameters are reloaded afterwards.
            // needLoadPrintPara turns true only after a successful max_barcode write.
            bool success = false;
            bool needLoadPrintPara = false;
            string strTaxRate = "0";
            int intEnabledSalesTax = 0;
            int intCanModifyTaxRateWhenBilling = 0;
            int intEnabledPickup = 0;
            int intEnabledDeliveryWay = 0;
            int intEnabledDeliveryDateOnInvoice = 0;
            int intEnabledSalesLimitPrice = 0;
            int intNewRowWhenSelectSameItem = 1;
            int intEnabledMultiCurrencyPurchase = 0;
            int intEnabledMultiCurrencySales = 0;
            int intShowCurrencySymbolForPrint = 0;
            string strDefaultLUSales = "0";
            string strDefaultLUPurchase = "0";
            string strDefaultLUInventory = "0";
            int intAllowMinusQtyQtn = 0;
            int intAllowMinusQtySO = 0;
            int intAllowMinusQtyInv = 0;
            int intAutoUpdatePP = 0;
            int intAutoUpdatePurchasePrice = 1;
            int intEnabledGoodsDetails = 0;
            int intIsPurchasePriceTaxInclusive = 1;
            string strDeliveryStatus = "0";
            string strDPOfQty = "0";
            string strDPOfPrice = "0";
            string strDPOfAmount = "0";
            string strDPOfRate = "0";
            string strDPOfUnitCost = "0";
            string strDPOfTaxRate = "0";
            string strDPOfExRate = "0";

            try
            {              

                // Validators run in screen order and each shows its own message, so one failed
                // save produces at most one message. The price-level check runs last. No database
                // work has started at this point.
                if (IsValidUDF() == false)
                {
                    return;
                }

                if (IsValidQtnCustomFileds() == false)
                {
                    return;
                }

                if (IsValidSoCustomFileds() == false)
                {
                    return;
                }

                if (IsValidSbCustomFileds() == false)
                {
                    return;
                }

                if (IsValidPoCustomFileds() == false)
                {
                    return;
                }

                if (IsValidRiCustomFileds() == false)
                {
                    return;
                }


                if (IsValidPriceLevelName() == false)
                {
                    return;
                }


                //auto update purchase price
                if (chkAutoUpdatePP.IsChecked == true)
                {
                    intAutoUpdatePP = 1;
                }

                if (chkAutoUpdatePurchasePrice.IsChecked == true)
                {
                    intAutoUpdatePurchasePrice = 1;
                }
                else
                {
                    intAutoUpdatePurchasePrice = 0;
                }

                //min qty less than zero
                if (chkAllowMinusQtyQtn.IsChecked == true)
                {
                    intAllowMinusQtyQtn = 1;
                }

                if (chkAllowMinusQtySO.IsChecked == true)
                {
                    intAllowMinusQtySO = 1;
                }

                if (chkAllowMinusQtyInv.IsChecked == true)
                {
                    intAllowMinusQtyInv = 1;
                }

                //barcode serial no
                if (chkBarcode.IsChecked == true)
                {
                    strEnabledBarcode = "1";
                }
                else
                {
                    strEnabledBarcode = "0";
                }

                //enable brand
                if (chkBrand.IsChecked == true)
                {
                    intEnableBrand = 1;
                }
                else
                {
                    intEnableBrand = 0;
                }

                //enable model
                if (chkModel.IsChecked == true)
                {
                    intEnableModel = 1;
                }
                else
                {
                    intEnableModel = 0;
                }


                // Reset before the test, so multiple spec is stored as 1 only when both the spec
                // box and the multiple-spec box are checked. Unchecking spec saves multiple spec
                // as 0 even if its own box still shows a tick.
                strMultipleSpec = "0";
                if (chkSpec.IsChecked == true)
                {
                    intEnableSpec = 1;
                    if (chkEnableMultipleSpec.IsChecked == true)
                    {
                        strMultipleSpec = "1";
                    }
                }
                else
                {
                    intEnableSpec = 0;
                }


                //sales discount
                if (chkSingleRowDiscount.IsChecked == true)
                {
                    strSingleRowDiscount = "1";
                }
                else
                {
                    strSingleRowDiscount = "0";
                }


                //sales adjustment
                if (chkEnabledAdjustment.IsChecked == true)
                {
                    intEnabledSalesAmountAdjustment = 1;
                }
                else
                {
                    intEnabledSalesAmountAdjustment = 0;
                }

                //非销售单的只能设置这个
                intEnabledPurchaseWholeDiscount = 0;

                if (chkEnabledSalesLimitPrice.IsChecked == true)
                {
                    intEnabledSalesLimitPrice = 1;
                }
                else
                {
                    intEnabledSalesLimitPrice = 0;
                }


                //default receive all payment
                if (chkDefaultReceiveFullPayment.IsChecked == true)
                {
                    strReceiveAllPayment = "1";
                }
                else
                {
                    strReceiveAllPayment = "0";
                }


                //delivery status
                if (chkEnabledDeliveryStatus.IsChecked == true)
                {
                    strDeliveryStatus = "1";
                }
                else
                {
                    strDeliveryStatus = "0";
                }

                //sales price of items tax inclusive or not
                int intTaxInclusive;
                // The tax-inclusive sales price counts only while the tax-method panel is visible.
                // When Permission has hidden that panel, 0 is saved whatever the radio buttons
                // show.
                if (spTaxWay.Visibility == Visibility.Visible)
                {
                    if (rdoSalesTaxInclusive.IsChecked == true)
                    {
                        intTaxInclusive = 1;
                    }
                    else
                    {
                        intTaxInclusive = 0;
                    }
                }
                else
                {
                    intTaxInclusive = 0;
                }

                int intEnabledProhibitNonOrderItems;
                if (chkEnabledProhibitNonOrderItems.IsChecked == true)
                {
                    intEnabledProhibitNonOrderItems = 1;
                }
                else
                {
                    intEnabledProhibitNonOrderItems = 0;
                }


                // Read from the checkbox even when the multi-currency panel is hidden, or when
                // CheckIfInUseMCurrency disabled the box. A locked box therefore keeps writing 1.
                if (chkMultiCurrencyPurchase.IsChecked == true)
                {
                    intEnabledMultiCurrencyPurchase = 1;
                }
                else
                {
                    intEnabledMultiCurrencyPurchase = 0;
                }

                if (chkMultiCurrencySales.IsChecked == true)
                {
                    intEnabledMultiCurrencySales = 1;
                }
                else
                {
                    intEnabledMultiCurrencySales = 0;
                }

                if (chkShowCurrencySymbolForPrint.IsChecked == true)
                {
                    intShowCurrencySymbolForPrint = 1;
                }
                else
                {
                    intShowCurrencySymbolForPrint = 0;
                }

                // Permission unchecks this box for users who may not use small change, so such
                // users always save 0 here.
                int intEnabledSmallChange;
                if (chkEnabledSmallChange.IsChecked == true)
                {
                    intEnabledSmallChange = 1;
                }
                else
                {
                    intEnabledSmallChange = 0;
                }


                //allow negative inventory, 不允许负库的话，负库控制生效
                if (chkAllowNegativeInventory.IsChecked == true)
                {
                    strAllowNegativeInventory = "1";
                }
                else
                {
                    strAllowNegativeInventory = "0";
                }

                if (chkEnableGoodsDetails.IsChecked == true)
                {
                    intEnabledGoodsDetails = 1;
                }
                else
                {
                    intEnabledGoodsDetails = 0;
                }


                //goods location
                if (chkGoodsLocation.IsChecked == true)
                {
                    strGoodsLocation = "1";
                }
                else
                {
                    strGoodsLocation = "0";
                }

                //double unit
                if (chkDblUnit.IsChecked == true)
                {
                    strDblUnits = "1";
                }
                else
                {
                    strDblUnits = "0";
                }

                //默认单位
                strDefaultLUSales = cboDefaultUnitSales.SelectedValue.ToString();
                strDefaultLUPurchase = cboDefaultUnitPurchase.SelectedValue.ToString();
                strDefaultLUInventory = cboDefaultUnitInventory.SelectedValue.ToString();

                //batch no
                if (chkEnableBatchNo.Visibility == Visibility.Visible && chkEnableBatchNo.IsChecked == true)
                {
                    intEnabledBatchNo = 1;
                }
                else
                {
                    intEnabledBatchNo = 0;
                }

                // Read only while the expiration panel is visible, which SetVisibleExpirationDate
                // ties to the batch-number box plus the VIP test. Worked case: with batch number
                // unchecked, the panel is hidden. The handler then saves enabled_expiration_date
                // 0, show_day_of_expiration_date 0, the GS1 flag 0 and separator ".". The
                // separator is saved untrimmed through a SQL parameter.
                if (spExpirationDate.Visibility == Visibility.Visible)
                {
                    if (chkEnableExpirationDate.IsChecked == true)
                    {
                        enabled_expiration_date = 1;
                    }
                    if (chkShowDayOfExpirationDate.IsChecked == true)
                    {
                        show_day_of_expiration_date = 1;
                    }

                    expiration_date_separator = txtExpirationDateSeparator.Text;

                    if (chkEnableGS1DatabarExpandedComposite.IsChecked == true)
                    {
                        enabled_gs1_databar_expanded_composite = 1;
                    }
                }

                // Requires the checkbox's own visibility as well as its tick. Both this value and
                // the sub-warehouse value reach the database only under the licence condition
                // tested when the UPDATE is assembled.
                if (chkInventoryAlert.Visibility == Visibility.Visible && chkInventoryAlert.IsChecked == true)
                {
                    intEnabledInventoryAlert = 1;
                }
                else
                {
                    intEnabledInventoryAlert = 0;
                }

                // LoadData always selects the all-warehouse radio, so this is 1 only when the user
                // has picked the sub-warehouse option since loading.
                if (rdobtnSubWarehouseAlert.Visibility==Visibility.Visible && rdobtnSubWarehouseAlert.IsChecked == true)
                {
                    intIsSubWarehouseAlert = 1;
                }
                else
                {
                    intIsSubWarehouseAlert = 0;
                }

                //purchase shipping
                if (spShippingInPurchase.Visibility == Visibility.Visible && chkEnabledShippingPurchase.IsChecked == true)
                {
                    intEnabledShippingPurchase = 1;
                }
                else
                {
                    intEnabledShippingPurchase = 0;
                }

                // When purchase tax is off, the price-inclusive flag is forced to 0. The purchase
                // tax rate below is still saved from its text box either way.
                if (chkEnabledPurchaseTax.IsChecked == true)
                {
                    intEnabledPurchaseTax = 1;
                    if (rdoPurchaseTaxInclusive.IsChecked == true)
                    {
                        intIsPurchasePriceTaxInclusive = 1;
                    }
                    else
                    {
                        intIsPurchasePriceTaxInclusive = 0;
                    }
                }
                else
                {
                    intEnabledPurchaseTax = 0;
                    intIsPurchasePriceTaxInclusive = 0;
                }

                // A blank rate leaves "0". Otherwise the trimmed text passes through
                // gFun.StandardSQLNumber, and the result is concatenated into the UPDATE unquoted
                // as a number.
                if (txtPurchaseTaxRate.Text.Trim().Length > 0)
                {
                    strPurchaseTaxRate = gFun.StandardSQLNumber(txtPurchaseTaxRate.Text.Trim());
                }

                if (chkEnabledShippingSales.IsChecked == true)
                {
                    intEnabledShippingSales = 1;
                }
                else
                {
                    intEnabledShippingSales = 0;
                }

                if (chkEnabledOtherFees.IsChecked == true)
                {
                    intEnabledOtherFees = 1;
                }
                else
                {
                    intEnabledOtherFees = 0;
                }

                int intEnabledPurchasedBySO;
                if (chkEnabledPurchasedBySalesOrder.IsChecked == true)
                {
                    intEnabledPurchasedBySO = 1;
                }
                else
                {
                    intEnabledPurchasedBySO = 0;
                }
                

                //tax
                if (chkEnabledSalesTax.IsChecked == true)
                {
                    intEnabledSalesTax = 1;
                    if (chkCanModifyTaxRate.IsChecked == true)
                    {
                        intCanModifyTaxRateWhenBilling = 1;
                    }
                    if (txtTaxRate.Text.Trim().Length > 0)
                    {
                        strTaxRate = gFun.StandardSQLNumber(txtTaxRate.Text);
                    }
                    if (spTaxWay.Visibility == Visibility.Visible)
                    {
                        if (rdobtnTaxForSingleProdct.IsChecked == true)
                        {
                            intEnabledTaxedPrice = 1;
                        }
                    }

                }
                else
                {
                    intEnabledSalesTax = 0;
                }

                // Only rdobtnSOSeperateShipData is read; its partner radio is implied. LoadData
                // sets both radios when loading.
                if (rdobtnSOSeperateShipData.IsChecked == true)
                {
                    strSOSeparateShipDate = "1";
                }
                else
                {
                    strSOSeparateShipDate = "0";
                }


                //decimal places
                strDPOfQty = cboDPOfQty.Text;
                strDPOfPrice = cboDPOfPrice.Text;
                strDPOfAmount = cboDPOfAmount.Text;
                strDPOfRate = cboDPOfConversationRate.Text;
                strDPOfUnitCost = cboDPOfUnitCost.Text;
                strDPOfTaxRate = cboDPOfTaxRate.Text;
                strDPOfExRate = cboDPOfExchangeRate.Text;

                //udf
                if (chkEnabledUDF1.IsChecked == true)
                {
                    intEnabledUDF1 = 1;
                }
                if (chkEnabledUDF2.IsChecked == true)
                {
                    intEnabledUDF2 = 1;
                }
                if (chkEnabledUDF3.IsChecked == true)
                {
                    intEnabledUDF3 = 1;
                }
                if (chkEnabledUDF4.IsChecked == true)
                {
                    intEnabledUDF4 = 1;
                }
                if (chkEnabledUDF5.IsChecked == true)
                {
                    intEnabledUDF5 = 1;
                }

                //quotation custom fileds
                if (chkEnabledQtnCustomFiled1.IsChecked == true)
                {
                    //是否有自定义表头
                    intEnabledQtnCustomField1 = 1;
                    intEnabledQtnCustomFields = 1;
                }
                if (chkEnabledQtnCustomFiled2.IsChecked == true)
                {
                    intEnabledQtnCustomField2 = 1;
                    intEnabledQtnCustomFields = 1;
                }
                if (chkEnabledQtnCustomFiled3.IsChecked == true)
                {
                    intEnabledQtnCustomField3 = 1;
                    intEnabledQtnCustomFields = 1;
                }
                if (chkEnabledQtnCustomFiled4.IsChecked == true)
                {
                    intEnabledQtnCustomField4 = 1;
                    intEnabledQtnCustomFields = 1;
                }
                if (chkEnabledQtnCustomFiled5.IsChecked == true)
                {
                    intEnabledQtnCustomField5 = 1;
                    intEnabledQtnCustomFields = 1;
                }

                //销售单自定义
                if (chkEnabledSoCustomFiled1.IsChecked == true)
                {
                    intEnabledSoCustomField1 = 1;
                    intEnabledSoCustomFields = 1;
                }
                if (chkEnabledSoCustomFiled2.IsChecked == true)
                {
                    intEnabledSoCustomField2 = 1;
                    intEnabledSoCustomFields = 1;
                }
                if (chkEnabledSoCustomFiled3.IsChecked == true)
                {
                    intEnabledSoCustomField3 = 1;
                    intEnabledSoCustomFields = 1;
                }
                if (chkEnabledSoCustomFiled4.IsChecked == true)
                {
                    intEnabledSoCustomField4 = 1;
                    intEnabledSoCustomFields = 1;
                }
                if (chkEnabledSoCustomFiled5.IsChecked == true)
                {
                    intEnabledSoCustomField5 = 1;
                    intEnabledSoCustomFields = 1;
                }

                //domestic sales bill custom fileds
                if (chkEnabledSbCustomFiled1.IsChecked == true)
                {
                    intEnabledSbCustomField1 = 1;
                    intEnabledSbCustomFields = 1;
                }
                if (chkEnabledSbCustomFiled2.IsChecked == true)
                {
                    intEnabledSbCustomField2 = 1;
                    intEnabledSbCustomFields = 1;
                }
                if (chkEnabledSbCustomFiled3.IsChecked == true)
                {
                    intEnabledSbCustomField3 = 1;
                    intEnabledSbCustomFields = 1;
                }
                if (chkEnabledSbCustomFiled4.IsChecked == true)
                {
                    intEnabledSbCustomField4 = 1;
                    intEnabledSbCustomFields = 1;
                }
                if (chkEnabledSbCustomFiled5.IsChecked == true)
                {
                    intEnabledSbCustomField5 = 1;
                    intEnabledSbCustomFields = 1;
                }


                //purchase order custom fileds
                if (chkEnabledPoCustomFiled1.IsChecked == true)
                {
                    intEnabledPoCustomField1 = 1;
                    intEnabledPoCustomFields = 1;
                }
                if (chkEnabledPoCustomFiled2.IsChecked == true)
                {
                    intEnabledPoCustomField2 = 1;
                    intEnabledPoCustomFields = 1;
                }
                if (chkEnabledPoCustomFiled3.IsChecked == true)
                {
                    intEnabledPoCustomField3 = 1;
                    intEnabledPoCustomFields = 1;
                }
                if (chkEnabledPoCustomFiled4.IsChecked == true)
                {
                    intEnabledPoCustomField4 = 1;
                    intEnabledPoCustomFields = 1;
                }
                if (chkEnabledPoCustomFiled5.IsChecked == true)
                {
                    intEnabledPoCustomField5 = 1;
                    intEnabledPoCustomFields = 1;
                }

                //purchase in  purchase custom fileds
                if (chkEnabledRiCustomFiled1.IsChecked == true)
                {
                    intEnabledRiCustomField1 = 1;
                    intEnabledRiCustomFields = 1;
                }
                if (chkEnabledRiCustomFiled2.IsChecked == true)
                {
                    intEnabledRiCustomField2 = 1;
                    intEnabledRiCustomFields = 1;
                }
                if (chkEnabledRiCustomFiled3.IsChecked == true)
                {
                    intEnabledRiCustomField3 = 1;
                    intEnabledRiCustomFields = 1;
                }
                if (chkEnabledRiCustomFiled4.IsChecked == true)
                {
                    intEnabledRiCustomField4 = 1;
                    intEnabledRiCustomFields = 1;
                }
                if (chkEnabledRiCustomFiled5.IsChecked == true)
                {
                    intEnabledRiCustomField5 = 1;
                    intEnabledRiCustomFields = 1;
                }

                // Customer PO number and payment terms are read as shown. In the domestic install
                // Permission has already unchecked payment terms, so domestic saves store 0.
                if (chkEnableCustomerPONo.IsChecked == true)
                {
                    intEnabledCustomerPONo = 1;
                }
                else
                {
                    intEnabledCustomerPONo = 0;
                }

                if (chkEnablePaymentTerms.IsChecked == true)
                {
                    intEnabledPaymentTerms = 1;
                }
                else
                {
                    intEnabledPaymentTerms = 0;
                }

                // International installs enable invoices and follow the bill-of-sale print
                // checkbox. Domestic installs store enabled_invoice 0 and
                // print_sb_when_inv_enabled 1 regardless of that checkbox.
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    intEnabledInvoice = 1;

                    if (chkPrintBillOfSale.IsChecked == true)
                    {
                        intPrintSB = 1;
                    }
                    else
                    {
                        intPrintSB = 0;
                    }
                }
                else
                {
                    intEnabledInvoice = 0;
                    intPrintSB = 1;
                }

                if (chkPrintDN.IsChecked == true)
                {
                    intPrintDN = 1;
                }
                else
                {
                    intPrintDN = 0;
                }


                // Only rdobtnNewRow is read: 1 when it is selected, 0 for any other state,
                // including neither radio selected.
                if (rdobtnNewRow.IsChecked == true)
                {
                    intNewRowWhenSelectSameItem = 1;
                }
                else
                {
                    intNewRowWhenSelectSameItem = 0;
                }

                // These two values go both into sys_para and, after the database writes succeed,
                // into the local INI through sysFun.
                int intAutoCheckNewVersionWhenStartup;
                if (chkAutoCheckNewVersionWhenStartup.IsChecked == true)
                {
                    intAutoCheckNewVersionWhenStartup = 1;
                }
                else
                {
                    intAutoCheckNewVersionWhenStartup = 0;
                }

                int intShowUpgradeBtnOnAbout;
                if (chkShowUpgradeBtnOnAbout.IsChecked == true)
                {
                    intShowUpgradeBtnOnAbout = 1;
                }
                else
                {
                    intShowUpgradeBtnOnAbout = 0;
                }
                
                if (spPickup.Visibility == Visibility.Visible)
                {
                    if (chkEnablePickup.IsChecked == true)
                    {
                        intEnabledPickup = 1;
                    }
                }

                if (chkEnableDeliveryWay.IsChecked == true)
                {
                    intEnabledDeliveryWay = 1;
                }

                if (chkEnableDeliveryDateOnInvoice.IsChecked == true)
                {
                    intEnabledDeliveryDateOnInvoice = 1;
                }


                //保存
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // Collects the parameters for the sys_para UPDATE only. Every
                            // AddSqlParameter call while building that statement must receive this
                            // list.
                            List<MySqlParameter> lstParams = new List<MySqlParameter>();

                            // Flags and numbers are concatenated as literals, while every
                            // free-text value goes through AddSqlParameter. Counted in order, the
                            // separator becomes @p0, the five goods UDF names @p1 to @p5, the Qtn
                            // names @p6 to @p10, So @p11 to @p15, Sb @p16 to @p20, Po @p21 to @p25
                            // and Ri @p26 to @p30. That makes 31 parameters.
                            strSql = "update sys_para set enabled_single_row_discount=" + strSingleRowDiscount + ",enabled_whole_discount=" + intEnabledSalesAmountAdjustment.ToString() +
                                     ",enabled_whole_discount_purchase=" + intEnabledPurchaseWholeDiscount.ToString() +
                                     ",enabled_purchase_tax=" + intEnabledPurchaseTax.ToString() +
                                     ",purchase_tax_rate=" + strPurchaseTaxRate +
                                     ",is_purchase_price_tax_inclusive=" + intIsPurchasePriceTaxInclusive.ToString() +
                                     ",enabled_sales_limit_price=" + intEnabledSalesLimitPrice.ToString() +
                                     ",default_full_payment_for_sales_bill=" + strReceiveAllPayment +
                                     ",allow_negative_inventory=" + strAllowNegativeInventory +
                                     ",enabled_double_units=" + strDblUnits +
                                     ",default_large_unit_sales=" + strDefaultLUSales +
                                     ",default_large_unit_purchase=" + strDefaultLUPurchase +
                                     ",default_large_unit_inventory=" + strDefaultLUInventory +
                                     ",enabled_barcode=" + strEnabledBarcode +
                                     ",enabled_brand=" + intEnableBrand.ToString() +
                                     ",enabled_model=" + intEnableModel.ToString() +
                                     ",enabled_spec=" + intEnableSpec.ToString() +
                                     ",enabled_multiple_spec=" + strMultipleSpec +
                                     ",enabled_goods_location=" + strGoodsLocation +
                                     ",enabled_batch_no=" + intEnabledBatchNo.ToString() +
                                     ",enabled_goods_details=" + intEnabledGoodsDetails.ToString() +
                                     ",enabled_expiration_date=" + enabled_expiration_date.ToString() +
                                     ",show_day_of_expiration_date=" + show_day_of_expiration_date.ToString() +
                                     ",expiration_date_separator=" + AddSqlParameter(lstParams, expiration_date_separator) +
                                     ",enabled_gs1_databar_expanded_composite=" + enabled_gs1_databar_expanded_composite.ToString() +
                                     ",so_separate_ship_date=" + strSOSeparateShipDate +
                                     ",qty_decimal_places=" + strDPOfQty +
                                     ",price_decimal_places=" + strDPOfPrice +
                                     ",amount_decimal_places=" + strDPOfAmount +
                                     ",conversation_rate_decimal_places=" + strDPOfRate +
                                     ",unitcost_decimal_places=" + strDPOfUnitCost +
                                     ",tax_rate_decimal_places=" + strDPOfTaxRate +
                                     ",ex_rate_decimal_places=" + strDPOfExRate +
                                     ",enabled_goods_udf1=" + intEnabledUDF1.ToString() +
                                     ",enabled_goods_udf2=" + intEnabledUDF2.ToString() +
                                     ",enabled_goods_udf3=" + intEnabledUDF3.ToString() +
                                     ",enabled_goods_udf4=" + intEnabledUDF4.ToString() +
                                     ",enabled_goods_udf5=" + intEnabledUDF5.ToString() +
                                     ",goods_udf_name1=" + AddSqlParameter(lstParams, txtUDFName1.Text) +
                                     ",goods_udf_name2=" + AddSqlParameter(lstParams, txtUDFName2.Text) +
                                     ",goods_udf_name3=" + AddSqlParameter(lstParams, txtUDFName3.Text) +
                                     ",goods_udf_name4=" + AddSqlParameter(lstParams, txtUDFName4.Text) +
                                     ",goods_udf_name5=" + AddSqlParameter(lstParams, txtUDFName5.Text) +
                                     ",enabled_qtn_custom_fields=" + intEnabledQtnCustomFields.ToString() +
                                     ",enabled_qtn_custom_field1=" + intEnabledQtnCustomField1.ToString() +
                                     ",enabled_qtn_custom_field2=" + intEnabledQtnCustomField2.ToString() +
                                     ",enabled_qtn_custom_field3=" + intEnabledQtnCustomField3.ToString() +
                                     ",enabled_qtn_custom_field4=" + intEnabledQtnCustomField4.ToString() +
                                     ",enabled_qtn_custom_field5=" + intEnabledQtnCustomField5.ToString() +
                                     ",qtn_custom_field_name1=" + AddSqlParameter(lstParams, txtQtnCustomFiled1.Text) +
                                     ",qtn_custom_field_name2=" + AddSqlParameter(lstParams, txtQtnCustomFiled2.Text) +
                                     ",qtn_custom_field_name3=" + AddSqlParameter(lstParams, txtQtnCustomFiled3.Text) +
                                     ",qtn_custom_field_name4=" + AddSqlParameter(lstParams, txtQtnCustomFiled4.Text) +
                                     ",qtn_custom_field_name5=" + AddSqlParameter(lstParams, txtQtnCustomFiled5.Text) +
                                     ",enabled_so_custom_fields=" + intEnabledSoCustomFields.ToString() +
                                     ",enabled_so_custom_field1=" + intEnabledSoCustomField1.ToString() +
                                     ",enabled_so_custom_field2=" + intEnabledSoCustomField2.ToString() +
                                     ",enabled_so_custom_field3=" + intEnabledSoCustomField3.ToString() +
                                     ",enabled_so_custom_field4=" + intEnabledSoCustomField4.ToString() +
                                     ",enabled_so_custom_field5=" + intEnabledSoCustomField5.ToString() +
                                     ",so_custom_field_name1=" + AddSqlParameter(lstParams, txtSoCustomFiled1.Text) +
                                     ",so_custom_field_name2=" + AddSqlParameter(lstParams, txtSoCustomFiled2.Text) +
                                     ",so_custom_field_name3=" + AddSqlParameter(lstParams, txtSoCustomFiled3.Text) +
                                     ",so_custom_field_name4=" + AddSqlParameter(lstParams, txtSoCustomFiled4.Text) +
                                     ",so_custom_field_name5=" + AddSqlParameter(lstParams, txtSoCustomFiled5.Text) +
                                     ",enabled_sb_custom_fields=" + intEnabledSbCustomFields.ToString() +
                                     ",enabled_sb_custom_field1=" + intEnabledSbCustomField1.ToString() +
                                     ",enabled_sb_custom_field2=" + intEnabledSbCustomField2.ToString() +
                                     ",enabled_sb_custom_field3=" + intEnabledSbCustomField3.ToString() +
                                     ",enabled_sb_custom_field4=" + intEnabledSbCustomField4.ToString() +
                                     ",enabled_sb_custom_field5=" + intEnabledSbCustomField5.ToString() +
                                     ",sb_custom_field_name1=" + AddSqlParameter(lstParams, txtSbCustomFiled1.Text) +
                                     ",sb_custom_field_name2=" + AddSqlParameter(lstParams, txtSbCustomFiled2.Text) +
                                     ",sb_custom_field_name3=" + AddSqlParameter(lstParams, txtSbCustomFiled3.Text) +
                                     ",sb_custom_field_name4=" + AddSqlParameter(lstParams, txtSbCustomFiled4.Text) +
                                     ",sb_custom_field_name5=" + AddSqlParameter(lstParams, txtSbCustomFiled5.Text) +
                                     ",enabled_po_custom_fields=" + intEnabledPoCustomFields.ToString() +
                                     ",enabled_po_custom_field1=" + intEnabledPoCustomField1.ToString() +
                                     ",enabled_po_custom_field2=" + intEnabledPoCustomField2.ToString() +
                                     ",enabled_po_custom_field3=" + intEnabledPoCustomField3.ToString() +
                                     ",enabled_po_custom_field4=" + intEnabledPoCustomField4.ToString() +
                                     ",enabled_po_custom_field5=" + intEnabledPoCustomField5.ToString() +
                                     ",po_custom_field_name1=" + AddSqlParameter(lstParams, txtPoCustomFiled1.Text) +
                                     ",po_custom_field_name2=" + AddSqlParameter(lstParams, txtPoCustomFiled2.Text) +
                                     ",po_custom_field_name3=" + AddSqlParameter(lstParams, txtPoCustomFiled3.Text) +
                                     ",po_custom_field_name4=" + AddSqlParameter(lstParams, txtPoCustomFiled4.Text) +
                                     ",po_custom_field_name5=" + AddSqlParameter(lstParams, txtPoCustomFiled5.Text) +
                                     ",enabled_ri_custom_fields=" + intEnabledRiCustomFields.ToString() +
                                     ",enabled_ri_custom_field1=" + intEnabledRiCustomField1.ToString() +
                                     ",enabled_ri_custom_field2=" + intEnabledRiCustomField2.ToString() +
                                     ",enabled_ri_custom_field3=" + intEnabledRiCustomField3.ToString() +
                                     ",enabled_ri_custom_field4=" + intEnabledRiCustomField4.ToString() +
                                     ",enabled_ri_custom_field5=" + intEnabledRiCustomField5.ToString() +
                                     ",ri_custom_field_name1=" + AddSqlParameter(lstParams, txtRiCustomFiled1.Text) +
                                     ",ri_custom_field_name2=" + AddSqlParameter(lstParams, txtRiCustomFiled2.Text) +
                                     ",ri_custom_field_name3=" + AddSqlParameter(lstParams, txtRiCustomFiled3.Text) +
                                     ",ri_custom_field_name4=" + AddSqlParameter(lstParams, txtRiCustomFiled4.Text) +
                                     ",ri_custom_field_name5=" + AddSqlParameter(lstParams, txtRiCustomFiled5.Text) +
                                     ",enabled_freight=" + intEnabledShippingPurchase.ToString() +
                                     ",enabled_sales_shipping=" + intEnabledShippingSales.ToString() +
                                     ",enabled_other_fees_sales=" + intEnabledOtherFees.ToString() +
                                     ",enabled_sales_tax=" + intEnabledSalesTax.ToString() +
                                     ",can_modify_tax_rate_when_billing=" + intCanModifyTaxRateWhenBilling.ToString() +
                                     ",tax_rate=" + strTaxRate +
                                     ",enabled_taxed_price=" + intEnabledTaxedPrice.ToString() +
                                     ",enabled_customer_po_no=" + intEnabledCustomerPONo.ToString() +
                                     ",enabled_payment_terms=" + intEnabledPaymentTerms.ToString() +
                                     ",enabled_invoice=" + intEnabledInvoice.ToString() +
                                     ",enabled_purchased_by_so=" + intEnabledPurchasedBySO.ToString() +
                                     ",enabled_delivery_status=" + strDeliveryStatus +
                                     ",auto_check_new_version_when_startup=" + intAutoCheckNewVersionWhenStartup.ToString() +
                                     ",show_upgrade_btn_on_about=" + intShowUpgradeBtnOnAbout.ToString() +
                                     ",print_sb_when_inv_enabled=" + intPrintSB.ToString() +
                                     ",print_dn=" + intPrintDN.ToString() +
                                     ",is_tax_inclusive_for_items_sales_price=" + intTaxInclusive.ToString() +
                                     ",show_currency_symbol_for_print=" + intShowCurrencySymbolForPrint.ToString() +
                                     ",enabled_multicurrency_sales=" + intEnabledMultiCurrencySales.ToString() +
                                     ",enabled_multicurrency_purchase=" + intEnabledMultiCurrencyPurchase.ToString() +
                                     ",auto_update_pp=" + intAutoUpdatePP.ToString() +
                                     ",auto_update_purchase_price=" + intAutoUpdatePurchasePrice.ToString();

                            // The inventory alert columns are appended only for licence edition
                            // type 5 or when CanUseInventoryAlert is 1. Otherwise the UPDATE
                            // leaves the stored alert settings untouched, whatever the checkbox
                            // shows.
                            if (gVar.gLicense.EditionType == 5 || gVar.gLicense.CanUseInventoryAlert == 1)
                            {
                                strSql = strSql + ",enabled_inventory_alert=" + intEnabledInventoryAlert.ToString() +
                                                  ",is_sub_warehouse_alert=" + intIsSubWarehouseAlert.ToString();
                            }


                            // This tail is always appended after the optional alert columns, so
                            // the WHERE clause stays last. The row is chosen by gVar.gstrOwnerID.
                            strSql = strSql + ",enabled_picking=" + intEnabledPickup.ToString() +
                                              ",enabled_delivery_way=" + intEnabledDeliveryWay.ToString() +
                                              ",enabled_delivery_date_on_invoice=" + intEnabledDeliveryDateOnInvoice.ToString() +
                                              ",allow_new_row_when_select_same_item=" + intNewRowWhenSelectSameItem.ToString() +
                                              ",enabled_prohibit_non_order_item=" + intEnabledProhibitNonOrderItems.ToString() +
                                              ",enabled_small_change=" + intEnabledSmallChange.ToString() +
                                              ",allow_minus_qty_qtn=" + intAllowMinusQtyQtn.ToString() +
                                              ",allow_minus_qty_so=" + intAllowMinusQtySO.ToString() +
                                              ",allow_minus_qty_inv=" + intAllowMinusQtyInv.ToString() +
                                              " where owner_id=" + gVar.gstrOwnerID;

                            // Any result of 0 or more counts as success, so an UPDATE that matches
                            // no sys_para row still lets the save continue to the price levels.
                            if (await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, null, lstParams.ToArray()) >= 0)
                            {
                                // The price-level flags are taken only from the checkboxes; the
                                // names were already validated by IsValidPriceLevelName before the
                                // transaction began.
                                if (chkEnabledUDFPrice1.IsChecked == true)
                                {
                                    intEnabledPrice1 = 1;
                                }

                                if (chkEnabledUDFPrice2.IsChecked == true)
                                {
                                    intEnabledPrice2 = 1;
                                }

                                if (chkEnabledUDFPrice3.IsChecked == true)
                                {
                                    intEnabledPrice3 = 1;
                                }

                                if (chkEnabledUDFPrice4.IsChecked == true)
                                {
                                    intEnabledPrice4 = 1;
                                }

                                if (chkEnabledUDFPrice5.IsChecked == true)
                                {
                                    intEnabledPrice5 = 1;
                                }

                                string strPriceLevel="";
                                bool blnSaved = true;

                                // Maps price slots 1 to 5 onto price_level_id 4 to 8 through intI
                                // = slot + 3; for example, slot 2 updates id 5. LoadData uses the
                                // same mapping in reverse. Every row gets is_enabled and the
                                // trimmed name, even a disabled slot. The first negative result
                                // stops the loop and leads to rollback.
                                for (int intI1 = 1; intI1 <= 5; intI1++)
                                {
                                    switch (intI1)
                                    {
                                        case 1:
                                            intEnabledPrice = intEnabledPrice1;
                                            strPriceLevel = txtUDFPriceName1.Text.Trim();
                                            break;
                                        case 2:
                                            intEnabledPrice = intEnabledPrice2;
                                            strPriceLevel = txtUDFPriceName2.Text.Trim();
                                            break;
                                        case 3:
                                            intEnabledPrice = intEnabledPrice3;
                                            strPriceLevel = txtUDFPriceName3.Text.Trim();
                                            break;
                                        case 4:
                                            intEnabledPrice = intEnabledPrice4;
                                            strPriceLevel = txtUDFPriceName4.Text.Trim();
                                            break;
                                        case 5:
                                            intEnabledPrice = intEnabledPrice5;
                                            strPriceLevel = txtUDFPriceName5.Text.Trim();
                                            break;
                                    }

                                    intI = intI1 + 3;

                                    // A new list for each row, so the name parameter is always @p0
                                    // and no parameters leak between statements.
                                    List<MySqlParameter> lstLevelParams = new List<MySqlParameter>();
                                    strSql = "update customer_price_level set is_enabled=" + intEnabledPrice.ToString() + ",price_level_name=" + AddSqlParameter(lstLevelParams, strPriceLevel) + " where owner_id= " + gVar.gstrOwnerID + " and price_level_id=" + intI.ToString();

                                    if (await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, null, lstLevelParams.ToArray()) < 0)
                                    {
                                        blnSaved = false;
                                        break;
                                    }

                                }

                                // Barcode rules are written only while spBarcodeRules is visible,
                                // and chkBarcode_Checked decides that visibility. The year prefix
                                // is type 0 and needs no text. The fixed prefix is type 1 and must
                                // be exactly four characters that gFun.IsInt accepts; for example
                                // "1234" passes, while "123" or "A123" fails.
                                if (blnSaved == true && this.spBarcodeRules.Visibility == Visibility.Visible)
                                {
                                    string strPrefix = "";
                                    int intPrefixType;
                                    if (rdoYearBarcodePrefix.IsChecked == true)
                                    {
                                        intPrefixType = 0;
                                    }
                                    else
                                    {
                                        intPrefixType = 1;
                                        strPrefix = txtPrefix.Text;
                                        if (strPrefix.Length != 4 || !gFun.IsInt(strPrefix))
                                        {
                                            MessageBox.Show(gFun.ReadTextFromLanguage("11672"));
                                            // Returning here skips CommitAsync, so the sys_para
                                            // and price-level updates already made in this
                                            // transaction are not committed. No success message
                                            // appears either.
                                            return;
                                        }
                                    }

                                    // A manual upsert: an existing max_barcode row for the owner
                                    // is updated, otherwise a new row is inserted. fixed_prefix is
                                    // written only for type 1, so switching to the year prefix
                                    // leaves an existing row's old fixed prefix in place.
                                    strSql = "select owner_id from max_barcode where owner_id="+gVar.gstrOwnerID;
                                    if(await MySqlUtil.ExistsAsync(strSql, tran))
                                    {
                                        strSql = "update max_barcode set prefix_type=" + intPrefixType.ToString();
                                        if (intPrefixType == 1)
                                        {
                                            strSql = strSql + ",fixed_prefix=" + gFun.SngQuote(strPrefix);
                                        }
                                        strSql = strSql + " where owner_id=" + gVar.gstrOwnerID;
                                    }
                                    else
                                    {
                                        strSql = "insert into max_barcode(owner_id,prefix_type";
                                        if (intPrefixType == 1)
                                        {
                                            strSql = strSql + ",fixed_prefix";
                                        }
                                        strSql = strSql + ") values(" + gVar.gstrOwnerID + "," + intPrefixType.ToString();
                                        if (intPrefixType == 1)
                                        {
                                            strSql = strSql +"," + gFun.SngQuote(strPrefix);
                                        }
                                        strSql = strSql + ")";
                                    }

                                    // A negative result marks the save as failed and the whole
                                    // transaction is rolled back. Any other result schedules
                                    // sysFun.LoadSysParaPrint to run after commit, in addition to
                                    // LoadSysParameters.
                                    if (await MySqlUtil.ExecuteNonQueryAsync(strSql, tran) < 0)
                                    {
                                        blnSaved = false;
                                    }
                                    else
                                    {
                                        needLoadPrintPara = true;
                                    }

                                }

                                // Reached only when the sys_para update, all five price-level
                                // updates and any barcode write succeeded. The two INI writes are
                                // local file writes and are not part of the database transaction.
                                if (blnSaved == true)
                                {
                                    //Write AutoCheckNewVersionWhenStartup
                                    sysFun.WriteAutoCheckNewVersionFromINI(intAutoCheckNewVersionWhenStartup);

                                    //Write ShowUpgradeBtnOnAbout
                                    sysFun.WriteShowUpgradeBtnFromINI(intShowUpgradeBtnOnAbout);

                                    success = true;
                                }
                            }

                            // A false success at this point covers a failed sys_para update, a
                            // failed price-level update or a failed barcode write, and each leads
                            // to rollback.
                            if (success == true)
                                await tran.CommitAsync();
                            else
                                await tran.RollbackAsync();
                        }
                        catch
                        {
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }

                // Runs only after commit. The print parameters are reloaded first when the barcode
                // rule was written, then the system parameters, and only then is the success
                // message shown.
                if (success == true)
                {
                    if (needLoadPrintPara == true)
                    {
                        await sysFun.LoadSysParaPrint();
                    }
                    await sysFun.LoadSysParameters();
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014") + "\n" + gFun.ReadTextFromLanguage("30273"));
                }


            }
            catch (Exception ex)
            {
                // Catches validation-stage errors such as a missing default-unit selection, as
                // well as errors rethrown after rollback, and shows them as a message. The form
                // keeps the user's edits.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills the controls in three parts: user price levels, the owner's sys_para row, and the
        /// barcode rule already held in gVar.BarcodePara. Setting IsChecked raises Checked or
        /// Unchecked on each change, so dependent boxes show or hide, with prompts suppressed while
        /// mblnFirstLoad is true. A parse failure ends the method at that point and shows a
        /// message, leaving later controls as they were.
        /// </summary>
        public async Task LoadData()
        {
            try
            {
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    // Reserved levels are excluded and rows arrive in id order. Only ids 4 to 8
                    // map to the five user slots (4 to slot 1, up to 8 to slot 5); other ids fall
                    // into default and are ignored. A slot with no row keeps whatever the controls
                    // already showed.
                    string strSql = "select * from customer_price_level where owner_id=" + gVar.gstrOwnerID + " and is_reserved =0 order by price_level_id asc ";
                    using (MySqlCommand cmd = new MySqlCommand(strSql, conn))
                    {
                        // The timeout is in seconds and applies to this command only; the sys_para
                        // command sets its own.
                        cmd.CommandTimeout = 100;
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                switch (int.Parse(dr["price_level_id"].ToString()))
                                {
                                    case 4:
                                        if (int.Parse(dr["is_enabled"].ToString()) == 1)
                                        {
                                            chkEnabledUDFPrice1.IsChecked = true;
                                            // The name box's visibility is set directly here as
                                            // well. If the checkbox already had this state, no
                                            // Checked or Unchecked event fires, and the direct
                                            // assignment still gives the right visibility.
                                            txtUDFPriceName1.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            chkEnabledUDFPrice1.IsChecked = false;
                                            txtUDFPriceName1.Visibility = Visibility.Collapsed;
                                        }
                                        txtUDFPriceName1.Text = dr["price_level_name"].ToString();
                                        break;
                                    case 5:
                                        if (int.Parse(dr["is_enabled"].ToString()) == 1)
                                        {
                                            chkEnabledUDFPrice2.IsChecked = true;
                                            txtUDFPriceName2.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            chkEnabledUDFPrice2.IsChecked = false;
                                            txtUDFPriceName2.Visibility = Visibility.Collapsed;
                                        }
                                        txtUDFPriceName2.Text = dr["price_level_name"].ToString();
                                        break;
                                    case 6:
                                        if (int.Parse(dr["is_enabled"].ToString()) == 1)
                                        {
                                            chkEnabledUDFPrice3.IsChecked = true;
                                            txtUDFPriceName3.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            chkEnabledUDFPrice3.IsChecked = false;
                                            txtUDFPriceName3.Visibility = Visibility.Collapsed;
                                        }
                                        txtUDFPriceName3.Text = dr["price_level_name"].ToString();
                                        break;
                                    case 7:
                                        if (int.Parse(dr["is_enabled"].ToString()) == 1)
                                        {
                                            chkEnabledUDFPrice4.IsChecked = true;
                                            txtUDFPriceName4.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            chkEnabledUDFPrice4.IsChecked = false;
                                            txtUDFPriceName4.Visibility = Visibility.Collapsed;
                                        }
                                        txtUDFPriceName4.Text = dr["price_level_name"].ToString();
                                        break;
                                    case 8:
                                        if (int.Parse(dr["is_enabled"].ToString()) == 1)
                                        {
                                            chkEnabledUDFPrice5.IsChecked = true;
                                            txtUDFPriceName5.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            chkEnabledUDFPrice5.IsChecked = false;
                                            txtUDFPriceName5.Visibility = Visibility.Collapsed;
                                        }
                                        txtUDFPriceName5.Text = dr["price_level_name"].ToString();
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }

                    // Only the first row is read. If the owner has no sys_para row, every control
                    // keeps its current state. Flags are parsed with int.Parse on the column text,
                    // so a NULL column, whose text is empty, throws and ends loading there.
                    strSql = "select * from sys_para where owner_id=" + gVar.gstrOwnerID;
                    using (MySqlCommand cmd = new MySqlCommand(strSql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                if (int.Parse(dr["auto_update_pp"].ToString()) == 1)
                                {
                                    chkAutoUpdatePP.IsChecked = true;
                                }
                                else
                                {
                                    chkAutoUpdatePP.IsChecked = false;
                                }

                                if (int.Parse(dr["enabled_multicurrency_purchase"].ToString()) == 1)
                                {
                                    chkMultiCurrencyPurchase.IsChecked = true;
                                }
                                else
                                {
                                    chkMultiCurrencyPurchase.IsChecked = false;
                                }

                                if (int.Parse(dr["enabled_multicurrency_sales"].ToString()) == 1)
                                {
                                    chkMultiCurrencySales.IsChecked = true;
                                }
                                else
                                {
                                    chkMultiCurrencySales.IsChecked = false;
                                }

                                if (int.Parse(dr["show_currency_symbol_for_print"].ToString()) == 1)
                                {
                                    chkShowCurrencySymbolForPrint.IsChecked = true;
                                }
                                else
                                {
                                    chkShowCurrencySymbolForPrint.IsChecked = false;
                                }

                                // The alert-type panel is collapsed in both branches and the
                                // all-warehouse radio is always selected. The stored
                                // is_sub_warehouse_alert value is therefore not reflected on
                                // screen.
                                if (int.Parse(dr["enabled_inventory_alert"].ToString()) == 1)
                                {
                                    chkInventoryAlert.IsChecked = true;
                                    spAlertType.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    chkInventoryAlert.IsChecked = false;
                                    spAlertType.Visibility = Visibility.Collapsed;
                                }
                                rdobtnAllWarehouseAlert.IsChecked = true;


                                if (int.Parse(dr["enabled_single_row_discount"].ToString()) == 1)
                                {
                                    chkSingleRowDiscount.IsChecked = true;
                                }
                                else
                                {
                                    chkSingleRowDiscount.IsChecked = false;
                                }

                                if (int.Parse(dr["enabled_whole_discount"].ToString()) == 1)
                                {
                                    chkEnabledAdjustment.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledAdjustment.IsChecked = false;
                                }

                                if (int.Parse(dr["enabled_sales_limit_price"].ToString()) == 1)
                                {
                                    chkEnabledSalesLimitPrice.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledSalesLimitPrice.IsChecked = false;
                                }

                                if (int.Parse(dr["allow_negative_inventory"].ToString()) == 1)
                                {
                                    chkAllowNegativeInventory.IsChecked = true;
                                }
                                else
                                {
                                    chkAllowNegativeInventory.IsChecked = false;
                                }

                                if (int.Parse(dr["default_full_payment_for_sales_bill"].ToString()) == 1)
                                {
                                    chkDefaultReceiveFullPayment.IsChecked = true;
                                }
                                else
                                {
                                    chkDefaultReceiveFullPayment.IsChecked = false;
                                }

                                if (int.Parse(dr["enabled_prohibit_non_order_item"].ToString()) == 1)
                                {
                                    chkEnabledProhibitNonOrderItems.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledProhibitNonOrderItems.IsChecked = false;
                                }


                                // The box is ticked only if it is currently visible. Any other
                                // state, including a stored 1, leaves it unchecked.
                                if (int.Parse(dr["enabled_small_change"].ToString()) == 1 && chkEnabledSmallChange.Visibility == Visibility.Visible)
                                {
                                    chkEnabledSmallChange.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledSmallChange.IsChecked = false;
                                }

                                if (int.Parse(dr["enabled_barcode"].ToString()) == 1)
                                {
                                    chkBarcode.IsChecked = true;
                                }
                                else
                                {
                                    chkBarcode.IsChecked = false;
                                }

                                if (int.Parse(dr["enabled_brand"].ToString()) == 1)
                                {
                                    chkBrand.IsChecked = true;
                                }
                                else
                                {
                                    chkBrand.IsChecked = false;
                                }

                                if (int.Parse(dr["enabled_model"].ToString()) == 1)
                                {
                                    chkModel.IsChecked = true;
                                }
                                else
                                {
                                    chkModel.IsChecked = false;
                                }

                                // Reset first so a stored multiple-spec flag only shows when spec
                                // itself is enabled. SetVisibleMultipleSpec is then called
                                // directly, because no Checked event fires when chkSpec already
                                // had the loaded state.
                                chkEnableMultipleSpec.IsChecked = false;
                                if (int.Parse(dr["enabled_spec"].ToString()) == 1)
                                {
                                    chkSpec.IsChecked = true;
                                    if (int.Parse(dr["enabled_multiple_spec"].ToString()) == 1)
                                    {
                                        chkEnableMultipleSpec.IsChecked = true;
                                    }
                                }
                                else
                                {
                                    chkSpec.IsChecked = false;
                                }
                                SetVisibleMultipleSpec(chkSpec.IsChecked == true);

                                if (int.Parse(dr["enabled_double_units"].ToString()) == 1)
                                {
                                    chkDblUnit.IsChecked = true;
                                }
                                else
                                {
                                    chkDblUnit.IsChecked = false;
                                }

                                // Selected by the stored text. If it matches no item id, the combo
                                // has no selection and SelectedValue stays null, and btnSave_Click
                                // needs a value there.
                                cboDefaultUnitSales.SelectedValue = dr["default_large_unit_sales"].ToString();
                                cboDefaultUnitPurchase.SelectedValue = dr["default_large_unit_purchase"].ToString();
                                cboDefaultUnitInventory.SelectedValue = dr["default_large_unit_inventory"].ToString();

                                //batch no
                                if (int.Parse(dr["enabled_batch_no"].ToString()) == 1)
                                {
                                    chkEnableBatchNo.IsChecked = true;
                                }
                                else
                                {
                                    chkEnableBatchNo.IsChecked = false;
                                }

                                if (int.Parse(dr["enabled_expiration_date"].ToString()) == 1)
                                {
                                    chkEnableExpirationDate.IsChecked = true;
                                }
                                else
                                {
                                    chkEnableExpirationDate.IsChecked = false;
                                }
                                if (int.Parse(dr["show_day_of_expiration_date"].ToString()) == 1)
                                {
                                    chkShowDayOfExpirationDate.IsChecked = true;
                                }
                                else
                                {
                                    chkShowDayOfExpirationDate.IsChecked = false;
                                }
                                if (int.Parse(dr["show_day_of_expiration_date"].ToString()) == 1)
                                {
                                    chkShowDayOfExpirationDate.IsChecked = true;
                                }
                                else
                                {
                                    chkShowDayOfExpirationDate.IsChecked = false;
                                }

                                //分隔符
                                txtExpirationDateSeparator.Text = dr["expiration_date_separator"].ToString();
                                //显示存储GS1数据
                                if (int.Parse(dr["enabled_gs1_databar_expanded_composite"].ToString()) == 1)
                                {
                                    chkEnableGS1DatabarExpandedComposite.IsChecked = true;
                                }
                                else
                                {
                                    chkEnableGS1DatabarExpandedComposite.IsChecked = false;
                                }

                                // Both radios are set explicitly. A stored 0 selects same ship
                                // date and any other value selects separate ship date.
                                if (int.Parse(dr["so_separate_ship_date"].ToString()) == 0)
                                {
                                    rdobtnSOSeperateShipData.IsChecked = false;
                                    rdobtnSOSameShipDate.IsChecked = true;
                                }
                                else
                                {
                                    rdobtnSOSeperateShipData.IsChecked = true;
                                    rdobtnSOSameShipDate.IsChecked = false;
                                }

                                //decimal places
                                cboDPOfQty.SelectedValue = dr["qty_decimal_places"].ToString();
                                cboDPOfPrice.SelectedValue = dr["price_decimal_places"].ToString();
                                cboDPOfAmount.SelectedValue = dr["amount_decimal_places"].ToString();
                                cboDPOfConversationRate.SelectedValue = dr["conversation_rate_decimal_places"].ToString();
                                cboDPOfUnitCost.SelectedValue = dr["unitcost_decimal_places"].ToString();
                                cboDPOfTaxRate.SelectedValue = dr["tax_rate_decimal_places"].ToString();
                                cboDPOfExchangeRate.SelectedValue = dr["ex_rate_decimal_places"].ToString();

                                //udf
                                if (int.Parse(dr["enabled_goods_udf1"].ToString()) == 1)
                                {
                                    chkEnabledUDF1.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledUDF1.IsChecked = false;
                                }
                                // Names are loaded whether or not the field is enabled. The name
                                // box stays collapsed unless the checkbox's Checked handler shows
                                // it.
                                txtUDFName1.Text = dr["goods_udf_name1"].ToString();

                                if (int.Parse(dr["enabled_goods_udf2"].ToString()) == 1)
                                {
                                    chkEnabledUDF2.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledUDF2.IsChecked = false;
                                }
                                txtUDFName2.Text = dr["goods_udf_name2"].ToString();

                                if (int.Parse(dr["enabled_goods_udf3"].ToString()) == 1)
                                {
                                    chkEnabledUDF3.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledUDF3.IsChecked = false;
                                }
                                txtUDFName3.Text = dr["goods_udf_name3"].ToString();

                                if (int.Parse(dr["enabled_goods_udf4"].ToString()) == 1)
                                {
                                    chkEnabledUDF4.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledUDF4.IsChecked = false;
                                }
                                txtUDFName4.Text = dr["goods_udf_name4"].ToString();

                                if (int.Parse(dr["enabled_goods_udf5"].ToString()) == 1)
                                {
                                    chkEnabledUDF5.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledUDF5.IsChecked = false;
                                }
                                txtUDFName5.Text = dr["goods_udf_name5"].ToString();

                                //quotation custom fileds
                                if (int.Parse(dr["enabled_qtn_custom_field1"].ToString()) == 1)
                                {
                                    chkEnabledQtnCustomFiled1.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledQtnCustomFiled1.IsChecked = false;
                                }
                                txtQtnCustomFiled1.Text = dr["qtn_custom_field_name1"].ToString();

                                if (int.Parse(dr["enabled_qtn_custom_field2"].ToString()) == 1)
                                {
                                    chkEnabledQtnCustomFiled2.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledQtnCustomFiled2.IsChecked = false;
                                }
                                txtQtnCustomFiled2.Text = dr["qtn_custom_field_name2"].ToString();

                                if (int.Parse(dr["enabled_qtn_custom_field3"].ToString()) == 1)
                                {
                                    chkEnabledQtnCustomFiled3.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledQtnCustomFiled3.IsChecked = false;
                                }
                                txtQtnCustomFiled3.Text = dr["qtn_custom_field_name3"].ToString();

                                if (int.Parse(dr["enabled_qtn_custom_field4"].ToString()) == 1)
                                {
                                    chkEnabledQtnCustomFiled4.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledQtnCustomFiled4.IsChecked = false;
                                }
                                txtQtnCustomFiled4.Text = dr["qtn_custom_field_name4"].ToString();

                                if (int.Parse(dr["enabled_qtn_custom_field5"].ToString()) == 1)
                                {
                                    chkEnabledQtnCustomFiled5.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledQtnCustomFiled5.IsChecked = false;
                                }
                                txtQtnCustomFiled5.Text = dr["qtn_custom_field_name5"].ToString();


                                //销售单
                                if (int.Parse(dr["enabled_so_custom_field1"].ToString()) == 1)
                                {
                                    chkEnabledSoCustomFiled1.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledSoCustomFiled1.IsChecked = false;
                                }
                                txtSoCustomFiled1.Text = dr["so_custom_field_name1"].ToString();

                                if (int.Parse(dr["enabled_so_custom_field2"].ToString()) == 1)
                                {
                                    chkEnabledSoCustomFiled2.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledSoCustomFiled2.IsChecked = false;
                                }
                                txtSoCustomFiled2.Text = dr["so_custom_field_name2"].ToString();

                                if (int.Parse(dr["enabled_so_custom_field3"].ToString()) == 1)
                                {
                                    chkEnabledSoCustomFiled3.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledSoCustomFiled3.IsChecked = false;
                                }
                                txtSoCustomFiled3.Text = dr["so_custom_field_name3"].ToString();

                                if (int.Parse(dr["enabled_so_custom_field4"].ToString()) == 1)
                                {
                                    chkEnabledSoCustomFiled4.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledSoCustomFiled4.IsChecked = false;
                                }
                                txtSoCustomFiled4.Text = dr["so_custom_field_name4"].ToString();

                                if (int.Parse(dr["enabled_so_custom_field5"].ToString()) == 1)
                                {
                                    chkEnabledSoCustomFiled5.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledSoCustomFiled5.IsChecked = false;
                                }
                                txtSoCustomFiled5.Text = dr["so_custom_field_name5"].ToString();


                                //domestic sales bill
                                if (int.Parse(dr["enabled_sb_custom_field1"].ToString()) == 1)
                                {
                                    chkEnabledSbCustomFiled1.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledSbCustomFiled1.IsChecked = false;
                                }
                                txtSbCustomFiled1.Text = dr["sb_custom_field_name1"].ToString();

                                if (int.Parse(dr["enabled_sb_custom_field2"].ToString()) == 1)
                                {
                                    chkEnabledSbCustomFiled2.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledSbCustomFiled2.IsChecked = false;
                                }
                                txtSbCustomFiled2.Text = dr["sb_custom_field_name2"].ToString();

                                if (int.Parse(dr["enabled_sb_custom_field3"].ToString()) == 1)
                                {
                                    chkEnabledSbCustomFiled3.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledSbCustomFiled3.IsChecked = false;
                                }
                                txtSbCustomFiled3.Text = dr["sb_custom_field_name3"].ToString();

                                if (int.Parse(dr["enabled_sb_custom_field4"].ToString()) == 1)
                                {
                                    chkEnabledSbCustomFiled4.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledSbCustomFiled4.IsChecked = false;
                                }
                                txtSbCustomFiled4.Text = dr["sb_custom_field_name4"].ToString();

                                if (int.Parse(dr["enabled_sb_custom_field5"].ToString()) == 1)
                                {
                                    chkEnabledSbCustomFiled5.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledSbCustomFiled5.IsChecked = false;
                                }
                                txtSbCustomFiled5.Text = dr["sb_custom_field_name5"].ToString();


                                //po
                                if (int.Parse(dr["enabled_po_custom_field1"].ToString()) == 1)
                                {
                                    chkEnabledPoCustomFiled1.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledPoCustomFiled1.IsChecked = false;
                                }
                                txtPoCustomFiled1.Text = dr["po_custom_field_name1"].ToString();

                                if (int.Parse(dr["enabled_po_custom_field2"].ToString()) == 1)
                                {
                                    chkEnabledPoCustomFiled2.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledPoCustomFiled2.IsChecked = false;
                                }
                                txtPoCustomFiled2.Text = dr["po_custom_field_name2"].ToString();

                                if (int.Parse(dr["enabled_po_custom_field3"].ToString()) == 1)
                                {
                                    chkEnabledPoCustomFiled3.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledPoCustomFiled3.IsChecked = false;
                                }
                                txtPoCustomFiled3.Text = dr["po_custom_field_name3"].ToString();

                                if (int.Parse(dr["enabled_po_custom_field4"].ToString()) == 1)
                                {
                                    chkEnabledPoCustomFiled4.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledPoCustomFiled4.IsChecked = false;
                                }
                                txtPoCustomFiled4.Text = dr["po_custom_field_name4"].ToString();

                                if (int.Parse(dr["enabled_po_custom_field5"].ToString()) == 1)
                                {
                                    chkEnabledPoCustomFiled5.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledPoCustomFiled5.IsChecked = false;
                                }
                                txtPoCustomFiled5.Text = dr["po_custom_field_name5"].ToString();

                                //ri
                                if (int.Parse(dr["enabled_ri_custom_field1"].ToString()) == 1)
                                {
                                    chkEnabledRiCustomFiled1.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledRiCustomFiled1.IsChecked = false;
                                }
                                txtRiCustomFiled1.Text = dr["ri_custom_field_name1"].ToString();

                                if (int.Parse(dr["enabled_ri_custom_field2"].ToString()) == 1)
                                {
                                    chkEnabledRiCustomFiled2.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledRiCustomFiled2.IsChecked = false;
                                }
                                txtRiCustomFiled2.Text = dr["ri_custom_field_name2"].ToString();

                                if (int.Parse(dr["enabled_ri_custom_field3"].ToString()) == 1)
                                {
                                    chkEnabledRiCustomFiled3.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledRiCustomFiled3.IsChecked = false;
                                }
                                txtRiCustomFiled3.Text = dr["Ri_custom_field_name3"].ToString();

                                if (int.Parse(dr["enabled_ri_custom_field4"].ToString()) == 1)
                                {
                                    chkEnabledRiCustomFiled4.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledRiCustomFiled4.IsChecked = false;
                                }
                                txtRiCustomFiled4.Text = dr["ri_custom_field_name4"].ToString();

                                if (int.Parse(dr["enabled_ri_custom_field5"].ToString()) == 1)
                                {
                                    chkEnabledRiCustomFiled5.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledRiCustomFiled5.IsChecked = false;
                                }
                                txtRiCustomFiled5.Text = dr["ri_custom_field_name5"].ToString();


                                // Purchase shipping is ticked only while its panel is visible.
                                // Otherwise it is unchecked even when enabled_freight is 1.
                                if (spShippingInPurchase.Visibility == Visibility.Visible && int.Parse(dr["enabled_freight"].ToString()) == 1)
                                {
                                    chkEnabledShippingPurchase.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledShippingPurchase.IsChecked = false;
                                }

                                // SetVisiblePurchaseTaxRate is called directly so the rate and
                                // inclusive panels match even when the checkbox state did not
                                // change. With purchase tax off, the exclusive radio is selected.
                                if (int.Parse(dr["enabled_purchase_tax"].ToString()) == 1)
                                {
                                    chkEnabledPurchaseTax.IsChecked = true;
                                    SetVisiblePurchaseTaxRate(true);
                                    if (int.Parse(dr["is_purchase_price_tax_inclusive"].ToString()) == 1)
                                    {
                                        rdoPurchaseTaxInclusive.IsChecked = true;
                                    }
                                    else
                                    {
                                        rdoPurchaseTaxExclusive.IsChecked = true;
                                    }

                                }
                                else
                                {
                                    chkEnabledPurchaseTax.IsChecked = false;
                                    SetVisiblePurchaseTaxRate(false);
                                    rdoPurchaseTaxExclusive.IsChecked = true;
                                }
                                // Rounded with gVar.SysPara.TaxRateDP, the value held in memory,
                                // rather than the tax-rate decimal places just selected in the
                                // combo. The rate is loaded whether or not purchase tax is
                                // enabled.
                                txtPurchaseTaxRate.Text = gFun.MyRound(decimal.Parse(dr["purchase_tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString();

                                if (int.Parse(dr["auto_update_purchase_price"].ToString()) == 1)
                                {
                                    chkAutoUpdatePurchasePrice.IsChecked = true;
                                }
                                else
                                {
                                    chkAutoUpdatePurchasePrice.IsChecked = false;
                                }

                                if (int.Parse(dr["enabled_purchased_by_so"].ToString()) == 1)
                                {
                                    chkEnabledPurchasedBySalesOrder.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledPurchasedBySalesOrder.IsChecked = false;
                                }

                                if (int.Parse(dr["is_tax_inclusive_for_items_sales_price"].ToString()) == 1)
                                {
                                    rdoSalesTaxInclusive.IsChecked = true;
                                }
                                else
                                {
                                    rdoSalesTaxExclusive.IsChecked = true;
                                }

                                // spTaxRate is set directly for the same no-event reason as
                                // elsewhere. Without the tax-method panel, the whole-document
                                // radio is selected, so btnSave_Click cannot produce
                                // enabled_taxed_price 1. When sales tax is off, the tax-method
                                // radios keep their previous state.
                                if (int.Parse(dr["enabled_sales_tax"].ToString()) == 1)
                                {
                                    chkEnabledSalesTax.IsChecked = true;
                                    spTaxRate.Visibility = Visibility.Visible;
                                    if (spTaxWay.Visibility == Visibility.Visible)
                                    {
                                        if (int.Parse(dr["enabled_taxed_price"].ToString()) == 1)
                                        {
                                            rdobtnTaxForSingleProdct.IsChecked = true;
                                        }
                                        else
                                        {
                                            rdobtnTaxForWholeDoc.IsChecked = true;
                                        }
                                    }
                                    else
                                    {
                                        rdobtnTaxForWholeDoc.IsChecked = true;
                                    }
                                }
                                else
                                {
                                    chkEnabledSalesTax.IsChecked = false;
                                    spTaxRate.Visibility = Visibility.Collapsed;
                                }

                                // Applied after the radios are settled, because
                                // rdobtnTaxForSingleProdct_Checked only fires on a change. This
                                // covers the case where the radio was already selected.
                                if (rdobtnTaxForSingleProdct.IsChecked == true)
                                {
                                    spIsSalesPriceTaxInclusive.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    spIsSalesPriceTaxInclusive.Visibility = Visibility.Collapsed;
                                }

                                // Loaded regardless of whether sales tax is enabled.
                                // btnSave_Click, however, saves 0 when sales tax is off.
                                txtTaxRate.Text = gFun.MyRound(decimal.Parse(dr["tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString();
                                if (int.Parse(dr["can_modify_tax_rate_when_billing"].ToString()) == 1)
                                {
                                    chkCanModifyTaxRate.IsChecked = true;
                                }
                                else
                                {
                                    chkCanModifyTaxRate.IsChecked = false;
                                }

                                if (int.Parse(dr["enabled_sales_shipping"].ToString()) == 1)
                                {
                                    chkEnabledShippingSales.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledShippingSales.IsChecked = false;
                                }

                                if (int.Parse(dr["enabled_other_fees_sales"].ToString()) == 1)
                                {
                                    chkEnabledOtherFees.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledOtherFees.IsChecked = false;
                                }

                                if (int.Parse(dr["enabled_customer_po_no"].ToString()) == 1)
                                {
                                    chkEnableCustomerPONo.IsChecked = true;
                                }
                                else
                                {
                                    chkEnableCustomerPONo.IsChecked = false;
                                }

                                if (int.Parse(dr["enabled_payment_terms"].ToString()) == 1)
                                {
                                    chkEnablePaymentTerms.IsChecked = true;
                                }
                                else
                                {
                                    chkEnablePaymentTerms.IsChecked = false;
                                }

                                // The domestic install always shows the bill-of-sale box as
                                // ticked, matching the 1 that btnSave_Click stores for it there.
                                if (int.Parse(dr["print_sb_when_inv_enabled"].ToString()) == 1 || gVar.gblnIsInstalledInternationalSW == false)
                                {
                                    chkPrintBillOfSale.IsChecked = true;
                                }
                                else
                                {
                                    chkPrintBillOfSale.IsChecked = false;
                                }

                                if (int.Parse(dr["print_dn"].ToString()) == 1)
                                {
                                    chkPrintDN.IsChecked = true;
                                }
                                else
                                {
                                    chkPrintDN.IsChecked = false;
                                }

                                if (int.Parse(dr["enabled_delivery_status"].ToString()) == 1)
                                {
                                    chkEnabledDeliveryStatus.IsChecked = true;
                                }
                                else
                                {
                                    chkEnabledDeliveryStatus.IsChecked = false;
                                }

                                if (int.Parse(dr["allow_new_row_when_select_same_item"].ToString()) == 1)
                                {
                                    rdobtnNewRow.IsChecked = true;
                                }
                                else
                                {
                                    rdobtnNoNewRow.IsChecked = true;
                                }

                                // sys_para is treated as the master copy: when the INI value
                                // differs, the INI is overwritten with the database value. Nothing
                                // is written when they already agree.
                                int intAutoCheckNewVersionWhenStartup = int.Parse(dr["auto_check_new_version_when_startup"].ToString());
                                if (intAutoCheckNewVersionWhenStartup == 1)
                                {
                                    chkAutoCheckNewVersionWhenStartup.IsChecked = true;
                                }
                                else
                                {
                                    chkAutoCheckNewVersionWhenStartup.IsChecked = false;
                                }
                                if (intAutoCheckNewVersionWhenStartup != sysFun.GetAutoCheckNewVersionFromINI())
                                {
                                    sysFun.WriteAutoCheckNewVersionFromINI(intAutoCheckNewVersionWhenStartup);
                                }


                                // Same database-over-INI rule for the upgrade button setting. Only
                                // a differing value triggers a write.
                                int intShowUpgradeBtnOnAbout = int.Parse(dr["show_upgrade_btn_on_about"].ToString());
                                if (intShowUpgradeBtnOnAbout == 1)
                                {
                                    chkShowUpgradeBtnOnAbout.IsChecked = true;
                                }
                                else
                                {
                                    chkShowUpgradeBtnOnAbout.IsChecked = false;
                                }
                                if (intShowUpgradeBtnOnAbout != sysFun.GetShowUpgradeBtnFromINI())
                                {
                                    sysFun.WriteShowUpgradeBtnFromINI(intShowUpgradeBtnOnAbout);
                                }

                                //商品信息
                                if (int.Parse(dr["enabled_picking"].ToString()) == 1)
                                {
                                    chkEnablePickup.IsChecked = true;
                                }
                                else
                                {
                                    chkEnablePickup.IsChecked = false;
                                }

                                if (int.Parse(dr["enabled_delivery_way"].ToString()) == 1)
                                {
                                    chkEnableDeliveryWay.IsChecked = true;
                                }
                                else
                                {
                                    chkEnableDeliveryWay.IsChecked = false;
                                }

                                if (int.Parse(dr["enabled_delivery_date_on_invoice"].ToString()) == 1)
                                {
                                    chkEnableDeliveryDateOnInvoice.IsChecked = true;
                                }
                                else
                                {
                                    chkEnableDeliveryDateOnInvoice.IsChecked = false;
                                }


                                if (int.Parse(dr["allow_minus_qty_qtn"].ToString()) == 1)
                                {
                                    chkAllowMinusQtyQtn.IsChecked = true;
                                }
                                else
                                {
                                    chkAllowMinusQtyQtn.IsChecked = false;
                                }
                                if (int.Parse(dr["allow_minus_qty_so"].ToString()) == 1)
                                {
                                    chkAllowMinusQtySO.IsChecked = true;
                                }
                                else
                                {
                                    chkAllowMinusQtySO.IsChecked = false;
                                }
                                if (int.Parse(dr["allow_minus_qty_inv"].ToString()) == 1)
                                {
                                    chkAllowMinusQtyInv.IsChecked = true;
                                }
                                else
                                {
                                    chkAllowMinusQtyInv.IsChecked = false;
                                }

                                // Called directly after the values are loaded, so the double-unit
                                // combos follow chkDblUnit even when its state did not change and
                                // no event fired.
                                SetCtrlsVisible();

                                if (int.Parse(dr["enabled_goods_details"].ToString()) == 1)
                                {
                                    chkEnableGoodsDetails.IsChecked = true;
                                }
                                else
                                {
                                    chkEnableGoodsDetails.IsChecked = false;
                                }
                            }
                        }
                    }

                    //barcode rule
                    if (gVar.BarcodePara.prefix_type == 0)
                    {
                        rdoYearBarcodePrefix.IsChecked = true;
                        spPrefix.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        rdoFixBarcodePrefix.IsChecked = true;
                        spPrefix.Visibility = Visibility.Visible;
                    }
                    txtPrefix.Text = gVar.BarcodePara.fixed_prefix;

                    // Runs after both multi-currency boxes are loaded. The Checked handlers return
                    // early while mblnFirstLoad is true, so they may not have set this visibility.
                    SetVisibleDPExRate();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Both the Checked and Unchecked handlers reapply SetCtrlsVisible from the box's current
        /// state rather than from which event fired.
        /// </summary>
        private void chkDblUnit_Checked(object sender, RoutedEventArgs e)
        {
            SetCtrlsVisible();
        }

        /// <summary>
        /// Double units drive four combos together: conversion-rate decimal places and the three
        /// default-unit combos. Hidden combos keep their selections and are still read and saved by
        /// btnSave_Click.
        /// </summary>
        private void SetCtrlsVisible()
        {
            if (chkDblUnit.IsChecked == true)
            {
                cboDPOfConversationRate.Visibility = Visibility.Visible;
                cboDefaultUnitSales.Visibility = Visibility.Visible;
                cboDefaultUnitPurchase.Visibility = Visibility.Visible;
                cboDefaultUnitInventory.Visibility = Visibility.Visible;
            }
            else
            {
                cboDPOfConversationRate.Visibility = Visibility.Collapsed;
                cboDefaultUnitSales.Visibility = Visibility.Collapsed;
                cboDefaultUnitPurchase.Visibility = Visibility.Collapsed;
                cboDefaultUnitInventory.Visibility = Visibility.Collapsed;
            }
        }

        private void chkDblUnit_Unchecked(object sender, RoutedEventArgs e)
        {
            SetCtrlsVisible();
        }

        /// <summary>
        /// Each UDF checkbox shows its name box when checked and collapses it when unchecked. The
        /// text is kept either way and saved by btnSave_Click.
        /// </summary>
        private void chkEnabledUDF1_Checked(object sender, RoutedEventArgs e)
        {
            txtUDFName1.Visibility = Visibility.Visible;
        }

        private void chkEnabledUDF1_Unchecked(object sender, RoutedEventArgs e)
        {
            txtUDFName1.Visibility = Visibility.Collapsed;
        }

        private void chkEnabledUDF2_Unchecked(object sender, RoutedEventArgs e)
        {
            txtUDFName2.Visibility = Visibility.Collapsed;
        }

        private void chkEnabledUDF2_Checked(object sender, RoutedEventArgs e)
        {
            txtUDFName2.Visibility = Visibility.Visible;
        }

        private void chkEnabledUDF3_Unchecked(object sender, RoutedEventArgs e)
        {
            txtUDFName3.Visibility = Visibility.Collapsed;
        }

        private void chkEnabledUDF3_Checked(object sender, RoutedEventArgs e)
        {
            txtUDFName3.Visibility = Visibility.Visible;
        }

        private void chkEnabledUDF4_Unchecked(object sender, RoutedEventArgs e)
        {
            txtUDFName4.Visibility = Visibility.Collapsed;
        }

        private void chkEnabledUDF4_Checked(object sender, RoutedEventArgs e)
        {
            txtUDFName4.Visibility = Visibility.Visible;
        }

        private void chkEnabledUDF5_Unchecked(object sender, RoutedEventArgs e)
        {
            txtUDFName5.Visibility = Visibility.Collapsed;
        }

        private void chkEnabledUDF5_Checked(object sender, RoutedEventArgs e)
        {
            txtUDFName5.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Uses the tax-rate decimal places currently selected as the limit passed to
        /// gFun.AllowTextBoxDecimal, and its result decides e.Handled, which suppresses the key.
        /// With no selection, no keys are filtered.
        /// </summary>
        private void txtTaxRate_KeyDown(object sender, KeyEventArgs e)
        {
            if (cboDPOfTaxRate.SelectedValue != null)
            {
                e.Handled = gFun.AllowTextBoxDecimal(sender, e, int.Parse(cboDPOfTaxRate.SelectedValue.ToString()), false);
            }
        }

        /// <summary>
        /// Only the rate panel follows this box. btnSave_Click reads the rate and tax-method values
        /// only while the box is checked.
        /// </summary>
        private void chkEnabledSalesTax_Checked(object sender, RoutedEventArgs e)
        {
            spTaxRate.Visibility = Visibility.Visible;
        }

        private void chkEnabledSalesTax_Unchecked(object sender, RoutedEventArgs e)
        {
            spTaxRate.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Price-level name boxes follow their checkboxes. LoadData also sets this visibility
        /// directly, so the two paths must stay in agreement.
        /// </summary>
        private void chkEnabledUDFPrice1_Checked(object sender, RoutedEventArgs e)
        {
            txtUDFPriceName1.Visibility = Visibility.Visible;
        }

        private void chkEnabledUDFPrice1_Unchecked(object sender, RoutedEventArgs e)
        {
            txtUDFPriceName1.Visibility = Visibility.Collapsed;
        }

        private void chkEnabledUDFPrice2_Checked(object sender, RoutedEventArgs e)
        {
            txtUDFPriceName2.Visibility = Visibility.Visible;
        }

        private void chkEnabledUDFPrice2_Unchecked(object sender, RoutedEventArgs e)
        {
            txtUDFPriceName2.Visibility = Visibility.Collapsed;
        }

        private void chkEnabledUDFPrice3_Checked(object sender, RoutedEventArgs e)
        {
            txtUDFPriceName3.Visibility = Visibility.Visible;
        }

        private void chkEnabledUDFPrice3_Unchecked(object sender, RoutedEventArgs e)
        {
            txtUDFPriceName3.Visibility = Visibility.Collapsed;
        }

        private void chkEnabledUDFPrice4_Checked(object sender, RoutedEventArgs e)
        {
            txtUDFPriceName4.Visibility = Visibility.Visible;
        }

        private void chkEnabledUDFPrice4_Unchecked(object sender, RoutedEventArgs e)
        {
            txtUDFPriceName4.Visibility = Visibility.Collapsed;
        }

        private void chkEnabledUDFPrice5_Unchecked(object sender, RoutedEventArgs e)
        {
            txtUDFPriceName5.Visibility = Visibility.Collapsed;
        }

        private void chkEnabledUDFPrice5_Checked(object sender, RoutedEventArgs e)
        {
            txtUDFPriceName5.Visibility = Visibility.Visible;
        }

        private void chkInventoryAlert_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void chkInventoryAlert_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Both purchase tax handlers go through SetVisiblePurchaseTaxRate, which LoadData also
        /// calls directly.
        /// </summary>
        private void chkEnabledPurchaseTax_Checked(object sender, RoutedEventArgs e)
        {
            SetVisiblePurchaseTaxRate(true);
        }

        /// <summary>
        /// The default rate panel and the tax-inclusive panel always share one visibility.
        /// </summary>
        private void SetVisiblePurchaseTaxRate(bool blnIsVisible)
        {
            if (blnIsVisible == true)
            {
                this.spPurchaseDefaultTaxRate.Visibility = Visibility.Visible;
                this.spIsPurchasePriceTaxInclusive.Visibility = Visibility.Visible;
            }
            else
            {
                this.spPurchaseDefaultTaxRate.Visibility = Visibility.Collapsed;
                this.spIsPurchasePriceTaxInclusive.Visibility = Visibility.Collapsed;
            }
        }

        private void chkEnabledPurchaseTax_Unchecked(object sender, RoutedEventArgs e)
        {
            SetVisiblePurchaseTaxRate(false);
        }

        /// <summary>
        /// Asks for confirmation when the box is ticked after loading. Any answer except Yes
        /// unchecks it again, which raises Unchecked and recalculates the exchange-rate combo's
        /// visibility. During loading the early return also skips SetVisibleDPExRate; LoadData
        /// calls it at the end instead.
        /// </summary>
        private void chkMultiCurrencyPurchase_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnFirstLoad == true)
                {
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("11484"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    chkMultiCurrencyPurchase.IsChecked = false;
                    return;
                }

                SetVisibleDPExRate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkMultiCurrencyPurchase_Unchecked(object sender, RoutedEventArgs e)
        {
            SetVisibleDPExRate();
        }

        /// <summary>
        /// The exchange-rate decimal places combo is shown if either purchase or sales
        /// multi-currency is on. For example, with purchase off and sales on, it is visible.
        /// </summary>
        private void SetVisibleDPExRate()
        {
            try
            {
                if (chkMultiCurrencyPurchase.IsChecked == true || chkMultiCurrencySales.IsChecked == true)
                {
                    cboDPOfExchangeRate.Visibility = Visibility.Visible;
                }
                else
                {
                    cboDPOfExchangeRate.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The null check covers a Checked event that arrives while the XAML is still being built,
        /// before the panel field is assigned.
        /// </summary>
        private void rdobtnTaxForWholeDoc_Checked(object sender, RoutedEventArgs e)
        {
            if (spIsSalesPriceTaxInclusive == null) return;
            this.spIsSalesPriceTaxInclusive.Visibility = Visibility.Collapsed;
        }

        private void rdobtnTaxForSingleProdct_Checked(object sender, RoutedEventArgs e)
        {
            if (spIsSalesPriceTaxInclusive == null) return;
            this.spIsSalesPriceTaxInclusive.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// After loading, ticking negative inventory needs a Yes answer. Any other answer unticks
        /// it, so btnSave_Click saves 0. While mblnFirstLoad is true the tick is accepted silently.
        /// </summary>
        private void chkAllowNegativeInventory_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnFirstLoad == false)
                {
                    if (MessageBox.Show(gFun.ReadTextFromLanguage("30246"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        chkAllowNegativeInventory.IsChecked = false;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Mirrors the purchase handler with its own confirmation text. Declining unchecks the box,
        /// and Unchecked then refreshes the exchange-rate combo.
        /// </summary>
        private void chkMultiCurrencySales_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnFirstLoad == true)
                {
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("11485"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    chkMultiCurrencySales.IsChecked = false;
                    return;
                }

                SetVisibleDPExRate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkMultiCurrencySales_Unchecked(object sender, RoutedEventArgs e)
        {
            SetVisibleDPExRate();
        }

        /// <summary>
        /// Opens the recalculation window modally, owned by the hosting MainWindow. Errors,
        /// including a host window of another type, are shown as a message.
        /// </summary>
        private void btnRecaculateCost_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RecalculateCostWindow win = new RecalculateCostWindow();
                win.Owner = (MainWindow)Window.GetWindow(this);
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The result of ExistHistoryData is discarded because that method re-checks the box itself
        /// when history exists.
        /// </summary>
        private async void chkEnabledAdjustment_Unchecked(object sender, RoutedEventArgs e)
        {
            await ExistHistoryData(3, sender);
        }

        /// <summary>
        /// Shows the multiple-spec box only while spec is enabled. Hiding it does not clear its
        /// tick, and btnSave_Click ignores that tick whenever spec is off.
        /// </summary>
        private void SetVisibleMultipleSpec(bool blnIsVisible)
        {
            if (blnIsVisible == true)
            {
                chkEnableMultipleSpec.Visibility = Visibility.Visible;
            }
            else
            {
                chkEnableMultipleSpec.Visibility = Visibility.Collapsed;
            }
        }

        private void chkEnableSpec_Checked(object sender, RoutedEventArgs e)
        {
            SetVisibleMultipleSpec(true);
        }

        private void chkEnableSpec_Unchecked(object sender, RoutedEventArgs e)
        {
            SetVisibleMultipleSpec(false);
        }

        /// <summary>
        /// Stops a sales charge from being turned off while existing documents use it. The column
        /// chosen by intType is tested for non-zero values in tables sb, so and sq, in that order,
        /// stopping at the first hit. For example, TYPE_OTHER_FEES checks so on the second pass
        /// with "select owner_id from so where owner_id = &lt;id&gt; and other_fees!= 0". A hit
        /// shows the message for that kind, re-ticks the sender and returns true.
        /// </summary>
        private async Task<bool>  ExistHistoryData(int intType, object sender)
        {
            string strMsg = "";
            string strKind;
            string strColumnName="";
            bool blnExistData = false;
            string strWhere;

            try
            {
                // Returns before any query while mblnFirstLoad is true, so unticking during
                // loading always sticks.
                if (mblnFirstLoad == true)
                {
                    return false;
                }
                switch (intType)
                {
                    case TYPE_SHIPPING_SALES:
                        strMsg = gFun.ReadTextFromLanguage("11569");  //存在历史单据使用销售运费，不能修改。
                        strColumnName = "shipping";
                        break;

                    case TYPE_OTHER_FEES:
                        strMsg = gFun.ReadTextFromLanguage("11568");  //存在历史单据使用销售其他费用，不能修改。
                        strColumnName = "other_fees";
                        break;
                    case TYPE_ADJUSTMENT:
                        strMsg = gFun.ReadTextFromLanguage("11563");  //存在历史单据使用销售调整，不能修改。
                        strColumnName = "adjustment";                        
                        break;
                }

                // The owner id and the fixed column name are concatenated into the filter, which
                // all three table queries share.
                strWhere = " where owner_id = " + gVar.gstrOwnerID + " and " + strColumnName + "!= 0";

                for (int intI = 1; intI <= 3; intI++)
                {
                    switch (intI)
                    {
                        case 1:
                            strKind = "sb";
                            break;
                        case 2:
                            strKind = "so";
                            break;
                        default:
                            strKind = "sq";
                            break;
                    }

                    // Each query runs without the save transaction and only asks whether any
                    // matching row exists.
                    if (await MySqlUtil.ExistsAsync("select owner_id from "+strKind+ strWhere))
                    {
                        blnExistData = true;
                        // Setting the sender back to checked undoes the user's untick. The flag
                        // saved later is then 1 again.
                        MessageBox.Show(strMsg);
                        (sender as CheckBox).IsChecked = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnExistData;
        }


        private async void chkEnabledOtherFees_Unchecked(object sender, RoutedEventArgs e)
        {
            await ExistHistoryData(TYPE_OTHER_FEES, sender);
        }

        private async void chkEnabledShippingSales_Unchecked(object sender, RoutedEventArgs e)
        {
            await ExistHistoryData(TYPE_SHIPPING_SALES, sender);
        }

        private void chkEnableMultipleSpec_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Both prefix radios guard against running before spPrefix is assigned, since Checked can
        /// fire while the XAML is still loading.
        /// </summary>
        private void rdoYearBarcodePrefix_Checked(object sender, RoutedEventArgs e)
        {
            if (spPrefix == null) return;
            spPrefix.Visibility = Visibility.Collapsed;
        }

        private void rdoFixBarcodePrefix_Checked(object sender, RoutedEventArgs e)
        {
            if (spPrefix == null) return;
            spPrefix.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Visibility comes from the multiple-spec tick or licence edition type 5, not from
        /// chkBarcode's own state. btnSave_Click writes max_barcode only while this panel is
        /// visible.
        /// </summary>
        private void chkBarcode_Checked(object sender, RoutedEventArgs e)
        {
            if (chkEnableMultipleSpec.IsChecked == true || gVar.gLicense.EditionType == 5)
            {
                spBarcodeRules.Visibility = Visibility.Visible;
            }
            else
            {
                spBarcodeRules.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Passes zero decimal places to the shared key filter. The exact four-character length is
        /// checked only when saving.
        /// </summary>
        private void txtPrefix_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, 0, false);
        }

        private void chkEnableBatchNo_Checked(object sender, RoutedEventArgs e)
        {
            SetVisibleExpirationDate();
        }

        /// <summary>
        /// The VIP test is recomputed on every call. The panel needs both a ticked batch-number box
        /// and that test to pass, so trial mode alone does not show it.
        /// </summary>
        private void SetVisibleExpirationDate()
        {
            bool blnIsVIP = sysFun.CanUseVIPFeature(1, false, false, false, false);
            if (chkEnableBatchNo.IsChecked == true && blnIsVIP == true)
            {
                spExpirationDate.Visibility = Visibility.Visible;
            }
            else
            {
                spExpirationDate.Visibility = Visibility.Collapsed;
            }
        }

        private void chkEnableBatchNo_Unchecked(object sender, RoutedEventArgs e)
        {
            SetVisibleExpirationDate();
        }

        /// <summary>
        /// 处理用户自定义字段复选框选中和取消状态切换。
        /// </summary>
        private void HandleCustomFiledCheck(int msgId, object sender,bool blnIsVisible)
        {
            if ((sender as CheckBox).Tag == null)
            {
                return;
            }

            // The Tag, not the handler name, selects the box. One handler can therefore serve
            // every checkbox of its group.
            int intIndex = int.Parse((sender as CheckBox).Tag.ToString());

            TextBox txtTextBox = null;
            switch (msgId)
            {
                case 1:
                    //采购报价单
                    switch (intIndex)
                    {
                        case 1:
                            txtTextBox = txtQtnCustomFiled1;
                            break;
                        case 2:
                            txtTextBox = txtQtnCustomFiled2;
                            break;
                        case 3:
                            txtTextBox = txtQtnCustomFiled3;
                            break;
                        case 4:
                            txtTextBox = txtQtnCustomFiled4;
                            break;
                        case 5:
                            txtTextBox = txtQtnCustomFiled5;
                            break;
                        default:
                            return;
                    }
                    break;
                case 3:
                    //销售单
                    switch (intIndex)
                    {
                        case 1:
                            txtTextBox = txtSoCustomFiled1;
                            break;
                        case 2:
                            txtTextBox = txtSoCustomFiled2;
                            break;
                        case 3:
                            txtTextBox = txtSoCustomFiled3;
                            break;
                        case 4:
                            txtTextBox = txtSoCustomFiled4;
                            break;
                        case 5:
                            txtTextBox = txtSoCustomFiled5;
                            break;
                        default:
                            return;
                    }
                    break;
                case 10:
                    //国内版销售单的发票
                    switch (intIndex)
                    {
                        case 1:
                            txtTextBox = txtSbCustomFiled1;
                            break;
                        case 2:
                            txtTextBox = txtSbCustomFiled2;
                            break;
                        case 3:
                            txtTextBox = txtSbCustomFiled3;
                            break;
                        case 4:
                            txtTextBox = txtSbCustomFiled4;
                            break;
                        case 5:
                            txtTextBox = txtSbCustomFiled5;
                            break;
                        default:
                            return;
                    }
                    break;
                case 101:
                    //采购单
                    switch (intIndex)
                    {
                        case 1:
                            txtTextBox = txtPoCustomFiled1;
                            break;
                        case 2:
                            txtTextBox = txtPoCustomFiled2;
                            break;
                        case 3:
                            txtTextBox = txtPoCustomFiled3;
                            break;
                        case 4:
                            txtTextBox = txtPoCustomFiled4;
                            break;
                        case 5:
                            txtTextBox = txtPoCustomFiled5;
                            break;
                        default:
                            return;
                    }
                    break;
                case 105:
                    //进货单
                    switch (intIndex)
                    {
                        case 1:
                            txtTextBox = txtRiCustomFiled1;
                            break;
                        case 2:
                            txtTextBox = txtRiCustomFiled2;
                            break;
                        case 3:
                            txtTextBox = txtRiCustomFiled3;
                            break;
                        case 4:
                            txtTextBox = txtRiCustomFiled4;
                            break;
                        case 5:
                            txtTextBox = txtRiCustomFiled5;
                            break;
                        default:
                            return;
                    }
                    break;
            }

            // Stays null for an unknown msgId, so nothing is changed. Only visibility is touched;
            // the name text stays and is saved by btnSave_Click.
            if (txtTextBox != null)
            {
                if (blnIsVisible)
                {
                    txtTextBox.Visibility = Visibility.Visible;
                }
                else
                {
                    txtTextBox.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Each Checked/Unchecked pair below passes one group code. The sender's Tag decides which
        /// of the group's five name boxes is shown or hidden.
        /// </summary>
        private void chkEnabledQtnCustomFiled1_Checked(object sender, RoutedEventArgs e)
        {
            HandleCustomFiledCheck(1, sender,true);
        }

        private void chkEnabledQtnCustomFiled1_Unchecked(object sender, RoutedEventArgs e)
        {
            HandleCustomFiledCheck(1, sender, false);
        }

        private void chkEnabledSoCustomFiled1_Checked(object sender, RoutedEventArgs e)
        {
            HandleCustomFiledCheck(3, sender, true);
        }

        private void chkEnabledSoCustomFiled1_Unchecked(object sender, RoutedEventArgs e)
        {
            HandleCustomFiledCheck(3, sender, false);
        }

        private void chkEnabledSbCustomFiled1_Checked(object sender, RoutedEventArgs e)
        {
            HandleCustomFiledCheck(10, sender, true);
        }

        private void chkEnabledSbCustomFiled1_Unchecked(object sender, RoutedEventArgs e)
        {
            HandleCustomFiledCheck(10, sender, false);
        }

        /// <summary>
        /// Po group code 101, routed through the same Tag lookup as the other groups.
        /// </summary>
        private void chkEnabledPoCustomFiled1_Checked(object sender, RoutedEventArgs e)
        {
            HandleCustomFiledCheck(101, sender, true);
        }

        private void chkEnabledPoCustomFiled1_Unchecked(object sender, RoutedEventArgs e)
        {
            HandleCustomFiledCheck(101, sender, false);
        }

        /// <summary>
        /// Ri group code 105. These handlers change visibility only and do not update any saved
        /// flag.
        /// </summary>
        private void chkEnabledRiCustomFiled1_Checked(object sender, RoutedEventArgs e)
        {
            HandleCustomFiledCheck(105, sender, true);
        }

        private void chkEnabledRiCustomFiled1_Unchecked(object sender, RoutedEventArgs e)
        {
            HandleCustomFiledCheck(105, sender, false);
        }
    }
}
