/*
 * Saves a purchase receipt, or a return when mblnIsReturn is set, and handles the events of its
 * form. Save checks the form controls first. It then opens one MySQL transaction and runs a chain
 * of writes: header, detail rows, money in/out records, order received quantities, latest prices,
 * shipping money records, payments, deposit and cost flags. It commits only if every step reports
 * success and rolls back otherwise. The handlers share state through mcolGoodsChose, whose rows
 * are matched by SN through each control's Tag, and through focus flags and
 * mblnIsFirstTimeLoading, which keep code-driven text changes from being treated as user edits.
 */
using MySqlConnector;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using seltalor.Util;
using seltalor.Settings;
using seltalor.Purchase;

namespace seltalor.Purchase
{
    /// <summary>
    /// PurchaseReceipt.xaml 的交互逻辑
    /// </summary>
    public partial class PurchaseReceipt : UserControl
    {
        /// <summary>
        /// Opens the payment tab for the supplier and voucher number shown on this form. Users with
        /// edit rights or admin are first offered to save pending changes. That save shows no
        /// success message and does not clear the cursor, and a failed save stops here. Answering
        /// No, or lacking the rights, skips the save, so the tab gets whatever voucher number the
        /// form shows.
        /// </summary>
        private async void imgAddPayment_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strCSID = null;

            try
            {
                if ((gVar.gUser.PiEdit == 1) || (gVar.gUser.IsAdmin == 1))
                {
                    if (NeedSave() == true)
                    {
                        if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            if (await Save(sender, e, false, false, false, false) == false)
                            {
                                return;
                            }
                        }
                    }
                }

                // With no supplier selected, null is passed on as the supplier ID.
                if (cboSupplier.SelectedValue != null)
                {
                    strCSID = cboSupplier.SelectedValue.ToString();
                }

                string strVoucherNo = txtVoucherNo.Text;

                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 252, 1, null, strCSID, strVoucherNo, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgModifyExRateShipping_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Delegates to HandleModfiyExRate with true, the flag used from the shipping
            // exchange-rate image.
            HandleModfiyExRate(true);
        }

