/*
 * Runs the customer, currency, goods-line and deposit parts of the sales invoice screen, all
 * sharing the partial class's fields: the selected customer (moCS), its currency (moCSCurreny),
 * the goods rows (mcolGoodsChose) and the last customer id (mstrOldCustomerID). A customer change
 * flows from cboCustomer_SelectionChanged into HandlecboCustomerSelectionChange. That method fills
 * moCS, resets and reloads address and contact lists, and adjusts reserved-customer fields. It
 * then settles the currency and labels through HandleCurrency, can reprice existing rows, and
 * finally records the customer id for the next comparison. Grid cell handlers act only while their
 * focus flag is set, update the row and then call UpdateTotal. The remaining helpers read deposits
 * and payment sums from MySQL, filtered by owner id, into decimal fields that feed the deposit
 * rows and totals.
 */
using seltalor.Util;
using seltalor.Settings;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MySqlConnector;

namespace seltalor.Sale
{
    /// <summary>
    /// Interaction logic for Invoice.xaml
    /// </summary>
    public partial class Invoice : UserControl
    {
        /// <summary>
        /// Opens the goods picker after IsValidCSAndExRate passes. Returns use the INDEX_OFF price
        /// column and sales use INDEX_UNIT_PRICE. The picker also receives the warehouse of the
        /// last chosen row, the current row count and the customer's name and reserved flag.
        /// InitAsync is awaited before ShowDialog, so the window is populated before it blocks.
        /// Totals are recomputed afterwards only when mblnNeedToRefreshTotalQTY is set, and the
        /// flag is cleared again.
        /// </summary>
        private async void SelectGoods(string strKeywords = null)
        {
            string strWarehouseID = null;
            string strCSName = "";
            try
            {
                bool blnReturnValue = IsValidCSAndExRate();
                if (!blnReturnValue)
                    return;

                // The warehouse id stays null when no rows exist yet.
                if (mcolGoodsChose.Count > 0)
                    strWarehouseID = mcolGoodsChose[mcolGoodsChose.Count - 1].WarehouseID;

                Mouse.OverrideCursor = Cursors.Wait;
                var oWindow = new GoodsFolder.SelectGoodsWindow();
                oWindow.Owner = (Window)Window.GetWindow(this);
                
                // With no customer selected, the name stays empty and the reserved flag stays 0.
                int intCSReserved = 0;
                if (cboCustomer.SelectedItem != null)
                {
                    var oItem = (CSClass)cboCustomer.SelectedItem;
                    strCSName = oItem.name;
                    intCSReserved = oItem.is_reserved;
                }
                
                int intPriceIndex;
                if (mblnIsReturn)
                    intPriceIndex = INDEX_OFF;
                else
                    intPriceIndex = INDEX_UNIT_PRICE;

                int intTotalRows = 0;
                // Empty text leaves the count at 0; non-numeric text makes int.Parse throw, and
                // the catch shows that as a message box.
                if (txtTotalRows.Text.Length > 0)
                    intTotalRows = int.Parse(txtTotalRows.Text);

                // SelectedValue is dereferenced here, so a call with no customer selected throws
                // and ends in the catch below.
                await oWindow.InitAsync(this, intPriceIndex, intTotalRows, strKeywords, strWarehouseID, cboCustomer.SelectedValue.ToString(), strCSName, intCSReserved);
                oWindow.ShowDialog();

                if (mblnNeedToRefreshTotalQTY)
                {
                    UpdateTotal(false);
                    mblnNeedToRefreshTotalQTY = false;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                // Runs on every exit path, including the early return after a failed validation.
                Mouse.OverrideCursor = null;
            }
            
        }

        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            SelectGoods(txtKeywords.Text.Trim());
        }

