/*
 * Writes a sales invoice or a return to MySQL inside a transaction the caller supplies. SaveBill
 * writes the header row in sb, SaveInvoiceDetail writes the goods lines to stock_io, SaveMoneyIO
 * writes the matching receivable in money_io, and UpdateRoute stores the chosen delivery route on
 * the customer's address. They all read the form's controls and fields such as mintOpType,
 * mblnIsReturn, mstrSbid and mcolGoodsChose. The add and from-order modes insert new rows, and
 * every other mode updates existing ones. In add mode SaveBill must run before SaveInvoiceDetail,
 * because SaveInvoiceDetail finds the new sbid by customer and voucher number within the same
 * transaction. Each method shows a message and returns -1 on failure, and none of them commits or
 * rolls back, so the caller decides what happens to the transaction.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.Sale
{
    public partial class Invoice : UserControl
    {
        #region 插入更新
        /// <summary>
        /// Builds one insert or update on sb from the parameters and the form's totals, runs it in
        /// tran, and returns the affected row count from MySqlUtil or -1. Money parameters arrive
        /// as decimals and are turned into SQL number text here. The string ID parameters are
        /// placed into the SQL unquoted, so they must already be numeric text. The sysFun calls for
        /// the contact and the payment terms run before the sb statement, so a later failure leaves
        /// their effects to the caller's rollback.
        /// </summary>
        private async Task<int> SaveBill(MySqlTransaction tran, string strCustomerID, string strSalesID, string strVoucherDate, string strDesc,
         decimal decTotalAmountAfterDisc, decimal decPayment, string strPaymentModeID, string strVoucherNo, string strInvoiceNo,
         int intDeliveryWayID, string strDeliveryDate, string strRouteID, string strAddressID, int intCurrencyID, string strExRate
         , string strDepositDeduction, decimal decAdjustment, int intDeliveryStatus)
        {
            // Stays 0 until the statement runs; the early validation exits return -1 directly
            // instead of going through this variable.
            int intResult = 0;
            // customer_contact_id is written as -1 when no contact is selected or resolved.
            string strCustomerContactID = "-1", strTelNo, strFaxNo;
            string strSbInsert = null;
            string strIsReturn = "0";
            string strCustomerPONo = "";
            string strPaymentTermsID = "-1";
            // Written into discount_rate_for_whole by both the insert and the update, so that
            // column always receives 100 from this method.
            string strDiscountRateWhole = "100";//不使用该值
            string strTotalQty, strSubTotal, strTaxRate, strTax, strTaxedSubtotal;
            string strShipping, strOtherFees, strTotalAmount, strAdjustment, strTotalAmountAfterDisc, strPayment;
            string strIDsMultipleSO = "", strActualPaid, strSmallChange;
            decimal decTotalQty, decSubTotal, decTaxRate, decTax, decTaxedSubtotal;
            decimal decShipping, decOtherFees, decTotalAmount, decActualPaid, decSmallChange;
            int intIsFromMultipleSO = 0;
            try
            {
                // is_return is kept as the text 1 or 0 because it is concatenated straight into
                // the SQL.
                if (mblnIsReturn)
                {
                    strIsReturn = "1";
                }
                else
                {
                    strIsReturn = "0";
                }
                strTelNo = this.txtCustomerTel.Text.Trim();
                strFaxNo = this.txtCustomerFax.Text.Trim();
                // A selected contact already has an ID, so only its phone and fax are passed to
                // sysFun; a false result aborts with -1 before anything is written to sb.
                if (this.cboCustomerContact.SelectedValue != null)
                {
                    strCustomerContactID = this.cboCustomerContact.SelectedValue.ToString();
                    if (!await sysFun.UpdateCustomerTelFax(strCustomerID, strCustomerContactID, strTelNo, strFaxNo))
                    {
                        return -1;
                    }
                }
                else
                {
                    // With no selection and no typed contact name, a phone or fax entered on its
                    // own is rejected with a message and -1.
                    if (this.cboCustomerContact.Text.Trim().Length <= 0)
                    {
                        if (strTelNo.Length > 0 | strFaxNo.Length > 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("10886"));
                            return -1;
                        }
                    }
                    //保存联系人及电话
                    if (this.cboCustomerContact.Text.Trim().Length > 0 | strTelNo.Length > 0 | strFaxNo.Length > 0)
                    {
                        // A typed name, phone or fax is turned into a contact ID through sysFun; a
                        // null or empty result falls back to -1 so the SQL still receives a
                        // number.
                        strCustomerContactID = await sysFun.GetCustomerContactID(cboCustomerContact, strTelNo, strCustomerID, strFaxNo);
                        if (strCustomerContactID == null || strCustomerContactID.Length <= 0)
                        {
                            strCustomerContactID = "-1";
                        }
                    }
                }
                //只有客户采购单号存在的情况,订化规则存在，才保存
                if (gVar.SysPara.EnabledCustomerPONo)
                {
                    // When customer PO numbers are switched off, customer_po_no is stored as an
                    // empty quoted string.
                    strCustomerPONo = this.txtCustomerPONo.Text.Trim();
                }
                // A selected payment term gives its ID directly. Otherwise any typed text is
                // resolved through sysFun inside the same transaction. With neither, or with the
                // option off, -1 is stored.
                if (gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    if (this.cboPaymentTerms.SelectedValue != null)
                    {
                        strPaymentTermsID = this.cboPaymentTerms.SelectedValue.ToString();
                    }
                    else if (this.cboPaymentTerms.Text.Trim().Length > 0)
                    {
                        strPaymentTermsID = await sysFun.GetPaymentTermsID(this.cboPaymentTerms.Text.Trim(), tran);
                    }
                }
                //消息来源客户端与销售单有联动才用
                if (IsValidSOID())
                {
                    // Without a valid linked sales order ID, soid is written as -1.
                    strIDsMultipleSO = this.mstrSoid;
                }
                else
                {
                    strIDsMultipleSO = "-1";
                }
                //SO多单合并选项
                #region 保存
                decTotalQty = decimal.Parse(this.txtTotalQty.Text);
                // decimal.Parse throws on an empty or non-numeric box, and the catch below shows
                // the error and returns -1. Unlike the fee boxes further down, quantity and
                // subtotal have no empty-to-zero fallback.
                strTotalQty = gFun.StandardSQLNumber(decTotalQty.ToString());

                decSubTotal = decimal.Parse(this.txtSubtotal.Text);
                strSubTotal = gFun.StandardSQLNumber(decSubTotal.ToString());

                strTaxRate = this.txtTaxRate.Text.Trim();
                // The taxed subtotal is chosen three ways. With taxed prices, the rate comes from
                // the first goods row and the taxed subtotal from its own box. With tax on untaxed
                // prices, the header rate is required and the subtotal is grossed up: subtotal 200
                // at rate 13 gives 200 × 1.13 = 226, rounded to AmountDP. With no tax, a blank
                // rate becomes 0 and the taxed subtotal equals the subtotal.
                if (gVar.SysPara.EnabledSalesTax)
                {
                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        //含税价时，取第一行税率
                        if (mcolGoodsChose.Count > 0)
                        {
                            // With no goods rows, the text of the header rate box is kept instead.
                            strTaxRate = mcolGoodsChose[0].TaxRate;
                        }
                        decTaxedSubtotal = decimal.Parse(this.txtTaxedSubtotal.Text);
                    }
                    else
                    {
                        if (strTaxRate.Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30250")); //Please introduce tax rate. 
                            return -1;
                        }
                        decTaxedSubtotal = gFun.MyRound((decSubTotal * (decimal.One + (decimal.Parse(strTaxRate) / 100))), gVar.SysPara.AmountDP);
                    }
                }
                else
                {
                    if (strTaxRate.Length <= 0)
                    {
                        strTaxRate = "0";
                    }
                    decTaxedSubtotal = decSubTotal;
                }
                // This parse also rejects non-numeric rate text: the FormatException is caught
                // below and the save returns -1 before any SQL runs.
                decTaxRate = decimal.Parse(strTaxRate);
                strTaxRate = gFun.StandardSQLNumber(strTaxRate);

                strTaxedSubtotal = gFun.StandardSQLNumber(decTaxedSubtotal.ToString());

                // Tax, shipping, other fees and total amount each treat an empty box as 0 and
                // parse the trimmed text otherwise.
                if (this.txtTotalTax.Text.Trim().Length <= 0)
                {
                    decTax = 0;
                }
                else
                {
                    decTax = decimal.Parse(this.txtTotalTax.Text.Trim());
                }
                strTax = gFun.StandardSQLNumber(decTax.ToString());

                if (this.txtShipping.Text.Trim().Length <= 0)
                {
                    decShipping = 0;
                }
                else
                {
                    decShipping = decimal.Parse(this.txtShipping.Text.Trim());
                }
                strShipping = gFun.StandardSQLNumber(decShipping.ToString());

                if (this.txtOtherFees.Text.Trim().Length <= 0)
                {
                    decOtherFees = 0;
                }
                else
                {
                    decOtherFees = decimal.Parse(this.txtOtherFees.Text.Trim());
                }
                strOtherFees = gFun.StandardSQLNumber(decOtherFees.ToString());

                if (this.txtTotalAmount.Text.Trim().Length <= 0)
                {
                    decTotalAmount = 0;
                }
                else
                {
                    decTotalAmount = decimal.Parse(this.txtTotalAmount.Text.Trim());
                }
                strTotalAmount = gFun.StandardSQLNumber(decTotalAmount.ToString());

                // With adjustments switched off, the column is written as 0 whatever decAdjustment
                // holds.
                if (gVar.SysPara.EnabledAdjustment)
                {
                    strAdjustment = gFun.StandardSQLNumber(decAdjustment.ToString());
                }
                else
                {
                    strAdjustment = "0";
                }

                //折后合计
                strTotalAmountAfterDisc = gFun.StandardSQLNumber(decTotalAmountAfterDisc.ToString());

                strPayment = gFun.StandardSQLNumber(decPayment.ToString());
                //使用收款与找零
                if (gVar.SysPara.EnabledSmallChange)
                {
                    // With cash change enabled, the received amount and the change come from their
                    // boxes, and an empty box means 0. Otherwise the whole payment counts as paid
                    // with no change: a payment of 50 gives actual_paid 50 and small_change 0.
                    if (this.txtPaymentReceived.Text.Trim().Length <= 0)
                    {
                        decActualPaid = 0;
                    }
                    else
                    {
                        decActualPaid = decimal.Parse(this.txtPaymentReceived.Text);
                    }

                    if (this.txtSmallChange.Text.Trim().Length <= 0)
                    {
                        decSmallChange = 0;
                    }
                    else
                    {
                        decSmallChange = decimal.Parse(this.txtSmallChange.Text);
                    }
                }
                else
                {
                    decActualPaid = decPayment;
                    decSmallChange = 0;
                }
                strActualPaid = gFun.StandardSQLNumber(decActualPaid.ToString());
                strSmallChange = gFun.StandardSQLNumber(decSmallChange.ToString());

                // Stored as 1 or 0 in is_from_multiple_so.
                if (mblnIsMultipleSO)
                {
                    intIsFromMultipleSO = 1;
                }
                else
                {
                    intIsFromMultipleSO = 0;
                }

                // The add and from-order modes both create a new sb row; every other op type is
                // treated as an edit of mstrSbid.
                if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD || mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER)
                {
                    // The column list and the VALUES list below must keep the same order and
                    // count. Adding a column means adding its value at the same position.
                    strSbInsert = "insert into sb(owner_id,is_tax_inclusive,customer_id,sales_id,voucher_no,invoice_no," +
                        "voucher_date,description,this_collection,settlement_account_id,total_qty,subtotal,tax_rate," +
                        "tax,taxed_subtotal,shipping,other_fees,total_amount,total_amount_after_discount,discount_rate_for_whole," +
                        "created_by,customer_address_id,customer_contact_id,soid,is_from_multiple_so,is_return,customer_po_no," +
                        "payment_tearms_id,delivery_way_id,delivery_date,route_id,actual_paid,small_change,currency_id,ex_rate" +
                        ",deposit_deduction,adjustment,delivery_status_id";
                    // The custom field columns are appended here and their values at the end of
                    // VALUES under the same flag, which keeps both lists aligned.
                    if (gVar.SysPara.EnabledSbCustomFileds)
                    {
                        strSbInsert += ",custom_field1,custom_field2,custom_field3,custom_field4,custom_field5";
                    }
                    // Text values go through gFun.SngQuote, while IDs and numbers are concatenated
                    // unquoted; created_by takes the current user's ID.
                    strSbInsert += " ) VALUES(" + gVar.gstrOwnerID + "," + this.mintIsTaxInclusive.ToString() + "," 
                        + strCustomerID + "," + strSalesID + "," + gFun.SngQuote(strVoucherNo) + "," + gFun.SngQuote(strInvoiceNo) + 
                        "," + gFun.SngQuote(strVoucherDate) + "," + gFun.SngQuote(strDesc) + "," + strPayment + "," + strPaymentModeID + 
                        "," + strTotalQty + "," + strSubTotal + "," + strTaxRate + "," + strTax + "," + strTaxedSubtotal + "," + 
                        strShipping + "," + strOtherFees + "," + strTotalAmount + "," + strTotalAmountAfterDisc + "," + 
                        strDiscountRateWhole + "," + gVar.gUser.UserID.ToString() + "," + strAddressID + "," + strCustomerContactID + 
                        "," + strIDsMultipleSO + "," + intIsFromMultipleSO.ToString() + "," + strIsReturn + "," + gFun.SngQuote(strCustomerPONo) + 
                        "," + strPaymentTermsID + "," + intDeliveryWayID.ToString() + "," + gFun.SngQuote(strDeliveryDate) + 
                        "," + strRouteID + "," + strActualPaid + "," + strSmallChange + "," + intCurrencyID.ToString() + "," + strExRate 
                        + "," + strDepositDeduction + "," + strAdjustment + "," + intDeliveryStatus.ToString();
                    if (gVar.SysPara.EnabledSbCustomFileds)
                    {
                        strSbInsert = strSbInsert + "," + gFun.SngQuote(this.txtCustomField1.Text) + "," + gFun.SngQuote(this.txtCustomField2.Text) +
                            "," + gFun.SngQuote(this.txtCustomField3.Text) + "," + gFun.SngQuote(this.txtCustomField4.Text) + "," + 
                            gFun.SngQuote(this.txtCustomField5.Text);
                    }
                    strSbInsert += ")";
                }
                else
                {
                    // An edit needs the existing sbid; without it a message is shown and -1 is
                    // returned before any SQL runs.
                    if (mstrSbid == null || mstrSbid.Length <= 0)
                    {
                        intResult = -1;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30226"));
                        return intResult;
                    }
                    // The update leaves voucher_no, invoice_no, soid, is_return, created_by and
                    // owner_id as the insert wrote them, and it sets modified_by and
                    // modified_datetime instead.
                    strSbInsert = "update sb set " + " customer_id=" + strCustomerID + ",is_tax_inclusive=" + this.mintIsTaxInclusive.ToString() + ",sales_id=" + strSalesID + ",voucher_date=" + gFun.SngQuote(strVoucherDate) + ",description=" 
                        + gFun.SngQuote(strDesc) + ",total_qty=" + strTotalQty + ",subtotal=" + strSubTotal + ",tax_rate=" + strTaxRate + ",tax=" + strTax + ",taxed_subtotal=" + strTaxedSubtotal + ",shipping=" 
                        + strShipping + ",other_fees=" + strOtherFees + ",total_amount=" + strTotalAmount + ",total_amount_after_discount=" + strTotalAmountAfterDisc + ",discount_rate_for_whole=" + strDiscountRateWhole 
                        + ",this_collection=" + strPayment + ",settlement_account_id=" + strPaymentModeID + ",modified_by=" + gVar.gUser.UserID.ToString() + ",modified_datetime=" 
                        + gFun.SngQuote(gFun.GetNowDateTime()) + ",customer_address_id=" + strAddressID + ",customer_contact_id=" + strCustomerContactID + ",customer_po_no=" + gFun.SngQuote(strCustomerPONo) 
                        + ",payment_tearms_id=" + strPaymentTermsID + ",delivery_way_id=" + intDeliveryWayID.ToString() + ",delivery_date=" + gFun.SngQuote(strDeliveryDate) + ",route_id=" + strRouteID 
                        + ",actual_paid=" + strActualPaid + ",small_change=" + strSmallChange + ",currency_id=" + intCurrencyID.ToString() + ",ex_rate=" + strExRate + ",deposit_deduction=" + strDepositDeduction 
                        + ",is_from_multiple_so=" + intIsFromMultipleSO.ToString() + ",adjustment=" + strAdjustment + ",delivery_status_id=" + intDeliveryStatus.ToString();
                    if (gVar.SysPara.EnabledSbCustomFileds)
                    {
                        strSbInsert = strSbInsert + ",custom_field1=" + gFun.SngQuote(this.txtCustomField1.Text) + ",custom_field2=" + gFun.SngQuote(this.txtCustomField2.Text) + ",custom_field3=" + gFun.SngQuote(this.txtCustomField3.Text) + ",custom_field4=" + gFun.SngQuote(this.txtCustomField4.Text) + ",custom_field5=" + gFun.SngQuote(this.txtCustomField5.Text) + "";
                    }
                    // The owner_id condition limits the update to the current owner's row.
                    strSbInsert = strSbInsert + " where sbid = " + this.mstrSbid + " and owner_id=" + gVar.gstrOwnerID;
                }
                #endregion //保存
                // An update that matches no row yields 0, which is returned as 0 rather than -1;
                // only a negative count is treated as failure.
                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSbInsert, tran);
                if (intResult < 0)
                {
                    return -1;
                }
            }
            catch (Exception err)
            {
                // Any exception, including parse errors from the boxes above, is shown and becomes
                // -1; the transaction is left to the caller.
                intResult = -1;
                MessageBox.Show(err.Message);
            }
            return intResult;
        }

        /// <summary>
        /// Writes the voucher's receivable in money_io. Insert or update follows mintOpType in the
        /// same way as SaveBill. The update finds its row by voucher_id, voucher_type_id and
        /// owner_id, so strSbid must be the ID of the saved sb row. Returns the affected row count
        /// or -1.
        /// </summary>
        private async Task<int> SaveMoneyIO(MySqlTransaction tran, int intVoucherType, string strCustomerID, string strSbid, string strVoucherDate, decimal decTotalAmountAfterDesc,
            string strPaymentModeID, string strPayeeID, string strPaymentDate, int intCurrencyID, string strExRate)
        {
            int intResult = -1;
            string strMoneyIOInsert, strAmount, strDueAdded;
            // Nothing is recorded as paid here and the full total is added as due: a total of 500
            // gives amount 500, due_added 500 and paid 0.
            string strPaid = "0";
            try
            {
                decimal decAmount;
                decimal decDueAdded;
                decAmount = decTotalAmountAfterDesc;
                decDueAdded = decAmount;
                strAmount = gFun.StandardSQLNumber(decAmount.ToString());
                strDueAdded = gFun.StandardSQLNumber(decDueAdded.ToString());
                #region 保存应收应付
                if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD || mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER)
                {
                    strMoneyIOInsert = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id," +
                        "voucher_date,amount,paid,settlement_account_id,due_added,created_by,currency_id,ex_rate) " +
                        " values(" + gVar.gstrOwnerID + "," + strCustomerID + "," + intVoucherType.ToString() + "," +
                        strSbid + "," + gFun.SngQuote(strVoucherDate) + "," + strAmount + "," + strPaid + "," + strPaymentModeID 
                        + "," + strDueAdded + "," + gVar.gUser.UserID.ToString() + "," + intCurrencyID.ToString() + "," + strExRate + ")";
                }
                else
                {
                    // The update rewrites amount and due_added together, so an edited total
                    // overwrites the previous values instead of being added to them.
                    strMoneyIOInsert = "update money_io set " +
                        " customer_supplier_id=" + strCustomerID +
                        ",voucher_date=" + gFun.SngQuote(strVoucherDate) +
                        ",amount=" + strAmount +
                        ",paid=" + strPaid +
                        ",settlement_account_id=" + strPaymentModeID +
                        ",due_added=" + strDueAdded +
                        ",modified_by=" + gVar.gUser.UserID.ToString() +
                        ",modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(DateTime.Now, false)) +
                        ",currency_id=" + intCurrencyID.ToString() +
                        ",ex_rate=" + strExRate +
                        " where voucher_id=" + strSbid + " and voucher_type_id=" + intVoucherType.ToString() + " and owner_id=" + gVar.gstrOwnerID;
                }
                #endregion 保存应收应付
                // Affected row count, which is 0 when the update matches no row.
                intResult = await MySqlUtil.ExecuteNonQueryAsync(strMoneyIOInsert, tran);
            }
            catch (Exception err)
            {
                intResult = -1;
                MessageBox.Show(err.Message);
            }
            return intResult;
        }
        
        /// <summary>
        /// Writes the voucher's goods lines to stock_io within the transaction. It first resolves
        /// the sbid and, in edit mode, deletes the lines the user removed. It then walks
        /// mcolGoodsChose, inserting new lines through multi-row INSERTs and updating existing ones
        /// by row_id, and flushes each kind every 500 rows. Quantities are stored negative for an
        /// invoice and positive for a return. Returns the count from the last statement run, or -1
        /// on failure or when no statement runs at all.
        /// </summary>
        private async Task<int> SaveInvoiceDetail(MySqlTransaction tran, string strCustomerID, string strVoucherNo, 
            string strVoucherDate, int intCurrencyID, string strExRate)
        {
            int intResult = -1;
            string strSqlDiretDeleted;
            string strSOID = "-1";//bill_of_sales表中主键
            string strRowIDOfSODetail = "-1";//销售单明细中明细ID
            string strSbid = null;
            string strQty, strQtyAfterConv;
            string strTaxRate = "0", strTax = "0", strTaxedPrice, strTaxedDiscPrice, strTaxedAmount;
            string strBatchNo = "";
            string strBatchId = "-1";
            bool blnAddNew = false;
            int intCountInsert = 0, intCountUpdate = 0;
            string strSqlInsert = "", strSqlUpdate = "";
            string strHeadInsert;
            try
            {
                int intVoucherType;
                if (mblnIsReturn)
                {
                    intVoucherType = (int)gVar.VoucherType.Return;
                }
                else
                {
                    intVoucherType = (int)gVar.VoucherType.Invoice;
                }
                if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD || mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER)
                {
                    // The new sb row is found by owner, customer and voucher_no. This query runs
                    // on the same transaction in which SaveBill inserted the row, so it sees that
                    // row before it is committed.
                    strSbid = await MySqlUtil.GetSingleValueAsync("select sbid from sb where owner_id= " + gVar.gstrOwnerID
                        + " and customer_id=" + strCustomerID + " and voucher_no=" + gFun.SngQuote(strVoucherNo), tran);
                    // An empty result means the header row was not found; a message is shown and
                    // the initial -1 is returned.
                    if (strSbid.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30225"));
                        return intResult;
                    }
                }
                else if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                {
                    strSbid = this.mstrSbid;
                    //delete from database
                    strSqlDiretDeleted = "";
                    // Removed lines that have a DetailID already exist in stock_io and are
                    // collected into a comma list, so IDs 15 and 22 give 15,22. Lines without a
                    // DetailID were never saved and need no delete.
                    for (int intI = 0; intI < this.mcolGoodsRemove.Count; intI++)
                    {
                        if (mcolGoodsRemove[intI].DetailID != null)
                        {
                            if (strSqlDiretDeleted.Length > 0)
                            {
                                strSqlDiretDeleted = strSqlDiretDeleted + ",";
                            }
                            strSqlDiretDeleted = strSqlDiretDeleted + mcolGoodsRemove[intI].DetailID;
                        }
                    }
                    if (strSqlDiretDeleted.Length > 0)
                    {
                        // All removed rows are deleted in one statement, limited to the current
                        // owner.
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(
                            "delete from stock_io where row_id in (" + strSqlDiretDeleted + ") and owner_id=" + gVar.gstrOwnerID, tran);
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }
                }
                // The column order of this shared header must match the value tuple built for each
                // inserted line further down.
                strHeadInsert = "insert into stock_io(owner_id,voucher_type_id,voucher_id,voucher_date,warehouse_id,goods_id,unit_id,qty,qty_small_unit,is_small_unit,unit_price,discount_rate,price_after_discount,amount,remark,batch_id,tax_rate,tax,taxed_price,taxed_disc_price,taxed_amount,currency_id,ex_rate,soid,row_id_of_so_detail,is_updated_soid,sort_id) values ";
                for (int intI = 0; intI < this.mcolGoodsChose.Count; intI++)
                {
                    // Rows without a GoodsID are skipped entirely.
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        // In the add modes every line is new. In edit mode only lines flagged
                        // IsNewAdded are inserted, and the rest update their existing row_id.
                        if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD || mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER)
                        {
                            blnAddNew = true;
                        }
                        else if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                        {
                            if (mcolGoodsChose[intI].IsNewAdded)
                            {
                                blnAddNew = true;
                            }
                            else
                            {
                                blnAddNew = false;
                            }
                        }
                        // A line without a batch number stores batch_id -1. Otherwise the batch is
                        // looked up or created through sysFun with the line's expiration dates,
                        // and a null ID aborts with -1.
                        if (mcolGoodsChose[intI].BatchNo == null || mcolGoodsChose[intI].BatchNo.Length <= 0)
                        {
                            strBatchNo = "";
                            strBatchId = "-1";
                        }
                        else
                        {
                            strBatchNo = mcolGoodsChose[intI].BatchNo;
                            strBatchId = await sysFun.GetOrCreateBatchId(tran, mcolGoodsChose[intI].GoodsID, strBatchNo, true,gFun.FormatDate(mcolGoodsChose[intI].ExpirationDate),
                                mcolGoodsChose[intI].DisplayedExpirationDate);
                            if (strBatchId == null)
                            {
                                return -1;
                            }
                        }
                        // Lines copied from a sales order keep its soid and detail row ID; all
                        // other lines store -1 for both.
                        if (mcolGoodsChose[intI].SOID != null && mcolGoodsChose[intI].SOID.Length > 0)
                        {
                            strSOID = mcolGoodsChose[intI].SOID;
                            strRowIDOfSODetail = mcolGoodsChose[intI].RowIDOfSODetail;
                        }
                        else
                        {
                            strSOID = "-1";
                            strRowIDOfSODetail = "-1";
                        }

                        string strUnitPrice, strDiscPrice, strAmount;
                        // With taxed prices, the row already holds the tax rate, the tax and the
                        // taxed figures. They are only checked as decimals and then copied.
                        if (gVar.SysPara.EnabledSalesTaxedPrice)
                        {
                            if (!gFun.IsDecimal(mcolGoodsChose[intI].TaxedPrice) | !gFun.IsDecimal(mcolGoodsChose[intI].TaxedDiscPrice) | !gFun.IsDecimal(mcolGoodsChose[intI].TaxedAmount))
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11629") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                                return -1;
                            }
                            strTaxRate = mcolGoodsChose[intI].TaxRate;
                            strTax = mcolGoodsChose[intI].Tax;
                            strTaxedPrice = mcolGoodsChose[intI].TaxedPrice;
                            strTaxedDiscPrice = mcolGoodsChose[intI].TaxedDiscPrice;
                            strTaxedAmount = mcolGoodsChose[intI].TaxedAmount;
                        }
                        else
                        {
                            // The untaxed prices are validated first; a bad value reports the row
                            // number and returns -1.
                            if (!gFun.IsDecimal(mcolGoodsChose[intI].UnitPrice) | !gFun.IsDecimal(mcolGoodsChose[intI].DiscPrice) | !gFun.IsDecimal(mcolGoodsChose[intI].Amount))
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11629") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                                return -1;
                            }
                            // Under sales tax, the taxed figures are derived from the header rate
                            // rather than a per-row rate. At rate 13, a unit price of 10 and an
                            // amount of 50 give a taxed price of 11.30, a taxed amount of 56.50
                            // and tax of 6.50. Prices are rounded to PriceDP and amounts to
                            // AmountDP.
                            if (gVar.SysPara.EnabledSalesTax)
                            {
                                strTaxRate = this.txtTaxRate.Text.Trim();
                                if (strTaxRate.Length <= 0)
                                {
                                    strTaxRate = "0";
                                }
                                decimal decTaxRate = decimal.Parse(strTaxRate) / 100;
                                strUnitPrice = gFun.MyRound((decimal.Parse(mcolGoodsChose[intI].UnitPrice) * (decimal.One + decTaxRate)), gVar.SysPara.PriceDP).ToString();
                                strDiscPrice = gFun.MyRound((decimal.Parse(mcolGoodsChose[intI].DiscPrice) * (decimal.One + decTaxRate)), gVar.SysPara.PriceDP).ToString();
                                strAmount = gFun.MyRound((decimal.Parse(mcolGoodsChose[intI].Amount) * (decimal.One + decTaxRate)), gVar.SysPara.AmountDP).ToString();
                                strTax = gFun.MyRound((decimal.Parse(mcolGoodsChose[intI].Amount) * decTaxRate), gVar.SysPara.AmountDP).ToString();
                            }
                            else
                            {
                                // Without tax, the taxed columns repeat the untaxed values and tax
                                // is 0.
                                strTaxRate = "0";
                                strTax = "0";
                                strUnitPrice = mcolGoodsChose[intI].UnitPrice;
                                strDiscPrice = mcolGoodsChose[intI].DiscPrice;
                                strAmount = mcolGoodsChose[intI].Amount;
                            }
                            strTaxedPrice = strUnitPrice;
                            strTaxedDiscPrice = strDiscPrice;
                            strTaxedAmount = strAmount;
                        }
                        
                        strTaxRate = gFun.StandardSQLNumber(strTaxRate);
                        strTax = gFun.StandardSQLNumber(strTax);
                        strTaxedPrice = gFun.StandardSQLNumber(strTaxedPrice);
                        strTaxedDiscPrice = gFun.StandardSQLNumber(strTaxedDiscPrice);
                        strTaxedAmount = gFun.StandardSQLNumber(strTaxedAmount);

                        string strDiscountRate = gFun.StandardSQLNumber(mcolGoodsChose[intI].DiscountRate);
                        // The quantity must be present and decimal; each failure names the row and
                        // returns -1.
                        if (mcolGoodsChose[intI].QTY == null || mcolGoodsChose[intI].QTY.Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30345") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                            return -1;
                        }
                        if (!gFun.IsDecimal(mcolGoodsChose[intI].QTY))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                            return -1;
                        }
                        decimal decQty = decimal.Parse(mcolGoodsChose[intI].QTY);
                        // An invoice line negates the typed quantity, so 3 becomes -3. A return
                        // takes the absolute value, so both -3 and 3 become 3.
                        if (mblnIsReturn)
                        {
                            decQty = Math.Abs(decQty);
                        }
                        else
                        {
                            decQty = -decQty;
                        }
                        decimal decQtyAfterConv;
                        string strUsingSmallUnit, strUnitPrice1, strDiscPrice1, strAmount1;
                        // qty_small_unit holds the quantity in the small unit. A line already in
                        // the small unit is copied; any other line is multiplied by
                        // UnitConversionRate, so 2 boxes at rate 12 on an invoice give qty -2 and
                        // qty_small_unit -24.
                        if (mcolGoodsChose[intI].UsingSmallUnit)
                        {
                            strUsingSmallUnit = "1";
                            decQtyAfterConv = decQty;
                        }
                        else
                        {
                            strUsingSmallUnit = "0";
                            decQtyAfterConv = decQty * mcolGoodsChose[intI].UnitConversionRate;
                        }
                        strQty = gFun.StandardSQLNumber(decQty.ToString());
                        strQtyAfterConv = gFun.StandardSQLNumber(decQtyAfterConv.ToString());
                        // unit_price, price_after_discount and amount always store the row's
                        // untaxed values, while the taxed_* columns hold the figures chosen above.
                        strUnitPrice1 = gFun.StandardSQLNumber(mcolGoodsChose[intI].UnitPrice);
                        strDiscPrice1 = gFun.StandardSQLNumber(mcolGoodsChose[intI].DiscPrice);
                        strAmount1 = gFun.StandardSQLNumber(mcolGoodsChose[intI].Amount);

                        if (blnAddNew)
                        {
                            intCountInsert++;
                            // The first tuple starts a new statement from strHeadInsert, and each
                            // later tuple is appended after a comma.
                            if (strSqlInsert.Length <= 0)
                            {
                                strSqlInsert = strHeadInsert;
                            }
                            else
                            {
                                strSqlInsert = strSqlInsert + ",";
                            }
                            // is_updated_soid is always written as 1, and sort_id takes the grid
                            // row number.
                            strSqlInsert = strSqlInsert + "(" + gVar.gstrOwnerID + "," + intVoucherType.ToString() + "," + strSbid + "," + gFun.SngQuote(strVoucherDate) +
                                "," + mcolGoodsChose[intI].WarehouseID +
                                "," + mcolGoodsChose[intI].GoodsID + "," + mcolGoodsChose[intI].UnitID + "," + strQty +
                                "," + strQtyAfterConv + "," + strUsingSmallUnit + "," + strUnitPrice1 +
                                "," + strDiscountRate + "," + strDiscPrice1 +
                                "," + strAmount1 + "," + gFun.SngQuote(mcolGoodsChose[intI].Remark) + "," +
                                strBatchId + "," + strTaxRate + "," + strTax + "," + strTaxedPrice + "," +
                                strTaxedDiscPrice + "," + strTaxedAmount + "," +
                                moCSCurreny.CurrencyID.ToString() + "," + strExRate +
                                "," + strSOID + "," + strRowIDOfSODetail + ",1," + 
                                mcolGoodsChose[intI].RowNo + ")";
                            // After 500 tuples the statement is run and must report exactly one
                            // affected row per tuple, otherwise -1 is returned. The counter and
                            // the text are then reset for the next chunk.
                            if (intCountInsert >= 500)
                            {
                                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran);
                                if (intResult != intCountInsert)
                                {
                                    return -1;
                                }
                                intCountInsert = 0;
                                strSqlInsert = "";
                            }
                        }
                        else
                        {
                            intCountUpdate++;
                            if (strSqlUpdate.Length > 0)
                            {
                                strSqlUpdate = strSqlUpdate + ";";
                            }
                            // The updates are separate statements joined by semicolons and sent
                            // together; each one targets the line's DetailID as row_id.
                            strSqlUpdate = strSqlUpdate + "update stock_io set voucher_date=" + gFun.SngQuote(strVoucherDate) +
                                ",warehouse_id =" + mcolGoodsChose[intI].WarehouseID +
                                ",goods_id=" + mcolGoodsChose[intI].GoodsID + ",unit_id=" + mcolGoodsChose[intI].UnitID +
                                ",qty=" + strQty + ",qty_small_unit=" + strQtyAfterConv + ",is_small_unit=" + strUsingSmallUnit +
                                ",unit_price=" + strUnitPrice1 + ",discount_rate=" + strDiscountRate +
                                ",price_after_discount=" + strDiscPrice1 + ",amount=" + strAmount1 +
                                ",remark=" + gFun.SngQuote(mcolGoodsChose[intI].Remark) +
                                ",batch_id=" + strBatchId + ",tax_rate=" + strTaxRate + ",tax=" + strTax +
                                ",taxed_price=" + strTaxedPrice + ",taxed_disc_price=" + strTaxedDiscPrice + ",taxed_amount=" + strTaxedAmount + ",currency_id=" + moCSCurreny.CurrencyID.ToString() + ",ex_rate=" + strExRate + ",soid=" + strSOID + 
                                ",is_updated_soid=1,sort_id=" + mcolGoodsChose[intI].RowNo + 
                            " where row_id =" + mcolGoodsChose[intI].DetailID;
                            // Update chunks are also flushed at 500 statements, but only a
                            // negative result counts as failure.
                            if (intCountUpdate >= 500)
                            {
                                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran);
                                if (intResult < 0)
                                {
                                    return -1;
                                }
                                intCountUpdate = 0;
                                strSqlUpdate = "";
                            }
                        }
                    }
                }
                // Leftover tuples and statements below 500 are flushed here. These final runs fail
                // only on a negative result, without the per-row count check used for full chunks.
                if (strSqlInsert.Length > 0)
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }
                if (strSqlUpdate.Length > 0)
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }
            }
            catch (Exception err)
            {
                intResult = -1;
                MessageBox.Show(err.Message);
            }
            return intResult;
        }

        /// <summary>
        /// When picking is enabled, stores strRouteID as the route of the customer's chosen address
        /// unless that address already has it. Returns 1 when nothing needs writing or the feature
        /// is off, the update's affected count when it runs, or -1 on failure.
        /// </summary>
        private async Task<int> UpdateRoute(MySqlTransaction tran,string strCustomerID, string strAddrID, string strRouteID)
        {
            int intResult = 1;
            try
            {
                if (gVar.SysPara.EnabledPicking)
                {
                    // All three IDs must be non-empty and the route must be non-negative. The &&
                    // stops before int.Parse when strRouteID is empty, and non-numeric route text
                    // throws, which the catch turns into -1.
                    if (strCustomerID.Length > 0 && strAddrID.Length > 0 && strRouteID.Length > 0 && int.Parse(strRouteID) >= 0)
                    {
                        string strSql;
                        // The existence check skips the update when the address already carries
                        // this route, leaving the result at 1.
                        if (!await MySqlUtil.ExistsAsync("select route_id from customer_supplier_addr where owner_id=" + gVar.gstrOwnerID +
                            " and customer_supplier_id=" + strCustomerID +
                            " and address_id=" + strAddrID + " and route_id=" + strRouteID, tran))
                        {
                            strSql = "update customer_supplier_addr set route_id=" +
                                strRouteID +
                                " where owner_id=" + gVar.gstrOwnerID +
                                " and customer_supplier_id=" + strCustomerID +
                                " and address_id=" + strAddrID;
                            intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                            if (intResult < 0)
                            {
                                return intResult;
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                intResult = -1;
                MessageBox.Show(err.Message);
            }
            return intResult;
        }
        #endregion //插入更新
    }
}
