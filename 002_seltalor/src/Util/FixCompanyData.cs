/*
 * Performs a one-time repair of an owner's older data, driven by per-owner flags in an ini file.
 * FixOldData reads the two flags, and once either is 1 it opens one connection and transaction and
 * runs both fixes in turn: FixOldDataReturnNo raises this year's sales-return and purchase-return
 * counters in voucher_no to at least the highest serial already used, and
 * UpdateOldDataIsTaxInclusive fills undefined is_tax_inclusive values from the current tax
 * settings. The transaction commits only when both succeed, and only then are both flags cleared.
 * Errors are shown in a message box and reported as false or -1 rather than thrown.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using MySqlConnector;

namespace seltalor.Util
{
    public class FixCompanyData
    {
        public static async Task<bool> FixOldData(string strOwnerID)
        {
            // Stays false when neither flag is 1, so the result is false both after a failure and
            // when no repair was needed.
            bool success = false;
            //代表是否需要攻固旧数据Sales Return/Purchase Return编号冲突的问题
            int intNeedFixReturnNo = 0;
            //代表是否需要攻固旧数据IS_TAX_INCLUSIVE, -1=OLD UNTOUCHED DATA
            int intNeedFixIsTaxInclusive = 0;
            try
            {
                // In the online trial the return-number flag is never read and stays 0, so only
                // the tax flag can start the repair.
                if (!gVar.gblnIsUsingOnlineTrial)
                {
                    intNeedFixReturnNo = sysFun.ReadIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_RETURN_NO-" + strOwnerID, 1);
                }
                intNeedFixIsTaxInclusive = sysFun.ReadIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_IS_TAX_INCLUSIVE-" + strOwnerID, 1);
                // Either flag being 1 runs both fixes, not just the one that is flagged.
                if (intNeedFixReturnNo == 1 || intNeedFixIsTaxInclusive == 1)
                {
                    using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                    {
                        using (MySqlTransaction tran = conn.BeginTransaction())
                        {
                            try
                            {
                                // The tax fix runs only after the return-number fix succeeds, and
                                // both write through the same transaction, so they commit or roll
                                // back together.
                                if (await FixCompanyData.FixOldDataReturnNo(tran, strOwnerID))
                                {
                                    if (await FixCompanyData.UpdateOldDataIsTaxInclusive(tran, strOwnerID) >= 0)
                                    {
                                        success = true;
                                    }
                                }
                                if (success)
                                {
                                    //上述所有事物操作完成，提交事物
                                    await tran.CommitAsync();
                                }
                                else
                                {
                                    //回滚事物
                                    await tran.RollbackAsync();
                                }
                            }
                            catch
                            {
                                //回滚事物
                                await tran.RollbackAsync();
                                // Rethrown after rollback, so the outer catch shows the message
                                // and the method returns false.
                                throw;
                            }
                        }
                    }
                    // The flags are cleared only after a commit, so a failed or rolled-back run is
                    // tried again on the next call.
                    if (success)
                    {
                        //写入ini确保仅UPDATE一次
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_RETURN_NO-" + strOwnerID, 0);
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_IS_TAX_INCLUSIVE-" + strOwnerID, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error, including one rethrown from the transaction, ends here and leaves
                // success false.
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        public static async Task<bool> FixOldDataReturnNo(MySqlTransaction tran, string strOwnerID)
        {
            bool success = false;
            try
            {
                // sales return voucher_no conflicts with sales order voucher_no for inserting an operation record 
                // since the primary key of the operation record table has owner_id, voucher_type_id, voucher_no and voucher_operation_type_id 
                // so before this update, set SR max no and PR max no to obsolete maxno
                int intMaxNo;
                // Without a separator the year (and month and day) digits run straight into the
                // serial, so they are skipped when the serial is read back.
                int intDateDigits = 0;
                // A failed load of the voucher-number format returns false before any counter is
                // read, and the caller then rolls back.
                if (!await sysFun.LoadVoucherNoStartLetterToDataTable(tran))
                {
                    return false;
                }
                // Only the first format row is consulted; with no rows intDateDigits stays 0 and
                // the whole trailing number is read as the serial.
                if (gVar.dtblVoucherNoStartLetter.Rows.Count > 0)
                {
                    System.Data.DataRow row = gVar.dtblVoucherNoStartLetter.Rows[0];
                    if (row["include_separator_sign"].ToString() != "1" || row["separator_sign"].ToString().Length == 0)
                    {
                        // Digits to skip: 4 or 2 for the year, plus 4 when month and day are
                        // included. For example a four-digit year with month and day gives 8,
                        // while a two-digit year without them gives 2. When a non-empty separator
                        // is included this is skipped and the count stays 0.
                        intDateDigits = (row["number_of_digits_for_the_year"].ToString() == "4" ? 4 : 2) + (row["include_month_and_day"].ToString() == "1" ? 4 : 0);
                    }
                }
                //select max(voucher_no)
                string strMaxVoucherNo = await MySqlUtil.GetSingleValueAsync("SELECT max(voucher_no) FROM sb where is_return=1 and owner_id=@owner_id", null, null, new MySqlParameter("@owner_id", strOwnerID));
                if (strMaxVoucherNo != null && strMaxVoucherNo.Length > 0)
                {
                    // get the number from the right of the voucher_no
                    int intMaxSN = sysFun.ExtractNumberFromRight(strMaxVoucherNo, intDateDigits);
                    // Only the counter for the current calendar year is compared, taking the
                    // highest max_no if several rows exist.
                    string strDBMaxNo = await MySqlUtil.GetSingleValueAsync("select max(max_no) from voucher_no where owner_id=@owner_id and voucher_type_id=" + ((int)gVar.VoucherType.Return).ToString() + " and year_of_voucher=" + System.DateTime.Now.Year.ToString(), null, null, new MySqlParameter("@owner_id", strOwnerID));
                    if (strDBMaxNo != null && strDBMaxNo.Length > 0)
                    {
                        // A non-numeric max_no throws here, is caught below, and the method
                        // returns false.
                        intMaxNo = int.Parse(strDBMaxNo);
                    }
                    else
                    {
                        intMaxNo = 0;
                    }
                    // The counter only ever moves up. For example serial 57 against a stored 40
                    // inserts a row with max_no 57, while a stored 60 leaves the table unchanged.
                    if (intMaxSN > intMaxNo)
                    {
                        //Insert 
                        int intRetVal = await MySqlUtil.ExecuteNonQueryAsync("INSERT INTO voucher_no(owner_id,voucher_type_id,year_of_voucher,max_no,user_id) values(@owner_id," + ((int)gVar.VoucherType.Return).ToString()
                                                                             + "," + System.DateTime.Now.Year.ToString()
                                                                             + "," + intMaxSN.ToString() + "," + gVar.gUser.UserID.ToString() + ")",
                                                                             tran, null, new MySqlParameter("@owner_id", strOwnerID));
                        // A negative result counts as failure and returns before the
                        // purchase-return part runs.
                        if (intRetVal < 0)
                        {
                            return false;
                        }
                    }
                }
                // purchase return start
                strMaxVoucherNo = await MySqlUtil.GetSingleValueAsync("SELECT max(voucher_no) FROM pi where is_return=1 and owner_id=@owner_id", null, null, new MySqlParameter("@owner_id", strOwnerID));
                if (strMaxVoucherNo != null && strMaxVoucherNo.Length > 0)
                {
                    int intMaxSN = sysFun.ExtractNumberFromRight(strMaxVoucherNo, intDateDigits);
                    string strDBMaxNo = await MySqlUtil.GetSingleValueAsync("select max(max_no) from voucher_no where owner_id=@owner_id and voucher_type_id=" + ((int)gVar.VoucherType.PurchaseReturn).ToString() + " and year_of_voucher=" + System.DateTime.Now.Year.ToString(), null, null, new MySqlParameter("@owner_id", strOwnerID));
                    if (strDBMaxNo != null && strDBMaxNo.Length > 0)
                    {
                        intMaxNo = int.Parse(strDBMaxNo);
                    }
                    else
                    {
                        intMaxNo = 0;
                    }
                    if (intMaxSN > intMaxNo)
                    {
                        //Insert 
                        int intRetVal = await MySqlUtil.ExecuteNonQueryAsync("INSERT INTO voucher_no(owner_id,voucher_type_id,year_of_voucher,max_no,user_id) values(@owner_id," + ((int)gVar.VoucherType.PurchaseReturn).ToString()
                                                                             + "," + System.DateTime.Now.Year.ToString()
                                                                             + "," + intMaxSN.ToString() + "," + gVar.gUser.UserID.ToString() + ")",
                                                                             tran, null, new MySqlParameter("@owner_id", strOwnerID));
                        if (intRetVal < 0)
                        {
                            return false;
                        }
                    }
                }

                // Reached only when both parts finished; any exception instead shows a message and
                // leaves success false.
                success = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        public static async Task<int> UpdateOldDataIsTaxInclusive(MySqlTransaction tran, string strOwnerID)
        {
            // Returns 1 on success and -1 on any failure; FixOldData treats any result of zero or
            // more as success.
            int intResult = -1;
            int intIsTaxInclusiveForSales = 0;
            int intIsTaxInclusiveForPurchase = 0;
            try
            {
                // Sales rows are marked tax-inclusive only when all three sales tax settings are
                // on; otherwise they get 0.
                if (gVar.SysPara.EnabledSalesTax && gVar.SysPara.EnabledSalesTaxedPrice && gVar.SysPara.IsSalesPriceTaxInclusive)
                {
                    intIsTaxInclusiveForSales = 1;
                }
                // Purchase rows need both purchase tax settings on to be marked 1.
                if (gVar.SysPara.EnabledPurchaseTax && gVar.SysPara.IsPurchasePriceTaxInclusive)
                {
                    intIsTaxInclusiveForPurchase = 1;
                }

                // Update Quotation Sales Order Delivery Order Purchase Order Purchase Invoice
                //the Update is TAX_INCLUSIVE flag start here for all tables
                string strTableName;
                int intIsTaxInclusive;//0=tax exclusive, 1=tax inclusive, undefined=-1
                // Walks five tables: sq, so and sb take the sales value, and po and pi take the
                // purchase value. Because i stays between 1 and 5, the default branch is never
                // taken.
                for (int i = 1; i <= 5; i++)
                {
                    switch (i)
                    {
                        case 1:
                            strTableName = "sq";
                            intIsTaxInclusive = intIsTaxInclusiveForSales;
                            break;
                        case 2:
                            strTableName = "so";
                            intIsTaxInclusive = intIsTaxInclusiveForSales;
                            break;
                        case 3:
                            strTableName = "sb";
                            intIsTaxInclusive = intIsTaxInclusiveForSales;
                            break;

                        case 4:
                            strTableName = "po";
                            intIsTaxInclusive = intIsTaxInclusiveForPurchase;
                            break;

                        case 5:
                            strTableName = "pi";
                            intIsTaxInclusive = intIsTaxInclusiveForPurchase;
                            break;

                        default:
                            return 1;
                    }
                    //只有是存在希望被更新的項，才執行更新，否則對於網上版會直接拋出錯誤
                    if (await MySqlUtil.ExistsAsync("select owner_id " +
                        " from " + strTableName +
                           " where owner_id=@owner_id" +
                           " and is_tax_inclusive<0 limit 0,1", tran, null, new MySqlParameter("@owner_id", strOwnerID)))
                    {
                        // Only rows still holding a negative marker are changed, so rows already
                        // set to 0 or 1 are left as they are and a rerun changes nothing.
                        var intRetVal = await MySqlUtil.ExecuteNonQueryAsync("update " + strTableName + " set " +
                                                       " is_tax_inclusive=" + intIsTaxInclusive.ToString() +
                                                       " where owner_id=@owner_id" +
                                                       " and is_tax_inclusive<0 ",
                                                       tran, null, new MySqlParameter("@owner_id", strOwnerID));
                        intResult = intRetVal;
                        // A negative result stops the loop at once, leaving later tables
                        // untouched, and the caller then rolls back the whole transaction.
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }
                }

                //the Update is TAX_INCLUSIVE flag ends here

                intResult = 1;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // Reported as -1 so FixOldData rolls back instead of committing.
                intResult = -1;
            }

            return intResult;
        }

    }
}
