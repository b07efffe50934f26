/*
 * Holds a serializable customer record and a set of static helpers that read customer data from
 * MySQL and write it back. The helpers check whether a customer, address or contact is referenced
 * by quotation, sales, return, receipt or money in/out rows. They also work out opening and total
 * balances, fill WPF combo boxes with a customer's addresses and contacts, resolve names to IDs,
 * pick a fallback goods price, and insert or update a customer row. Most lookups are scoped by
 * gVar.gstrOwnerID, and several take a MySqlTransaction or MySqlConnection so callers can run them
 * inside their own unit of work. Each helper catches its own exceptions, shows the message in a
 * MessageBox and returns its default value, so callers get false, null, an empty string or -1
 * rather than an exception.
 */
using System;

using System.Windows;
using seltalor;
using MySqlConnector;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace seltalor.Util
{
    /// <summary>
    /// Data holder for a customer: contact details, pricing settings, payment and delivery choices,
    /// and currency and exchange-rate values. The static methods below do not read or fill these
    /// properties; they work directly against the database.
    /// </summary>
    [System.Serializable]
   public class CSClass
    {
        public string id { get;set;}
        public string code { get; set; }
        public string name { get; set; }
        public string desc { get; set; }
        public string contact { get; set; }
        public string mobile { get; set; }
        public string tel { get; set; }
        public string wechat { get; set; }
        public string email { get; set; }
        public string address { get; set; }
        public string remark { get; set; }
        /// <summary>
        /// contact_combanation and code_and_name are plain strings with no setter logic, so
        /// whatever fills them must compose the combined text itself.
        /// </summary>
        public string contact_combanation { get; set; }
        public string code_and_name { get; set; }
        public int price_level_id { get; set; }
        public int price_level_for_not_set { get; set; }
        /// <summary>
        /// Typed as decimal, while SaveCustomer writes the discount as a percentage string column,
        /// discount_rate_percentage.
        /// </summary>
        public decimal discount_rate { get; set; }
        public int payment_terms_id { get; set; }
        public int delivery_way_id { get; set; }
        public int is_reserved { get; set; }
        public int CurrencyID { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }
        public string CurrencyCodeAndSymbol { get; set; }
        public int FormatID { get; set; }
        public int IsPrimary { get; set; }
        /// <summary>
        /// Exchange rate paired with CurrencyID; SaveCustomer stores a rate like this as
        /// initial_ex_rate, defaulting to 1 when none is given.
        /// </summary>
        public decimal ExRate { get; set; }
        public string ExRateUpdatedDate { get; set; }

        /// <summary>
        /// Returns true as soon as any one of four tables holds a row for the customer: quotations
        /// (sq), sales (so), sales returns (sb), then money_io. Unlike IsUsingCustomer, it does not
        /// filter sb by is_valid and checks money_io instead of receipt.
        /// </summary>
        public static async Task<bool> IsTransactedCustomer(string strCustomerID)
        {
            bool blnExisted = false;
            string strSQL;
            try
            {
                // quotation
                strSQL = " select owner_id from sq " + " where customer_id=@customer_id" + " limit 0,1 ";
                blnExisted = await MySqlUtil.ExistsAsync(strSQL, null, null, new MySqlParameter("@customer_id", strCustomerID));
                if (blnExisted)
                    return true;

                // sales voucher
                strSQL = " select owner_id from so " + " where customer_id=@customer_id" + " limit 0,1 ";
                blnExisted = await MySqlUtil.ExistsAsync(strSQL, null, null, new MySqlParameter("@customer_id", strCustomerID));
                if (blnExisted)
                    return true;

                // sales return
                strSQL = " select owner_id from sb " + " where customer_id=@customer_id" + " limit 0,1 ";
                blnExisted = await MySqlUtil.ExistsAsync(strSQL, null, null, new MySqlParameter("@customer_id", strCustomerID));
                if (blnExisted)
                    return true;

                // money in / out
                strSQL = " select owner_id from money_io " + " where customer_supplier_id=@customer_id" + " limit 0,1 ";
                blnExisted = await MySqlUtil.ExistsAsync(strSQL, null, null, new MySqlParameter("@customer_id", strCustomerID));
                if (blnExisted)
                    return true;

            }
            catch (Exception ex)
            {
                // An exception in any probe ends the chain early. Since every earlier probe
                // returned false, blnExisted is still false here, so a failure reads as "not
                // transacted".
                MessageBox.Show(ex.Message);
            }
                return blnExisted;
        }
        /// <summary>
        /// Computes the balance owed before a statement period begins: the customer's initial_due
        /// plus the sum of valid money_io due_added amounts dated strictly before
        /// strSatementDateFrom. For example, an initial_due of 500 and earlier due_added rows of
        /// 100 and 20 give 620, returned formatted by gFun.Thousands. An empty string comes back if
        /// anything fails.
        /// </summary>
        public static async Task<string> GetStatementInitialBalance(string strCustomerID, string strSatementDateFrom)
        {
            string strResult = "";
            try
            {
                string strSQL;
                strSQL = "select initial_due from customer_supplier where row_id=@customer_id";
                string strInitialDue = await MySqlUtil.GetSingleValueAsync(strSQL, null, null, new MySqlParameter("@customer_id", strCustomerID));
                // A missing customer or an empty initial_due counts as zero, so Decimal.Parse
                // below always gets a number string.
                if (strInitialDue == null || strInitialDue.Length <= 0)
                    strInitialDue = "0";

                strSQL = "select sum(due_added) as total from money_io";
                strSQL = strSQL + " where is_valid=1 and customer_supplier_id=@customer_id";
                // The strict "<" keeps vouchers dated on the start day out of the opening balance,
                // so they can appear inside the statement period itself.
                strSQL = strSQL + " and voucher_date<@date_from";

                string DueAdded = await MySqlUtil.GetSingleValueAsync(strSQL, null, null,
                    new MySqlParameter("@customer_id", strCustomerID),
                    new MySqlParameter("@date_from", strSatementDateFrom));
                // SUM over no matching rows yields no value; that case is treated as zero, the
                // same as a customer with no prior movements.
                if (DueAdded == null || DueAdded.Length <= 0)
                    DueAdded = "0";

                // Each part is rounded to gVar.SysPara.AmountDP before the two are added, unlike
                // GetTotalDue, which adds the unrounded values.
                Decimal decResult = gFun.MyRound(Decimal.Parse(strInitialDue), gVar.SysPara.AmountDP) + gFun.MyRound(Decimal.Parse(DueAdded), gVar.SysPara.AmountDP);
                strResult = gFun.Thousands(decResult, gVar.SysPara.AmountDP).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        /// <summary>
        /// Returns initial_due plus the sum of valid money_io due_added for the customer, formatted
        /// with thousands separators. With no dates it covers all movements; strBeginDate and
        /// strEndDate each add an inclusive bound only when non-null. Returns an empty string on
        /// failure.
        /// </summary>
        public static async Task<string> GetTotalDue(string strCustomerID, string strBeginDate = null, string strEndDate = null)
        {
            string strResult="";
            string strInitialDue;
            try
            {
            
                   string strSQL = "select initial_due from customer_supplier where row_id=@customer_id";

                strInitialDue = await MySqlUtil.GetSingleValueAsync(strSQL, null, null, new MySqlParameter("@customer_id", strCustomerID));
                if (strInitialDue==null || strInitialDue.Length <=0)
                    strInitialDue = "0";

                 strSQL = "select sum(due_added) as total from money_io" ;
               strSQL = strSQL + " where is_valid=1 and customer_supplier_id=@customer_id";
            // Each date clause is appended only when its argument is supplied, so passing just
            // strEndDate gives an "up to and including" total.
            if ( strBeginDate !=null)
            {
                strSQL = strSQL + " and voucher_date>=@begin_date";
            }
            if ( strEndDate != null)
            {
                strSQL = strSQL + " and voucher_date<=@end_date";
            }

            // All three parameters are always attached, even when a date is null. A null date is
            // harmless because its placeholder only appears in the SQL when the matching clause
            // was appended.
            string  DueAdded =await MySqlUtil.GetSingleValueAsync(strSQL, null, null,
                new MySqlParameter("@customer_id", strCustomerID),
                new MySqlParameter("@begin_date", strBeginDate),
                new MySqlParameter("@end_date", strEndDate));
            if (DueAdded==null || DueAdded.Length <=0)
                DueAdded="0";

            // Both strings were normalised to "0" when empty, so with no initial due and no
            // movements the result is 0.
            Decimal decResult = Decimal.Parse(strInitialDue) +Decimal.Parse(DueAdded);

            strResult = gFun.Thousands(decResult, gVar.SysPara.AmountDP);


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strResult;
        }

        /// <summary>
        /// Fills cbo with the customer's addresses, default address first and then the rest
        /// alphabetically. It then selects strAddresID if given, otherwise index 1. The customer ID
        /// is escaped and inlined into the SQL rather than bound as a parameter.
        /// </summary>
        public static async Task cboLoadCustomerAddr(ComboBox cbo, string strCustomerID,string strAddresID=null)
        {
            try
            {
                // Clears any typed text first, so a value from a previously loaded customer does
                // not linger while the list is reloaded.
                cbo.Text = "";
                string strSQL;
                strSQL = "select address_id,address,is_default " + "" +
                    " from customer_supplier_addr " +
                    " where customer_supplier_id='" + MySqlHelper.EscapeString(strCustomerID ?? "") + "'" +
                    " order by is_default desc,address asc ";

                // sysFun.cboLoadFromDB does the actual loading; the third argument true is passed
                // the same way in cboLoadCustomerContact.
                await sysFun.cboLoadFromDB(cbo, strSQL,true);
                if ( strAddresID !=null &&  strAddresID.Length > 0)
                {
                    // If strAddresID matches no loaded value, SelectedValue stays null and the
                    // fallback below picks a row instead.
                    cbo.SelectedValue = strAddresID;
                }

               if (cbo.SelectedValue==null && cbo.Items.Count > 0)
                {
                    // Index 1 is chosen rather than 0, matching cboLoadCustomerContact, whose own
                    // comment describes the first item as empty; because of the is_default
                    // ordering this is the default address when one exists.
                    cbo.SelectedIndex = 1;           
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the current owner's contacts for one customer into cbo, default contact first,
        /// then alphabetically by name. Unlike cboLoadCustomerAddr, it also filters on owner_id and
        /// never tries to select a specific contact.
        /// </summary>
        public static async Task cboLoadCustomerContact(ComboBox cbo, string strCustomerID, bool blnShowFirstItem = true )
        {
            try
            {
                cbo.Text = "";
                string strSQL;
                strSQL = "select row_id,contact,is_default " + "" +
                    " from customer_supplier_contact " +
                    " where owner_id= '" + MySqlHelper.EscapeString(gVar.gstrOwnerID ?? "") + "' and customer_supplier_id='" + MySqlHelper.EscapeString(strCustomerID ?? "") + "'" +
                    " order by is_default desc,contact asc ";

                await sysFun.cboLoadFromDB(cbo, strSQL,true);

         

                // When blnShowFirstItem is false the combo is left with no selection, so the user
                // starts from a blank choice.
                if (blnShowFirstItem && cbo.Items.Count > 0)
                {
                    cbo.SelectedIndex = 1;   // skip the first item of empty 
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

         }

        /// <summary>
        /// Reports whether an address ID is referenced by any sales (so), valid sales return (sb,
        /// is_valid=1) or quotation (sq) row, checked in that order with early exit. Only sb is
        /// filtered by is_valid, so invalid returns do not block use of the address.
        /// </summary>
        public static async Task<bool> IsUsingCustomerAddress(string strAddressID)
        {
            bool blnExisted = false;

            try
            {
                // sales
                blnExisted = await MySqlUtil.ExistsAsync("select * from so where customer_address_id=@address_id" + " limit 0,1 ", null, null, new MySqlParameter("@address_id", strAddressID));
                if (blnExisted)
                {
                    return true;
                }

                // sales return
                blnExisted = await MySqlUtil.ExistsAsync("select * from sb where is_valid=1 and customer_address_id=@address_id" + " limit 0,1 ", null, null, new MySqlParameter("@address_id", strAddressID));
                if (blnExisted)
                {
                    return true;
                }

                // quotation
                blnExisted = await MySqlUtil.ExistsAsync("select * from sq where customer_address_id=@address_id" + " limit 0,1 ", null, null, new MySqlParameter("@address_id", strAddressID));
                if (blnExisted)
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnExisted;

        }

        /// <summary>
        /// Same three-table check as IsUsingCustomerAddress, but against customer_contact_id. Again
        /// only sales returns are limited to is_valid=1.
        /// </summary>
        public static async Task<bool> IsUsingCustomerContact (string strId)
        {
            bool blnExisted = false;

            try
            {
                // sales
                blnExisted = await MySqlUtil.ExistsAsync("select * from so where customer_contact_id=@contact_id" + " limit 0,1 ", null, null, new MySqlParameter("@contact_id", strId));
                if (blnExisted)
                {
                    return true;
                }

                // sales return
                blnExisted = await MySqlUtil.ExistsAsync("select * from sb where is_valid=1 and customer_contact_id=@contact_id" + " limit 0,1 ", null, null, new MySqlParameter("@contact_id", strId));
                if (blnExisted)
                {
                    return true;
                }

                // quotation
                blnExisted = await MySqlUtil.ExistsAsync("select * from sq where customer_contact_id=@contact_id" + " limit 0,1 ", null, null, new MySqlParameter("@contact_id", strId));
                if (blnExisted)
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnExisted;

        }

        /// <summary>
        /// Checks quotations, sales, valid sales returns and receipts in turn for the customer,
        /// stopping at the first hit. The optional conn lets the probes run on a caller-supplied
        /// connection instead of the null default that ExistsAsync receives elsewhere.
        /// </summary>
        public static async Task<bool> IsUsingCustomer(string strCustomerID, bool blnShowMsg, MySqlConnection conn = null)
        {
            bool blnExisted = false;
            try
            {
                string strSQL;
                // quotation
                strSQL = "select sqid from sq where customer_id=@customer_id" + " limit 0,1 ";
                blnExisted = await MySqlUtil.ExistsAsync(strSQL, null, conn, new MySqlParameter("@customer_id", strCustomerID));
                // The early return still runs the finally block below, so the "in use" message is
                // shown even though the remaining tables are skipped.
                if (blnExisted)
                    return blnExisted;

                // sales voucher
                strSQL = "select soid from so where customer_id=@customer_id" + " limit 0,1 ";
                blnExisted = await MySqlUtil.ExistsAsync(strSQL, null, conn, new MySqlParameter("@customer_id", strCustomerID));
                if (blnExisted)
                    return blnExisted;

                // sales return
                strSQL = "select sbid from sb where is_valid=1 and customer_id=@customer_id" + " limit 0,1 ";
                blnExisted = await MySqlUtil.ExistsAsync(strSQL, null, conn, new MySqlParameter("@customer_id", strCustomerID));
                if (blnExisted)
                    return blnExisted;

                //receipt voucher
                strSQL = "select receipt_id from receipt where customer_id=@customer_id" + " limit 0,1 ";
                blnExisted = await MySqlUtil.ExistsAsync(strSQL, null, conn, new MySqlParameter("@customer_id", strCustomerID));
                if (blnExisted)
                    return blnExisted;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            finally
            {
                // The message appears only when a reference was found and the caller asked for it.
                // The single & evaluates both bools, and either operator gives the same result for
                // two booleans.
                if (blnExisted & blnShowMsg)
                {
                    // The message text comes from the language table via
                    // gFun.ReadTextFromLanguage, keyed by the code string shown.
                    MessageBox.Show(gFun.ReadTextFromLanguage("30233"));
                }
            }

            return blnExisted;
        }

        /// <summary>
        /// Reports whether the current owner already has a customer_supplier row of type 1 with
        /// exactly this name. The type is written as the literal 1, while GetCustomerID uses
        /// gVar.CustomerSupplierType.CCUSTOMER.
        /// </summary>
        public static async Task<bool> ExistedCustomerName(string strCustomerName)
        {
            bool blnExisted = false;
            try
            {
                blnExisted = await MySqlUtil.ExistsAsync("select row_id " + " from customer_supplier " +
                    " where cs_name=@cs_name" +
                    " and type=" + 1.ToString() + " and owner_id=@owner_id" + " limit 0,1 ", null, null,
                    new MySqlParameter("@cs_name", strCustomerName),
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                // This early return and the final return give the same value; either way the
                // result is the ExistsAsync answer, or false after an exception.
                if (blnExisted)
                    return blnExisted;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


            return blnExisted;
        }

        /// <summary>
        /// Reports whether the current owner already has a customer category with this exact name,
        /// a natural check before creating a new category.
        /// </summary>
        public static async Task<bool> ExistedCustomerCategory(string strCategoryName)
        {

            bool blnExisted = false;

            try
            {
                blnExisted = await MySqlUtil.ExistsAsync("select * " + " from customer_category " +
                    " where category_name=@category_name" +
                    " and owner_id=@owner_id" + " limit 0,1 ", null, null,
                    new MySqlParameter("@category_name", strCategoryName),
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                if (blnExisted)
                    return blnExisted;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnExisted;
        }

        /// <summary>
        /// Looks up the category_id for a category name within the current owner. It runs through
        /// tran so it can see rows written earlier in the same transaction. Returns null when no
        /// row is found or the query fails.
        /// </summary>
        public static async Task<string> GetCustomerCategoryID(string strCategoryName, MySqlTransaction tran)
        {
            string strId = null;

            try
            {
                strId = await MySqlUtil.GetSingleValueAsync("select category_id " + " from customer_category " +
                    " where category_name=@category_name" +
                    " and owner_id=@owner_id", tran, null,
                    new MySqlParameter("@category_name", strCategoryName),
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID));

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strId;

        }

        /// <summary>
        /// Maps a price-level display name to its ID by scanning gVar.lstPriceType in order. It
        /// returns the first entry whose text equals strName exactly, using ordinal, case-sensitive
        /// string equality, or null when none matches. No database call is made.
        /// </summary>
        public static string GetPriceLevelID(string strName)
        {
            string strID = null;

            try
            {
                for (int i = 0; i < gVar.lstPriceType.Count; i++)
                {
                    if (gVar.lstPriceType[i].text.Equals(strName))
                    {
                        strID = gVar.lstPriceType[i].id.ToString();
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strID;

        }


        /// <summary>
        /// Picks a fallback selling price for one goods row from the customer's
        /// price_level_for_not_set code. 1 means retail, 2 wholesale and 4 to 8 user-defined prices
        /// 1 to 5. blnIsSmallUnit chooses the plain column, and false chooses the *_big_unit
        /// column. Any other code, including 3, returns null. For example, code 2 with
        /// blnIsSmallUnit false reads wholesale_price_big_unit. The value is rounded to
        /// gVar.SysPara.PriceDP.
        /// </summary>
        public static async Task<string> GetEPWhenNotSet(string strGoodsID, int intPriceLevelForNotSet, bool blnIsSmallUnit)
        {
            string strEP = null;
            string sql;

            try
            {
                sql = "select * from goods where goods_id=@goods_id";
                // Opens its own connection rather than taking a transaction, so the read does not
                // see uncommitted changes made by a caller's transaction.
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        // CommandTimeout is in seconds, giving this single-row lookup up to 100
                        // seconds before the command fails.
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            // Only the first row is read; if no goods row matches, strEP stays
                            // null.
                            if (await dr.ReadAsync())
                            {
                                switch (intPriceLevelForNotSet)
                                {
                                    case 1://retail price
                                        if (blnIsSmallUnit)
                                        {
                                            strEP = dr["retail_price"].ToString();
                                        }
                                        else
                                        {
                                            strEP = dr["retail_price_big_unit"].ToString();
                                        }

                                        break;
                                    case 2://wholesale price
                                        if (blnIsSmallUnit)
                                        {
                                            strEP = dr["wholesale_price"].ToString();
                                        }
                                        else
                                        {
                                            strEP = dr["wholesale_price_big_unit"].ToString();
                                        }

                                        break;
                                    case 4://u1
                                        if (blnIsSmallUnit)
                                        {
                                            strEP = dr["udf_price1"].ToString();
                                        }
                                        else
                                        {
                                            strEP = dr["udf_price1_big_unit"].ToString();
                                        }

                                        break;
                                    case 5: //u2
                                        if (blnIsSmallUnit)
                                        {
                                            strEP = dr["udf_price2"].ToString();
                                        }
                                        else
                                        {
                                            strEP = dr["udf_price2_big_unit"].ToString();
                                        }

                                        break;
                                    case 6: //u3
                                        if (blnIsSmallUnit)
                                        {
                                            strEP = dr["udf_price3"].ToString();
                                        }
                                        else
                                        {
                                            strEP = dr["udf_price3_big_unit"].ToString();
                                        }

                                        break;
                                    case 7://u4
                                        if (blnIsSmallUnit)
                                        {
                                            strEP = dr["udf_price4"].ToString();
                                        }
                                        else
                                        {
                                            strEP = dr["udf_price4_big_unit"].ToString();
                                        }

                                        break;
                                    case 8: //u5
                                        if (blnIsSmallUnit)
                                        {
                                            strEP = dr["udf_price5"].ToString();
                                        }
                                        else
                                        {
                                            strEP = dr["udf_price5_big_unit"].ToString();
                                        }

                                        break;
                                    default:
                                        strEP = null;
                                        break;
                                }

                                // A NULL database column gives an empty string through ToString,
                                // and this check leaves that empty string unparsed and returns it
                                // as is; only non-empty text is parsed and rounded.
                                if (strEP != null && strEP.Length > 0)
                                {
                                    strEP = gFun.MyRound(Decimal.Parse(strEP), gVar.SysPara.PriceDP).ToString();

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

            return strEP;
        }

        /// <summary>
        /// True when the customer row's price_level_id equals gVar.enumPriceLevel.PRICE_SPECIAL,
        /// which is concatenated into the SQL as text. It runs inside tran so it sees the customer
        /// as modified in that transaction.
        /// </summary>
        public static async Task<bool> IsExclusivePrice(MySqlTransaction tran, string strCustomerID)
        {
            bool blnExistedData = false;

            try
            {
                blnExistedData = await MySqlUtil.ExistsAsync("select cs_name from customer_supplier where row_id=@customer_id" +
                   " and price_level_id=" + gVar.enumPriceLevel.PRICE_SPECIAL, tran, null, new MySqlParameter("@customer_id", strCustomerID));

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnExistedData;

        }

        /// <summary>
        /// Any non-zero is_reserved marks the customer as reserved.
        /// </summary>
        public static async Task<bool> IsReservedCustomer(string strCustomerID)
        {

            bool blnIsReserved = false;

            try
            {
                // A null or empty ID returns false without querying the database.
                if (strCustomerID != null && strCustomerID.Length > 0)
                {
                    blnIsReserved = await MySqlUtil.ExistsAsync("select cs_name " + " from customer_supplier " +
                        " where row_id=@customer_id" + " and is_reserved!=0 ", null, null, new MySqlParameter("@customer_id", strCustomerID));
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnIsReserved;
        }

        /// <summary>
        /// Resolves a customer name to its row_id within the current owner, restricted to the
        /// customer type. It uses tran so a customer inserted earlier in the same transaction can
        /// be found. Returns null when absent or on error.
        /// </summary>
        public static async Task<string> GetCustomerID(MySqlTransaction tran, string strCustomerName)
        {
            string strId = null;

            try
            {
                strId = await MySqlUtil.GetSingleValueAsync("select row_id " + " from customer_supplier " +
                        " where cs_name=@cs_name" + " and owner_id=@owner_id" +
                        " and type=" + gVar.CustomerSupplierType.CCUSTOMER, tran, null,
                        new MySqlParameter("@cs_name", strCustomerName),
                        new MySqlParameter("@owner_id", gVar.gstrOwnerID));

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strId;

        }

        /// <summary>
        /// Inserts a new customer when intOpType is 1; any other value updates the row matching
        /// strCustomerID and the current owner. It returns the affected-row count from
        /// ExecuteNonQueryAsync, or -1 if an exception occurred.
        /// </summary>
        public static async Task<int> SaveCustomer(MySqlTransaction tran, int intOpType, string strCustomerCode, string strCustomerName,
            string strCategoryID, string strPriceLevelID, string strPriceLevelForNotSetExclusive,
            string strDiscountRatePercentage, string strDesc, string strInitialDue,
            string strTaxNo, string strPaymentTermsID,
            string strCustomerID, int intDeliveryWayID,
            int intCurrencyID=-1, decimal decExRate=1)
        {

            int intResult = -1;
            string strSQL = null;

            try
            {
                // Numeric text is passed through gFun.StandardSQLNumber before binding, and
                // strDiscountRatePercentage gets the same treatment just below.
                strInitialDue = gFun.StandardSQLNumber(strInitialDue);

                if (strTaxNo == null)
                    strTaxNo = "";

                // A missing category is stored as "-1" rather than NULL, so every saved customer
                // has a category value.
                if (strCategoryID == null)
                    strCategoryID = "-1";

                if (strDesc==null)
                    strDesc = "";

                strDiscountRatePercentage = gFun.StandardSQLNumber(strDiscountRatePercentage);
                if (intOpType == 1)
                { // new cusotmer

                    // New customers get status_id 1 and the customer type constant inline.
                    // created_by comes from @user_id, and the currency and initial exchange rate
                    // are set only here.
                    strSQL = "insert into customer_supplier(owner_id,cs_name,status_id,type,category_id,price_level_id,price_level_for_not_set,discount_rate_percentage," +
                   "description,initial_due,invoice_tax_no,created_by,cs_code,payment_terms_id,delivery_way_id,currency_id,initial_ex_rate)value(" +
                           "@owner_id,@cs_name,1," + gVar.CustomerSupplierType.CCUSTOMER + "," +
                           "@category_id,@price_level_id,@price_level_for_not_set" +
                           ",@discount_rate_percentage," +
                           "@description," +
                           "@initial_due,@invoice_tax_no,@user_id" +
                           ",@cs_code,@payment_terms_id,@delivery_way_id" +
                           ",@currency_id,@initial_ex_rate)";

                }
                else
                {  // update 

                    // The update rewrites every editable field and stamps modified_by and
                    // modified_datetime. currency_id is not in the SET list, so a customer's
                    // currency keeps its insert-time value.
                    strSQL = "update customer_supplier set " +
                      " category_id=@category_id,price_level_id=@price_level_id" +
                      ",price_level_for_not_set=@price_level_for_not_set" +
                      ",discount_rate_percentage=@discount_rate_percentage" +
                      ",description=@description" +
                      ",initial_due=@initial_due,invoice_tax_no=@invoice_tax_no,modified_by=@user_id" +
                      ",modified_datetime =@modified_datetime,cs_name=@cs_name" +
                      ",cs_code=@cs_code,payment_terms_id =@payment_terms_id" +
                      ",delivery_way_id =@delivery_way_id" +
                      ",initial_ex_rate=@initial_ex_rate" +
                      " where row_id = @customer_id"
                      + " and owner_id=@owner_id";
                }

                // One parameter array serves both statements. Placeholders a statement does not
                // mention, such as @customer_id for the insert or @currency_id for the update, are
                // simply left unused.
                MySqlParameter[] p =
                {
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                    new MySqlParameter("@cs_name", strCustomerName),
                    new MySqlParameter("@category_id", strCategoryID),
                    new MySqlParameter("@price_level_id", strPriceLevelID),
                    new MySqlParameter("@price_level_for_not_set", strPriceLevelForNotSetExclusive),
                    new MySqlParameter("@discount_rate_percentage", strDiscountRatePercentage),
                    new MySqlParameter("@description", strDesc),
                    new MySqlParameter("@initial_due", strInitialDue),
                    new MySqlParameter("@invoice_tax_no", strTaxNo),
                    new MySqlParameter("@user_id", gVar.gUser.UserID),
                    new MySqlParameter("@cs_code", strCustomerCode),
                    new MySqlParameter("@payment_terms_id", strPaymentTermsID),
                    new MySqlParameter("@delivery_way_id", intDeliveryWayID),
                    new MySqlParameter("@currency_id", intCurrencyID),
                    new MySqlParameter("@initial_ex_rate", gFun.StandardSQLNumber(decExRate.ToString())),
                    new MySqlParameter("@modified_datetime", gFun.GetNowDateTime()),
                    new MySqlParameter("@customer_id", strCustomerID)
                };

                intResult = await MySqlUtil.ExecuteNonQueryAsync(strSQL, tran, null, p);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intResult;

        }

        /// <summary>
        /// Builds a parenthesised, comma-separated list of four gVar.VoucherType values: invoice,
        /// return, sales-order deposit and receipt. The list is shaped for an SQL IN clause. For
        /// example, values 1, 2, 3 and 4 would give "(1,2,3,4)".
        /// </summary>
        public static string GetAllVoucherTypeForCustomerStatement()
        {

            string strResult = null;

            try
            {
                strResult = "(" + gVar.VoucherType.Invoice + "," + gVar.VoucherType.Return + "," + gVar.VoucherType.SODeposit + "," + gVar.VoucherType.Receipt + ")";                

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strResult;
        }

    }

   /// <summary>
   /// Minimal ID and name pair with no behaviour.
   /// </summary>
   class  EntityClass
    {
        public int EntityID { get; set; }
        public string EntityName { get; set; }

    }
}