        /// <summary>
        /// A customer is reserved when the combo value equals either gVar.CustomerIDReservedRetail
        /// or gVar.CustomerIDReservedWholesale. Reserved customers lose the address, contact,
        /// phone, fax, PO and payment-terms fields, and their payment box is locked to the
        /// discounted total. Other customers get those fields back, with PO and payment terms shown
        /// only when their system switches are on. The empty-id block runs last, so it overrides
        /// any Visible set above it.
        /// </summary>
        private void HandleReservedCustomer(string strCustomerID)
        {
            try
            {
                // int.Parse throws when the selected value is not numeric; the catch reports it.
                if (cboCustomer.SelectedValue != null &&
                  (int.Parse(cboCustomer.SelectedValue.ToString()) == gVar.CustomerIDReservedRetail || int.Parse(cboCustomer.SelectedValue.ToString()) == gVar.CustomerIDReservedWholesale)
                )
                {
                    cboCustomerAddr.Visibility = Visibility.Collapsed;  
                    cboCustomerContact.Visibility = Visibility.Collapsed;
                    txtCustomerTel.Visibility = Visibility.Collapsed;
                    txtCustomerFax.Visibility = Visibility.Collapsed;
                    txtCustomerPONo.Visibility = Visibility.Collapsed;
                    cboPaymentTerms.Visibility = Visibility.Collapsed;
                    
                    txtThisPayment.IsEnabled = false;
                    // A reserved customer always pays the full amount after discount, so this
                    // payment mirrors that total.
                    txtThisPayment.Text = txtTotalAmountAfterDiscount.Text;
                }
                else
                {
                    cboCustomerAddr.Visibility = Visibility.Visible;
                    cboCustomerContact.Visibility = Visibility.Visible;
                    txtCustomerTel.Visibility = Visibility.Visible;
                    txtCustomerFax.Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledCustomerPONo)
                        txtCustomerPONo.Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledSalesPaymentTerms)
                        cboPaymentTerms.Visibility = Visibility.Visible;

                    // Editable only when the operation type allows editing and small-change
                    // handling is off.
                    txtThisPayment.IsEnabled = CanAddEdit(mintOpType) && !gVar.SysPara.EnabledSmallChange;                    
                }

                if (gVar.SysPara.EnabledPicking)
                {                    
                    cboRoute.Visibility = Visibility.Visible;
                }
                else
                {                    
                    cboRoute.Visibility = Visibility.Collapsed;
                }

                // Hides the customer detail fields when strCustomerID is null or empty, even if
                // the branches above made them visible.
                if (strCustomerID == null || strCustomerID.Length <= 0)
                {
                    cboCustomerAddr.Visibility = Visibility.Collapsed;
                    cboRoute.Visibility = Visibility.Collapsed;
                    cboCustomerContact.Visibility = Visibility.Collapsed;
                    txtCustomerTel.Visibility = Visibility.Collapsed;
                    txtCustomerFax.Visibility = Visibility.Collapsed;
                }

                    
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// ItemsSource is detached before Items.Clear because WPF throws InvalidOperationException
        /// when clearing Items while an ItemsSource is bound.
        /// </summary>
        private void ClearAddrAndContact()
        {
            try
            {
                cboCustomerAddr.ItemsSource= null;
                cboCustomerAddr.Items.Clear();
                cboRoute.SelectedValue = null;
                    
                cboCustomerContact.ItemsSource = null;
                cboCustomerContact.Items.Clear();
                txtCustomerTel.Text = "";
                txtCustomerFax.Text = "";
            }
            catch (Exception exp)
            {
               MessageBox.Show( exp.Message);
            }           
        }

