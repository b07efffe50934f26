/*
 * Records a sales-side payment as three linked rows: a receipt, a money_io ledger entry and a
 * receive_payement_vs_invoice link. It then keeps the source document's received amount in step,
 * and the file also holds assorted lookup, combo-box, date and per-user ini helpers for sysFun.
 * SaveSalesPayment runs all of its SQL inside the caller's MySqlTransaction through two private
 * helpers that bind one shared dictionary of named parameters. It inserts, updates or (for a zero
 * payment) deletes the receipt set through DeleteSalesPayment, then may add a deposit-deduction
 * link and recompute the received amount. Nearly every method catches exceptions itself, shows the
 * message in a MessageBox and returns a default value instead of rethrowing.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.Util
{
    partial class sysFun
    {
        #region 保存单据关联付款
        /// <summary>
        /// 保存单据关联付款
        /// </summary>
        /// <param name="intOpType">操作类型</param>
        /// <param name="msgId">消息ID</param>
        /// <param name="tran">数据库事物</param>
        /// <param name="strDocID">要保存的DocID</param>
        /// <param name="strCustomerID">客户ID</param>
        /// <param name="oDatePayment">付款日期</param>
        /// <param name="strPaymentDate">付款日期</param>
        /// <param name="strVoucherNo">单号</param>
        /// <param name="decPayment">付款</param>
        /// <param name="strPaymentModeID">付款方式</param>
        /// <param name="strPayeeID">收款银行</param>
        /// <param name="intFromDocTypeID">来源单据类型</param>
        /// <param name="strFromDocID">来源</param>
        /// <param name="soid">销售订单ID</param>
        /// <param name="intCurrencyID">币别ID</param>
        /// <param name="strExRate">汇率</param>
        /// <param name="decOrderDeposit">初始订金</param>
        /// <param name="decDepositDeduction">扣除订金</param>
        /// <param name="blnIsSalesReturn">销售退货</param>
        /// <returns></returns>
        public static async Task<int> SaveSalesPayment(int msgId, int intOpType, MySqlTransaction tran, string strDocID, string strCustomerID, DateTime oDatePayment, string strPaymentDate, string strVoucherNo, decimal decPayment, string strPaymentModeID, string strPayeeID, int intFromDocTypeID, string strFromDocID, string soid, int intCurrencyID, string strExRate, decimal decOrderDeposit, decimal decDepositDeduction = decimal.Zero, Boolean blnIsSalesReturn = false)
        {
            // Stays -1 only if an exception is caught; every path that completes normally
            // overwrites it with a row count, a helper's result or an explicit -1.
            int intResult = -1;
            string strSQL = null;
            string strNewReceiptNo;
            string strRpID = null;
            string strSbid = null;
            // This value is concatenated as the money_io amount column in both the update and the
            // insert branch, so that column is written as 0 while the payment itself goes into
            // paid and due_added.
            string strTotalAmount = "0";
            Boolean blnExistData = false;
            Boolean blnIs0 = false;
            Boolean blnUpdateAmountReceive = false;
            try
            {
                string strPayment;
                string strDueAdded;
                decimal decDueAdded;
                // The sign of due_added follows the document direction: a payment of 150 on a sale
                // gives -150, a sales return with -150 or 150 gives +150, and 0 stays 0.
                if (decPayment == decimal.Zero)
                {
                    decDueAdded = decPayment;
                }
                else if (blnIsSalesReturn)
                {
                    decDueAdded = Math.Abs(decPayment);
                }
                else
                {
                    decDueAdded = -Math.Abs(decPayment);
                }
                // A zero payment switches the method from writing receipt rows to removing any
                // existing ones.
                blnIs0 = (decPayment == decimal.Zero);

                // Both amounts are passed through gFun.StandardSQLNumber because they are
                // concatenated into the SQL text rather than bound as parameters.
                strPayment = gFun.StandardSQLNumber(decPayment.ToString());
                strDueAdded = gFun.StandardSQLNumber(decDueAdded.ToString());
                // One dictionary serves every statement below; @rpid and @sbid start null and are
                // filled in once known, and the helpers bind null entries as DBNull.Value.
                Dictionary<string, object> dicParams = new Dictionary<string, object>
                {
                    { "@customer_id", strCustomerID },
                    { "@payee_id", strPayeeID },
                    { "@payment_mode_id", strPaymentModeID },
                    { "@ex_rate", strExRate },
                    { "@from_doc_id", strFromDocID },
                    { "@rpid", null },
                    { "@soid", soid },
                    { "@sbid", strSbid }
                };
                // Operation types 1, 7 and OP_TYPE_FROM_ORDER are treated as new documents with no
                // earlier receipt, so a non-zero payment always goes down the insert branch for
                // them.
                if (intOpType == 1 || intOpType == 7 || intOpType == gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER)
                {
                    blnExistData = false;
                }
                else
                {
                    blnExistData = false;

                    // Takes the highest receipt_id for this owner, source document type and source
                    // id; the result is null when no receipt exists yet, which keeps blnExistData
                    // false.
                    strRpID = await GetParamSingleValueAsync("select receipt_id from receipt where owner_id=" + gVar.gstrOwnerID + " and from_doc_type=" + intFromDocTypeID.ToString()
                    + " and from_doc_id=@from_doc_id order by receipt_id desc limit 0,1", tran, dicParams);
                    dicParams["@rpid"] = strRpID;
                    if (strRpID != null)
                    {
                        blnExistData = true;
                    }
                }
                // In the zero-payment case the method does not return here; it still falls through
                // to the deposit and received-amount steps below.
                if (blnIs0)
                {
                    if (blnExistData)
                    {
                        // Removes the receipt, its money_io row and, for deposit, invoice and
                        // return sources, the link row, all in the same transaction.
                        intResult = await DeleteSalesPayment(tran, strRpID, intFromDocTypeID, strFromDocID);
                    }
                    else
                    {
                        // Nothing was saved before and nothing is to be saved, so this counts as
                        // success.
                        intResult = 1;
                    }

                }
                else
                {
                    // For an order deposit the source document is the sales order itself, so its
                    // id becomes soid and sbid is -1; for any other source the source id is the
                    // sales bill id and a missing soid is stored as "-1".
                    if (intFromDocTypeID == gVar.VoucherType.SODeposit)
                    {
                        soid = strFromDocID;
                        strSbid = "-1";
                    }
                    else
                    {
                        if (soid == null || soid.Length <= 0)
                        {
                            soid = "-1";
                        }
                        strSbid = strFromDocID;
                    }
                    dicParams["@soid"] = soid;
                    dicParams["@sbid"] = strSbid;

                    // The account period is the first day of the payment date's month, in SQL date
                    // format.
                    string strAccountPeriod = GetAccountPeriod(strPaymentDate, true);
                    if (blnExistData)
                    {
                        // The three updates are sent as one batch of semicolon-separated
                        // statements so that a single ExecuteNonQuery touches the receipt, its
                        // money_io row and its link row.
                        strSQL = "update receipt set  customer_id=@customer_id,payee_id=@payee_id"
                                        + ",voucher_date=" + gFun.SngQuote(strPaymentDate) + ",account_period=" + gFun.SngQuote(strAccountPeriod)
                                        + ",total_amount=" + strPayment + ",payment_mode_id=@payment_mode_id"
                                        + ",modified_by=" + gVar.gUser.UserID.ToString() + ",modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime())
                                        + ",currency_id=" + intCurrencyID.ToString() + ",ex_rate=@ex_rate"
                                        + " where receipt_id=@rpid and owner_id=" + gVar.gstrOwnerID;
                        strSQL += ";";

                        strSQL = strSQL + "update money_io set paid=" + strPayment + ",due_added=" + strDueAdded + ",amount=" + strTotalAmount + ",settlement_account_id=@payment_mode_id,customer_supplier_id=@customer_id"
                                       + ",voucher_date=" + gFun.SngQuote(strPaymentDate) + ",modified_by=" + gVar.gUser.UserID.ToString() + ",modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime())
                                       + ",currency_id=" + intCurrencyID.ToString() + ",ex_rate=@ex_rate"
                                       + " where voucher_id=@rpid and voucher_type_id = " + gVar.VoucherType.Receipt.ToString() + " and owner_id=" + gVar.gstrOwnerID;
                        strSQL += ";";

                        // The link row is matched on soid for an order deposit and on sbid
                        // otherwise, mirroring how the insert branch fills those columns.
                        strSQL = strSQL + "update receive_payement_vs_invoice set payment=" + strPayment
                            + ",currency_id=" + intCurrencyID.ToString() + ",ex_rate=@ex_rate"
                            + " where owner_id=" + gVar.gstrOwnerID + " and rpid=@rpid";
                        if (intFromDocTypeID == gVar.VoucherType.SODeposit)
                        {
                            strSQL = strSQL + " and soid=@from_doc_id";
                        }
                        else
                        {
                            strSQL = strSQL + " and sbid=@from_doc_id";
                        }

                        intResult = await ExecuteParamNonQueryAsync(strSQL, tran, dicParams);
                        // The affected-row count is summed over the batch, and 3 means one row per
                        // table; any other count is returned as-is and skips the received-amount
                        // recalculation below.
                        if (intResult != 3)
                        {
                            return intResult;
                        }
                    }
                    else
                    {
                        // A fresh receipt number is generated for the Receipt voucher type on the
                        // payment date within the same transaction.
                        strNewReceiptNo = await GetNewDocNo(tran, gVar.gstrOwnerID, gVar.gUser.UserID, oDatePayment, gVar.VoucherType.Receipt);

                        // strSQL is still null here, and C# treats null as empty in string
                        // concatenation, so the command holds only this insert.
                        strSQL = strSQL + "insert into receipt(owner_id,customer_id,payee_id,voucher_no,voucher_date,account_period,total_amount,payment_mode_id,from_doc_type,from_doc_id,created_by,currency_id,ex_rate) "
                                           + "values(" + gVar.gstrOwnerID + ",@customer_id,@payee_id," + gFun.SngQuote(strNewReceiptNo) + "," + gFun.SngQuote(strPaymentDate) + "," + gFun.SngQuote(strAccountPeriod) + "," + strPayment + ","
                                           + "@payment_mode_id," +
                                            intFromDocTypeID.ToString() + ",@from_doc_id," + gVar.gUser.UserID + "," + intCurrencyID.ToString() + ",@ex_rate)";
                        // The receipt must exist before the other two rows can refer to it, so it
                        // is inserted on its own and a zero count aborts with -1.
                        intResult = await ExecuteParamNonQueryAsync(strSQL, tran, dicParams);
                        if (intResult <= 0)
                        {
                            return -1;
                        }

                        // The new receipt's id is read back with the same newest-by-source query
                        // used for the lookup above, so it relies on the just-inserted row having
                        // the highest receipt_id for this source.
                        strRpID = await GetParamSingleValueAsync("select receipt_id from receipt where owner_id=" + gVar.gstrOwnerID + " and from_doc_type=" + intFromDocTypeID.ToString() + " and from_doc_id=@from_doc_id order by receipt_id desc limit 0,1", tran, dicParams);
                        dicParams["@rpid"] = strRpID;

                        // The money_io remark is built by GetRemarkOfMoneyIO from the source type
                        // and the caller's voucher number.
                        string strR = GetRemarkOfMoneyIO(intFromDocTypeID, strVoucherNo);
                        strSQL = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date,amount,paid,settlement_account_id,due_added,remark,created_by,currency_id,ex_rate) "
                                                  + "values(" + gVar.gstrOwnerID + ",@customer_id," + gVar.VoucherType.Receipt.ToString() + ",@rpid," + gFun.SngQuote(strPaymentDate) + "," + strTotalAmount + ","
                                                  + strPayment + ",@payment_mode_id," + strDueAdded + "," + gFun.SngQuote(strR) + "," + gVar.gUser.UserID.ToString() + "," + intCurrencyID.ToString() + ",@ex_rate)";
                        strSQL = strSQL + ";";

                        strSQL = strSQL + "insert into receive_payement_vs_invoice(owner_id,rpid,from_doc_type_id,sbid,soid,payment,created_by,currency_id,ex_rate) values ("
                            + gVar.gstrOwnerID + ",@rpid," + intFromDocTypeID.ToString() + ",@sbid,@soid," + strPayment + "," + gVar.gUser.UserID + "," + intCurrencyID.ToString() + ",@ex_rate)";

                        // The money_io and link inserts run as one batch, and exactly two affected
                        // rows are required; anything else returns -1.
                        intResult = await ExecuteParamNonQueryAsync(strSQL, tran, dicParams);
                        if (intResult != 2)
                        {
                            return -1;
                        }
                    }
                }

                //销售预约订金
                if (intFromDocTypeID != gVar.VoucherType.SODeposit)
                {
                    // For every source except an order deposit, including the zero-payment path,
                    // the source id becomes sbid and the bill's received amount is recomputed
                    // afterwards.
                    blnUpdateAmountReceive = true;
                    strSbid = strFromDocID;
                    dicParams["@sbid"] = strSbid;
                    dicParams["@soid"] = soid;
                    // A deposit-deduction link is added only when the order carried a deposit, the
                    // bill is being created from that order and a positive deduction was given;
                    // its rpid is sysConst.DefaultID because no receipt row backs it.
                    if (decOrderDeposit > decimal.Zero)
                    {
                        if (intOpType == gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER)
                        {
                            if (decDepositDeduction > decimal.Zero)
                            {
                                strSQL = "insert into receive_payement_vs_invoice(owner_id,rpid,from_doc_type_id,sbid,currency_id,ex_rate,payment,soid,created_by) "
                                               + "values(" + gVar.gstrOwnerID + ","
                                               + sysConst.DefaultID + ","
                                               + gVar.VoucherType.DepositDeduction.ToString() + ","
                                               + "@sbid," + intCurrencyID.ToString() + ",@ex_rate,"
                                               + gFun.StandardSQLNumber(decDepositDeduction.ToString()) + "," //payment
                                               + "@soid," + gVar.gUser.UserID + ")";

                                // At least one inserted row is required, otherwise the method
                                // returns -1 without recomputing the received amount.
                                intResult = await ExecuteParamNonQueryAsync(strSQL, tran, dicParams);
                                if (intResult <= 0)
                                {
                                    return -1;
                                }

                            }

                        }

                    }

                }

                if (blnUpdateAmountReceive)
                {
                    // An empty or null sbid skips the recalculation, and a negative result from
                    // UpdateSalesAmountReceived is reported as -1.
                    if (strSbid != null && strSbid.Length > 0)
                    {
                        intResult = await UpdateSalesAmountReceived(msgId, strSbid, tran);
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message is shown to the user and -1 is returned; the transaction
                // is left for the caller to roll back.
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }

        #endregion

        /// <summary>
        /// Runs a parameterised non-query, possibly a batch of statements, and returns the
        /// affected-row count reported for the whole command.
        /// </summary>
        private static async Task<int> ExecuteParamNonQueryAsync(string strSQL, MySqlTransaction tran, Dictionary<string, object> dicParams)
        {
            // With a transaction the command runs on that transaction's connection; without one a
            // new open connection is taken from MySqlUtil and released in the finally block.
            MySqlConnection conn = tran != null ? tran.Connection : await MySqlUtil.GetOpenConnectionAsync();
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(strSQL, conn, tran))
                {
                    // Every dictionary entry is bound even if the SQL text does not reference it,
                    // and null values become DBNull.Value.
                    foreach (KeyValuePair<string, object> kv in dicParams)
                    {
                        cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
                    }
                    return await cmd.ExecuteNonQueryAsync();
                }
            }
            finally
            {
                // Only a connection this helper opened itself is disposed; a transaction's
                // connection stays open for the caller.
                if (tran == null && conn != null)
                {
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row as a string, or null when the query yields no
        /// row or a database NULL, using the same connection rule as ExecuteParamNonQueryAsync.
        /// </summary>
        private static async Task<string> GetParamSingleValueAsync(string strSQL, MySqlTransaction tran, Dictionary<string, object> dicParams)
        {
            MySqlConnection conn = tran != null ? tran.Connection : await MySqlUtil.GetOpenConnectionAsync();
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(strSQL, conn, tran))
                {
                    foreach (KeyValuePair<string, object> kv in dicParams)
                    {
                        cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
                    }
                    object oValue = await cmd.ExecuteScalarAsync();
                    return (oValue == null || oValue == DBNull.Value) ? null : oValue.ToString();
                }
            }
            finally
            {
                if (tran == null && conn != null)
                {
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Scans the rows in order and returns payment_id from the first row whose from_doc_id
        /// parses to intID; for rows with ids 5 and 9 and intID 9 it returns the second row's
        /// payment_id. It returns null when no row matches or when a from_doc_id cannot be parsed
        /// as an int.
        /// </summary>
        public static string GetPaymentIDFromDatable(DataTable dtbl, int intID)
        {
            string strNo = null;
            try
            {
                for (int i = 0; i < dtbl.Rows.Count; i++)
                {
                    if (int.Parse(dtbl.Rows[i]["from_doc_id"].ToString()) == intID)
                    {
                        strNo = dtbl.Rows[i]["payment_id"].ToString();
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strNo;
        }
        /// <summary>
        /// Same first-match scan as GetPaymentIDFromDatable, returning receipt_id instead; null
        /// when nothing matches or parsing fails.
        /// </summary>
        public static string GetRPIDFromDatable(DataTable dtbl, int intID)
        {
            string strNo = null;
            try
            {
                for (int i = 0; i < dtbl.Rows.Count; i++)
                {
                    if (int.Parse(dtbl.Rows[i]["from_doc_id"].ToString()) == intID)
                    {
                        strNo = dtbl.Rows[i]["receipt_id"].ToString();
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strNo;
        }

        /// <summary>
        /// Deletes a sales receipt set by receipt id and returns the affected-row count for the
        /// batch; a null id returns 1 without touching the database, and an exception returns 0.
        /// </summary>
        private static async Task<int> DeleteSalesPayment(MySqlTransaction tran, string strRpid, int intFromDocTypeID, string strFromDocID)
        {
            string strSQL;
            int intResult = 0;
            try
            {
                if (strRpid != null)
                {
                    strSQL = "delete from receipt  where receipt_id= ";
                    strSQL = strSQL + "@rpid and owner_id=" + gVar.gstrOwnerID;
                    strSQL = strSQL + ";";

                    strSQL = strSQL + "delete from money_io  where voucher_id=@rpid and voucher_type_id = " + gVar.VoucherType.Receipt.ToString() + " and owner_id=" + gVar.gstrOwnerID;
                    // The link row is only removed for order deposit, invoice and return sources;
                    // for other source types only the receipt and money_io rows are deleted.
                    if (intFromDocTypeID == gVar.VoucherType.SODeposit || intFromDocTypeID == gVar.VoucherType.Invoice || intFromDocTypeID == gVar.VoucherType.Return)
                    {
                        strSQL = strSQL + ";";

                        strSQL = strSQL + "delete from receive_payement_vs_invoice  where owner_id=" + gVar.gstrOwnerID + " and rpid=@rpid and from_doc_type_id= " + intFromDocTypeID.ToString();
                        // Deposits are linked through soid and invoices or returns through sbid,
                        // matching how SaveSalesPayment fills the link row.
                        if (intFromDocTypeID == gVar.VoucherType.SODeposit)
                        {
                            strSQL = strSQL + " and soid=@from_doc_id";
                        }
                        else if (intFromDocTypeID == gVar.VoucherType.Invoice || intFromDocTypeID == gVar.VoucherType.Return)
                        {
                            strSQL = strSQL + " and sbid=@from_doc_id";
                        }

                    }

                    // Both parameters are always bound; @from_doc_id is ignored by the SQL when no
                    // link-row delete was appended.
                    intResult = await ExecuteParamNonQueryAsync(strSQL, tran, new Dictionary<string, object>
                    {
                        { "@rpid", strRpid },
                        { "@from_doc_id", strFromDocID }
                    });

                }
                else
                {
                    intResult = 1;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return intResult;
            }

            return intResult;
        }

        /// <summary>
        /// Purchase-side counterpart of DeleteSalesPayment: removes the payment_bill row, its
        /// money_io row of the Payment voucher type and, for deposit, purchase and purchase-return
        /// sources, the make_payment_vs_receive_items link. A null id returns 1 and an exception
        /// returns 0.
        /// </summary>
        private static async Task<int> DeletePurchasePayment(MySqlTransaction tran, string strPaymentID, int intFromDocTypeID, string strFromDocID)
        {
            string strSQL;
            int intResult = 0;
            try
            {
                if (strPaymentID != null)
                {
                    strSQL = "delete from payment_bill  where payment_id= ";
                    strSQL = strSQL + "@payment_id and owner_id=" + gVar.gstrOwnerID;
                    strSQL = strSQL + ";";

                    strSQL = strSQL + "delete from money_io  where voucher_id=@payment_id and voucher_type_id = " + gVar.VoucherType.Payment.ToString() + " and owner_id=" + gVar.gstrOwnerID;
                    if (intFromDocTypeID == gVar.VoucherType.PODeposit || intFromDocTypeID == gVar.VoucherType.Purchase || intFromDocTypeID == gVar.VoucherType.PurchaseReturn)
                    {
                        strSQL = strSQL + ";";

                        strSQL = strSQL + "delete from make_payment_vs_receive_items  where owner_id=" + gVar.gstrOwnerID + " and payment_id=@payment_id and from_doc_type_id= " + intFromDocTypeID.ToString();
                        // Purchase-order deposits are matched through poid, while purchases and
                        // purchase returns are matched through piid.
                        if (intFromDocTypeID == gVar.VoucherType.PODeposit)
                        {
                            strSQL = strSQL + " and poid=@from_doc_id";
                        }
                        else if (intFromDocTypeID == gVar.VoucherType.Purchase || intFromDocTypeID == gVar.VoucherType.PurchaseReturn)
                        {
                            strSQL = strSQL + " and piid=@from_doc_id";
                        }
                    }

                    intResult = await ExecuteParamNonQueryAsync(strSQL, tran, new Dictionary<string, object>
                    {
                        { "@payment_id", strPaymentID },
                        { "@from_doc_id", strFromDocID }
                    });

                }
                else
                {
                    intResult = 1;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return intResult;
            }

            return intResult;
        }

        /// <summary>
        /// Maps a date string to the first day of its month, so a date on the 17th yields the 1st
        /// of the same month and year. The result is in gFun.FormatDate form by default or the
        /// current culture's short date otherwise, and null if the string cannot be converted.
        /// </summary>
        public static string GetAccountPeriod(string strDate, Boolean blnFormatSQLStandard = true)
        {
            string strAccountPeriod = null;
            try
            {
                DateTime oDate = gFun.StrToDate(strDate);
                DateTime oAccountPeriod = new DateTime(oDate.Year, oDate.Month, 1);
                if (blnFormatSQLStandard)
                {
                    strAccountPeriod = gFun.FormatDate(oAccountPeriod);
                }
                else
                {
                    strAccountPeriod = oAccountPeriod.ToShortDateString();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strAccountPeriod;
        }


        /// <summary>
        /// Returns false as soon as any inventory-tracked line shows a negative small-unit
        /// inventory after stock is read, optionally naming that line's row number and goods code.
        /// It returns true when negative inventory is allowed, when every tracked line is
        /// non-negative, or when an exception is caught.
        /// </summary>
        public static async Task<bool> CanContinueIfExceedInventory(MySqlTransaction tran, ObservableCollection<GoodsChoseClass> mcolGoodsChose, Boolean blnShowMsg = true)
        {
            Boolean blnCanContinue = true;
            try
            {
                if (gVar.SysPara.AllowNegativeInventory)
                {
                    blnCanContinue = true;
                    return blnCanContinue;
                }

                // Inventory is read into the collection returned by CopymcolGoodsChose, not into
                // the collection the caller passed in.
                ObservableCollection<GoodsChoseClass> mcolGoodsChose_copy = CopymcolGoodsChose(mcolGoodsChose);

                // The stock read runs inside the caller's transaction, so it sees rows that
                // transaction has already written.
                await InventoryClass.ReadAllInventoryForChoseGoods(mcolGoodsChose_copy, true, null, null, tran);

                int i;
                for (i = 0; i < mcolGoodsChose_copy.Count; i++)
                {
                    //只检查跟踪库存的商品
                    if (mcolGoodsChose_copy[i].TrackInventory == gVar.YesNo.Yes)
                    {
                        // Lines not marked as tracking inventory are skipped, so a negative figure
                        // on them never blocks.
                        if (decimal.Parse(mcolGoodsChose_copy[i].InventorySmallUnit) < decimal.Zero)
                        {
                            if (blnShowMsg)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30245") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose_copy[i].RowNo + "\n" + gFun.ReadTextFromLanguage("30213") + mcolGoodsChose_copy[i].GoodsCode);
                            }
                            blnCanContinue = false;
                            return blnCanContinue;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnCanContinue;

        }

        /// <summary>
        /// Fills the combo box with a blank first entry followed by entries with ids "10" and "11";
        /// the first entry's text is taken from a different language key when the international
        /// edition flag is set.
        /// </summary>
        public static void LoadSBVoucherType(ComboBox cboDocType)
        {
            try
            {
                string strSL;
                List<IDTextClass> olist = new List<IDTextClass>();
                olist.Clear();

                // The blank item with null id and text lets the box show no document type
                // selected.
                olist.Add(new IDTextClass { id = null, text = null });

                if (gVar.gblnIsInstalledInternationalSW)
                {
                    strSL = gFun.ReadTextFromLanguage("10937");
                }
                else
                {
                    strSL = gFun.ReadTextFromLanguage("20414");
                }
                olist.Add(new IDTextClass { id = "10", text = strSL });
                olist.Add(new IDTextClass { id = "11", text = gFun.ReadTextFromLanguage("20416") });


                cboDocType.ItemsSource = olist;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// 将字符串转化成一个安全的Windows文件名（过滤掉文件名中不允许的字符）
        /// </summary>
        /// <param name="input">原始字符串</param>
        /// <param name="replaceWith">替换字符串，会将所有非法字符替换为这个字符串。默认空格</param>
        /// <returns>一个安全的、可以用来安全的创建文件或者目录的字符串</returns>
        public static string ToSafeFileName(string input, string replaceWith = " ")
        {
            // Null, empty or whitespace-only input returns an empty string before any replacement
            // is done.
            if (string.IsNullOrWhiteSpace(input))
                return string.Empty;

            // 获取系统不允许的文件名字符列表
            var invalidChars = Path.GetInvalidFileNameChars();
            string result = input;

            // 逐个替换非法字符
            foreach (var invalidChar in invalidChars)
            {
                // Each invalid character is replaced in turn, so "a<>b" with replaceWith "_" first
                // becomes "a__b" before the collapse step.
                result = result.Replace(invalidChar.ToString(), replaceWith);
            }

            // 折叠连续的替换字符（如: "A:B"->"A  B" -> "A B"）
            result = Regex.Replace(result, Regex.Escape(replaceWith) + "{2,}", replaceWith);

            // 修剪头尾的空白字符
            result = result.Trim();

            // Trim removes only whitespace, so a non-space replaceWith that ends up at either end
            // of the result is kept.
            return result;
        }

        /// <summary>
        /// Offers a blank entry plus the internal stock-out and stock-in voucher types, using the
        /// voucher type constants as ids.
        /// </summary>
        public static void LoadInternalDocType(ComboBox cboDocType)
        {
            try
            {

                List<IDTextClass> olist = new List<IDTextClass>();
                olist.Clear();

                olist.Add(new IDTextClass { id = null, text = null });
                olist.Add(new IDTextClass { id = gVar.VoucherType.StockOutInternal.ToString(), text = gFun.ReadTextFromLanguage("20603") });
                olist.Add(new IDTextClass { id = gVar.VoucherType.StockInInternal.ToString(), text = gFun.ReadTextFromLanguage("20601") });

                cboDocType.ItemsSource = olist;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Offers a blank entry plus the ids "105" and "106" with their language texts.
        /// </summary>
        public static void LoadPurchaseVoucherType(ComboBox cboDocType)
        {
            try
            {
                List<IDTextClass> olist = new List<IDTextClass>();
                olist.Clear();

                olist.Add(new IDTextClass { id = null, text = null });
                olist.Add(new IDTextClass { id = "105", text = gFun.ReadTextFromLanguage("20506") });
                olist.Add(new IDTextClass { id = "106", text = gFun.ReadTextFromLanguage("20508") });

                cboDocType.ItemsSource = olist;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// 读取排序
        /// </summary>
        /// <param name="cbo">combobox</param>
        /// <param name="intDefaultSort">默认排序</param>
        public static void LoadSort(ComboBox cbo, int intDefaultSort = 1)
        {
            // Offers the descending and ascending sort constants as ids, then preselects
            // intDefaultSort, which defaults to 1.
            try
            {
                List<IDTextClass> olist = new List<IDTextClass>();
                olist.Clear();

                olist.Add(new IDTextClass { id = sysConst.DescSort.ToString(), text = gFun.ReadTextFromLanguage("11187") });
                olist.Add(new IDTextClass { id = sysConst.AscSort.ToString(), text = gFun.ReadTextFromLanguage("11186") });

                cbo.ItemsSource = olist;
                cbo.SelectedValue = intDefaultSort;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// A user may see costs when either their view-cost flag or their admin flag equals
        /// YesNo.Yes.
        /// </summary>
        public static Boolean CanViewCost()
        {
            if (gVar.gUser.ViewCost == gVar.YesNo.Yes || gVar.gUser.IsAdmin == gVar.YesNo.Yes)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 将下拉框选择的时、分、秒加到日期上
        /// </summary>
        /// <param name="oDate"></param>
        /// <param name="cboHour"></param>
        /// <param name="cboMinute"></param>
        /// <param name="cboSecond"></param>
        /// <returns></returns>
        public static string AddSpecifyTimeToDate(DateTime oDate, ComboBox cboHour, ComboBox cboMinute, ComboBox cboSecond)
        {
            // Keeps only the year, month and day of oDate and sets the time from the three combo
            // boxes' selected values. If a box has no selection or a value is not a valid hour,
            // minute or second, the exception is shown and null is returned.
            string strNewDate = null;
            try
            {
                strNewDate = gFun.FormatDateTime(new DateTime(oDate.Year, oDate.Month, oDate.Day,
                    int.Parse(cboHour.SelectedValue.ToString()), int.Parse(cboMinute.SelectedValue.ToString()), int.Parse(cboSecond.SelectedValue.ToString())), false, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strNewDate;
        }

        /// <summary>
        /// Adds the given time span to oDate, so any time already on oDate is kept: 08:00 plus 2,
        /// 0, 0 gives 10:00. A span beyond 24 hours moves the result into a later day.
        /// </summary>
        public static string AddSpecifyTimeToDate(DateTime oDate, int intHour, int intMinute, int intSecond)
        {
            string strNewDate = null;
            try
            {
                TimeSpan ts = new TimeSpan(intHour, intMinute, intSecond);
                strNewDate = gFun.FormatDateTime(oDate + ts, false, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strNewDate;
        }
        /// <summary>
        /// Same calculation as the integer overload of AddSpecifyTimeToDate: the span is added on
        /// top of oDate's existing time of day.
        /// </summary>
        public static string AddTimeToDate(DateTime oDate, int intHour, int Minute, int intSecond)
        {
            string strNewDate = null;
            try
            {
                TimeSpan ts = new TimeSpan(intHour, Minute, intSecond);
                strNewDate = gFun.FormatDateTime(oDate + ts, false, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strNewDate;
        }

        /// <summary>
        /// Adds the current local time of day to oDate, so a midnight date becomes that date at the
        /// present clock time.
        /// </summary>
        public static string AddSystemTimeToDate(DateTime oDate)
        {
            string strNewDate = null;
            try
            {
                strNewDate = gFun.FormatDateTime(oDate + DateTime.Now.TimeOfDay, false, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strNewDate;
        }

        /// <summary>
        /// Determine the VoucherTypeName
        /// </summary>
        /// <param name="intVoucherTypeID"></param>
        /// <returns></returns>
        public static string GetVoucherTypeName(int intVoucherTypeID)
        {
            // Maps a voucher type id to its display name from the language table; unknown ids get
            // a generic text, and the invoice name depends on the international edition flag.
            string strName = "";
            try
            {
                switch (intVoucherTypeID)
                {
                    case gVar.VoucherType.SalesOrder:
                        strName = gFun.ReadTextFromLanguage("20412");
                        break;
                    case gVar.VoucherType.Invoice:
                        if (gVar.gblnIsInstalledInternationalSW)
                        {
                            strName = gFun.ReadTextFromLanguage("10820");
                        }
                        else
                        {
                            strName = gFun.ReadTextFromLanguage("20414");
                        }

                        break;
                    case gVar.VoucherType.Return:
                        strName = gFun.ReadTextFromLanguage("20416");
                        break;
                    case gVar.VoucherType.PurchaseOrder:
                        strName = gFun.ReadTextFromLanguage("20504");
                        break;
                    case gVar.VoucherType.Purchase:
                        strName = gFun.ReadTextFromLanguage("20506");
                        break;
                    case gVar.VoucherType.PurchaseReturn:
                        strName = gFun.ReadTextFromLanguage("20508");
                        break;
                    case gVar.VoucherType.Transfer:
                        strName = gFun.ReadTextFromLanguage("20607");
                        break;
                    case gVar.VoucherType.StockCount:
                        strName = gFun.ReadTextFromLanguage("20605");
                        break;
                    case gVar.VoucherType.StockInInternal:
                        strName = gFun.ReadTextFromLanguage("20601");
                        break;
                    case gVar.VoucherType.StockOutInternal:
                        strName = gFun.ReadTextFromLanguage("20603");
                        break;
                    default:
                        strName = gFun.ReadTextFromLanguage("11085");
                        break;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strName;

        }
        public static string GetDocTypeNameByMsgID(int msgId)
        {
            // Maps a message id to its display name from the language table, falling back to the
            // same generic text as GetVoucherTypeName for unknown ids.
            string strName = "";
            try
            {
                switch (msgId)
                {
                    case MsgId.Quotation:
                        strName = gFun.ReadTextFromLanguage("20411");
                        break;
                    case MsgId.SalesOrder:
                        strName = gFun.ReadTextFromLanguage("20412");
                        break;
                    case MsgId.BillOfSale:
                        strName = gFun.ReadTextFromLanguage("20414");
                        break;
                    case MsgId.SaleReturn:
                        strName = gFun.ReadTextFromLanguage("20416");
                        break;
                    case MsgId.CashSale:
                        strName = gFun.ReadTextFromLanguage("10820");
                        break;
                    case MsgId.Receipt:
                        strName = gFun.ReadTextFromLanguage("11572");
                        break;
                    case MsgId.DeliveryNote:
                        strName = gFun.ReadTextFromLanguage("10622");
                        break;
                    case MsgId.PurchaseOrder:
                        strName = gFun.ReadTextFromLanguage("20504");
                        break;
                    case MsgId.WarehouseReceipt:
                        strName = gFun.ReadTextFromLanguage("20506");
                        break;
                    case MsgId.PurchaseReturn:
                        strName = gFun.ReadTextFromLanguage("20508");
                        break;
                    case MsgId.InventoryTransfer:
                        strName = gFun.ReadTextFromLanguage("20607");
                        break;
                    case MsgId.InventoryCount:
                        strName = gFun.ReadTextFromLanguage("20605");
                        break;
                    case MsgId.EmployeeReturnsGoods:
                        strName = gFun.ReadTextFromLanguage("20601");
                        break;
                    case MsgId.GoodsRequisition:
                        strName = gFun.ReadTextFromLanguage("20603");
                        break;
                    case MsgId.CustomerStatement:
                        strName = gFun.ReadTextFromLanguage("20428");
                        break;
                    case MsgId.SupplierStatement:
                        strName = gFun.ReadTextFromLanguage("20514");
                        break;
                    case MsgId.ReceivePayment:
                        strName = gFun.ReadTextFromLanguage("20700");
                        break;
                    case MsgId.MakePayment:
                        strName = gFun.ReadTextFromLanguage("20702");
                        break;
                    case MsgId.Picking:
                        strName = gFun.ReadTextFromLanguage("10967");
                        break;
                    default:
                        strName = gFun.ReadTextFromLanguage("11085");
                        break;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strName;

        }

        /// <summary>
        /// 返回已被使用的 GoodsID
        /// </summary>
        public static async Task<HashSet<string>> GetUsedGoodsIds(string strAllGoodsIDs, MySqlConnection conn = null)
        {
            // 初始化结果集
            var usedSet = new HashSet<string>();
            // Set only when this method opened the connection itself, so the finally block never
            // disposes a connection supplied by the caller.
            MySqlConnection useConn = null;
            Boolean blnNeedDispose = false;
            try
            {
                // 将每个商品ID作为参数传入
                List<string> lstParamNames = new List<string>();
                List<MySqlParameter> lstParams = new List<MySqlParameter>();
                // The comma list is split, each piece is trimmed of spaces and surrounding single
                // or double quotes, and empty pieces are dropped; "'12', 34,," yields @goods_id0 =
                // 12 and @goods_id1 = 34.
                foreach (string strID in (strAllGoodsIDs ?? string.Empty).Split(','))
                {
                    string strTrimmedID = strID.Trim().Trim('\'', '"').Trim();
                    if (strTrimmedID.Length > 0)
                    {
                        string strParamName = "@goods_id" + lstParamNames.Count.ToString();
                        lstParamNames.Add(strParamName);
                        lstParams.Add(new MySqlParameter(strParamName, strTrimmedID));
                    }
                }
                // With no usable ids the empty set is returned without opening a connection or
                // querying.
                if (lstParamNames.Count <= 0)
                {
                    return usedSet;
                }
                string strInList = string.Join(",", lstParamNames);

                //使用外部传入的连接；否则自己创建新连接
                if (conn != null)
                {
                    useConn = conn;
                }
                else
                {
                    useConn = await MySqlUtil.GetOpenConnectionAsync();
                    blnNeedDispose = true;
                }
                string strSQL;

                // The same parameter list is reused in all four subqueries, so an id counts as
                // used if it appears in any of sq_detail, so_detail, po_detail or stock_io; the
                // outer DISTINCT removes duplicates across the tables.
                strSQL = "select DISTINCT goods_id from ( "
                       + "select distinct goods_id FROM sq_detail WHERE goods_id in (" + strInList + ") "
                       + "UNION ALL "
                       + " select distinct goods_id FROM so_detail WHERE goods_id in (" + strInList + ") "
                       + "UNION ALL "
                       + " select distinct goods_id FROM po_detail WHERE goods_id in (" + strInList + ") "
                       + "UNION ALL "
                       + " select distinct goods_id FROM stock_io WHERE goods_id in (" + strInList + ")) AS used ";

                //using：方法结束或抛出异常时，自动释放命令对象
                using (MySqlCommand cmd = new MySqlCommand(strSQL, useConn))
                {
                    // Allows up to 100 seconds, since four tables are searched for the whole id
                    // list.
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddRange(lstParams.ToArray());

                    //using：Reader必须关闭，否则连接无法复用
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            // If an exception occurs partway, the ids collected so far are still
                            // returned after the message is shown.
                            usedSet.Add(dr["goods_id"].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // 若为自己创建的连接，彻底释放
                if (blnNeedDispose && useConn != null)
                {
                    useConn.Dispose();
                }
            }

            return usedSet;
        }

        /// <summary>
        /// 商品是否已被使用
        /// </summary>
        public static async Task<bool> GoodsIsUsed(string strAllGoodsIDs, bool blnShowMsg, MySqlConnection conn = null)
        {
            // True when at least one of the listed goods ids appears in any document or stock
            // table checked by GetUsedGoodsIds, optionally showing a message; false on no match or
            // on error.
            bool blnIsUsed = false;
            try
            {
                // 获取被使用过的产品ID
                var usedSet = await GetUsedGoodsIds(strAllGoodsIDs, conn);

                // 判断是否有被使用的商品
                blnIsUsed = usedSet.Count >= 1;

                // 提示信息
                if (blnIsUsed && blnShowMsg)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30057"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnIsUsed;
        }

        /// <summary>
        /// Is there a folder for offline authentication?
        /// </summary>
        /// <returns></returns>
        public static Boolean ExistDirectoryOfflineAuth()
        {
            // Reports only whether the directory named by sysConst.DIR_NAME exists; errors are
            // shown and treated as not existing.
            Boolean blnExist = false;
            try
            {
                blnExist = System.IO.Directory.Exists(sysConst.DIR_NAME);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnExist;

        }

        public static void DeleteOfflineAuthFile()
        {
            try
            {
                // Deletes the directory together with all its files and subfolders; a missing
                // directory is not an error.
                string strDir = sysConst.DIR_NAME;

                if (Directory.Exists(strDir))
                {
                    Directory.Delete(strDir,true);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// load delivery way
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="blnRefershData">is refersh data before load</param>
        public static async Task LoadDeliveryWay(int msgId,ComboBox cbo, bool blnAddVoidItem = true, Boolean blnRefershData = false)
        {
            // Holds the previous selection only when the cached delivery table is rebuilt;
            // otherwise the selection is taken from the user's ini setting.
            string strOldValue = null;
            try
            {
                // Nothing is loaded or bound when delivery ways are disabled in the system
                // parameters.
                if(gVar.SysPara.EnabledDeliveryWay)
                {
                    if (blnRefershData == false)
                    {
                        if(gVar.dtblDeliveryMethods != null)
                        {
                            string strValue = await MySqlUtil.GetSingleValueAsync("select count(*) from delivery_way "
                                + " where owner_id = " + gVar.gstrOwnerID);

                            if(strValue == null || strValue.Length <= 0)
                            {
                                strValue = "0";
                            }
                            // The cached table carries one extra blank row at index 0, so its row
                            // count minus one is compared with the database count; any difference
                            // forces a reload.
                            if(gVar.dtblDeliveryMethods.Rows.Count - 1 != int.Parse(strValue))
                            {
                                blnRefershData = true;
                            }
                        }
                    }

                    if (blnRefershData || gVar.dtblDeliveryMethods == null || gVar.dtblDeliveryMethods.Rows.Count <= 0)
                    {
                        if (gVar.dtblDeliveryMethods != null)
                        {
                            gVar.dtblDeliveryMethods = null;
                        }
                        if (cbo.SelectedValue != null)
                        {
                            strOldValue = cbo.SelectedValue.ToString();
                        }

                        // The shared table is rebuilt from the database and a blank row is
                        // inserted first, which is why the count check above subtracts one.
                        gVar.dtblDeliveryMethods = await MySqlUtil.GetDataTableAsync("select distinct row_id,note from delivery_way "
                                + " where owner_id=" + gVar.gstrOwnerID + " order by row_id ");

                        DataRow dr = gVar.dtblDeliveryMethods.NewRow();        
                        gVar.dtblDeliveryMethods.Rows.InsertAt(dr, 0);
                    }

                    // Every combo box using delivery ways binds to the same cached table's
                    // DefaultView.
                    cbo.ItemsSource = gVar.dtblDeliveryMethods.DefaultView;
                    if (strOldValue != null)
                    {
                        cbo.SelectedValue = strOldValue;
                    }
                    else
                    {
                        cbo.SelectedValue = ReadIniByMsgIDAndUser(msgId, "DELIVERY_WAY");
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// 获取销售默认税率,过滤掉税率为0的情况
        /// </summary>
        /// <returns></returns>
        public static string GetDefaultSalesTaxRate()
        {
            // Starts at "0" so that an error before any assignment still returns a numeric-looking
            // rate.
            string strTaxRate = "0";
            try
            {
                if (gVar.SysPara.CanModifySalesTaxRate)
                {
                    // When users may change the sales tax rate, their saved rate under message id
                    // 8 is used; a non-numeric or zero value falls back to the system sales tax
                    // rate.
                    strTaxRate = ReadIniByMsgIDAndUser(8, sysConst.TAX_RATE_SALES, "0").ToString();
                    if (!gFun.IsDecimal(strTaxRate))
                    {
                        strTaxRate = "0";
                    }
                    if (decimal.Parse(strTaxRate) == decimal.Zero)
                    {
                        strTaxRate = gVar.SysPara.SalesTaxRate;
                    }
                }
                else
                {
                    strTaxRate = gVar.SysPara.SalesTaxRate;
                }

                if (strTaxRate != null)
                {
                    if (gFun.IsDecimal(strTaxRate))
                    {
                        // A numeric rate is reformatted by gFun.Thousands with the tax-rate
                        // decimal places, while a non-numeric system value is returned unchanged.
                        strTaxRate = gFun.Thousands(decimal.Parse(strTaxRate), gVar.SysPara.TaxRateDP);
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strTaxRate;
        }

        public static string ReadIniByMsgIDAndUser(int msgId, string strIniFieldName, string strDefault = sysConst.DefaultID)
        {
            // An exception returns sysConst.DefaultID rather than the caller's strDefault.
            string strValue = sysConst.DefaultID;
            try
            {
                // The section is the ini section prefix plus the user id, and the key is the field
                // name, a hyphen, the message-id prefix and the message id, so each user has
                // separate values per field and screen.
                strValue = gVar.giniLocal.ReadString(sysConst.INI_SECTION_PREFIXION
                    + gVar.gUser.UserID.ToString(), strIniFieldName + "-" + sysConst.INI_MSGID_PRIFIXION + msgId.ToString(), strDefault);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strValue;
        }

        public static Boolean WriteIniByMsgIDAndUser(int msgId, string strIniFieldName, string strValue)
        {
            // A null value is not written and returns false; otherwise it returns true after
            // writing under the same section and key scheme that ReadIniByMsgIDAndUser reads.
            Boolean blnResult = false;
            try
            {
                if (strValue != null)
                {
                    gVar.giniLocal.WriteString(sysConst.INI_SECTION_PREFIXION
                    + gVar.gUser.UserID.ToString(), strIniFieldName + "-" + sysConst.INI_MSGID_PRIFIXION + msgId.ToString(), strValue);
                    blnResult = true;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        public static Boolean WriteIniDateRange(int msgId, string strDateRangeID, string strDateFrom = null, string strDateTo = null)
        {
            // The range type is always stored once it is non-null, but start and end dates are
            // stored only when the type parses to the CUSTOM range. A type string that is not an
            // integer throws after the type was written, so the method returns false with that
            // value already saved.
            Boolean blnResult = false;
            try
            {
                if (strDateRangeID != null)
                {
                    gVar.giniLocal.WriteString(sysConst.INI_SECTION_PREFIXION
                    + gVar.gUser.UserID.ToString(), "DATE_RANGE_TYPE"
                    + "-" + sysConst.INI_MSGID_PRIFIXION + msgId.ToString(), strDateRangeID);

                    if (int.Parse(strDateRangeID) == gVar.DateRangeCompareType.CUSTOM)
                    {
                        if (strDateFrom != null)
                        {
                            gVar.giniLocal.WriteString(sysConst.INI_SECTION_PREFIXION
+ gVar.gUser.UserID.ToString(), sysConst.START_DATE
+ "-" + sysConst.INI_MSGID_PRIFIXION + msgId.ToString(), strDateFrom);
                        }

                        // An end date that is not a valid date is skipped entirely rather than
                        // stored.
                        if (strDateTo != null && gFun.IsDate(strDateTo))
                        {
                            // An end date equal to today is stored as an empty string instead of
                            // the date itself.
                            if (gFun.StrToDate(strDateTo).ToShortDateString().Equals(DateTime.Now.Date.ToShortDateString()))
                            {
                                strDateTo = "";
                            }
                            gVar.giniLocal.WriteString(sysConst.INI_SECTION_PREFIXION
+ gVar.gUser.UserID.ToString(), sysConst.END_DATE
+ "-" + sysConst.INI_MSGID_PRIFIXION + msgId.ToString(), strDateTo);
                        }
                    }

                    blnResult = true;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

    }
}
