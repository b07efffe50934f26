/*
 * One-off upgrade routines for the payment and receipt tables of the accounting database, each run
 * inside the MySqlTransaction the caller passes in. FixOldPurchaseThisPayment turns paid
 * purchase-invoice lines in money_io into payment_bill records, with matching money_io lines and
 * link rows. FixMultipleReceivePayment splits receipts that have several money_io lines into one
 * receipt per line. UpdateV130 adds unique indexes, and UpdateV131 creates and seeds a voucher
 * number counter table and sets db_version to 131. The fix routines build multi-row INSERT strings
 * and flush them every 500 rows; on failure every routine returns -1 or false and leaves rollback
 * to the caller.
 */
using System;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using AutoUpdaterDotNET;
using MySqlConnector;
using System.Threading.Tasks;

namespace seltalor.Util {
    partial class DBClass {
        //匯入月結前系統之付款明細(先開發票,再付款,付款和搜尋型態=應付帳款)
        public static async Task<int> FixOldPurchaseThisPayment(MySqlTransaction tran) {
            // Each header holds an INSERT column list; the matching strSql* string grows from it
            // into one multi-row VALUES statement.
            string strHeaderVSDoc = "";
            string strHeaderMakePayment = "";
            string strHeaderMoneyIO = "";

            string strSqlVSDoc = "";
            string strSqlMakePayment = "";
            string strSqlMoneyIO = "";

            // Comma-separated pi ids, one per selected row, used later inside IN (...) lists; a pi
            // with several matching money_io rows appears once for each row.
            string allPiid = "";

            // Comma-separated money_io row ids of the selected rows; their due_added is reset to
            // amount once the new records are written.
            string strAllRowIDMoneyIO = "";
            // Number of tuples in the current unflushed batch; it is reset to 0 after each 500-row
            // flush so that the next row starts a new statement with the header.
            int intCount = 0;

            int ret;

            // On success ret ends up holding the affected-row count of the final pi status update,
            // not a fixed 1.
            ret= 1;
            DataTable dtblAllPaymentID;
            try {
                allPiid = "";
                
                System.Data.DataTable dtblOldRIPayment;
                // Picks purchase money_io lines (voucher types 12 and 13) with a nonzero paid
                // amount where amount minus paid equals due_added, and whose pi has a nonzero
                // this_payment; pi.buyer_id is used as the payer.
                dtblOldRIPayment =await MySqlUtil.GetDataTableAsync("select money_io.owner_id,money_io.customer_supplier_id,pi.buyer_id as payer_id,money_io.voucher_date,money_io.paid "+
                    ",money_io.settlement_account_id,money_io.voucher_type_id,money_io.voucher_id,money_io.created_by,money_io.row_id as row_id_money_io "+
                    ",pi.piid, pi.voucher_no,pi.poid "+
                    " from money_io "+
                    " inner join pi "+
                    " on pi.owner_id=money_io.owner_id and pi.piid=money_io.voucher_id "+
                    " where money_io.voucher_type_id in (12,13) " +
                    " and money_io.paid!=0 " +
                    " and money_io.amount-money_io.paid=money_io.due_added " +
                    " and pi.this_payment!=0 "+
                    " order by money_io.owner_id,money_io.row_id",tran);
                // A null table means the query failed, so the routine stops with -1.
                if (dtblOldRIPayment == null)
                {
                    return -1;
                }
               
                int intI;
                string strDocDate;
                string strNewDocNo;
                string strSettlementAccountID;
                string strSql;
                strAllRowIDMoneyIO = "";
                // With no matching rows, both insert phases and the due_added reset are skipped,
                // but the pi status recalculation below still runs.
                if (dtblOldRIPayment.Rows.Count>0)
                {
                    //付款*******************************
                    strHeaderMakePayment = "insert into payment_bill(owner_id,supplier_id,payer_id,voucher_no,voucher_date,account_period"+
                        ",total_amount,payment_mode_id,from_doc_type,from_doc_id,created_by) values ";
                    intCount = 0;
                    for (intI = 0; intI < dtblOldRIPayment.Rows.Count; intI++)
                    {
                        intCount = intCount + 1;
                        if (allPiid.Length>0)
                        {
                            allPiid = allPiid + ",";
                        }
                        if (strAllRowIDMoneyIO.Length>0)
                        {
                            strAllRowIDMoneyIO = strAllRowIDMoneyIO + ",";
                        }
                        strSql= dtblOldRIPayment.Rows[intI]["piid"].ToString();
                        allPiid = allPiid + strSql;
                        strAllRowIDMoneyIO = strAllRowIDMoneyIO + dtblOldRIPayment.Rows[intI]["row_id_money_io"].ToString();

                        DateTime oDocDate;
                        oDocDate = gFun.StrToDate(dtblOldRIPayment.Rows[intI]["voucher_date"].ToString());
                        strDocDate = gFun.FormatDate(oDocDate);
                        // Each row gets a fresh payment voucher number for voucher type 21, keyed
                        // by owner and voucher date; a null or empty number aborts the whole
                        // routine with -1.
                        strNewDocNo = await GetNewDocNoOfPaymentFromMemory(tran, 21, int.Parse(dtblOldRIPayment.Rows[intI]["owner_id"].ToString()), oDocDate);
                        if (strNewDocNo == null || strNewDocNo.Length <= 0)
                        {
                            return -1;
                        }
                        strSql = dtblOldRIPayment.Rows[intI]["settlement_account_id"].ToString();
                        // DBNull.ToString() returns an empty string, so a missing settlement
                        // account is written as payment_mode_id -1.
                        if (strSql == null || strSql.Length <= 0)
                        {strSql = "-1";}
                        strSettlementAccountID = strSql;
                        // The first tuple of a batch carries the INSERT header, and later tuples
                        // are joined with a comma.
                        if (intCount == 1)
                        {
                            strSqlMakePayment= strHeaderMakePayment;
                        }
                        else
                        {
                            strSqlMakePayment = strSqlMakePayment + ",";
                        }
                        // Tuple order must match the header: voucher_date and account_period both
                        // get the same formatted date, total_amount is the paid amount, and
                        // from_doc_type and from_doc_id point back to the original voucher type
                        // and pi id.
                        strSqlMakePayment = strSqlMakePayment + "(" + dtblOldRIPayment.Rows[intI]["owner_id"].ToString() +
                                                      "," + dtblOldRIPayment.Rows[intI]["customer_supplier_id"].ToString() +
                                                      "," + dtblOldRIPayment.Rows[intI]["payer_id"].ToString() +
                                                       "," + gFun.SngQuote(strNewDocNo) +
                                                      "," + gFun.SngQuote(strDocDate) +
                                                      "," + gFun.SngQuote(strDocDate) +
                                                      "," + gFun.StandardSQLNumber(dtblOldRIPayment.Rows[intI]["paid"].ToString()) +
                                                      "," + strSettlementAccountID +
                                                      "," + dtblOldRIPayment.Rows[intI]["voucher_type_id"].ToString() +
                                                      "," + dtblOldRIPayment.Rows[intI]["voucher_id"].ToString() +
                                                       "," + dtblOldRIPayment.Rows[intI]["created_by"].ToString() + ")";
                        // Flushes at 500 tuples; for example, 1,200 rows run as statements of 500,
                        // 500 and 200, and each full batch must report exactly intCount inserted
                        // rows.
                        if (intCount >= 500)
                        {
                            ret = await MySqlUtil.ExecuteNonQueryAsync(strSqlMakePayment, tran);
                            if (ret != intCount)
                            {
                                return -1;
                            }
                            intCount = 0;
                            strSqlMakePayment = "";
                        }
                    }
                    // The remainder batch is checked only for a negative result, not for an exact
                    // row count.
                    if (dtblOldRIPayment.Rows.Count > 0 && strSqlMakePayment.Length>0)
                    {
                        ret = await MySqlUtil.ExecuteNonQueryAsync(strSqlMakePayment, tran);
                        if (ret < 0)
                        {
                            return -1;
                        }
                    }

                    //建立付款貨品*****************************************
                    strSql = "select distinct payment_id,from_doc_id from payment_bill " +
                         " where from_doc_type in (12,13) " +
                         " and from_doc_id in (" + allPiid + ")";
                    // Reads back payment ids keyed by from_doc_id, so each row can find its
                    // payment through sysFun.GetPaymentIDFromDatable; the filter is only on doc
                    // type 12 or 13 and the pi ids, so any payment_bill rows already linked to
                    // those pis are returned as well.
                    dtblAllPaymentID = await MySqlUtil.GetDataTableAsync(strSql, tran);
                    if (dtblAllPaymentID == null)
                    {
                        return -1;
                    }
                    strHeaderMoneyIO = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date,amount"+
                                 ",paid,settlement_account_id,due_added,remark,created_by) values ";
                    strHeaderVSDoc = "insert into make_payment_vs_receive_items(owner_id,payment_id,from_doc_type_id"+
                                        ",piid,payment,created_by) values ";
                    // Both statements gain one tuple per row at the same time, so a single counter
                    // drives the header, separator and flush for both.
                    intCount = 0;
                    strSqlMoneyIO = "";
                    strSqlVSDoc = "";
                    for (intI = 0; intI < dtblOldRIPayment.Rows.Count; intI++)
                    {
                        intCount = intCount + 1;
                        if (intCount == 1)
                        {
                            strSqlMoneyIO =strHeaderMoneyIO;
                            strSqlVSDoc = strHeaderVSDoc;
                        }
                        else
                        {
                            strSqlMoneyIO = strSqlMoneyIO + ",";
                            strSqlVSDoc = strSqlVSDoc + ",";
                        }
                        DateTime oDocDate;
                        oDocDate = gFun.StrToDate(dtblOldRIPayment.Rows[intI]["voucher_date"].ToString());
                        // This date uses FormatDateTime(oDocDate, false, false), while the
                        // payment_bill insert above used FormatDate.
                        strDocDate = gFun.FormatDateTime(oDocDate, false, false);
                        int intPaymentTypeID=int.Parse( dtblOldRIPayment.Rows[intI]["voucher_type_id"].ToString());
                        // due_added is always the negated absolute paid amount: paid 350 or -350
                        // gives d = 350 and the SQL number -350.
                        decimal d =Math.Abs(decimal.Parse(dtblOldRIPayment.Rows[intI]["paid"].ToString()));
                        string strAmountDueAdded = gFun.StandardSQLNumber("-" + d.ToString());
                        int intPiid = int.Parse(dtblOldRIPayment.Rows[intI]["piid"].ToString());
                        string strDocNo= dtblOldRIPayment.Rows[intI]["voucher_no"].ToString();
                        // The remark is built from the voucher type and the pi's voucher_no.
                        string strRemark=sysFun.GetRemarkOfMoneyIO(intPaymentTypeID,strDocNo);
                        // strPaymentID is spliced unquoted into both tuples, so it has to be a
                        // numeric id found in dtblAllPaymentID.
                        string strPaymentID = sysFun.GetPaymentIDFromDatable(dtblAllPaymentID,intPiid);
                        strSql = dtblOldRIPayment.Rows[intI]["settlement_account_id"].ToString();
                        if (strSql == null || strSql.Length <= 0)
                        { strSql = "-1"; }
                        strSettlementAccountID = strSql;

                        // The new money_io line has voucher type 21, voucher_id set to the payment
                        // id, amount 0, paid copied from the source row and the negative due_added
                        // computed above.
                        strSqlMoneyIO = strSqlMoneyIO + "(" + dtblOldRIPayment.Rows[intI]["owner_id"].ToString() +
                                            "," + dtblOldRIPayment.Rows[intI]["customer_supplier_id"].ToString() +
                                            ",21" +
                                            "," + strPaymentID +
                                            "," + gFun.SngQuote(strDocDate) +
                                            ",0,"+ gFun.StandardSQLNumber(dtblOldRIPayment.Rows[intI]["paid"].ToString()) +
                                            "," + strSettlementAccountID +
                                            "," + strAmountDueAdded +
                                            "," + gFun.SngQuote(strRemark) +
                                            "," + dtblOldRIPayment.Rows[intI]["created_by"].ToString() +
                                            ")";
                        // The link row ties the payment to its pi and records the paid amount as
                        // the payment.
                        strSqlVSDoc = strSqlVSDoc + "(" + dtblOldRIPayment.Rows[intI]["owner_id"].ToString() +
                                            "," + strPaymentID +
                                            "," + dtblOldRIPayment.Rows[intI]["voucher_type_id"].ToString() +
                                            "," + dtblOldRIPayment.Rows[intI]["piid"].ToString() +
                                            "," + gFun.StandardSQLNumber(dtblOldRIPayment.Rows[intI]["paid"].ToString()) +
                                            "," + dtblOldRIPayment.Rows[intI]["created_by"].ToString() +
                                            ")";
                        // The money_io batch is flushed before the link batch; both must insert
                        // exactly intCount rows, and then both strings and the counter restart.
                        if (intCount >= 500)
                        {
                            ret = await MySqlUtil.ExecuteNonQueryAsync(strSqlMoneyIO, tran);
                            if (ret != intCount)
                            {
                                return -1;
                            }
                            strSqlMoneyIO = "";
                            ret = await MySqlUtil.ExecuteNonQueryAsync(strSqlVSDoc, tran);
                            if (ret != intCount)
                            {
                                return -1;
                            }
                            strSqlVSDoc = "";

                            intCount = 0;
                        }
                    }
                    if (dtblOldRIPayment.Rows.Count > 0 && strSqlMoneyIO.Length>0)
                    {
                        ret = await MySqlUtil.ExecuteNonQueryAsync(strSqlMoneyIO, tran);
                        if (ret < 0)
                        {
                            return -1;
                        }
                    }
                    // The link batch is tested separately because it is emptied at the same points
                    // as the money_io batch.
                    if (strSqlVSDoc.Length > 0)
                    {
                        ret = await MySqlUtil.ExecuteNonQueryAsync(strSqlVSDoc, tran);
                        if (ret < 0)
                        {
                            return -1;
                        }
                    }
                    // Setting due_added to amount makes amount minus paid equal due_added only
                    // when paid is 0, and the select requires a nonzero paid, so these rows are
                    // not picked again on a rerun.
                    if (strAllRowIDMoneyIO != null && strAllRowIDMoneyIO.Length > 0)
                    {
                        ret = await MySqlUtil.ExecuteNonQueryAsync("update money_io set due_added=amount " +
                                                         " where row_id in (" + strAllRowIDMoneyIO + ")",tran);
                        if (ret < 0)
                        {
                            return -1;
                        }
                    }
                }

                if (allPiid!=null && allPiid.Length>0)
                {//建立貨到一付清的關係(payment_bill)
                    // Hands the pi id list with the constant 105 to
                    // sysFun.UpdatePurchaseAmountPaid; a negative result aborts.
                    ret =await sysFun.UpdatePurchaseAmountPaid(105, allPiid, tran);
                    if (ret < 0)
                    {
                        return -1;
                    }
                }

                //有退貨要檢查入.出庫金額和未結金額
                strSql = "update pi set status_id =" +
                    "case " +
                     " when (amount_paid >total_amount and total_amount!=0 && amount_paid!=0) " +
                     " then 4" +
                     " when amount_paid=total_amount then 2 " +
                     " when (amount_paid<total_amount and amount_paid!=0)  " +
                     " then 3" +
                     " else 0 end";

                // The status update has no WHERE clause, so every pi row is recalculated. With
                // total 1000: paid 1200 gives 4, paid 1000 gives 2, paid 400 gives 3 and paid 0
                // gives 0. With total 0: paid 0 gives 2, because equality is tested before the
                // else, and paid 50 gives 0.
                ret =await MySqlUtil.ExecuteNonQueryAsync(strSql,tran);
                if (ret < 0)
                {
                    return -1;
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown in a message box and turned into -1; the transaction is
                // left for the caller to handle.
                ret = -1;
                MessageBox.Show(ex.Message);
            }
            return ret;
        }

        //多筆實收付款:所有SO實收,PI付款的單一筆項目(原單一一對一實收付款)轉多筆實收付款作業
        public static async Task<int> FixMultipleReceivePayment(MySqlTransaction tran) {
            int ret;

            ret = 1;
            DataTable dtblMoneyIO;
            try {
                string strSql;
                // Finds receipt vouchers (type 20) that have money_io lines with amount 0, one row
                // per owner, type and voucher id.
                strSql = "select distinct owner_id,voucher_type_id,voucher_id,amount,count(voucher_id) "+
                        " from money_io "+
                        " where amount=0 "+
                        " and voucher_type_id=20" + " group by owner_id,voucher_type_id,voucher_id ";
                DataTable dtbl;
                dtbl = await MySqlUtil.GetDataTableAsync(strSql, tran);
                if (dtbl == null)
                {
                    return -1;
                }

                // Nothing to convert, so it returns 1 without running any statement.
                if (dtbl.Rows.Count==0)
                {//不須移轉
                    return 1;
                }
                
                
                //***********更新receipt金額和付款方式******************
                //把所有等於0(單一一對一實收付款,新作業是多筆實收付款)的單號,取收付款原始資料
                //**********建立更新資料**********
                string strAllreceiptID;
                strAllreceiptID = "";
                int intI;
                // Only the voucher ids go into the list, not the owners, so the next query matches
                // those ids under any owner.
                for (intI = 0; intI < dtbl.Rows.Count; intI++)
                {
                    if (strAllreceiptID.Length > 0)
                    {
                        strAllreceiptID = strAllreceiptID + ",";
                    }
                    strAllreceiptID = strAllreceiptID + dtbl.Rows[intI]["voucher_id"].ToString();
                }
                //*************搜尋money_io和receipt相關資料****************
                strSql = "select money_io.*,receipt.payee_id " +
                    " from  money_io " +
                    " inner join receipt " +
                    " on money_io.owner_id=receipt.owner_id and money_io.voucher_id=receipt.receipt_id " +
                    " where money_io.voucher_id in (" + strAllreceiptID + ") and money_io.voucher_type_id=20" +
                    " order by money_io.owner_id,money_io.voucher_id,money_io.row_id";
                // Pulls every type-20 money_io line of those receipts, not only the amount-0 ones,
                // with the receipt's payee_id; the sort keeps each receipt's lines consecutive
                // with the earliest row first, which the loop below depends on.
                dtblMoneyIO = await MySqlUtil.GetDataTableAsync(strSql, tran);
                string strSqlInsert;
                string strHeaderInsert;
                string strSqlUpdate;
                string strOwnerID;
                string strCSID;
                string strPayeeID;
                int intNewRPID;
                string strPaymentModeID;
                int intCountInsert = 0;
                int intCountUpdate = 0;
                string strNewDocNo;
                string strDocDate;
                DateTime oDocDate;

                strHeaderInsert = "insert into receipt(owner_id,customer_id,payee_id,voucher_no,voucher_date,account_period"+
                                ",total_amount,payment_mode_id,created_by,row_id_money_io) values ";
                strSqlInsert = "";
                strSqlUpdate = "";
                intCountInsert = 0;
                intCountUpdate = 0;
                // Starts at -1 so the first row is always treated as the start of a receipt.
                int intOldRPID = -1;
                // The first line of each receipt updates the existing receipt, and each later line
                // becomes a new receipt. For receipt 77 with lines paid 100, 50 and 30, receipt 77
                // gets total 100 and two new receipts get totals 50 and 30.
                for (intI = 0; intI < dtblMoneyIO.Rows.Count; intI++)
                {
                    intNewRPID = int.Parse(dtblMoneyIO.Rows[intI]["voucher_id"].ToString());
                    
                    // Rows are grouped by comparing voucher_id with the previous row only.
                    if (intNewRPID == intOldRPID)
                    {
                        intCountInsert = intCountInsert + 1;
                        if (intCountInsert==1)
                        {
                            strSqlInsert = strHeaderInsert;
                        }
                        else
                        {
                            strSqlInsert =strSqlInsert+ ",";
                        }
                        oDocDate = gFun.StrToDate(dtblMoneyIO.Rows[intI]["voucher_date"].ToString());
                       strDocDate= gFun.FormatDate(oDocDate);
                       
                        //*****相關資料
                        strOwnerID = dtblMoneyIO.Rows[intI]["owner_id"].ToString();
                        strCSID= dtblMoneyIO.Rows[intI]["customer_supplier_id"].ToString();
                        strPayeeID = dtblMoneyIO.Rows[intI]["payee_id"].ToString();
                        // New receipt numbers are drawn for voucher type 20, per owner and voucher
                        // date; an empty result aborts with -1.
                        strNewDocNo = await GetNewDocNoOfPaymentFromMemory(tran, 20, int.Parse(dtblMoneyIO.Rows[intI]["owner_id"].ToString()), oDocDate);

                        if (strNewDocNo == null || strNewDocNo.Length <= 0)
                        {
                            return -1;
                        }
                        strPaymentModeID = dtblMoneyIO.Rows[intI]["settlement_account_id"].ToString();
                        if (strPaymentModeID==null  || strPaymentModeID.Length<=0)
                        {
                            strPaymentModeID="-1";
                        }
                        // The last column, row_id_money_io, stores the originating money_io row so
                        // that the final statement can point that line at the new receipt.
                        strSqlInsert = strSqlInsert +"("+ strOwnerID +","+ strCSID +
                                                        "," + strPayeeID +
                                                        "," + gFun.SngQuote(strNewDocNo) +
                                                        "," + gFun.SngQuote(strDocDate) +
                                                        ","+ gFun.SngQuote(strDocDate) +
                                                        "," + gFun.StandardSQLNumber(dtblMoneyIO.Rows[intI]["paid"].ToString()) +
                                                        "," + strPaymentModeID + ",";
                        strSqlInsert = strSqlInsert +
                                                        dtblMoneyIO.Rows[intI]["created_by"].ToString() +"," +
                                                        dtblMoneyIO.Rows[intI]["row_id"].ToString() + ")";
                        // The insert batch is flushed at 500 tuples and must insert exactly that
                        // many rows.
                        if (intCountInsert >= 500)
                        {
                            ret = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran);
                            if (ret != intCountInsert)
                            {
                                return -1;
                            }
                            intCountInsert = 0;
                            strSqlInsert = "";
                        }
                    }

                    if (intNewRPID!=intOldRPID)
                    {//修改收付款***
                        // Update statements are joined with ";" and sent as one multi-statement
                        // command rather than as a VALUES list.
                        intCountUpdate = intCountUpdate + 1;
                        if (intCountUpdate >1)
                        {
                            strSqlUpdate=strSqlUpdate+";";
                        }
                        // Only the first line's paid amount and settlement account overwrite the
                        // original receipt; a missing account becomes -1.
                        strSqlUpdate = strSqlUpdate + "update receipt set total_amount=" +
                            gFun.StandardSQLNumber(dtblMoneyIO.Rows[intI]["paid"].ToString()) +
                            ",payment_mode_id=" + (dtblMoneyIO.Rows[intI]["settlement_account_id"].ToString().Length > 0 ? dtblMoneyIO.Rows[intI]["settlement_account_id"].ToString() : "-1") +
                            " where owner_id=" + dtblMoneyIO.Rows[intI]["owner_id"].ToString() +
                            " and receipt_id=" + dtblMoneyIO.Rows[intI]["voucher_id"].ToString();

                        // The flush expects the reported count to equal the number of UPDATE
                        // statements, that is one changed row per statement.
                        if (intCountUpdate >= 500)
                        {
                            ret = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran);
                            if (ret != intCountUpdate)
                            {
                                return -1;
                            }                            
                            intCountUpdate = 0;
                            strSqlUpdate = "";
                        }
                    }
                    // Remembers this voucher id so that the next row of the same receipt takes the
                    // insert branch.
                    intOldRPID = intNewRPID;
                }

                if (strSqlInsert.Length>0)
                {
                    ret = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran);
                    if (ret < 0)
                    {
                        return -1;
                    }
                }
                //mysql寫法***
                if (strSqlUpdate.Length > 0)
                {
                    ret = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran);
                    if (ret < 0)
                    {
                        return -1;
                    }
                }