        /// <summary>
        /// Applies the same two-id test as HandleReservedCustomer without touching the UI; it
        /// returns false when nothing is selected.
        /// </summary>
        private bool IsReservedCustomer()
        {
            if (cboCustomer.SelectedValue != null &&
              (int.Parse(cboCustomer.SelectedValue.ToString()) == gVar.CustomerIDReservedRetail || int.Parse(cboCustomer.SelectedValue.ToString()) == gVar.CustomerIDReservedWholesale)
            )
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Handles a confirmed customer change. The user is asked whether to reprice only when a
        /// previous customer exists and differs, rows exist, and the operation type allows editing.
        /// A single blank row (GoodsID null) skips the prompt because there is nothing to reprice.
        /// It is async void, so every failure must be caught here.
        /// </summary>
        private async void HandlecboCustomerSelectionChange(string strCustomerID)
        {
            bool blnNeedUpdatePriceWhenChangeCS=false;
            try
            {
                if (mstrOldCustomerID != null && !mstrOldCustomerID.Equals(cboCustomer.SelectedValue) &&
                    mcolGoodsChose.Count > 0 && CanAddEdit(mintOpType)
                    )
                {
                    if (mcolGoodsChose.Count==1 && mcolGoodsChose[mcolGoodsChose.Count-1].GoodsID==null)
                    {
                    }
                    else if (MessageBox.Show(
                        gFun.ReadTextFromLanguage("11459"), gFun.ReadTextFromLanguage("30021"),
                        MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        blnNeedUpdatePriceWhenChangeCS = true;
                    }
                }

                // Clearing the customer resets the currency to the -1 "unset" marker and stops
                // here; the finally block still runs.
                if (cboCustomer.SelectedValue == null)
                {
                    moCSCurreny.CurrencyID = -1;
                    moCSCurreny.CurrencyCode = "";
                    moCSCurreny.CurrencySymbol = "";
                    return;
                }
              
                Mouse.OverrideCursor = Cursors.Wait;
                // This fills moCS from the combo, which must happen before any repricing below
                // because ReadAllPricesFromDB receives moCS.
                ShowCSOtherInfo(true);
                // Old address and contact lists are cleared before visibility is decided and
                // before new lists load, so no entries from the previous customer remain.
                ClearAddrAndContact();
                HandleReservedCustomer(strCustomerID);
                mblnIsReservedCustomer = IsReservedCustomer();

                // Reserved customers skip address and contact loading. The default address comes
                // from a per-user ini value keyed by the customer id.
                if (cboCustomer.SelectedValue == null || !mblnIsReservedCustomer)
                {
                    string strCustomerAddr = sysFun.ReadIniByIDAndUser("CUSTOMER_ADDR", strCustomerID, "");
                    await CSClass.cboLoadCustomerAddr(cboCustomerAddr, strCustomerID, strCustomerAddr);
                    await CSClass.cboLoadCustomerContact(cboCustomerContact, strCustomerID, true);
                }

                // Passing true reloads the currency from the combo. It must finish before
                // repricing, which reads moCSCurreny.
                await HandleCurrency(strCustomerID, true);
                this.SetVisiblePaymentBtns(mintOpType,false);
                                
                // Reprices every row for the new customer and currency only if the user answered
                // Yes above, then recomputes totals.
                if (blnNeedUpdatePriceWhenChangeCS)
                {
                    await SalesClass.ReadAllPricesFromDB(mcolGoodsChose, moCS, moCSCurreny,mintIsTaxInclusive);
                    UpdateTotal(false);
                }

                // Records the current customer so the next change can be compared against it.
                SetOldCustomerID();

                // new row need to add in case the customer has been changed
                if (mcolGoodsChose.Count == 0)
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 1, txtTotalRows, 1, mblnIsReturn);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                Mouse.OverrideCursor =null;
            }
        }
       
        /// <summary>
        /// Does nothing unless the user has the EditExRate right or is an admin. Otherwise it opens
        /// the exchange-rate dialog with the unit-price column, the current currency, the customer
        /// and the rows. After the dialog closes, it shows moCSCurreny.ExRate in txtExRate, leaving
        /// the box blank when the rate is 0.
        /// </summary>
        private void HandleModfiyExRate()
        {
            try
            {
                //update ex rate and unit price
                if (gVar.gUser.EditExRate == 1 || gVar.gUser.IsAdmin == 1)
                {
                    var oWindow = new Settings.CurrencyChangeExRateFromDoc();
                    oWindow.Owner = (Window)Window.GetWindow(this);
                    oWindow.InitAsync(INDEX_UNIT_PRICE,moCSCurreny,moCS,mcolGoodsChose,mintIsTaxInclusive);
                    oWindow.ShowDialog();

                    if (moCSCurreny.ExRate == 0M)
                        txtExRate.Text = "";
                    else
                        txtExRate.Text = moCSCurreny.ExRate.ToString();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Clicking the rate icon runs HandleModfiyExRate, with an extra catch for anything that
        /// escapes it.
        /// </summary>
        private void imgModifyExRate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HandleModfiyExRate();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// With multi-currency sales on, the currency can come from the customer combo when
        /// blnLoadDefaultCSCurrency is true. Any still unset (-1) is loaded from the database. The
        /// primary currency shows a rate of "1"; other currencies show their stored rate, or blank
        /// when it is 0. With multi-currency sales off, the primary currency is copied in at rate
        /// 1. Finally, the currency symbol is pushed to every amount label and every goods row.
        /// </summary>
        private async Task HandleCurrency(string strCSID, bool blnLoadDefaultCSCurrency)
        {
            try
            {
                if(gVar.SysPara.EnableMCurrencySales)
                {
                    if (blnLoadDefaultCSCurrency)
                        CurrencyClass.GetCSCurrencyFromComboBox(1, this.cboCustomer, ref moCSCurreny);

                    // -1 is the same unset marker written when the customer is cleared.
                    if (moCSCurreny.CurrencyID == -1)
                    {
                        var oLoadedCurrency = await CurrencyClass.LoadCurrencyOfCustomer(strCSID);
                        if (oLoadedCurrency == null)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11685"));
                            // Leaves labels and rows showing the previous symbols, because the
                            // updates below are skipped.
                            return;
                        }
                        moCSCurreny = oLoadedCurrency;
                    }

                    if (moCSCurreny.CurrencyID == gVar.PrimaryCurrency.CurrencyID)
                        txtExRate.Text = "1";
                    else
                    {
                        if (moCSCurreny.ExRate == 0M)
                            txtExRate.Text = null;
                        else
                            txtExRate.Text = moCSCurreny.ExRate.ToString();
                    }

                }
                else
                {
                    moCSCurreny.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    moCSCurreny.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    moCSCurreny.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    moCSCurreny.CurrencyName = gVar.PrimaryCurrency.CurrencyName;
                    moCSCurreny.FormatID = gVar.PrimaryCurrency.FormatID;
                    moCSCurreny.ExRate = 1;
                }

                // The same code is shown in two places on the form.
                txtCSCurrencyCode1.Text = moCSCurreny.CurrencyCode;
                txtCSCurrencyCode2.Text = txtCSCurrencyCode1.Text;
                    
                CurrencyClass.SetVisibleCurrency(mintOpType, 1, imgModifyExRate, 
                    spExRateAndEdit, spWholeExRate, this.cboCustomer, moCSCurreny);

                txtSymbolSubtotal.Text = moCSCurreny.CurrencySymbol;
                txtSymbolTax.Text = moCSCurreny.CurrencySymbol;
                txtSymbolTaxedSubtotal.Text = moCSCurreny.CurrencySymbol;
                txtSymbolShipping.Text = moCSCurreny.CurrencySymbol;
                txtSymbolOtherFees.Text = moCSCurreny.CurrencySymbol;
                txtSymbolDeposit.Text = moCSCurreny.CurrencySymbol;
                txtSymbolDepositDeduction.Text = moCSCurreny.CurrencySymbol;
                txtSymbolTotalPaid.Text = moCSCurreny.CurrencySymbol;
                txtCodeAndSymbolTotalAmount.Text = moCSCurreny.CurrencySymbol;
                txtSymbolAdjustment.Text = moCSCurreny.CurrencySymbol;
                txtCodeAndSymbolTotalAmountAfterDiscount.Text = moCSCurreny.CurrencySymbol;
                txtSymbolBalanceDue.Text = moCSCurreny.CurrencySymbol;

                int i;
                // Each row carries its own symbol copy, so every row must be updated after a
                // currency change.
                for (i = 0; i < mcolGoodsChose.Count; i++)
                    mcolGoodsChose[i].CurrencySymbol = moCSCurreny.CurrencySymbol;
               
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        
        /// <summary>
        /// A null selection stores null, which later makes HandlecboCustomerSelectionChange skip
        /// the reprice prompt.
        /// </summary>
        private void SetOldCustomerID()
        {
            try
            {
                if (cboCustomer.SelectedValue != null)
                    mstrOldCustomerID = cboCustomer.SelectedValue.ToString();
                else
                    mstrOldCustomerID = null;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }           
        }

        /// <summary>
        /// Copies the selected combo item into moCS and shows its price type. The customer's
        /// default delivery way and payment terms are applied only when the call comes from a combo
        /// selection and the matching feature is on. A call with false leaves those two combos as
        /// they are.
        /// </summary>
        private void ShowCSOtherInfo(bool blnIsFromComboBoxSelection)
        {
            try
            {
                if (cboCustomer.SelectedItem != null)
                {
                    moCS = (CSClass)cboCustomer.SelectedItem;                   
                    txtPriceType.Text = SalesClass.GetPriceTypeName(moCS.price_level_id);
                    
                    if (blnIsFromComboBoxSelection && gVar.SysPara.EnabledDeliveryWay)
                    {
                        cboDeliveryWay.SelectedValue = moCS.delivery_way_id;
                    }
                    if (blnIsFromComboBoxSelection && gVar.SysPara.EnabledSalesPaymentTerms)
                    {
                        cboPaymentTerms.SelectedValue = moCS.payment_terms_id;
                    } 
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        
        /// <summary>
        /// With picking on, it looks up the route stored for this owner, customer and address. It
        /// selects that route only when a non-empty id comes back, otherwise leaving cboRoute
        /// unchanged. With picking off, it clears the route.
        /// </summary>
        private async Task ShowRoute(string strCustomerID, string strAddrID)
        {            
            try
            {
                if (gVar.SysPara.EnabledPicking)
                {
                    string strRouteID = await MySqlUtil.GetSingleValueAsync("select route_id from customer_supplier_addr where owner_id=@owner_id" + 
                        " and customer_supplier_id=@customer_supplier_id and address_id=@address_id", null, null,
                        new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                        new MySqlParameter("@customer_supplier_id", strCustomerID),
                        new MySqlParameter("@address_id", strAddrID));
                    if (strRouteID != null && strRouteID.Length>0)
                        cboRoute.SelectedValue = strRouteID;
                }
                else
                {
                    cboRoute.SelectedValue = null;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Ignored during first-time loading. A cleared selection resets the currency, address,
        /// contact, price type, payment terms and delivery way, and drops a lone blank goods row,
        /// leaving the list empty. A real selection is processed only while mblnFocusCS is set.
        /// </summary>
        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading)
                    return;

                if (cboCustomer.SelectedValue == null)
                {
                    moCSCurreny.CurrencyID = -1;
                    moCSCurreny.CurrencyCode = "";
                    moCSCurreny.CurrencySymbol = "";

                    cboCustomerAddr.SelectedIndex = -1;
                    cboCustomerContact.SelectedIndex = -1;

                    txtPriceType.Text = "";
                    txtCSCurrencyCode1.Text = "";

                    cboPaymentTerms.SelectedIndex=-1;
                    cboDeliveryWay.SelectedIndex = -1;
                    if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID==null)
                       mcolGoodsChose.Clear();
                    return;
                }
                if (!mblnFocusCS)
                    return;

                var strCustomerID = cboCustomer.SelectedValue.ToString();
                // The async void call is not awaited, so this handler returns before loading
                // finishes; its errors are caught inside the called method.
                HandlecboCustomerSelectionChange(strCustomerID);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

        }

        /// <summary>
        /// Leaving the price box clears its focus flag, reformats the text with group separators at
        /// PriceDP decimals, and recomputes totals with true.
        /// </summary>
        private void txtDisplayedPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusUnitPrice=false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.PriceDP);
            UpdateTotal(true);       
        }

        /// <summary>
        /// Acts only while the quantity box has focus, so text set while mblnFocusQty is clear does
        /// not recalculate the row. The sync-quantity checkbox, return mode and tax-inclusive flag
        /// are passed to the row calculation.
        /// </summary>
        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusQty)
                    return;

                DispalyedPriceClass.txtQty_TextChanged(sender, ref mcolGoodsChose, chkSynQTY.IsChecked == true, mblnIsReturn, mintIsTaxInclusive, 1);
                UpdateTotal(false);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Follows the same focus-flag rule as the quantity handler, using mblnFocusDiscPrice.
        /// </summary>
        private void txtDisplayedDiscPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusDiscPrice)
                    return;

                DispalyedPriceClass.txtDisplayedDiscPrice_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, 1);
                UpdateTotal(false);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Follows the same focus-flag rule, using mblnFocusAmount. Return mode is passed so the
        /// row calculation can account for it.
        /// </summary>
        private void txtDisplayedAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusAmount)
                    return;

                DispalyedPriceClass.txtDisplayedAmount_TextChanged(sender, ref mcolGoodsChose, mblnIsReturn, mintIsTaxInclusive, 1);                
                UpdateTotal(false);

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Skips a lone "-" and empty text, so partial input does not reach UpdateTotal. For
        /// example, typing "-5" recomputes only once the "5" arrives.
        /// </summary>
        private void txtAdjustment_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusAdjustment)
                    return;
                if ((sender as TextBox).Text.Trim().ToString().Equals("-"))
                    return;
                if ((sender as TextBox).Text.Trim().Length <= 0)
                    return;
                UpdateTotal(true);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

      
        /// <summary>
        /// Switches the unit of the clicked row, using the customer and currency for pricing, then
        /// recomputes totals.
        /// </summary>
        private async void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                await SalesClass.HandleSwitchUnit(sender, mcolGoodsChose, moCS, moCSCurreny,mintIsTaxInclusive);
                UpdateTotal(false);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Removes the row whose SN matches the clicked image's Tag, stopping at the first match. A
        /// lone blank row cannot be removed and produces a message instead.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11618"));
                    return;
                }
                int i;

