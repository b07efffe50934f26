/*
 * Handles the invoice and sales-return screen's UI events for customer lookup, batch numbers,
 * shipping and fee fields, payment entry, linked receipts and printing. Most handlers read or
 * change state shared across the partial class: the goods lines in mcolGoodsChose, the customer
 * list mcolCustomers, the mode flag mblnIsReturn, the loading flag mblnIsFirstTimeLoading and
 * several focus flags. The customer, address, contact and payment-term combo boxes load their
 * lists only when clicked, or again when global refresh flags in gVar ask for it. Payment buttons
 * may first offer to save pending changes, then open another MainWindow tab with the customer ID
 * and document number. Most handlers catch exceptions and show the message in a MessageBox, so a
 * failed query or parse does not escape the event.
 */
using System;
using System.Data.Common;
using System.Drawing.Printing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Sales;
using seltalor.Util;
using MySqlConnector;

namespace seltalor.Sale
{
    /// <summary>
    /// UCInvoice.xaml 的互動邏輯
    /// </summary>
    public partial class Invoice : UserControl
    {



        private void btnPrinter_Click(object sender, RoutedEventArgs e)
        {
            int msgID;
            // Picks the message ID for printer setup by mode. Returns use INDEX_OFF. Otherwise
            // gblnIsInstalledInternationalSW chooses between INDEX_BATCH_NO and INDEX_UNIT_PRICE.
            if (mblnIsReturn)
                msgID = (int)INDEX_OFF;
            else
            {
                if (gVar.gblnIsInstalledInternationalSW)
                    msgID = (int)INDEX_BATCH_NO;
                else
                    msgID = (int)INDEX_UNIT_PRICE;
            }

            HandlePrinterSetting(msgID);
        }

        private void txtOrderVoucherNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking a voucher number copies its text and shows the shared small tooltip. The
            // MouseLeave handlers close that tooltip again.
            sysFun.CopyAndShowTooltip((sender as TextBlock).Text);
        }

