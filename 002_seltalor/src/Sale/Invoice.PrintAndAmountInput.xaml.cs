/*
 * Backs the invoice form's editing, saving and printing. UpdatePP runs inside a transaction
 * supplied by its caller and records each chosen goods row's discount price as the customer's
 * exclusive price. Event handlers cover barcode or keyword entry, payment entry, and reformatting
 * of qty, price, amount and adjustment boxes on focus changes. NeedSave compares a hash of the
 * current header and detail fields with a stored hash. HandlePrint first saves or confirms pending
 * changes, then checks the printer and passes either the current rows or the original rows to
 * PrintDoc. Shared state includes mcolGoodsChose, mintOpType, mstrSbid and the focus flags.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySqlConnector;
using seltalor.Util;
using seltalor.Settings;
using System.Threading.Tasks;
using static seltalor.Util.CSClass;
using static seltalor.Util.gVar;
using static seltalor.Util.gFun;
using static seltalor.Util.ExcelHelper;

namespace seltalor.Sale
{
    /// <summary>
    /// Invoice.xaml 的交互逻辑
    /// </summary>
    public partial class Invoice : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Stores each chosen row's discount price as the customer's exclusive price for the unit
        /// in use. It updates an existing row or inserts a new one, inside the caller's
        /// transaction. It returns 1 on success or when nothing needs doing. It returns the
        /// affected-row count (0 or less) of the first statement that changes nothing, and -1 after
        /// an exception. Committing or rolling back is left to the caller.
        /// </summary>
        private async Task<int> UpdatePP(MySqlTransaction tran,String strCustomerID)
        {
            // Starts at -1 so that an exception path, which also sets -1 explicitly, reports
            // failure.
            int intAffectedRow = -1;
            string strExclusivePriceForS = null;
            string strExclusivePriceForB = null;
            bool blnFound = false;
            string strSQL;

            try
            {
                //check if server data can be changed
                if (SysPara.AutoUpdatePP == false)
                {
                    // With automatic price updating switched off, this counts as success, so the
                    // caller's save goes on without touching customer_exclusive_price.
                    return 1;
                }

                if (!await CSClass.IsExclusivePrice(tran, strCustomerID))
                {
                    // Customers without exclusive pricing are skipped the same way, returning
                    // success without any reads or writes.
                    return 1;
                }

                // Only rows with a GoodsID take part, so blank grid rows are passed over. Each row
                // does its own lookup followed by at most one write.
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        blnFound = false;
                        // Looks up the customer's exclusive-price record for this owner, customer
                        // and goods. blnFound is reset first, so a hit on a previous row does not
                        // carry over.
                        strSQL = "select * from customer_exclusive_price "
                                + " where owner_id = @owner_id"

                                + " and customer_id=@customer_id"
                                + " and goods_id=@goods_id";

                        // The command is bound to the caller's transaction, so the lookup sees
                        // rows this same transaction has already written earlier in the loop.
                        using (MySqlCommand cmd = new MySqlCommand(strSQL, tran.Connection, tran))
                        {
                            cmd.CommandTimeout = 100;
                            cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                            cmd.Parameters.AddWithValue("@customer_id", strCustomerID);
                            cmd.Parameters.AddWithValue("@goods_id", mcolGoodsChose[intI].GoodsID);
                            // The reader is disposed at the end of this block, before any update
                            // or insert runs. MySqlConnector does not allow another command on a
                            // connection while a reader is still open on it.
                            using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                            {
                                if (await dr.ReadAsync())
                                {
                                    blnFound = true;
                                    // Only the price column for the unit this row uses is read.
                                    // The other unit's variable keeps whatever value it already
                                    // had.
                                    if (mcolGoodsChose[intI].UsingSmallUnit == true)
                                    {
                                        strExclusivePriceForS = dr["exclusive_price_small_unit"].ToString();
                                        // An empty or NULL stored price is treated as "0". This
                                        // keeps the later decimal.Parse from failing and makes any
                                        // nonzero discount price count as a change.
                                        if (strExclusivePriceForS == null || strExclusivePriceForS.Length <= 0)
                                        {
                                            strExclusivePriceForS = "0";
                                        }
                                    }
                                    else
                                    {
                                        strExclusivePriceForB = dr["exclusive_price_big_unit"].ToString();
                                        if (strExclusivePriceForB == null || strExclusivePriceForB.Length <= 0)
                                        {
                                            strExclusivePriceForB = "0";
                                        }
                                    }
                                }
                            }
                        }

                        if (blnFound == true)
                        {
                            // An existing record is rewritten only when the row's discount price
                            // is nonzero and differs from the stored price for that unit. A zero
                            // discount price leaves the stored price alone.
                            bool blnNeedUpdate;
                            blnNeedUpdate = false;
                            //yes:execute update
                            if (decimal.Parse(mcolGoodsChose[intI].DiscPrice) != 0)
                            {
                                if (mcolGoodsChose[intI].UsingSmallUnit == true)
                                {
                                    // Example: stored small-unit price "10" and row DiscPrice
                                    // "12.5" give 10 != 12.5, so the small-unit price is updated
                                    // to 12.5. A stored value of "12.50" is equal as a decimal, so
                                    // no write happens.
                                    if (decimal.Parse(strExclusivePriceForS) != decimal.Parse(mcolGoodsChose[intI].DiscPrice))
                                    {
                                        blnNeedUpdate = true;
                                    }
                                }
                                else //big
                                {
                                    if (strExclusivePriceForB == null || strExclusivePriceForB.Length <= 0)
                                    {
                                        blnNeedUpdate = true;
                                    }
                                    else if (decimal.Parse(strExclusivePriceForB) != decimal.Parse(mcolGoodsChose[intI].DiscPrice))
                                    {
                                        blnNeedUpdate = true;
                                    }
                                }
                            }
                            // When no update is needed, the loop simply moves on, and this row
                            // adds nothing to the result.
                            if (blnNeedUpdate)
                            {
                                if (mcolGoodsChose[intI].UsingSmallUnit == true)
                                {
                                    // Only the price column of the unit in use is set; the other
                                    // unit's price column is not written.
                                    strSQL = " update customer_exclusive_price set exclusive_price_small_unit=" + gFun.StandardSQLNumber(mcolGoodsChose[intI].DiscPrice);
                                }
                                else //big
                                {
                                    strSQL = " update customer_exclusive_price set exclusive_price_big_unit=" + gFun.StandardSQLNumber(mcolGoodsChose[intI].DiscPrice);
                                }

                                // Stamps the editing user and the current time alongside the new
                                // price. The key columns stay as parameters, matching the earlier
                                // lookup.
                                strSQL = strSQL + ",modified_by=" + gVar.gUser.UserID.ToString()
                                + ",modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime())
                                + " where owner_id = @owner_id"
                                + " and customer_id=@customer_id"
                                + " and goods_id=@goods_id";


                                // Runs inside the same transaction, so a later failure on another
                                // row can still be rolled back together with this update by the
                                // caller.
                                intAffectedRow = await MySqlUtil.ExecuteNonQueryAsync(strSQL, tran, null, new MySqlParameter[]
                                {
                                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                    new MySqlParameter("@customer_id", strCustomerID),
                                    new MySqlParameter("@goods_id", mcolGoodsChose[intI].GoodsID)
                                });
                                // If an update touches no row, processing stops right away and
                                // that count is returned. Rows after this one are not processed.
                                if (intAffectedRow <= 0)
                                {
                                    return intAffectedRow;
                                }
                            }
                        }
                        else
                        {
                            //no:execute insert
                            object objUnitID;
                            // No record exists yet, so one is inserted for the unit in use. It
                            // carries that unit's ID and price, and the other unit's columns are
                            // left out of the insert. Unlike the update path, the insert does not
                            // check for a zero discount price.
                            if (mcolGoodsChose[intI].UsingSmallUnit == true)
                            {
                                objUnitID = mcolGoodsChose[intI].SmallUnitID;
                                strSQL = "insert into customer_exclusive_price(owner_id,customer_id,goods_id,small_unit_id,exclusive_price_small_unit,created_by) "
                                            + "values("
                                            + "@owner_id,@customer_id,@goods_id,@unit_id," + gFun.StandardSQLNumber(mcolGoodsChose[intI].DiscPrice) + ","
                                            + gVar.gUser.UserID.ToString()
                                            + ")";
                            }
                            else //big
                            {
                                objUnitID = mcolGoodsChose[intI].BigUnitID;
                                strSQL = "insert into customer_exclusive_price(owner_id,customer_id,goods_id,big_unit_id,exclusive_price_big_unit,created_by) "
                                            + "values("
                                            + "@owner_id,@customer_id,@goods_id,@unit_id," + gFun.StandardSQLNumber(mcolGoodsChose[intI].DiscPrice) + ","
                                            + gVar.gUser.UserID.ToString()
                                            + ")";
                            }
                            // The unit ID is passed as a parameter, taken from SmallUnitID or
                            // BigUnitID according to the unit chosen above.
                            intAffectedRow = await MySqlUtil.ExecuteNonQueryAsync(strSQL, tran, null, new MySqlParameter[]
                            {
                                new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                new MySqlParameter("@customer_id", strCustomerID),
                                new MySqlParameter("@goods_id", mcolGoodsChose[intI].GoodsID),
                                new MySqlParameter("@unit_id", objUnitID)
                            });
                            // A failed insert also ends the loop early and returns its count.
                            if (intAffectedRow <= 0)
                            {
                                return intAffectedRow;
                            }
                        }
                    }
                }

                // Reached only when every row was skipped or written with at least one affected
                // row.
                intAffectedRow = 1;

            }
            catch (Exception ex)
            {
                // Any exception, including a decimal.Parse failure on a price string, is shown to
                // the user and reported as -1.
                intAffectedRow = -1;
                MessageBox.Show(ex.Message);
            }

            return intAffectedRow;
        }

        /// <summary>
        /// On Enter, resolves the typed or scanned text to a goods ID. A match adds one unit of
        /// that goods to the cart and resets the box for the next scan. No match opens the goods
        /// search instead.
        /// </summary>
        private async void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            GS1Class oGS1 = null;
            string strKeywords;
            try
            {
                // Other keys pass through untouched, so normal typing in the box is not affected.
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    strKeywords = txtKeywords.Text.Trim();
                    if (strKeywords.Length <= 0)
                    {
                        return;
                    }

                    // Nothing is added while the currency or exchange-rate state is invalid, and
                    // the keywords stay in the box.
                    if (IsValidCSAndExRate() == false)
                    {
                        return;
                    }

                    // The raw text is the default lookup key. It is replaced only when GS1 parsing
                    // is enabled and actually yields a result.
                    string strResultAfterParseGS1 = strKeywords;
                    if (SysPara.enabledGs1DatabarExpandedComposite)
                    {
                        // When the scan parses as GS1 data, its GTIN becomes the lookup key. The
                        // parsed object is also passed on to AddToCart.
                        oGS1 = sysFun.ParseGS1(strResultAfterParseGS1);
                        if (oGS1 != null)
                        {
                            strResultAfterParseGS1 = oGS1.GTIN; //using gtin to search when scan two-dimension
                        }
                    }
                    //search by qr code or bar code
                    string strGoodsID = await sysFun.GetGoodsIDFromCode(strResultAfterParseGS1);

                    if (strGoodsID != null)
                    {
                        // A successful match adds a quantity of one, then scrolls the grid to its
                        // end and clears and refocuses the box so another code can be scanned at
                        // once.
                        await AddToCart(strGoodsID, decimal.One, false, 0, true, false, null, false, -1, oGS1);
                        gFun.ScrollToEnd(scrMain);
                        txtKeywords.Text = "";
                        txtKeywords.Focus();
                        return;
                    }
                    else
                    {
                        // The search uses the original trimmed keywords, not the GTIN extracted
                        // from GS1 data.
                        SelectGoods(strKeywords);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Reacts to every edit of the payment box. It shows or hides the extra payment fields,
        /// picks a default payment mode the first time one is needed, and refreshes the
        /// received-amount display.
        /// </summary>
        private async void txtThisPayment_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The combo box can still be null if the event fires while the control is still being
            // built; the whole handler is then skipped.
            if (cboPaymentMode != null)
            {
                String strValue = (sender as System.Windows.Controls.TextBox).Text.Trim().ToString();
                // A lone minus sign is a half-typed negative number. Returning here leaves the
                // panel and the totals as they are until a digit follows.
                if (strValue.Equals("-"))
                {
                    return;
                }

                // Only a nonzero decimal shows the extra payment info. For example "0", "0.00" or
                // text that is not a number hides the panel.
                if (strValue.Length > 0 && gFun.IsDecimal(strValue) && decimal.Parse(strValue) != 0)
                {
                    spOtherPaymentInfo.Visibility = System.Windows.Visibility.Visible;

                    if (cboPaymentMode.SelectedValue == null)
                    {
                        // The saved payment mode is read from the ini with "-1" as the default
                        // when nothing is stored. A negative value therefore means no stored
                        // choice.
                        int intValue = int.Parse(sysFun.ReadIniByMsgIDAndUser(INDEX_UNIT_PRICE, "PAYMENT_MODE", "-1"));
                        if (intValue < 0)
                        {
                            // With no stored choice, the second entry of the combo box is
                            // selected.
                            cboPaymentMode.SelectedIndex = 1;
                        }
                        else
                        {
                            cboPaymentMode.SelectedValue = intValue;
                        }
                    }
                }
                else
                {
                    spOtherPaymentInfo.Visibility = System.Windows.Visibility.Hidden;
                }

                // Runs for both shown and hidden states, so the received amount follows every
                // accepted edit.
                await ShowAmountReceived(mintOpType, false, false);
            }
        }

        /// <summary>
        /// Fills the payment box with the amount still owed, worked out by operation type, and then
        /// refreshes the received-amount display. An empty total or an invalid currency state
        /// leaves the payment unchanged.
        /// </summary>
        private async void btnPayInFull_Click(object sender, RoutedEventArgs e)
        {
            decimal decPayment;
            try
            {
                if (IsValidCSAndExRate() == false)
                {
                    return;
                }

                if (txtTotalAmountAfterDiscount.Text.Length <= 0)
                {
                    return;
                }

                decimal decTotalAmount = decimal.Parse(txtTotalAmountAfterDiscount.Text);

                // Only operation types 1, 2 and 5 have a pay-in-full rule. Any other type returns
                // without writing the payment box.
                switch (mintOpType)
                {
                    case 1:
                        // For a new invoice, the whole discounted total is due.
                        decPayment = decTotalAmount;
                        break;
                    case 2:
                        // When the sales order ID is valid, the deposit deduction is also
                        // subtracted. Example: total 1000, deduction 200, paid earlier 300 gives
                        // 1000 - 200 - 300 = 500.
                        if (IsValidSOID() == true)
                        {
                            if (txtDepositDeduction.Text.Trim().Length <= 0)
                            {
                                // An empty deduction box is set to "0" first, so that
                                // decimal.Parse below does not throw.
                                txtDepositDeduction.Text = "0";
                            }

                            decPayment = decTotalAmount
                                        - decimal.Parse(txtDepositDeduction.Text)
                                        - mdecTotalPaidExceptThisPayAndDepositDeduction;
                        }
                        else
                        {
                            // Without a valid sales order, only the amount already paid is
                            // subtracted. For example, 1000 - 300 = 700.
                            decPayment = decTotalAmount
                                - mdecTotalPaidExceptThisPayAndDepositDeduction;
                        }
                        break;
                    case 5:
                        if (txtDepositDeduction.Text.Trim().Length <= 0)
                        {
                            txtDepositDeduction.Text = "0";
                        }
                        // For type 5 there is no earlier payment to subtract, only the deposit
                        // deduction. For example, 1000 - 200 = 800.
                        decPayment = decTotalAmount
                                    - decimal.Parse(txtDepositDeduction.Text);
                        break;
                    default:
                        return;
                }

                // The result is written back formatted with SysPara.AmountDP. This triggers
                // txtThisPayment_TextChanged, and the display is then refreshed once more here.
                txtThisPayment.Text = gFun.Thousands(decPayment, SysPara.AmountDP);
                await ShowAmountReceived(mintOpType, false, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// check if it need to save
        /// </summary>
        private bool NeedSave()
        {
            // Builds a fresh hash of the form and compares it with mstrOldFlagSave. Any difference
            // counts as unsaved changes. The new hash is also kept in mstrNewFlagSave.
            bool blnNeed = false;
            try
            {
                mstrNewFlagSave = GetFlagForNeedSave();

                // If the flag could not be built and is null, Equals throws. The catch then shows
                // the message and the method reports false.
                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    blnNeed = false;
                }
                else
                {
                    blnNeed = true;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnNeed;
        }
        /// <summary>
        /// get flag base header data and detail data
        /// </summary>
        private string GetFlagForNeedSave()
        {
            // Concatenates the header and detail values in a fixed order and returns their
            // 32-character MD5. It returns null if anything throws. The comparison in NeedSave is
            // only meaningful when the stored flag was built by this same method under the same
            // settings.
            string strFlag = null;
            string strData = "";
            try
            {
                //header
                if (cboCustomer.SelectedValue != null)
                {
                    strData = cboCustomer.SelectedValue.ToString();
                }
                // With multi-currency sales off, a constant "1" stands in for the exchange rate.
                // Switching the setting therefore changes the hash.
                if (SysPara.EnableMCurrencySales == true)
                {
                    if (moCSCurreny != null)
                    {
                        strData += moCSCurreny.ExRate.ToString();
                    }
                }
                else
                {
                    strData += "1";
                }

                if (cboSales.SelectedValue != null)
                {
                    strData += cboSales.SelectedValue.ToString();
                }

                if (dateVoucher.SelectedDate.HasValue)
                {
                    strData += gFun.FormatDate(dateVoucher.SelectedDate.Value);
                }
                strData += cboCustomerAddr.Text.ToString();
                strData += cboCustomerContact.Text.ToString();
                strData += txtCustomerTel.Text.Trim().ToString();
                strData += txtCustomerFax.Text.Trim().ToString();
                // Optional header fields are included only when their feature setting is on, so a
                // hidden field's leftover text cannot mark the form as changed.
                if (SysPara.EnabledCustomerPONo)
                {
                    strData += txtCustomerPONo.Text.ToString().Trim();
                }
                if (SysPara.EnabledSalesPaymentTerms)
                {
                    strData += cboPaymentTerms.Text.ToString().Trim();
                }

                if (SysPara.EnabledDeliveryWay)
                {
                    strData += cboDeliveryWay.Text.ToString().Trim();
                }
                if (SysPara.EnabledPicking)
                {
                    strData += cboRoute.Text.ToString().Trim();
                    if (dateDelivery.SelectedDate.HasValue)
                    {
                        strData += gFun.FormatDate(dateDelivery.SelectedDate.Value);
                    }
                }
                strData += txtTotalQty.Text.ToString().Trim();
                strData += txtSubtotal.Text.ToString().Trim();
                // The tax-rate box counts only when taxed prices are not in use. The totals below
                // always count.
                if (sysFun.CanUseTaxedPrice() == false)
                {
                    strData += txtTaxRate.Text.Trim();
                }
                strData += txtTotalTax.Text.Trim();
                strData += txtTaxedSubtotal.Text.ToString().Trim();
                strData += txtShipping.Text.ToString().Trim();
                strData += txtOtherFees.Text.ToString().Trim();
                strData += txtTotalAmount.Text.Trim();
                if (SysPara.EnabledAdjustment)
                {
                    strData += txtAdjustment.Text.Trim();
                }
                strData += txtTotalAmountAfterDiscount.Text.ToString().Trim();
                strData += txtThisPayment.Text.Trim();
                // The payment mode counts only while its combo box is visible and has a selection.
                if (cboPaymentMode.Visibility == System.Windows.Visibility.Visible)
                {
                    if (cboPaymentMode.SelectedValue != null)
                    {
                        strData += cboPaymentMode.SelectedValue.ToString();
                    }
                }

                strData += txtDesc.Text.ToString().Trim();

                //detail
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    // Detail rows without a GoodsID are ignored, so adding or removing blank rows
                    // does not change the hash.
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (mcolGoodsChose[intI].WarehouseID != null)
                        {
                            strData += mcolGoodsChose[intI].WarehouseID;
                        }

                        if (mcolGoodsChose[intI].BatchNo != null)
                        {
                            strData += mcolGoodsChose[intI].BatchNo;
                        }

                        if (mcolGoodsChose[intI].OrderQTY != null)
                        {
                            strData += mcolGoodsChose[intI].OrderQTY;
                        }

                        if (mcolGoodsChose[intI].QTY != null)
                        {
                            strData += mcolGoodsChose[intI].QTY;
                        }

                        if (mcolGoodsChose[intI].UnitPrice != null)
                        {
                            strData += mcolGoodsChose[intI].UnitPrice;
                        }

                        if (mcolGoodsChose[intI].DiscPrice != null)
                        {
                            strData += mcolGoodsChose[intI].DiscPrice;
                        }

                        if (mcolGoodsChose[intI].Amount != null)
                        {
                            strData += mcolGoodsChose[intI].Amount;
                        }

                        if (mcolGoodsChose[intI].Remark != null)
                        {
                            strData += mcolGoodsChose[intI].Remark;
                        }

                        // The per-row tax values count only when taxed sales prices are enabled.
                        if (SysPara.EnabledSalesTaxedPrice)
                        {
                            if (mcolGoodsChose[intI].Tax != null)
                            {
                                strData += mcolGoodsChose[intI].Tax;
                            }

                            if (mcolGoodsChose[intI].TaxRate != null)
                            {
                                strData += mcolGoodsChose[intI].TaxRate;
                            }

                            if (mcolGoodsChose[intI].TaxedPrice != null)
                            {
                                strData += mcolGoodsChose[intI].TaxedPrice;
                            }

                            if (mcolGoodsChose[intI].TaxedDiscPrice != null)
                            {
                                strData += mcolGoodsChose[intI].TaxedDiscPrice;
                            }

                            if (mcolGoodsChose[intI].TaxedAmount != null)
                            {
                                strData += mcolGoodsChose[intI].TaxedAmount;
                            }
                        }
                    }
                }

                // Hashing keeps the stored flag a fixed size however many rows the invoice has.
                strFlag = EncryptClass.GetMd5(strData, 32);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Returns null when an exception occurred. NeedSave then handles it as described
            // above.
            return strFlag;
        }

        private async Task ChangeFromAddToEdit()
        {
            try
            {
                // Switches the tab from add mode to modify mode for the bill just saved, then
                // reloads the form through InitAsync in mode 2 using mstrSbid.
                chkShowInventory.IsChecked = false;
                MainWindow w = (MainWindow)Window.GetWindow(this);
                int msgId;
                string strFormName;
                // The tab caption depends on three things: whether this is a return, whether the
                // international software is installed and, if so, whether SB printing is enabled.
                if (mblnIsReturn == true)
                {
                    msgId = 16;
                    strFormName = gFun.ReadTextFromLanguage("10478");
                }
                else
                {
                    msgId = 2;
                    if (gblnIsInstalledInternationalSW)
                    {
                        if (SysPara.EnabledPrintSB)
                        {
                            strFormName = gFun.ReadTextFromLanguage("10941");
                        }
                        else
                        {
                            strFormName = gFun.ReadTextFromLanguage("11077");
                        }
                    }
                    else
                    {
                        strFormName = gFun.ReadTextFromLanguage("10475");
                    }
                }

                // The tab is looked up by mintMsgID, so the renamed tab is the one hosting this
                // control.
                w.TabIsOpened(mintMsgID).Header = strFormName;
                // mstrSbid must already hold the saved bill ID, as HandlePrint ensures, because
                // the form is reloaded from it.
                await InitAsync(2, mstrSbid, mblnIsReturn);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// To disable print buttons when we print
        /// </summary>
        /// <param name="blnIsEanble"></param>
        private void SetEnablePrintButtons(bool blnIsEanble)
        {
            try
            {
                // The plain, SB and DN print groups each have print, preview, export and printer
                // buttons. All twelve are switched together.
                btnPrint.IsEnabled = blnIsEanble;
                btnPreview.IsEnabled = blnIsEanble;
                btnExport.IsEnabled = blnIsEanble;
                btnPrinter.IsEnabled = blnIsEanble;

                btnPrintSB.IsEnabled = blnIsEanble;
                btnPreviewSB.IsEnabled = blnIsEanble;
                btnExportSB.IsEnabled = blnIsEanble;
                btnPrinterSB.IsEnabled = blnIsEanble;

                btnPrintDN.IsEnabled = blnIsEanble;
                btnPreviewDN.IsEnabled = blnIsEanble;
                btnExportDN.IsEnabled = blnIsEanble;
                btnPrinterDN.IsEnabled = blnIsEanble;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shared print, preview and export flow. The clicked button's Tag picks the action, and
        /// msgId picks the document. It saves or confirms unsaved data first, checks the printer
        /// for a real print, then calls PrintDoc. The cursor and buttons are always restored in
        /// finally.
        /// </summary>
        private async Task HandlePrint(object sender, int msgId)
        {
            bool blnNotYetSetPrinter = false;
            string strDocNo = null;
            bool blnIsAddAndPrint = false;
            bool blnUseOldDataWhenPrint = false;
            int intPrintType = -1; //-1:preview;1:print;2:export;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Disabling every print button stops a second click from starting another save or
                // print while this one is still awaiting.
                SetEnablePrintButtons(false);

                // Tag values follow the codes noted on intPrintType. A Tag that is not numeric
                // throws, and the finally block still restores the buttons.
                string strPrintType = (sender as System.Windows.Controls.Button).Tag.ToString();
                intPrintType = int.Parse(strPrintType);
                // Export closes the "more" popup first, since that is presumably where the export
                // buttons live.
                if (intPrintType == 2)
                {
                    if (ppMore.IsPopupOpen)
                    {
                        ppMore.IsPopupOpen = false;
                    }
                }

                // msgId 20 prints under the invoice number; every other type uses the voucher
                // number.
                bool blnIsInvoice = msgId == 20;

                //remove empty rows
                sysFun.RemoveEmptyRows(mcolGoodsChose);

                // The operation type decides whether saving must happen before printing and where
                // the document number comes from.
                switch (mintOpType)
                {
                    case 1: //add  
                    case 5: //done
                        // Add and done modes require add permission or admin rights. Without them
                        // the method returns, printing nothing.
                        if ((gUser.SbAdd == 1) || (gUser.IsAdmin == 1))
                        {
                            // The new bill is saved first; if saving fails, nothing is printed.
                            if ((await Save(sender, false, false, false, false)) == false)
                            {
                                return;
                            }

                            // The ID of the just-saved bill is needed both for the reload and for
                            // PrintDoc. If it cannot be found, a message is shown and printing
                            // stops.
                            mstrSbid = await GetLatestBillIDAfterAddNew();
                            if (mstrSbid == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30226"));
                                return;
                            }
                            // Preview and export switch the form to modify mode and take the
                            // document number from the reloaded boxes. A direct print keeps the
                            // number null and marks the form for clearing in finally.
                            if (intPrintType != 1)
                            {
                                await ChangeFromAddToEdit();
                                if (blnIsInvoice)
                                {
                                    strDocNo = txtInvoiceNo.Text;
                                }
                                else
                                {
                                    strDocNo = txtVoucherNo.Text;
                                }
                            }
                            else
                            {
                                blnIsAddAndPrint = true;
                            }
                        }
                        else
                        {
                            return;
                        }
                        break;
                    case 2: //Invoice-modify
                        if ((gUser.SbEdit == 1) || (gUser.IsAdmin == 1))
                        {
                            // With edit rights, pending changes prompt the user to save before
                            // printing. Without edit rights there is no prompt, and the current
                            // rows are printed.
                            if (NeedSave())
                            {
                                if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    if ((await Save(sender, false, false, false, false)) == false)
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    // Declining the save prints the rows as originally loaded, so
                                    // the printout matches what is stored.
                                    blnUseOldDataWhenPrint = true;
                                }
                            }
                        }

                        // The document number is always taken from the boxes in modify mode,
                        // whether or not a save just happened.
                        if (blnIsInvoice)
                        {
                            strDocNo = txtInvoiceNo.Text.Trim();
                        }
                        else
                        {
                            strDocNo = txtVoucherNo.Text.Trim();
                        }
                        break;
                    default:
                        {
                            // Other operation types print without saving, using the number already
                            // shown.
                            if (blnIsInvoice)
                            {
                                strDocNo = txtInvoiceNo.Text.Trim();
                            }
                            else
                            {
                                strDocNo = txtVoucherNo.Text.Trim();
                            }
                        }
                        break;
                }

                // Only a real print needs a configured printer. Preview and export skip this
                // check.
                if (intPrintType == 1)
                {
                    // The printer is stored per document in the local ini under "active_printer",
                    // keyed by msgId. The key uses msgId before the POS remap below.
                    String strPrinterName = gVar.giniLocal.ReadString("active_printer", msgId.ToString(), "");
                    if (strPrinterName.Length <= 0)
                    {
                        // An empty name gets one more lookup through ExcelHelper before it is
                        // treated as unset.
                        strPrinterName = ExcelHelper.FixOldVersionPrinterName(msgId, strPrinterName);
                    }

                    if (strPrinterName.Length <= 0)
                    {
                        blnNotYetSetPrinter = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                        return;
                    }

                    // A configured name that is not an installed printer is handled like an unset
                    // one, so the printer setup opens from finally.
                    if (PrinterClass.ExistedPrinterName(strPrinterName) == false)
                    {
                        blnNotYetSetPrinter = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                        return;
                    }
                }


                //invoice or sales return
                //change doc_type to 9 for using the page size of the pos printer
                if (msgId == 10 || msgId == 11)
                {
                    // Invoice (10) and sales return (11) switch to document type 9 when set to the
                    // POS receipt page size. Type 20 is never remapped.
                    if (sysFun.IsUsingPosReceiptPageSize(msgId))
                    {
                        msgId = 9;
                    }
                }


                // The rows passed to PrintDoc are the originally loaded ones only when the user
                // declined to save in modify mode.
                if (blnUseOldDataWhenPrint)
                {
                    await PrintDoc(msgId, mcolGoodsOriginal, mstrSbid, intPrintType, moCSCurreny, strDocNo);
                }
                else
                {
                    await PrintDoc(msgId, mcolGoodsChose, mstrSbid, intPrintType, moCSCurreny, strDocNo);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs even after early returns, so the wait cursor and disabled buttons never
                // stay stuck.
                Mouse.OverrideCursor = null;
                SetEnablePrintButtons(true);

                if (intPrintType == 1)
                {
                    // With no usable printer, the printer button's click is raised so printer
                    // setup opens. An add-and-print form has already been saved, so it is
                    // cleared in either case.
                    if (blnNotYetSetPrinter)
                    {
                        // Raising the printer button's click sends the user into printer setup.
                        // Example: adding with no printer configured saves the bill, shows the
                        // message, opens setup and then clears the form.
                        this.btnPrint.Dispatcher.Invoke(new Action(delegate
                        {
                            this.btnPrinter.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                        }));
                    }
                    if (blnIsAddAndPrint)
                    {
                        // Clearing applies only to add-and-print. Preview and export have already
                        // switched the form to modify mode.
                        ClearData(false);
                    }
                }
            }
        }

        private void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Accepts input made only of digits with at most one dot, such as "5", "." or ".25".
            // Any other character is blocked.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            if (re.IsMatch(e.Text))
            {
                // A second dot is refused when the box already contains one, so "1.2" cannot turn
                // into "1.2.".
                if ((e.Text == ".") && ((sender as System.Windows.Controls.TextBox).Text.Contains(e.Text)))
                {
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// calcute the amount, subtotal, taxed_subtotal after lostfocus in disc rate
        /// </summary>
        private void txtDiscountRate_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clears the focus flag before recalculating, so UpdateTotal sees that the rate box is
            // no longer being edited. Unlike the other boxes, this one is not reformatted.
            mblnFocusDiscRate = false;
            UpdateTotal(true);
        }
        /// <summary>
        /// calcute the amount, subtotal, taxed_subtotal after lostfocus in qty
        /// </summary>
        private void txtQty_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Closes the goods search popup when the qty box loses focus, so it does not stay
                // open over the grid.
                mblnFocusQty = false;
                if (popSearchGoods.IsOpen)
                {
                    popSearchGoods.IsOpen = false;
                }

                // In return mode a positive qty is turned negative. Example: "3" becomes "-3". An
                // empty box or a lone "-" returns early, skipping formatting and the total update.
                if (mblnIsReturn)
                {
                    string strValue = (sender as TextBox).Text.Trim();
                    if (strValue.Length <= 0)
                    {
                        return;
                    }
                    if (strValue.Equals("-"))
                    {
                        return;
                    }
                    if (!strValue.Contains("-"))
                    {
                        strValue = "-" + strValue;
                        (sender as TextBox).Text = strValue;
                        // After the text is changed here, the row values are recalculated through
                        // DispalyedPriceClass, so the row's amounts follow the negated qty before
                        // totals run.
                        DispalyedPriceClass.txtQty_TextChanged(sender, ref mcolGoodsChose, chkSynQTY.IsChecked == true, mblnIsReturn, this.mintIsTaxInclusive, 1);
                    }
                }

                // Separators are added back using SysPara.QtyDP; the matching GotFocus handler
                // removes them for editing.
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, SysPara.QtyDP);
                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// calcute the amount, subtotal, taxed_subtotal after lostfocus in disc price
        /// </summary>
        private void txtDisplayedDiscPrice_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            mblnFocusDiscPrice = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, SysPara.PriceDP);
            UpdateTotal(true);
        }

        /// <summary>
        /// calcute the subtotal, total_discount_amount, total_tax, taxed_subtotal after lostfocus in amount
        /// </summary>
        private void txtDisplayedAmount_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Same return-mode sign rule as qty. A positive amount such as "50" becomes "-50",
                // and the row is recalculated from it before totals.
                mblnFocusAmount = false;
                if (mblnIsReturn)
                {
                    string strValue = (sender as TextBox).Text.Trim();
                    if (strValue.Length <= 0)
                    {
                        return;
                    }
                    if (strValue.Equals("-"))
                    {
                        return;
                    }
                    if (!strValue.Contains("-"))
                    {
                        strValue = "-" + strValue;
                        (sender as TextBox).Text = strValue;
                        DispalyedPriceClass.txtDisplayedAmount_TextChanged(sender, ref mcolGoodsChose, mblnIsReturn, this.mintIsTaxInclusive, 1);
                    }
                }

                // Formatting with SysPara.AmountDP happens only when the early returns above were
                // not taken.
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, SysPara.AmountDP);
                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The clicked button is passed on unchanged, so its Tag still decides between print,
        /// preview and export inside HandlePrint.
        /// </summary>
        private async void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sales invoices print as msgId 20 when the international software is installed,
                // else as 10. Returns always print as 11.
                if (mblnIsReturn == false)
                {
                    if (gVar.gblnIsInstalledInternationalSW)
                    {
                        await HandlePrint(sender, 20);
                    }
                    else
                    {
                        await HandlePrint(sender, 10);
                    }
                }
                else
                {
                    await HandlePrint(sender, 11);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtThisPayment_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // In return mode a nonzero payment is made negative. For example "20" becomes
                // "-20", while "0" stays as it is.
                if (mblnIsReturn)
                {
                    string strValue = (sender as TextBox).Text.Trim();
                    if (strValue.Length <= 0)
                    {
                        return;
                    }
                    if (strValue.Equals("-"))
                    {
                        return;
                    }

                    if (!strValue.Contains("-"))
                    {
                        if (decimal.Parse(strValue) != 0)
                        {
                            strValue = "-" + strValue;
                            (sender as TextBox).Text = strValue;
                        }
                    }
                }
                // An empty payment box is set to "0" before formatting, so the total never sees
                // blank text.
                if ((sender as TextBox).Text.Trim().Length <= 0)
                {
                    (sender as TextBox).Text = "0";
                }

                gFun.ShowNumberGroupSeparatorOnTextBox(sender, SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtAdjustment_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Marks the adjustment as being edited and strips group separators so the raw number
            // can be typed.
            mblnFocusAdjustment = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        private void txtAdjustment_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                mblnFocusAdjustment = false;
                // An empty box or a lone "-" is left unformatted, so a half-typed negative
                // adjustment is not disturbed.
                string strValue = (sender as TextBox).Text.Trim();
                if (strValue.Length <= 0)
                {
                    return;
                }

                if (strValue.Equals("-"))
                {
                    return;
                }

                gFun.ShowNumberGroupSeparatorOnTextBox(sender, SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Each GotFocus handler sets its focus flag and selects the whole text, so typing replaces
        /// the old value. The matching LostFocus handler clears the flag again.
        /// </summary>
        private void txtQty_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            mblnFocusQty = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        private void txtDiscountRate_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            mblnFocusDiscRate = true;
            // The discount-rate box has no separators to remove, so it only sets the flag and
            // selects its text.
            GridClass.SelectAllText(sender, e);
        }

        private void txtDisplayedDiscPrice_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            mblnFocusDiscPrice = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        private void txtDisplayedPrice_KeyDown(object sender, KeyEventArgs e)
        {
            // Key filtering allows decimals up to SysPara.PriceDP places for the price boxes.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, SysPara.PriceDP, false);
        }

        private void txtDiscountRate_KeyDown(object sender, KeyEventArgs e)
        {
            // The discount rate is fixed at two decimal places, independent of the price and
            // amount settings.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, 2, false);
        }

        private void txtDisplayedDiscPrice_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, SysPara.PriceDP, false);
        }

        private void txtDisplayedAmount_KeyDown(object sender, KeyEventArgs e)
        {
            // The amount and payment boxes pass mblnIsReturn as the last argument, while the
            // adjustment box always passes true.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, SysPara.AmountDP, mblnIsReturn);
        }

        private void txtAdjustment_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, SysPara.AmountDP, true);
        }

        private void txtThisPayment_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, SysPara.AmountDP, mblnIsReturn);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Opens tab 12 in the main window, passing this click and its event args through.
            MainWindow w = (MainWindow)Window.GetWindow(this);
            w.OpenTab(sender, e, 12, -1, null, null, null, null, null, null);
        }
        /// <summary>
        /// when print any report, if printer name did nt set, it
        /// will ask you select one printer
        /// </summary>
        private void HandlePrinterSetting(int msgId)
        {
            try
            {
                // The setup dialog is modal and owned by the main window. It receives the
                // document's msgId before it is shown.
                PrinterSetupWindow f = new PrinterSetupWindow();
                f.Owner = (MainWindow)Window.GetWindow(this);
                f.ReceiverData(msgId);
                f.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