                //********************update money_io**************
                strSql = "update money_io inner join receipt on receipt.owner_id=money_io.owner_id "+
                    " and receipt.row_id_money_io=money_io.row_id  "+
                    " set money_io.voucher_id=receipt.receipt_id " +
                    " where money_io.voucher_type_id=20" +
                    " and receipt.row_id_money_io>0";
                // Repoints each type-20 money_io line to the receipt whose row_id_money_io names
                // it; this must run after the inserts, and receipts with row_id_money_io of 0 or
                // less are left alone.
                ret = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                if (ret < 0)
                {
                    return -1;
                }                
            }
            catch (Exception ex)
            {
                // Exceptions are shown to the user and reported as -1, with no rollback here.
                ret = -1;
                MessageBox.Show(ex.Message);
            }
            return ret;
        }

        // Update to version 130
        public static async Task<bool> UpdateV130(int intVersionNo, MySqlTransaction tran) {
            // success becomes true only when the end of the try block is reached, which includes
            // the case where the version is already 130 or higher.
            bool success = false;
            string sqlBatch = "";

            try
            {
                if (intVersionNo < 130)
                {
                    // Each check looks up the index by name and adds only missing indexes to the
                    // batch, so a rerun skips those already present.
                    if (! await MySqlUtil.ExistsAsync("show index from sq where key_name='uk_voucher_no'", tran))
                    {
                        sqlBatch += "ALTER TABLE sq ADD UNIQUE INDEX uk_voucher_no(owner_id, voucher_no);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from so where key_name='uk_voucher_no'", tran))
                    {
                        sqlBatch += "ALTER TABLE so ADD UNIQUE INDEX uk_voucher_no(owner_id, voucher_no);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from sb where key_name='uk_voucher_no'", tran))
                    {
                        sqlBatch += "ALTER TABLE sb ADD UNIQUE INDEX uk_voucher_no(owner_id, voucher_no);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from sb where key_name='uk_invoice_no'", tran))
                    {
                        sqlBatch += "ALTER TABLE sb ADD UNIQUE INDEX uk_invoice_no(owner_id, invoice_no);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from po where key_name='uk_voucher_no'", tran))
                    {
                        sqlBatch += "ALTER TABLE po ADD UNIQUE INDEX uk_voucher_no(owner_id, voucher_no);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from pi where key_name='uk_voucher_no'", tran))
                    {
                        sqlBatch += "ALTER TABLE pi ADD UNIQUE INDEX uk_voucher_no(owner_id, voucher_no);";
                    }

                    if (!await MySqlUtil.ExistsAsync("show index from internal_stockin where key_name='uk_voucher_no'", tran))
                    {
                        sqlBatch += "ALTER TABLE internal_stockin ADD UNIQUE INDEX uk_voucher_no(owner_id, voucher_no);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from internal_stockout where key_name='uk_voucher_no'", tran))
                    {
                        sqlBatch += "ALTER TABLE internal_stockout ADD UNIQUE INDEX uk_voucher_no(owner_id, voucher_no);";
                    }

                    // Before the unique index on stock_count is added, a known duplicate voucher
                    // number for one fixed owner is cleared.
                    if (!await MySqlUtil.ExistsAsync("show index from stock_count where key_name='uk_voucher_no'", tran))
                    {
                        // Remove duplicate daata
                        string sqlStr = "select row_id,owner_id from stock_count where owner_id=10053 and voucher_no=" + gFun.SngQuote("IC231031-0012")
                            + " order by row_id";
                        DataTable dtbl = await MySqlUtil.GetDataTableAsync(sqlStr, tran);
                        // Only the row at position 1, the second by row_id, gets an "X" suffix;
                        // this update is placed in the batch ahead of the ALTER so the index can
                        // be created.
                        if (dtbl.Rows.Count > 1)
                        {
                            string rowId = dtbl.Rows[1]["row_id"].ToString();
                            sqlBatch += "update stock_count set voucher_no = concat(voucher_no, 'X') where owner_id=10053 and row_id=" + rowId + ";";
                        }

                        sqlBatch += "ALTER TABLE stock_count ADD UNIQUE INDEX uk_voucher_no(owner_id, voucher_no);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from goods_transfer where key_name='uk_voucher_no'", tran))
                    {
                        sqlBatch += "ALTER TABLE goods_transfer ADD UNIQUE INDEX uk_voucher_no(owner_id, voucher_no);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from receipt where key_name='uk_voucher_no'", tran))
                    {
                        sqlBatch += "ALTER TABLE receipt ADD UNIQUE INDEX uk_voucher_no(owner_id, voucher_no);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from payment_bill where key_name='uk_voucher_no'", tran))
                    {
                        sqlBatch += "ALTER TABLE payment_bill ADD UNIQUE INDEX uk_voucher_no(owner_id, voucher_no);";
                    }

                    if (!await MySqlUtil.ExistsAsync("show index from income where key_name='uk_voucher_no'", tran))
                    {
                        sqlBatch += "ALTER TABLE income ADD UNIQUE INDEX uk_voucher_no(owner_id, voucher_no);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from expense where key_name='uk_voucher_no'", tran))
                    {
                        sqlBatch += "ALTER TABLE expense ADD UNIQUE INDEX uk_voucher_no(owner_id, voucher_no);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from goods where key_name='uk_goods_code'", tran))
                    {
                        sqlBatch += "ALTER TABLE goods ADD UNIQUE INDEX uk_goods_code(owner_id, goods_code);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from customer_supplier where key_name='uk_type_code'", tran))
                    {
                        sqlBatch += "ALTER TABLE customer_supplier ADD UNIQUE INDEX uk_type_code(owner_id,type,cs_code);";
                    }
                    // All collected statements run as one batch; in MySQL, ALTER TABLE commits
                    // implicitly, so these index changes are not undone by rolling back tran.
                    if (sqlBatch.Length > 0)
                    {
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        { return false; }
                    }
                }
                success = true;
            }
            catch (Exception ex)
            {
                // An exception leaves success false after the message box.
                MessageBox.Show(ex.Message);
            }
            return success;
        }

        // Update to version 131
        public static async Task<bool> UpdateV131(int intVersionNo, MySqlTransaction tran) {
            bool success = false;
            string sqlBatch = "";

            try
            {
                if (intVersionNo < 131)
                {
                    // The counter table is created and seeded only when it does not exist yet; the
                    // version update below is appended either way.
                    if (!await MySqlUtil.ExistsAsync("show tables like 'voucher_no_counter'", tran))
                    {
                        sqlBatch += @"
                                CREATE TABLE voucher_no_counter (
                                  voucher_type_id INT UNSIGNED NOT NULL,
                                  owner_id INT UNSIGNED NOT NULL,
                                  year_of_voucher VARCHAR(4) NOT NULL,
                                  current_no INT NOT NULL,
                                  PRIMARY KEY (voucher_type_id, owner_id, year_of_voucher)
                                ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
                                ";
                        // Seeds one counter per voucher type and owner with the highest max_no
                        // recorded for the current calendar year; other years get no row, and on a
                        // key clash the larger value is kept.
                        sqlBatch += @"INSERT INTO voucher_no_counter(voucher_type_id, owner_id, year_of_voucher, current_no)
                                SELECT
                                    voucher_type_id,
                                    owner_id,
                                    year_of_voucher,
                                    MAX(max_no) AS current_no
                                FROM voucher_no
                                WHERE year_of_voucher = YEAR(CURDATE())
                                GROUP BY voucher_type_id, owner_id, year_of_voucher
                                ON DUPLICATE KEY UPDATE
                                    current_no = GREATEST(current_no, VALUES(current_no));";
                    }

                    // The version row with owner_id -1 is set to 131 and stamped with today's date
                    // through FormatDate, so the batch is never empty when this branch runs.
                    sqlBatch += "update db_version set version_no=131 ,modified_datetime=" + gFun.SngQuote(gFun.FormatDate(DateTime.Now)) + " where owner_id=-1;";
                    // CREATE TABLE in this batch also commits implicitly in MySQL, so only part of
                    // it falls under the caller's transaction.
                    if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                    { return false; }
                }
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }

    }
}
