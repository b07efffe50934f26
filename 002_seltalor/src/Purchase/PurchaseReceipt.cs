/*
 * Saves, tracks changes to and prints a purchase receipt held in this control, using the grid rows
 * in mcolGoodsChose together with the fields mintOpType, mstrPIID, mstrPOID and mblnIsReturn.
 * SavePIDetail writes the goods rows to stock_io inside a transaction supplied by the caller. It
 * builds one multi-row insert and one semicolon-joined update script, and sends each whenever it
 * reaches 500 rows. SaveMoneyIOShipping inserts or updates a single money_io freight row, with the
 * tracking numbers collected by GetAllTrackingNo as its remark. GetFlagForNeedSave reduces the
 * header fields and row values to an MD5 fingerprint, and NeedSave compares it with
 * mstrOldFlagSave; HandlePrint uses that check to decide whether to save before printing. The
 * remaining handlers add scanned goods to the grid, show or hide the payment-mode combo, and fill
 * in a full payment.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;

using seltalor.Util;

namespace seltalor.Purchase
{
    public partial class PurchaseReceipt : UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Returns 1 when every row is written, and -1 on a validation failure, a failed statement
        /// or an exception. It returns at the first failure without undoing anything, so deletes
        /// and any 500-row batch already sent stay pending in tran for the caller to commit or roll
        /// back.
        /// </summary>
        private async Task<int> SavePIDetail(MySqlTransaction tran, string strCSID, string strPIID, string strVoucherNo, string strVoucherDate, int intCurrencyID, string strExRate, string strExpressCompanyID = null, string strPaymentModeIDShipping = null, int intCurrencyIDShipping = 0, string strExRateShipping = null)
        {
            int intResult = -1;
            bool blnAddNew = false;
            string strQty, strQtySmallUnit, strIsSmallUnit, strBatchNo, strBatchID, strRemoveIDs;
            string strUnitPriceFreight = "0";
            string strAmountFreight = "0";
            string strTrackingNo = "";
            string strPaidFreight = "0";
            // Inserts and updates are collected in separate buffers, each with its own row counter
            // and parameter list, because they are sent as two different kinds of statement.
            int intCountInsert = 0;
            int intCountUpdate = 0;
            string strSqlInsert = "";
            string strSqlUpdate = "";
            List<MySqlParameter> lstParaInsert = new List<MySqlParameter>();
            List<MySqlParameter> lstParaUpdate = new List<MySqlParameter>();
            bool blnIsFromPO = false;
            string strHeadInsert;
            try
            {
                // The voucher_type_id stored on every inserted row depends only on mblnIsReturn:
                // INDEX_TAX for returns and INDEX_TAX_RATE otherwise.
                int intVoucherType;
                if (mblnIsReturn)
                {
                    intVoucherType = INDEX_TAX;
                }
                else
                {
                    intVoucherType = INDEX_TAX_RATE;
                }
                // Evaluated once for the whole save; it is true only when mstrPOID holds a
                // positive integer.
                blnIsFromPO = IsValidPOID();
                string strUnitPrice, strAmount, strPOID, strRowIDOfPODetail;
                string strRemarkPara, strTrackingNoPara;
                decimal decQty, decQtySmallUnit;
                // Under op type 2, grid rows the user removed are deleted first. A removed row
                // with a null DetailID was never stored, so it is skipped; for example DetailIDs
                // 12, null and 15 give "12,15".
                if (mintOpType == 2)
                {
                    strRemoveIDs = "";
                    for (int intI = 0; intI < mcolGoodsRemove.Count; intI++)
                    {
                        if (mcolGoodsRemove[intI].DetailID != null)
                        {
                            if (strRemoveIDs.Length > 0)
                            {
                                strRemoveIDs += ",";
                            }
                            strRemoveIDs += mcolGoodsRemove[intI].DetailID;
                        }
                    }
                    if (strRemoveIDs.Length > 0)
                    {
                        // Only -1 counts as failure here, so a delete that affects zero rows still
                        // lets the save continue.
                        intResult = await MySqlUtil.ExecuteNonQueryAsync("delete from stock_io where row_id in (" + strRemoveIDs + ")", tran, null, Array.Empty<MySqlParameter>());
                        if (intResult == -1)
                        {
                            return intResult;
                        }
                    }
                }
                // The column order here must match the value order built for each row further
                // down. The shipping columns sit between ex_rate and poid only when
                // EnabledShippingInPurchasing is on, and the row builder checks the same flag, so
                // the two stay aligned.
                strHeadInsert = "insert into stock_io(owner_id,voucher_type_id,voucher_id,voucher_date,warehouse_id,goods_id,unit_id,qty,qty_small_unit,is_small_unit,unit_price,discount_rate,price_after_discount,amount,remark,batch_id,tax_rate,taxed_price,taxed_disc_price,taxed_amount,tax,currency_id,ex_rate";
                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    strHeadInsert += ",shipping_company_id,tracking_no,unit_price_freight,amount_freight,paid_freight,sa_id_freight,currency_id_shipping,ex_rate_shipping";
                }
                strHeadInsert += ",poid,row_id_of_po_detail,is_updated_poid,sort_id) VALUES";
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    // Rows without a GoodsID are blank grid lines and are neither validated nor
                    // written.
                    if (mcolGoodsChose[intI].GoodsID == null)
                    {
                        continue;
                    }
                    // Op types 1 and 5 insert every row. Op type 2 inserts only rows marked
                    // IsNewAdded and updates the others by DetailID. For any other op type
                    // blnAddNew keeps its earlier value, initially false, so those rows take the
                    // update path.
                    if (mintOpType == 1 || mintOpType == 5)
                    {
                        blnAddNew = true;
                    }
                    else if (mintOpType == 2)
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
                    // The checks run row by row in this order. The first failing row shows a
                    // message and aborts the whole save with -1, even if earlier rows were already
                    // flushed in a 500-row batch.
                    if (mcolGoodsChose[intI].TaxedPrice == null || mcolGoodsChose[intI].TaxedPrice.Trim().Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30343"));
                        return -1;
                    }
                    if (mcolGoodsChose[intI].TaxedAmount == null || mcolGoodsChose[intI].TaxedAmount.Trim().Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30344"));
                        return -1;
                    }
                    if (mcolGoodsChose[intI].QTY == null || mcolGoodsChose[intI].QTY.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30345") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                        return -1;
                    }
                    // This check is what makes the decimal.Parse of QTY further down safe from
                    // format errors.
                    if (!gFun.IsDecimal(mcolGoodsChose[intI].QTY))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[intI].RowNo);
                        return -1;
                    }
                    if (mcolGoodsChose[intI].WarehouseID == null || mcolGoodsChose[intI].WarehouseID.Trim().Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30346"));
                        return -1;
                    }
                    // A blank batch number is stored as batch_id -1. Otherwise the batch is looked
                    // up or created in the same transaction, and a null id aborts the save without
                    // a message from this method.
                    if (mcolGoodsChose[intI].BatchNo == null || mcolGoodsChose[intI].BatchNo.Length <= 0)
                    {
                        strBatchNo = "";
                        strBatchID = "-1";
                    }
                    else
                    {
                        strBatchNo = mcolGoodsChose[intI].BatchNo;
                        strBatchID = await sysFun.GetOrCreateBatchId(tran, mcolGoodsChose[intI].GoodsID, strBatchNo, true, gFun.FormatDate(mcolGoodsChose[intI].ExpirationDate), mcolGoodsChose[intI].DisplayedExpirationDate);
                        if (strBatchID == null)
                        {
                            return -1;
                        }
                    }
                    // Blank freight amounts become "0" and a blank tracking number becomes "".
                    // When shipping is disabled all four values are reset, although the freight
                    // columns are then left out of the SQL.
                    if (gVar.SysPara.EnabledShippingInPurchasing)
                    {
                        strUnitPriceFreight = mcolGoodsChose[intI].UnitPriceFreight;
                        if (strUnitPriceFreight == null || strUnitPriceFreight.Length <= 0)
                        {
                            strUnitPriceFreight = "0";
                        }
                        else
                        {
                            strUnitPriceFreight = gFun.StandardSQLNumber(strUnitPriceFreight);
                        }
                        strAmountFreight = mcolGoodsChose[intI].AmountFreight;
                        if (strAmountFreight == null || strAmountFreight.Length <= 0)
                        {
                            strAmountFreight = "0";
                        }
                        else
                        {
                            strAmountFreight = gFun.StandardSQLNumber(strAmountFreight);
                        }
                        strTrackingNo = mcolGoodsChose[intI].TrackingNo;
                        if (strTrackingNo == null || strTrackingNo.Length <= 0)
                        {
                            strTrackingNo = "";
                        }
                        strPaidFreight = mcolGoodsChose[intI].PaidFreight;
                        if (strPaidFreight == null || strPaidFreight.Length <= 0)
                        {
                            strPaidFreight = "0";
                        }
                        else
                        {
                            strPaidFreight = gFun.StandardSQLNumber(strPaidFreight);
                        }
                    }
                    else
                    {
                        strUnitPriceFreight = "0";
                        strAmountFreight = "0";
                        strTrackingNo = "";
                        strPaidFreight = "0";
                    }
                    // The sign of the quantity is forced by mblnIsReturn: return rows are always
                    // negative and other rows always positive. For example QTY "3" on a return
                    // becomes -3, and "-3" on a normal receipt becomes 3.
                    decQty = decimal.Parse(mcolGoodsChose[intI].QTY);
                    if (mblnIsReturn)
                    {
                        decQty = -Math.Abs(decQty);
                    }
                    else
                    {
                        decQty = Math.Abs(decQty);
                    }
                    // qty_small_unit equals qty when the row already uses the small unit;
                    // otherwise it is qty times UnitConversionRate. For example 2 units at rate 12
                    // gives 24, or -24 on a return.
                    if (mcolGoodsChose[intI].UsingSmallUnit)
                    {
                        strIsSmallUnit = "1";
                        decQtySmallUnit = decQty;
                    }
                    else
                    {
                        strIsSmallUnit = "0";
                        decQtySmallUnit = decQty * mcolGoodsChose[intI].UnitConversionRate;
                    }
                    strQty = gFun.StandardSQLNumber(decQty.ToString());
                    strQtySmallUnit = gFun.StandardSQLNumber(decQtySmallUnit.ToString());
                    // With purchase tax disabled, the grid item itself is overwritten: tax rate
                    // and tax become 0, and the taxed price and amount become the untaxed ones.
                    // The change therefore stays visible in mcolGoodsChose after the save.
                    if (!gVar.SysPara.EnabledPurchaseTax)
                    {
                        mcolGoodsChose[intI].TaxRate = "0";
                        mcolGoodsChose[intI].TaxedPrice = mcolGoodsChose[intI].UnitPrice;
                        mcolGoodsChose[intI].TaxedAmount = mcolGoodsChose[intI].Amount;
                        mcolGoodsChose[intI].Tax = "0";
                    }
                    strUnitPrice = gFun.StandardSQLNumber(mcolGoodsChose[intI].UnitPrice);
                    strAmount = gFun.StandardSQLNumber(mcolGoodsChose[intI].Amount);
                    // A row links to the purchase order only when the receipt comes from a valid
                    // PO and the row's RowIDOfPODetail parses to a value above 0. Otherwise both
                    // poid and row_id_of_po_detail are stored as -1.
                    if (blnIsFromPO)
                    {
                        strRowIDOfPODetail = mcolGoodsChose[intI].RowIDOfPODetail;
                        if (strRowIDOfPODetail == null)
                        {
                            strRowIDOfPODetail = "-1";
                        }
                        if (int.Parse(strRowIDOfPODetail) > 0)
                        {
                            strPOID = mstrPOID;
                        }
                        else
                        {
                            strPOID = "-1";
                        }
                    }
                    else
                    {
                        strPOID = "-1";
                        strRowIDOfPODetail = "-1";
                    }
                    if (blnAddNew)
                    {
                        intCountInsert += 1;
                        // The first pending row starts with the column header, and each later row
                        // adds a comma, so one INSERT ... VALUES statement carries up to 500 rows.
                        if (strSqlInsert.Length <= 0)
                        {
                            strSqlInsert = strHeadInsert;
                        }
                        else
                        {
                            strSqlInsert += ",";
                        }
                        // Parameter names carry the row index, such as @remark3, so they stay
                        // unique within a batch. The index keeps rising after a flush, so names
                        // never repeat across batches either.
                        strRemarkPara = "@remark" + intI.ToString();
                        lstParaInsert.Add(new MySqlParameter(strRemarkPara, mcolGoodsChose[intI].Remark ?? ""));
                        // discount_rate is fixed at 100, price_after_discount repeats unit_price,
                        // and taxed_disc_price repeats taxed_price; numbers go through
                        // StandardSQLNumber before being placed in the SQL text.
                        strSqlInsert = strSqlInsert + "(" + gVar.gstrOwnerID + "," + intVoucherType.ToString() + "," + strPIID + "," + gFun.SngQuote(strVoucherDate) + "," + mcolGoodsChose[intI].WarehouseID + "," + mcolGoodsChose[intI].GoodsID + "," + mcolGoodsChose[intI].UnitID + "," + strQty + "," + strQtySmallUnit + "," + strIsSmallUnit + "," + strUnitPrice + ",100," + strUnitPrice + "," + strAmount + "," + strRemarkPara + "," + strBatchID + "," + gFun.StandardSQLNumber(mcolGoodsChose[intI].TaxRate) + "," + gFun.StandardSQLNumber(mcolGoodsChose[intI].TaxedPrice) + "," + gFun.StandardSQLNumber(mcolGoodsChose[intI].TaxedPrice) + "," + gFun.StandardSQLNumber(mcolGoodsChose[intI].TaxedAmount) + "," + gFun.StandardSQLNumber(mcolGoodsChose[intI].Tax) + "," + intCurrencyID.ToString() + "," + strExRate;
                        if (gVar.SysPara.EnabledShippingInPurchasing)
                        {
                            strTrackingNoPara = "@tracking_no" + intI.ToString();
                            lstParaInsert.Add(new MySqlParameter(strTrackingNoPara, strTrackingNo));
                            strSqlInsert = strSqlInsert + "," + strExpressCompanyID + "," + strTrackingNoPara + "," + strUnitPriceFreight + "," + strAmountFreight + "," + strPaidFreight + "," + strPaymentModeIDShipping + "," + intCurrencyIDShipping.ToString() + "," + strExRateShipping;
                        }
                        // is_updated_poid is always 1 on insert, and sort_id takes the row's RowNo
                        // so the grid order can be restored.
                        strSqlInsert = strSqlInsert + "," + strPOID + "," + strRowIDOfPODetail + ",1," + mcolGoodsChose[intI].RowNo;
                        strSqlInsert += ")";
                        // A full batch is sent as soon as it reaches 500 rows. The affected-row
                        // count must equal the number of rows in the batch, or the save fails with
                        // -1. The buffers are then reset, so the next row starts a new statement
                        // with the header.
                        if (intCountInsert >= 500)
                        {
                            intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null, lstParaInsert.ToArray());
                            if (intResult != intCountInsert)
                            {
                                return -1;
                            }
                            intCountInsert = 0;
                            strSqlInsert = "";
                            lstParaInsert.Clear();
                        }
                    }
                    else
                    {
                        intCountUpdate += 1;
                        // Each updated row gets its own UPDATE statement. The statements are
                        // joined with ";" and sent together as one command, each keyed by row_id =
                        // DetailID.
                        if (strSqlUpdate.Length > 0)
                        {
                            strSqlUpdate += ";";
                        }
                        strRemarkPara = "@remark" + intI.ToString();
                        lstParaUpdate.Add(new MySqlParameter(strRemarkPara, mcolGoodsChose[intI].Remark ?? ""));
                        // Unlike the insert path, an update leaves voucher_type_id, voucher_id,
                        // owner_id and discount_rate as they are.
                        strSqlUpdate = strSqlUpdate + "update stock_io set voucher_date=" + gFun.SngQuote(strVoucherDate) + ",warehouse_id=" + mcolGoodsChose[intI].WarehouseID + ",goods_id=" + mcolGoodsChose[intI].GoodsID + ",unit_id=" + mcolGoodsChose[intI].UnitID + ",qty=" + strQty + ",qty_small_unit=" + strQtySmallUnit + ",is_small_unit=" + strIsSmallUnit + ",unit_price=" + strUnitPrice + ",price_after_discount=" + strUnitPrice + ",amount=" + strAmount + ",remark=" + strRemarkPara + ",batch_id=" + strBatchID + ",currency_id=" + intCurrencyID.ToString() + ",ex_rate=" + strExRate + ",is_updated_poid=1,poid=" + strPOID + ",row_id_of_po_detail=" + strRowIDOfPODetail;
                        if (gVar.SysPara.EnabledShippingInPurchasing)
                        {
                            strTrackingNoPara = "@tracking_no" + intI.ToString();
                            lstParaUpdate.Add(new MySqlParameter(strTrackingNoPara, strTrackingNo));
                            strSqlUpdate = strSqlUpdate + ",unit_price_freight=" + gFun.StandardSQLNumber(strUnitPriceFreight) + ",amount_freight=" + gFun.StandardSQLNumber(strAmountFreight) + ",paid_freight=" + gFun.StandardSQLNumber(strPaidFreight) + ",sa_id_freight=" + strPaymentModeIDShipping + ",shipping_company_id=" + strExpressCompanyID + ",tracking_no=" + strTrackingNoPara + ",currency_id_shipping=" + intCurrencyIDShipping.ToString() + ",ex_rate_shipping=" + strExRateShipping;
                        }
                        strSqlUpdate = strSqlUpdate + ",tax_rate=" + gFun.StandardSQLNumber(mcolGoodsChose[intI].TaxRate) + ",taxed_price=" + gFun.StandardSQLNumber(mcolGoodsChose[intI].TaxedPrice) + ",taxed_disc_price=" + gFun.StandardSQLNumber(mcolGoodsChose[intI].TaxedPrice) + ",taxed_amount=" + gFun.StandardSQLNumber(mcolGoodsChose[intI].TaxedAmount) + ",tax=" + gFun.StandardSQLNumber(mcolGoodsChose[intI].Tax) + ",sort_id=" + mcolGoodsChose[intI].RowNo;
                        strSqlUpdate = strSqlUpdate + " where row_id =" + mcolGoodsChose[intI].DetailID;
                        // Update batches are also sent at 500 statements, but only a negative
                        // result fails here, whereas the insert flush requires an exact row count.
                        if (intCountUpdate >= 500)
                        {
                            intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran, null, lstParaUpdate.ToArray());
                            if (intResult < 0)
                            {
                                return -1;
                            }
                            intCountUpdate = 0;
                            strSqlUpdate = "";
                            lstParaUpdate.Clear();
                        }
                    }
                }
                // Whatever remains after the loop is sent, inserts first and then updates; an
                // empty buffer means there is nothing of that kind to send.
                if (strSqlInsert.Length > 0)
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null, lstParaInsert.ToArray());
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }
                if (strSqlUpdate.Length > 0)
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran, null, lstParaUpdate.ToArray());
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }
                // Reaching here means every statement succeeded; any exception is shown in a
                // message box and turns the result into -1.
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
        /// Joins the non-empty tracking numbers of all rows that have a GoodsID, in grid order and
        /// keeping duplicates; for example "A1", "" and "B2" give "A1,B2", and no matches give "".
        /// </summary>
        private string GetAllTrackingNo()
        {
            string strResult = "";
            try
            {
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].TrackingNo != null && mcolGoodsChose[intI].TrackingNo.Length > 0)
                    {
                        if (strResult.Length > 0)
                        {
                            strResult += ",";
                        }
                        strResult += mcolGoodsChose[intI].TrackingNo;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        /// <summary>
        /// Returns 1 without touching the database when shipping is disabled. Otherwise it returns
        /// the affected-row count of the single insert or update, or -1 if anything throws,
        /// including an unset express company or non-numeric shipping totals.
        /// </summary>
        private async Task<int> SaveMoneyIOShipping(MySqlTransaction tran, string strPIID, string strDate,
            int intCurrencyID, string strExRate)
        {
            int intResult = -1;
            string strPaymentModeID;
            string strAmount;
            string strPaid;
            string strDueAdd;
            string strExpressCompanyID;
            string strAllTrackingNo;
            try
            {
                if (!gVar.SysPara.EnabledShippingInPurchasing)
                {
                    return 1;
                }
                strExpressCompanyID = cboExpressCompany.SelectedValue.ToString();
                string strSql;
                // The freight totals come from the two text boxes, and due_added is amount minus
                // paid; for example 50 shipping with 20 paid gives 30.
                decimal decAmount = decimal.Parse(txtTotalShipping.Text);
                decimal decPaid = decimal.Parse(txtTotalPaidShipping.Text);
                decimal decDueAdd = decAmount - decPaid;
                strAmount = gFun.StandardSQLNumber(decAmount.ToString());
                strPaid = gFun.StandardSQLNumber(decPaid.ToString());
                strDueAdd = gFun.StandardSQLNumber(decDueAdd.ToString());
                // With no shipping payment mode selected, settlement_account_id is stored as -1.
                if (cboPaymentModeShipping.SelectedValue != null)
                {
                    strPaymentModeID = cboPaymentModeShipping.SelectedValue.ToString();
                }
                else
                {
                    strPaymentModeID = "-1";
                }
                strAllTrackingNo = GetAllTrackingNo();
                bool blnAddNew;
                // Op type 1 always inserts. Any other op type first looks for a money_io row with
                // this owner, the INDEX_PAID_FREIGHT voucher type and this PI id, then updates it
                // if found and inserts otherwise, so saving again rewrites the same row.
                if (mintOpType == 1)
                {
                    blnAddNew = true;
                }
                else
                {
                    strSql = "select row_id from  money_io  where owner_id=" + gVar.gstrOwnerID + " and voucher_type_id=" + INDEX_PAID_FREIGHT.ToString() + " and voucher_id=" + strPIID;
                    if (await MySqlUtil.ExistsAsync(strSql, tran, null, Array.Empty<MySqlParameter>()))
                    {
                        blnAddNew = false;
                    }
                    else
                    {
                        blnAddNew = true;
                    }
                }
                if (blnAddNew)
                {
                    strSql = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date,amount,paid,settlement_account_id,due_added,remark,currency_id,ex_rate)  values(" + gVar.gstrOwnerID + "," + strExpressCompanyID + "," + INDEX_PAID_FREIGHT.ToString() + "," + strPIID + "," + gFun.SngQuote(strDate) + "," + strAmount + "," + strPaid + "," + strPaymentModeID + "," + strDueAdd + ",@remark," + intCurrencyID.ToString() + "," + strExRate + ")";
                }
                else
                {
                    strSql = "update money_io  set customer_supplier_id=" + strExpressCompanyID + ",voucher_date=" + gFun.SngQuote(strDate) + ",amount=" + strAmount + ",paid=" + strPaid + ",settlement_account_id=" + strPaymentModeID + ",due_added=" + strDueAdd + ",remark=@remark,currency_id=" + intCurrencyID.ToString() + ",ex_rate=" + strExRate + " where owner_id=" + gVar.gstrOwnerID + " and voucher_type_id=" + INDEX_PAID_FREIGHT.ToString() + " and voucher_id=" + strPIID;
                }
                // The remark carries the comma-joined tracking numbers and is passed as a
                // parameter rather than placed in the SQL text.
                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, null, new MySqlParameter[] { new MySqlParameter("@remark", strAllTrackingNo ?? "") });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }

        /// <summary>
        /// Runs only on Enter with a non-empty code and after IsValidCSAndExRate passes. When GS1
        /// parsing is enabled and the code parses, its GTIN is used for the lookup and the parsed
        /// object goes to AddToCart. A matched code adds one unit, scrolls to the end and clears
        /// the box for the next scan; an unmatched code opens SelectGoods with that code instead.
        /// </summary>
        private async void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            GS1Class oGS1 = null;
            string strCode;
            try
            {
                if (e.Key == Key.Return)
                {
                    string strGoodsID;
                    string strKeywords = txtKeywords.Text.Trim();
                    if (strKeywords.Length <= 0)
                    {
                        return;
                    }
                    if (!IsValidCSAndExRate())
                    {
                        return;
                    }
                    strCode = strKeywords;
                    if (gVar.SysPara.enabledGs1DatabarExpandedComposite)
                    {
                        oGS1 = sysFun.ParseGS1(strCode);
                        if (oGS1 != null)
                        {
                            strCode = oGS1.GTIN;
                        }
                    }
                    strGoodsID = await sysFun.GetGoodsIDFromCode(strCode);
                    if (strGoodsID != null)
                    {
                        await AddToCart(strGoodsID, true, 1m, false, 1, false, -1, false, oGS1);
                        gFun.ScrollToEnd(scrMain);
                        txtKeywords.Text = "";
                        txtKeywords.Focus();
                        return;
                    }
                    SelectGoods(strCode);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Does nothing while cboPaymentMode is still null. A lone "-" is ignored so that starting
        /// to type a negative number does not hide the combo.
        /// </summary>
        private void txtThisPayment_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (cboPaymentMode != null)
                {
                    string strPayment = (sender as TextBox).Text.Trim().ToString();
                    if (strPayment.Equals("-"))
                    {
                        return;
                    }
                    // Any non-zero decimal shows the payment-mode combo. If nothing is selected
                    // yet, it selects the mode stored for message id 105 under PAYMENT_MODE, or
                    // index 1 when that stored value is negative. Blank, zero or non-numeric input
                    // collapses the combo.
                    if (strPayment.Length > 0 && gFun.IsDecimal(strPayment) && decimal.Parse(strPayment) != decimal.Zero)
                    {
                        cboPaymentMode.Visibility = Visibility.Visible;
                        if (cboPaymentMode.SelectedValue == null)
                        {
                            int intPaymentModeID = int.Parse(sysFun.ReadIniByMsgIDAndUser(105, "PAYMENT_MODE", "-1"));
                            if (intPaymentModeID < 0)
                            {
                                cboPaymentMode.SelectedIndex = 1;
                            }
                            else
                            {
                                cboPaymentMode.SelectedValue = intPaymentModeID;
                            }
                        }
                    }
                    else
                    {
                        cboPaymentMode.Visibility = Visibility.Collapsed;
                    }
                    ShowPaid(mintOpType, false, false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// True only when mstrPOID is non-empty and parses to a positive integer. A non-numeric
        /// value makes int.Parse throw rather than return false.
        /// </summary>
        private bool IsValidPOID()
        {
            if (mstrPOID != null && mstrPOID.Length > 0 && int.Parse(mstrPOID) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills in the payment that would settle the receipt. Op type 1 uses the full total. Op
        /// type 5 subtracts the deposit deduction, treating a blank as 0. Op type 2 subtracts
        /// mdecTotalPaidExceptThisPayAndDepositDeduction and, when a PO is linked, also the
        /// deduction; for example total 1000, deduction 200 and earlier payments 300 give 500.
        /// Other op types change nothing.
        /// </summary>
        private void btnPayInFull_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                decimal decTotalAmount = decimal.Parse(txtTotalAmount.Text);
                decimal decThisPayment;
                if (mintOpType == 1)
                {
                    decThisPayment = decTotalAmount;
                }
                else if (mintOpType == 5)
                {
                    if (txtDepositDeduction.Text.Trim().Length <= 0)
                    {
                        txtDepositDeduction.Text = "0";
                    }
                    decThisPayment = decTotalAmount - decimal.Parse(txtDepositDeduction.Text);
                }
                else if (mintOpType == 2)
                {
                    if (IsValidPOID())
                    {
                        if (txtDepositDeduction.Text.Trim().Length <= 0)
                        {
                            txtDepositDeduction.Text = "0";
                        }
                        decThisPayment = decTotalAmount - decimal.Parse(txtDepositDeduction.Text) - mdecTotalPaidExceptThisPayAndDepositDeduction;
                    }
                    else
                    {
                        decThisPayment = decTotalAmount - mdecTotalPaidExceptThisPayAndDepositDeduction;
                    }
                }
                else
                {
                    return;
                }
                txtThisPayment.Text = gFun.Thousands(decThisPayment, gVar.SysPara.AmountDP);
                ShowPaid(mintOpType, false, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Concatenates the supplier, exchange rate (or "1" when multi-currency purchasing is off),
        /// purchaser, date, totals, this payment, payment mode only while visible, description,
        /// shipping totals, tax-inclusive flag and selected per-row fields, then returns their
        /// 32-character MD5. The values are joined without separators, and fields not added here,
        /// such as row tax or tracking numbers, do not change the flag. An exception yields null
        /// after a message.
        /// </summary>
        private string GetFlagForNeedSave()
        {
            string strFlag = null;
            string strSource = "";
            try
            {
                if (cboSupplier.SelectedValue != null)
                {
                    strSource = cboSupplier.SelectedValue.ToString();
                }
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    if (moCSCurreny != null)
                    {
                        strSource += moCSCurreny.ExRate.ToString();
                    }
                }
                else
                {
                    strSource += "1";
                }
                if (cboPurchaser.SelectedValue != null)
                {
                    strSource += cboPurchaser.SelectedValue.ToString();
                }
                if (dateVoucher.SelectedDate.HasValue)
                {
                    strSource += gFun.FormatDate(dateVoucher.SelectedDate.Value);
                }
                strSource += txtTotalQty.Text.ToString().Trim();
                strSource += txtTotalAmount.Text.ToString().Trim();
                strSource += txtThisPayment.Text.ToString().Trim();
                if (cboPaymentMode.Visibility == Visibility.Visible && cboPaymentMode.SelectedValue != null)
                {
                    strSource += cboPaymentMode.SelectedValue.ToString();
                }
                strSource += txtDesc.Text.ToString().Trim();
                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    strSource += txtTotalShipping.Text.ToString();
                    strSource += txtTotalPaidShipping.Text.ToString();
                }
                strSource += mintIsTaxInclusive.ToString();
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (mcolGoodsChose[intI].WarehouseID != null)
                        {
                            strSource += mcolGoodsChose[intI].WarehouseID;
                        }
                        if (mcolGoodsChose[intI].UnitID != null)
                        {
                            strSource += mcolGoodsChose[intI].UnitID;
                        }
                        if (mcolGoodsChose[intI].OrderQTY != null)
                        {
                            strSource += mcolGoodsChose[intI].OrderQTY;
                        }
                        if (mcolGoodsChose[intI].QTY != null)
                        {
                            strSource += mcolGoodsChose[intI].QTY;
                        }
                        if (mcolGoodsChose[intI].UnitPrice != null)
                        {
                            strSource += mcolGoodsChose[intI].UnitPrice;
                        }
                        if (mcolGoodsChose[intI].Amount != null)
                        {
                            strSource += mcolGoodsChose[intI].Amount;
                        }
                        if (mcolGoodsChose[intI].Remark != null)
                        {
                            strSource += mcolGoodsChose[intI].Remark;
                        }
                        if (mcolGoodsChose[intI].BatchNo != null)
                        {
                            strSource += mcolGoodsChose[intI].BatchNo;
                        }
                    }
                }
                strFlag = EncryptClass.GetMd5(strSource, 32);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strFlag;
        }
        
        /// <summary>
        /// Stores the fresh fingerprint in mstrNewFlagSave and reports true whenever it differs
        /// from mstrOldFlagSave.
        /// </summary>
        private bool NeedSave()
        {
            bool blnResult = false;
            try
            {
                mstrNewFlagSave = GetFlagForNeedSave();
                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    blnResult = false;
                }
                else
                {
                    blnResult = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        /// <summary>
        /// Renames the open tab for message id 106 on returns or 105 otherwise, then reinitialises
        /// the control with op type 2 and the current mstrPIID, so mstrPIID must already hold the
        /// saved receipt's id.
        /// </summary>
        private async Task ChangeFromAddToEdit()
        {
            try
            {
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                string strHeader;
                int intMsgID;
                if (mblnIsReturn)
                {
                    intMsgID = 106;
                    strHeader = gFun.ReadTextFromLanguage("10487");
                }
                else
                {
                    intMsgID = 105;
                    strHeader = gFun.ReadTextFromLanguage("10484");
                }
                mainWindow.TabIsOpened(intMsgID).Header = strHeader;
                await InitAsync(2, mstrPIID, mblnIsReturn);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// intPrintType 1 prints to the printer stored in the local ini under active_printer for
        /// this message id, and other values skip the printer check. A missing or unknown printer
        /// ends the call, and the finally block then opens printer settings. Op types 1 and 5 need
        /// PiAdd or admin rights; they save, fetch the new id, and then either switch to editing
        /// (preview) or clear the form after printing (print). Op type 2 offers to save unsaved
        /// changes, and declining prints mcolGoodsOriginal instead of the current grid.
        /// </summary>
        private async Task HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            bool blnNotYetSetPrinter = false;
            bool blnIsAddAndPrint = false;
            bool blnUseOldDataWhenPrint = false;
            string strVoucherNo = null;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = false;
                int msgId;
                if (mblnIsReturn)
                {
                    msgId = 106;
                }
                else
                {
                    msgId = 105;
                }
                if (intPrintType == 1)
                {
                    string strPrinterName = gVar.giniLocal.ReadString("active_printer", msgId.ToString(), "");
                    if (strPrinterName.Length <= 0)
                    {
                        blnNotYetSetPrinter = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                        return;
                    }
                    if (!PrinterClass.ExistedPrinterName(strPrinterName))
                    {
                        blnNotYetSetPrinter = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                        return;
                    }
                }
                // Blank rows are removed before saving or printing, so neither the save nor the
                // printed document includes them.
                sysFun.RemoveEmptyRows(mcolGoodsChose);
                switch (mintOpType)
                {
                    case 1:
                    case 5:
                        if (gVar.gUser.PiAdd == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            // The save is called with all four flags false, and a failed save
                            // stops the print entirely.
                            if (!await Save(sender, e, false, false, false, false))
                            {
                                return;
                            }
                            mstrPIID = await GetPIIDAfterAdd(null);
                            if (mstrPIID == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30214"));
                                return;
                            }
                            if (intPrintType != 1)
                            {
                                await ChangeFromAddToEdit();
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
                        strVoucherNo = txtVoucherNo.Text;
                        break;
                    case 2:
                        // Without edit or admin rights, op type 2 skips the unsaved-change prompt
                        // and prints the current grid as shown.
                        if (gVar.gUser.PiEdit == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            if (NeedSave())
                            {
                                if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    if (!await Save(sender, e, false, false, false, false))
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    blnUseOldDataWhenPrint = true;
                                }
                            }
                        }
                        strVoucherNo = txtVoucherNo.Text;
                        break;
                    default:
                        strVoucherNo = txtVoucherNo.Text;
                        break;
                }
                if (blnUseOldDataWhenPrint)
                {
                    await ExcelHelper.PrintDoc(msgId, mcolGoodsOriginal, mstrPIID, intPrintType, moCSCurreny, strVoucherNo, "[qty]", null, null, moCurrencyFreight);
                    return;
                }
                await ExcelHelper.PrintDoc(msgId, mcolGoodsChose, mstrPIID, intPrintType, moCSCurreny, strVoucherNo, "[qty]", null, null, moCurrencyFreight);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                Mouse.OverrideCursor = null;
                if (blnNotYetSetPrinter)
                {
                    // Raising Click on btnPrinterSettings through the dispatcher runs that
                    // button's own handler, so the user lands in printer setup after the warning.
                    btnPrint.Dispatcher.Invoke(new Action(() =>
                    {
                        btnPrinterSettings.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    }));
                }
                else if (blnIsAddAndPrint)
                {
                    // blnIsAddAndPrint is set before PrintDoc runs, so the form is cleared after
                    // an add-and-print whether or not the print call completes.
                    ClearData();
                }
            }
        }

        /// <summary>
        /// Preview goes through HandlePrint with print type 2, so it skips the printer check and
        /// turns a newly added receipt into an edit.
        /// </summary>
        private async void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            await HandlePrint(sender, e, 2);
        }
    }
}
