/*
 * Migrates older sales payment records into the receipt-based layout inside a transaction that the
 * caller supplies. FixOldSalesDeposit turns order-deposit rows in money_io into receipts. It then
 * points those money_io rows at the new receipts and links each receipt to its order and bill in
 * receive_payement_vs_invoice. FixOldSalesThisPayment adds links for pickup receipts, creates
 * receipts, money_io entries and links for invoice or return payments still in the old form, then
 * recomputes received amounts and bill statuses. Both methods build multi-row INSERT statements in
 * batches of 500, stop with -1 at the first failed step and show exceptions in a message box.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using MySqlConnector;
using System.Threading.Tasks;

namespace seltalor.Util
{
    partial class DBClass
    {
        /// <summary>
        /// Static, so these values persist across calls and across both fix methods for the life of
        /// the process.
        /// </summary>
        private static ObservableCollection<DocNoClass> mcolMaxDolNoOfPayments = new ObservableCollection<DocNoClass>();
        private static bool mblnLoadedMaxNoOfPayments = false;
        private static bool mblnNeedInsertNewMaxNo = false;
        private static DataTable mdtblDocNoStartLetter = null;

        /// <summary>
        /// Converts each sales-order deposit in money_io with a positive paid amount into a
        /// receipt. The steps run in a fixed order: insert receipts, point money_io at them, read
        /// back receipt ids, insert deposit links, then fill in bill ids. Each step joins on rows
        /// the one before it wrote. Returns 1 when there is nothing to convert and -1 on any
        /// failure. Otherwise it returns the row count reported by the last statement.
        /// </summary>
        public static async Task<int> FixOldSalesDeposit(MySqlTransaction tran)
        {
            string sql = "";
            int intCount = 0;
            int intResult = 1;
            DataTable dtblOldDepositMoneyIO;
            DataTable dtblAllRPID;
            string strSqlHeader;
            string strDocDate;
            string strNewReceiptNo;
            string strAPSettlementID;
            string strRPID;
            string strSBID;
            System.DateTime dtmTime;
            
            try
            {
                // The join to so supplies the order's sales_id as payee and its soid. Ordering by
                // owner_id then row_id sets the order in which rows ask for new receipt numbers.
                sql = "select money_io.*,so.sales_id as payee_id,so.soid " +
                    " from money_io " +
                    " inner join so on so.owner_id=money_io.owner_id and so.soid=money_io.voucher_id " +
                    " where money_io.voucher_type_id=" + (int)gVar.VoucherType.SODeposit + " and money_io.paid>0 " +
                    " order by money_io.owner_id,money_io.row_id";

                dtblOldDepositMoneyIO = await MySqlUtil.GetDataTableAsync(sql, tran);
                // A null table means the query failed and returns -1. An empty table means nothing
                // needs converting and returns 1.
                if (dtblOldDepositMoneyIO == null) return -1;
                if (dtblOldDepositMoneyIO.Rows.Count == 0) return 1;


                //INSERT RECEIPT
                strSqlHeader = "insert into receipt(owner_id,customer_id,payee_id,voucher_no,voucher_date,account_period," +
                    "total_amount,payment_mode_id,from_doc_type,from_doc_id,created_by) values ";

                sql = "";
                intCount = 0;
                // Rows accumulate into one INSERT, and every 500th row flushes it. With 1,203
                // rows, statements of 500 and 500 run inside the loop and the remaining 203 run
                // after it.
                for (int intI = 0; intI <= dtblOldDepositMoneyIO.Rows.Count - 1; intI++)
                {
                    intCount += 1;
                    // The row's voucher_date becomes both the receipt's voucher_date and its
                    // account_period, and it is also passed to the number generator.
                    dtmTime = gFun.StrToDate(dtblOldDepositMoneyIO.Rows[intI]["voucher_date"].ToString());
                    strDocDate = gFun.FormatDate(dtmTime);
                  
                    // One new receipt number per row, requested for that row's owner and date. A
                    // null or empty result aborts the whole method with -1.
                    strNewReceiptNo = await GetNewDocNoOfPaymentFromMemory(tran, (int)gVar.VoucherType.Receipt, Int32.Parse(dtblOldDepositMoneyIO.Rows[intI]["owner_id"].ToString()), dtmTime);
                    if (strNewReceiptNo == null || strNewReceiptNo.Length <= 0) return -1;


                    strAPSettlementID = dtblOldDepositMoneyIO.Rows[intI]["settlement_account_id"].ToString();
                    // An empty settlement account is written as -1. Left blank, it would produce
                    // an empty slot in the VALUES list.
                    if (strAPSettlementID == null || strAPSettlementID.Length <= 0)
                    {
                        strAPSettlementID = "-1";
                    }

                    // intCount restarts at 0 after each flush, so the first row of each batch
                    // starts a fresh statement with the column header.
                    if (intCount == 1)
                    {
                        sql = strSqlHeader;
                    }
                    else
                    {
                        sql = sql + ",";
                    }

                    sql = sql + "(" + dtblOldDepositMoneyIO.Rows[intI]["owner_id"].ToString();
                    sql = sql + "," + dtblOldDepositMoneyIO.Rows[intI]["customer_supplier_id"].ToString();
                    sql = sql + "," + dtblOldDepositMoneyIO.Rows[intI]["payee_id"].ToString();
                    sql = sql + "," + gFun.SngQuote(strNewReceiptNo);
                    sql = sql + "," + gFun.SngQuote(strDocDate);
                    sql = sql + "," + gFun.SngQuote(strDocDate);
                    sql = sql + "," + gFun.StandardSQLNumber(dtblOldDepositMoneyIO.Rows[intI]["paid"].ToString());
                    sql = sql + "," + strAPSettlementID;
                    // from_doc_type and from_doc_id record the source order. The update and the
                    // read-back below find these receipts by that pair.
                    sql = sql + "," + (int)gVar.VoucherType.SODeposit;
                    sql = sql + "," + dtblOldDepositMoneyIO.Rows[intI]["soid"].ToString();
                    sql = sql + "," + dtblOldDepositMoneyIO.Rows[intI]["created_by"].ToString() + ")";

                    // A full batch must report exactly as many inserted rows as values written.
                    // The tail batch after the loop is only checked for a negative result.
                    if (intCount >= 500)
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(sql, tran);
                        if (intResult != intCount)
                        {
                            return -1;
                        }
                        intCount = 0;
                        sql = "";
                    }
                }

                // Flushes the last partial batch, for example the final 203 of 1,203 rows. sql is
                // empty when the row count was an exact multiple of 500.
                if (dtblOldDepositMoneyIO.Rows.Count > 0 && sql.Length > 0)
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(sql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }


                if (dtblOldDepositMoneyIO.Rows.Count > 0)
                {
                    // Points each deposit money_io row at the receipt created from it and retypes
                    // the row as Receipt. The opening query selects only rows still typed as order
                    // deposits, so converted rows are not picked up by a later run.
                    sql = "update money_io " +
                            " inner join receipt on receipt.owner_id=money_io.owner_id  and receipt.from_doc_type=money_io.voucher_type_id and receipt.from_doc_id=money_io.voucher_id " +
                            " set money_io.voucher_type_id=" + (int)gVar.VoucherType.Receipt +
                            ",money_io.remark=" + gFun.SngQuote(gFun.ReadTextFromLanguage("11226")) +
                            ",money_io.voucher_id=receipt.receipt_id " +
                            " where money_io.voucher_type_id=" + (int)gVar.VoucherType.SODeposit;

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(sql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }



                    //READ ALL RECEIPT ID
                    sql = "select distinct receipt_id,from_doc_id from receipt " +
                        " where from_doc_type=" + (int)gVar.VoucherType.SODeposit;

                    dtblAllRPID = await MySqlUtil.GetDataTableAsync(sql, tran);
                    if (dtblAllRPID == null) return -1;


                    //INSERT INTO receive_payement_vs_invoice

                    strSqlHeader = "insert into receive_payement_vs_invoice(owner_id,rpid,from_doc_type_id,sbid,soid,payment,created_by) values ";

                    intCount = 0;
                    sql = "";
                    // A second pass over the same deposit rows, batched the same way, links each
                    // receipt to its order. sbid is written as -1 for now.
                    for (int intI = 0; intI <= dtblOldDepositMoneyIO.Rows.Count - 1; intI++)
                    {
                        intCount += 1;
                        if (intCount == 1)
                        {
                            sql = strSqlHeader;
                        }
                        else
                        {
                            sql = sql + ",";
                        }
                        strSBID = dtblOldDepositMoneyIO.Rows[intI]["soid"].ToString();
                        // Finds this order's receipt in the table read above. The money_io row's
                        // soid was the from_doc_id given to that receipt.
                        strRPID = sysFun.GetRPIDFromDatable(dtblAllRPID, Int32.Parse(strSBID));
                        sql = sql + "(" + dtblOldDepositMoneyIO.Rows[intI]["owner_id"].ToString();
                        sql = sql + "," + strRPID;
                        sql = sql + "," + (int)gVar.VoucherType.SODeposit;
                        sql = sql + ",-1," + strSBID;
                        sql = sql + "," + gFun.StandardSQLNumber(dtblOldDepositMoneyIO.Rows[intI]["paid"].ToString());
                        sql = sql + "," + dtblOldDepositMoneyIO.Rows[intI]["created_by"].ToString() + ")";

                        if (intCount >= 500)
                        {
                            intResult = await MySqlUtil.ExecuteNonQueryAsync(sql, tran);
                            // A full batch fails when fewer rows than values are reported.
                            if (intResult < intCount)
                            {
                                return -1;
                            }
                            intCount = 0;
                            sql = "";
                        }
                    }

                    if (sql.Length > 0)
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(sql, tran);
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }

                    // Replaces the -1 placeholder sbid with the bill whose owner and soid match;
                    // links with no matching bill keep -1. The soid>0 filter covers every link row
                    // in the table, not only those inserted here.
                    sql = "update receive_payement_vs_invoice " +
                        " inner join sb on receive_payement_vs_invoice.owner_id = sb.owner_id and receive_payement_vs_invoice.soid=sb.soid" +
                        " set receive_payement_vs_invoice.sbid=sb.sbid " +
                        " where receive_payement_vs_invoice.soid>0";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(sql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception yields -1 after the message box. Nothing here rolls back the
                // transaction.
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }

        /// <summary>
        /// Brings older invoice and return payments into the receipt layout. The order matters:
        /// optional pickup links first, then receipts, then money_io and link rows pointing at
        /// those receipts. After that the source rows are marked as handled, received amounts are
        /// recomputed, and finally every bill's status is set. allSbid gathers bill ids from both
        /// the pickup and payment passes. strAllRowIDMoneyIO gathers the money_io rows to mark.
        /// </summary>
        public static async Task<int> FixOldSalesThisPayment(MySqlTransaction tran)
        {
            string sql = "";
            string strHeaderVSInvoice = "";
            string strHeaderRP = "";
            string strHeaderMoneyIO = "";
            string strSqlVSInvoice = "";
            string strSqlRP = "";
            string strSqlMoneyIO = "";
            string allSbid = "";
            string strAllRowIDMoneyIO = "";
            int intCount = 0;
            System.DateTime dtmTime;
            DataTable dtblAllRPID;
            DataTable dtblOldSBPayment;
            DataTable dtblPickup;
            string strDocDate;
            string strRPID;
            string strNewRPNo;
            string strSBID;
            string strSBNo;
            string strAPSettlementID;
            string strCorporateID;
            string strRemark;
            string strAmount;
            int intResult = 1;
            decimal decPaid;
            try
            {
               
                allSbid = "";
              
                // Runs only when the license allows pickup. Each receipt sourced from a return
                // that has no return-type link row yet gets one, with the receipt's total as the
                // payment.
                if (gVar.gLicense.CanUsePickup == 1)
                {
                    //Read pick up
                    sql = "select receipt.*   from receipt" +
                        " where receipt.from_doc_type=" + (int)gVar.VoucherType.Return +
                        " and receipt.receipt_id not in (select receipt_id from receive_payement_vs_invoice where from_doc_type=" + (int)gVar.VoucherType.Return + ") ";

                    // A null result means the query failed and aborts. An empty result just moves
                    // on to the payment pass.
                    dtblPickup = await MySqlUtil.GetDataTableAsync(sql, tran);
                    if (dtblPickup == null) return -1;

                    if (dtblPickup.Rows.Count > 0)
                    {
                        //INSERT receive_payement_vs_invoice

                        strHeaderVSInvoice = "insert into receive_payement_vs_invoice(owner_id,rpid,from_doc_type_id,sbid,payment,created_by) values ";

                        intCount = 0;
                        strSqlVSInvoice = "";
                        for (int intI = 0; intI <= dtblPickup.Rows.Count - 1; intI++)
                        {
                            intCount += 1;
                            if (intCount == 1)
                            {
                                strSqlVSInvoice = strHeaderVSInvoice;
                            }
                            else
                            {
                                strSqlVSInvoice = strSqlVSInvoice + ",";
                            }

                            // The receipt's from_doc_id is used as the bill id. It is also
                            // appended to allSbid so its received amount is recomputed later.
                            strSBID = dtblPickup.Rows[intI]["from_doc_id"].ToString();
                            if (allSbid.Length > 0)
                            {
                                allSbid = allSbid + ",";
                            }
                            allSbid = allSbid + strSBID;
                            strRPID = dtblPickup.Rows[intI]["receipt_id"].ToString();

                            strSqlVSInvoice = strSqlVSInvoice + "(" + dtblPickup.Rows[intI]["owner_id"].ToString();
                            strSqlVSInvoice = strSqlVSInvoice + "," + strRPID;
                            strSqlVSInvoice = strSqlVSInvoice + "," + dtblPickup.Rows[intI]["from_doc_type"].ToString();
                            strSqlVSInvoice = strSqlVSInvoice + "," + strSBID;
                            strSqlVSInvoice = strSqlVSInvoice + "," + gFun.StandardSQLNumber(dtblPickup.Rows[intI]["total_amount"].ToString());
                            strSqlVSInvoice = strSqlVSInvoice + "," + dtblPickup.Rows[intI]["created_by"].ToString() + ")";

                            if (intCount >= 500)
                            {
                                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlVSInvoice, tran);
                                // A full batch of 500 must report exactly 500 inserted rows.
                                if (intResult != intCount)
                                {
                                    return -1;
                                }
                                intCount = 0;
                                strSqlVSInvoice = "";
                            }
                        }

                        if (strSqlVSInvoice.Length > 0)
                        {
                            intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlVSInvoice, tran);
                            if (intResult < 0)
                            {
                                return -1;
                            }
                        }
                    }
                }


                //create missing sb payment
                sql = "select money_io.owner_id,money_io.customer_supplier_id,sb.sales_id as payee_id,money_io.voucher_date," +
                    "money_io.paid ,money_io.settlement_account_id,money_io.voucher_type_id" +
                    ",money_io.voucher_id,money_io.created_by,money_io.row_id as row_id_money_io " +
                    ",sb.sbid,sb.soid  ";

                // sb_no is taken from invoice_no or voucher_no depending on the installation type,
                // and it feeds only the money_io remark below.
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    sql = sql + ",sb.invoice_no ";
                }
                else
                {
                    sql = sql + ",sb.voucher_no ";
                }
                sql = sql + " as sb_no ";

                sql = sql + " from money_io " +
                " inner join sb  on sb.owner_id=money_io.owner_id and sb.sbid=money_io.voucher_id " +
                " where money_io.voucher_type_id in (" + (int)gVar.VoucherType.Invoice + "," + (int)gVar.VoucherType.Return + ") and money_io.paid!=0 " +
                " and money_io.amount-money_io.paid=money_io.due_added " +//some payment is not yet insert into bp and rpa table,this that payment
                " and sb.this_collection!=0 " +//this that payment is not 0
                " order by money_io.owner_id,money_io.row_id";

                dtblOldSBPayment = await MySqlUtil.GetDataTableAsync(sql, tran);
                if (dtblOldSBPayment == null) return -1;

                strAllRowIDMoneyIO = "";

                // With no payment rows, the receipt, money_io and marking steps are skipped, but
                // the recomputation and status update below still run.
                if (dtblOldSBPayment.Rows.Count > 0)
                {
                    strHeaderRP = "insert into receipt(owner_id,customer_id,payee_id,voucher_no,voucher_date,account_period," +
                        "total_amount,payment_mode_id,from_doc_type,from_doc_id,created_by) values ";

                    intCount = 0;
                    // The first pass creates one receipt per selected row and collects the bill id
                    // and money_io row id as comma lists. A separator goes before every entry
                    // after the first, and allSbid may already hold pickup ids.
                    for (int intI = 0; intI <= dtblOldSBPayment.Rows.Count - 1; intI++)
                    {
                        intCount += 1;
                        if (allSbid.Length > 0)
                        {
                            allSbid = allSbid + ",";
                        }

                        if (strAllRowIDMoneyIO.Length > 0)
                        {
                            strAllRowIDMoneyIO = strAllRowIDMoneyIO + ",";
                        }
                        strSBID = dtblOldSBPayment.Rows[intI]["sbid"].ToString();
                        allSbid = allSbid + strSBID;
                        strAllRowIDMoneyIO = strAllRowIDMoneyIO + dtblOldSBPayment.Rows[intI]["row_id_money_io"].ToString();


                        dtmTime = gFun.StrToDate(dtblOldSBPayment.Rows[intI]["voucher_date"].ToString());
                        strDocDate = gFun.FormatDate(dtmTime);
                        // Numbers are requested row by row in owner and row_id order, before the
                        // row's VALUES entry is appended.
                        strNewRPNo = await GetNewDocNoOfPaymentFromMemory(tran, (int)gVar.VoucherType.Receipt, Int32.Parse(dtblOldSBPayment.Rows[intI]["owner_id"].ToString()), dtmTime);
                        if (strNewRPNo == null || strNewRPNo.Length <= 0) return -1;

                        if (intCount == 1)
                        {
                            strSqlRP = strHeaderRP;
                        }
                        else
                        {
                            strSqlRP = strSqlRP + ",";
                        }

                        strCorporateID = dtblOldSBPayment.Rows[intI]["payee_id"].ToString();
                        // payee_id comes from the bill's sales_id. When empty it becomes -1, like
                        // the settlement account below.
                        if (strCorporateID == null || strCorporateID.Length <= 0)
                        {
                            strCorporateID = "-1";
                        }

                        strAPSettlementID = dtblOldSBPayment.Rows[intI]["settlement_account_id"].ToString();
                        if (strAPSettlementID == null || strAPSettlementID.Length <= 0)
                        {
                            strAPSettlementID = "-1";
                        }

                        // from_doc_type keeps the row's invoice or return type. from_doc_id is its
                        // voucher_id, which the join made equal to the bill's sbid.
                        strSqlRP = strSqlRP + "(" + dtblOldSBPayment.Rows[intI]["owner_id"].ToString()
                                        + "," + dtblOldSBPayment.Rows[intI]["customer_supplier_id"].ToString()
                                        + "," + strCorporateID
                                        + "," + gFun.SngQuote(strNewRPNo)
                                        + "," + gFun.SngQuote(strDocDate)
                                        + "," + gFun.SngQuote(strDocDate)
                                        + "," + gFun.StandardSQLNumber(dtblOldSBPayment.Rows[intI]["paid"].ToString())
                                        + "," + strAPSettlementID
                                        + "," + dtblOldSBPayment.Rows[intI]["voucher_type_id"].ToString()
                                        + "," + dtblOldSBPayment.Rows[intI]["voucher_id"].ToString()
                                        + "," + dtblOldSBPayment.Rows[intI]["created_by"].ToString() + ")";

                        if (intCount >= 500)
                        {
                            intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlRP, tran);
                            if (intResult != intCount)
                            {
                                return -1;
                            }
                            intCount = 0;
                            strSqlRP = "";
                        }
                    }

                    // Flushes the remaining receipts that did not fill a batch of 500.
                    if (dtblOldSBPayment.Rows.Count > 0 && strSqlRP.Length > 0)
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlRP, tran);
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }

                    //READ ALL RECEIPT ID
                    sql = "select distinct receipt_id,from_doc_id from receipt " +
                        " where from_doc_type in (" + (int)gVar.VoucherType.Invoice + "," + (int)gVar.VoucherType.Return + ") " +
                        "and from_doc_id in (" + allSbid + ")";
                    
                    dtblAllRPID = await MySqlUtil.GetDataTableAsync(sql, tran);
                    if (dtblAllRPID == null) return -1;


                    //INSERT INTO receive_payement_vs_invoice AND UPDATE amount received

                    strHeaderMoneyIO = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date," +
                        "amount,paid,settlement_account_id,due_added,remark,created_by) values ";

                    strHeaderVSInvoice = "insert into receive_payement_vs_invoice(owner_id,rpid,from_doc_type_id,sbid,payment,created_by) values ";

                    intCount = 0;
                    strSqlMoneyIO = "";
                    strSqlVSInvoice = "";
                    // The second pass builds two statements in step: a money_io entry under the
                    // new receipt and a link row from receipt to bill. Both flush together every
                    // 500 rows, and each must report exactly 500.
                    for (int intI = 0; intI <= dtblOldSBPayment.Rows.Count - 1; intI++)
                    {
                        intCount += 1;
                        if (intCount == 1)
                        {
                            strSqlMoneyIO = strHeaderMoneyIO;
                            strSqlVSInvoice = strHeaderVSInvoice;
                        }
                        else
                        {
                            strSqlMoneyIO = strSqlMoneyIO + ",";
                            strSqlVSInvoice = strSqlVSInvoice + ",";
                        }

                        dtmTime = gFun.StrToDate(dtblOldSBPayment.Rows[intI]["voucher_date"].ToString());
                        // Unlike the receipt's date-only value, the money_io voucher_date is
                        // formatted with the time.
                        strDocDate = gFun.FormatDateTime(dtmTime);
                        int lngSBType = Int32.Parse(dtblOldSBPayment.Rows[intI]["voucher_type_id"].ToString());
                        // The new money_io entry gets amount 0, paid equal to the original paid
                        // value, and due_added equal to the negated absolute paid. Paid 150 gives
                        // due_added -150, and a return paid as -20 also gives -20.
                        decPaid = Math.Abs(decimal.Parse(dtblOldSBPayment.Rows[intI]["paid"].ToString()));
                        strAmount = gFun.StandardSQLNumber("-" + decPaid.ToString());
                        int lngDocID = Int32.Parse(dtblOldSBPayment.Rows[intI]["sbid"].ToString());
                        strSBNo = dtblOldSBPayment.Rows[intI]["sb_no"].ToString();
                        // The remark is built from the bill's type and its sb_no.
                        strRemark = sysFun.GetRemarkOfMoneyIO(lngSBType, strSBNo);


                        // Looks up the receipt created for this bill in the first pass.
                        strRPID = sysFun.GetRPIDFromDatable(dtblAllRPID, lngDocID);

                        strAPSettlementID = dtblOldSBPayment.Rows[intI]["settlement_account_id"].ToString();
                        if (strAPSettlementID == null || strAPSettlementID.Length <= 0)
                        {
                            strAPSettlementID = "-1";
                        }

                        //money_io
                        strSqlMoneyIO = strSqlMoneyIO + "(" + dtblOldSBPayment.Rows[intI]["owner_id"].ToString()
                                        + "," + dtblOldSBPayment.Rows[intI]["customer_supplier_id"].ToString()
                                        + "," + (int)gVar.VoucherType.Receipt
                                        + "," + strRPID
                                        + "," + gFun.SngQuote(strDocDate)
                                        + ",0," + gFun.StandardSQLNumber(dtblOldSBPayment.Rows[intI]["paid"].ToString())
                                        + "," + strAPSettlementID
                                        + "," + strAmount
                                        + "," + gFun.SngQuote(strRemark)
                                        + "," + dtblOldSBPayment.Rows[intI]["created_by"].ToString() + ")";


                        //receive_payement_vs_invoice
                        strSqlVSInvoice = strSqlVSInvoice + "(" + dtblOldSBPayment.Rows[intI]["owner_id"].ToString()
                                        + "," + strRPID
                                        + "," + dtblOldSBPayment.Rows[intI]["voucher_type_id"].ToString()
                                        + "," + dtblOldSBPayment.Rows[intI]["sbid"].ToString()
                                        + "," + gFun.StandardSQLNumber(dtblOldSBPayment.Rows[intI]["paid"].ToString())
                                        + "," + dtblOldSBPayment.Rows[intI]["created_by"].ToString() + ")";

                        if (intCount >= 500)
                        {
                            intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlMoneyIO, tran);
                            if (intResult != intCount)
                            {
                                return -1;
                            }

                            strSqlMoneyIO = "";

                            intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlVSInvoice, tran);
                            if (intResult != intCount)
                            {
                                return -1;
                            }

                            strSqlVSInvoice = "";

                            intCount = 0;
                        }
                    }

                    // Leftover money_io and link rows go out as two separate statements, money_io
                    // first.
                    if (dtblOldSBPayment.Rows.Count > 0 && strSqlMoneyIO.Length > 0)
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlMoneyIO, tran);
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }

                    if (strSqlVSInvoice.Length > 0)
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlVSInvoice, tran);
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }

                    //prevent duplicate insert
                    if (strAllRowIDMoneyIO != null && strAllRowIDMoneyIO.Length > 0)
                    {
                        // Setting due_added to amount makes amount - paid = due_added false for
                        // these rows while paid is non-zero, so the selection above skips them
                        // next time. With amount 100 and paid 40, the difference stays 60 but
                        // due_added becomes 100.
                        sql = "update money_io set due_added=amount " +
                                   "  where row_id in (" + strAllRowIDMoneyIO + ")";
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(sql, tran);
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }
                }

                if (allSbid != null && allSbid.Length > 0)
                {
                    // Runs before the status update below, which reads sb.amount_received. It gets
                    // every bill id from both the pickup and payment passes.
                    intResult = await sysFun.UpdateSalesAmountReceived((int)MsgId.BillOfSale, allSbid, tran);
                    if (intResult < 0)
                        return -1;
                }

                // Both branches set the status of every sb row, since there is no WHERE clause.
                // Received above a non-zero total gives SENT, equal gives HAD_BEEN_SETTLE (0 and 0
                // included), and a non-zero amount below the total gives partial. Otherwise the
                // status is kept when pickup is allowed and set to DRAFT when it is not. For a
                // total of 100, received 120, 100, 30 and 0 give SENT, settled, partial and the
                // fallback.
                if (gVar.gLicense.CanUsePickup == 1)
                {
                    sql = "update sb set status_id =case  when (amount_received >total_amount_after_discount and total_amount_after_discount!=0 && amount_received!=0)  then " +
                                (int)gVar.SBStatus.SENT +
                                " when amount_received=total_amount_after_discount then  " + //when total amount=0 then cannot follow here,it need to do next line
                                (int)gVar.SBStatus.HAD_BEEN_SETTLE +
                                " when (amount_received<total_amount_after_discount and amount_received!=0)   then " +
                                (int)gVar.SBStatus.HAD_BEEN_SETTLE_PARTIAL +
                                " else status_id  end";
                }
                else
                {
                    sql = "update sb set status_id =case  when (amount_received >total_amount_after_discount and total_amount_after_discount!=0 && amount_received!=0)  then " +
                           (int)gVar.SBStatus.SENT +
                           " when amount_received=total_amount_after_discount then  " + //when total amount=0 then cannot follow here,it need to do next line
                           (int)gVar.SBStatus.HAD_BEEN_SETTLE +
                           " when (amount_received<total_amount_after_discount and amount_received!=0)   then " +
                           (int)gVar.SBStatus.HAD_BEEN_SETTLE_PARTIAL +
                           " else " + (int)gVar.SBStatus.DRAFT + " end";
                }

                // On success, the row count from this update becomes the method's result.
                intResult = await MySqlUtil.ExecuteNonQueryAsync(sql, tran);
                if (intResult < 0)
                {
                    return -1;
                }
                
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