        private void txtVoucherNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sysFun.CopyAndShowTooltip((sender as TextBlock).Text);
        }

        private void txtVoucherNo_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        private async void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool adjustParameter = false;
            try
            {
                // Kept so a later mouse-down on the combo box can replay the typed search once the
                // customer list is ready.
                mLastKeyEventSearch = e;
                // A search runs when Return is pressed with no selection, or with text that
                // cboCSTextMatch finds no match for, or when the box has been emptied. Any other
                // key over non-empty text leaves adjustParameter false, so nothing happens.
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    if ((sender as ComboBox).SelectedValue == null || !sysFun.cboCSTextMatch(sender, mcolCustomers))
                        adjustParameter = true;
                }
                else if ((sender as ComboBox).Text.Trim().Length <= 0)
                {
                    adjustParameter = true;
                }
                else
                {
                    adjustParameter = false;
                }

                if (adjustParameter)
                {
                    // The old address and contact belong to the previous customer, so they are
                    // cleared before searching.
                    ClearAddrAndContact();
                    if (mcolCustomers.Count == 0)
                        await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);

                    // If the load still leaves the list empty, the search is skipped instead of
                    // running over nothing.
                    if (mcolCustomers.Count > 0)
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolCustomers);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSelectBatchNo_Click(object sender, RoutedEventArgs e)
        {
            // Batch selection for this screen goes through the shared helper under the
            // INDEX_UNIT_PRICE message ID, with the current goods lines.
            sysFun.HandelOnSelectBatchNo((int)INDEX_UNIT_PRICE, this, sender, mcolGoodsChose);
        }

        private async void txtBatchNo_LostFocus(object sender, RoutedEventArgs e)
        {
            int intI = 0;
            string strTag = null;
            string strBatchNo = "";
            try
            {
                // The text box Tag holds the SN of its goods line. That SN ties the edited batch
                // number back to the matching row in mcolGoodsChose.
                strTag = (sender as TextBox).Tag.ToString();
                if (strTag == null) return;

                strBatchNo = (sender as TextBox).Text.Trim().ToString();
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    // Only the first row with a GoodsID and a matching SN is updated, because
                    // every branch returns after it. Blank rows, where GoodsID is null, are never
                    // matched.
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].SN.Equals(strTag))
                    {
                        // An emptied batch box removes the batch from the line completely: ID,
                        // number and batch inventory.
                        if (strBatchNo.Length <= 0)
                        {
                            mcolGoodsChose[intI].BatchID = null;
                            mcolGoodsChose[intI].BatchNo = null;
                            mcolGoodsChose[intI].BatchNoInventory = null;
                            return;
                        }

                        // Resolves the typed batch number to a batch ID for this goods item.
                        // BatchID and BatchNo are stored even when the result is null or empty.
                        string strBatchID = await sysFun.GetOrCreateBatchId(null, mcolGoodsChose[intI].GoodsID, strBatchNo, false);
                        mcolGoodsChose[intI].BatchID = strBatchID;
                        mcolGoodsChose[intI].BatchNo = strBatchNo;

                        // Batch inventory is read only when batch numbers are enabled and a
                        // non-empty ID came back. In every other case any old batch stock figure
                        // is cleared.
                        if (!gVar.SysPara.EnabledBatchNo || strBatchID == null || strBatchID.Length <= 0)
                        {
                            mcolGoodsChose[intI].BatchNoInventory = null;
                            return;
                        }

                        // Reads stock for this goods item, warehouse and unit setting, limited to
                        // the resolved batch.
                        mcolGoodsChose[intI].BatchNoInventory = await InventoryClass.ReadInventory(mcolGoodsChose[intI].GoodsID, mcolGoodsChose[intI].WarehouseID, mcolGoodsChose[intI].UsingSmallUnit, strBatchID: strBatchID);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Reloads customers when the list is empty, when the refresh flag for the current
                // mode is set (invoice or return), or when NeedReloadCustomerComboBox is set.
                if (mcolCustomers.Count == 0 ||
                    ((!mblnIsReturn && gVar.NeedRefreshCustomer_Invoice) || (mblnIsReturn && gVar.NeedRefreshCustomer_SalesReturn) || gVar.NeedReloadCustomerComboBox))
                    await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);

                // Binds the list only when no source is set, or when the box shows no items and no
                // typed text. This avoids replacing a filtered list while a search is in progress.
                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                    cboCustomer.ItemsSource = mcolCustomers;

                // Replays a key search that was typed before the list was loaded. Return is
                // excluded because the key handler already searched for it. The stored event is
                // then cleared, so the replay happens once.
                if (cboCustomer.SelectedValue == null && mLastKeyEventSearch != null &&
                                (mLastKeyEventSearch.Key != System.Windows.Input.Key.Return))
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolCustomers);
                    mLastKeyEventSearch = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void imgAddCustomer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Cleared before the dialog opens, so an ID left over from an earlier add cannot
                // be selected by mistake.
                gVar.gstrCustomerIDLastAdded = null;
                CustomerSetupWindow oWindow = new CustomerSetupWindow();
                oWindow.Owner = Window.GetWindow(this);
                // The window must finish its async setup with argument 1 before it is shown
                // modally.
                await oWindow.InitAsync(1);
                oWindow.ShowDialog();
                if (gVar.NeedReloadCustomerComboBox)
                {
                    // Selection happens only if the reload succeeds and the dialog recorded a new
                    // customer ID. The selection-change logic is then called directly, so the
                    // address and contact fields follow the new customer.
                    if (await LoadCustomers(true, gVar.NeedReloadCustomerComboBox))
                    {
                        if (gVar.gstrCustomerIDLastAdded != null)
                        {
                            cboCustomer.SelectedValue = gVar.gstrCustomerIDLastAdded;
                            HandlecboCustomerSelectionChange(cboCustomer.SelectedValue.ToString());
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void cboCustomerContact_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Phone and fax are blanked first, so they stay empty whenever the customer or
                // contact is missing.
                txtCustomerTel.Text = "";
                txtCustomerFax.Text = "";
                if (cboCustomer.SelectedValue == null)
                    return;
                string strCustomerID = cboCustomer.SelectedValue.ToString();

                if (cboCustomerContact.SelectedValue == null)
                    return;
                string strContactID = cboCustomerContact.SelectedValue.ToString();

                await sysFun.ShowTelFax(txtCustomerTel, txtCustomerFax, strCustomerID, strContactID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void cboCustomerAddr_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Addresses are loaded on first click only, and only once a customer is chosen. A
                // list that already has items is not reloaded.
                if (cboCustomer.SelectedValue != null && cboCustomerAddr.Items.Count == 0)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    await CSClass.cboLoadCustomerAddr(cboCustomerAddr, cboCustomer.SelectedValue.ToString(), null);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Resets the cursor on every path, including when no load ran or the load threw.
                Mouse.OverrideCursor = null;
            }
        }

        private async void cboCustomerContact_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Contacts load the same lazy way as addresses: on first click, for the selected
                // customer, only when the list is empty.
                if (cboCustomer.SelectedValue != null && cboCustomerContact.Items.Count == 0)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    await CSClass.cboLoadCustomerContact(cboCustomerContact, cboCustomer.SelectedValue.ToString(), true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void txtThisPayment_GotFocus(object sender, RoutedEventArgs e)
        {
            // Removes group separators while the field has focus, so the raw number is edited.
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);

        }

        private void txtOrderVoucherNo_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            // The helper's result becomes e.Handled, so a true result blocks the key. Quantity
            // uses QtyDP decimals. The last argument is true on returns or when AllowMinusQtyInv
            // is set.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, gVar.SysPara.AllowMinusQtyInv || mblnIsReturn);
        }

        private void txtShipping_KeyDown(object sender, KeyEventArgs e)
        {
            // Shipping uses AmountDP decimals. The last argument is true only on returns.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP, mblnIsReturn);

        }


        private void txtShipping_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // On returns a positive shipping amount is made negative, so "12.5" becomes
                // "-12.5". Zero, empty text and a lone "-" are left unchanged. Empty text and a
                // lone "-" also return before separators are reapplied.
                if (mblnIsReturn)
                {
                    string strTemp = (sender as TextBox).Text.Trim();
                    if (strTemp.Length <= 0)
                        return;

                    if (strTemp.Equals("-"))
                        return;

                    // Text that is not a number makes decimal.Parse throw, and the catch below
                    // reports it.
                    if (!strTemp.Contains("-") && decimal.Parse(strTemp) != 0)
                    {
                        strTemp = "-" + strTemp;
                        (sender as TextBox).Text = strTemp;
                    }

                }

                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void txtOtherFees_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Totals are not recalculated while the form is first loading, or while the text
                // is empty or not yet a valid decimal.
                if (mblnIsFirstTimeLoading) return;

                if ((sender as TextBox).Text.Trim().Length <= 0)
                    return;

                if (!gFun.IsDecimal((sender as TextBox).Text.Trim()))
                    return;


                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtShipping_GotFocus(object sender, RoutedEventArgs e)
        {
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        private void txtDisplayedAmount_GotFocus(object sender, RoutedEventArgs e)
        {
            // Sets the focus flag used to tell user edits of the amount field from programmatic
            // ones.
            mblnFocusAmount = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        private void txtDisplayedPrice_GotFocus(object sender, RoutedEventArgs e)
        {
            // txtDisplayedPrice_TextChanged acts only while this flag is set. Prices filled in by
            // code while the field is unfocused therefore do not trigger a recalculation.
            mblnFocusUnitPrice = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        private void btnPrinterINV_Click(object sender, RoutedEventArgs e)
        {
            // Opens printer setup for INDEX_BATCH_NO, owned by the hosting MainWindow.
            seltalor.Settings.PrinterSetupWindow oWindow = new seltalor.Settings.PrinterSetupWindow();
            oWindow.Owner = (MainWindow)Window.GetWindow(this);
            oWindow.ReceiverData(INDEX_BATCH_NO);
            oWindow.ShowDialog();
        }

        private void txtDisplayedPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusUnitPrice)
                    return;

                // Recomputes the edited goods line from the displayed price, taking tax inclusion
                // into account. The collection is passed by ref, then totals are refreshed with
                // UpdateTotal(false).
                DispalyedPriceClass.txtDiplayedPrice_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, 1);
                UpdateTotal(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        private async void cboCustomer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {

                // Runs the same reload, bind and replay steps as
                // cboCustomer_PreviewMouseLeftButtonDown. A key search already replayed there was
                // set to null, so it is not replayed a second time.
                if (mcolCustomers.Count == 0 ||
                    ((!mblnIsReturn && gVar.NeedRefreshCustomer_Invoice) || (mblnIsReturn && gVar.NeedRefreshCustomer_SalesReturn) || gVar.NeedReloadCustomerComboBox))
                    await LoadCustomers(true, gVar.NeedReloadCustomerComboBox);

                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                    cboCustomer.ItemsSource = mcolCustomers;

                if (cboCustomer.SelectedValue == null && mLastKeyEventSearch != null &&
                    (mLastKeyEventSearch.Key != System.Windows.Input.Key.Return))
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolCustomers);
                    mLastKeyEventSearch = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private bool NeedReadInventory()
        {
            int intI;
            bool needRead = false;
            try
            {
                // Returns true at the first line with a GoodsID but no Inventory. When batch
                // numbers are enabled, a line with a GoodsID but no BatchNoInventory also counts.
                // Blank rows and an empty list give false, and so does an exception thrown before
                // any match.
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].Inventory == null)
                    {
                        needRead = true;
                        break;
                    }

                    if (gVar.SysPara.EnabledBatchNo &&
                        mcolGoodsChose[intI].GoodsID != null &&
                        mcolGoodsChose[intI].BatchNoInventory == null)
                    {
                        needRead = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return needRead;


        }



        private void cboWarehouseGrd_GotFocus(object sender, RoutedEventArgs e)
        {
            // Records that the grid's warehouse combo has focus. cboWarehouseGrd_LostFocus clears
            // the flag.
            mblnFocuscboWarehouse = true;

        }

        private void txtTaxRate_GotFocus(object sender, RoutedEventArgs e)
        {
            // Marks the tax rate as being edited and selects its text, so typing replaces the old
            // rate.
            mblnFocusTaxRate = true;
            GridClass.SelectAllText(sender, e);
        }

        private void txtTaxRate_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusTaxRate = false;
            // A tax rate left blank is stored as "0", so later parsing always finds a number.
            if ((sender as TextBox).Text.Trim().Length <= 0)
            {
                (sender as TextBox).Text = "0";
            }

        }

        private async void cboCustomerAddr_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Routes are shown only when picking is enabled. Without both a customer and an
                // address, the route selection is cleared.
                if (gVar.SysPara.EnabledPicking)
                {
                    if (cboCustomerAddr.SelectedValue != null && cboCustomer.SelectedValue != null)
                    {
                        await ShowRoute(cboCustomer.SelectedValue.ToString(), cboCustomerAddr.SelectedValue.ToString());
                    }
                    else
                    {
                        cboRoute.SelectedValue = null;

                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboRoute_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {


        }

        private void cboDeliveryWay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Remembers the chosen delivery way per user under INDEX_UNIT_PRICE. It is skipped
                // during the first load, so filling the form does not overwrite the saved choice.
                if (mblnIsFirstTimeLoading) return;
                if (cboDeliveryWay.SelectedValue != null)
                {
                    sysFun.WriteIniByMsgIDAndUser((int)INDEX_UNIT_PRICE, "DELIVERY_WAY", cboDeliveryWay.SelectedValue.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the form and resets the voucher date before asking MainWindow for a new
                // tab of the same sales type: INDEX_OFF for returns, otherwise INDEX_UNIT_PRICE.
                ClearData(true);
                dateVoucher.SelectedDate = DateTime.Now;
                int intSalesType;
                if (mblnIsReturn)
                    intSalesType = (int)INDEX_OFF;
                else
                    intSalesType = (int)INDEX_UNIT_PRICE;

                MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);
                oMainWindow.OpenTab(sender, e, intSalesType, 1);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboWarehouseGrd_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocuscboWarehouse = false;

        }

        private void cboPaymentMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Saves the payment mode per user on every change. There is no first-load check,
            // unlike the delivery way.
            if (cboPaymentMode.SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser((int)INDEX_UNIT_PRICE, "PAYMENT_MODE", cboPaymentMode.SelectedValue.ToString());
            }
        }

        private void cboSales_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedValue != null)
            {
                // Stores the salesman choice under message ID 8, not under the screen's own
                // INDEX_UNIT_PRICE.
                sysFun.WriteIniByMsgIDAndUser(8, "SALESMAN", (sender as ComboBox).SelectedValue.ToString());
            }
        }

        private async void btnAddReceivePayment_Click(object sender, RoutedEventArgs e)
        {
            string strCustomerID = null;

            try
            {
                //2023-06-01,避免点击选择付款单时，如果有需要保存的内容，直接就会弹窗
                if (gVar.gUser.SbEdit == 1 || gVar.gUser.IsAdmin == 1)
                {
                    if (NeedSave())
                    {
                        if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                        {
                            if (!await Save(sender, false, false, false, false))
                                return;
                        }
                    }


                }


                if (cboCustomer.SelectedValue != null)
                    strCustomerID = cboCustomer.SelectedValue.ToString().ToString();


                string strDocNo;
                // With gblnIsInstalledInternationalSW set, the invoice number is passed as the
                // document number. Otherwise the voucher number is used.
                if (gVar.gblnIsInstalledInternationalSW)
                    strDocNo = txtInvoiceNo.Text;
                else
                    strDocNo = txtVoucherNo.Text;

                MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);
                // Opens tab 250 with open type 1, passing the customer ID and document number.
                oMainWindow.OpenTab(sender, e, 250, 1, null, strCustomerID, strDocNo);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async Task<string> GetRelateRPID(string strSbid)
        {
            string strRpid = null;
            try
            {
                // The linked document type is 4 for returns and 3 for invoices. It is an int, so
                // it is inlined into the SQL. Owner and sbid go in as parameters.
                var docTypeID = mblnIsReturn ? 4 : 3;



                strRpid = await MySqlUtil.GetSingleValueAsync(
                    $"select rpid from receive_payement_vs_invoice where owner_id=@owner_id and from_doc_type_id={docTypeID} and sbid=@sbid",
                    null, null,
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                    new MySqlParameter("@sbid", strSbid));
            }
            catch (Exception ex)
            {
                // On error the message is shown and null is returned.
                MessageBox.Show(ex.Message);
            }

            return strRpid;
        }

        private async void btnEditReceivePayment_Click(object sender, RoutedEventArgs e)
        {
            string strCustomerID = null;
            string strMinDate = null;

            string strDocNo;
            try
            {
                // Does nothing until the document has an sbid, meaning it has been saved.
                if (mstrSbid == null) return;
                if (cboCustomer.SelectedValue != null)
                    strCustomerID = cboCustomer.SelectedValue.ToString().ToString();

                if (gVar.gblnIsInstalledInternationalSW)
                    strDocNo = txtInvoiceNo.Text;
                else
                    strDocNo = txtVoucherNo.Text;



                // The ascending sort with limit 1 takes the earliest
                // linked receipt date for this document.
                strMinDate = await MySqlUtil.GetSingleValueAsync("select  DATE_FORMAT(receipt.voucher_date, '%Y-%m-%d')  as voucher_date_new from receive_payement_vs_invoice  inner join receipt on receipt.receipt_id=receive_payement_vs_invoice.rpid  where receive_payement_vs_invoice.owner_id=@owner_id and receive_payement_vs_invoice.sbid=@sbid order by receipt.voucher_date asc  limit 0,1",
                    null, null,
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                    new MySqlParameter("@sbid", mstrSbid));

                // With no linked receipt date, the date falls back to the first day of the current
                // month. On the 17th, AddDays(1 - 17) moves back 16 days to the 1st.
                if (strMinDate == null || strMinDate.Length <= 0)
                {
                    DateTime dtTmp = DateTime.Now;
                    strMinDate = gFun.FormatDate(dtTmp.AddDays(1 - DateTime.Now.Day));
                }

                MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);
                // Opens tab 251 filtered by customer and document number, starting from that date.
                oMainWindow.OpenTab(sender, e, 251, -1, strCustomerID, strDocNo, strMinDate);



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void cboPaymentTerms_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Payment terms load on first click, or again when NeedRefreshPaymentTerms_sb is set.
            // The flag is cleared after loading.
            if (cboPaymentTerms.Items.Count <= 0 || gVar.NeedRefreshPaymentTerms_sb)
            {
                await sysFun.LoadPaymentTerms(cboPaymentTerms);
                gVar.NeedRefreshPaymentTerms_sb = false;
            }
        }

        private void txtPaymentReceived_TextChanged(object sender, TextChangedEventArgs e)
        {
            string strTmp;
            decimal decTotalAmountAfterDiscount;
            decimal decPaymentReceived;
            decimal decSmallChange = 0;
            decimal decThisPayment = 0;


            try
            {
                // Skipped during first load. The txtSmallChange check guards against the event
                // firing while the XAML is still creating controls.
                if (mblnIsFirstTimeLoading) return;

                if (txtSmallChange == null) return;

                strTmp = (sender as TextBox).Text.Trim().ToString();

                // A lone "-" is a partial entry, so the fields are left as they are.
                if (strTmp.Equals("-")) return;


                if (strTmp.Length > 0 && gFun.IsDecimal(strTmp) && decimal.Parse(strTmp) != 0)
                {
                    // The sign follows the mode: positive for invoices, negative for returns,
                    // whatever the user typed.
                    decPaymentReceived = Math.Abs(decimal.Parse(strTmp));
                    if (mblnIsReturn) //reutrn
                        decPaymentReceived = -decPaymentReceived;

                    decTotalAmountAfterDiscount = decimal.Parse(txtTotalAmountAfterDiscount.Text);


                    // Change is the excess of the received amount over the total, never below
                    // zero. This payment is capped at the total. With a total of 100, receiving
                    // 120 gives change 20 and payment 100; receiving 80 gives change 0 and payment
                    // 80. On a return with total -100, typing 120 gives change 20 and payment
                    // -100.
                    decSmallChange = Math.Abs(decPaymentReceived) - Math.Abs(decTotalAmountAfterDiscount);
                    if (decSmallChange < 0)
                        decSmallChange = 0;

                    if (Math.Abs(decPaymentReceived) >= Math.Abs(decTotalAmountAfterDiscount))
                        decThisPayment = decTotalAmountAfterDiscount;
                    else
                        decThisPayment = decPaymentReceived;

                }
                else
                {
                    // Empty, non-numeric or zero input sets this payment to 0, and change stays 0.
                    decThisPayment = 0;
                }


                txtThisPayment.Text = decThisPayment.ToString();
                txtSmallChange.Text = decSmallChange.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void BeginThreadDelegateReadInventory()
        {

            try
            {
                // The running flag stops a second inventory worker from starting while one is
                // active. Nothing starts during first load.
                if (mblnIsThreadRunning) return;
                if (mblnIsFirstTimeLoading) return;

                ThreadDelegate BackgroundFunction = DoBackgroudWork;

                BackgroundFunction.BeginInvoke(null, null);
                mblnIsThreadRunning = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void mnuitemClearList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing to clear when there are no lines, or only one blank line.
                if (mcolGoodsChose.Count <= 0 ||
                    (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null))
                    return;

                if (MessageBox.Show(gFun.ReadTextFromLanguage("11373"), gFun.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    mcolGoodsChose.Clear();
                    // Totals are recomputed right after the lines are removed, so the summary
                    // fields match the empty grid.
                    UpdateTotal();
                    txtKeywords.Focus();//somehow DataGrid never get dropped on grid after clear rows.
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void imgEditPayment_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strCustomerID = null;
            string strMinDate = null;
            string strRpid = null;

            int intCount = 0;

            string strDocNo;
            try
            {
                if (mstrSbid == null) return;
                if (cboCustomer.SelectedValue != null)
                    strCustomerID = cboCustomer.SelectedValue.ToString().ToString();


                if (gVar.gblnIsInstalledInternationalSW)
                    strDocNo = txtInvoiceNo.Text;
                else
                    strDocNo = txtVoucherNo.Text;

                // Lists distinct linked receipts with positive rpid, excluding source types 6 and
                // INDEX_UDF1, oldest first. The first non-null date is therefore the earliest.
                var sql = "select distinct receive_payement_vs_invoice.rpid,receipt.voucher_date,DATE_FORMAT(receipt.voucher_date, '%Y-%m-%d')  as voucher_date_new " +
                    $" from receive_payement_vs_invoice inner join receipt on receipt.receipt_id=receive_payement_vs_invoice.rpid " +
                    $"  where receive_payement_vs_invoice.owner_id=@owner_id and receive_payement_vs_invoice.sbid=@sbid " +
                    $"and receive_payement_vs_invoice.rpid>0 and receive_payement_vs_invoice.from_doc_type_id not in (6,{INDEX_UDF1}) order by receipt.voucher_date asc ";




                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {


                    using (var cmd = new MySqlCommand(sql, conn))
                    {
                        // Allows the query up to 100 seconds.
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        cmd.Parameters.AddWithValue("@sbid", mstrSbid);
                        using (var dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {

                                intCount++;
                                if (strMinDate == null && !(dr["voucher_date_new"] is DBNull))
                                {
                                    strMinDate = dr["voucher_date_new"].ToString();

                                }

                                // Overwritten on each row, so strRpid ends as the last row's rpid,
                                // or null when no rows match.
                                strRpid = dr["rpid"].ToString();


                            }
                        }

                    }
                }

                MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);
                // With more than one receipt, the list tab 251 opens from the earliest date, or
                // from the first of the month when no date was found.
                if (intCount > 1) //保存了两笔付款
                {
                    if (strMinDate == null || strMinDate.Length <= 0)
                    {
                        DateTime dtTmp = DateTime.Now;
                        strMinDate = gFun.FormatDate(dtTmp.AddDays(1 - DateTime.Now.Day));
                    }
                    oMainWindow.OpenTab(sender, e, 251, -1, strCustomerID, strDocNo, strMinDate);

                }
                else
                {




                    int intOpenType;

                    // With one or no receipt, that receipt opens in tab 250. Open type 2 is used
                    // for users with ReceivePaymentEdit rights or admins, otherwise 3.
                    if (gVar.gUser.ReceivePaymentEdit == 1 || gVar.gUser.IsAdmin == 1)
                    {
                        intOpenType = 2;
                    }
                    else
                        intOpenType = 3;

                    oMainWindow.OpenTab(sender, e, 250, intOpenType, strRpid);
                }





            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void imgAddPayment_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strCustomerID = null;
            try
            {
                // Same save prompt and tab-250 opening as btnAddReceivePayment_Click.
                if (gVar.gUser.SbEdit == 1 || gVar.gUser.IsAdmin == 1)
                {
                    if (NeedSave())
                    {
                        if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                        {
                            if (!await Save(sender, false, false, false, false))
                                return;
                        }
                    }


                }


                if (cboCustomer.SelectedValue != null)
                    strCustomerID = cboCustomer.SelectedValue.ToString().ToString();

                string strDocNo;
                if (gVar.gblnIsInstalledInternationalSW)
                    strDocNo = txtInvoiceNo.Text;
                else
                    strDocNo = txtVoucherNo.Text;

                MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);
                oMainWindow.OpenTab(sender, e, 250, 1, null, strCustomerID, strDocNo);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtDepositDeduction_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clears the deposit-deduction focus flag and puts group separators back, using
            // AmountDP decimals.
            mblnFocusDepositDeduction = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
        }

        private void txtDepositDeduction_GotFocus(object sender, RoutedEventArgs e)
        {
            // Sets the focus flag and removes separators, so the raw amount is edited.
            mblnFocusDepositDeduction = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        private async void btnPrintSB_Click(object sender, RoutedEventArgs e)
        {
            // The SB print and printer-setup buttons both use INDEX_UNIT_PRICE.
            await HandlePrint(sender, (int)INDEX_UNIT_PRICE);
        }

        private void btnPrinterSB_Click(object sender, RoutedEventArgs e)
        {
            HandlePrinterSetting((int)INDEX_UNIT_PRICE);
        }

        private void btnPrinterDN_Click(object sender, RoutedEventArgs e)
        {
            // The DN print and printer-setup buttons both use INDEX_TAX.
            HandlePrinterSetting((int)INDEX_TAX);
        }

        private async void btnPrintDN_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, (int)INDEX_TAX);
        }
    }

}
