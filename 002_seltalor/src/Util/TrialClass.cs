/*
 * Sets up the database rows of a new online trial company and tells how many trial days are left.
 * The registration path opens a connection, then runs every insert in one transaction, passing
 * owner, user, currency and category IDs from one insert to the next through LAST_INSERT_ID. The
 * expiry check reads the begin date written by that first insert. It compares that date with the
 * server's current date and stores the days left in gVar.
 */
using MySqlConnector;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace seltalor.Util
{
    /// <summary>
    /// Online trial: the rows of a newly registered trial company, and the trial period.
    /// </summary>
    class TrialClass
    {
        /// <summary>
        /// TrialExpired measures against this. A company is expired once 30 or more days have
        /// passed since trial_begin_date.
        /// </summary>
        public const int TRIAL_DAYS = 30;

        /// <summary>
        /// Creates, in one transaction on the current database, the new company's rows: owner, admin user (the e-mail
        /// as username) and its employee row, system parameters, document-number letters, primary currency (this machine's region),
        /// the system goods categories (root at level 0, "uncategorised" at level 1), reserved warehouse and the reserved
        /// retail (is_reserved=2) and wholesale (is_reserved=1) customers.
        /// A failure throws and nothing is kept.
        /// </summary>
        public static async Task<bool> BuildDataWhenRegisterTrial(string strCompanyName, string strContactName, string strUsername, string strPSW)
        {
            // The connection is disposed when the inner call returns or throws. The server ID and
            // store flag come from gVar here.
            using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
            {
                return await BuildDataWhenRegisterTrial(conn, strCompanyName, strContactName, strUsername, strPSW, gVar.ServerID, gVar.gblnIsFromMSStore);
            }
        }

        /// <summary>
        /// This overload lets the caller supply the connection, server ID and store flag instead of
        /// gVar. It needs an open connection with no transaction already running on it.
        /// </summary>
        public static async Task<bool> BuildDataWhenRegisterTrial(MySqlConnection conn, string strCompanyName, string strContactName, string strUsername, string strPSW, int intServerID, bool blnIsFromMSStore)
        {
            using (MySqlTransaction tran = await conn.BeginTransactionAsync())
            {
                // trial_begin_date is set by the server's now(). TrialExpired later compares it
                // with curdate(), so both dates come from the server clock.
                await MySqlUtil.ExecuteNonQueryAsync("insert into owner(owner_name,contact,email,server_id,trial_begin_date,is_from_ms_store) values(@owner_name,@contact,@email,@server_id,now(),@is_from_ms_store)", tran, null,
                    new MySqlParameter("@owner_name", strCompanyName), new MySqlParameter("@contact", strContactName), new MySqlParameter("@email", strUsername),
                    new MySqlParameter("@server_id", intServerID), new MySqlParameter("@is_from_ms_store", blnIsFromMSStore ? 1 : 0));
                // LAST_INSERT_ID is per connection and gives the last auto-increment value. Each
                // read must therefore follow its own insert on this same transaction before the
                // next insert. int.Parse throws if nothing comes back.
                string strOwnerID = await MySqlUtil.GetSingleValueAsync("select LAST_INSERT_ID()", tran);
                int intOwnerID = int.Parse(strOwnerID);

                // The admin flags are fixed: is_admin=1, on_job=1 and forbid_login=0, so the new
                // user can sign in at once.
                await MySqlUtil.ExecuteNonQueryAsync("insert into user(owner_id,username,psw,fullname,is_admin,on_job,forbid_login) values(@owner_id,@username,@psw,@fullname,1,1,0)", tran, null,
                    new MySqlParameter("@owner_id", intOwnerID), new MySqlParameter("@username", strUsername), new MySqlParameter("@psw", strPSW), new MySqlParameter("@fullname", strContactName));
                string strUserID = await MySqlUtil.GetSingleValueAsync("select LAST_INSERT_ID()", tran);

                // The admin is also the company's first employee, so the salesperson/buyer lists of a new document are not empty.
                await MySqlUtil.ExecuteNonQueryAsync("insert into employee(owner_id,fullname,related_user_id) values(@owner_id,@fullname,@related_user_id)", tran, null,
                    new MySqlParameter("@owner_id", intOwnerID), new MySqlParameter("@fullname", strContactName.Length > 50 ? strContactName.Substring(0, 50) : strContactName),
                    new MySqlParameter("@related_user_id", int.Parse(strUserID)));

                // Only owner_id is given. Every other parameter column takes the table's default.
                await MySqlUtil.ExecuteNonQueryAsync("insert into sys_para(owner_id) values(@owner_id)", tran, null, new MySqlParameter("@owner_id", intOwnerID));

                // One row holds a prefix for each document type, in the order the columns are
                // listed.
                await MySqlUtil.ExecuteNonQueryAsync("insert into voucher_no_start_letter(owner_id,sq,sale_order,sale_bill,sale_bill_return,po,pi,pi_return,receipt,payment_bill,expense,income)"
                    + " values(@owner_id,'SQ','SO','SB','SR','PO','PR','RT','RCPT','PV','EXP','INC')", tran, null, new MySqlParameter("@owner_id", intOwnerID));

                // The primary currency comes from the machine's region settings, not from the
                // server. It is stored with is_primary=1 and ex_rate=1.
                RegionInfo region = RegionInfo.CurrentRegion;
                string strCurrencyName = region.CurrencyEnglishName;
                // The currency name is cut to 30 characters. The ISO code and symbol are stored as
                // the region gives them.
                await MySqlUtil.ExecuteNonQueryAsync("insert into currency(owner_id,currency_code,currency_symbol,currency_name,is_primary,ex_rate) values(@owner_id,@currency_code,@currency_symbol,@currency_name,1,1)", tran, null,
                    new MySqlParameter("@owner_id", intOwnerID), new MySqlParameter("@currency_code", region.ISOCurrencySymbol), new MySqlParameter("@currency_symbol", region.CurrencySymbol),
                    new MySqlParameter("@currency_name", strCurrencyName.Length > 30 ? strCurrencyName.Substring(0, 30) : strCurrencyName));
                // This ID is given to both reserved customers below.
                string strCurrencyID = await MySqlUtil.GetSingleValueAsync("select LAST_INSERT_ID()", tran);

                // The same statement is reused for both system categories, each with is_sys=1.
                string strSQL = "insert into goods_category(owner_id,category_name,is_sys,level,parent_category_id) values(@owner_id,@category_name,1,@level,@parent_category_id)";
                // The cast to object is needed. A bare 0 would convert to MySqlDbType and pick the
                // (name, type) constructor instead of setting the value. The root has parent -1.
                await MySqlUtil.ExecuteNonQueryAsync(strSQL, tran, null, new MySqlParameter("@owner_id", intOwnerID), new MySqlParameter("@category_name", gFun.ReadTextFromLanguage("10062")),
                    new MySqlParameter("@level", (object)0), new MySqlParameter("@parent_category_id", -1));
                string strRootCategoryID = await MySqlUtil.GetSingleValueAsync("select LAST_INSERT_ID()", tran);
                // The "uncategorised" category sits at level 1 under the root, using the ID just
                // read.
                await MySqlUtil.ExecuteNonQueryAsync(strSQL, tran, null, new MySqlParameter("@owner_id", intOwnerID), new MySqlParameter("@category_name", gFun.ReadTextFromLanguage("10063")),
                    new MySqlParameter("@level", 1), new MySqlParameter("@parent_category_id", int.Parse(strRootCategoryID)));

                // The warehouse name is the current language's text, so it is stored in whichever
                // language is active during registration.
                await MySqlUtil.ExecuteNonQueryAsync("insert into warehouse(owner_id,warehouse_name,is_reserved,is_valid) values(@owner_id,@warehouse_name,1,1)", tran, null,
                    new MySqlParameter("@owner_id", intOwnerID), new MySqlParameter("@warehouse_name", gFun.ReadTextFromLanguage("ID_WAREHOUSE_SINGULAR")));

                // Both reserved customers use status_id 1 and the primary currency. They differ in
                // name, is_reserved and price level.
                strSQL = "insert into customer_supplier(owner_id,cs_name,status_id,type,is_reserved,price_level_id,currency_id) values(@owner_id,@cs_name,1,@type,@is_reserved,@price_level_id,@currency_id)";
                await MySqlUtil.ExecuteNonQueryAsync(strSQL, tran, null, new MySqlParameter("@owner_id", intOwnerID), new MySqlParameter("@cs_name", gFun.ReadTextFromLanguage("10518")),
                    new MySqlParameter("@type", (int)gVar.CustomerSupplierType.CCUSTOMER), new MySqlParameter("@is_reserved", 2),
                    new MySqlParameter("@price_level_id", (int)gVar.enumPriceLevel.PRICE_RETAIL), new MySqlParameter("@currency_id", int.Parse(strCurrencyID)));
                await MySqlUtil.ExecuteNonQueryAsync(strSQL, tran, null, new MySqlParameter("@owner_id", intOwnerID), new MySqlParameter("@cs_name", gFun.ReadTextFromLanguage("10519")),
                    new MySqlParameter("@type", (int)gVar.CustomerSupplierType.CCUSTOMER), new MySqlParameter("@is_reserved", 1),
                    new MySqlParameter("@price_level_id", (int)gVar.enumPriceLevel.PRICE_WHOLESALE), new MySqlParameter("@currency_id", int.Parse(strCurrencyID)));

                // The custom price levels, off and unnamed until the user enables them in the system parameters.
                for (int intLevel = gVar.enumPriceLevel.PRICE_LEVEL_A; intLevel <= gVar.enumPriceLevel.PRICE_LEVEL_E; intLevel++)
                    await MySqlUtil.ExecuteNonQueryAsync("insert into customer_price_level(owner_id,price_level_id,is_enabled,is_reserved) values(@owner_id,@price_level_id,0,0)", tran, null,
                        new MySqlParameter("@owner_id", intOwnerID), new MySqlParameter("@price_level_id", intLevel));

                // Commit is the last step. Any exception thrown earlier skips it, and the
                // transaction is then disposed uncommitted.
                await tran.CommitAsync();
            }
            // The method never returns false. Every failure surfaces as an exception.
            return true;
        }

        /// <summary>
        /// The trial runs TRIAL_DAYS days from owner.trial_begin_date; sets gVar.TrialDaysRemainning (0 once over)
        /// and returns true when it is over.
        /// </summary>
        public static async Task<bool> TrialExpired(string strOwnerID, bool blnShowMsg, int intIsLocalTrial)
        {
            // datediff gives whole days between the server's current date and the begin date. The
            // result is null when no owner row matches or the date is null.
            string strDays = await MySqlUtil.GetSingleValueAsync("select datediff(curdate(),trial_begin_date) from owner where owner_id=@owner_id", null, null,
                new MySqlParameter("@owner_id", strOwnerID));
            // A null result counts as TRIAL_DAYS elapsed, leaving 0 days. For example, 12 days
            // elapsed gives 18 left, and 35 elapsed gives -5.
            int intRemaining = TRIAL_DAYS - (strDays == null ? TRIAL_DAYS : int.Parse(strDays));
            // A negative count is shown as 0, so -5 becomes 0.
            gVar.TrialDaysRemainning = Math.Max(intRemaining, 0);
            // Exactly 30 elapsed days leaves 0 and already counts as expired.
            return intRemaining <= 0;
        }
    }
}
