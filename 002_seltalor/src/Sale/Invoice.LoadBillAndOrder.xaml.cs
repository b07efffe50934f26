/*
 * Fills the Invoice control's header fields from the database, either from a saved sb row with its
 * so and receipt data (LoadSB) or from an so row when a new sb is started from it (LoadSBBySO).
 * Both loaders read one row through a parameterized query, set text boxes and combo boxes while
 * the reader is open, and only after it closes select the customer, address, contact, payment
 * terms and tel/fax, which need their own queries. They share state with the rest of the partial
 * class through fields such as mstrSoid, mdecOrderDeposit and mintIsTaxInclusive. Later checks
 * such as ProhibitNonOrderItems and IsValidSOID rely on mstrSoid being set by LoadSB. Every method
 * catches its own exceptions and shows the message in a message box instead of rethrowing.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.Sale
{
    /// <summary>
    /// Invoice.xaml 的交互逻辑
    /// </summary>
    //1111### 1 read (In Method: LoadSB)  sb , receipt (payment_mode_id)
    //1118### 1 read find (In Method:LoadSB)  sb , so , receipt (deposit, payment_mode_id) 
    public partial class Invoice : UserControl
    {
        //2018-11-17 replace using  strSbid  instead of strSbno to avoid duplicated SB No coming from different owner, whch should never happen in production
        //but may happen in test/demonstration db because of duplicated imported sb numbers 
        private async System.Threading.Tasks.Task LoadSB(string strSbid)
        {
            // These IDs are collected while the reader is open and applied after it closes. If no
            // row matches, they stay null and the combos below are given null selections.
            string strCustomerID = null, strRouteID = null, strAddrID = null, strContactID = null, strSoNo = null, strPaymentTermsID = null;
            string sql;
            try
            {
                // Reset before the query so that totals, deposit and order link from a previously
                // loaded document do not carry over when this row has no so or receipt.
                mdecTotalAmountReceived = 0;
                mdecOrderDeposit = 0;
                mstrSoid = null;

                // The query returns one sb row widened with the linked so's deposit and voucher
                // number and the receipt created with this sb. The receipt columns are aliased
                // (payment_when_bill, payment_mode_id_new, payment_date) so they do not clash with
                // same-named sb columns picked up by sb.*.
                sql = "select sb.*,so.deposit,sb.ex_rate as ex_rate_new ,receipt.total_amount as payment_when_bill " +
                    " ,receipt.payment_mode_id as payment_mode_id_new " + //1111
                    " ,receipt.payee_id " + //1111 
                    " ,receipt.voucher_date as payment_date " +
                    " ,so.voucher_no as so_no";
                // The currency columns and date_new are only in the result when multi-currency
                // sales are on. Code that reads them from the reader depends on this flag.
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    sql += ",currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new ";
                }
                sql += " from sb "; //1111
                sql += " left join so on so.soid=sb.soid ";   //1118########## find deposit


                //1118
                sql += " left join receipt on receipt.from_doc_id=sb.sbid ";
                if (mblnIsReturn)
                {
                    // from_doc_type is 4 for a return and 3 otherwise. Only receipts of the
                    // matching type are joined.
                    sql = sql + " and receipt.from_doc_type=" + 4.ToString(); //1111
                }
                else
                {
                    sql = sql + " and receipt.from_doc_type=" + 3.ToString(); //1111
                }
                //1118########## end


                if (gVar.SysPara.EnableMCurrencySales)
                {
                    sql += " left join currency on currency.row_id=sb.currency_id ";
                }

                // The row is looked up by sbid, not voucher number, because voucher numbers can
                // repeat across owners.
                sql = sql + " where sb.sbid=@sbid"; //1111 use  sbid

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (var cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@sbid", strSbid);
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        if (await dr.ReadAsync())
                        {

                            // is_tax_inclusive is kept in the field and pushed to
                            // cboIsTaxInclusive only after the customer is selected below.
                            mintIsTaxInclusive = int.Parse(dr["is_tax_inclusive"].ToString());
                            txtVoucherNo.Text = dr["voucher_no"].ToString();
                            txtInvoiceNo.Text = dr["invoice_no"].ToString();

                            strCustomerID = dr["customer_id"].ToString();

                            // Only the value 1 marks a bill built from several orders. Any other
                            // number counts as a single order.
                            if (int.Parse(dr["is_from_multiple_so"].ToString()) == 1)
                            {
                                mblnIsMultipleSO = true;
                            }
                            else
                            {
                                mblnIsMultipleSO = false;
                            }

                            strAddrID = dr["customer_address_id"].ToString();
                            strContactID = dr["customer_contact_id"].ToString();
                            cboSales.SelectedValue = dr["sales_id"].ToString();

                            var vardate = Convert.ToDateTime(dr["voucher_date"]);

                            dateVoucher.SelectedDate = vardate;
                            gFun.ShowTime(cboHour, cboMinute, cboSecond, vardate);
                            mstrOldDateTime = gFun.FormatDateTime(vardate, false, false);




                            txtDesc.Text = dr["description"].ToString();
                            // so_no comes from the LEFT JOIN. When no so row matches, ToString on
                            // DBNull yields an empty string, not null, so the Length check below
                            // is what hides the panel.
                            strSoNo = dr["so_no"].ToString(); //1118


                            //1. read only true 2.soid is not null (so this is getting meaningless, so replace with mblnIsMultipleSO==false)
                            if (strSoNo != null && strSoNo.Length > 0 && !mblnIsMultipleSO)
                            {
                                spOrderVoucherNo.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                spOrderVoucherNo.Visibility = Visibility.Collapsed;
                            }

                            // mstrSoid is set only for a non-NULL soid. If IsValidSOID then
                            // rejects it (for example "0"), it is cleared again, so the deposit
                            // stays 0 and the order voucher box is left unchanged. A non-numeric
                            // soid makes IsValidSOID throw, which lands in the outer catch.
                            if (!(dr["soid"] is DBNull))
                            {
                                mstrSoid = dr["soid"].ToString();
                                if (IsValidSOID())
                                {
                                    mdecOrderDeposit = decimal.Parse(dr["deposit"].ToString());
                                    txtOrderVoucherNo.Text = dr["so_no"].ToString(); //1118
                                }
                                else
                                {
                                    mstrSoid = null;
                                }

                            }

                            if (gVar.SysPara.EnabledCustomerPONo && !(dr["customer_po_no"] is DBNull))
                            {
                                txtCustomerPONo.Text = dr["customer_po_no"].ToString();
                            }

                            if (gVar.SysPara.EnabledSalesPaymentTerms)
                            {
                                // The column name payment_tearms_id is used as stored. When
                                // payment terms are disabled, strPaymentTermsID stays null and the
                                // combo selection is cleared later.
                                strPaymentTermsID = dr["payment_tearms_id"].ToString();
                            }
                            cboDeliveryWay.SelectedValue = dr["delivery_way_id"].ToString();
                            if (gVar.SysPara.EnabledDeliveryStatus)
                            {
                                cboDeliveryStatus.SelectedValue = dr["delivery_status_id"].ToString();
                            }


                            // Each amount is parsed from the row's string form and formatted with
                            // the configured quantity or amount decimals. A NULL in any of these
                            // columns makes decimal.Parse throw and aborts the rest of the load.
                            txtTotalQty.Text = gFun.Thousands(decimal.Parse(dr["total_qty"].ToString()), gVar.SysPara.QtyDP);
                            txtSubtotal.Text = gFun.Thousands(decimal.Parse(dr["subtotal"].ToString()), gVar.SysPara.AmountDP);
                            txtTaxRate.Text = gFun.MyRound(decimal.Parse(dr["tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString();
                            txtTotalTax.Text = gFun.Thousands(decimal.Parse(dr["tax"].ToString()), gVar.SysPara.AmountDP);
                            txtTaxedSubtotal.Text = gFun.Thousands(decimal.Parse(dr["taxed_subtotal"].ToString()), gVar.SysPara.AmountDP);
                            txtShipping.Text = gFun.Thousands(decimal.Parse(dr["shipping"].ToString()), gVar.SysPara.AmountDP);
                            txtOtherFees.Text = gFun.Thousands(decimal.Parse(dr["other_fees"].ToString()), gVar.SysPara.AmountDP);
                            txtTotalAmount.Text = gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), gVar.SysPara.AmountDP);
                            txtAdjustment.Text = gFun.Thousands(decimal.Parse(dr["adjustment"].ToString()), gVar.SysPara.AmountDP);
                            txtTotalAmountAfterDiscount.Text = gFun.Thousands(decimal.Parse(dr["total_amount_after_discount"].ToString()), gVar.SysPara.AmountDP);
                            txtDepositDeduction.Text = gFun.Thousands(decimal.Parse(dr["deposit_deduction"].ToString()), gVar.SysPara.AmountDP);
                            txtPaymentReceived.Text = gFun.Thousands(decimal.Parse(dr["actual_paid"].ToString()), gVar.SysPara.AmountDP);
                            txtSmallChange.Text = gFun.Thousands(decimal.Parse(dr["small_change"].ToString()), gVar.SysPara.AmountDP);


                            //1019
                            String strPaymentWhenBill;

                            // A NULL here means the LEFT JOIN found no receipt of this type, so
                            // the payment made with the bill is taken as 0.
                            if (!(dr["payment_when_bill"] is DBNull))
                            {
                                strPaymentWhenBill = dr["payment_when_bill"].ToString();
                            }
                            else
                            {
                                strPaymentWhenBill = "0";
                            }

                            mdecPaymentWhenBill = decimal.Parse(strPaymentWhenBill);
                            txtThisPayment.Text = gFun.Thousands(mdecPaymentWhenBill, gVar.SysPara.AmountDP);


                            // If there is no receipt, the payment mode combo keeps whatever it
                            // already showed.
                            if (!(dr["payment_mode_id_new"] is DBNull))
                            {
                                cboPaymentMode.SelectedValue = dr["payment_mode_id_new"].ToString();
                            }



                            // amount_received is the sb's total collected so far and is kept
                            // separately from the single receipt shown as this payment.
                            mdecTotalAmountReceived = decimal.Parse(dr["amount_received"].ToString());
                            txtTotalPaid.Text = gFun.Thousands(mdecTotalAmountReceived, gVar.SysPara.AmountDP);

                            if (gVar.SysPara.EnabledPicking)
                            {
                                if (!(dr["delivery_date"] is DBNull))
                                {
                                    dateDelivery.SelectedDate = Convert.ToDateTime(dr["delivery_date"]);
                                }

                                // The route is only read when picking is enabled. Otherwise
                                // strRouteID stays null and cboRoute is not touched.
                                strRouteID = dr["route_id"].ToString();
                            }
                            CurrencyClass.SetCurrencyOfDocByDr(INDEX_UNIT_PRICE, dr, moCSCurreny);


                            if (gVar.SysPara.EnabledSbCustomFileds)
                            {

                                txtCustomField1.Text = dr["custom_field1"].ToString();
                                txtCustomField2.Text = dr["custom_field2"].ToString();
                                txtCustomField3.Text = dr["custom_field3"].ToString();
                                txtCustomField4.Text = dr["custom_field4"].ToString();
                                txtCustomField5.Text = dr["custom_field5"].ToString();
                            }



                        }
                }


                // Selecting the customer comes after the reader is closed. If the ID is not in the
                // combo's current list, SelectedValue stays null and the next call reloads the
                // list.
                cboCustomer.SelectedValue = strCustomerID;


                CheckIfNeedReloadCustomers(strCustomerID);
                cboIsTaxInclusive.SelectedValue = mintIsTaxInclusive;

                // The address and contact lists depend on the customer, so they are loaded for
                // strCustomerID before their saved IDs are selected.
                await CSClass.cboLoadCustomerAddr(cboCustomerAddr, strCustomerID, strAddrID);
                cboCustomerAddr.SelectedValue = strAddrID;

                await CSClass.cboLoadCustomerContact(cboCustomerContact, strCustomerID, false);
                cboCustomerContact.SelectedValue = strContactID;

                cboPaymentTerms.SelectedValue = strPaymentTermsID;

                await sysFun.ShowTelFax(txtCustomerTel, txtCustomerFax, strCustomerID, strContactID);

                if (gVar.SysPara.EnabledPicking)
                {
                    cboRoute.SelectedValue = strRouteID;
                }

            }
            catch (Exception ex)
            {
                // Any parse, database or UI error stops the load at that point. Fields set before
                // the error keep their new values.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads the customer list only when the previous assignment left cboCustomer with no
        /// selection, which happens when the ID is not among the loaded customers or is null. After
        /// the reload it selects the ID again. Because the method is async void, callers continue
        /// as soon as it first awaits, and it catches its own exceptions.
        /// </summary>
        private async void CheckIfNeedReloadCustomers(string strCustomerID)
        {
            try
            {
                if (cboCustomer.SelectedValue == null)
                {
                    sysFun.SetFlagOfCustomer(true);
                    await LoadCustomers(false, true);
                    cboCustomer.SelectedValue = strCustomerID;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills a new sb's header from an so row, the path used when a bill is created from an
        /// order. Unlike LoadSB, it does not set mstrSoid, and shipping and other fees are held
        /// back until the amounts already billed on this order are subtracted.
        /// </summary>
        private async System.Threading.Tasks.Task LoadSBBySO(string soid)
        {
            string strCustomerID = null, strAddrID = null, strContactID = null, strPaymentTermsID = null;
            decimal decShipping = 0;
            decimal decOtherFees = 0;

            string sql;
            try
            {
                // ex_rate is aliased as ex_rate_new, the same alias LoadSB uses, so the currency
                // handling can read the rate under one name for either source table.
                sql = "select so.* ,so.ex_rate as ex_rate_new";
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    sql += ",currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new ";
                }
                sql += " from so ";
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    sql += " left join currency on currency.row_id=so.currency_id ";
                }
                sql = sql + " where soid=@soid";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (var cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@soid", soid);
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        if (await dr.ReadAsync())
                        {
                            mintIsTaxInclusive = int.Parse(dr["is_tax_inclusive"].ToString());
                            txtOrderVoucherNo.Text = dr["voucher_no"].ToString();

                            strCustomerID = dr["customer_id"].ToString();

                            strAddrID = dr["customer_address_id"].ToString();
                            strContactID = dr["customer_contact_id"].ToString(); //1117
                            strPaymentTermsID = dr["payment_tearms_id"].ToString();

                            txtCustomerPONo.Text = dr["customer_po_no"].ToString();

                            cboSales.SelectedValue = dr["sales_id"].ToString();
                            cboDeliveryWay.SelectedValue = dr["delivery_way_id"].ToString();
                            txtDesc.Text = dr["description"].ToString();

                            //2018-10-23 show availabe undelivered qty instead of just showing total order qty
                            txtTotalQty.Text = gFun.Thousands(decimal.Parse(dr["total_order_qty"].ToString()) - decimal.Parse(dr["total_shiped_qty"].ToString()), gVar.SysPara.QtyDP);



                            txtSubtotal.Text = gFun.Thousands(decimal.Parse(dr["subtotal"].ToString()), gVar.SysPara.AmountDP);
                            txtTaxRate.Text = gFun.MyRound(decimal.Parse(dr["tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString();
                            txtTotalTax.Text = gFun.Thousands(decimal.Parse(dr["tax"].ToString()), gVar.SysPara.AmountDP);
                            txtTaxedSubtotal.Text = gFun.Thousands(decimal.Parse(dr["taxed_subtotal"].ToString()), gVar.SysPara.AmountDP);

                            //2018-10-17
                            decShipping = gFun.MyRound(decimal.Parse(dr["shipping"].ToString()), gVar.SysPara.AmountDP);
                            decOtherFees = gFun.MyRound(decimal.Parse(dr["other_fees"].ToString()), gVar.SysPara.AmountDP);

                            txtTotalAmount.Text = gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), gVar.SysPara.AmountDP);
                            txtAdjustment.Text = gFun.Thousands(decimal.Parse(dr["adjustment"].ToString()), gVar.SysPara.AmountDP);
                            txtTotalAmountAfterDiscount.Text = gFun.Thousands(decimal.Parse(dr["total_amount_after_discount"].ToString()), gVar.SysPara.AmountDP);
                            // The whole order deposit is offered as the deduction on this bill.
                            mdecOrderDeposit = decimal.Parse(dr["deposit"].ToString());
                            txtDepositDeduction.Text = gFun.Thousands(decimal.Parse(dr["deposit"].ToString()), gVar.SysPara.AmountDP);

                            // Custom values are copied only when custom fields are on for both so
                            // and sb. The five numbered so fields are mapped to sb text boxes by
                            // field name, not by position.
                            if (gVar.SysPara.EnabledSoCustomFileds && gVar.SysPara.EnabledSbCustomFileds)
                            {
                                for (int i = 1; i <= 5; i++)
                                {
                                    bool blnEnabledCustomField = false;

                                    String strCustomFieldName = null, strCustomFieldValue = null;
                                    switch (i)
                                    {
                                        case 1:
                                            blnEnabledCustomField = gVar.SysPara.EnabledSoCustomFiled1;
                                            strCustomFieldName = gVar.SysPara.SoCustomFiledName1;
                                            strCustomFieldValue = dr["custom_field1"].ToString();
                                            break;
                                        case 2:
                                            blnEnabledCustomField = gVar.SysPara.EnabledSoCustomFiled2;
                                            strCustomFieldName = gVar.SysPara.SoCustomFiledName2;
                                            strCustomFieldValue = dr["custom_field2"].ToString();
                                            break;
                                        case 3:
                                            blnEnabledCustomField = gVar.SysPara.EnabledSoCustomFiled3;
                                            strCustomFieldName = gVar.SysPara.SoCustomFiledName3;
                                            strCustomFieldValue = dr["custom_field3"].ToString();
                                            break;
                                        case 4:
                                            blnEnabledCustomField = gVar.SysPara.EnabledSoCustomFiled4;
                                            strCustomFieldName = gVar.SysPara.SoCustomFiledName4;
                                            strCustomFieldValue = dr["custom_field4"].ToString();
                                            break;
                                        case 5:
                                            blnEnabledCustomField = gVar.SysPara.EnabledSoCustomFiled5;
                                            strCustomFieldName = gVar.SysPara.SoCustomFiledName5;
                                            strCustomFieldValue = dr["custom_field5"].ToString();
                                            break;

                                    }

                                    if (blnEnabledCustomField)
                                    {
                                        // The sb text box is found by matching the so field's
                                        // configured name. A null result means no sb field has
                                        // that name, and the value is dropped.
                                        TextBox tb = sysFun.FoundMatchTextBoxCustomFiled(strCustomFieldName, INDEX_UNIT_PRICE, txtCustomField1, txtCustomField2, txtCustomField3, txtCustomField4, txtCustomField5);
                                        if (tb != null)
                                        {
                                            tb.Text = strCustomFieldValue;
                                        }
                                    }



                                }

                            }

                            CurrencyClass.SetCurrencyOfDocByDr(INDEX_UNIT_PRICE, dr, moCSCurreny);



                        }
                }


                cboCustomer.SelectedValue = strCustomerID;


                CheckIfNeedReloadCustomers(strCustomerID);
                cboIsTaxInclusive.SelectedValue = mintIsTaxInclusive;

                // The address list is loaded only when the combo is empty, and the load is given
                // strAddrID. When it already has items, only the selection is changed, so an
                // existing list is assumed to belong to this customer.
                if (cboCustomerAddr.Items.Count <= 0)
                {
                    await CSClass.cboLoadCustomerAddr(cboCustomerAddr, strCustomerID, strAddrID);
                }
                else
                {
                    cboCustomerAddr.SelectedValue = strAddrID;
                }

                // As with the address, the contact list is loaded only when empty, but here the
                // selection is set in both cases.
                if (cboCustomerContact.Items.Count <= 0)
                {
                    await CSClass.cboLoadCustomerContact(cboCustomerContact, strCustomerID, false);
                }
                cboCustomerContact.SelectedValue = strContactID;

                await sysFun.ShowTelFax(txtCustomerTel, txtCustomerFax, strCustomerID, strContactID);

                cboPaymentTerms.SelectedValue = strPaymentTermsID;


                //###11102018 
                if (decShipping != 0 || decOtherFees != 0)
                {
                    (decShipping, decOtherFees) = await Multipleshipments(soid, decShipping, decOtherFees);
                }

                // Shown after the reduction, so the boxes hold the part of the order's fees not
                // yet charged on earlier sb rows.
                txtShipping.Text = gFun.Thousands(decShipping, gVar.SysPara.AmountDP);
                txtOtherFees.Text = gFun.Thousands(decOtherFees, gVar.SysPara.AmountDP);


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Returns how much of an order's shipping and other fees is still unbilled. It sums those
        /// columns over all sb rows of the current owner that link to soid and subtracts each sum
        /// from the order total, never going below zero. For example, shipping 50 with 30 already
        /// billed gives 20, and 60 already billed gives 0.
        /// </summary>
        private async System.Threading.Tasks.Task<(decimal remainingShipping, decimal remainingOtherFees)> Multipleshipments(string soid, decimal totalShipping, decimal totalOtherFees)
        {
            decimal decCountedShipping = 0;
            decimal decCountedOtherFees = 0;

            decimal remainingShipping = 0;
            decimal remainingOtherFees = 0;


            string sql;
            try
            {
                // The owner filter keeps sb rows of other owners that share the same soid out of
                // the sums.
                sql = "select sum(shipping) as counted_shipping,sum(other_fees) as counted_other_fees from sb where owner_id=@owner_id";
                sql += " and soid=@soid";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (var cmd = new MySqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    cmd.Parameters.AddWithValue("@soid", soid);
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        if (await dr.ReadAsync())
                        {
                            // SUM over no matching rows returns NULL, so a NULL sum counts as
                            // nothing billed yet and the full total remains.
                            if (!(dr["counted_shipping"] is DBNull))
                            {
                                decCountedShipping = gFun.MyRound(decimal.Parse(dr["counted_shipping"].ToString()), gVar.SysPara.AmountDP);
                            }
                            if (!(dr["counted_other_fees"] is DBNull))
                            {
                                decCountedOtherFees = gFun.MyRound(decimal.Parse(dr["counted_other_fees"].ToString()), gVar.SysPara.AmountDP);
                            }

                        }


                }

                // Clamped at 0 so a bill never gets negative fees when earlier bills charged more
                // than the order total.
                remainingShipping = totalShipping - decCountedShipping;
                if (remainingShipping < 0)
                {
                    remainingShipping = 0;
                }


                remainingOtherFees = totalOtherFees - decCountedOtherFees;
                if (remainingOtherFees < 0)
                {
                    remainingOtherFees = 0;
                }

            }
            catch (Exception ex)
            {
                // On a query error the message is shown and both returned values remain 0, so the
                // caller will display zero fees.
                MessageBox.Show(ex.Message);
            }
            return (remainingShipping, remainingOtherFees);
        }



        /// <summary>
        /// Counts the goods rows through sysFun.GetTotalRows.
        /// </summary>
        public int GetTotalSelectedGoods()
        {
            return sysFun.GetTotalRows(mcolGoodsChose);
        }


        /// <summary>
        /// Counts only rows that have goods and a non-empty SONo, meaning rows taken from an order.
        /// For example, with three rows where one has a null GoodsID and one an empty SONo, the
        /// result is 1.
        /// </summary>
        public int GetTotalSelectedGoodsForSO()
        {
            int intTotalRow = 0;
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].SONo != null && mcolGoodsChose[i].SONo.Length > 0)
                    {
                        intTotalRow++;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intTotalRow;
        }

        /// <summary>
        /// Returns true, after showing a message, when the goods ID is not among the order's goods
        /// in mcolGoodsSO. Returns false when there is no valid soid, since any goods are then
        /// allowed. With a valid soid and an empty mcolGoodsSO, every item is refused.
        /// </summary>
        private Boolean ProhibitNonOrderItems(int intCurGoodsID)
        {
            Boolean blnInvalid = false;
            Boolean blnExist = false;
            try
            {
                if (!IsValidSOID())
                {
                    return false;  //NOT PROHIBIT since no so
                }
                int i;
                for (i = 0; i < mcolGoodsSO.Count; i++)
                {
                    // GoodsID is stored as a string and parsed for each row. A null or non-numeric
                    // value throws, and the catch then returns false, so that item is not refused.
                    if (int.Parse(mcolGoodsSO[i].GoodsID) == intCurGoodsID)
                    {
                        blnExist = true;
                        break;
                    }
                }

                if (!blnExist)
                {
                    blnInvalid = true;
                    MessageBox.Show(gFun.ReadTextFromLanguage("11371"));//Goods is not found in order
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnInvalid;
        }

        /// <summary>
        /// True only for a non-empty mstrSoid that parses to a number greater than 0. For example,
        /// "12" is valid, while "0", "" and null are not. The short-circuit keeps int.Parse from
        /// seeing null or an empty string, but a non-numeric value still throws to the caller.
        /// </summary>
        private Boolean IsValidSOID()
        {
            if (mstrSoid != null && mstrSoid.Length > 0 && int.Parse(mstrSoid) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deep-copies a goods row by writing it to a memory stream with DataContractSerializer and
        /// reading it back. The copy holds only what the serializer writes for GoodsChoseClass and
        /// shares no references with the source. On failure the message is shown and null is
        /// returned.
        /// </summary>
        private GoodsChoseClass CopyGoodFromSO(GoodsChoseClass oGoodsSrc)
        {
            GoodsChoseClass oCopiedGoods = null;
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {

                    DataContractSerializer serializer = new DataContractSerializer(typeof(GoodsChoseClass));
                    serializer.WriteObject(ms, oGoodsSrc);
                    // The stream must be rewound after writing, or ReadObject would start at the
                    // end and find no data.
                    ms.Position = 0;
                    oCopiedGoods = (GoodsChoseClass)serializer.ReadObject(ms);

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return oCopiedGoods;
        }
    }
}
