/*
 * Keeps the purchase receipt's line-item list, mcolGoodsChose, in step with the grid and the
 * summary boxes beneath it. Items enter through AddToCart, which SelectGoods' modal dialog is
 * given this control to reach, or through AddBatchNo, and are changed by the quantity, warehouse,
 * unit and remove handlers. Most edits end in UpdateTotal, which re-sums the rows into the summary
 * boxes and then calls ShowPaid to derive total paid and balance due; LoadAmount instead fills the
 * same boxes from a stored pi row. The handlers share mintSN as the row-number counter and use the
 * mblnFocus*, mblnIsFirstTimeLoading and mblnIsSwitchingUnit flags to ignore events they should
 * not act on. Most methods catch their own exceptions and show the message rather than passing
 * them to the caller.
 */
using seltalor.GoodsFolder;
using seltalor.Util;
using MySqlConnector;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Purchase
{
    /// <summary>
    /// Interaction logic for PurchaseReceiptList.xaml
    /// </summary>
    public partial class PurchaseReceipt : UserControl
    {
        #region Load amount
        /// <summary>
        /// Reads one pi row by piid and writes its stored totals into the summary boxes, with
        /// quantities formatted to QtyDP decimals and money to AmountDP. A column whose text does
        /// not parse as a decimal throws, which stops the remaining assignments and ends in the
        /// message box.
        /// </summary>
        private async Task LoadAmount(string strPIID)
        {
            string sql;
            try
            {
                sql = "select * from pi " +
                        " where piid=@piid";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        // MySqlCommand counts CommandTimeout in seconds, so this query may run up
                        // to 100 seconds.
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@piid", strPIID);

                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            // Only the first matching row is read; when none matches, every box
                            // keeps the text it had.
                            if (await dr.ReadAsync())
                            {
                                txtTotalQty.Text = gFun.Thousands(decimal.Parse(dr["total_qty"].ToString()), gVar.SysPara.QtyDP);
                                txtSubtotal.Text = gFun.Thousands(decimal.Parse(dr["subtotal"].ToString()), gVar.SysPara.AmountDP);
                                txtTax.Text = gFun.Thousands(decimal.Parse(dr["tax"].ToString()), gVar.SysPara.AmountDP);
                                txtTotalAmount.Text = gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), gVar.SysPara.AmountDP);
                                txtThisPayment.Text = gFun.Thousands(decimal.Parse(dr["this_payment"].ToString()), gVar.SysPara.AmountDP);
                                cboPaymentMode.SelectedValue = dr["settlement_account_id"].ToString();
                                txtTotalShipping.Text = gFun.Thousands(decimal.Parse(dr["total_freight"].ToString()), gVar.SysPara.AmountDP);
                                txtTotalPaidShipping.Text = gFun.Thousands(decimal.Parse(dr["paid_freight"].ToString()), gVar.SysPara.AmountDP).ToString();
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
        #endregion
        /// <summary>
        /// Shows the batch-number check box and grid columns only when batch numbers are enabled
        /// system-wide and at least one real row uses them. The expiration column also needs
        /// EnabledExpirationDate, and the batch inventory column also needs the show-inventory box
        /// to be checked.
        /// </summary>
        private void SetVisibleBatchNo()
        {

            int intI;
            // Set once any non-blank row has EnabledBatchNo; the name does not reflect that
            // meaning.
            bool blnBigPack = false;
            
            try
            {
                // Everything is collapsed first, so removing the last batch-enabled row hides the
                // columns again on the next call.
                chkSynBatchNo.Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Collapsed;
                if (gVar.SysPara.EnabledBatchNo)
                {                    
                    for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                    {
                        // Rows with a null GoodsID are blank entry rows and never count as using
                        // batch numbers.
                        if (mcolGoodsChose[intI].GoodsID != null)
                        {
                            if (mcolGoodsChose[intI].EnabledBatchNo)
                            {
                                blnBigPack = true;
                                // The first batch-enabled row decides the result, so the scan
                                // stops there.
                                break;
                            }
                        }
                    }
                    if (blnBigPack)
                    {
                        chkSynBatchNo.Visibility = Visibility.Visible;
                        grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible;
                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible;
                        }
                        if (chkShowInventory.IsChecked == true)
                        {
                            grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Visible;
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
        /// Counts through sysFun.GetTotalRows, the same helper that fills txtTotalRows.
        /// </summary>
        public int GetTotalSelectedGoods()
        {
            return sysFun.GetTotalRows(mcolGoodsChose);
        }

        /// <summary>
        /// When blnCheckIfAlreadyAdded is true, a row for the same goods is looked for first. If
        /// duplicates are allowed, the user may confirm (No returns false) and a new row is then
        /// added. If duplicates are not allowed, a popup call is refused, and any other call adds
        /// the quantity to the existing row and returns true without adding a row. Otherwise
        /// AddItemToListFromDB appends the goods, and totals, row numbers and batch columns are
        /// refreshed.
        /// </summary>
        public async Task<bool> AddToCart(string strGoodsID, bool blnCheckIfAlreadyAdded = true, decimal decQtyToAdd = 1, bool blnSpecifyUnit = false
                                        , int intIsUsingSU = 1, bool blnIsFromPopup = false, int intSNPopup = -1
                                        , bool blnShowMsgIfExist = true,GS1Class oGS1 = null)
        {
            bool success = false;
            int intIndex = -1;
            try
            {
                if (blnCheckIfAlreadyAdded)
                {
                    for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                    {
                        if (mcolGoodsChose[intI].GoodsID != null)
                        {
                            if (mcolGoodsChose[intI].GoodsID.Equals(strGoodsID))
                            {
                                // With duplicates allowed, the break below leaves the scan and
                                // falls through to the code that adds a second row for the same
                                // goods.
                                if (gVar.SysPara.AllowSameItemOnList)
                                {
                                    if (blnShowMsgIfExist)
                                    {
                                        if (MessageBox.Show(gFun.ReadTextFromLanguage("30212") + "\n" +
                                                            gFun.ReadTextFromLanguage("30213") + mcolGoodsChose[intI].GoodsCode + "\n" +
                                                            gFun.ReadTextFromLanguage("10072") + mcolGoodsChose[intI].GoodsName
                                                            , gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                                        {
                                            return false;
                                        }
                                    }
                                    break;
                                }
                                else
                                {
                                    // A popup call on an existing goods is only refused; nothing
                                    // is merged.
                                    if (blnIsFromPopup)
                                    {
                                        MessageBox.Show(gFun.ReadTextFromLanguage("11628"));
                                        return false;
                                    }
                                    else
                                    {
                                        if (mcolGoodsChose[intI].QTY != null)
                                        {
                                            if (mcolGoodsChose[intI].QTY.Length > 0)
                                            {
                                                decimal decQty;
                                                // The stored quantity is taken as a magnitude so the
                                                // sign can be set again for the receipt type below.
                                                decQty = Math.Abs(decimal.Parse(mcolGoodsChose[intI].QTY));
                                                if (mblnIsReturn)
                                                {
                                                    // Return receipts keep negative quantities: a stored
                                                    // "-3" plus 2 becomes -3 - 2 = -5, whatever the sign
                                                    // of decQtyToAdd.
                                                    decQty = -decQty - Math.Abs(decQtyToAdd);
                                                }
                                                else
                                                {
                                                    // A normal receipt adds decQtyToAdd as given: a
                                                    // stored "3" with the default 1 becomes 4.
                                                    decQty = decQty + decQtyToAdd;
                                                }                                               
                                                mcolGoodsChose[intI].QTY = decQty.ToString();

                                                // Hands the merged quantity and the row's SN to
                                                // DispalyedPriceClass.HandleQtyChange, which
                                                // receives the list by reference, under the edit
                                                // operation type and the current tax-inclusive mode.
                                                DispalyedPriceClass.HandleQtyChange(decQty, mcolGoodsChose[intI].SN, ref mcolGoodsChose, false, mintIsTaxInclusive, (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT);
                                            }
                                                                                        
                                        }
                                        // Runs even when the existing row had an empty QTY and so
                                        // was left unchanged; the merge path returns here without
                                        // adding a row.
                                        UpdateTotal();       
                                        return true;
                                    }
                                    
                                }
                            }
                        }
                    }
                }
                // For a popup call with a row SN, intIndex becomes that row's position in the
                // list; otherwise it stays -1 when passed to AddItemToListFromDB.
                if (blnIsFromPopup)
                {
                    if (intSNPopup >= 0)
                    {
                        intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, intSNPopup.ToString());
                    }
                }
                (bool blnSuccess, int intSN) = await sysFun.AddItemToListFromDB((int)MsgId.WarehouseReceipt, mcolGoodsChose, strGoodsID, mintSN, moCS, moCSCurreny, grd, null, chkShowInventory.IsChecked==true,mblnIsReturn,blnIsFromPopup,intIndex,decQtyToAdd,blnSpecifyUnit,intIsUsingSU,oGS1,mintIsTaxInclusive);
                // AddItemToListFromDB returns its success together with the updated SN counter,
                // and mintSN takes that counter so later rows get their own SNs.
                success = blnSuccess;
                mintSN = intSN;
                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    // The freight currency symbol and code from moCurrencyFreight go onto
                    // whichever row is last in the list.
                    mcolGoodsChose[mcolGoodsChose.Count - 1].CurrencySymbolShipping = moCurrencyFreight.CurrencySymbol;
                    mcolGoodsChose[mcolGoodsChose.Count - 1].CurrencyCodeShipping = moCurrencyFreight.CurrencyCode;
                }

                UpdateTotal();
                sysFun.UpdateAllRowNo(mcolGoodsChose);
                
                SetVisibleBatchNo();
                // Tells SelectGoods that the totals need one more recompute after its dialog
                // closes.
                mblnNeedToRefreshTotalQTY = true;
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Passes the chosen batch rows in dataTable and the row index to
        /// sysFun.HandleSelectBatchNo, which returns the updated SN counter.
        /// </summary>
        public async Task<bool> AddBatchNo(int intIndex, int intTotalChecked, DataTable dataTable)
        {
            bool success = false;
            try
            {
                (bool blnSuccess, int intSN) = await sysFun.HandleSelectBatchNo(mcolGoodsChose, intIndex, dataTable, mintSN);

                mintSN = intSN;
                // Only with two or or more batches checked are the row count, row numbers and grid
                // scroll refreshed; a single selection leaves them as they are.
                if (intTotalChecked >= 2)
                {
                    txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                    sysFun.UpdateAllRowNo(mcolGoodsChose);
                    sysFun.DatagridScrollIntoRow(grd,mcolGoodsChose.Count-1);
                }
                
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }
        private async void btnSaveAndNew_Click(object sender, RoutedEventArgs e)
        {
            await Save(sender,e, true,true,true, false);
        }

        /// <summary>
        /// Resets the supplier, the item list, every summary box and the description, and hides the
        /// PO number panel. Clearing the supplier can raise cboSupplier_SelectionChanged, whose
        /// handling depends on mblnFocusCS. The list is left with no rows at all, not even a blank
        /// entry row.
        /// </summary>
        private void ClearData()
        {
            try
            {
                cboSupplier.SelectedIndex = -1;

                mcolGoodsChose.Clear();
                txtTotalRows.Text = "0";
                txtTotalQty.Text = "0";
                txtSubtotal.Text = "0";
                txtTax.Text = "0";
                txtTotalAmount.Text = "0";
                txtThisPayment.Text = "0";
                txtBalanceDue.Text = "0";
                cboPaymentMode.SelectedIndex = -1;
                txtTotalShipping.Text="0";
                txtTotalPaidShipping.Text="0";
                txtDesc.Text = "";
                spPONo.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sums quantity, tax and freight over the non-blank rows, and sums TaxedAmount or Amount
        /// depending on the tax mode. When tax is included, subtotal = total - tax: taxed amounts
        /// 110 and 55 with tax 10 and 5 give total 165 and subtotal 150. Otherwise total = subtotal
        /// + tax: amounts 100 and 50 with the same tax also give 150 and 165. A non-numeric Amount,
        /// TaxedAmount or freight text throws and leaves every box with its old text.
        /// </summary>
        private void UpdateTotal(bool blnNeedUpdateAmount = false)
        {
            int intI;
            decimal decTotalQty = default(decimal), decTotalAmount = default(decimal), decTotalAmountFreight = default(decimal), decTotalPaidFreight = default(decimal), decSubtotal = default(decimal), decTotalTax = default(decimal);
            try
            {
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        // Quantities that are empty or not decimal are skipped rather than failing
                        // the whole sum.
                        if ((mcolGoodsChose[intI].QTY != null) && (mcolGoodsChose[intI].QTY.Trim().Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intI].QTY)))
                        {
                            decTotalQty = decTotalQty + decimal.Parse(mcolGoodsChose[intI].QTY);
                        }
                        // Row amounts are checked again only after the first load has finished and
                        // only when the caller asks; the displayed amount, amount and taxed amount
                        // are checked in that order for each row.
                        if (!mblnIsFirstTimeLoading & blnNeedUpdateAmount)
                        {
                            DispalyedPriceClass.CheckDisplayedAmountIsCorrect(mcolGoodsChose, intI,(int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT,mintIsTaxInclusive);
                            DispalyedPriceClass.CheckAmountIsCorrect(mcolGoodsChose, intI,(int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, mintIsTaxInclusive);
                            DispalyedPriceClass.CheckTaxedAmountIsCorrect(mcolGoodsChose, intI,(int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT, mintIsTaxInclusive);
                        }
                        if (mintIsTaxInclusive == 1)
                        {
                            if ((mcolGoodsChose[intI].TaxedAmount != null) && (mcolGoodsChose[intI].TaxedAmount.Length > 0))
                            {
                                decTotalAmount = decTotalAmount + decimal.Parse(mcolGoodsChose[intI].TaxedAmount);
                            }
                        }                        
                        else
                        {
                            if ((mcolGoodsChose[intI].Amount != null) && (mcolGoodsChose[intI].Amount.Length > 0))
                            {
                                decSubtotal=decSubtotal+decimal.Parse(mcolGoodsChose[intI].Amount);
                            }                            
                        }
                        // Tax counts only while purchase tax is enabled; with it disabled the
                        // total equals the subtotal in both tax modes.
                        if (gVar.SysPara.EnabledPurchaseTax && (mcolGoodsChose[intI].Tax != null) && (mcolGoodsChose[intI].Tax.Length > 0) && gFun.IsDecimal(mcolGoodsChose[intI].Tax))
                        {
                            decTotalTax = decTotalTax + decimal.Parse(mcolGoodsChose[intI].Tax);
                        }
                        // Freight sums stay at zero when shipping in purchasing is disabled, which
                        // also hides the shipping payment box further down.
                        if (gVar.SysPara.EnabledShippingInPurchasing)
                        {
                            if ((mcolGoodsChose[intI].AmountFreight != null) && (mcolGoodsChose[intI].AmountFreight.Trim().Length > 0))
                            {
                                decTotalAmountFreight = decTotalAmountFreight + decimal.Parse(mcolGoodsChose[intI].AmountFreight);
                            }
                            if ((mcolGoodsChose[intI].PaidFreight != null) && (mcolGoodsChose[intI].PaidFreight.Trim().Length > 0))
                            {
                                decTotalPaidFreight = decTotalPaidFreight + decimal.Parse(mcolGoodsChose[intI].PaidFreight);
                            }
                        }
                    }
                }
                if (mintIsTaxInclusive == 1)
                {
                    decSubtotal = decTotalAmount - decTotalTax;
                }
                else
                {
                    decTotalAmount =  decSubtotal+decTotalTax;
                }
                
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP);
                txtTax.Text = gFun.Thousands(decTotalTax, gVar.SysPara.AmountDP);

                txtSubtotal.Text = gFun.Thousands(decSubtotal, gVar.SysPara.AmountDP);
                txtTotalAmount.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);
                // For a receipt made from an order that carries a deposit, the deduction is the
                // smaller of the total and the remaining deposit balance: total 500 against
                // balance 200 deducts 200, and total 150 deducts 150.
                if ((mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER) && (mdecOrderDeposit > 0))
                {
                    if (decTotalAmount >= mdecDepositBalance)
                    {
                        txtDepositDeduction.Text = gFun.Thousands(mdecDepositBalance, gVar.SysPara.AmountDP);
                    }
                    else
                    {
                        txtDepositDeduction.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);
                    }
                }             
                // ShowPaid reads the txtTotalAmount text written above, so it has to follow that
                // assignment; it is not awaited.
                ShowPaid(mintOpType);

                SetVisiblePaymentBtns(mintOpType);                
                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    txtTotalShipping.Text = gFun.Thousands(decTotalAmountFreight, gVar.SysPara.AmountDP);
                    txtTotalPaidShipping.Text = gFun.Thousands(decTotalPaidFreight, gVar.SysPara.AmountDP).ToString();                    
                }
                
                // The shipping payment box is shown only while some freight has been paid.
                if (decTotalPaidFreight!=decimal.Zero)
                {                    
                    cboPaymentModeShipping.Visibility = Visibility.Visible;
                }
                else
                {
                    cboPaymentModeShipping.Visibility = Visibility.Collapsed;
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// When synchronising is checked, the warehouse chosen in one row is copied to every other
        /// enabled, non-blank row with a different warehouse, and the background work starts once
        /// if any row changed. Otherwise, with inventory shown, only the changed row's inventory is
        /// read again. The combo box's Tag carries the row SN.
        /// </summary>
        private async void cboWarehouseGrd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strWarehouseID, strSN;
            int intI;
            bool blnChange = false;

            try
            {
                // Changes that do not come from the user, that happen during the first load or
                // that happen while imgSwitchUnit is rewriting a row are ignored.
                if (!mblnFocuscboWarehouse)
                {
                    return;
                }
                if (mblnIsFirstTimeLoading)
                {
                    return;
                }

                if ((sender as ComboBox).SelectedItem == null)
                {
                    return;
                }
                if (mblnIsSwitchingUnit)
                {                    
                    return;
                }

                strWarehouseID = ((WarehouseModel)((sender as ComboBox).SelectedItem)).WarehouseID;

                if ((sender as ComboBox).Tag != null)
                {
                    strSN = (sender as ComboBox).Tag.ToString();
                }
                else
                {
                    return;
                }
                if (chkSynWarehouse.IsChecked == true)
                {
                    for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                    {

                        if (mcolGoodsChose[intI].GoodsID != null)
                        {
                            if (mcolGoodsChose[intI].IsEnabled)
                            {
                                // The row that raised the event is skipped.
                                if (!mcolGoodsChose[intI].SN.Equals(strSN))
                                {
                                    if (strWarehouseID != mcolGoodsChose[intI].WarehouseID)
                                    {
                                        if (!blnChange)
                                        {
                                            blnChange = true;
                                        }
                                        mcolGoodsChose[intI].WarehouseID = strWarehouseID;
                                    }
                                }
                            }
                        }
                    }

                    // BeginThreadDelegate is started only when no such work is already running and
                    // at least one row actually changed.
                    if (!mblnIsThreadRunning)
                    {
                        if (blnChange)
                        {
                            BeginThreadDelegate();
                        }
                    }
                }
                else
                {
                    if ((chkShowInventory.IsChecked == true) && (!mblnIsThreadRunning))
                    {
                        for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                        {

                            if (mcolGoodsChose[intI].GoodsID != null)
                            {
                                if (mcolGoodsChose[intI].SN.Equals(strSN))
                                {
                                    // Only the first row with the matching SN is read again, and
                                    // the handler stops there.
                                    await InventoryClass.ReadInventoryForChoseGoods(mcolGoodsChose[intI],true);
                                    return;
                                }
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
 

        /// <summary>
        /// Checks the exchange rate only when multi-currency purchasing is on. An empty rate shows
        /// a message and calls HandleModfiyExRate(false); a zero rate shows a message. Text that is
        /// not a number makes decimal.Parse throw, and the catch shows the error while blnIsValid
        /// is still false, so such a rate also returns false.
        /// </summary>
        private bool IsValidExRate()
        {
            bool blnIsValid = false;
            try
            {
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    if (txtExRate.Text.Trim().Length <= 0)
                    {                        
                        MessageBox.Show(gFun.ReadTextFromLanguage("11382"));
                        HandleModfiyExRate(false);                        
                        return false;
                    }
                    if (decimal.Parse(txtExRate.Text.Trim()) == 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11383"));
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

        /// <summary>
        /// Checks the supplier first, focusing its combo box when none is chosen, and only then the
        /// exchange rate.
        /// </summary>
        private bool IsValidCSAndExRate()
        {
            try
            {
                if (cboSupplier.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30039"));
                    cboSupplier.Focus();
                    return false;
                }
                if (!IsValidExRate())
                {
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
        /// Checks the supplier and exchange rate, then opens the goods selection dialog modally.
        /// The dialog is given this control, the current row count, the keywords and the warehouse
        /// of the last row as a default.
        /// </summary>
        private async void SelectGoods(string strKeywords = null)
        {
            string strOldWarehouseID = null;

            try
            {

                if (!IsValidCSAndExRate())
                {
                    return;
                }
                if (mcolGoodsChose.Count > 0)
                {
                    strOldWarehouseID = mcolGoodsChose[mcolGoodsChose.Count - 1].WarehouseID;
                }

                int intRowID = 0;
                if (txtTotalRows.Text.Length > 0)
                {
                    // txtTotalRows holds the plain integer that GetTotalRows produced, so it
                    // parses directly.
                    intRowID = int.Parse(txtTotalRows.Text);
                }
                SelectGoodsWindow oWindow = new SelectGoodsWindow();
                oWindow.Owner = MainWindow.GetWindow(this);

                await oWindow.InitAsync(this, (int)(MsgId.WarehouseReceipt), intRowID, strKeywords, strOldWarehouseID,null,null,0);

                oWindow.ShowDialog();                
                // mblnNeedToRefreshTotalQTY is set by AddToCart; when it is true after the dialog
                // closes, the totals are recomputed once and the flag is cleared.
                if (mblnNeedToRefreshTotalQTY)
                {
                    UpdateTotal();
                    mblnNeedToRefreshTotalQTY = false;
                }    
               
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            // SelectGoods is async void, so this handler returns without waiting for it to finish.
            SelectGoods(txtKeywords.Text.Trim());           
        }


        /// <summary>
        /// Takes in the newly chosen supplier: its ID becomes both the current and the old supplier
        /// ID, its payment terms are selected and its currency is handled. A blank entry row is
        /// added if the list is empty, and when asked, purchase prices are read again for every
        /// row.
        /// </summary>
        private async void HandlecboSupplierSelectionChange(bool blnNeedUpdatePriceWhenChangeCS)
        {
            try
            {
                mstrSupplierID = cboSupplier.SelectedValue.ToString();
                // Later changes of the supplier combo box compare against this value to decide
                // whether to offer a price update.
                mstrOldSupplierID = mstrSupplierID;


                moCS = (CSClass)(cboSupplier.SelectedItem);

                cboPaymentTerms.SelectedValue = moCS.payment_terms_id;
                
            
                // Awaited before the price reload below, which reads moCSCurreny.
                await HandleCurrency(mstrSupplierID, true);
                if (mcolGoodsChose.Count == 0)
                {
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 2, txtTotalRows, 1, mblnIsReturn);
                }
                if ((blnNeedUpdatePriceWhenChangeCS) && (mcolGoodsChose.Count>0))
                {
                    if (CanAddEdit(mintOpType))
                    {
                        // With a zero exchange rate the prices are left as they are.
                        if (moCSCurreny.ExRate != decimal.Zero)
                        {
                            await PurchaseClass.ReadAllPurchasePriceFromDB(mcolGoodsChose, moCS,moCSCurreny, mintIsTaxInclusive);
                        }
                    }
                }
                SetVisiblePaymentBtns(mintOpType);                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reacts only while mblnFocusCS is set. Switching from one supplier to another asks
        /// whether to update prices, but only when editing is allowed and the list is more than a
        /// single blank row. A cleared selection resets the supplier state and returns; any other
        /// selection goes on to HandlecboSupplierSelectionChange, which is not awaited.
        /// </summary>
        private void cboSupplier_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool blnNeedUpdatePriceWhenChangeCS = false;
            try
            {
                if (!mblnFocusCS)
                {
                    return;
                }
                if (mblnFocusCS)
                {
                    // A first selection, when mstrOldSupplierID is still null, never prompts.
                    if ((mstrOldSupplierID != null) && (!mstrOldSupplierID.Equals(cboSupplier.SelectedValue)))
                    {
                        if (mcolGoodsChose.Count > 0)
                        {
                            if (CanAddEdit(mintOpType))
                            {
                                // Only a list that is a single blank row skips the prompt: one
                                // blank row gives no prompt, while one real row or two rows of any
                                // kind do.
                                if (mcolGoodsChose.Count != 1 || mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null)
                                {
                                    if (MessageBox.Show(gFun.ReadTextFromLanguage("11387"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    {
                                        blnNeedUpdatePriceWhenChangeCS = true;
                                    }
                                }
                            }
                        }
                    }
                }                
                if (cboSupplier.SelectedValue == null)
                {
                    mstrSupplierID = null;
                    mstrOldSupplierID = mstrSupplierID;
                    moCS = null;
                    // moCSCurreny keeps the same object; its currency ID is set to -1 and its code
                    // and symbol are emptied.
                    moCSCurreny.CurrencyID = -1;
                    moCSCurreny.CurrencyCode = "";
                    moCSCurreny.CurrencySymbol = "";
                    spCurrency.Visibility = Visibility.Collapsed;
                    // A lone blank entry row is removed along with the supplier.
                    if (mcolGoodsChose.Count == 1)
                    {
                        if (mcolGoodsChose[0].GoodsID == null)
                        {
                            mcolGoodsChose.Clear();
                        }
                    }
                    return;
                }
                HandlecboSupplierSelectionChange(blnNeedUpdatePriceWhenChangeCS);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Ignores text while the quantity box does not have focus, and ignores text that is empty,
        /// a lone minus sign or not a decimal. Any other text goes to
        /// DispalyedPriceClass.txtQty_TextChanged, which gets the sync-quantity check box state and
        /// the list by reference.
        /// </summary>
        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {

            try
            {
                if (!mblnFocusQty)
                {
                    return;
                }

                TextBox txtBox = (sender as TextBox);

                string strNewValue = txtBox.Text.Trim().ToString();

                if (strNewValue.Length <= 0)
                {
                    return;
                }

                // A lone "-" is what the box holds while a negative quantity is still being typed.
                if (strNewValue.Equals("-"))
                {
                    return;
                }

                if (!gFun.IsDecimal(strNewValue))
                {                    
                    return;
                }
                string strSN = txtBox.Tag.ToString();
                decimal decQty = gFun.MyRound(decimal.Parse(strNewValue), gVar.SysPara.QtyDP);
                
                DispalyedPriceClass.txtQty_TextChanged(sender, ref mcolGoodsChose, chkSynQTY.IsChecked == true,false, mintIsTaxInclusive, (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        

        /// <summary>
        /// Spreads a row's freight amount over its quantity to get the unit freight, formatted to
        /// PriceDP decimals: freight 30 on a quantity of -4 gives 30 / 4 = 7.5. A zero quantity
        /// returns before the division and before UpdateTotal.
        /// </summary>
        private void UpdateAmountFreight(string strSN, decimal decAmountShiping)
        {
            try
            {
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (mcolGoodsChose[intI].SN.Equals(strSN))
                        {
                            // A matching row with an empty quantity does not stop the scan; the
                            // loop goes on to the next row.
                            if (mcolGoodsChose[intI].QTY != null && mcolGoodsChose[intI].QTY.Trim().Length > 0)
                            {
                                decimal decNO = Math.Abs(decimal.Parse(mcolGoodsChose[intI].QTY));
                                if (decNO == 0)
                                {
                                    return;
                                }
                                mcolGoodsChose[intI].UnitPriceFreight = gFun.Thousands(decAmountShiping / decNO, gVar.SysPara.PriceDP);
                                break;
                            }
                        }
                    }
                }
                UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


       

        /// <summary>
        /// Toggles one row between its small and big unit, then reads the purchase price again,
        /// reads inventory again when it is shown, and recomputes the totals. mblnIsSwitchingUnit
        /// stays set for the whole switch so cboWarehouseGrd_SelectionChanged ignores changes made
        /// meanwhile. The finally block clears that flag and the wait cursor even when something
        /// throws.
        /// </summary>
        private async void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int intI = 0;
            
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                mblnIsSwitchingUnit = true;
                string strSN = (sender as Image).Tag.ToString();

     

                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (mcolGoodsChose[intI].SN.Equals(strSN))
                        {
                            string strUnitID = mcolGoodsChose[intI].UnitID;

                            string strSmallUnitID = mcolGoodsChose[intI].SmallUnitID;
                            string strSmallUnitName = mcolGoodsChose[intI].SmallUnitName;

                            string strBigUnitID = mcolGoodsChose[intI].BigUnitID;
                            string strBigUnitName = mcolGoodsChose[intI].BigUnitName;

                            // A row on its small unit moves to the big unit; a row on any other
                            // unit moves to the small unit.
                            if (strUnitID.Equals(strSmallUnitID))
                            {
                                mcolGoodsChose[intI].UnitID = strBigUnitID;
                                mcolGoodsChose[intI].UnitName = strBigUnitName;
                                mcolGoodsChose[intI].UsingSmallUnit = false;
                            }
                            else
                            {
                                mcolGoodsChose[intI].UnitID = strSmallUnitID;
                                mcolGoodsChose[intI].UnitName = strSmallUnitName;

                                mcolGoodsChose[intI].UsingSmallUnit = true;
                            }
                            
                            await PurchaseClass.ReadPurchasePriceFromDB(mcolGoodsChose[intI], moCS,moCSCurreny, mintIsTaxInclusive);

                            if (chkShowInventory.IsChecked == true) 
							{
                                await InventoryClass.ReadInventoryForChoseGoods(mcolGoodsChose[intI], true);
                            }
                            UpdateTotal();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally { 
                mblnIsSwitchingUnit = false;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Removes the row whose SN is in the image's Tag. When editing a saved receipt, a removed
        /// real row is also added to mcolGoodsRemove. A lone blank row cannot be removed, and
        /// removing the last row puts a blank entry row back, so the grid always has at least one
        /// row.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mcolGoodsChose.Count == 1)
                {
                    if (mcolGoodsChose[0].GoodsID == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11618"));
                        return;
                    }
                }
                int intI;
                string strSN = (sender as Image).Tag.ToString();

                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    // Unlike the other scans, this one matches blank rows too, so a blank row
                    // among others can be removed.
                    if (mcolGoodsChose[intI].SN.Equals(strSN))
                    {
                        // update
                        if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                        {
                            if (mcolGoodsChose[intI].GoodsID != null)
                            {
                                mcolGoodsRemove.Add(mcolGoodsChose[intI]);
                            }
                        }
                        mcolGoodsChose.RemoveAt(intI);
                        if (mcolGoodsChose.Count == 0)
                        {
                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, 2, txtTotalRows, 1, mblnIsReturn);
                        }
                        
                        sysFun.UpdateAllRowNo(mcolGoodsChose);
                        
                        UpdateTotal();
                        SetVisibleBatchNo();
                        break;
                    }
                }

                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the largest piid among receipts of this owner created by the current user, read
        /// inside tran when one is given, or null after showing any error.
        /// </summary>
        private async Task<string> GetPIIDAfterAdd(MySqlTransaction tran = null)
        {
            string strPIID = null;
            try
            {
                strPIID = await MySqlUtil.GetSingleValueAsync("select max(piid) as max_id from pi " +
                                                                " where owner_id=@owner_id" +
                                                                 " and created_by=@created_by", tran, null,
                                                                 new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                                                 new MySqlParameter("@created_by", gVar.gUser.UserID.ToString()));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strPIID;
        }

        /// <summary>
        /// Works out the total paid and the balance due from txtTotalAmount. When adding, the
        /// amount paid is this payment; from an order, it is this payment plus the deposit
        /// deduction. Otherwise it is the paid amount except deposit deductions plus the deduction
        /// when the PO is valid, else mdecTotalPaid, with the deposit and paid amounts optionally
        /// loaded again first. The box holds thousands-formatted text, which decimal.Parse accepts,
        /// so "1,000.00" parses as 1000.
        /// </summary>
        private async void ShowPaid(int intOpType,bool blnRefreshDeposit=false, bool blnRefreshPaid = false)
        {
            string strTotalAmount, strThisPayment="";
            decimal decTotalPaid;
            decimal decDepositPayment=0;

            try
            {
                strTotalAmount = txtTotalAmount.Text;
                if (strTotalAmount.Length <= 0)
                {
                    strTotalAmount = "0";
                }
                decimal decTotalAmount = decimal.Parse(strTotalAmount);                

                // The branch is chosen from the mintOpType field.
                if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    strThisPayment = txtThisPayment.Text;
                    if (strThisPayment.Length <= 0)
                    {
                        strThisPayment = "0";
                    }
                    decimal decPaymentNew = decimal.Parse(strThisPayment);
                    decTotalPaid = decPaymentNew;
                }
                else if (mintOpType==(int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER)
                {
                    strThisPayment = txtThisPayment.Text;
                    if (strThisPayment.Length <= 0)
                    {
                        strThisPayment = "0";
                    }
                    decimal decPaymentNew = decimal.Parse(strThisPayment);
                    if (blnRefreshDeposit)
                    {
                        // Awaited before txtDepositDeduction is read below.
                        await LoadDepositFromDB(mstrPOID);
                    } 
                    
                    if (txtDepositDeduction.Text.Trim().Length > 0)
                    {
                        decDepositPayment = decimal.Parse(txtDepositDeduction.Text.Trim());
                    }
                    else
                    {
                        decDepositPayment = 0;                                                
                    }
                    decTotalPaid = decPaymentNew + decDepositPayment;
                }
                else
                {
                    if (blnRefreshDeposit)
                    {
                        await LoadDepositFromDB(mstrPOID);
                    }

                    if (blnRefreshPaid)
                    {
                        // Both paid figures are loaded again before mdecTotalPaid or
                        // mdecTotalPaidExceptDepositDeduction is used below.
                        await LoadTotalPaidFromDB(mstrPIID);
                        await GetTotalPaidExceptDepositDeduction(mstrPIID);

                    }
                    if (IsValidPOID())
                    {
                        if (txtDepositDeduction.Text.Trim().Length > 0)
                        {
                            decDepositPayment = decimal.Parse(txtDepositDeduction.Text.Trim());
                        }
                        else
                        {
                            decDepositPayment = 0;
                        }
                        decTotalPaid = mdecTotalPaidExceptDepositDeduction + decDepositPayment;
                    }
                    else
                    {
                        decTotalPaid = mdecTotalPaid;
                    }
                }

                txtTotalPaid.Text = gFun.Thousands(decTotalPaid,gVar.SysPara.AmountDP);
                // A total of 1,000.00 with a payment of 300 and a deposit deduction of 200 shows
                // paid 500 and balance due 500; overpaying gives a negative balance.
                txtBalanceDue.Text = gFun.Thousands(decTotalAmount - decTotalPaid, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
