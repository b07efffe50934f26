/*
 * Saves a purchase receipt and its related records, and loads the deposit, payment and visibility
 * state the receipt screen shows. The value of mintOpType chooses the branch: 1 or 5 insert new
 * rows, and any other value updates the rows of the current receipt, in both SavePI and
 * SaveMoneyInAndOutData. The save methods take one MySqlTransaction from the caller and return -1
 * on failure, so the caller can tell that a step failed. Fields such as mdecTotalPaid,
 * mdecOrderDeposit, mdecDepositBalance and mblnExistPayment are filled from the database here and
 * read later by the payment-button logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using seltalor.Util;
using System.Collections.ObjectModel;
using MySqlConnector;
namespace seltalor.Purchase
{
    /// <summary>
    /// Interaction logic for PurchaseReceipt.xaml
    /// </summary>
    public partial class PurchaseReceipt : UserControl
    {


        /// <summary>
        /// Reads amount_paid for one receipt of the current owner into mdecTotalPaid.
        /// </summary>
        private async System.Threading.Tasks.Task LoadTotalPaidFromDB(string strPIID)
        {
            try
            {
                // Reset first, so a missing receipt row or a failed query leaves zero instead of
                // the previous receipt's total.
                mdecTotalPaid = decimal.Zero;

                string strPaid = await MySqlUtil.GetSingleValueAsync("select amount_paid from pi where piid=" + strPIID + " and owner_id=" + gVar.gstrOwnerID);
                if (strPaid != null)
                {
                    mdecTotalPaid = decimal.Parse(strPaid);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Computes how much of the order deposit is still unused and shows it in
        /// txtDepositBalance. Example: a deposit of 500 with 200 already deducted by other receipts
        /// of the same order gives a balance of 300. When mdecOrderDeposit is zero or negative, no
        /// query runs and the balance is 0. The method is async void, so callers continue before
        /// the text and field are set.
        /// </summary>
        private async void GetDepositeBalance(int intOpType, string strPOID, string strPIID = null)
        {
            try
            {
                string strDepositDeductedNow, strDepositDeductedPrevious;
                decimal decDepositDeductedNow = decimal.Zero;
                decimal decDepositBalance = decimal.Zero;
                
                if (mdecOrderDeposit > decimal.Zero)
                {
                    // Sums the deductions made by every receipt of the order for this owner.
                    strDepositDeductedPrevious = "select sum(deposit_deduction) from pi where owner_id=" + gVar.gstrOwnerID + " and poid=" + strPOID;
                    if (strPIID != null)
                    {
                        // When an existing receipt is reopened (op type 2 or 3), its own deduction
                        // is left out. Otherwise editing it would subtract its deduction twice and
                        // shrink the balance on each reopen.
                        if (intOpType == 2 || intOpType == 3)
                            strDepositDeductedPrevious += " and piid!=" + strPIID;
                    }
                    strDepositDeductedNow = await MySqlUtil.GetSingleValueAsync(strDepositDeductedPrevious);

                    // SUM over no rows yields no value, which is read here as zero deducted.
                    if (strDepositDeductedNow == null || strDepositDeductedNow.Length <= 0)
                        decDepositDeductedNow = decimal.Zero;
                    else
                        decDepositDeductedNow = gFun.MyRound(decimal.Parse(strDepositDeductedNow), gVar.SysPara.AmountDP);                    

                    // The balance can be negative if the recorded deductions exceed the deposit;
                    // no clamp is applied.
                    decDepositBalance = mdecOrderDeposit - decDepositDeductedNow;

                }
                txtDepositBalance.Text = gFun.Thousands(decDepositBalance, gVar.SysPara.AmountDP);
                // The field and the displayed text are set together so the deduction logic reads
                // the same value the user sees.
                mdecDepositBalance = decDepositBalance;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the order's deposit into mdecOrderDeposit, then recomputes the balance for the
        /// current op type and receipt.
        /// </summary>
        private async System.Threading.Tasks.Task LoadDepositFromDB(string strPOID)
        {
            try
            {
                string strDeposit = await MySqlUtil.GetSingleValueAsync("select deposit from po where poid=" + strPOID + " and owner_id=" + gVar.gstrOwnerID);                
                if (strDeposit != null)
                {
                    // A missing order row leaves mdecOrderDeposit at its earlier value.
                    mdecOrderDeposit = decimal.Parse(strDeposit);
                }
                // Not awaited, since GetDepositeBalance is async void; the balance text is updated
                // after this method returns.
                GetDepositeBalance(mintOpType, strPOID, mstrPIID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Shows or hides the header and grid parts that depend on the op type. Op type 1 hides
        /// both number panels, 2 and 3 show the voucher number panel, and 5 shows only the order
        /// number panel. Other values leave the panels as they were.
        /// </summary>
        private void SetCtrlsVisible(int intOpType)
        {
            try
            {
                switch (intOpType)
                {
                    case 1:
                        spSaleVoucherNo.Visibility = Visibility.Collapsed;
                        spPONo.Visibility = Visibility.Collapsed;
                        break;
                    case 2:
                    case 3:
                        spSaleVoucherNo.Visibility = Visibility.Visible;
                        break;
                    case 5:
                        spSaleVoucherNo.Visibility = Visibility.Collapsed;
                        spPONo.Visibility = Visibility.Visible;
                        break;
                }
                // Grid columns 7 to 9 are shown only for op type 5. Column 6 takes one of two
                // language texts, so the grid must have at least ten columns when this runs.
                if (mintOpType == 5)
                {
                    grd.Columns[7].Visibility = Visibility.Visible;
                    grd.Columns[8].Visibility = Visibility.Visible;
                    grd.Columns[9].Visibility = Visibility.Visible;
                    grd.Columns[6].Header = gFun.ReadTextFromLanguage("10580");
                }
                else
                {
                    grd.Columns[7].Visibility = Visibility.Collapsed;
                    grd.Columns[8].Visibility = Visibility.Collapsed;
                    grd.Columns[9].Visibility = Visibility.Collapsed;
                    grd.Columns[6].Header = gFun.ReadTextFromLanguage("10100");
                }

                // The hour, minute and second pickers are hidden when creating (1 or 5) and shown
                // for every other op type.
                if (intOpType == 1 || intOpType == 5)
                    spTime.Visibility = Visibility.Collapsed;
                else
                    spTime.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Edit permission also grants adding, so a user with only MakePaymentEdit passes both
        /// checks.
        /// </summary>
        private bool CanAddPayment()
        {
            if (gVar.gUser.IsAdmin == 1 || gVar.gUser.MakePaymentAdd == 1 || gVar.gUser.MakePaymentEdit == 1)
                return true;
            else
                return false;
        }

        private bool CanEditPayment()
        {
            if (gVar.gUser.IsAdmin == 1 || gVar.gUser.MakePaymentEdit == 1)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Sets which payment controls show for the current user and op type. When creating (1 or
        /// 5), only the quick-payment panel is shown, and only if the user can add. Otherwise the
        /// add and edit icons depend on the totals and on whether a payment already exists. Both
        /// start hidden and are turned on below.
        /// </summary>
        private async void SetVisiblePaymentBtns(int intOpType, bool blnRefreshExistPayment = false)
        {
            try
            {
                spTotalPaid.Visibility = Visibility.Visible;
                spBalanceDue.Visibility = Visibility.Visible;

                spFastPayment.Visibility = Visibility.Hidden;
                btnPayInFull.Visibility = Visibility.Visible;
                imgAddPayment.Visibility = Visibility.Hidden;
                imgEditPayment.Visibility = Visibility.Hidden;

                if (!CanAddPayment() && !CanEditPayment())
                {
                    spFastPayment.Visibility = Visibility.Hidden;
                    imgAddPayment.Visibility = Visibility.Hidden;
                    imgEditPayment.Visibility = Visibility.Hidden;
                }

                if (intOpType == 1 || intOpType==5)
                {
                    if (CanAddPayment())
                        spFastPayment.Visibility = Visibility.Visible;          
                }
                else
                {
                    if(CanEditPayment())
                    {
                        // Absolute values are compared so that return receipts with negative
                        // totals follow the same rule. Example: a total of 1000 with 400 paid
                        // shows the add icon; with 1000 paid it stays hidden. Both boxes must hold
                        // text that decimal.Parse accepts.
                        decimal decAmount = Math.Abs(decimal.Parse(txtTotalAmount.Text));
                        decimal decPaid = Math.Abs(decimal.Parse(txtTotalPaid.Text));
                        if (decPaid >= decAmount && decPaid != decimal.Zero)
                            imgAddPayment.Visibility = Visibility.Hidden;
                        else if (CanAddPayment() && decAmount != decimal.Zero && decPaid < decAmount)
                            imgAddPayment.Visibility = Visibility.Visible;

                        // mblnExistPayment is queried only on request; otherwise the value cached
                        // by an earlier call is reused.
                        if(blnRefreshExistPayment)
                        {
                            mblnExistPayment = await ExistPayment(mstrPIID);
                        }

                        // An existing payment shows the edit icon. With none, the add icon shows
                        // under the same conditions as above.
                        if (mblnExistPayment)
                        {
                            imgEditPayment.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            if (CanAddPayment() && decAmount != decimal.Zero && decPaid < decAmount)
                                imgAddPayment.Visibility = Visibility.Visible;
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
        /// Tells whether any payment link row points to this receipt for the current owner. Rows
        /// whose from_doc_type_id is 6 or INDEX_EXPIRATION_DATE are not counted. It returns false
        /// when the query throws.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> ExistPayment(string strPIID)
        {
            bool blnExist = false;
            try
            {
                blnExist = await MySqlUtil.ExistsAsync("select row_id from make_payment_vs_receive_items where piid=" + strPIID + "  and owner_id=" + gVar.gstrOwnerID
                    + " and from_doc_type_id not in (" + 6.ToString()
                    + "," + PurchaseReceipt.INDEX_EXPIRATION_DATE.ToString() + ")");
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnExist;
        }
        /// <summary>
        /// Runs only when the supplier combo has no selection: it sets the supplier flag, reloads
        /// the list and then selects strCSID. The reload must finish before the selection, because
        /// the value can only match an item that is already loaded.
        /// </summary>
        private async void CheckIfNeedReloadSupplier(string strCSID)
        {
            try
            {
                if (cboSupplier.SelectedValue == null)
                {
                    sysFun.SetFlagOfSupplier(true);
                    await LoadSuppliers(false,true);
                    cboSupplier.SelectedValue = strCSID;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        
        /// <summary>
        /// Inserts or updates the pi row inside the given transaction. It returns 1 on success and
        /// -1 when the update has no receipt id, when the command reports a negative count, or when
        /// anything throws. Most user text travels as parameters. Numbers are passed through
        /// gFun.StandardSQLNumber and placed in the SQL text.
        /// </summary>
        private async System.Threading.Tasks.Task<int> SavePI(MySqlTransaction tran, string strCSID, string strBuyerID, string strVoucherDate, string strDesc,
            string strVoucherNo, string strTotalQty, string strTotalAmount, string strTotalDisAmount, string strPayment,
            string strAccountID, string strTotalShipping, string strTotalPaidShipping, int intCurrencyID, string strExRate,
            int intCurrencyIDShipping, string strExRateShipping,string strDepositDeduction)
        {
            int intResult = -1;
            string strSql = null;
            string strIsReturn = "0";
            string strDiscountWhole, strSubtotal, strTax, strPaymentTermsID="-1", strPOID;
            List<MySqlParameter> lstParams = new List<MySqlParameter>();
            try
            {
                if (mblnIsReturn)
                    strIsReturn = "1";
                else
                    strIsReturn = "0";

                // A receipt not linked to an order stores -1 as its poid.
                strPOID = mstrPOID;
                if (strPOID == null)
                    strPOID = "-1";

                // The payment terms id comes from the selected item if there is one, then from the
                // typed text looked up inside the same transaction, and is otherwise -1.
                if(cboPaymentTerms.SelectedValue!=null)
                {
                    strPaymentTermsID = cboPaymentTerms.SelectedValue.ToString();
                }
                else if(cboPaymentTerms.Text.Trim().Length>0)
                {
                    strPaymentTermsID = await sysFun.GetPaymentTermsID(cboPaymentTerms.Text.Trim(), tran);
                }
                strTotalQty = gFun.StandardSQLNumber(strTotalQty);
                strSubtotal = gFun.StandardSQLNumber(txtSubtotal.Text);
                strTax = gFun.StandardSQLNumber(txtTax.Text);
                // Tax is stored as 0 whenever purchase tax is off, whatever txtTax shows.
                if (!gVar.SysPara.EnabledPurchaseTax)
                    strTax = "0";

                strTotalAmount = gFun.StandardSQLNumber(strTotalAmount);
                // The after-discount total equals the total and the whole-bill discount rate is
                // fixed at 100, so no whole-bill discount is ever stored.
                strTotalDisAmount = strTotalAmount;
                strDiscountWhole = "100";
                strTotalShipping = gFun.StandardSQLNumber(strTotalShipping);
                strTotalPaidShipping = gFun.StandardSQLNumber(strTotalPaidShipping);

                // Null texts become empty strings, so the parameters never carry a null value.
                lstParams.Add(new MySqlParameter("@voucher_no", strVoucherNo ?? string.Empty));
                lstParams.Add(new MySqlParameter("@description", strDesc ?? string.Empty));
                lstParams.Add(new MySqlParameter("@custom_field1", txtCustomField1.Text ?? string.Empty));
                lstParams.Add(new MySqlParameter("@custom_field2", txtCustomField2.Text ?? string.Empty));
                lstParams.Add(new MySqlParameter("@custom_field3", txtCustomField3.Text ?? string.Empty));
                lstParams.Add(new MySqlParameter("@custom_field4", txtCustomField4.Text ?? string.Empty));
                lstParams.Add(new MySqlParameter("@custom_field5", txtCustomField5.Text ?? string.Empty));
                lstParams.Add(new MySqlParameter("@supplier_id", strCSID));
                lstParams.Add(new MySqlParameter("@settlement_account_id", strAccountID));
                lstParams.Add(new MySqlParameter("@buyer_id", strBuyerID));
                lstParams.Add(new MySqlParameter("@ex_rate", strExRate));
                lstParams.Add(new MySqlParameter("@ex_rate_shipping", strExRateShipping));
                lstParams.Add(new MySqlParameter("@deposit_deduction", strDepositDeduction));
                lstParams.Add(new MySqlParameter("@payment_terms_id", strPaymentTermsID));

                if (mintOpType == 1 || mintOpType == 5)//insert
                {
                    strSql = "insert into pi(owner_id,is_tax_inclusive,supplier_id,is_valid,voucher_no,voucher_date,description,this_payment,settlement_account_id,total_qty,total_amount,total_amount_after_discount,discount_rate_for_whole,created_by,poid,is_return,buyer_id,total_freight,paid_freight,subtotal,tax,currency_id,ex_rate,currency_id_shipping,ex_rate_shipping,deposit_deduction";
                    // Custom field columns and values are added only when the setting is on; the
                    // column list and the values list must change together or their counts will
                    // differ.
                    if(gVar.SysPara.EnabledRiCustomFileds)
                    {
                        strSql += ",custom_field1,custom_field2,custom_field3,custom_field4,custom_field5";
                    }
                    strSql+= ",payment_terms_id";
                    strSql += ") values(" + gVar.gstrOwnerID +","+mintIsTaxInclusive.ToString()+",@supplier_id,1,@voucher_no" 
                        + "," + gFun.SngQuote(strVoucherDate) + ",@description," + gFun.StandardSQLNumber(strPayment) + ",@settlement_account_id," + strTotalQty 
                        + "," + strTotalAmount + "," + strTotalAmount + "," + strDiscountWhole + "," + gVar.gUser.UserID.ToString() + "," + gFun.SngQuote(strPOID) 
                        + "," + strIsReturn + ",@buyer_id," + strTotalShipping + "," + strTotalPaidShipping + "," + strSubtotal + "," + strTax + "," + intCurrencyID.ToString() + ",@ex_rate," + intCurrencyIDShipping.ToString() + ",@ex_rate_shipping,@deposit_deduction";
                    if (gVar.SysPara.EnabledRiCustomFileds)
                    {
                        strSql+= ",@custom_field1" 
                            + ",@custom_field2" 
                            + ",@custom_field3,@custom_field4,@custom_field5";
                    }
                    strSql += ",@payment_terms_id";
                    strSql += ")";

                }
                else //update
                {
                    // Updating needs the id of a receipt that is already loaded. Without it the
                    // user is warned and nothing is written.
                    if (mstrPIID == null || mstrPIID.Length <= 0)
                    {
                        intResult = -1;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30214"));
                        return intResult;
                    }
                    strSql = "update pi set  supplier_id=@supplier_id,is_tax_inclusive=" + mintIsTaxInclusive.ToString() + ",payment_terms_id=@payment_terms_id,voucher_date=" + gFun.SngQuote(strVoucherDate) 
                        + ",description=@description,this_payment =" + gFun.StandardSQLNumber(strPayment) + ",settlement_account_id=@settlement_account_id" 
                        + ",total_qty=" + strTotalQty + ",subtotal=" + strSubtotal +",tax=" + strTax 
                        + ",total_amount=" + strTotalAmount + ",total_amount_after_discount=" + strTotalAmount + ",discount_rate_for_whole=" + strDiscountWhole
                        + ",modified_by=" + gVar.gUser.UserID.ToString()
                        + ",modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime()) + ",buyer_id=@buyer_id,currency_id=" + intCurrencyID.ToString() + ",ex_rate=@ex_rate,deposit_deduction=@deposit_deduction"
                        + ",currency_id_shipping=" + intCurrencyIDShipping.ToString() + ",ex_rate_shipping=@ex_rate_shipping" ;
                    // Freight columns are updated only when shipping in purchasing is on, while an
                    // insert always writes them.
                    if (gVar.SysPara.EnabledShippingInPurchasing)
                    {
                        strSql +=",total_freight=" + strTotalShipping + ",paid_freight=" + strTotalPaidShipping;
                    }
                    if (gVar.SysPara.EnabledRiCustomFileds)
                    {
                        strSql += ",custom_field1=@custom_field1,custom_field2=@custom_field2" 
                            + ",custom_field3=@custom_field3,custom_field4=@custom_field4,custom_field5=@custom_field5";
                    }
                    // Scoped by owner as well as piid, so only the current owner's row can change.
                    strSql += " where piid = " + mstrPIID + " and owner_id="+gVar.gstrOwnerID;
                }
                
                // A negative affected count means failure and keeps intResult at -1. Zero rows
                // affected still counts as success.
                if (await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, null, lstParams.ToArray()) < 0)
                { 
                    return intResult;
                }

                intResult = 1;
            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }

        /// <summary>
        /// Builds one multi-row insert with a cost row for each goods line that has a goods id.
        /// Before the insert, it flags later cost rows of the same goods for recalculation. It
        /// returns the inserted row count, or -1 if flagging fails, if the count differs from the
        /// number of lines, or if anything throws.
        /// </summary>
        private async System.Threading.Tasks.Task<int> InsertInBatchCostLog(MySqlTransaction tran, string strVoucherID, string strVoucherDate)
        {
            int intSuccessCount = -1;
            try
            {
                string strSqlInsert;
                strSqlInsert = "insert into cost_log(goods_id,voucher_date,voucher_id,in_cost_small_unit,need_update_balance_cost,need_update_cost_after_now,owner_id) values ";

                string strGoodsID;
                int intRowCount = 0;
                
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    // Blank rows left for new input have no goods id and are skipped.
                    if (mcolGoodsChose[intI].GoodsID == null)
                        continue;
                    strGoodsID = mcolGoodsChose[intI].GoodsID;


                    decimal decPriceOfSmallUnit;
                    
                    // Costs are kept per small unit. A line priced in the large unit is divided by
                    // its conversion rate; for example, 12 at a rate of 6 gives 2, rounded to
                    // UnitCostDP. Small-unit prices are used as they are.
                    if (mcolGoodsChose[intI].UsingSmallUnit)
                        decPriceOfSmallUnit = decimal.Parse(mcolGoodsChose[intI].UnitPrice);
                    else
                        decPriceOfSmallUnit = gFun.MyRound(decimal.Parse(mcolGoodsChose[intI].UnitPrice) / mcolGoodsChose[intI].UnitConversionRate, gVar.SysPara.UnitCostDP);
                    //in_cost_small_unit

                    if(intRowCount>0)
                        strSqlInsert+=",";

                    // The invariant culture keeps a period as the decimal mark, whatever the
                    // user's locale.
                    strSqlInsert += "("+ strGoodsID +"," +gFun.SngQuote(strVoucherDate) + "," + strVoucherID + "," + decPriceOfSmallUnit.ToString(System.Globalization.CultureInfo.InvariantCulture) +",1,1,"+ gVar.gstrOwnerID + ")";
                    intRowCount++;

                    // Only goods that already have cost rows dated after this voucher get their
                    // later rows flagged, since their costs depend on this purchase.
                    if(await ExistCostLogMoreThanVoucherDate(strGoodsID, strVoucherDate))
                    {
                        intSuccessCount = await SetFlagOfCostingMoreThanVoucherDate(tran, strGoodsID, strVoucherDate);
                        if (intSuccessCount < 0)
                            return - 1;
                    }
                }

                // Example: three goods lines add three value groups, so the insert must report 3
                // rows or the method returns -1.
                intSuccessCount = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran);
                
                if (intSuccessCount != intRowCount)
                    return -1;
            }
            catch (Exception ex)
            {
                intSuccessCount = -1;
                MessageBox.Show(ex.Message);
            }

            return intSuccessCount;
        }

        /// <summary>
        /// Tells whether the goods has any cost row dated after the voucher date for this owner.
        /// The limit stops at the first match. It returns false when the query throws.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> ExistCostLogMoreThanVoucherDate(string strGoodsID, string strVoucherDate)
        {
            bool blnExist = false;
            try
            {
                blnExist = await MySqlUtil.ExistsAsync("select row_id from cost_log where owner_id=" + gVar.gstrOwnerID + " and goods_id =" + strGoodsID + " and voucher_date>" + gFun.SngQuote(strVoucherDate) + " limit 0,1");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnExist;
        }
        /// <summary>
        /// Sets both recalculation flags to intFlag (1 unless given) on every later cost row of the
        /// goods, inside the caller's transaction. It returns the affected count, which is 0 when
        /// no row matches, or -1 on error.
        /// </summary>
        private async System.Threading.Tasks.Task<int> SetFlagOfCostingMoreThanVoucherDate(MySqlTransaction tran, string strGoodsID, string strVoucherDate, int intFlag = 1)
        {
            int intResult = -1;
            try
            {
                intResult = await MySqlUtil.ExecuteNonQueryAsync("update cost_log set need_update_balance_cost=" + intFlag.ToString() + ",need_update_cost_after_now =" + intFlag.ToString() + " where owner_id=" + gVar.gstrOwnerID + " and goods_id =" + strGoodsID + " and voucher_date>" + gFun.SngQuote(strVoucherDate), tran);
            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }
        /// <summary>
        /// Inserts or updates the money_io row for this receipt in the given transaction. It
        /// returns the affected count or -1 on error. The paid column is always written as 0.
        /// </summary>
        private async System.Threading.Tasks.Task<int> SaveMoneyInAndOutData(MySqlTransaction tran, string strCSID, string strPIID, string strVoucherDate, string strAmount, string strAccountID, int intCurrencyId, string strExRate)
        {
            int intResult = 0;
            int intVoucherTypeID;
            string strSql = null;

            string strDueAdd;
            string strPaid = "0";
            List<MySqlParameter> lstParams = new List<MySqlParameter>();
            try
            {
                lstParams.Add(new MySqlParameter("@customer_supplier_id", strCSID));
                lstParams.Add(new MySqlParameter("@settlement_account_id", strAccountID));
                lstParams.Add(new MySqlParameter("@ex_rate", strExRate));
                // The amount sign is ignored, and the receipt type sets the sign instead. A return
                // uses INDEX_TAX and stores due_added as negative, for example 150 becomes -150.
                // Zero stays "0" rather than "-0". Other receipts use INDEX_TAX_RATE with a
                // positive value.
                decimal decDueAdd = Math.Abs(decimal.Parse(strAmount));
                    if (mblnIsReturn)
                    {
                        intVoucherTypeID = PurchaseReceipt.INDEX_TAX;
                        if (decDueAdd == decimal.Zero)
                            strDueAdd = decDueAdd.ToString();
                        else
                            strDueAdd = "-" + decDueAdd.ToString();
                    }
                    else
                    {
                        intVoucherTypeID = PurchaseReceipt.INDEX_TAX_RATE;
                        strDueAdd = decDueAdd.ToString();
                    }
                // The same op-type rule as SavePI decides between insert and update, so the two
                // rows stay in step when called for the same save.
                if (mintOpType == 1 || mintOpType == 5)//insert
                {
                    strSql = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date,amount,paid,settlement_account_id,due_added,created_by,currency_id,ex_rate) values ("
                        + gVar.gstrOwnerID +",@customer_supplier_id," + intVoucherTypeID.ToString() + "," + strPIID + "," + gFun.SngQuote(strVoucherDate) + "," + gFun.StandardSQLNumber(strAmount) 
                        + "," + gFun.StandardSQLNumber(strPaid) + ",@settlement_account_id," + gFun.StandardSQLNumber(strDueAdd) + "," + gVar.gUser.UserID.ToString() + "," + intCurrencyId.ToString() + ",@ex_rate)";
                }
                else
                {
                    // The update finds the row by voucher id and voucher type, so the is-return
                    // state must match the one used when the row was inserted.
                    strSql = "update money_io set  customer_supplier_id=@customer_supplier_id,voucher_date=" + gFun.SngQuote(strVoucherDate)
                        + ",amount=" + gFun.StandardSQLNumber(strAmount) 
                        + ",paid=" + gFun.StandardSQLNumber(strPaid) + ",settlement_account_id=@settlement_account_id,due_added =" + gFun.StandardSQLNumber(strDueAdd)
                        + ",modified_by=" + gVar.gUser.UserID.ToString() + ",modified_datetime =" + gFun.SngQuote(gFun.GetNowDateTime()) 
                        + ",currency_id=" + intCurrencyId.ToString() + ",ex_rate=@ex_rate"
                        + " where voucher_id =" + strPIID + " and voucher_type_id=" + intVoucherTypeID.ToString();
                }
                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, null, lstParams.ToArray());
            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }

            return intResult;
        }
    }
}
