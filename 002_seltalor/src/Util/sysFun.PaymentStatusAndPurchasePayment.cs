/*
 * Keeps the paid amounts and payment status of purchase and sales documents in step with the
 * payment link tables, and records a supplier payment against a purchase invoice or a
 * purchase-order deposit. SavePurchasePayment writes, rewrites or removes rows in payment_bill,
 * money_io and make_payment_vs_receive_items inside the caller's transaction. For an invoice it
 * then calls UpdatePurchaseAmountPaid, which re-sums the linked payments for each pi row and maps
 * total versus paid to a status through GetPaymentStatus. The Update* methods take a
 * comma-separated id list, the same format the GetAll* lookups build, and expand it into numbered
 * SQL parameters through AddListParameters. Every method catches its own exceptions and shows the
 * message in a box, so a caller sees failure only as -1 or as an empty or partial result, and must
 * roll back the shared transaction itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;


namespace seltalor.Util
{
    internal partial class sysFun
    {
        private static string AddListParameters(string strList, string strPrefix, List<MySqlConnector.MySqlParameter> lstParams)
        {
            string[] arrItems = strList.Split(',');
            string[] arrNames = new string[arrItems.Length];
            for (int i = 0; i < arrItems.Length; i++)
            {
                // Names are the prefix plus the item's position, so a query that needs two lists
                // must pass two different prefixes to keep parameter names unique.
                arrNames[i] = strPrefix + i.ToString();
                lstParams.Add(new MySqlConnector.MySqlParameter(arrNames[i], arrItems[i].Trim()));
            }
            return string.Join(",", arrNames);
        }
        /// <summary>
        /// Collects the distinct piid values linked to one payment for the current owner as a
        /// comma-separated string, the format that UpdatePurchaseAmountPaid and
        /// UpdatePIPaymentStatusID accept. Returns an empty string when nothing matches. After an
        /// exception it returns whatever was joined before the failure.
        /// </summary>
        public static async Task< string> GetAllPiidByPaymentID(MySqlConnector.MySqlTransaction tran,string strPaymentID)
        {
            string allPiid = "";
            try
            {
                DataTable dtbl;
                int i;
                // Owner and payment id are bound as parameters. The distinct keyword keeps a piid
                // that is linked by several rows of the same payment from appearing twice.
                dtbl = await MySqlUtil.GetDataTableAsync("select distinct piid from make_payment_vs_receive_items " + " where owner_id=@ownerId and payment_id=@paymentId", tran, null,
                    new MySqlConnector.MySqlParameter[] { new MySqlConnector.MySqlParameter("@ownerId", gVar.gstrOwnerID), new MySqlConnector.MySqlParameter("@paymentId", strPaymentID) });
                if (dtbl.Rows.Count == 0) return "";
                for (i = 0; i <= dtbl.Rows.Count - 1; i++)
                {
                    // The comma goes before every item but the first, so the result looks like
                    // "7,9,12" with no trailing separator.
                    if (i > 0) allPiid += ",";
                    allPiid += dtbl.Rows[i]["piid"].ToString();
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return allPiid;
        }
        /// <summary>
        /// Same pattern on the sales side: the distinct rpid values recorded against one sbid,
        /// skipping link rows whose from_doc_type_id is the Invoice voucher type. The enum value is
        /// concatenated into the SQL as an integer literal rather than passed as a parameter.
        /// </summary>
        public static async Task< string> GetAllRPIDForSB(MySqlConnector.MySqlTransaction tran,string strSbid)
        {
            string strRpid = "";
            try
            {
                DataTable dtbl;
                int i;
                dtbl = await MySqlUtil.GetDataTableAsync("select distinct rpid from receive_payement_vs_invoice " + " where owner_id=@ownerId and sbid=@sbid and from_doc_type_id !=" + ((int)gVar.VoucherType.Invoice).ToString(), tran, null,
                    new MySqlConnector.MySqlParameter[] { new MySqlConnector.MySqlParameter("@ownerId", gVar.gstrOwnerID), new MySqlConnector.MySqlParameter("@sbid", strSbid) });
                if (dtbl.Rows.Count == 0) return "";
                for (i = 0; i <= dtbl.Rows.Count - 1; i++)
                {
                    if (i > 0) strRpid += ",";
                    strRpid += dtbl.Rows[i]["rpid"].ToString();
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strRpid;
        }
        /// <summary>
        /// Distinct payment ids linked to one piid, excluding rows created with the PODeposit type.
        /// Returns them comma-separated, or an empty string when there are none or a query error
        /// occurs.
        /// </summary>
        public static async Task< string> GetAllPaymentIDForPIID(MySqlConnector.MySqlTransaction tran,string strPIID)
        {
            string strAllPaymentID = "";
            try
            {
                DataTable dtbl;
                int i;
                dtbl = await MySqlUtil.GetDataTableAsync("select distinct payment_id from make_payment_vs_receive_items " + " where owner_id=@ownerId and piid=@piid and from_doc_type_id !=" + ((int)gVar.VoucherType.PODeposit).ToString(), tran, null,
                    new MySqlConnector.MySqlParameter[] { new MySqlConnector.MySqlParameter("@ownerId", gVar.gstrOwnerID), new MySqlConnector.MySqlParameter("@piid", strPIID) });
                if (dtbl.Rows.Count == 0) return "";
                for (i = 0; i <= dtbl.Rows.Count - 1; i++)
                {
                    if (i > 0) strAllPaymentID += ",";
                    strAllPaymentID += dtbl.Rows[i]["payment_id"].ToString();
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strAllPaymentID;
        }
        /// <summary>
        /// Maps a total and a paid amount, both given as decimal strings, to an SBStatus value; the
        /// branches are tried in order. Traces: total 100 with paid 120 gives SENT, 100 and 100
        /// gives HAD_BEEN_SETTLE, 100 and 40 gives HAD_BEEN_SETTLE_PARTIAL, and 100 and 0 gives
        /// DRAFT. Unlike GetPaymentStatus, an overpayment counts only when the total is nonzero, so
        /// total 0 with paid 5 falls through every branch to DRAFT.
        /// </summary>
        public static int GetPurchasePaymentStatus(int msgId, string strAmount, string strPaid)
        {
            int intStatusID = -1;
            try
            {
                Decimal dTotalAmount;
                decimal dPaid;
                // decimal.Parse uses the current culture, so both strings must use its decimal
                // separator. An unparsable value such as an empty string jumps to the catch, and
                // the method returns -1.
                dTotalAmount = decimal.Parse(strAmount);
                dPaid = decimal.Parse(strPaid);

                if (dPaid > dTotalAmount && dTotalAmount != 0 && dPaid != 0) intStatusID = (int)gVar.SBStatus.SENT;
                else if (dPaid == dTotalAmount) intStatusID = (int)gVar.SBStatus.HAD_BEEN_SETTLE; 
                else if (dPaid < dTotalAmount && dPaid != 0) intStatusID = (int)gVar.SBStatus.HAD_BEEN_SETTLE_PARTIAL;
                else intStatusID = (int)gVar.SBStatus.DRAFT;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intStatusID;
        }

        /// <summary>
        /// Status rule used by every Update* method in this class. Any paid amount above the total
        /// counts as an overpayment, so total 0 with paid 5 gives SENT. Equal amounts give
        /// HAD_BEEN_SETTLE, including 0 and 0. A nonzero paid amount below the total gives
        /// HAD_BEEN_SETTLE_PARTIAL. A parse failure shows a message and returns -1, which callers
        /// must handle.
        /// </summary>
        public static int GetPaymentStatus(int msgId, string strAmount, string strPaid)
        {
            int intStatusID = -1;
            try
            {
                Decimal dTotalAmount;
                decimal dPaid;
                dTotalAmount = decimal.Parse(strAmount);
                dPaid = decimal.Parse(strPaid);
                if (dPaid > dTotalAmount && dPaid != 0) intStatusID = (int)gVar.SBStatus.SENT;
                else if (dPaid == dTotalAmount) intStatusID = (int)gVar.SBStatus.HAD_BEEN_SETTLE;
                else if (dPaid < dTotalAmount && dPaid != 0) intStatusID = (int)gVar.SBStatus.HAD_BEEN_SETTLE_PARTIAL;
                else if (intStatusID == -1 && (msgId == (int)MsgId.BillOfSale || msgId == (int)MsgId.SaleReturn || msgId == (int)MsgId.CashSale || msgId == (int)MsgId.SalesOrder || msgId == (int)MsgId.Picking))
                {
                    // Picking counts as enabled only when the licence allows pickup and the system
                    // setting turns it on; a null licence or settings object means disabled. When
                    // it is enabled, an unpaid Picking document starts as SAVED and the other
                    // listed types start as DRAFT.
                    if (gVar.gLicense != null && gVar.gLicense.CanUsePickup == 1 && gVar.SysPara != null && gVar.SysPara.EnabledPicking)
                    {
                        if (msgId == (int)MsgId.Picking) intStatusID = (int)gVar.SBStatus.SAVED;
                        else intStatusID = (int)gVar.SBStatus.DRAFT;
                    }
                    else intStatusID = (int)gVar.SBStatus.DRAFT;
                }
                else intStatusID = (int)gVar.SBStatus.DRAFT;
                
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intStatusID;
        }
        /// <summary>
        /// Recomputes amount_received, status_id and actual_paid for each sb row in a
        /// comma-separated sbid list, using the sum of its receive_payement_vs_invoice rows. An
        /// empty list, or a list that matches no rows, returns 1 without writing anything. The
        /// result is the return value of the last batch sent, or -1 if any batch returns a negative
        /// value. After an exception the method returns the last batch result it had, or -1 if no
        /// batch had run.
        /// </summary>
        public static async Task<int> UpdateSalesAmountReceived(int msgId, string allSbid,MySqlConnector.MySqlTransaction tran)
        {
            string strSqlBatch = "";
            int intCount = 0;
            int intResult = -1;
            DataTable dtbl;
            try
            {
                if (allSbid == null || allSbid.Length <= 0) return 1;

                string strSql;
                List<MySqlConnector.MySqlParameter> lstParams = new List<MySqlConnector.MySqlParameter>();
                // The left join keeps an sb row that has no payments; its SUM is NULL, which reads
                // back as an empty string and is turned into 0 below. Because of "group by
                // sb.sbid" each document produces one row, so an id repeated in the list still
                // produces only one update.
                strSql = "select distinct sb.sbid,sb.total_amount_after_discount as total_amount_new " + " ,sum(receive_payement_vs_invoice.payment) as total_payment_new " + " from sb " + " left join receive_payement_vs_invoice on sb.sbid=receive_payement_vs_invoice.sbid " + " where sb.sbid in (" + AddListParameters(allSbid, "@sbid", lstParams) + ")";
                // The owner filter is added only when an owner id is set. With no owner id, every
                // listed sbid is updated whatever its owner.
                if (!string.IsNullOrEmpty(gVar.gstrOwnerID))
                {
                    strSql = strSql + " and sb.owner_id=@ownerId";
                    lstParams.Add(new MySqlConnector.MySqlParameter("@ownerId", gVar.gstrOwnerID));
                }
                strSql = strSql + " group by sb.sbid";
                dtbl = await MySqlUtil.GetDataTableAsync(strSql, tran, null, lstParams.ToArray());
                if (dtbl.Rows.Count <= 0) return 1;

                string strPayment, strTotalAmount;
                int intStatusID;
                for (int intI = 0; intI <= dtbl.Rows.Count - 1; intI++)
                {
                    intCount += 1;
                    // Statements are joined with semicolons and sent as one command per batch.
                    if (intCount > 1) strSqlBatch += ";";
                    strPayment = dtbl.Rows[intI]["total_payment_new"].ToString();
                    // DBNull from a row with no payments converts to an empty string. Replacing it
                    // with 0 keeps both the parse in GetPaymentStatus and the SQL number valid.
                    if (strPayment == null || strPayment.Length <= 0) strPayment = "0";
                    strTotalAmount = dtbl.Rows[intI]["total_amount_new"].ToString();
                    intStatusID = GetPaymentStatus(msgId, strTotalAmount, strPayment);
                    strSqlBatch += "update sb set amount_received=" + gFun.StandardSQLNumber(strPayment);
                    // A -1 from a failed status parse leaves status_id untouched, while
                    // amount_received is still written.
                    if (intStatusID >= 0)
                        strSqlBatch += ",status_id=" + intStatusID.ToString();
                    // MySQL applies single-table UPDATE assignments from left to right, so
                    // amount_received here already holds the new value set earlier in the same
                    // statement.
                    strSqlBatch += ",actual_paid=amount_received+small_change";
                    // The sbid comes back from the query and is written into the SQL unquoted.
                    strSqlBatch += " where sbid=" + dtbl.Rows[intI]["sbid"].ToString() ;
                    // Flushes every 500 statements to keep each command bounded. For 1,200 rows,
                    // batches go out at rows 500 and 1,000, and the last 200 go out after the
                    // loop.
                    if (intCount >= 500)
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlBatch, tran, null, new MySqlConnector.MySqlParameter[] { });
                        if (intResult < 0) return -1;
                        intCount = 0;
                        strSqlBatch = "";
                    }
                }
                // Sends the leftover statements. This is skipped when the row count was an exact
                // multiple of 500, because the buffer was cleared at the last flush.
                if (strSqlBatch.Length > 0)
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlBatch, tran, null, new MySqlConnector.MySqlParameter[] { });
                    if (intResult < 0) return -1;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intResult;

        }

        /// <summary>
        /// Purchase-side counterpart: sets amount_paid and status_id on each pi row in the list
        /// from the sum of its make_payment_vs_receive_items rows. The sum covers every link row
        /// for the piid, so it includes the deposit-deduction rows that SavePurchasePayment inserts
        /// with payment_id -1. Empty-list handling, batching of 500 statements and return values
        /// follow UpdateSalesAmountReceived.
        /// </summary>
        public static async Task<int> UpdatePurchaseAmountPaid(int msgId, string allPiid, MySqlConnector.MySqlTransaction tran)
        {
            string strSqlBatch = "";
            int intCount = 0;
            int intResult = -1;
            DataTable dtbl;
            try
            {
                if (allPiid == null || allPiid.Length <= 0) return 1;
                string strSql;
                List<MySqlConnector.MySqlParameter> lstParams = new List<MySqlConnector.MySqlParameter>();
                // Unlike the sales version, the owner filter is always applied.
                strSql = "select distinct pi.piid,pi.total_amount as total_amount_new " + " ,sum(make_payment_vs_receive_items.payment) as total_payment_new " + " from pi " + " left join make_payment_vs_receive_items on pi.piid=make_payment_vs_receive_items.piid " + " where pi.piid in (" + AddListParameters(allPiid, "@piid", lstParams) + ") and pi.owner_id=@ownerId"
                    + " group by pi.piid";
                // @ownerId is added after the list parameters; parameters are matched by name, so
                // their order in the array does not matter.
                lstParams.Add(new MySqlConnector.MySqlParameter("@ownerId", gVar.gstrOwnerID));
                dtbl = await MySqlUtil.GetDataTableAsync(strSql, tran, null, lstParams.ToArray());
                if (dtbl.Rows.Count == 0) return 1;

                string strPayment, strTotalAmount;
                int intStatusID;
                for (int intI = 0; intI <= dtbl.Rows.Count - 1; intI++)
                {
                    intCount += 1;
                    if (intCount > 1) strSqlBatch += ";";
                    strPayment = dtbl.Rows[intI]["total_payment_new"].ToString();
                    if (strPayment == null || strPayment.Length <= 0) strPayment = "0";
                    strTotalAmount = dtbl.Rows[intI]["total_amount_new"].ToString();
                    // The status comes from GetPaymentStatus, so msgId changes the outcome only
                    // for the sales message ids that method lists.
                    intStatusID = GetPaymentStatus(msgId, strTotalAmount, strPayment);
                    strSqlBatch += "update pi set amount_paid=" + gFun.StandardSQLNumber(strPayment);
                    if (intStatusID >= 0)
                        strSqlBatch += ",status_id=" + intStatusID.ToString();
                    strSqlBatch += " where piid=" + dtbl.Rows[intI]["piid"].ToString();
                    if (intCount >= 500)
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlBatch, tran,null, new MySqlConnector.MySqlParameter[] { });
                        if (intResult < 0) return -1;
                        intCount = 0;
                        strSqlBatch = "";
                    }
                }
                if (strSqlBatch.Length > 0)
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlBatch, tran, null, new MySqlConnector.MySqlParameter[] { });
                    if (intResult < 0) return -1;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }
        /// <summary>
        /// Rewrites only status_id on the listed pi rows, recomputed from each row's total and its
        /// summed link payments; amount_paid is left as stored. The select has no owner filter, so
        /// every listed piid is read and updated.
        /// </summary>
        public static async Task<int> UpdatePIPaymentStatusID(int msgId, string allPiid, MySqlConnector.MySqlTransaction tran)
        {
            string strSqlBatch = "";
            int intCount = 0;
            int intResult = -1;
            DataTable dtbl;
            try
            {
                if (allPiid == null || allPiid.Length <= 0) return 1;
                string strSql;
                List<MySqlConnector.MySqlParameter> lstParams = new List<MySqlConnector.MySqlParameter>();
                strSql = "select distinct pi.piid,pi.total_amount as total_amount_new " + " ,sum(make_payment_vs_receive_items.payment) as total_payment_new " + " from pi " + " left join make_payment_vs_receive_items on pi.piid=make_payment_vs_receive_items.piid " + " where pi.piid in (" + AddListParameters(allPiid, "@piid", lstParams) + ")"
                    + " group by pi.piid";
                dtbl = await MySqlUtil.GetDataTableAsync(strSql, tran, null, lstParams.ToArray());
                if (dtbl.Rows.Count == 0) return 1;

                string strPayment, strTotalAmount;
                int intStatusID;
                for (int intI = 0; intI <= dtbl.Rows.Count - 1; intI++)
                {
                    intCount += 1;
                    if (intCount > 1) strSqlBatch += ";";
                    strPayment = dtbl.Rows[intI]["total_payment_new"].ToString();
                    if (strPayment == null || strPayment.Length <= 0) strPayment = "0";
                    strTotalAmount = dtbl.Rows[intI]["total_amount_new"].ToString();
                    intStatusID = GetPaymentStatus(msgId, strTotalAmount, strPayment);
                    // One update statement per pi row, built from the freshly summed payments
                    // rather than from the stored amount_paid column.
                    strSqlBatch += "update pi set status_id=" + intStatusID.ToString();
                    strSqlBatch += " where piid=" + dtbl.Rows[intI]["piid"].ToString();
                    if (intCount >= 500)
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlBatch, tran, null, new MySqlConnector.MySqlParameter[] { });
                        if (intResult < 0) return -1;
                        intCount = 0;
                        strSqlBatch = "";
                    }
                }
                if (strSqlBatch.Length > 0)
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlBatch, tran, null, new MySqlConnector.MySqlParameter[] { });
                    if (intResult < 0) return -1;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }
        public static async Task< int> UpdateSBStatusID(int msgId, string allSbid,MySqlConnector.MySqlTransaction tran)
        {
            string strSqlBatch = "";
            int intCount = 0;
            int intResult = -1;
            DataTable dtbl;
            try
            {
                if (allSbid == null || allSbid.Length <= 0) return 1;
                string strSql;
                List<MySqlConnector.MySqlParameter> lstParams = new List<MySqlConnector.MySqlParameter>();
                strSql = "select distinct sb.sbid,sb.total_amount_after_discount as total_amount_new " + " ,sum(receive_payement_vs_invoice.payment) as total_payment_new " + " from sb " + " left join receive_payement_vs_invoice on sb.sbid=receive_payement_vs_invoice.sbid " + " where sb.sbid in (" + AddListParameters(allSbid, "@sbid", lstParams) + ")" + " group by sb.sbid";
                dtbl = await MySqlUtil.GetDataTableAsync(strSql, tran, null, lstParams.ToArray());
                if (dtbl.Rows.Count == 0) return 1;

                string strPayment, strTotalAmount;
                int intStatusID;
                for (int intI = 0; intI <= dtbl.Rows.Count - 1; intI++)
                {
                    intCount += 1;
                    if (intCount > 1) strSqlBatch += ";";
                    strPayment = dtbl.Rows[intI]["total_payment_new"].ToString();
                    if (strPayment == null || strPayment.Length <= 0) strPayment = "0";
                    strTotalAmount = dtbl.Rows[intI]["total_amount_new"].ToString();
                    intStatusID = GetPaymentStatus(msgId, strTotalAmount, strPayment);
                    // Every statement in a batch reuses the same @ownerId placeholder, so a single
                    // parameter passed with each flush serves all of them.
                    strSqlBatch += "update sb set status_id=" + intStatusID.ToString() + " where sbid=" + dtbl.Rows[intI]["sbid"].ToString() + " and owner_id=@ownerId";
                    if (intCount >= 500)
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlBatch, tran, null, new MySqlConnector.MySqlParameter[] { new MySqlConnector.MySqlParameter("@ownerId", gVar.gstrOwnerID) });
                        if (intResult < 0) return -1;
                        intCount = 0;
                        strSqlBatch = "";
                    }
                }
                if (strSqlBatch.Length > 0)
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlBatch, tran, null, new MySqlConnector.MySqlParameter[] { new MySqlConnector.MySqlParameter("@ownerId", gVar.gstrOwnerID) });
                    if (intResult < 0) return -1;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }
        /// <summary>
        /// Builds the money_io remark from a localized label, chosen by the source document type,
        /// followed by the source voucher number. Unknown types give an empty remark. The cases mix
        /// VoucherType and MsgId constants, so their integer values must all differ or the switch
        /// will not compile.
        /// </summary>
        public static string GetRemarkOfMoneyIO(int intFromDocTypeID, string strVoucherNo)
        {
            string strResult = "";
            try
            {
                switch (intFromDocTypeID)
                {
                    case (int)gVar.VoucherType.PODeposit:
                    case (int)gVar.VoucherType.Purchase:
                        // For purchase and PO deposit a comma separates the label from the number;
                        // the other labels are joined to the number directly.
                        strResult = gFun.ReadTextFromLanguage("11226") + "," + strVoucherNo;
                        break;
                    case (int)MsgId.BillOfSale:
                        // The international-install flag chooses between two label keys for a bill
                        // of sale.
                        if (gVar.gblnIsInstalledInternationalSW)
                        {
                            strResult = gFun.ReadTextFromLanguage("10897");
                        }
                        else
                        {
                            strResult = gFun.ReadTextFromLanguage("10244");
                        }
                        strResult += strVoucherNo;
                        break;
                    case (int)MsgId.CashSale:
                        strResult = gFun.ReadTextFromLanguage("11110");
                        strResult += strVoucherNo;
                        break;
                    case (int)MsgId.SaleReturn:
                        strResult = gFun.ReadTextFromLanguage("10082");
                        strResult += strVoucherNo;
                        break;
                    case (int)MsgId.PurchaseReturn:
                        strResult = gFun.ReadTextFromLanguage("11304");
                        strResult += strVoucherNo;
                        break;
                    default:
                        strResult = "";
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }
        
        /// <summary>
        /// Creates, rewrites or removes the payment record tied to one source document, either a
        /// purchase invoice or a PO deposit, and for an invoice then refreshes its paid amount and
        /// status. The return value is the result of the last step run, with -1 for the failures it
        /// detects and for any exception. Writes already made stay in tran, so the caller decides
        /// whether to commit or roll back. strVoucherNo is the source document's number and is used
        /// only in the money_io remark; the payment itself gets a new number from GetNewDocNo.
        /// </summary>
        public static async Task<int> SavePurchasePayment(int msgId, int intOpType, MySqlConnector.MySqlTransaction tran
            , string strDocID, string strCSID, System.DateTime oDatePayment, string strPaymentDate, string strVoucherNo, decimal decPayment, string strPaymentModeID, string strPayerID
            , int intFromDocTypeID, string strFromDocID, string strPOID
            , int intCurrencyID = -1, string strExRate = "1", decimal decOrderDeposit = 0, decimal decDepositDeduction = 0
            , bool blnIsPurchaseReturn=false
            )
        {
            int intResult = -1;
            string sqlBatch = "";
            string strPaymentID = "";
            string strVoucherID = null;
            string strPIID = null;
            // Written as money_io.amount on both the update and insert paths; it keeps its value
            // "0" throughout this method.
            string strTotalAmount = "0";
            bool blnExistData = false;
            bool blnIs0 = false;
            bool blnNeedUpdateAmountPaid = false;

            try
            {
                //due added= payment money turn in to opposite          
                decimal decDueAdded;
                // due_added carries the opposite sign of the payment. A payment of 250 gives -250,
                // a purchase return of 250 or -250 gives +250, and a zero payment stays 0.
                if (decPayment == 0) decDueAdded=decPayment;
                else if (blnIsPurchaseReturn)//if purchase return we will turn in to opposite
                    decDueAdded = Math.Abs(decPayment);
                else decDueAdded = -Math.Abs(decPayment);
                blnIs0 = decPayment == 0;
                string strPayment, strDueAdded;
                // StandardSQLNumber turns the decimals into text that is placed directly in the
                // SQL. The payment is stored with its own sign, while due_added holds the flipped
                // one.
                strPayment = gFun.StandardSQLNumber(decPayment.ToString());
                strDueAdded = gFun.StandardSQLNumber(decDueAdded.ToString()); 

                if (intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD||intOpType==(int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER)  //cannot use sS_TrnMode='ADD',not suitble for all case,e.g.normal add on purchase invoice
                    blnExistData = false;
                else
                {
                    blnExistData = false;
                    // For other op types, the newest payment_bill row (the highest payment_id)
                    // tied to this doc type and doc id is taken as the record to rewrite. A null
                    // result means none exists, and an insert follows.
                    strPaymentID = await MySqlUtil.GetSingleValueAsync("select payment_id from payment_bill where owner_id=@ownerId and from_doc_type=@fromDocType and from_doc_id=@fromDocId order by payment_id desc limit 0,1", tran, null,
                        new MySqlConnector.MySqlParameter[] { new MySqlConnector.MySqlParameter("@ownerId", gVar.gstrOwnerID), new MySqlConnector.MySqlParameter("@fromDocType", intFromDocTypeID), new MySqlConnector.MySqlParameter("@fromDocId", strFromDocID) });
                    if (strPaymentID != null) blnExistData = true;
                }

                if (blnIs0)
                {//payment is 0,then delete record
                    // With no earlier record there is nothing to delete, and the step counts as
                    // success (1). Either way execution continues to the paid-amount step below,
                    // so the invoice's totals are recomputed after the delete.
                    if (blnExistData) intResult = await DeletePurchasePayment(tran, strPaymentID, intFromDocTypeID, strFromDocID);
                    else intResult = 1;
                }
                else
                {//payment !=0
                    // A PO deposit links only to the order, so piid is stored as -1. An invoice
                    // payment links to the invoice and uses -1 for the order when none is given.
                    if (intFromDocTypeID == (int)gVar.VoucherType.PODeposit)
                    {
                        strPOID = strFromDocID;
                        strPIID = "-1";
                    }
                    else
                    {
                        if (strPOID == null || strPOID.Length <= 0) strPOID = "-1";
                        strPIID = strFromDocID;
                    }

                    // The account period stored on payment_bill is derived from the payment date.
                    string strAccountPeriod = GetAccountPeriod(strPaymentDate, true);

                    if (blnExistData)
                    {//update existing record
                        sqlBatch = "update payment_bill set " //owner_id,payment_id,from_doc_type,from_doc_id should not be changed
                          + " supplier_id=@supplierId"
                          + ",payer_id=@payerId"
                          + ",voucher_date=" + gFun.SngQuote(strPaymentDate)
                          + ",account_period=" + gFun.SngQuote(strAccountPeriod)
                          + ",total_amount=" + strPayment
                          + ",payment_mode_id=@paymentModeId"
                          + ",modified_by=" + gVar.gUser.UserID.ToString() + ",modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime())
                          + ",currency_id=" + intCurrencyID.ToString()
                          + ",ex_rate=@exRate"
                          + " where payment_id=@paymentId and owner_id=@ownerId;";

                        // The money_io row is matched by the payment id plus the Payment voucher
                        // type, the same pair the insert path writes.
                        sqlBatch += "update money_io set "
                          + " paid=" + strPayment
                          + " ,due_added=" + strDueAdded
                          + ",amount=" + strTotalAmount
                          + ",settlement_account_id=@paymentModeId"
                          + ",customer_supplier_id=@supplierId"
                          + ",voucher_date=" + gFun.SngQuote(strPaymentDate)
                        + ",modified_by=" + gVar.gUser.UserID.ToString() + ",modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime())
                        + ",currency_id=" + intCurrencyID.ToString()
                          + ",ex_rate=@exRate"
                          + " where voucher_id=@paymentId and voucher_type_id = " + ((int)gVar.VoucherType.Payment).ToString() + " and owner_id=@ownerId;";

                        sqlBatch += "update make_payment_vs_receive_items set "
                            + "payment=" + strPayment
                            + ",currency_id=" + intCurrencyID.ToString()
                            + ",ex_rate=@exRate"
                            + " where owner_id=@ownerId and payment_id=@paymentId";
                        // The link row is matched on poid for a deposit and on piid otherwise,
                        // which is where the insert path stores the source document id.
                        if (intFromDocTypeID == (int)gVar.VoucherType.PODeposit) sqlBatch += " and poid=@fromDocId";
                        else
                            sqlBatch += " and piid=@fromDocId";
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch,tran, null,new MySqlConnector.MySqlParameter[] {
                            new MySqlConnector.MySqlParameter("@ownerId", gVar.gstrOwnerID),
                            new MySqlConnector.MySqlParameter("@supplierId", strCSID),
                            new MySqlConnector.MySqlParameter("@payerId", strPayerID),
                            new MySqlConnector.MySqlParameter("@paymentModeId", strPaymentModeID),
                            new MySqlConnector.MySqlParameter("@exRate", strExRate),
                            new MySqlConnector.MySqlParameter("@paymentId", strPaymentID),
                            new MySqlConnector.MySqlParameter("@fromDocId", strFromDocID) } );
                        // All three updates run as one command, and a total of zero affected rows
                        // is treated as failure.
                        if (intResult <= 0) return -1;
                    }
                    else
                    {//insert new record
                        // A new receipt number for the Payment voucher type is drawn on the
                        // payment date before the insert.
                        string strReceiptNo = await GetNewDocNo(tran, gVar.gstrOwnerID, gVar.gUser.UserID, oDatePayment, (int)gVar.VoucherType.Payment, false);

                        sqlBatch += "insert into payment_bill(owner_id,supplier_id,payer_id,voucher_no,voucher_date,account_period,total_amount,payment_mode_id"
                         + ",from_doc_type,from_doc_id,created_by,currency_id,ex_rate) values("
                         + "@ownerId,@supplierId,@payerId," + gFun.SngQuote(strReceiptNo) + "," + gFun.SngQuote(strPaymentDate) + "," + gFun.SngQuote(strAccountPeriod) + "," + strPayment + ",@paymentModeId"
                         + "," + intFromDocTypeID.ToString() + ",@fromDocId," + gVar.gUser.UserID.ToString() + "," + intCurrencyID.ToString() + ",@exRate);";
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran, null, new MySqlConnector.MySqlParameter[] {
                            new MySqlConnector.MySqlParameter("@ownerId", gVar.gstrOwnerID),
                            new MySqlConnector.MySqlParameter("@supplierId", strCSID),
                            new MySqlConnector.MySqlParameter("@payerId", strPayerID),
                            new MySqlConnector.MySqlParameter("@paymentModeId", strPaymentModeID),
                            new MySqlConnector.MySqlParameter("@fromDocId", strFromDocID),
                            new MySqlConnector.MySqlParameter("@exRate", strExRate) });
                        if (intResult < 0) return intResult;
                        // The new payment_bill id is read right after its insert, on the same
                        // transaction. The money_io and link inserts below reference it as
                        // @paymentId.
                        strVoucherID = await MySqlUtil.GetLastInsertIdAsync(tran, null);
                        strPaymentID = strVoucherID;
                        string strRemark = GetRemarkOfMoneyIO(intFromDocTypeID, strVoucherNo);


                        sqlBatch = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date,amount,paid,settlement_account_id,due_added,remark,created_by,currency_id,ex_rate) values("
                             + "@ownerId,@supplierId," + ((int)gVar.VoucherType.Payment).ToString() + ",@paymentId," + gFun.SngQuote(strPaymentDate) + "," + strTotalAmount + "," + strPayment + ",@paymentModeId"
                             + "," + strDueAdded + "," + gFun.SngQuote(strRemark) + "," + gVar.gUser.UserID.ToString() + "," + intCurrencyID.ToString() + ",@exRate);";

                        sqlBatch += "insert into make_payment_vs_receive_items(owner_id,payment_id,from_doc_type_id,piid,poid,payment,created_by,currency_id,ex_rate) values ("
                            + "@ownerId,@paymentId," + intFromDocTypeID.ToString() + ",@piid,@poid," + strPayment + "," + gVar.gUser.UserID.ToString()
                            + "," + intCurrencyID.ToString() + ",@exRate);";
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran, null, new MySqlConnector.MySqlParameter[] {
                            new MySqlConnector.MySqlParameter("@ownerId", gVar.gstrOwnerID),
                            new MySqlConnector.MySqlParameter("@supplierId", strCSID),
                            new MySqlConnector.MySqlParameter("@paymentId", strPaymentID),
                            new MySqlConnector.MySqlParameter("@paymentModeId", strPaymentModeID),
                            new MySqlConnector.MySqlParameter("@exRate", strExRate),
                            new MySqlConnector.MySqlParameter("@piid", strPIID),
                            new MySqlConnector.MySqlParameter("@poid", strPOID) });
                        // The second batch holds exactly two single-row inserts, so any total
                        // other than 2 is treated as failure.
                        if (intResult != 2) return -1;

                    }
                }//save receipt record

                //for purchase order, no need to execute the below
                if (intFromDocTypeID != (int)gVar.VoucherType.PODeposit)
                {
                    blnNeedUpdateAmountPaid = true;
                    // Setting strPIID again here also covers the zero-payment path, which skipped
                    // the assignment above.
                    strPIID = strFromDocID;

                    //when create payment for PO,and use previous deposit
                    if (decOrderDeposit > 0 && intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_FROM_ORDER && decDepositDeduction > 0)
                    {
                        // The deduction is recorded as a link row with payment_id -1 and the
                        // DepositDeduction type, tying the used deposit to both the invoice and
                        // the order so that UpdatePurchaseAmountPaid counts it in the invoice's
                        // paid sum. Example: with a deduction of 200, a payment of 500 and no
                        // other link rows, the invoice's amount_paid becomes 700.
                        intResult = await MySqlUtil.ExecuteNonQueryAsync("insert into make_payment_vs_receive_items(owner_id,payment_id,from_doc_type_id,piid,currency_id,ex_rate,payment,poid,created_by) values("
                            + "@ownerId,-1," + ((int)gVar.VoucherType.DepositDeduction).ToString() + ",@piid," + intCurrencyID.ToString() + ",@exRate," + gFun.StandardSQLNumber(decDepositDeduction.ToString()) + ",@poid," + gVar.gUser.UserID.ToString() + ")",tran, null,new MySqlConnector.MySqlParameter[] {
                            new MySqlConnector.MySqlParameter("@ownerId", gVar.gstrOwnerID),
                            new MySqlConnector.MySqlParameter("@piid", strPIID),
                            new MySqlConnector.MySqlParameter("@exRate", strExRate),
                            new MySqlConnector.MySqlParameter("@poid", strPOID) });
                        if (intResult < 0) return -1;
                    }
                }
                if (blnNeedUpdateAmountPaid && strPIID != null && strPIID.Length > 0)
                {
                    // strPIID holds the single source document id here, so only that one invoice
                    // is recomputed; msgId passes through to the status rule.
                    intResult = await UpdatePurchaseAmountPaid(msgId, strPIID, tran);
                    if (intResult < 0) return -1;
                }
            }
            catch (Exception ex)
            {
                // Any exception makes the whole call return -1 after the message is shown, even if
                // some statements already ran in tran.
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }



    }
}