                string strSN = (sender as Image).Tag.ToString();
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {   
                        // In operation type 2, a removed row that has a GoodsID is kept in
                        // mcolGoodsRemove; blank rows are not kept.
                        if ((mintOpType == 2) && (mcolGoodsChose[i].GoodsID != null))
                        {                            
                            mcolGoodsRemove.Add(mcolGoodsChose[i]);
                        }
                        mcolGoodsChose.RemoveAt(i);
                        // Keeps at least one blank row so the grid is never empty after a removal.
                        if (mcolGoodsChose.Count == 0)
                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 1, txtTotalRows, 1, mblnIsReturn);

                        // Row numbers are rebuilt before totals so the grid shows consecutive
                        // numbers.
                        sysFun.UpdateAllRowNo(mcolGoodsChose);
                        UpdateTotal(false);
                        SetVisibleBatchNo();
                        break;
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Returns the largest sbid among bills for this owner created by the current user. It
        /// returns null if the query fails after the error is shown.
        /// </summary>
        private async Task<string> GetLatestBillIDAfterAddNew()
        {
            string strSbid = null;
            try
            {                
                string strSQL;
                strSQL = "select max(sbid) as max_id from sb " + 
                    " where owner_id=@owner_id and created_by="+gVar.gUser.UserID.ToString();
                strSbid = await MySqlUtil.GetSingleValueAsync(strSQL, null, null,
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID));                 
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            return strSbid;
        }

