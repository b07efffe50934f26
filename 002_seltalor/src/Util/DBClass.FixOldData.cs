/*
 * Repairs legacy sales, purchase, deposit and other records inside a single MySQL transaction,
 * with each step switched on by a flag read through sysFun.ReadIniByID. FixOldData runs the
 * flagged steps in a fixed order and opens the transaction when the first of them runs. It commits
 * and writes every flag back to 0 when all steps succeed, and rolls back otherwise. Payment bills
 * created along the way get voucher numbers from shared static state: per-owner, per-type,
 * per-year maximums and a table of number formats, both loaded once and then kept.
 * GetNewDocNoOfPaymentFromMemory increments those maximums in memory and marks them new.
 * InsertNewMaxNo later writes the new maximums to voucher_no in the same transaction, so it has to
 * run after the steps that issue numbers.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MySqlConnector;

namespace seltalor.Util
{
    partial class DBClass
    {
        /*
         * 此functon用來載入收付款單據號碼最大值
         * */
        private static async Task<bool> LoadMaxNoOfPayments(MySqlTransaction tran)
        {
            // success becomes true only when the try block finishes. An exception is shown in a
            // message box and false is returned; the exception is not rethrown.
            bool success = false;
            try
            {
                // Once the flag is set, later calls skip the Clear and the reload. A reload would
                // throw away numbers already issued in memory that InsertNewMaxNo has not yet
                // written.
                if (!mblnLoadedMaxNoOfPayments)
                {
                    mcolMaxDolNoOfPayments.Clear();
                    // Returns one row per owner, voucher type and year, limited by the HAVING
                    // clause to receipt and payment types. InsertNewMaxNo adds new voucher_no rows
                    // instead of updating old ones, so a key can have several rows, and
                    // max(max_no) picks the latest value.
                    string strSql = "SELECT owner_id,voucher_type_id,year_of_voucher,max(max_no) as max_no_new "
                        + "FROM voucher_no   group by owner_id,voucher_type_id,year_of_voucher   having voucher_type_id in (" + gVar.VoucherType.Receipt.Code().ToString() + "," + gVar.VoucherType.Payment.Code().ToString() + ")   order by owner_id,voucher_type_id,year_of_voucher ";
                    using (MySqlCommand cmd = new MySqlCommand(strSql, tran.Connection, tran))
                    {
                        // Set to 100 seconds because the grouped query scans all of voucher_no.
                        cmd.CommandTimeout = 100;
                        using (var dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            { 
                                DocNoClass oDocNo = new DocNoClass();
                                // Every column is read with ToString and then parsed. A NULL gives
                                // an empty string, Int32.Parse throws, and the catch block returns
                                // false.
                                oDocNo.OwnerID = Int32.Parse(dr["owner_id"].ToString());
                                oDocNo.DocTypeID = Int32.Parse(dr["voucher_type_id"].ToString());
                                oDocNo.Year = Int32.Parse(dr["year_of_voucher"].ToString());
                                oDocNo.MaxNo = Int32.Parse(dr["max_no_new"].ToString());
                                // Rows loaded from the database start with IsNew false.
                                // InsertNewMaxNo ignores them until a number is issued from them.
                                oDocNo.UserID = -1;
                                oDocNo.IsNew = false;
                                mcolMaxDolNoOfPayments.Add(oDocNo);
                            }//while
                        }//reader
                    }//using
                    // The flag is set only after the reader has been read to the end. If reading
                    // fails partway, the next call clears the partial list and loads it again.
                    mblnLoadedMaxNoOfPayments = true;
                }
                // Also true when the cache was already loaded and no query ran.
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }

        /*
         * 此functon用來載入收付款單據號碼起始參數
         * */
        private static async Task<bool> LoadDocNoStartLetterOfPayments(MySqlTransaction tran)
        {
            bool success = false;
            try
            {
                // null means the table has not been loaded yet. After loading, the table is kept
                // for all later calls.
                if (mdtblDocNoStartLetter == null)
                {
                    // Each row holds one owner's number-format settings, which
                    // GetNewDocNoOfPaymentFromMemory reads by column name.
                    mdtblDocNoStartLetter = await MySqlUtil.GetDataTableAsync("select * from voucher_no_start_letter order by owner_id", tran);
                }
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }

        /*
         * 此functon用來取得新的收付款單號
         * Part 1.讀取單號第1個字母,year,是否包含月及日,是否包含分隔符號,分隔符號
         * Part 2 取得最大的sn值,sn數字左邊補0成指定位數,如果大於指定位數則直接顯示
         * Part 3 建立單號
         * */
        private static async Task<string> GetNewDocNoOfPaymentFromMemory(MySqlTransaction tran, int intDocTypeID, int intOwnerID, DateTime oDatePayment)
        {
            // Stays empty if any step throws. Callers treat an empty result as failure.
            string strNewDocNo = "";
            string strStartLetter = "";
            string strSeparator = "";
            // These defaults are used when no format row matches the owner: no prefix, a two-digit
            // year, no month and day, no separator, and a four-digit serial.
            Int32 intMaxNo = 1;
            int intNumForYear = 2;
            Int32 intIncludeMonthAndDay = 0;
            Int32 intIncludeSeparator = 0;
            Int32 intMinNumOfDigitsForSN = 4;
            string strDigits = "";
            string strSnTrim = "";
            bool blnFound = false;
            try
            {
                // The loaders' return values are ignored. If the format table fails to load it
                // stays null, the format loop below throws, and the method returns an empty
                // string.
                if (!mblnLoadedMaxNoOfPayments)
                {
                    await LoadMaxNoOfPayments(tran);
                }
                if (mdtblDocNoStartLetter == null)
                {
                    await LoadDocNoStartLetterOfPayments(tran);
                }

                // Formatting the year to four digits and parsing it again leaves intYear equal to
                // oDatePayment.Year.
                int intYear = Int32.Parse(string.Format("{0:D4}", oDatePayment.Year));
                // Finds the cached entry for this owner, type and year and increments it in place,
                // so repeated calls for the same key give consecutive numbers. For example, a
                // cached MaxNo of 41 issues 42, and the next call issues 43.
                for (int intI = 0; intI < mcolMaxDolNoOfPayments.Count; intI++)
                {
                    if (mcolMaxDolNoOfPayments[intI].OwnerID == intOwnerID && mcolMaxDolNoOfPayments[intI].DocTypeID == intDocTypeID && mcolMaxDolNoOfPayments[intI].Year == intYear)
                    {
                        mcolMaxDolNoOfPayments[intI].MaxNo = mcolMaxDolNoOfPayments[intI].MaxNo + 1;
                        mcolMaxDolNoOfPayments[intI].IsNew = true;
                        intMaxNo = mcolMaxDolNoOfPayments[intI].MaxNo;
                        blnFound = true;
                        // Tells InsertNewMaxNo that at least one entry has changed and must be
                        // written.
                        if (!mblnNeedInsertNewMaxNo)
                        {
                            mblnNeedInsertNewMaxNo = true;
                        }
                        break;
                    }
                }

                // No entry exists for this key yet, for example the first voucher of a new year.
                // The new entry starts at 1 and is added to the list, so the next call for the
                // same key gives 2.
                if (!blnFound)
                {
                    DocNoClass oNew = new DocNoClass();
                    oNew.OwnerID = intOwnerID;
                    oNew.DocTypeID = intDocTypeID;
                    oNew.Year = intYear;
                    oNew.UserID = -1;
                    oNew.MaxNo = 1;
                    intMaxNo = oNew.MaxNo;
                    oNew.IsNew = true;
                    mcolMaxDolNoOfPayments.Add(oNew);
                    if (!mblnNeedInsertNewMaxNo)
                    {
                        mblnNeedInsertNewMaxNo = true;
                    }
                }
                // The first row whose owner_id matches supplies the format. Any later rows for the
                // same owner are ignored.
                for (int intI = 0; intI <= (mdtblDocNoStartLetter.Rows.Count - 1); intI++)
                {
                    if (Int32.Parse(mdtblDocNoStartLetter.Rows[intI]["owner_id"].ToString()) == intOwnerID)
                    {
                        string strColName;
                        // Receipts take their prefix from the receipt column. Every other type,
                        // including payments, uses the payment_bill column.
                        if (intDocTypeID == gVar.VoucherType.Receipt.Code())
                        {
                            strColName = "receipt";
                        }
                        else
                        {
                            strColName = "payment_bill";
                        }
                        strStartLetter = mdtblDocNoStartLetter.Rows[intI][strColName].ToString();
                        intNumForYear = Int32.Parse(mdtblDocNoStartLetter.Rows[intI]["number_of_digits_for_the_year"].ToString());
                        intIncludeMonthAndDay = Int32.Parse(mdtblDocNoStartLetter.Rows[intI]["include_month_and_day"].ToString());
                        intIncludeSeparator = Int32.Parse(mdtblDocNoStartLetter.Rows[intI]["include_separator_sign"].ToString());
                        strSeparator = mdtblDocNoStartLetter.Rows[intI]["separator_sign"].ToString();
                        intMinNumOfDigitsForSN = Int32.Parse(mdtblDocNoStartLetter.Rows[intI]["min_num_of_digits_for_sn"].ToString());
                        break;
                    }
                }
                strNewDocNo = strStartLetter;
                string strYear = intYear.ToString();
                // Any value other than 4 keeps only the last two digits, so 2023 becomes "23". A
                // year with fewer than four digits makes Substring throw, and the method returns
                // an empty string.
                if (intNumForYear != 4)
                {
                    strYear = strYear.Substring(2, 2);
                }
                strNewDocNo = strNewDocNo + strYear;
                if (intIncludeMonthAndDay == 1)
                {
                    // When the flag is 1, the month and day are added as two zero-padded digits
                    // each.
                    strNewDocNo = strNewDocNo + string.Format("{0:D2}", oDatePayment.Month) + string.Format("{0:D2}", oDatePayment.Day);
                }
                if (intIncludeSeparator == 1)
                {
                    strNewDocNo = strNewDocNo + strSeparator;
                }
                // The largest serial that fits the minimum width. With 4 digits this is 10^4 - 1 =
                // 9999.
                int intMaxAmount = (int)Math.Pow(10, intMinNumOfDigitsForSN) - 1;
                strDigits = "";
                // Builds a custom numeric format with one '0' per digit, such as "0000", so that
                // ToString pads on the left: 42 becomes "0042".
                for (int intI = 0; intI < intMinNumOfDigitsForSN; intI++)
                {
                    strDigits = strDigits + "0";
                }
                // Serials below the cap are zero-padded. Larger serials are written as they are,
                // so 12345 with a 4-digit width stays "12345".
                if (intMaxNo < intMaxAmount)
                {
                    strSnTrim = intMaxNo.ToString(strDigits);
                }
                else
                {
                    strSnTrim = intMaxNo.ToString();
                }
                // Example: prefix "P", two-digit year, year 2023, no month and day, separator "-",
                // 4-digit width and serial 42 give "P23-0042".
                strNewDocNo = strNewDocNo + strSnTrim;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strNewDocNo;
        }

        /// <summary>
        /// Writes one new voucher_no row for each cached entry whose IsNew is true, using its
        /// latest MaxNo. An entry that was incremented several times is written once, with its
        /// final value. Existing rows are never updated; LoadMaxNoOfPayments relies on this when it
        /// takes max(max_no).
        /// </summary>
        private static async Task<bool> InsertNewMaxNo(MySqlTransaction tran)
        {
            bool success = false;
            int intCountInsert = 0;
            string strSql = "";
            // If no number was issued, the method succeeds without touching the database.
            if (!mblnNeedInsertNewMaxNo)
            {
                return true;
            }
            // UserID is written as well; every entry created in this file has -1.
            string strHeaderInsert = "insert into voucher_no(owner_id,voucher_type_id,year_of_voucher,max_no,user_id) values ";
            try
            {
                for (int intI = 0; intI < mcolMaxDolNoOfPayments.Count; intI++)
                {
                    if (mcolMaxDolNoOfPayments[intI].IsNew)
                    {
                        intCountInsert++;
                        // The first row of a batch starts with the INSERT header, and each later
                        // row is added after a comma, giving one multi-row INSERT.
                        if (intCountInsert == 1)
                        {
                            strSql = strHeaderInsert;
                        }
                        else
                        {
                            strSql += ",";
                        }
                        strSql = strSql + "(" + mcolMaxDolNoOfPayments[intI].OwnerID.ToString() + "," + mcolMaxDolNoOfPayments[intI].DocTypeID.ToString() + "," + mcolMaxDolNoOfPayments[intI].Year.ToString() + "," + mcolMaxDolNoOfPayments[intI].MaxNo.ToString() + "," + mcolMaxDolNoOfPayments[intI].UserID.ToString() + ")";
                        // A full batch of 500 must report exactly 500 affected rows. Otherwise
                        // false is returned and FixOldData rolls back.
                        if (intCountInsert >= 500)
                        {
                            int intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                            if (intResult != intCountInsert)
                            {
                                return false;
                            }
                            intCountInsert = 0;
                            strSql = "";
                        }
                    }
                }

                // The last, partial batch is checked only for a negative result, not for an exact
                // row count.
                if (strSql.Length > 0)
                {
                    int intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return false;
                    }
                }
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Each step returns a negative number or false on failure. Any failure ends the method
        /// with false, and the finally block rolls back everything done so far.
        /// </summary>
        public static async Task<bool> FixOldData(MySqlConnection conn, int intVersionNo)
        {
            bool success = false;
            // If no flag is 1, no transaction is opened, the method returns true, and no flag is
            // written.
            MySqlTransaction tran = null;
            try
            {
                int intNeedUpdateSalesOldData = sysFun.ReadIniByID("NEED_FIX_OLD_DATA", "OLD_SALES_PAYMENT_DATA", 1); 
                if (intNeedUpdateSalesOldData == 1)
                {
                    // Every block checks for an existing transaction before beginning one, so all
                    // steps share one transaction and commit or roll back together.
                    if (tran == null)
                    {
                        tran = conn.BeginTransaction();
                    }
                    // Sales steps run first: duplicated receive payments, then old deposits, then
                    // old current payments. Each of them receives the same transaction.
                    if (await FixMultipleReceivePayment(tran) < 0)
                    {
                        return false;
                    }
                    if (await FixOldSalesDeposit(tran) < 0)
                    {
                        return false;
                    }
                    if (await FixOldSalesThisPayment(tran) < 0)
                    {
                        return false;
                    }
                }//if (intNeedUpdateSalesOldData == 1)

                int intNeedUpdatePurchaseOldData = sysFun.ReadIniByID("NEED_FIX_OLD_DATA", "OLD_PURCHASE_PAYMENT_DATA", 1);
                if (intNeedUpdatePurchaseOldData == 1)
                {
                    if (tran == null)
                    {
                        tran = conn.BeginTransaction();
                    }
                    // The purchase steps mirror the sales steps. FixMultipleMakePayment and
                    // FixOldPurchaseDeposit create payment bills whose numbers come from the
                    // in-memory cache.
                    if (await FixMultipleMakePayment(tran) < 0)
                    {
                        return false;
                    }
                    if (await FixOldPurchaseDeposit(tran) < 0)
                    {
                        return false;
                    }
                    if (await FixOldPurchaseThisPayment(tran) < 0)
                    {
                        return false;
                    }
                }//if (intNeedUpdatePurchaseOldData == 1)

                // Runs after both payment groups so that every voucher number issued while
                // creating bills is saved in the same transaction. When either flag is 1, tran has
                // already been opened above.
                if (intNeedUpdateSalesOldData == 1 || intNeedUpdatePurchaseOldData == 1)
                {
                    if (!await InsertNewMaxNo(tran))
                    {
                        return false;
                    }
                }

                if (sysFun.ReadIniByID("NEED_FIX_OLD_DATA", "OLD_DEPOSIT_DATA", 1) == 1)
                {
                    if (tran == null)
                    {
                        tran = conn.BeginTransaction();
                    }
                    if (await UpdateOldDataDepositeDedection(tran) < 0)
                    {
                        return false;
                    }
                }
                // The single OLD_SOID flag controls both the sales-order and the purchase-order
                // fix, run in that order.
                if (sysFun.ReadIniByID("NEED_FIX_OLD_DATA", "OLD_SOID", 1) == 1)
                {
                    if (tran == null)
                    {
                        tran = conn.BeginTransaction();
                    }
                    if (await UpdateOldDataSOID(tran) < 0)
                    {
                        return false;
                    }
                    if (await UpdateOldDataPOID(tran) < 0)
                    {
                        return false;
                    }
                }
                if (sysFun.ReadIniByID("NEED_FIX_OLD_DATA", "OLD_RETURN_DATA_ERROR", 1) == 1)
                {
                    if (tran == null)
                    {
                        tran = conn.BeginTransaction();
                    }
                    if (await UpdateOldDataReturnError(tran) < 0)
                    {
                        return false;
                    }
                }
                if (sysFun.ReadIniByID("NEED_FIX_OLD_DATA", "OLD_ADJUSTMENT", 1) == 1)
                {
                    if (tran == null)
                    {
                        tran = conn.BeginTransaction();
                    }
                    if (await UpdateOldDataAdjustment(tran) < 0)
                    {
                        return false;
                    }
                }

                int intFixPrintTePM = sysFun.ReadIniByID("NEED_FIX_OLD_DATA", "OLD_PRINT_TEMPLATE_RETURN", 1);
                int intFixPrintTemDN = sysFun.ReadIniByID("NEED_FIX_OLD_DATA", "OLD_PRINT_TEMPLATE_DN", 1); 
                // Either template flag starts the same update routine.
                if (intFixPrintTePM == 1 || intFixPrintTemDN == 1)
                {
                    if (tran == null)
                    {
                        tran = conn.BeginTransaction();
                    }
                    if (await UpdateOldDataTempalteForReturn(tran) < 0)
                    {
                        return false;
                    }
                }
                if (sysFun.ReadIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_PAYMENT_TERMS_ID", 1) == 1)
                {
                    if (tran == null)
                    {
                        tran = conn.BeginTransaction();
                    }
                    if (await UpdateOldDataPaymentTermsIDForPurchase(tran) < 0)
                    {
                        return false;
                    }
                }
                if (sysFun.ReadIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_PERMISSION", 1) == 1)
                {
                    if (tran == null)
                    {
                        tran = conn.BeginTransaction();
                    }

                    if (await UpdateOldDataPermission(tran) < 0)
                    {
                        return false;
                    }
                }
                if (sysFun.ReadIniByID("NEED_FIX_OLD_DATA", "FIX_WAREHOUSE_ID_OF_PO_DETAIL", 1) == 1)
                {
                    if (tran == null)
                    {
                        tran = conn.BeginTransaction();
                    }

                    if (await UpdateOldDataWarehouseID(tran) < 0)
                    {
                        return false;
                    }
                }
                if (sysFun.ReadIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_SALES_TAXED_PRICE", 1) == 1)
                {
                    if (tran == null)
                    {
                        tran = conn.BeginTransaction();
                    }

                    if (await UpdateOldDataSalesTaxedPrice(tran) < 0)
                    {
                        return false;
                    }
                }
                if (sysFun.ReadIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_INTERNAL_STOCK_IN_OUT", 1) == 1)
                {
                    if (tran == null)
                    {
                        tran = conn.BeginTransaction();
                    }

                    if (await UpdateOldDataInternalStockInOut(tran) < 0)
                    {
                        return false;
                    }
                }
                // Reached only when every flagged step has succeeded.
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // An early return false still passes through this block. Because success is still
                // false there, the transaction is rolled back.
                if (tran != null)
                {
                    if (success)
                    {
                        await tran.CommitAsync();
                        // All thirteen flags are cleared after the commit, including ones that
                        // were already 0, so none of the fixes runs again on the next start.
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "OLD_SALES_PAYMENT_DATA", 0);
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "OLD_PURCHASE_PAYMENT_DATA", 0);
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "OLD_DEPOSIT_DATA", 0);
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "OLD_SOID", 0);
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "OLD_RETURN_DATA_ERROR", 0);
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "OLD_ADJUSTMENT", 0);
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "OLD_PRINT_TEMPLATE_RETURN", 0);
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "OLD_PRINT_TEMPLATE_DN", 0);
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_PAYMENT_TERMS_ID", 0);
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_PERMISSION", 0);
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "FIX_WAREHOUSE_ID_OF_PO_DETAIL", 0);
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_SALES_TAXED_PRICE", 0);
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_INTERNAL_STOCK_IN_OUT", 0);
                    }
                    else
                    {
                        // After a rollback no flag is written, so every flagged fix runs again
                        // next time.
                        await tran.RollbackAsync();
                    }
                }
            }//try
            return success;
        }

        /// <summary>
        /// 修正同一付款單重複的money_io資料,將重複部分添入新的payment_bill
        /// </summary>
        /// <param name="tran"></param>
        /// <returns>
        /// -1時表示錯誤
        /// 1表示成功
        /// </returns>
        public static async Task<int> FixMultipleMakePayment(MySqlTransaction tran)
        {
            DataTable dtblMoneyIO;
            string strHeaderInsert;
            string strSqlUpdate;
            string strSqlInsert;
            string strDocDate;
            string strNewDocNo;
            DateTime dat;
            // The result is 1 on success and -1 on any failure, including exceptions.
            int intResult = 1;
            try
            {
                //重複的資料每筆均為0
                /*
                 * 1)添入新的payment_bill
                 */
                string strSql = "select distinct owner_id,voucher_type_id,voucher_id,amount,count(voucher_id)  from money_io  group by owner_id,voucher_type_id,voucher_id,amount  having count(voucher_id) > 1  and amount=0  and voucher_type_id=" + gVar.VoucherType.Payment.Code().ToString();
                // A null table is treated as a failed query and returns -1. An empty table means
                // there is nothing to fix, so the method returns 1 at once.
                DataTable dtblWrongMoneyIO = await MySqlUtil.GetDataTableAsync(strSql, tran);
                if (dtblWrongMoneyIO == null)
                {
                    return -1;
                }
                if (dtblWrongMoneyIO.Rows.Count == 0)
                { 
                    return 1;
                }

                // Builds a comma-separated id list for the IN clause, such as "12,15,20".
                string strWrongVoucherIds = "";
                for (int intI = 0; intI < dtblWrongMoneyIO.Rows.Count; intI++)
                {
                    if (strWrongVoucherIds.Length > 0)
                    {
                        strWrongVoucherIds = strWrongVoucherIds + ",";
                    }
                    strWrongVoucherIds = strWrongVoucherIds + dtblWrongMoneyIO.Rows[intI]["voucher_id"].ToString();
                }
                // Loads every money_io row of those payment vouchers, with the payer from
                // payment_bill. The ordering keeps each voucher's rows together, with the lowest
                // row_id first.
                strSql = "select money_io.*,payment_bill.payer_id  from  money_io  inner join payment_bill on money_io.owner_id=payment_bill.owner_id and money_io.voucher_id=payment_bill.payment_id  where money_io.voucher_id in (" + strWrongVoucherIds + ") and money_io.voucher_type_id=" + gVar.VoucherType.Payment.Code() + " order by money_io.owner_id,money_io.voucher_id,money_io.row_id";
                dtblMoneyIO = await MySqlUtil.GetDataTableAsync(strSql, tran);

                //使用transaction时为了快速insert改用strSqlInsert取代dataset的method
                strHeaderInsert = "insert into payment_bill(owner_id,supplier_id,payer_id,voucher_no,voucher_date,account_period,total_amount,payment_mode_id,created_by,row_id_money_io) values ";
                strSqlInsert = "";
                strSqlUpdate = "";
                int intCountInsert = 0;
                int intCountUpdate = 0;
                // Holds the previous row's voucher_id. -1 means no row has been processed yet.
                int intPassNewVoucherID = -1;
                for (int intI = 0; intI < dtblMoneyIO.Rows.Count; intI++)
                {
                    int intNewPaymentID = Int32.Parse(dtblMoneyIO.Rows[intI]["voucher_id"].ToString());
                    // The first row of each voucher updates the existing bill, and every later row
                    // of the same voucher gets a new payment_bill. Example: voucher 15 with rows
                    // 101, 102 and 103 updates bill 15 from row 101 and creates new bills for rows
                    // 102 and 103.
                    if (intNewPaymentID == intPassNewVoucherID)
                    {
                        intCountInsert++;
                        if (intCountInsert == 1)
                        {
                            strSqlInsert = strHeaderInsert;
                        }
                        else
                        {
                            strSqlInsert = strSqlInsert + ",";
                        }
                        dat =  gFun.StrToDate(dtblMoneyIO.Rows[intI]["voucher_date"].ToString());
                        strDocDate = gFun.FormatDate(dat);

                        // The new bill is numbered from the payment sequence for the row's owner
                        // and the year of its voucher_date. An empty number aborts the method with
                        // -1.
                        strNewDocNo = await GetNewDocNoOfPaymentFromMemory(tran, gVar.VoucherType.Payment.Code(), Int32.Parse(dtblMoneyIO.Rows[intI]["owner_id"].ToString()), dat);
                        if (strNewDocNo == null || strNewDocNo.Length <= 0)
                        {
                            return -1;
                        }
                        // An empty settlement account is stored as payment_mode_id -1.
                        string strMonthSettlementAccountID = dtblMoneyIO.Rows[intI]["settlement_account_id"].ToString();
                        if (strMonthSettlementAccountID == null || strMonthSettlementAccountID.Length <= 0)
                        {
                            strMonthSettlementAccountID = "-1";
                        }
                        // row_id_money_io records the source money_io row so that the update after
                        // the loop can link that row to the new bill. voucher_date and
                        // account_period both receive the same date.
                        strSqlInsert = strSqlInsert + "(" + dtblMoneyIO.Rows[intI]["owner_id"].ToString() + "," + dtblMoneyIO.Rows[intI]["customer_supplier_id"].ToString() + "," + dtblMoneyIO.Rows[intI]["payer_id"].ToString() + "," + gFun.SngQuote(strNewDocNo) + "," + gFun.SngQuote(strDocDate) + "," + gFun.SngQuote(strDocDate) + "," + gFun.StandardSQLNumber(dtblMoneyIO.Rows[intI]["paid"].ToString()) + "," + strMonthSettlementAccountID + "," + dtblMoneyIO.Rows[intI]["created_by"].ToString() + "," + dtblMoneyIO.Rows[intI]["row_id"].ToString() + ")";
                        // A full batch must report exactly as many inserted rows as it contains.
                        if (intCountInsert >= 500)
                        {
                            int intResult2 = await MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran);
                            if (intResult2 != intCountInsert)
                            {
                                return -1;
                            }
                            intCountInsert = 0;
                            strSqlInsert = "";
                        }//if (intCount >= 500)
                    }
                    else
                    {
                        // UPDATE statements are joined with ';' and sent as one multi-statement
                        // command.
                        intCountUpdate++;
                        if (intCountUpdate > 1)
                        {
                            strSqlUpdate = strSqlUpdate + ";";
                        }
                        // The first row's paid amount becomes the existing bill's total, and its
                        // settlement account becomes the bill's payment mode.
                        strSqlUpdate = strSqlUpdate + "update payment_bill set total_amount=" + gFun.StandardSQLNumber(dtblMoneyIO.Rows[intI]["paid"].ToString()) + ",payment_mode_id=" + (dtblMoneyIO.Rows[intI]["settlement_account_id"].ToString().Length > 0 ? dtblMoneyIO.Rows[intI]["settlement_account_id"].ToString() : "-1") + " where owner_id=" + dtblMoneyIO.Rows[intI]["owner_id"].ToString() + " and payment_id=" + dtblMoneyIO.Rows[intI]["voucher_id"].ToString();
                        if (intCountUpdate >= 500)
                        {
                            int intResult2 = await MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran);
                            // The affected-row count is compared with the number of statements, so
                            // each UPDATE is expected to change exactly one row.
                            if (intResult2 != intCountUpdate)
                            {
                                return -1;
                            }
                            intCountUpdate = 0;
                            strSqlUpdate = "";
                        }//if (intCount >= 500)
                    }
                    intPassNewVoucherID = intNewPaymentID;
                }//for (int intI = 0; intI <= (dtblMoneyIO.Rows.Count - 1); intI++)

                // The last partial batches are checked only for a negative result.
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
                // Points each payment money_io row whose row_id is recorded on a bill to that
                // bill's payment_id. Only bills with a row_id_money_io greater than 0 take part.
                strSql = "update money_io inner join payment_bill on payment_bill.owner_id=money_io.owner_id and payment_bill.row_id_money_io=money_io.row_id "
                    + " set money_io.voucher_id=payment_bill.payment_id "
                    + " where money_io.voucher_type_id="+gVar.VoucherType.Payment.Code()+" and payment_bill.row_id_money_io>0";
                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                if (intResult < 0)
                {
                    return -1;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a parse failure on a NULL column, returns -1 after
                // showing the message.
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }

        /// <summary>
        /// 修改舊的進貨單付定金資料;
        /// intResult=-1:程序出錯
        /// intResult=1:成功
        /// 
        /// 1)添入新的payment_bill
        /// 2)添入新的make_payment_vs_receive_items
        /// </summary>
        /// <param name="tran"></param>
        /// <returns>
        /// -1時表示錯誤
        /// 1表示成功
        /// </returns>
        public static async Task<int> FixOldPurchaseDeposit(MySqlTransaction tran)
        {
            string strSql = "";
            int intCount = 0;
            int intResult = 1;
            DataTable dtblOldDepositMoneyIO;
            string strSqlHeader;
            string strDocDate;
            string strNewDocNo;
            try
            {
                // Selects every purchase-order deposit row in money_io, with the order's buyer as
                // payer and the paid amount as a positive paid_new.
                strSql = "select money_io.*,po.buyer_id as payer_id,po.poid, abs(money_io.paid) as paid_new "
                    + "  from money_io  inner join po on po.owner_id=money_io.owner_id and po.poid=money_io.voucher_id"
                    + "  where money_io.voucher_type_id=" + gVar.VoucherType.PODeposit.Code() + " order by money_io.owner_id,money_io.row_id";
                dtblOldDepositMoneyIO = await MySqlUtil.GetDataTableAsync(strSql, tran);
                if (dtblOldDepositMoneyIO == null)
                {
                    return -1;
                }
                // No deposit rows means nothing to convert, so the method returns 1 at once.
                if (dtblOldDepositMoneyIO.Rows.Count == 0)
                {
                    return 1;
                }

                //1)添入新的payment_bill
                strSqlHeader = "insert into payment_bill(owner_id,supplier_id,payer_id,voucher_no,voucher_date,account_period,total_amount,payment_mode_id,from_doc_type,from_doc_id,created_by) values ";
                strSql = "";
                intCount = 0;
                // Each deposit row becomes its own payment_bill. from_doc_type records the deposit
                // type and from_doc_id records the poid, so the update below can match bill and
                // row.
                for (int intI = 0; intI < dtblOldDepositMoneyIO.Rows.Count; intI++)
                {
                    intCount++;
                    DateTime dat =  gFun.StrToDate(dtblOldDepositMoneyIO.Rows[intI]["voucher_date"].ToString());
                    strDocDate = gFun.FormatDate(dat);
                    // Deposit bills are numbered from the payment sequence for the row's owner and
                    // the year of its voucher_date. An empty number aborts with -1.
                    strNewDocNo = await GetNewDocNoOfPaymentFromMemory(tran, gVar.VoucherType.Payment.Code(), Int32.Parse(dtblOldDepositMoneyIO.Rows[intI]["owner_id"].ToString()), dat);
                    if (strNewDocNo == null || strNewDocNo.Length <= 0)
                    {
                        return -1;
                    }

                    string strMonthSettlementAccountID = dtblOldDepositMoneyIO.Rows[intI]["settlement_account_id"].ToString();
                    if (strMonthSettlementAccountID == null || strMonthSettlementAccountID.Length <= 0)
                    {
                        strMonthSettlementAccountID = "-1";
                    }

                    if (intCount == 1)
                    {
                        strSql = strSqlHeader;
                    }
                    else
                    {
                        strSql = strSql + ",";
                    }
                    strSql = strSql + "(" + dtblOldDepositMoneyIO.Rows[intI]["owner_id"].ToString() + "," + dtblOldDepositMoneyIO.Rows[intI]["customer_supplier_id"].ToString() + "," + dtblOldDepositMoneyIO.Rows[intI]["payer_id"].ToString() + "," + gFun.SngQuote(strNewDocNo) + "," + gFun.SngQuote(strDocDate) + "," + gFun.SngQuote(strDocDate) + "," + gFun.StandardSQLNumber(dtblOldDepositMoneyIO.Rows[intI]["paid_new"].ToString()) + "," + strMonthSettlementAccountID + "," + gVar.VoucherType.PODeposit.Code().ToString() + "," + dtblOldDepositMoneyIO.Rows[intI]["poid"].ToString() + "," + dtblOldDepositMoneyIO.Rows[intI]["created_by"].ToString() + ")";
                    // A full batch of 500 must report exactly 500 inserted rows.
                    if (intCount >= 500)
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                        if (intResult != intCount)
                        {
                            return -1;
                        }
                        intCount = 0;
                        strSql = "";
                    }//if (intCount >= 500)
                }//for
                // The row count is always above zero here because an empty table returned earlier.
                // What matters is whether a partial batch is left.
                if (dtblOldDepositMoneyIO.Rows.Count > 0 && strSql.Length > 0)
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }

                if (dtblOldDepositMoneyIO.Rows.Count > 0)
                {
                    // Turns each deposit row into a payment row: its type becomes Payment, paid
                    // becomes positive, the remark is set to language text 11226, and voucher_id
                    // points to the matching new bill. Bills and rows are matched by owner, type
                    // and poid.
                    strSql = "update money_io "
                    + " inner join payment_bill on payment_bill.owner_id=money_io.owner_id "
                    + " and payment_bill.from_doc_type=money_io.voucher_type_id and payment_bill.from_doc_id=money_io.voucher_id "
                    + " set money_io.voucher_type_id=" + gVar.VoucherType.Payment.Code()
                    + " ,paid=abs(paid) "
                    + " ,money_io.remark=" + gFun.SngQuote(gFun.ReadTextFromLanguage("11226"))
                    + " ,money_io.voucher_id=payment_bill.payment_id "
                    + " where money_io.voucher_type_id=" + gVar.VoucherType.PODeposit.Code();
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }

                    //2)insert make_payment_vs_receive_items
                    strSql = "select distinct payment_id,from_doc_id from payment_bill "
                        + " where from_doc_type=" + gVar.VoucherType.PODeposit.Code();
                    DataTable dtblAllPaymentID = await MySqlUtil.GetDataTableAsync(strSql, tran);
                    if (dtblAllPaymentID == null)
                    {
                        return -1;
                    }
                    strSqlHeader = "insert into make_payment_vs_receive_items(owner_id,payment_id,from_doc_type_id,piid,poid,payment,created_by) values ";
                    intCount = 0;
                    strSql = "";
                    for (int intI = 0; intI < dtblOldDepositMoneyIO.Rows.Count; intI++)
                    {
                        intCount++;
                        if (intCount == 1)
                        {
                            strSql = strSqlHeader;
                        }
                        else
                        {
                            strSql = strSql + ",";
                        }
                        string strPOID = dtblOldDepositMoneyIO.Rows[intI]["poid"].ToString();
                        // The payment id for this poid is taken from dtblAllPaymentID through
                        // sysFun.GetPaymentIDFromDatable and is written into the link row
                        // unquoted.
                        string strPaymentID = sysFun.GetPaymentIDFromDatable(dtblAllPaymentID, Int32.Parse(strPOID));
                        // piid is written as -1 for now and filled in by the join update below.
                        // The paid amount becomes the payment value.
                        strSql = strSql + "(" + dtblOldDepositMoneyIO.Rows[intI]["owner_id"].ToString() + "," + strPaymentID + "," + gVar.VoucherType.PODeposit.Code().ToString() + ",-1," + strPOID + "," + gFun.StandardSQLNumber(dtblOldDepositMoneyIO.Rows[intI]["paid_new"].ToString()) + "," + dtblOldDepositMoneyIO.Rows[intI]["created_by"].ToString() + ")";
                        if (intCount >= 500)
                        {
                            intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                            // In this batch check a count above the batch size also passes; only a
                            // smaller count fails.
                            if (intResult < intCount)
                            {
                                return -1;
                            }
                            intCount = 0;
                            strSql = "";
                        }//if (intCount >= 500)
                    }
                    if (strSql.Length > 0)
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }
                    // Fills piid from the pi row with the same owner and poid. This applies to
                    // every link row with a poid, not only the rows inserted here. Rows without a
                    // matching pi keep -1.
                    strSql = "update make_payment_vs_receive_items "
                        + " inner join pi on make_payment_vs_receive_items.owner_id = pi.owner_id and make_payment_vs_receive_items.poid=pi.poid "
                        + " set make_payment_vs_receive_items.piid=pi.piid "
                        + " where make_payment_vs_receive_items.poid>0";
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }//if (dtblOldDepositMoneyIO.Rows.Count > 0)
            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            // Returns 1, or -1 if any step failed or threw.
            return intResult;
        }
    }
}
