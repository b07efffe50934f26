/*
 * Event handlers for a purchase receipt screen. They filter keystrokes in numeric boxes and turn
 * quantities and payments negative on return documents. They keep the per-line freight, batch and
 * tax values in mcolGoodsChose in step with edits, load suppliers when needed, start an inventory
 * read, and open payment tabs after querying the payments linked to this receipt. Many handlers
 * depend on focus flags: GotFocus sets a flag, LostFocus clears it, and the matching TextChanged
 * handler returns early while the flag is false. Rows are found by the SN stored in the sending
 * TextBox's Tag, and rows with a null GoodsID are skipped. Most handlers end in UpdateTotal (true
 * on LostFocus, false while typing), and every exception is shown in a MessageBox.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySqlConnector;

namespace seltalor.Purchase
{
    /// <summary>
    /// Interaction logic for PurchaseReceipt.xaml
    /// </summary>
    public partial class PurchaseReceipt : UserControl
    {
        /// <summary>
        /// Checks only the incoming text against a pattern of digits with at most one decimal
        /// point. The one rule about the box's existing content is that a second point is refused.
        /// The number of decimal places is not counted here.
        /// </summary>
        private void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new System.Text.RegularExpressions.Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            if (regex.IsMatch(e.Text))
            {
                // A "." is blocked when the box already holds one. For example, typing "." into
                // "3.5" sets Handled to true and the box stays "3.5".
                if (e.Text == "." && ((TextBox)sender).Text.Contains(e.Text))
                {
                    e.Handled = true;
                }
                else{
                    e.Handled = false;
                }
            }
            else{
                // Input that fails the pattern, such as a letter or a minus sign, is swallowed by
                // setting Handled to true.
                e.Handled = true;
            }
        }

        /// <summary>
        /// 数量，LostFocus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtQty_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is cleared first, so it ends up false even when an early return below
                // skips the rest.
                mblnFocusQty = false;
                // On a return document the quantity must be negative, so "5" becomes "-5". Empty
                // text or a lone "-" returns at once, which also skips the separator formatting
                // and UpdateTotal.
                if (mblnIsReturn == true)
                {
                    string value = (sender as TextBox).Text.Trim();
                    if (value.Length <= 0)
                    {
                        return;
                    }
                    if (value.Equals("-"))
                    {
                        return;
                    }
                    // Contains looks for "-" anywhere in the text, so a value that already holds a
                    // minus is left untouched.
                    if (value.Contains("-") == false)
                    {
                        value = "-" + value;
                        (sender as TextBox).Text = value;
                        // After the minus is added to the text, the row is recomputed through the
                        // helper with the new signed value. The helper gets the sync-quantity
                        // checkbox state, the tax-inclusive mode and the value 2.
                        Util.DispalyedPriceClass.txtQty_TextChanged(sender, ref mcolGoodsChose, chkSynQTY.IsChecked == true, false, mintIsTaxInclusive, 2);
                    }
                }
                // Adds group separators using the quantity decimal places. The GotFocus handler
                // strips them again so the user edits a raw number.
                Util.gFun.ShowNumberGroupSeparatorOnTextBox(sender, Util.gVar.SysPara.QtyDP);
                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Print and export share HandlePrint. This handler passes mode 1 and
                // btnExport_Click passes mode 3.
                await HandlePrint(sender, e, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtThisPayment_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // On a return document a nonzero payment gets a leading minus, while "0" stays "0"
                // rather than "-0". decimal.Parse throws on text that is not a number, and the
                // catch shows that message.
                if (mblnIsReturn == true)
                {
                    string value = (sender as TextBox).Text.Trim();
                    if (value.Length <= 0)
                    {
                        return;
                    }
                    if (value.Equals("-"))
                    {
                        return;
                    }
                    if (value.Contains("-") == false && decimal.Parse(value) != 0)
                    {
                        value = "-" + value;
                        (sender as TextBox).Text = value;
                    }
                }
                // On a return document empty text has already returned above, so this fill-in with
                // "0" only takes effect on non-return documents.
                if ((sender as TextBox).Text.Trim().Length <= 0)
                {
                    (sender as TextBox).Text = "0";
                }
                // Formats with the amount decimal places. txtThisPayment_GotFocus removes the
                // separators again.
                Util.gFun.ShowNumberGroupSeparatorOnTextBox(sender, Util.gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 数量，GotFocus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtQty_GotFocus(object sender, RoutedEventArgs e)
        {
            // Sets the flag read while the quantity box has focus, strips group separators, then
            // selects all the text so typing replaces it.
            mblnFocusQty = true;
            Util.gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            Util.GridClass.SelectAllText(sender, e);
        }

        private void txtDiscountRate_KeyDown(object sender, KeyEventArgs e)
        {
            // Allows two decimal places. The last argument is false here, while the price, amount
            // and payment boxes pass mblnIsReturn.
            e.Handled = Util.gFun.AllowTextBoxDecimal(sender, e, 2, false);
        }

        private void txtDisplayedPrice_KeyDown(object sender, KeyEventArgs e)
        {
            // Decimal places come from the price setting, and the last argument follows whether
            // this is a return document.
            e.Handled = Util.gFun.AllowTextBoxDecimal(sender, e, Util.gVar.SysPara.PriceDP, mblnIsReturn);
        }

        /// <summary>
        /// 金额
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtDisplayedAmount_KeyDown(object sender, KeyEventArgs e)
        {
            // Uses the amount decimal places. txtThisPayment_KeyDown applies the same rule.
            e.Handled = Util.gFun.AllowTextBoxDecimal(sender, e, Util.gVar.SysPara.AmountDP, mblnIsReturn);
        }

        private void txtThisPayment_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = Util.gFun.AllowTextBoxDecimal(sender, e, Util.gVar.SysPara.AmountDP, mblnIsReturn);
        }

        private async void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnNeedLoad = false;
            try
            {
                // Keeps the last key event so cboSupplier_PreviewMouseLeftButtonDown can replay it
                // as a search when the user clicks the box.
                mLastKeyEventSearch = e;
                // 如果按下的是回车键，并且cboSupplier的文本与所选供应商匹配，那么就不需要重新加载
                if (e.Key == Key.Return)
                {
                    // Pressing Enter runs a search only when nothing is selected or the typed text
                    // no longer matches a supplier in mcolSuppliers.
                    if ((sender as ComboBox).SelectedValue == null
                        || Util.sysFun.cboCSTextMatch(sender, mcolSuppliers) == false)
                    {
                        blnNeedLoad = true;
                    }
                }
                else
                {
                    // For any other key a search runs only when the box has been cleared.
                    // Non-empty typed text does not trigger a search here.
                    if ((sender as ComboBox).Text.Trim().Length <= 0)
                    {
                        blnNeedLoad = true;
                    }
                    else{
                        blnNeedLoad = false;
                    }
                }
                if (blnNeedLoad == true)
                {
                    // Suppliers are loaded only when the local list is empty, and the search runs
                    // only if the list has items after loading.
                    if (mcolSuppliers.Count == 0)
                    {
                        await LoadSuppliers(true, Util.gVar.NeedReloadSupplier);
                    }
                    if (mcolSuppliers.Count > 0)
                    {
                        Util.sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolSuppliers);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtBatchNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Empty text is ignored, so clearing one batch box does not clear the batch
                // numbers of other rows.
                if ((sender as TextBox).Text.Trim().Length <= 0)
                {
                    return;
                }
                int intI;
                string batchNo = (sender as TextBox).Text.Trim();

                if (Util.gVar.SysPara.EnabledBatchNo)
                {
                    // When batch numbers are enabled and the sync checkbox is ticked, the typed
                    // batch number is copied to every goods row that uses batch numbers. Only
                    // BatchNo is copied here. BatchID and BatchNoInventory are set in
                    // txtBatchNo_LostFocus, and only for the row whose SN matches the box.
                    if (chkSynBatchNo.IsChecked == true)
                    {
                        for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                        {
                            if ((mcolGoodsChose[intI].GoodsID != null) && mcolGoodsChose[intI].EnabledBatchNo)
                            {
                                mcolGoodsChose[intI].BatchNo = batchNo;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgSelectBatchNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same call as btnSelectBatchNo_Click, so the picker image and the button behave
            // alike.
            Util.sysFun.HandelOnSelectBatchNo(105, this, sender, mcolGoodsChose, null);
        }

        private async void txtBatchNo_LostFocus(object sender, RoutedEventArgs e)
        {
            int intI = 0;
            string strSN = null;
            string strBatchNo = "";
            try
            {
                // The Tag holds the SN of the grid row this batch box belongs to.
                strSN = (sender as TextBox).Tag.ToString();
                if (strSN == null)
                {
                    return;
                }
                strBatchNo = (sender as TextBox).Text.Trim().ToString();
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    // Finds the first goods row with this SN. Every branch breaks after it, so
                    // exactly one row is updated.
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].SN.Equals(strSN))
                    {
                        // Empty text removes the batch from the row, clearing its ID, number and
                        // batch inventory together.
                        if (strBatchNo.Length <= 0)
                        {
                            mcolGoodsChose[intI].BatchID = null;
                            mcolGoodsChose[intI].BatchNo = null;
                            mcolGoodsChose[intI].BatchNoInventory = null;
                            break;
                        }
                        else
                        {
                            // Resolves the typed batch number to a batch ID for this row's goods,
                            // creating one through the helper when needed, and stores both on the
                            // row.
                            string strBatchID = await Util.sysFun.GetOrCreateBatchId(null, mcolGoodsChose[intI].GoodsID, strBatchNo, false, null, "");

                            mcolGoodsChose[intI].BatchID = strBatchID;
                            mcolGoodsChose[intI].BatchNo = strBatchNo;
                            // Batch inventory is read only when batch numbers are enabled and an
                            // ID came back. The read uses the row's goods, warehouse, unit choice
                            // and batch ID. In every other case the row's batch inventory is
                            // cleared.
                            if (Util.gVar.SysPara.EnabledBatchNo && strBatchID != null && strBatchID.Length > 0)
                            {
                                mcolGoodsChose[intI].BatchNoInventory = await Util.InventoryClass.ReadInventory(mcolGoodsChose[intI].GoodsID, mcolGoodsChose[intI].WarehouseID, mcolGoodsChose[intI].UsingSmallUnit, null, null, mcolGoodsChose[intI].BatchID, null, null);
                                break;
                            }
                            else
                            {
                                mcolGoodsChose[intI].BatchNoInventory = null;
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSelectBatchNo_Click(object sender, RoutedEventArgs e)
        {
            // Opens the batch number picker for the chosen goods rows, with the same arguments as
            // the image handler.
            Util.sysFun.HandelOnSelectBatchNo(105, this, sender, mcolGoodsChose, null);
        }

        private void txtItemTaxRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            int intI;
            string value;
            string strSN;
            bool blnIsProcess = false;
            try
            {
                // Runs only while the tax rate box has focus, so text set by code while the box
                // lacks focus does not trigger a recalculation.
                if (mblnFocusItemTaxRate == false)
                {
                    return;
                }

                value = (sender as TextBox).Text.Trim().ToString();
                if (value.Length <= 0)
                {
                    return;
                }
                // The Tag holds the row's SN. It is used only when the same-tax-rate option is
                // off.
                strSN = (sender as TextBox).Tag.ToString();
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        // With the same-tax-rate box ticked, every goods row gets the typed rate
                        // and the helper is called once per row. With it unticked, only the row
                        // matching the SN is processed, and the loop stops after it.
                        if (chkSameTaxRate.IsChecked == true)
                        {
                            blnIsProcess = true;
                        }
                        else
                        {
                            if (mcolGoodsChose[intI].SN.Equals(strSN))
                            {
                                blnIsProcess = true;
                            }
                        }
                        if (blnIsProcess == true)
                        {
                            // In the single-row case TaxRate is not assigned here. The helper
                            // receives the sender and the whole list.
                            if (chkSameTaxRate.IsChecked == true)
                            {
                                mcolGoodsChose[intI].TaxRate = value;
                            }
                            Util.DispalyedPriceClass.txtItemTaxRate_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, 2);
                            if (chkSameTaxRate.IsChecked == false)
                            {
                                break;
                            }
                        }
                    }
                }
                // Totals are refreshed with false while typing. txtItemTaxRate_LostFocus refreshes
                // with true once editing ends.
                UpdateTotal(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtItemTaxRate_GotFocus(object sender, RoutedEventArgs e)
        {
            // This flag opens the gate in txtItemTaxRate_TextChanged, and the LostFocus handler
            // below closes it.
            mblnFocusItemTaxRate = true;
            Util.GridClass.SelectAllText(sender, e);
        }

        private void txtItemTaxRate_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusItemTaxRate = false;
            UpdateTotal(true);
        }

        private void txtTaxRate_KeyDown(object sender, KeyEventArgs e)
        {
            // Tax rate uses its own decimal-place setting and passes false as the last argument.
            e.Handled = Util.gFun.AllowTextBoxDecimal(sender, e, Util.gVar.SysPara.TaxRateDP, false);
        }

        private void txtAmountShipping_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Ignored unless the freight amount box has focus, so values written into it by
                // code do not loop back into UpdateAmountFreight.
                if (mblnGotFocusAmountFreight == false)
                {
                    return;
                }

                TextBox objTxtbox = sender as TextBox;

                string value = objTxtbox.Text.Trim().ToString();
                if (value.Length <= 0)
                {
                    return;
                }
                // A lone "-" is skipped so that typing a negative number does not throw in
                // decimal.Parse.
                if (value.Equals("-"))
                {
                    return;
                }
                decimal freightValue;

                string strSN = objTxtbox.Tag.ToString();
                // The typed freight amount is rounded with MyRound to the amount decimal places
                // before it is passed, with the row's SN, to UpdateAmountFreight.
                freightValue = Util.gFun.MyRound(decimal.Parse(value), Util.gVar.SysPara.AmountDP);
                UpdateAmountFreight(strSN, freightValue);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboExpressCompany_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Selection changes are ignored during the first load, while the box lacks focus,
                // or when the selection is cleared. This means only a user's pick changes the
                // shipping company.
                if (mblnIsFirstTimeLoading == true)
                {
                    return;
                }
                if (mblnGotFocusShippingCompany == false)
                {
                    return;
                }
                if ((sender as ComboBox).SelectedItem == null)
                {
                    return;
                }

                // Stores the chosen company before HandleCurrencyShippingCompany runs.
                moExpressCompany = (Util.CSClass)(sender as ComboBox).SelectedItem;

                // Refresh all shipping company
                HandleCurrencyShippingCompany(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
		}

        /// <summary>
        /// Marks freight as fully paid by copying each goods row's AmountFreight string into
        /// PaidFreight.
        /// </summary>
        private void FullPaymentFreight()
        {
            int intI = 0;
            try
            {
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        mcolGoodsChose[intI].PaidFreight = mcolGoodsChose[intI].AmountFreight;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets every goods row's PaidFreight to "0". btnUnpaidFreight_Click uses this together
        /// with a zero total.
        /// </summary>
        private void UnpaidFreight()
        {
            int intI = 0;
            try
            {
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        mcolGoodsChose[intI].PaidFreight = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtPaidShipping_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Gated by the focus flag and by the first-load flag, so loading a saved document
                // does not rewrite paid freight.
                if (mblnGotFocusPaidFreight == false)
                {
                    return;
                }
                if (mblnIsFirstTimeLoading == true)
                {
                    return;
                }

                TextBox objTextBox = sender as TextBox;

                string strSN = objTextBox.Tag.ToString();

                string paidFreight = objTextBox.Text.Trim().ToString();
                // A lone "-" is skipped. Empty text is not filtered here and reaches
                // SetVisibleSAFreight as it is.
                if (paidFreight.Equals("-"))
                {
                    return;
                }
                // Passes the row's SN and the typed paid freight to SetVisibleSAFreight, then
                // refreshes totals without the final flag.
                SetVisibleSAFreight(true, strSN, paidFreight);
                UpdateTotal(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 运费单价，当光标离开文本框的时候，显示千分位分隔符
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtUnitPriceShipping_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clearing this flag stops txtUnitPriceShipping_TextChanged from reacting to later
            // text changes made by code.
            mblnGotFocusUnitPriceFreight = false;
            Util.gFun.ShowNumberGroupSeparatorOnTextBox(sender, Util.gVar.SysPara.PriceDP);
            UpdateTotal(true);
        }

        private void txtUnitPriceShipping_GotFocus(object sender, RoutedEventArgs e)
        {
            // Opens the gate for txtUnitPriceShipping_TextChanged and shows the raw number for
            // editing.
            mblnGotFocusUnitPriceFreight = true;
            Util.gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            Util.GridClass.SelectAllText(sender, e);
        }

        private void txtAmountShipping_LostFocus(object sender, RoutedEventArgs e)
		{
            // Closes the gate for txtAmountShipping_TextChanged and formats with the amount
            // decimal places.
            mblnGotFocusAmountFreight = false;
            Util.gFun.ShowNumberGroupSeparatorOnTextBox(sender, Util.gVar.SysPara.AmountDP);
        }

        private void cboSAFreight_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void cboSAFreight_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void cboExpressCompany_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clearing this flag makes cboExpressCompany_SelectionChanged ignore selections made
            // by code.
            mblnGotFocusShippingCompany = false;
        }

        private void cboExpressCompany_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusShippingCompany = true;
        }

        private void txtTrackingNo_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusTrackingNo = false;
        }

        private void txtTrackingNo_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusTrackingNo = true;
            Util.GridClass.SelectAllText(sender, e);
        }

		private void txtAmountShipping_GotFocus(object sender, RoutedEventArgs e)
		{
            // Opens the gate for txtAmountShipping_TextChanged, strips the separators and selects
            // all the text.
            mblnGotFocusAmountFreight = true;
            Util.gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            Util.GridClass.SelectAllText(sender, e);
        }

		private void btnUnpaidFreight_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows a zero total paid, zeroes PaidFreight on every row, and then calls
                // SetVisibleSAFreight with false and no row.
                txtTotalPaidShipping.Text = "0";
                UnpaidFreight();
                SetVisibleSAFreight(false, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Reloads suppliers when the global or local list is empty, when the refresh flag
                // for this document kind (purchase or purchase return) is set, or when a full
                // reload is requested.
                if (Util.gVar.gcolSuppliers.Count == 0 || mcolSuppliers.Count == 0
                    || (mblnIsReturn == false && Util.gVar.NeedRefreshSupplier_PI == true)
                    || (mblnIsReturn == true && Util.gVar.NeedRefreshSupplier_PI_RETURN == true)
                    || Util.gVar.NeedReloadSupplier == true)
                {
                    await LoadSuppliers(true, Util.gVar.NeedReloadSupplier);
                }
                // Binds the list when no source is set, or when the box shows no items and no
                // typed text, so a filtered list the user is typing into is not replaced.
                if (cboSupplier.ItemsSource == null || (cboSupplier.Items.Count == 0 && cboSupplier.Text.Trim().Length <= 0))
                {
                    cboSupplier.ItemsSource = mcolSuppliers;
                }
                if (cboSupplier.SelectedValue == null)
                {
                    // With nothing selected, the last non-Enter key event from cboSupplier_KeyUp
                    // is replayed as a search. It is then cleared so the replay happens only once.
                    if (mLastKeyEventSearch != null && mLastKeyEventSearch.Key != Key.Return)
                    {
                        Util.sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolSuppliers);
                        mLastKeyEventSearch = null;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtThisPayment_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only strips the separators. Unlike the quantity box, the text is not selected.
            Util.gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        private void cboWarehouseGrd_GotFocus(object sender, RoutedEventArgs e)
        {
            // Records that the warehouse combo in the grid has focus. LostFocus clears the flag.
            mblnFocuscboWarehouse = true;
        }

        private void cboWarehouseGrd_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocuscboWarehouse = false;
        }
        #region InventoryThread

        private void BeginThreadDelegate()
        {
            try
            {
                // Starts no new read while one is still running or while the screen is loading for
                // the first time.
                if (mblnIsThreadRunning == true)
                {
                    return;
                }
                if (mblnIsFirstTimeLoading == true)
                {
                    return;
                }
                ThreadDelegate threadDelegate = new ThreadDelegate(DoBackgroudWork);
                // Asynchronous delegate invocation runs DoBackgroudWork off the calling thread.
                // The running flag is set here and reset in the work delegate's finally block.
                threadDelegate.BeginInvoke(null, null);

                mblnIsThreadRunning = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void DoBackgroudWork()
        {
            try
            {

                // The delegate wraps the inventory read for all chosen goods. Its finally block
                // resets mblnIsThreadRunning whether the read succeeds or fails, which lets
                // BeginThreadDelegate start another read.
                ThreadDelegate threadDelegate = new ThreadDelegate(async () =>
                {
                    try
                    {
                        await Util.InventoryClass.ReadAllInventoryForChoseGoods(mcolGoodsChose, false, null, null, null, null);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        mblnIsThreadRunning = false;
                    }
                });

                // Execute the delegate on the main thread (dispatcher) to update the UI or do other operations
                await this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, threadDelegate);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkShowInventory_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Updates column visibility before starting the inventory read. Unchecking only
                // hides the columns and reads nothing.
                SetVisibleInventory();
                SetVisibleBatchNo();
                BeginThreadDelegate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkShowInventory_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only refreshes the inventory and batch column visibility.
                SetVisibleInventory();
                SetVisibleBatchNo();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void SetVisibleInventory()
        {
            try
            {
                if (IsVisibleOfInventory() == true)
                {
                    // The inventory column follows the checkbox.
                    grd.Columns[INDEX_INVENTORY].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_INVENTORY].Visibility = Visibility.Collapsed;
                }

                // The checkbox itself is shown only for operation types 2 and 5 and is collapsed
                // for every other type.
                if (mintOpType == 2)
                {
                    // 修改采购单据
                    chkShowInventory.Visibility = Visibility.Visible;
                }
                else if (mintOpType == 5)
                { // 采购退货
                  // 查看库存
                    chkShowInventory.Visibility = Visibility.Visible;
                }
                else
                {
                    chkShowInventory.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 库存列是否显示
        /// </summary>
        /// <returns></returns>
        private bool IsVisibleOfInventory()
        {
            bool result = false;
            try
            {
                // IsChecked is a nullable bool, so the indeterminate state counts as false.
                if (chkShowInventory.IsChecked == true)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return result;
        }
        #endregion

        private void chkSameTaxRate_Checked(object sender, RoutedEventArgs e)
        {
            // Saves the same-tax-rate choice for the current user as "1". The Unchecked handler
            // saves "0".
            Util.sysFun.WriteIniByMsgIDAndUser(105, "SAME_TAX_RATE_PURCHASE", "1");
        }

        private void cboPurchaser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Saves the chosen purchaser for the current user. Clearing the selection writes
            // nothing, so the earlier value stays stored.
            if ((sender as ComboBox).SelectedValue != null)
            {
                Util.sysFun.WriteIniByMsgIDAndUser(99, "PURCHASER", (sender as ComboBox).SelectedValue.ToString());
            }
        }

        private void chkSameTaxRate_Unchecked(object sender, RoutedEventArgs e)
        {
            // Saves "0" under the same key that the Checked handler sets to "1".
            Util.sysFun.WriteIniByMsgIDAndUser(105, "SAME_TAX_RATE_PURCHASE", "0");
        }

        private async void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same path as printing, but with mode 3.
                await HandlePrint(sender, e, 3);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtUnitPriceShipping_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Runs only while the unit price box has focus, the gate set by
                // txtUnitPriceShipping_GotFocus.
                if (mblnGotFocusUnitPriceFreight == false)
                {
                    return;
                }
                int intI;
                decimal value;
                decimal freightValue;
                decimal thisAmount;
                TextBox objectControl = sender as TextBox;

                string strUnitPrice = objectControl.Text.Trim().ToString();
                if (strUnitPrice.Length <= 0)
                {
                    return;
                }
                // Signs are dropped from the unit price and the quantity, so the freight is
                // positive even on a return. For example, QTY "-3" with unit price "2.5" gives 3 ×
                // 2.5 = 7.5, which Thousands then formats to the amount decimal places.
                value = Math.Abs(decimal.Parse(strUnitPrice));
                string strSN = objectControl.Tag.ToString();
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].SN.Equals(strSN))
                    {
                        // A row with a blank quantity keeps its previous AmountFreight. The loop
                        // still stops at the matching row.
                        if ((mcolGoodsChose[intI].QTY != null) && mcolGoodsChose[intI].QTY.Trim().Length > 0)
                        {
                            thisAmount = Math.Abs(decimal.Parse(mcolGoodsChose[intI].QTY));
                            freightValue = thisAmount * value;
                            mcolGoodsChose[intI].AmountFreight = Util.gFun.Thousands(freightValue, Util.gVar.SysPara.AmountDP);
                        }
                        break;
                    }
                }
                UpdateTotal(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnEditPayment_Click(object sender, RoutedEventArgs e)
        {
            string strCSID = null;
            string strCurrPaymentVoucherDate = null;
            string strDocNo;
            try
            {
                // Runs only for a receipt that already has an ID, since the query looks up
                // payments by mstrPIID.
                if (mstrPIID == null)
                {
                    return;
                }
                if (cboSupplier.SelectedValue != null)
                {
                    strCSID = cboSupplier.SelectedValue.ToString();
                }
                strDocNo = txtVoucherNo.Text;
                // Only the earliest payment's date is needed, so the query sorts ascending and
                // takes one row. The payment list opens from that date.
                string strSQL = "select  DATE_FORMAT(payment_bill.voucher_date, '%Y-%m-%d')  as voucher_date_new "
                + " from make_payment_vs_receive_items "
                + " inner join payment_bill on payment_bill.payment_id=make_payment_vs_receive_items.payment_id "
                + "  where make_payment_vs_receive_items.owner_id=@owner_id and make_payment_vs_receive_items.piid=@piid order by payment_bill.voucher_date asc  limit 0,1";
                strCurrPaymentVoucherDate = await Util.MySqlUtil.GetSingleValueAsync(strSQL, null, null, new MySqlParameter[]
                {
                    new MySqlParameter("@owner_id", Util.gVar.gstrOwnerID),
                    new MySqlParameter("@piid", mstrPIID)
                });
                // When no payment is found, the list opens from the first day of the current
                // month. On day 17, for example, AddDays(1 - 17) moves the date back 16 days to
                // day 1.
                if (strCurrPaymentVoucherDate == null || strCurrPaymentVoucherDate.Length <= 0)
                {
                    DateTime date = System.DateTime.Now;
                    strCurrPaymentVoucherDate = Util.gFun.FormatDate(date.AddDays(1 - System.DateTime.Now.Day));
                }

                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                // The supplier, document number and start date are passed to tab 253.
                mainWindow.OpenTab(sender, e, 253, -1, strCSID, strDocNo, strCurrPaymentVoucherDate, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnAddPayment_Click(object sender, RoutedEventArgs e)
        {
            string strCSID = null;
            string strDocNo;
            try
            {
                // Users with edit rights or admins are asked to save unsaved changes first.
                // Answering No continues without saving, and a failed save stops here.
                if (Util.gVar.gUser.PiEdit == 1 || Util.gVar.gUser.IsAdmin == 1)
                {
                    if (NeedSave())
                    {
                        if (MessageBox.Show(Util.gFun.ReadTextFromLanguage("30215"), Util.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            if (await Save(sender, e, false, false, false, false) == false)
                            {
                                return;
                            }
                        }
                    }
                }

                if (cboSupplier.SelectedValue != null)
                {
                    strCSID = cboSupplier.SelectedValue.ToString();
                }
                strDocNo = txtVoucherNo.Text;

                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                // Tab 252 is opened with mode 1. Here the supplier ID is the sixth argument and
                // the document number the seventh, one position later than in the edit-payment
                // calls.
                mainWindow.OpenTab(sender, e, 252, 1, null, strCSID, strDocNo, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //上次选择的运费付款方式
		private void SetVisiblePaymentMethodShipping()
        {
            // Hidden by default and shown only when the total paid freight parses to more than
            // zero. Empty text leaves it hidden.
            cboPaymentModeShipping.Visibility = Visibility.Collapsed;

            if (txtTotalPaidShipping.Text.Length > 0 && decimal.Parse(txtTotalPaidShipping.Text) > 0)
            {
                cboPaymentModeShipping.Visibility = Visibility.Visible;

            }
        }

		private void imgPayShipping_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The paid total must be set before SetVisiblePaymentMethodShipping, because that
                // method reads this text to decide whether to show the payment mode.
                txtTotalPaidShipping.Text = txtTotalShipping.Text;
                SetVisiblePaymentMethodShipping();
                FullPaymentFreight();
                SetVisibleSAFreight(false, null, null);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void imgEditPayment_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strPaymentID = null, strDocNo;
            string strCSID = null;
            string strMinDate = null;
            int intCount = 0;

            try
            {
                if (mstrPIID == null)
                {
                    return;
                }
                if (cboSupplier.SelectedValue != null)
                {
                    strCSID = cboSupplier.SelectedValue.ToString();
                }
                strDocNo = txtVoucherNo.Text;

                // Lists the distinct payments linked to this receipt in ascending date order. Rows
                // with payment_id not above zero and rows whose source document type is 6 or 22
                // are excluded.
                string sql = "select distinct make_payment_vs_receive_items.payment_id,payment_bill.voucher_date,DATE_FORMAT(payment_bill.voucher_date, '%Y-%m-%d')  as voucher_date_new  from make_payment_vs_receive_items inner join payment_bill on payment_bill.payment_id=make_payment_vs_receive_items.payment_id "
                            + " where make_payment_vs_receive_items.owner_id=@owner_id"
                            + " and make_payment_vs_receive_items.piid=@piid"
                            + " and make_payment_vs_receive_items.payment_id>0 "
                            + " and make_payment_vs_receive_items.from_doc_type_id not in (6,22) order by payment_bill.voucher_date asc ";
                using (MySqlConnection conn = await Util.MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        // Allows the query up to 100 seconds.
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@owner_id", Util.gVar.gstrOwnerID);
                        cmd.Parameters.AddWithValue("@piid", mstrPIID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                intCount++;
                                // Rows come sorted by date, so the first non-null date is the
                                // earliest one. strPaymentID ends up holding the last row's ID.
                                if (strMinDate == null && !(dr["voucher_date_new"] is DBNull))
                                {
                                    strMinDate = dr["voucher_date_new"].ToString();
                                }
                                strPaymentID = dr["payment_id"].ToString();
                            }
                        }
                    }
                }

                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                // More than one payment opens the payment list from the earliest date, falling
                // back to the first of the current month.
                if (intCount > 1)
                {
                    // 大于一笔付款分录的时候打开付款列表
                    if (strMinDate == null || strMinDate.Length <= 0)
                    {
                        System.DateTime date = System.DateTime.Now;
                        strMinDate = Util.gFun.FormatDate(date.AddDays(1 - System.DateTime.Now.Day));
                    }
                    mainWindow.OpenTab(sender, e, 253, -1, strCSID, strDocNo, strMinDate, null, null, null);
                }
                else
                {
                    // A single payment opens directly: in mode 2 for users with payment edit
                    // rights or admins, otherwise in mode 3. A result of zero rows also takes this
                    // branch, with strPaymentID still null.
                    int intOpenType = 0;
                    if (Util.gVar.gUser.MakePaymentEdit == 1 || Util.gVar.gUser.IsAdmin == 1)
                    {
                        intOpenType = 2;
                    }
                    else
                    {
                        intOpenType = 3;
                    }
                    mainWindow.OpenTab(sender, e, 252, intOpenType, strPaymentID, null, null, null, null, null);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtRemark_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selects the whole remark so typing replaces it.
            Util.GridClass.SelectAllText(sender, e);
        }

        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Leaves the wheel event unhandled so it keeps routing.
            e.Handled = false;
        }
    }
}