        private void cboPaymentMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Persists the chosen payment mode per user under key PAYMENT_MODE with ID 105; a
            // cleared selection writes nothing, so the last stored value stays.
            if (cboPaymentMode.SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser(105, "PAYMENT_MODE", cboPaymentMode.SelectedValue.ToString());
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the form and resets the voucher date to now before asking MainWindow to
                // open a tab with menu ID 105 in mode 1.
                ClearData();
                dateVoucher.SelectedDate = DateTime.Now;
                int intMenuID;
                intMenuID = 105;
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, intMenuID, 1, null, null, null, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets IsVisibleSAIDFreight on rows from whether their paid freight is non-zero. With
        /// blnSpecifySN false, each row that has a GoodsID is judged by its own PaidFreight. With
        /// true, only the row whose SN equals strSN is judged, by strPaidShipping instead of its
        /// stored value, and the loop ends there. Example: "0.00" parses to zero and hides the
        /// flag, while "5" shows it. Text that is not a number makes decimal.Parse throw, which is
        /// shown in a message box and leaves later rows untouched.
        /// </summary>
        private void SetVisibleSAFreight(bool blnSpecifySN, string strSN = null, string strPaidShipping= null)
        {
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        if (blnSpecifySN)
                        {
                            // strSN must be non-null when blnSpecifySN is true, since Equals is
                            // called on it.
                            if (!strSN.Equals(mcolGoodsChose[i].SN))
                            {
                                continue;
                            }
                            else
                            {
                                if ((strPaidShipping == null) || (strPaidShipping.Length <= 0) || (decimal.Parse(strPaidShipping) == decimal.Zero))
                                {
                                    mcolGoodsChose[i].IsVisibleSAIDFreight = false;
                                }
                                else
                                {
                                    mcolGoodsChose[i].IsVisibleSAIDFreight = true;
                                }
                                break;
                            }

                        }
                        // Reached only when blnSpecifySN is false, because the specified-SN branch
                        // either continues or breaks.
                        string strCurRow = mcolGoodsChose[i].PaidFreight;
                        if ((strCurRow == null) || (strCurRow.Length <= 0) || (decimal.Parse(strCurRow) == decimal.Zero))
                        {
                            mcolGoodsChose[i].IsVisibleSAIDFreight = false;
                        }
                        else
                        {
                            mcolGoodsChose[i].IsVisibleSAIDFreight = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtPaidShipping_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the paid-freight focus flag, puts group separators back using AmountDP
                // places, and recomputes totals so the footer reflects the edited value.
                mblnGotFocusPaidFreight = false;
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void txtPaidShipping_GotFocus(object sender, RoutedEventArgs e)
        {
            // Sets the focus flag and strips separators so the user edits a plain number;
            // selecting all text lets typing replace it.
            mblnGotFocusPaidFreight = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        private void txtTotalPaidFreight_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// When chkSynTackingNo is ticked, copies the tracking number typed into one row to every
        /// other enabled row that has goods.
        /// </summary>
        private void txtTrackingNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Changes during the first load, or while the tracking-number focus flag is off,
                // are not propagated, so text set by code does not spread to other rows.
                if (mblnIsFirstTimeLoading == true)
                {
                    return;
                }

                if (mblnGotFocusTrackingNo == false)
                {
                    return;
                }

                if ((sender as TextBox) == null)
                {
                    return;
                }

                // strPaidFreight holds the trimmed tracking-number text. Empty text returns early,
                // so clearing one row leaves the other rows' numbers as they were.
                string strPaidFreight = (sender as TextBox).Text.Trim();
                if (strPaidFreight.Length <= 0)
                {
                    return;
                }

                string strSN;
                // The row's SN comes from the text box Tag; a box without a Tag cannot be matched
                // to a row and is ignored.
                if ((sender as TextBox).Tag != null)
                {
                    strSN = (sender as TextBox).Tag.ToString();
                }
                else
                {
                    return;
                }

                if (chkSynTackingNo.IsChecked == true)
                {
                    for (int intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                    {
                        // The source row is skipped by SN; rows without a GoodsID, or disabled
                        // rows, keep their own tracking number.
                        if ((mcolGoodsChose[intIndex].GoodsID != null) && (mcolGoodsChose[intIndex].IsEnabled == true) && (mcolGoodsChose[intIndex].SN.Equals(strSN) == false))
                        {
                            mcolGoodsChose[intIndex].TrackingNo = strPaidFreight;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            int intMenuId;
            // Opens the query tab with menu ID 107 and mode -1.
            intMenuId = 107;
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, intMenuId, -1, null, null, null, null, null, null);
        }

        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            int intMenuID;
            // Returns and receipts keep separate printer setups, selected by menu ID 106 or 105,
            // which is passed to the modal dialog owned by the main window.
            if (mblnIsReturn == true)
            {
                intMenuID = 106;
            }
            else
            {
                intMenuID = 105;
            }
            PrinterSetupWindow oWindow = new PrinterSetupWindow();
            oWindow.Owner = (MainWindow)System.Windows.Window.GetWindow(this);
            oWindow.ReceiverData(intMenuID);
            oWindow.ShowDialog();
        }

        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            // Key filtering is delegated to gFun.AllowTextBoxDecimal with QtyDP places and the
            // return flag; a true result marks the key handled, so it never reaches the text box.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, mblnIsReturn);
        }

        /// <summary>
        /// Runs when an edited receipt is saved. If any payment bill raised from this receipt names
        /// another supplier, those bills and the money_io rows of the first such bill are moved to
        /// strCSID. Returns 0 when nothing differs and a negative value when the bill update fails;
        /// otherwise it returns the money_io update result. Exceptions are shown in a message box,
        /// not thrown, and give a negative result.
        /// </summary>
        public async Task<int> UpdateSupplierIDForPayment(string strCSID, string strRIID, MySqlTransaction tran)
        {
            int intResult = 0;

            try
            {
                // The bill's from_doc_type must match the type Save uses for this receipt:
                // INDEX_TAX for returns and INDEX_TAX_RATE otherwise, the same choice as
                // intVoucherTypeID there.
                int intDocType;
                if (mblnIsReturn == true)
                {
                    intDocType = INDEX_TAX;
                }
                else
                {
                    intDocType = INDEX_TAX_RATE;
                }

                // All queries run on the caller's transaction, so they see rows written earlier in
                // the same Save and roll back with it. Only one payment_id is fetched because of
                // limit 0,1.
                string strPaymentID = await MySqlUtil.GetSingleValueAsync("select payment_id from payment_bill " +
                 " where owner_id=@owner_id and from_doc_type=" + intDocType.ToString() + " and from_doc_id=@doc_id and supplier_id!=@supplier_id limit 0,1",
                tran, null,
                new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@doc_id", strRIID), new MySqlParameter("@supplier_id", strCSID));

                if ((strPaymentID != null) && (strPaymentID.Length > 0))
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync("update payment_bill set supplier_id=@supplier_id where owner_id=@owner_id" +
                        " and from_doc_type=" + intDocType.ToString() + " and from_doc_id=@doc_id and supplier_id!=@supplier_id",
                 tran, null,
                 new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@doc_id", strRIID), new MySqlParameter("@supplier_id", strCSID));

                    // A negative bill update returns at once without touching money_io; Save
                    // treats any negative result as failure and rolls back.
                    if (intResult < 0)
                    {
                        return intResult;
                    }

                    // money_io rows are matched by voucher_type_id INDEX_BATCH_NO and the payment
                    // id found above. Rows already on strCSID are excluded, so a count of 0 is
                    // possible, and Save accepts it because it checks for >= 0.
                    intResult = await MySqlUtil.ExecuteNonQueryAsync("update money_io set customer_supplier_id=@supplier_id where owner_id=@owner_id" +
                          " and voucher_type_id=" + INDEX_BATCH_NO.ToString() + " and voucher_id=@payment_id and customer_supplier_id!=@supplier_id",
                   tran, null,
                   new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@payment_id", strPaymentID), new MySqlParameter("@supplier_id", strCSID));

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                intResult = -1;
            }

            return intResult;
        }

        /// <summary>
        /// Checks the form, writes the receipt in one transaction and returns true only when that
        /// transaction committed. blnShowMsgOfSuccess controls the success message and
        /// blnSetCursorToBeNull whether the wait cursor is cleared at the end. The two button flags
        /// decide what follows an add: clearing the form for save-and-new, or switching it to edit
        /// mode for the save button.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> Save(object sender, RoutedEventArgs e, bool blnShowMsgOfSuccess = true, bool blnSetCursorToBeNull = true, bool blnIsClickedSaveAndNewButton = false, bool blnIsClickedSaveButton = false)
        {
            decimal decPayment;
            int intVoucherTypeID;
            int intCurrencyID = -1;
            int intCurrencyIDShipping = -1;
            string strExRateShipping = "1";

            // strBuyerID stays "-1" when no purchaser is chosen, and the payer is always the same
            // value as the buyer.
            string strBuyerID = "-1";
            string strVoucherDate = null;
            string strPayment = "0";
            string strPaymentModeID = "0";
            string strVoucherNo = "";
            string strDepositDeduction = "0";

            // success means the transaction committed; blnFinalSuccess is set only in finally
            // after success, so every early return yields false.
            bool success = false;
            bool blnFinalSuccess = false;

            string strPIID;
            decimal decDepositDeduction = decimal.Zero;
            string strCSID;
            string strExRate;
            string strPayerID;
            string strDesc;
            string strTotalQty;
            string strTotalAmount;
            string strTotalDisAmount;
            string strTotalShipping = "0";
            string strTotalPaidShipping = "0";
            string strExpressCompanyID = "-1";
            string strPaymentModeShipping = "-1";


            try
            {

                // Every early return below still passes through finally, which clears the cursor
                // when blnSetCursorToBeNull is true and re-enables save-and-new.
                Mouse.OverrideCursor = Cursors.Wait;

                if (cboSupplier.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30039"));
                    return false;
                }
                strCSID = cboSupplier.SelectedValue.ToString();

                if (cboPurchaser.SelectedValue != null)
                {
                    strBuyerID = cboPurchaser.SelectedValue.ToString();
                }

                strPayerID = strBuyerID;

                // Blank rows are removed first so the check sees only real lines; a single
                // remaining row without a GoodsID still counts as an empty receipt.
                sysFun.RemoveEmptyRows(mcolGoodsChose);
                if ((mcolGoodsChose.Count <= 0) || ((mcolGoodsChose.Count == 1) && (mcolGoodsChose[0].GoodsID == null)))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return false;
                }

                if (dateVoucher.SelectedDate == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30026"));
                    return success;
                }

                DateTime dtpVoucherDate = dateVoucher.SelectedDate.Value;

                // New receipts, whether added or created from an order, store the date from
                // gFun.FormatDateTime and are checked against the restricted voucher count for
                // "pi". Edits combine the date with the hour, minute and second combo boxes
                // instead.
                if ((mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD) || (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER))
                {
                    strVoucherDate = gFun.FormatDateTime(dtpVoucherDate, false, false);

                    if (await sysFun.IsOverRestrictedQtyOfVoucher("pi", dateVoucher.SelectedDate.Value, true) == true)
                    {
                        return false;
                    }
                }
                else
                {
                    strVoucherDate = sysFun.AddSpecifyTimeToDate(dtpVoucherDate, cboHour, cboMinute, cboSecond);
                }

                // Empty payment text is written back as "0". Other text is parsed and rounded by
                // gFun.MyRound to AmountDP places, and text that is not a number throws into the
                // outer catch, so Save returns false.
                if (txtThisPayment.Text.Trim().Length <= 0)
                {
                    txtThisPayment.Text = "0";
                    decPayment = decimal.Zero;
                }
                else
                {
                    decPayment = gFun.MyRound(decimal.Parse(txtThisPayment.Text.Trim()), gVar.SysPara.AmountDP);

                }

                // A payment mode is required only while its combo is visible; otherwise "0" is
                // saved.
                if (cboPaymentMode.Visibility == Visibility.Visible)
                {
                    if (cboPaymentMode.SelectedValue == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30024"));
                        return false;
                    }

                    strPaymentModeID = cboPaymentMode.SelectedValue.ToString();
                }

                strTotalQty = txtTotalQty.Text;
                strTotalAmount = txtTotalAmount.Text;
                // The discounted total is saved as the same value as the total amount.
                strTotalDisAmount = strTotalAmount;

                // Shipping fields are read only when shipping in purchasing is enabled; otherwise
                // both totals stay "0" and the express company and shipping payment mode stay
                // "-1". A positive shipping total needs an express company and, with
                // multi-currency, a non-zero freight rate. A positive paid shipping needs a
                // shipping payment mode.
                if (gVar.SysPara.EnabledShippingInPurchasing == true)
                {
                    strTotalShipping = txtTotalShipping.Text;
                    strTotalPaidShipping = txtTotalPaidShipping.Text;

                    if (decimal.Parse(strTotalShipping) > decimal.Zero)
                    {
                        if (cboExpressCompany.SelectedValue == null)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("10771"));
                            return false;
                        }

                        strExpressCompanyID = cboExpressCompany.SelectedValue.ToString();
                        if (gVar.SysPara.EnableMCurrencyPurchase == true)
                        {
                            intCurrencyIDShipping = moCurrencyFreight.CurrencyID;
                            if (moCurrencyFreight.ExRate == decimal.Zero)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11472"));
                                return false;
                            }
                            strExRateShipping = gFun.StandardSQLNumber(moCurrencyFreight.ExRate.ToString());
                        }
                        else
                        {
                            intCurrencyIDShipping = -1;
                            strExRateShipping = "1";
                        }
                    }

                    if (decimal.Parse(strTotalPaidShipping) > decimal.Zero)
                    {
                        if (cboPaymentModeShipping.SelectedValue == null)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("10770"));
                            return false;
                        }
                        strPaymentModeShipping = cboPaymentModeShipping.SelectedValue.ToString();
                    }
                }

                // A deposit deduction is required only for a receipt from a valid order that
                // carries a deposit; the text is parsed as entered, without rounding.
                if ((IsValidPOID() == true) && (mdecOrderDeposit > decimal.Zero))
                {
                    if (txtDepositDeduction.Text.Trim().Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11478"));
                        return false;
                    }

                    decDepositDeduction = decimal.Parse(txtDepositDeduction.Text);
                    strDepositDeduction = gFun.StandardSQLNumber(decDepositDeduction.ToString());

                }

                strDesc = txtDesc.Text.Trim();

                // With multi-currency the supplier currency's rate must be non-zero; otherwise the
                // primary currency is used with rate "1".
                if (gVar.SysPara.EnableMCurrencyPurchase == true)
                {
                    intCurrencyID = moCSCurreny.CurrencyID;
                    if (moCSCurreny.ExRate == decimal.Zero)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11382"));
                        return false;
                    }
                    strExRate = gFun.StandardSQLNumber(moCSCurreny.ExRate.ToString());
                }
                else
                {
                    intCurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    strExRate = "1";
                }

                // Totals are recomputed and save-and-new is disabled while the database work runs;
                // finally re-enables the button whatever the outcome.
                UpdateTotal(true);
                Mouse.OverrideCursor = Cursors.Wait;
                btnSaveAndNew.IsEnabled = false;

                // 获取一个已经经过验证的数据库连接 
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {

                    // 在该连接上开启一个事务 
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {

                        try
                        {
                            // This voucher type is used for numbering, for the payment records and
                            // for the cost flags, so all of them agree on return versus receipt.
                            if (mblnIsReturn == true)
                            {
                                intVoucherTypeID = INDEX_TAX;
                            }
                            else
                            {
                                intVoucherTypeID = INDEX_TAX_RATE;
                            }

                            bool blnHasVoucherNo = true;
                            // New receipts get a number generated inside the transaction. An empty
                            // number skips every write, leaves success false and leads to a
                            // rollback. Edits keep the number shown on the form.
                            if ((mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD) || (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER))
                            {
                                strVoucherNo = await sysFun.GetNewDocNo(tran, gVar.gstrOwnerID, gVar.gUser.UserID, dateVoucher.SelectedDate.Value, intVoucherTypeID, mblnIsReturn);
                                if ((strVoucherNo == null) || (strVoucherNo.Length <= 0))
                                {
                                    blnHasVoucherNo = false;
                                }
                            }
                            else
                            {
                                strVoucherNo = txtVoucherNo.Text;
                            }

                            // Each step below runs only if the one before succeeded. Most require
                            // a positive count, while the shipping and payment steps accept zero.
                            // Any step that fails leaves success false, so nothing is committed.
                            if ((blnHasVoucherNo == true) && (await SavePI(tran, strCSID, strBuyerID, strVoucherDate, strDesc, strVoucherNo, strTotalQty,
                                strTotalAmount, strTotalDisAmount, strPayment, strPaymentModeID, strTotalShipping, strTotalPaidShipping,
                                intCurrencyID, strExRate, intCurrencyIDShipping, strExRateShipping, strDepositDeduction) > 0))
                            {
                                // A new receipt's id is read back by voucher number and supplier;
                                // if several rows match, the highest piid is taken.
                                if ((mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD) || (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER))
                                {
                                    strPIID = await MySqlUtil.GetSingleValueAsync("select piid from pi where voucher_no=@voucher_no" +
                                    " and supplier_id=@supplier_id order by piid desc", tran, null,
                                    new MySqlParameter("@voucher_no", strVoucherNo), new MySqlParameter("@supplier_id", strCSID));
                                }
                                else
                                {
                                    strPIID = mstrPIID;
                                }


                                if (await SavePIDetail(tran, strCSID, strPIID, strVoucherNo, strVoucherDate, intCurrencyID, strExRate, strExpressCompanyID,
                                    strPaymentModeShipping, intCurrencyIDShipping, strExRateShipping) > 0)
                                {
                                    // The inventory check runs only for returns; if it answers
                                    // false, the chain stops and the transaction rolls back.
                                    if ((mblnIsReturn == false) || (await sysFun.CanContinueIfExceedInventory(tran, mcolGoodsChose, true) == true))
                                    {
                                        if (await SaveMoneyInAndOutData(tran, strCSID, strPIID, strVoucherDate, strTotalDisAmount,
                                         strPaymentModeID, intCurrencyID, strExRate) > 0)
                                        {
                                            bool blnRecQtyUpdated = true;
                                            // Received quantities on the source order are updated
                                            // only when mstrPOID is a non-negative integer; text
                                            // that is not a number makes int.Parse throw, which
                                            // rolls the transaction back.
                                            if ((mstrPOID != null) && (mstrPOID.Length > 0) && (int.Parse(mstrPOID) >= 0))
                                            {
                                                blnRecQtyUpdated = await PurchaseClass.UpdateRecQty(tran, mstrPOID);
                                            }

                                            // Latest purchase prices are not touched for returns
                                            // or when AutoUpdatePurchasePrice is off; otherwise
                                            // the update must report a positive count.
                                            if ((blnRecQtyUpdated == true) && ((mblnIsReturn == true) || (gVar.SysPara.AutoUpdatePurchasePrice == false) || (await PurchaseClass.UpdateLatestPurchasePrice(tran, mcolGoodsChose, strVoucherDate, mintOpType, moCSCurreny, mblnIsReturn) > 0)))
                                            {
                                                // Shipping money records are written only when
                                                // shipping is enabled and an express company is
                                                // selected.
                                                if ((gVar.SysPara.EnabledShippingInPurchasing == false) || (cboExpressCompany.SelectedValue == null) ||
                                                    (await SaveMoneyIOShipping(tran, strPIID, strVoucherDate, intCurrencyIDShipping, strExRateShipping) >= 0))
                                                {
                                                    bool blnPaymentSaved;
                                                    // New receipts create payment records from this
                                                    // payment, the order deposit and the deduction.
                                                    // Edits instead move existing payment bills to the
                                                    // current supplier and recompute the receipt's
                                                    // payment status.
                                                    if ((mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD) || (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER))
                                                    {
                                                        blnPaymentSaved = (await sysFun.SavePurchasePayment(105, mintOpType, tran, strPIID, strCSID,
                                                     dateVoucher.SelectedDate.Value, strVoucherDate, strVoucherNo, decPayment, strPaymentModeID, strPayerID, intVoucherTypeID, strPIID, mstrPOID,
                                                     intCurrencyID, strExRate, mdecOrderDeposit, decDepositDeduction, mblnIsReturn) >= 0);
                                                    }
                                                    else
                                                    {
                                                        blnPaymentSaved = (await UpdateSupplierIDForPayment(strCSID, strPIID, tran) >= 0) &&
                                                            (await sysFun.UpdatePIPaymentStatusID(105, strPIID, tran) >= 0);
                                                    }

                                                    if (blnPaymentSaved == true)
                                                    {
                                                        bool blnDepositSaved = true;
                                                        // When an order-based receipt is edited, the
                                                        // deduction is written to its
                                                        // make_payment_vs_receive_items rows with
                                                        // from_doc_type_id 6, and the paid amount is then
                                                        // recomputed.
                                                        if ((IsValidPOID() == true) && (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_EDIT))
                                                        {
                                                            if ((await MySqlUtil.ExecuteNonQueryAsync("update make_payment_vs_receive_items set payment=@payment" +
                                                                " where owner_id=@owner_id and from_doc_type_id=6 and piid=@piid", tran, null,
                                                                new MySqlParameter("@payment", strDepositDeduction), new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@piid", mstrPIID)) < 0) ||
                                                                (await sysFun.UpdatePurchaseAmountPaid(105, strPIID, tran) < 0))
                                                            {
                                                                blnDepositSaved = false;
                                                            }
                                                        }
                                                        // Cost flags receive the old date and currency
                                                        // together with the original and removed rows, so
                                                        // the change can be compared with what was stored
                                                        // before.
                                                        if ((blnDepositSaved == true) && (await CostClass.UpdateFlagWhenSave(tran, intVoucherTypeID, strPIID, strVoucherDate, mstrOldDateTime,
                                                         mintOpType, mcolGoodsChose, mcolGoodsRemove, mcolGoodsOriginal, mintOldCurrencyID, moCSCurreny.CurrencyID) == true))
                                                        {
                                                            success = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                            }

                            // Commit happens only after the whole chain succeeds; otherwise the
                            // rollback leaves no partial receipt behind.
                            if (success == true)
                            {
                                await tran.CommitAsync();
                            }
                            else
                            {
                                await tran.RollbackAsync();
                            }
                        }
                        catch
                        {
                            // Rolls back on any exception and rethrows, so the outer catch shows
                            // the message and success stays false.
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown here and not rethrown, so the caller only sees a false result.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (success == true)
                {
                    // After a commit these shared flags tell the other views that depend on this
                    // data to reload.
                    gVar.NeedRefreshReceiveItemsQuery = true;
                    gVar.NeedRefreshGoods_Goods = true;
                    gVar.NeedRefreshMakePaymentQuery = true;
                    gVar.NeedRefreshRunningAccount = true;
                    gVar.NeedRefreshData_SupplierDue = true;
                    gVar.NeedRefreshStatement_SupplierStatement = true;
                    gVar.NeedRefresh_InventoryReport = true;
                    gVar.NeedRefresh_InventoryDetail = true;
                    gVar.NeedRefresh_BatchNoList = true;
                    gVar.NeedRefreshSupplier_Supplier = true;
                    // The first row's warehouse becomes the default for the next receipt; at least
                    // one row exists because the emptiness check passed.
                    sysFun.WriteIniByMsgIDAndUser(105, "DEF_WAREHOUSE_ID", mcolGoodsChose[0].WarehouseID);

                    // The first row's tax rate, with separators removed, is remembered as the
                    // purchase tax rate for mstrSupplierID, the stored supplier field rather than
                    // the combo.
                    if ((gVar.SysPara.EnabledPurchaseTax) && (mstrSupplierID != null) && (mstrSupplierID.Length > 0))
                    {
                        sysFun.WriteIniByIDAndUser("TAX_RATE_PURCHASE", mstrSupplierID, gFun.RemoveNumberGroupSeparator(mcolGoodsChose[0].TaxRate));
                    }

                    blnFinalSuccess = true;

                    // After an add, save-and-new clears the form, and the save button reads back
                    // the new id and switches to edit mode. Callers passing neither flag, such as
                    // the payment image, leave the form in add mode.
                    if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                    {
                        if (blnIsClickedSaveAndNewButton == true)
                        {
                            ClearData();
                        }
                        else if (blnIsClickedSaveButton == true)
                        {
                            mstrPIID = await GetPIIDAfterAdd(null);
                            await ChangeFromAddToEdit();
                        }
                    }
                    else if (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                    {
                        // Removed rows are already deleted from the database, so the list is
                        // emptied. If any row still lacks a row id, the details are reloaded to
                        // get the ids, the original copy is refreshed and mintSN is reset to the
                        // row count.
                        mcolGoodsRemove.Clear();
                        if (SalesClass.ExistNullRowIDOfDocDetail(mcolGoodsChose) == true)
                        {
                            await sysFun.LoadDocDetailsFromDB(105, mintOpType, mstrPIID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, mblnIsReturn, false);
                            mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);
                            mintSN = mcolGoodsChose.Count;
                        }
                        // Resetting both save flags makes NeedSave report no pending changes; the
                        // saved date and currency become the baseline for the next cost-flag
                        // comparison.
                        mstrNewFlagSave = GetFlagForNeedSave();
                        mstrOldFlagSave = mstrNewFlagSave;
                        mstrOldDateTime = strVoucherDate;
                        mintOldCurrencyID = moCSCurreny.CurrencyID;
                    }


                    if (blnShowMsgOfSuccess == true)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }

                    // The order query is refreshed only when the receipt is linked to an order id
                    // other than -1.
                    if ((mstrPOID != null) && (mstrPOID.Length > 0) && (int.Parse(mstrPOID) != -1))
                    {
                        gVar.NeedRefreshPOQuery = true;
                    }


                    // A receipt saved from an order with the save button switches to edit mode
                    // like an add; if its id cannot be read back, a message is shown instead.
                    if ((blnIsClickedSaveButton == true) && (mintOpType == gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER))
                    {
                        mstrPIID = await GetPIIDAfterAdd(null);
                        if (mstrPIID == null)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30214"));
                        }
                        else
                        {
                            await ChangeFromAddToEdit();
                        }
                    }
                }

                // Callers that keep working after Save can leave the wait cursor in place.
                if (blnSetCursorToBeNull == true)
                {
                    Mouse.OverrideCursor = null;
                }

                btnSaveAndNew.IsEnabled = true;
            }

            // True only when the transaction committed and the form state was updated.
            return blnFinalSuccess;
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Inserts a new row next to the row whose SN is in the image's Tag; mintSN is passed
            // by ref so sysFun can update the serial counter, and txtTotalRows is passed along.
            sysFun.InsertRow(grd, mcolGoodsChose, (sender as Image).Tag.ToString(), ref mintSN, 2, "txtQty", txtTotalRows, "1");
        }

        private void txtGoodsName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The goods search runs only for user typing, after loading has finished, with the
                // goods-name focus flag set and a valid supplier and exchange rate.
                if (mblnIsFirstTimeLoading == true)
                {
                    return;
                }

                if (mblnFoucusGoodsName == false)
                {
                    return;
                }

                if (IsValidCSAndExRate() == false)
                {
                    return;
                }

                // The text box that started the search is remembered in mtxtCurGoodsName, and its
                // row index is found from its Tag.
                mtxtCurGoodsName = sender as TextBox;
                string strTag = (sender as TextBox).Tag.ToString();
                int intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strTag);
                GridClass.SearchTextBox_TextChanged(sender as TextBox, grd, 
                    intIndex, popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords,false);
                
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Runs a full save with the success message, clears the cursor and switches a new
            // receipt to edit mode; errors are already shown inside Save.
            await Save(sender, e, true, true, false, true);
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copies the clicked grid cell through sysFun.CopyGridCell.
            sysFun.CopyGridCell(e, grd);
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            //当鼠标离开datagrid的时候，如果smalltooltip打开就关闭
            gVar.SmallTooltip.IsOpen = false;
        }

        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The page scrolls only while the goods popup and every drop-down are closed, leaving
            // the wheel to them when they are open.
            if ((popSearchGoods.IsOpen == false) && (IsDropDownOpen() == false))
            {
                sysFun.ScrollViewerPreviewMouseWheel(sender, e);
            }
        }

        private void cboSupplier_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typing opens the supplier drop-down so matching entries stay visible.
            if ((sender as ComboBox).IsDropDownOpen == false)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        private void txtDisplayedExpirationDate_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void txtDisplayedExpirationDate_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void dateExpiration_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Copies the picked expiration date into the matching row of mcolGoodsChose.
            sysFun.UpdateDisplayedExpirationToColGoodsChose(sender as DatePicker, mcolGoodsChose);
        }

        private void txtBatchNo_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter parses the batch number as GS1 data only when that setting is on; a null parse
            // result leaves the row unchanged, and otherwise the batch and expiration are written
            // to the row named by the Tag.
            if ((e.Key == Key.Enter) && (gVar.SysPara.enabledGs1DatabarExpandedComposite == true))
            {
                string strBatchNo = (sender as TextBox).Text.Trim();
                if (strBatchNo.Length <= 0)
                {
                    return;
                }

                GS1Class GS1Class = sysFun.ParseGS1(strBatchNo);

                if (GS1Class != null)
                {
                    sysFun.UpdateBatchNoAndExpiration(mcolGoodsChose, GS1Class, (sender as TextBox).Tag.ToString());
                }
            }
        }

        private async void imgAddSupplier_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The last-added ID is cleared before the dialog opens, so an ID left from an
                // earlier add is never selected here.
                gVar.gstrSupplierIDLastAdded = null;

                SupplierSetupWindow oWindow = new SupplierSetupWindow();
                oWindow.Owner = Window.GetWindow(this);
                await oWindow.InitAsync(gVar.ENUM_OP_TYPE.OP_TYPE_ADD, null);
                oWindow.ShowDialog();

                // Suppliers are reloaded only when the dialog raised the reload flag; a new
                // supplier is then selected and run through the normal selection-change handling.
                if (gVar.NeedReloadSupplier == true)
                {
                    await LoadSuppliers(true, gVar.NeedReloadSupplier);
                    if (gVar.gstrSupplierIDLastAdded != null)
                    {
                        cboSupplier.SelectedValue = gVar.gstrSupplierIDLastAdded;
                        HandlecboSupplierSelectionChange(false);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtDisplayedPrice_GotFocus(object sender, RoutedEventArgs e)
        {
            // The price focus flag is set and separators are stripped so the user edits a plain
            // number.
            mblnFocusUnitPrice = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        private void txtDisplayedPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            // On leaving, separators are restored using PriceDP places and totals are recomputed.
            mblnFocusUnitPrice = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.PriceDP);
            UpdateTotal(true);
        }

        private void txtDisplayedAmount_GotFocus(object sender, RoutedEventArgs e)
        {
            // The amount focus flag is set and separators are stripped so the user edits a plain
            // number.
            mblnFocusAmount = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        private void cboIsTaxInclusive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored during the first load. Otherwise the new tax-inclusive mode renames the
            // price and amount columns, recomputes the real row values from the displayed ones and
            // then updates totals.
            if (mblnIsFirstTimeLoading == true)
            {
                return;
            }

            if (cboIsTaxInclusive.SelectedValue != null)
            {
                mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
                DispalyedPriceClass.ChangeGridTitleForIsTaxInclusive(gVar.enumDocCategory.PURCHASE, grd, INDEX_UNIT_PRICE, -1, INDEX_AMOUNT, mintIsTaxInclusive);
                DispalyedPriceClass.UpdateAllRealDataFromDisplayedData(mcolGoodsChose, mintIsTaxInclusive, gVar.enumDocCategory.PURCHASE);
                UpdateTotal(false);                
            }
        }
    }
}