        /// <summary>
        /// The print panel depends on the SbPrint right or admin status. Outside return mode, the
        /// SB and DN print options each need their feature switch plus print rights. For example,
        /// SB off and DN on counts 1 hidden option, so ppMore stays visible; only 2 hidden options
        /// hide it. Operation types 2 and 3 show the number area, choosing invoice or bill number
        /// by international install and return mode. Type 5 shows the order voucher number instead.
        /// </summary>
        private void SetCtrlsVisible(int intOpType)
        {
            int intNoVisible = 0;
            try
            {
                bool blnIsHasPrintPrivilege = gVar.gUser.SbPrint == 1 || gVar.gUser.IsAdmin == 1;
                if (blnIsHasPrintPrivilege)
                    spPrint.Visibility = Visibility.Visible;
                else
                    spPrint.Visibility = Visibility.Collapsed;

                if (mblnIsReturn)
                {
                    ppMore.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (gVar.gblnIsInstalledInternationalSW && gVar.SysPara.EnabledPrintSB && blnIsHasPrintPrivilege)
                        spPrintSB.Visibility = Visibility.Visible;
                    else
                    {
                        spPrintSB.Visibility = Visibility.Collapsed;
                        intNoVisible = intNoVisible + 1;
                    }

                    if (gVar.SysPara.EnabledPrintDN && blnIsHasPrintPrivilege)
                        spPrintDN.Visibility = Visibility.Visible;
                    else
                    {
                        spPrintDN.Visibility = Visibility.Collapsed;
                        intNoVisible = intNoVisible + 1;
                    }

                    if (intNoVisible == 2)
                        ppMore.Visibility = Visibility.Collapsed;
                    else
                        ppMore.Visibility = Visibility.Visible;
                }//end if (mblnIsReturn)              

                // Set before the switch, so any operation type not listed keeps the number area
                // hidden.
                spNo.Visibility = Visibility.Collapsed;
                switch (intOpType)
                {
                    case 1:
                        spNo.Visibility = Visibility.Collapsed;
                        break;
                    case 2:
                    case 3:
                        spNo.Visibility = Visibility.Visible;
                        spBillNo.Visibility = Visibility.Visible;
                        if (gVar.gblnIsInstalledInternationalSW)
                        {
                            if (mblnIsReturn)
                            {
                                spInvoiceNo.Visibility = Visibility.Collapsed;
                                spBillNo.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                spInvoiceNo.Visibility = Visibility.Visible;
                                spBillNo.Visibility = Visibility.Collapsed;
                            }                                
                        }
                        else
                            spInvoiceNo.Visibility = Visibility.Collapsed;
                        break;
                    case 5:
                        spNo.Visibility = Visibility.Visible;
                        spBillNo.Visibility = Visibility.Collapsed;
                        spInvoiceNo.Visibility = Visibility.Collapsed;
                        spOrderVoucherNo.Visibility = Visibility.Visible;
                        break;
                }

                // The order-quantity columns appear only for operation type 5.
                SetGridOrderQtyVisible(intOpType == 5);

                // The time row is hidden for operation types 1 and 5 and shown for all others.
                if (intOpType == 1 || intOpType == 5)
                {
                    spTime.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spTime.Visibility = Visibility.Visible;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// Columns 7 to 9 are toggled together, and column 6's header switches between two language
        /// texts. These are fixed indexes, so reordering the grid's columns changes which columns
        /// they hit. The SO number column shows when several SOs are involved or the SO id is
        /// valid.
        /// </summary>
        private void SetGridOrderQtyVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    grd.Columns[7].Visibility = Visibility.Visible;
                    grd.Columns[8].Visibility = Visibility.Visible;
                    grd.Columns[9].Visibility = Visibility.Visible;

                    grd.Columns[6].Header=gFun.ReadTextFromLanguage("10531");
                }
                else
                {
                    grd.Columns[7].Visibility = Visibility.Collapsed;
                    grd.Columns[8].Visibility = Visibility.Collapsed;
                    grd.Columns[9].Visibility = Visibility.Collapsed;
                    grd.Columns[6].Header = gFun.ReadTextFromLanguage("10100");
                }

                if (mblnIsMultipleSO || IsValidSOID())
                    grd.Columns[INDEX_SO_NO].Visibility = Visibility.Visible;
                else
                    grd.Columns[INDEX_SO_NO].Visibility = Visibility.Collapsed;                
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Passes the global refresh flag to the loader and then clears it, so only the first load
        /// after the flag is set asks for a refresh.
        /// </summary>
        private async Task LoadSalesperson()
        {
            try
            {                
                await sysFun.cboLoadSalespersons(8, cboSales, mintOpType, gVar.NeedRefreshSalespersonInvoice);
                if (gVar.NeedRefreshSalespersonInvoice)
                    gVar.NeedRefreshSalespersonInvoice = false;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Runs only for a positive numeric soid; "0" or empty is skipped, and a non-numeric value
        /// throws inside int.Parse and is reported. The deposit is reset to 0 first, so an order
        /// with no value stays at 0. The deposit balance is then fetched for the current bill.
        /// </summary>
        private async Task LoadDepositFromDB(string soid)
        {
            try
            {
                if (soid != null && soid.Length > 0 && int.Parse(soid) > 0)
                {
                    mdecOrderDeposit = 0;
                    string strCount = await MySqlUtil.GetSingleValueAsync("select deposit from so " +
                        " where soid=@soid and owner_id=@owner_id", null, null,
                        new MySqlParameter("@soid", soid),
                        new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                    if (strCount != null)
                        mdecOrderDeposit = decimal.Parse(strCount);

                    await GetDepositeBalance(mintOpType, soid, mstrSbid);
                    
                }

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }            
        }
        

        /// <summary>
        /// Resets the received amount to 0 before querying, so a missing or empty value leaves 0. A
        /// found value is rounded with gFun.MyRound to AmountDP places.
        /// </summary>
        private async Task GetAmountReceivedFromDB( string strSbid)
        {
            try
            {
                mdecTotalAmountReceived = 0;
                string strTotalAmount = await MySqlUtil.GetSingleValueAsync("select amount_received from sb" +
                    " where sbid=@sbid and owner_id=@owner_id", null, null,
                    new MySqlParameter("@sbid", strSbid),
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                if (strTotalAmount != null && strTotalAmount.Length > 0)
                    mdecTotalAmountReceived = gFun.MyRound(decimal.Parse(strTotalAmount), gVar.SysPara.AmountDP);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        
        /// <summary>
        /// Stays 0 unless the SO id is valid. It sums this bill's linked payments, leaving out
        /// document types 6 and INDEX_UDF1, and rounds to AmountDP. An empty or null sum leaves 0.
        /// </summary>
        private async Task GetTotalPaidExceptDepositDeduction(string strSbid)
        {
            try
            {
                mdecTotalPaidExceptDepositDeduction = 0;
                if (IsValidSOID())
                {
                    string strSQL = "select sum(payment) as total_payment from receive_payement_vs_invoice where sbid=@sbid and owner_id=@owner_id" + 
                        " and from_doc_type_id not in (6," + INDEX_UDF1.ToString() + ")";
                    string strTotalPaymentExceptDesposit = await MySqlUtil.GetSingleValueAsync(strSQL, null, null,
                        new MySqlParameter("@sbid", strSbid),
                        new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                    if (strTotalPaymentExceptDesposit != null && strTotalPaymentExceptDesposit.Length > 0)
                        mdecTotalPaidExceptDepositDeduction = gFun.MyRound(decimal.Parse(strTotalPaymentExceptDesposit), gVar.SysPara.AmountDP);
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Sums this bill's linked payments, also leaving out document types 3 and 4. The sum is
        /// not rounded, and no SO check applies. The field is written only after the query returns,
        /// so a failure keeps its previous value.
        /// </summary>
        private async Task GetTotalPaidExceptThisPayAndDepositDeduction(string strSbid)
        {
            try
            {
                string strSQL;
                strSQL = "select sum(payment) from receive_payement_vs_invoice " + 
                    " where owner_id=@owner_id and sbid=@sbid" +
                    " and from_doc_type_id not in (3,4,6,"+INDEX_UDF1.ToString()+")";
                string strTotalPayment=await MySqlUtil.GetSingleValueAsync(strSQL, null, null,
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                    new MySqlParameter("@sbid", strSbid));
                if (strTotalPayment != null && strTotalPayment.Length > 0)
                    mdecTotalPaidExceptThisPayAndDepositDeduction = decimal.Parse(strTotalPayment);
                else
                    mdecTotalPaidExceptThisPayAndDepositDeduction = 0;

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Deposit and deduction rows are shown together, and only when the SO id is valid and
        /// mdecOrderDeposit is above 0. Because that value is set by LoadDepositFromDB, the rows
        /// reflect whatever that last load stored.
        /// </summary>
        private void SetVisibleDeposit()
        {
            try
            {
                if (IsValidSOID() && mdecOrderDeposit > 0)
                {
                    spDeposit.Visibility = Visibility.Visible;
                    spDepositDeduction.Visibility = Visibility.Visible;
                }
                else
                {
                    spDeposit.Visibility = Visibility.Collapsed;
                    spDepositDeduction.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }       
    }
}
