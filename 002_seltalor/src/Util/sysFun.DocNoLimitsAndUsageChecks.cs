/*
 * Static helpers for the WPF client, sharing state through gVar: a pointer-placed tooltip, combo
 * box filling from a query, INI file setup, document-number generation, trial limit checks and
 * checks for whether a lookup id is referenced elsewhere. Nearly every query is scoped by
 * gVar.gstrOwnerID. InitSmallTooltip must run before ShowTooltip or CopyAndShowTooltip can show
 * anything. GetNewDocNo loads its numbering settings lazily into gVar.dtblVoucherNoStartLetter and
 * runs all of its counter steps inside the caller's transaction. Most methods catch every
 * exception, show its message in a MessageBox and return a default such as false, 0 or null.
 */
using AnimatedWindow.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MySqlConnector;
using AutoUpdaterDotNET;

namespace seltalor.Util
{
    partial class sysFun
    {
        /// <summary>
        /// Shows strMsg in the shared tooltip created by InitSmallTooltip. If that tooltip is still
        /// null, the property access throws and the catch shows the error text instead.
        /// </summary>
        public static void ShowTooltip(string strMsg)
        {
            try
            {
                // Closing before changing the content and reopening makes the popup open afresh,
                // so with MousePoint placement it appears at the pointer's current position rather
                // than where it was last shown.
                gVar.SmallTooltip.IsOpen = false;
                gVar.SmallTooltip.Content = strMsg;
                gVar.SmallTooltip.IsOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Puts strText on the clipboard and confirms it with a tooltip. An empty string does
        /// nothing, and a null string throws on Length, which the catch reports in a message box.
        /// </summary>
        public static void CopyAndShowTooltip(string strText)
        {
            try
            {
                if (strText.Length > 0)
                {
                    gVar.SmallTooltip.IsOpen = false;
                    Clipboard.SetDataObject(strText);
                    // The tooltip shows language text 30324 followed by the copied text in quotes
                    // from gFun.SngQuote.
                    ShowTooltip(gFun.ReadTextFromLanguage("30324") + " " + gFun.SngQuote(strText));
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void InitSmallTooltip()
        {
            try
            {
                // The tooltip is built only once; later calls keep the existing instance and its
                // settings.
                if (gVar.SmallTooltip == null)
                {
                    gVar.SmallTooltip = new ToolTip();
                    // MousePoint placement with an empty rectangle anchors the popup at the
                    // pointer, and the offsets below shift it 20 units right and 30 units down
                    // from there.
                    gVar.SmallTooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                    gVar.SmallTooltip.PlacementRectangle = new Rect(0d, 0d, 0d, 0d);

                    gVar.SmallTooltip.HorizontalOffset = 20;
                    gVar.SmallTooltip.VerticalOffset = 30;
                    gVar.SmallTooltip.MinWidth = 100;
                    gVar.SmallTooltip.IsOpen = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills cbo from the rows returned by sql and returns true once it is bound. It returns
        /// false when the query gives no table or when any step throws.
        /// </summary>
        public static async Task<bool> cboLoadFromDB(System.Windows.Controls.ComboBox cbo, string sql, bool blnAddVoidItem = true, bool blnNeedShowDefaultValue = false, int intShowingIndex = 0)
            {
            bool success = false;
            try
            {
                DataTable dt = await MySqlUtil.GetDataTableAsync(sql);

                if (dt == null)
                {
                    return false;
                }


                // The blank row inserted at index 0 gives the user an empty choice above the real
                // rows, and it shifts every real row down by one index.
                if (blnAddVoidItem == true)
                {
                    DataRow row1 = dt.NewRow();
                    dt.Rows.InsertAt(row1, 0);
                }

                // Binding the DefaultView means the combo box shows the DataTable rows directly,
                // blank row included.
                cbo.ItemsSource = dt.DefaultView;

                if (blnNeedShowDefaultValue == true)
                {
                    // Example: three rows plus the blank row give 4 items, so intShowingIndex 2 is
                    // selected as given, but 5 falls back to 0. A negative index passes this test
                    // and is assigned unchanged.
                    if (cbo.Items.Count > 0 && intShowingIndex < cbo.Items.Count)
                    {
                        cbo.SelectedIndex = intShowingIndex;
                    }
                    else
                    {
                        cbo.SelectedIndex = 0;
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
        /// Counts the owner's warehouses where is_valid is 1. On any failure, including a null or
        /// non-numeric count that int.Parse rejects, it shows the error and returns 0.
        /// </summary>
        public static async Task<int> GetTotalWarehouse()
        {
            int intTotal = 0;
            try
            {
                string sql = "select count(*) as total from warehouse where owner_id=@owner_id and is_valid=1 ";
                string strTotal = await MySqlUtil.GetSingleValueAsync(sql, null, null, new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID) });
                
                intTotal = int.Parse(strTotal);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return intTotal;
        }

        public static bool IsFromMSStore()
        {
            bool blnIsFromMSStore = false;

            try
            {
                string strBaseDir = AppDomain.CurrentDomain.BaseDirectory.ToLower();
                // Both sides are lowercased, so the test is case-insensitive. It is true when the
                // install path contains a WindowsApps folder, where Microsoft Store packages are
                // placed.
                blnIsFromMSStore = strBaseDir.Contains("WindowsApps".ToLower());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnIsFromMSStore;
        }

        /// <summary>
        /// Creates the two INI wrappers once each: the shared config under the application folder
        /// and the local config in the folder from GetLocalDir. Calls after the first leave both
        /// unchanged.
        /// </summary>
        public static void InitINIFile()
        {
            try
            {
                if (gVar.giniConfig == null)
                {
                    gVar.giniConfig = new IniFile(AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Config\config.ini"); //base dir
                }

                if (gVar.giniLocal == null)
                {
                    // The file name is appended directly to GetLocalDir's result, so that path
                    // must already end with a separator.
                    gVar.giniLocal = new IniFile(sysFun.GetLocalDir() + "local_config.ini"); ////appdata
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Caches the owner's numbering settings in gVar.dtblVoucherNoStartLetter. tran lets
        /// GetNewDocNo run this read inside its own transaction. Success is true even when no rows
        /// come back.
        /// </summary>
        public static async Task<bool> LoadVoucherNoStartLetterToDataTable(MySqlTransaction tran = null)
        {
            bool success = false;
            try
            {
                gVar.dtblVoucherNoStartLetter = await MySqlUtil.GetDataTableAsync("select * from voucher_no_start_letter where owner_id=@owner_id", tran, null, new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID) });
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Maps a voucher type id to the column of voucher_no_start_letter that holds that type's
        /// prefix, such as 3 to sale_bill and 4 to sale_bill_return. Any type without a mapping
        /// gives null, which GetNewDocNo treats as an error.
        /// </summary>
        private static string GetFiledNameOfVoucherNoStartLetter(int intVoucherType, bool blnIsReturn)
        {
            string strFieldname = null;
            try
            {
                switch (intVoucherType)
                {
                    case 5://sq
                        strFieldname = "sq";
                        break;
                    case 3://3-sb，4-sb_return
                        strFieldname = "sale_bill";
                        break;
                    case 4:
                        strFieldname = "sale_bill_return";
                        break;
                    case 2://so
                        strFieldname = "sale_order";
                        break;
                    case 20://receipt
                        strFieldname = "receipt";
                        break;
                    case 21://payment_bill
                        strFieldname = "payment_bill";
                        break;
                    case 12://pi
                        strFieldname = "pi";
                        break;
                    case 13://pi_return
                        strFieldname = "pi_return";
                        break;
                    case 10://po
                        strFieldname = "po";
                        break;
                    case 24://expense
                        strFieldname = "expense";
                        break;
                    case 25://income
                        strFieldname = "income";
                        break;
                    case 30://goods_transfer
                        strFieldname = "goods_transfer";
                        break;
                    case 31://stock_count
                        strFieldname = "stock_count";
                        break;


                    // Types 14 and 15 are handled in the default branch. Every other unlisted id
                    // returns null at once.
                    default://internal_work_document
                        if (intVoucherType == 14) //内部入库
                        {
                            strFieldname = "internal_stockin";

                        }
                        else
                        {
                            if (intVoucherType == 15) //内部出库
                            {
                                strFieldname = "internal_stockout";
                            }
                            else
                            {
                                strFieldname = null;
                                return strFieldname;
                            }
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


            return strFieldname;
        }

        /// <summary>
        /// Collects the trailing run of digits, so "AB123" gives 123. Input that ends in any
        /// other character gives 0. The first intSkipDigits digits of the run (the year, month and
        /// day a number has before its serial) are dropped, so "SR250010" with 2 gives 10.
        /// </summary>
        public static int ExtractNumberFromRight(string input, int intSkipDigits = 0)
        {
            // input must not be null. An empty string skips the loop and gives 0.
            string res = string.Empty;
            for (int i = input.Length - 1; i >= 0; i--)
            {
                char val = input[i];
                if (!Char.IsDigit(val))
                {
                    break;
                }
                res = val + res;
            }
            // When the digit run is no longer than intSkipDigits, nothing remains and 0 is
            // returned. For example "AB12" with 2 gives 0.
            res = res.Length > intSkipDigits ? res.Substring(intSkipDigits) : string.Empty;

            if (!string.IsNullOrEmpty(res))
            {
                // A remaining run too long for an int makes int.Parse throw, and this method does
                // not catch it.
                return int.Parse(res);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Reserves the next serial for the voucher type, owner and document year, records it in
        /// voucher_no, and builds the document number from the owner's settings. It returns ""
        /// after a message when the type has no prefix column, and null when a database step fails
        /// or anything throws. Every statement uses tran and its connection, so the counter change
        /// and the voucher_no row commit or roll back together with the caller's work.
        /// </summary>
        public static async Task<string> GetNewDocNo(MySqlTransaction tran,string strOwnerID, int intUserID, DateTime DateDocument, int intVoucherType, bool blnIsReturn = false)
        {
            string strDocNo = null;
            int intMinNumOfDigitsForSN = 1;

            try
            {
                // The settings are loaded only when the cache is missing or empty. If it is still
                // empty afterwards, Rows[0] below throws and the catch returns null.
                if(gVar.dtblVoucherNoStartLetter == null || gVar.dtblVoucherNoStartLetter.Rows.Count ==0 )
                {
                    await LoadVoucherNoStartLetterToDataTable(tran);
                }


                string strFieldname = GetFiledNameOfVoucherNoStartLetter(intVoucherType, blnIsReturn);
                if (strFieldname == null || strFieldname.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11332"));
                    return "";
                }

                // Only the first settings row is used. The numeric columns go through int.Parse,
                // so a null or non-numeric value ends in the catch.
                string strStartLetter = gVar.dtblVoucherNoStartLetter.Rows[0][strFieldname].ToString();
                int intNumForYear = int.Parse(gVar.dtblVoucherNoStartLetter.Rows[0]["number_of_digits_for_the_year"].ToString());
                int intIncludeMonthAndDay = int.Parse(gVar.dtblVoucherNoStartLetter.Rows[0]["include_month_and_day"].ToString());
                int intIncludeSeparator = int.Parse(gVar.dtblVoucherNoStartLetter.Rows[0]["include_separator_sign"].ToString());
                string strSeparator = gVar.dtblVoucherNoStartLetter.Rows[0]["separator_sign"].ToString();
                intMinNumOfDigitsForSN = int.Parse(gVar.dtblVoucherNoStartLetter.Rows[0]["min_num_of_digits_for_sn"].ToString());


                // D4 gives the year as four digits. That string is also the year_of_voucher key
                // for every counter query below.
                string strYear = string.Format("{0:D4}", DateDocument.Year);

                int needUpdate = 0;
                int maxNo = 0;
                int currentNo = 0;

                //auto update option start

                string sql = @"SELECT 
                        CASE 
                            WHEN IFNULL(v.max_no, 0) > IFNULL(c.current_no, 0) THEN 1
                            ELSE 0
                        END AS need_update,
                        v.max_no,
                        c.current_no
                    FROM (
                        SELECT MAX(max_no) AS max_no
                        FROM voucher_no
                        WHERE voucher_type_id = @voucher_type_id
                          AND owner_id = @owner_id
                          AND year_of_voucher = @year
                    ) v
                    LEFT JOIN (
                        SELECT current_no
                        FROM voucher_no_counter
                        WHERE voucher_type_id = @voucher_type_id
                          AND owner_id = @owner_id
                          AND year_of_voucher =@year
                        LIMIT 1
                    ) c ON 1=1;
                    ";

                // Reads the highest max_no already issued in voucher_no and the counter's
                // current_no for this type, owner and year. The LEFT JOIN on 1=1 always yields one
                // row even when no counter row exists yet. need_update is 1 only when issued
                // numbers are ahead of the counter.
                using (var cmd = new MySqlCommand(sql, tran.Connection, tran))
                {

                    cmd.CommandTimeout = 100;
                    MySqlParameter[] parameters = {
                        new MySqlParameter("@voucher_type_id", intVoucherType),
                        new MySqlParameter("@owner_id",Convert.ToInt32(strOwnerID) ),
                        new MySqlParameter("@year",strYear )
                    };

                    cmd.Parameters.AddRange(parameters);
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            needUpdate = Convert.ToInt32(dr["need_update"]);
                            // MAX over no rows and a missing counter row both come back as DBNull,
                            // and both are read as 0.
                            maxNo = (dr["max_no"] == DBNull.Value) ? 0 : Convert.ToInt32(dr["max_no"]);
                            currentNo = (dr["current_no"] == DBNull.Value) ? 0 : Convert.ToInt32(dr["current_no"]);
                        }
                    }
                }

                // Brings the counter up to the highest issued number. Example: max_no 12 and
                // current_no 9 set the counter to 12, so the next increment yields 13. GREATEST
                // keeps an existing counter from ever moving backwards.
                if (needUpdate == 1 && maxNo > currentNo)
                {
                    sql = @"
                        INSERT INTO voucher_no_counter (
                            voucher_type_id,
                            owner_id,
                            year_of_voucher,
                            current_no
                        )
                        VALUES (
                            @voucher_type_id,
                            @owner_id,
                            @year,
                            @max_no
                        )
                        ON DUPLICATE KEY UPDATE
                        current_no = GREATEST(current_no, VALUES(current_no));
                        ";

                    MySqlParameter[] parameters = {
                        new MySqlParameter("@voucher_type_id", intVoucherType),
                        new MySqlParameter("@owner_id",Convert.ToInt32(strOwnerID) ),
                        new MySqlParameter("@year",strYear ),
                        new MySqlParameter("@max_no",maxNo )
                    };

                    // A negative result from ExecuteNonQueryAsync is treated as failure and gives
                    // null.
                    if (await MySqlUtil.ExecuteNonQueryAsync(sql, tran, tran.Connection, parameters) < 0)
                    {
                        return null;
                    }

                }

                //auto update option end


                sql = @"
                    INSERT INTO voucher_no_counter (voucher_type_id, owner_id, year_of_voucher, current_no)
                    VALUES (@voucher_type_id, @owner_id, @year_of_voucher, LAST_INSERT_ID(1))
                    ON DUPLICATE KEY UPDATE
                    current_no = LAST_INSERT_ID(current_no + 1);
                    ";

                // The upsert either creates the counter at 1 or adds 1 to it. Wrapping the value
                // in LAST_INSERT_ID(expr) makes MySQL keep that value as the session's last insert
                // id, so GetLastInsertIdAsync on the same transaction reads back exactly the
                // number this call reserved.
                MySqlParameter[] parameters1 = {
                        new MySqlParameter("@voucher_type_id", intVoucherType),
                        new MySqlParameter("@owner_id",Convert.ToInt32(strOwnerID) ),
                        new MySqlParameter("@year_of_voucher",strYear )
                    };

                if (await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null, parameters1) < 0)
                {
                    return null;
                }

                // A null or empty result means no serial could be read, and the method returns
                // null.
                string strMaxNo = await MySqlUtil.GetLastInsertIdAsync(tran, null);


                if ( strMaxNo == null || strMaxNo.Length <= 0)
                {
                    return null;
                }

                int intMaxNo = int.Parse(strMaxNo);
                // Both branches set LAST_INSERT_ID(expr), so a 0 is not expected here.
                if (intMaxNo == 0)
                {
                    intMaxNo += 1;
                }

                // Records the reserved serial together with the user. These voucher_no rows are
                // what the MAX query above reads when it checks whether the counter needs to catch
                // up.
                sql = @"
                    INSERT INTO voucher_no
                    (voucher_type_id, owner_id, year_of_voucher, max_no, user_id)
                    VALUES
                    (@voucher_type_id, @owner_id, @year_of_voucher, @max_no, @user_id);
                    ";
                

                MySqlParameter[] parameters2 = {
                        new MySqlParameter("@voucher_type_id", intVoucherType),
                        new MySqlParameter("@owner_id",Convert.ToInt32(strOwnerID) ),
                        new MySqlParameter("@year_of_voucher",strYear ),
                        new MySqlParameter("@max_no",intMaxNo ),
                        new MySqlParameter("@user_id",intUserID )
                    };

                // Unlike the counter steps, an insert that affects zero rows is also treated as
                // failure here.
                if (await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null,parameters2) <= 0)
                {
                    return null;
                }

                // The number is built as prefix, then year, then optional month and day, then
                // optional separator, then serial. Example: prefix "SB", two-digit year "31",
                // separator "-", serial 7 and minimum 4 digits give "SB31-0007".
                strDocNo = strStartLetter;

                // Any setting other than 4 keeps only the last two of the four year digits.
                if (intNumForYear != 4)
                {
                    strYear = strYear.Substring(2, 2);
                }


                strDocNo += strYear;

                // Month and day are each padded to two digits, giving four more characters.
                if (intIncludeMonthAndDay == 1)
                {
                    strDocNo += String.Format("{0:D2}", DateDocument.Month) + String.Format("{0:D2}", DateDocument.Day);
                }

                // The separator is added only when the flag is exactly 1, and it sits between the
                // date part and the serial.
                if (intIncludeSeparator == 1)
                {
                    strDocNo += strSeparator;
                }

                // PadLeft only adds zeros. A serial with more digits than the minimum is kept
                // whole, so 12345 with minimum 4 stays "12345".
                strMaxNo = intMaxNo.ToString().PadLeft(intMinNumOfDigitsForSN, '0');
                strDocNo += strMaxNo;
            }
            catch (Exception ex)
            {
                // On any exception the caller gets null, even if the counter was already advanced
                // inside the transaction.
                strDocNo = null;
                MessageBox.Show(ex.Message);
            }

            return strDocNo;
        }
        

        /// <summary>
        /// Checks the monthly document limit and is true only for an expired online or local trial.
        /// It counts rows of strTableName whose voucher_date falls in the same year and month as
        /// DateDocument.
        /// </summary>
        public static async Task<bool> IsOverRestrictedQtyOfVoucher(string strTableName, DateTime DateDocument, bool blnShowMsg = true)
        {
            bool blnIsOver = false;

            try
            {
                if (gVar.gblnIsUsingOnlineTrial == true || gVar.gLicense.IsLocalTrial == 1)
                {
                    if (gVar.gblnHasExpired == true)
                    {
                        string strCount = await MySqlUtil.GetSingleValueAsync("select count(*) as total from " + strTableName + " where owner_id=@owner_id and year(voucher_date) =" + string.Format("{0:D4}", DateDocument.Year) + " and month(voucher_date)=" + string.Format("{0:D2}", DateDocument.Month), null, null, new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID) });

                        if (strCount != null && strCount.Length > 0)
                        {
                            string strRestrictedQtyOfVoucher = await MySqlUtil.GetSingleValueAsync("select restricted_qty_of_voucher from owner  where owner_id=@owner_id", null, null, new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID) });


                            // At the limit already counts as over, because one more document would
                            // exceed it. A null limit makes int.Parse throw, and the catch returns
                            // false.
                            if (int.Parse(strCount) >= int.Parse(strRestrictedQtyOfVoucher))
                            {

                                blnIsOver = true;
                                if (blnShowMsg)
                                {
                                    // Message 30369 is shown with its "?" replaced by the limit
                                    // read from the owner row.
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30369").Replace("?", strRestrictedQtyOfVoucher));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnIsOver;
        }


        
        /// <summary>
        /// Goods limit check, active only for an expired trial. intNumberToAdd lets a batch be
        /// tested before it is saved. Example: 48 valid goods, 3 to add and a limit of 50 give 51
        /// &gt; 50, so the check is over.
        /// </summary>
        public static async Task<bool> IsOverRestrictedQtyOfGoods(int intNumberToAdd, bool blnShowMsg = true)
        {
            bool blnIsOver = false;

            try
            {
                if (gVar.gblnIsUsingOnlineTrial == true || gVar.gLicense.IsLocalTrial == 1)
                {
                    if (gVar.gblnHasExpired == true)
                    {
                        string strCount = await MySqlUtil.GetSingleValueAsync("select count(*) as total from goods  where owner_id=@owner_id and is_valid=1", null, null, new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID) });

                        if (strCount != null && strCount.Length > 0)
                        {
                            string strRestrictedQtyOfGoods = await MySqlUtil.GetSingleValueAsync("select restricted_qty_of_goods from owner  where owner_id=@owner_id", null, null, new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID) });

                            
                            int intRestrictedQtyOfGoods = int.Parse(strRestrictedQtyOfGoods);

                            // Strictly greater than is used here because the count already
                            // includes the planned additions.
                            if (int.Parse(strCount) + intNumberToAdd > intRestrictedQtyOfGoods)
                            {
                                blnIsOver = true;
                                if (blnShowMsg)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30207").Replace("?", strRestrictedQtyOfGoods));
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnIsOver;
        }
        
        /// <summary>
        /// User limit check, active only for an expired trial. It counts users whose forbid_login
        /// is 0, and being at the limit counts as over.
        /// </summary>
        public static async Task<bool> IsOverRestrictedQtyOfUser(bool blnShowMsg = true)
        {
            bool blnIsOver = false;

            try
            {
                if (gVar.gblnIsUsingOnlineTrial == true || gVar.gLicense.IsLocalTrial == 1)
                {
                    if (gVar.gblnHasExpired == true)
                    {
                        string strCount = await MySqlUtil.GetSingleValueAsync("select count(*) as total from user  where owner_id=@owner_id and forbid_login=0", null, null, new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID) });

                        if (strCount != null && strCount.Length > 0)
                        {
                            string strRestrictedQtyOfUser = await MySqlUtil.GetSingleValueAsync("select restricted_qty_of_user from owner  where owner_id=@owner_id", null, null, new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID) });


                            int intRestrictedQtyOfUser = int.Parse(strRestrictedQtyOfUser);
                            if (int.Parse(strCount) >= intRestrictedQtyOfUser)
                            {
                                
                                blnIsOver = true;
                                if (blnShowMsg)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30370").Replace("?", strRestrictedQtyOfUser));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnIsOver;
        }

        

        /// <summary>
        /// Warehouse limit check. For an expired trial it compares valid warehouses against the
        /// owner's limit, with being at the limit counting as over.
        /// </summary>
        public static async Task<bool> IsOverRestrictedQtyOfWarehouse( bool blnShowMsg = true)
        {
            bool blnIsOver = false;

            try
            {
                if (gVar.gblnIsUsingOnlineTrial == true || gVar.gLicense.IsLocalTrial == 1)
                {
                    if (gVar.gblnHasExpired == true)
                    {
                        string strCount = await MySqlUtil.GetSingleValueAsync("select count(*) as total from warehouse  where owner_id=@owner_id and is_valid=1", null, null, new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID) });

                        if (strCount != null && strCount.Length > 0)
                        {
                            string strRestrictedQtyOfWarehouse = await MySqlUtil.GetSingleValueAsync("select restricted_qty_of_warehouse from owner  where owner_id=@owner_id", null, null, new MySqlParameter[] { new MySqlParameter("@owner_id", gVar.gstrOwnerID) });


                            int intRestrictedQtyOfWarehouse = int.Parse(strRestrictedQtyOfWarehouse);
                            if (int.Parse(strCount) >= intRestrictedQtyOfWarehouse)
                            {
                                
                                blnIsOver = true;
                                if (blnShowMsg)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30371").Replace("?", strRestrictedQtyOfWarehouse));
                                }
                            }
                        }

                        // The expired trial case ends here, so the edition check below is never
                        // reached for it.
                        return blnIsOver;
                    }
                }

                // Outside an expired trial, edition type 1 always reports over and shows the
                // message with a limit of 1.
                if(gVar.gLicense != null && gVar.gLicense.EditionType == 1)
                {
                    blnIsOver = true;
                    if (blnShowMsg)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30371").Replace("?", 1.ToString() ));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnIsOver;
        }

        

        /// <summary>
        /// Scrolls grd so the row at intIndex is visible and can select and focus it. An index past
        /// the last item returns at once, and a negative index does nothing.
        /// </summary>
        public static void DatagridScrollIntoRow(System.Windows.Controls.DataGrid grd, int intIndex, bool blnSelectRow = false)
        {
            try
            {
                if (intIndex > grd.Items.Count - 1) //If the dataset changed, the parameter intIndex must be changed to the max subscript
                {
                    return;
                }

                if (intIndex >= 0)
                {
                    // With row virtualization, a row that has not been generated has no container,
                    // so ContainerFromIndex returns null.
                    var rows = (DataGridRow)grd.ItemContainerGenerator.ContainerFromIndex(intIndex);
                    if (rows == null)
                    {
                        // Scrolling and then forcing UpdateLayout generates the row's container,
                        // so the second lookup can find it.
                        grd.ScrollIntoView(grd.Items[intIndex]);
                        grd.UpdateLayout();
                        rows = (DataGridRow)grd.ItemContainerGenerator.ContainerFromIndex(intIndex);
                    }
                    else
                    {
                        grd.ScrollIntoView(grd.Items[intIndex]);
                    }

                    // Selection and focus happen only when a container exists. If the row still
                    // has none, the grid is scrolled but nothing is selected.
                    if (rows != null && blnSelectRow == true)
                    {
                        rows.IsSelected = true;
                        rows.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Picks a top offset from the primary screen height. Heights of 1080 or more give 100.
        /// Heights from 900 up to 1080 use 7 percent, so 900 gives 63. Smaller screens use 5
        /// percent, so 768 gives 38.4 before MyRound to 0 decimals.
        /// </summary>
        public static decimal GetTopForLayout()
        {
            decimal decTop = 100;

            try
            {
                double dblScreenHeight = SystemParameters.PrimaryScreenHeight;
                
                if (dblScreenHeight >= 1080)
                {
                    decTop = 100;
                }
                else
                {
                    if (dblScreenHeight >= 900)
                    {
                        decTop = gFun.MyRound((decimal)(dblScreenHeight * 0.07), 0);
                    }
                    else
                    {

                        decTop = gFun.MyRound((decimal)(dblScreenHeight * 0.05), 0);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return decTop;
                
        }

        /// <summary>
        /// True when any money_io row of this owner uses the settlement account id. A query failure
        /// shows the error and returns false.
        /// </summary>
        public static async Task<bool> IsUsedSA(string strId)
        {
            bool isUsed = false;
            try
            {


                if (await MySqlUtil.ExistsAsync("select row_id from money_io  where settlement_account_id=@id and owner_id=@owner_id  limit 0,1", null, null, new MySqlParameter[] { new MySqlParameter("@id", strId), new MySqlParameter("@owner_id", gVar.gstrOwnerID) }))
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return isUsed;
        }


        public static async Task<bool> IsUsedDeliveryMethods(string strId)
        {
            bool isUsed = false;
            try
            {
                // The sb, sq and so tables are checked in order, and the first match returns true
                // without running the remaining queries.
                if (await MySqlUtil.ExistsAsync("select owner_id from sb  where delivery_way_id=@id and owner_id=@owner_id  limit 0,1", null, null, new MySqlParameter[] { new MySqlParameter("@id", strId), new MySqlParameter("@owner_id", gVar.gstrOwnerID) }))
                {
                    return true;
                }

                if (await MySqlUtil.ExistsAsync("select owner_id from sq  where delivery_way_id=@id and owner_id=@owner_id  limit 0,1", null, null, new MySqlParameter[] { new MySqlParameter("@id", strId), new MySqlParameter("@owner_id", gVar.gstrOwnerID) }))
                {
                    return true;
                }

                if (await MySqlUtil.ExistsAsync("select owner_id from so  where delivery_way_id=@id and owner_id=@owner_id  limit 0,1", null, null, new MySqlParameter[] { new MySqlParameter("@id", strId), new MySqlParameter("@owner_id", gVar.gstrOwnerID) }))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return isUsed;

        }

        /// <summary>
        /// Only sb rows are searched for this delivery status id.
        /// </summary>
        public static async Task<bool> IsUsedDeliveryStatus(string strId)
        {
            bool isUsed = false;
            try
            {
                if (await MySqlUtil.ExistsAsync("select owner_id from sb  where delivery_status_id=@id and owner_id=@owner_id  limit 0,1", null, null, new MySqlParameter[] { new MySqlParameter("@id", strId), new MySqlParameter("@owner_id", gVar.gstrOwnerID) }))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return isUsed;

        }

        /// <summary>
        /// Checks customer_supplier first, then sb and so, and the first match returns true.
        /// </summary>
        public static async Task<bool> IsUsedPaymentTerms(string strId)
        {
            bool isUsed = false;
            try
            {
                if (await MySqlUtil.ExistsAsync("select row_id from customer_supplier  where payment_terms_id=@id and owner_id=@owner_id  limit 0,1", null, null, new MySqlParameter[] { new MySqlParameter("@id", strId), new MySqlParameter("@owner_id", gVar.gstrOwnerID) }))
                {
                    return true;
                }

                // The sb and so columns are named payment_tearms_id, unlike payment_terms_id in
                // customer_supplier.
                if (await MySqlUtil.ExistsAsync("select sbid from sb  where payment_tearms_id=@id and owner_id=@owner_id  limit 0,1", null, null, new MySqlParameter[] { new MySqlParameter("@id", strId), new MySqlParameter("@owner_id", gVar.gstrOwnerID) }))
                {
                    return true;
                }

                if (await MySqlUtil.ExistsAsync("select soid from so  where payment_tearms_id=@id and owner_id=@owner_id  limit 0,1", null, null, new MySqlParameter[] { new MySqlParameter("@id", strId), new MySqlParameter("@owner_id", gVar.gstrOwnerID) }))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return isUsed;

        }

        public static async Task<bool> IsUsedUnit(string strId)
        {
            string strSql = null;
            bool isUsed = false;
            try
            {
                strSql = "select goods_id from goods  where owner_id=@owner_id";
                // With double units on, a unit counts as used when it is either the small or the
                // big unit of any goods. With them off, only small_unit_id is checked.
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    strSql += " and (small_unit_id = @id or big_unit_id=@id)";
                }
                else
                {
                    strSql += " and small_unit_id = @id";
                }
                strSql += "  limit 0,1";

                if (await MySqlUtil.ExistsAsync(strSql, null, null, new MySqlParameter[] { new MySqlParameter("@id", strId), new MySqlParameter("@owner_id", gVar.gstrOwnerID) }))
                {
                    return true;
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return isUsed;
        }

        /// <summary>
        /// Copies the owner row's contact and bank details into gVar.gMyCompany, creating that
        /// object first if needed. It opens its own connection, which is disposed afterwards, so it
        /// does not run inside any caller's transaction.
        /// </summary>
        public static async Task LoadCompanyInfo()
        {
            string strsql;

            try
            {
                if (gVar.gMyCompany == null)
                {
                    gVar.gMyCompany = new CompanyClass();
                }

                strsql = "select * from owner where owner_id=@owner_id";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(strsql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {

                            // If no owner row matches, the fields keep their earlier values; on a
                            // new object they stay at their defaults.
                            if (await dr.ReadAsync())
                            {
                                gVar.gMyCompany.CompanyName = dr["owner_name"].ToString();
                                gVar.gMyCompany.Address = dr["address"].ToString();
                                gVar.gMyCompany.Mobile = dr["mobile"].ToString();
                                gVar.gMyCompany.Tel = dr["tel"].ToString();
                                gVar.gMyCompany.Fax = dr["fax"].ToString();
                                gVar.gMyCompany.Contact = dr["contact"].ToString();
                                gVar.gMyCompany.Email = dr["email"].ToString();
                                gVar.gMyCompany.CompanyBankAccount = dr["bank_account"].ToString();
                            }

                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }
}
