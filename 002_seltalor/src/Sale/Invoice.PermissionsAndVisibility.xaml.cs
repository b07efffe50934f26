/*
 * Decides which controls of the invoice editor are shown and which can be edited, based on the
 * operation type, the current user's rights in gVar.gUser and the feature switches in
 * gVar.SysPara. Permission sets most fields, grid columns and buttons and calls
 * SetVisibleSubtotal. SetVisiblePaymentBtns picks the payment panels and icons from the displayed
 * totals and may await ExistPayment. SetVisibleInventory and SetVisibleBatchNo toggle grid columns
 * from chkShowInventory and the rows in mcolGoodsChose. InitCtrls resets the goods collections,
 * loads the combo boxes and binds the grid. All methods except txtOtherFees_GotFocus catch any
 * exception and show its message in a message box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using seltalor.Util;
using MaterialDesignThemes.Wpf;
using System.Net.Http;
using System.Threading.Tasks;

namespace seltalor.Sale
{
    /// <summary>
    /// Interaction logic for Invoice.xaml
    /// </summary>
    public partial class Invoice : UserControl
    {
        /// <summary>
        /// Sets the payment panels and the add/edit payment icons. It is async void, so callers
        /// cannot await it, and any steps after the awaited ExistPayment call run only once that
        /// query finishes. It reads both the intOpType argument and the mintOpType field, which the
        /// code does not require to be equal.
        /// </summary>
        private async void SetVisiblePaymentBtns(int intOpType, bool blnRereadExistRP = false)
        {
            try
            {
                // Default state before the special cases below: paid and balance panels shown,
                // fast payment panel and both payment icons collapsed.
                spTotalPaid.Visibility = System.Windows.Visibility.Visible;

                spBalanceDue.Visibility = System.Windows.Visibility.Visible;//餘額

                spFastPayment.Visibility = System.Windows.Visibility.Collapsed;
                // When small change is enabled the pay-in-full button is hidden. Every other path
                // below leaves this choice alone except the reserved-customer branch.
                if (gVar.SysPara.EnabledSmallChange)
                {
                    btnPayInFull.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    btnPayInFull.Visibility = System.Windows.Visibility.Visible;
                }
              
                imgAddPayment.Visibility = System.Windows.Visibility.Collapsed;
                imgEditPayment.Visibility = System.Windows.Visibility.Collapsed;

                // A reserved customer gets only the fast payment panel, with the paid and balance
                // totals hidden. The method returns before any permission or amount checks.
                if (mblnIsReservedCustomer)
                {
                    spFastPayment.Visibility = System.Windows.Visibility.Visible;
                    btnPayInFull.Visibility = System.Windows.Visibility.Collapsed;

                    spTotalPaid.Visibility = System.Windows.Visibility.Collapsed;
                    spBalanceDue.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }

                // With neither add nor edit payment rights, the three controls stay collapsed.
                // They already are from the defaults above, so this step only restates that state.
                if (!CanAddPayment() && !CanEditPayment())
                {
                    spFastPayment.Visibility = System.Windows.Visibility.Collapsed;
                    imgAddPayment.Visibility = System.Windows.Visibility.Collapsed;
                    imgEditPayment.Visibility = System.Windows.Visibility.Collapsed;
                }


                // The | operator evaluates both comparisons, unlike ||. For a new invoice or one
                // created from an order, only the fast payment panel can appear; both payment
                // icons stay collapsed.
                if ((intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD) | (intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER))
                {
                    if (CanAddPayment())
                    {
                        spFastPayment.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    if (CanEditPayment())
                    {
                        // Throws if either total text is not a number the current culture can
                        // parse. The catch below then shows the error and the icons keep their
                        // defaults.
                        decimal decAmount = decimal.Parse(txtTotalAmountAfterDiscount.Text);
                        // Absolute values let return invoices with negative totals compare the
                        // same way. For example, an amount of -100 and a paid value of -40 become
                        // 100 and 40; 40 < 100, so the add icon can be shown.
                        decAmount = Math.Abs(decAmount);
                        decimal decReceived = Math.Abs(decimal.Parse(txtTotalPaid.Text));
                        // Fully paid: paid 100 against amount 100 hides the add icon. When both
                        // are 0, neither branch matches and the icon stays collapsed from the
                        // defaults.
                        if (decReceived >= decAmount && decReceived != 0)
                        {
                            imgAddPayment.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else if (CanAddPayment() && decAmount != 0 && decReceived < decAmount && mintOpType != (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                        {
                            imgAddPayment.Visibility = System.Windows.Visibility.Visible;
                        }

                        if (mintOpType != (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                        {
                            // The caller can ask for a fresh query; otherwise the cached
                            // mblnExistRP from an earlier call is used.
                            if (blnRereadExistRP)
                            {
                                mblnExistRP = await ExistPayment(mstrSbid);
                            }

                            // When a payment record exists, the edit icon is shown and the method
                            // returns. An add icon made visible a few lines above stays visible.
                            if (mblnExistRP)
                            {
                                imgEditPayment.Visibility = System.Windows.Visibility.Visible;
                                return;
                            }
                            else if (CanAddPayment() && decAmount != 0 && decReceived < decAmount)
                            {
                                imgAddPayment.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                    }



                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies edit rights and feature switches to the invoice form. A single flag from
        /// CanAddEdit(intOpType) enables or disables almost every input, so a read-only mode is
        /// produced by that flag being false.
        /// </summary>
        private void Permission(int intOpType)
        {
            try
            {
                bool blnPermission = CanAddEdit(intOpType);

                // Uses the non-short-circuit | and & operators, so every operand is evaluated. The
                // add-customer icon is set to Hidden rather than Collapsed when unavailable, which
                // keeps its layout space.
                if ((gVar.gUser.CustomerAdd == 1 | gVar.gUser.IsAdmin == 1) & blnPermission)

                {
                    imgAddCustomer.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    imgAddCustomer.Visibility = System.Windows.Visibility.Hidden;
                }


                cboCustomer.IsEnabled = blnPermission;
                txtCustomerPONo.IsEnabled = blnPermission;
                cboPaymentTerms.IsEnabled = blnPermission;
                cboDeliveryWay.IsEnabled = blnPermission;
                cboSales.IsEnabled = blnPermission;
                dateVoucher.IsEnabled = blnPermission;
                cboHour.IsEnabled = blnPermission;
                cboMinute.IsEnabled = blnPermission;
                cboSecond.IsEnabled = blnPermission;
                cboDeliveryStatus.IsEnabled = blnPermission;
                dateDelivery.IsEnabled = blnPermission;
                cboCustomerAddr.IsEnabled = blnPermission;
                cboRoute.IsEnabled = blnPermission;
                cboCustomerContact.IsEnabled = blnPermission;
                txtCustomerTel.IsEnabled = blnPermission;
                txtCustomerFax.IsEnabled = blnPermission;
                // This IsEnabled value is overwritten further down when sales tax is on. In that
                // case CanModifySalesTaxRate alone decides it, whatever blnPermission is.
                txtTaxRate.IsEnabled = blnPermission;
                txtShipping.IsEnabled = blnPermission;
                txtOtherFees.IsEnabled = blnPermission;
                txtAdjustment.IsEnabled = blnPermission;
                txtDepositDeduction.IsEnabled = blnPermission;

                // The this-payment box is locked for reserved customers and when small change is
                // enabled, even for users who may edit.
                if (mblnIsReservedCustomer | gVar.SysPara.EnabledSmallChange)
                {
                    txtThisPayment.IsEnabled = false;
                }
                else
                {
                    txtThisPayment.IsEnabled = blnPermission;
                }
                btnPayInFull.IsEnabled = blnPermission;

                cboPaymentMode.IsEnabled = blnPermission;
                txtDesc.IsEnabled = blnPermission;


                txtCustomField1.IsEnabled = blnPermission;
                txtCustomField2.IsEnabled = blnPermission;
                txtCustomField3.IsEnabled = blnPermission;
                txtCustomField4.IsEnabled = blnPermission;
                txtCustomField5.IsEnabled = blnPermission;


                // The three discount columns and the sync checkbox are reset to collapsed first,
                // so that only the branch below can reopen them.
                grd.Columns[INDEX_OFF].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_DISCOUNT_RATE].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_DISC_PRICE].Visibility = System.Windows.Visibility.Collapsed;

                chkSynDiscountRate.Visibility = System.Windows.Visibility.Collapsed;


                if (gVar.SysPara.EnabledSingleRowDiscount)
                {
                    // Discount columns appear when the user may edit sales prices, or in edit or
                    // view-only mode. International installs show the INDEX_OFF column; others
                    // show the discount rate column. The discounted price column appears in both
                    // cases.
                    if (gVar.gUser.EditSalesPrices != 0 || intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT || intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                    {
                        if (gVar.gblnIsInstalledInternationalSW)
                        {
                            grd.Columns[INDEX_OFF].Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            grd.Columns[INDEX_DISCOUNT_RATE].Visibility = System.Windows.Visibility.Visible;
                        }
                        
                        grd.Columns[INDEX_DISC_PRICE].Visibility = System.Windows.Visibility.Visible;

                        if (blnPermission)
                        {
                            chkSynDiscountRate.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            chkSynDiscountRate.Visibility = System.Windows.Visibility.Collapsed;
                        }

                    }
                }

                // Save buttons are reset before the permission branch. btnSave uses Hidden,
                // keeping its space in the layout, while btnSaveAndNew collapses.
                btnSaveAndNew.Visibility = System.Windows.Visibility.Collapsed;
                btnSave.Visibility = System.Windows.Visibility.Hidden;

                if (blnPermission)
                {
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        // The search box hint comes from a language resource key, chosen by
                        // whether barcodes are enabled.
                        HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10088"));
                    }
                    else
                    {
                        HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10863"));
                    }

                    txtKeywords.Visibility = System.Windows.Visibility.Visible;
                    btnSelectGoods.Visibility = System.Windows.Visibility.Visible;
                    btnSave.Visibility = System.Windows.Visibility.Visible;

                    // Save-and-new is only offered when adding a new invoice.
                    if (intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                    {
                        btnSaveAndNew.Visibility = System.Windows.Visibility.Visible;
                    }
                    chkSynWarehouse.Visibility = System.Windows.Visibility.Visible;
                    chkSynQTY.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = System.Windows.Visibility.Collapsed;
                    btnSelectGoods.Visibility = System.Windows.Visibility.Collapsed;


                    chkSynWarehouse.Visibility = System.Windows.Visibility.Collapsed;
                    chkSynQTY.Visibility = System.Windows.Visibility.Collapsed;
                }





                // Subtotal panels and grid price titles are set here, before the tax columns are
                // reset and reopened.
                SetVisibleSubtotal();
                grd.Columns[INDEX_TAX_RATE].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_TAX].Visibility = System.Windows.Visibility.Collapsed;

                // With sales tax on, the tax panel is shown and txtTaxRate editability follows
                // CanModifySalesTaxRate. Tax columns in the grid appear only if taxed prices are
                // also enabled.
                if (gVar.SysPara.EnabledSalesTax)
                {
                    spTaxAndRate.Visibility = System.Windows.Visibility.Visible;

                    if (gVar.SysPara.CanModifySalesTaxRate)
                    {
                        txtTaxRate.IsEnabled = true;
                    }
                    else
                    {
                        txtTaxRate.IsEnabled = false;
                    }

                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        grd.Columns[INDEX_TAX_RATE].Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[INDEX_TAX].Visibility = System.Windows.Visibility.Visible;
                    }

                }
                else
                {
                    spTaxAndRate.Visibility = System.Windows.Visibility.Collapsed;
                    // With sales tax off, the rate and total tax texts are forced to 0 while their
                    // panel is collapsed.
                    txtTaxRate.Text = "0";
                    txtTotalTax.Text = "0";
                }

                ///送貨方式
                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    cboDeliveryWay.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    cboDeliveryWay.Visibility = System.Windows.Visibility.Collapsed;
                }

                // The new-invoice button needs add rights or admin, and is never shown in
                // view-only mode.
                if ((gVar.gUser.SbAdd == 1 | gVar.gUser.IsAdmin == 1) && (intOpType != (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY))
                {
                    btnNew.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnNew.Visibility = System.Windows.Visibility.Collapsed;
                }

                // The fast payment panel is made visible here without any condition. Whichever of
                // Permission and SetVisiblePaymentBtns runs last decides its final state.
                spFastPayment.Visibility = System.Windows.Visibility.Visible;
                // Small change mode swaps the this-payment panel for the whole-small-change panel;
                // exactly one of the two is visible.
                if (gVar.SysPara.EnabledSmallChange)
                {
                    spWholeSmallChange.Visibility = System.Windows.Visibility.Visible;
                    spThisPayment.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    spWholeSmallChange.Visibility = System.Windows.Visibility.Collapsed;
                    spThisPayment.Visibility = System.Windows.Visibility.Visible;
                }
                

                // The clear-list menu item appears only when the form is editable and non-order
                // items are prohibited.
                if (blnPermission &  gVar.SysPara.EnabledProhibitNonOrderItem)
                {
                    mnuitemClearList.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    mnuitemClearList.Visibility = System.Windows.Visibility.Collapsed;
                }

                // Delivery status is never shown on a return, even when the feature is enabled.
                if (gVar.SysPara.EnabledDeliveryStatus && !mblnIsReturn)
                {
                    cboDeliveryStatus.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    cboDeliveryStatus.Visibility = System.Windows.Visibility.Collapsed;
                }
                
                
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Chooses which subtotal panels to show. With taxed prices enabled, exactly one appears:
        /// the taxed subtotal when mintIsTaxInclusive is 1, otherwise the plain subtotal. Without
        /// taxed prices, the subtotal and tax rate panels both appear.
        /// </summary>
        private void SetVisibleSubtotal()
        {
            try
            {

                spSubtotal.Visibility = System.Windows.Visibility.Collapsed;
                spTaxRate.Visibility = System.Windows.Visibility.Collapsed;
                spTaxedSubtotal.Visibility = System.Windows.Visibility.Collapsed;

                if (gVar.SysPara.EnabledSalesTaxedPrice)
                {
                    

                    if (mintIsTaxInclusive == 1)
                    {
                        spTaxedSubtotal.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        
                        spSubtotal.Visibility = System.Windows.Visibility.Visible;
                        
                    }
                }
                else
                {
                    spSubtotal.Visibility = System.Windows.Visibility.Visible;
                    spTaxRate.Visibility = System.Windows.Visibility.Visible;
                }

               
               
               
                // Retitles the unit price, discounted price and amount columns according to
                // mintIsTaxInclusive. It runs on every call, whichever panels were chosen above.
                DispalyedPriceClass.ChangeGridTitleForIsTaxInclusive(1, grd, INDEX_UNIT_PRICE, INDEX_DISC_PRICE, INDEX_AMOUNT, mintIsTaxInclusive);


            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Recalculates totals when the shipping text changes. It does nothing during first
        /// loading, when the text is empty, or when the text is not a decimal, so partial input
        /// such as "-" does not trigger UpdateTotal.
        /// </summary>
        private void txtShipping_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading == true)
                {
                    return;
                }

                if ((sender as System.Windows.Controls.TextBox).Text.Trim().Length <= 0)
                {

                    return;
                }

                if (gFun.IsDecimal((sender as System.Windows.Controls.TextBox).Text.Trim()) != true)
                {

                    return;
                }

                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Strips group separators on focus so the user edits the bare number; the LostFocus
        /// handler puts the formatting back.
        /// </summary>
        private void txtOtherFees_GotFocus(object sender, RoutedEventArgs e)
        {
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }
            /// <summary>
            /// On a return invoice, other fees are forced negative: "25" becomes "-25", while "0"
            /// stays as it is. Empty text or a lone "-" returns before the formatting step at the
            /// end, so no separator formatting is applied to them.
            /// </summary>
            private void txtOtherFees_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsReturn)
                {
                    string strOtherFees = (sender as System.Windows.Controls.TextBox).Text.Trim();

                    if (strOtherFees.Length <= 0)
                    {
                        return;
                    }

                    if (strOtherFees.Equals("-"))
                    {
                        return;
                    }


                    // Any "-" anywhere in the text skips the sign change. Text without a "-" that
                    // is not a number makes decimal.Parse throw; the catch shows the message and
                    // formatting is skipped.
                    if (!strOtherFees.Contains("-"))
                    {
                        if (decimal.Parse(strOtherFees) != 0)
                        {
                            strOtherFees = "-" + strOtherFees;
                            (sender as System.Windows.Controls.TextBox).Text = strOtherFees;
                        }
                    }

                }
                    // Runs for non-return invoices and for returns once the sign check is done. It
                    // reapplies group separators using AmountDP decimal places.
                    gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

       

        /// <summary>
        /// IsChecked is a nullable bool, so an indeterminate (null) checkbox counts as not checked.
        /// </summary>
        private bool IsVisibleOfInventory()
        {
            bool blnResult = false;

            try
            {
                if (chkShowInventory.IsChecked == true)
                {
                    blnResult = true;
                }
                else
                {
                    blnResult = false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }


            return blnResult;
        }

        /// <summary>
        /// The inventory column follows chkShowInventory. The checkbox itself is offered only in
        /// add, from-order and edit modes, using the mintOpType field; every other mode collapses
        /// it.
        /// </summary>
        private void SetVisibleInventory()
        {
            try
            {
                if (IsVisibleOfInventory())
                {
                    grd.Columns[INDEX_INVENTORY].Visibility = System.Windows.Visibility.Visible;

                }
                else
                {
                    grd.Columns[INDEX_INVENTORY].Visibility = System.Windows.Visibility.Collapsed;
                }


                switch (mintOpType)
                {
                    case (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD:
                    case (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER:
                        chkShowInventory.Visibility = System.Windows.Visibility.Visible;
                        break;

                    case (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT:
                        chkShowInventory.Visibility = System.Windows.Visibility.Visible;
                        break;

                    default:
                        chkShowInventory.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                }


            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the batch columns only when the batch feature is on and at least one chosen row
        /// has a GoodsID and EnabledBatchNo. The loop stops at the first such row.
        /// </summary>
        private void SetVisibleBatchNo()
        {
            int intIndex;
            bool blnExistEnabledBatchNo = false;
            try
            {
                

                // All four batch controls are collapsed first, so an empty goods list or one with
                // no batch items leaves them all hidden.
                chkSynBatchNo.Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_EXPIRATION_DATE].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = System.Windows.Visibility.Collapsed;

                if (gVar.SysPara.EnabledBatchNo)
                {

                    for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                    {
                        if (mcolGoodsChose[intIndex].GoodsID != null && mcolGoodsChose[intIndex].EnabledBatchNo == true)
                        {
                            blnExistEnabledBatchNo = true;
                            break;
                        }
                    }

                    if (blnExistEnabledBatchNo == true)
                    {
                        chkSynBatchNo.Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[INDEX_BATCH_NO].Visibility = System.Windows.Visibility.Visible;

                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            grd.Columns[INDEX_EXPIRATION_DATE].Visibility = System.Windows.Visibility.Visible;
                        }

                        // The batch inventory column additionally needs the inventory checkbox
                        // ticked, matching the main inventory column.
                        if (IsVisibleOfInventory())
                        {
                            grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = System.Windows.Visibility.Visible;
                        }

                    }
                    
                }
                
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets the form for a fresh load: clears the goods collections, loads combo boxes and
        /// sets control visibility from SysPara. Here the batch columns follow EnabledBatchNo
        /// alone; SetVisibleBatchNo applies the per-row rule.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {
                dateVoucher.SelectedDate = DateTime.Now;

                // Clears the shared flag for refreshing payment terms, and mintSN restarts at 0.
                gVar.NeedRefreshPaymentTerms_sb = false;
                txtDesc.MaxLength = 1000;

                mintSN = 0;

                sysFun.InitCustomFiled(INDEX_UNIT_PRICE, txtCustomField1, txtCustomField2, txtCustomField3, txtCustomField4, txtCustomField5);
                gFun.cboLoadTime(cboHour, cboMinute, cboSecond, false);

                // Awaited, so the payment mode combo is loaded before the remaining steps run.
                await PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, INDEX_UNIT_PRICE, "PAYMENT_MODE", false, false);

             

                txtAdjustment.MaxLength = sysFun.GetMaxLengthAmount();
                txtThisPayment.MaxLength = sysFun.GetMaxLengthAmount();
                txtPaymentReceived.MaxLength = sysFun.GetMaxLengthAmount();
              




                
                // The chosen, original and removed goods collections are all emptied. The grid is
                // rebound to mcolGoodsChose further down.
                mcolGoodsChose.Clear();

               
                mcolGoodsOriginal.Clear();

             
                mcolGoodsRemove.Clear();

                if (gVar.SysPara.EnabledBarcode)
                {
                    grd.Columns[INDEX_BARCODE].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_BARCODE].Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledBatchNo)
                {
                    chkSynBatchNo.Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[INDEX_BATCH_NO].Visibility = System.Windows.Visibility.Visible;

                    grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    chkSynBatchNo.Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[INDEX_BATCH_NO].Visibility = System.Windows.Visibility.Collapsed;

                    grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = System.Windows.Visibility.Collapsed;
                }

                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1, 4, 5);

                dateVoucher.SelectedDate = DateTime.Now;
                // The default delivery date is the next day, but Saturday moves it two days ahead.
                // For example, Saturday gives Monday, while Friday gives Saturday.
                if (DateTime.Now.DayOfWeek==DayOfWeek.Saturday)
                {
                    dateDelivery.SelectedDate = DateTime.Now.AddDays(2);
                }
                else
                {
                    dateDelivery.SelectedDate = DateTime.Now.AddDays(1);
                }
                
                



                spOtherPaymentInfo.Visibility = System.Windows.Visibility.Hidden;

                if (gVar.SysPara.EnabledCustomerPONo)
                {
                    txtCustomerPONo.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtCustomerPONo.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    cboPaymentTerms.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    cboPaymentTerms.Visibility = System.Windows.Visibility.Collapsed;
                }

                // Disabling shipping also sets its text to "0", so a hidden field keeps no other
                // value. Other fees follow the same pattern below.
                if (gVar.SysPara.EnabledShippingInSales)
                {
                    spShipping.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtShipping.Text = "0";
                    spShipping.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledOtherFeesSales)
                {
                    spOtherFees.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtOtherFees.Text = "0";
                    spOtherFees.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledAdjustment)
                {
                    spAdjustment.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spAdjustment.Visibility = System.Windows.Visibility.Collapsed;
                }

                //訂金
                spDeposit.Visibility = System.Windows.Visibility.Collapsed;
                spDepositDeduction.Visibility = System.Windows.Visibility.Collapsed;   



                // Setting ItemsSource to null first makes the grid rebind even though the same
                // collection instance is assigned again.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolGoodsChose;

                //人民幣時
                if (gVar.gblnIsInstalledInternationalSW== false)
                {
                    chkSynDiscountRate.Content=gFun.ReadTextFromLanguage("10943");
                }

                // Picking shows the route and delivery date controls and loads the routes; without
                // it, both are collapsed.
                if (gVar.SysPara.EnabledPicking)
                {
                    cboRoute.Visibility = System.Windows.Visibility.Visible;
                    dateDelivery.Visibility = System.Windows.Visibility.Visible;
                    RouteClass.cboLoadRoute(cboRoute, true);
                }
                else
                {
                    cboRoute.Visibility = System.Windows.Visibility.Collapsed;
                    dateDelivery.Visibility = System.Windows.Visibility.Collapsed;
                }

                //送貨方式
                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    // Delivery ways are loaded only when the feature is on; otherwise the combo
                    // keeps whatever items it already has.
                    await sysFun.LoadDeliveryWay(INDEX_UNIT_PRICE, cboDeliveryWay, true, false);
                }

               

                txtPrimary.Text = gVar.PrimaryCurrency.CurrencyCode;
                CurrencyClass.SetVisibleCurrency(mintOpType, 1, imgModifyExRate, spExRateAndEdit,
                    spWholeExRate, cboCustomer, moCSCurreny);

                if (gVar.SysPara.EnabledSalesTax)
                {
                    txtTaxRate.Text = sysFun.GetDefaultSalesTaxRate();
                }
                else
                {
                    txtTaxRate.Text = "0";
                }



                GridClass.SetListViewVisible(lsvSearchGoods);

                // mintIsTaxInclusive is updated only when the combo is visible and has a
                // selection; otherwise it keeps its previous value.
                sysFun.InitcboIsTaxInclusive(cboIsTaxInclusive, 1);
                if (cboIsTaxInclusive.Visibility == System.Windows.Visibility.Visible)
                {
                    if (cboIsTaxInclusive.SelectedValue != null)
                    {
                        mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        #region "txtBatchNo_TextChanged"
        /// <summary>
        /// When batch sync is ticked, each non-empty edit copies the trimmed text into BatchNo on
        /// every chosen row that has a GoodsID and EnabledBatchNo. Clearing the box to empty does
        /// not clear the rows.
        /// </summary>
        private void txtBatchNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if ((sender as System.Windows.Controls.TextBox).Text.Trim().Length <= 0)
                {

                    return;
                }

                int intIndex;

                string strBatchNo = (sender as System.Windows.Controls.TextBox).Text.Trim();

                if (gVar.SysPara.EnabledBatchNo)
                {
                    if (chkSynBatchNo.IsChecked == true)
                    {
                        for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                        {
                            if (mcolGoodsChose[intIndex].GoodsID != null && mcolGoodsChose[intIndex].EnabledBatchNo == true)
                            {
                                mcolGoodsChose[intIndex].BatchNo = strBatchNo;//同步批號
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        #endregion
    }
}
