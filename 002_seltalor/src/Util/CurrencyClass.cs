/*
 * Loads, checks and applies the currencies of the current owner for a WPF app backed by MySQL.
 * Each instance holds one currency's values (id, code, symbol, display text, format, primary flag,
 * rate and rate date). The static methods read and write the shared state in gVar.colCurrencies
 * and gVar.PrimaryCurrency, and they query or update the database through MySqlUtil, always
 * filtered by the owner id. LoadCurrencies must run before the lookups that scan
 * gVar.colCurrencies, or those lookups find nothing. Several methods treat a currency id of -1 as
 * meaning the primary currency, and UpdateOldDataToPrimaryCurrency rewrites stored -1 ids to the
 * primary id. Every method catches its own exceptions, shows the message in a MessageBox and
 * returns its default or partial result instead of throwing.
 */
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.Util
{
    /// <summary>
    /// Instances are plain value holders that the loaders below fill in, while the static members
    /// work on the shared gVar state or on objects passed in by the caller.
    /// </summary>
    public class CurrencyClass
    {
        public int CurrencyID { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }
        /// <summary>
        /// Display text built by GetPrimaryCurrencyCodeAndSymbol or GetCSCurrencyCodeAndSymbol; for
        /// example, code "USD" and symbol "$" give "USD $".
        /// </summary>
        public string CurrencyCodeAndSymbol { get; set; }
        public string CurrencyName { get; set; }     
        /// <summary>
        /// Copied from the currency's format_id column, or from gVar.PrimaryCurrency when the
        /// primary currency is used.
        /// </summary>
        public int FormatID { get; set; }
        /// <summary>
        /// Integer flag where 1 marks the primary currency; LoadCurrencies copies a row into
        /// gVar.PrimaryCurrency when this is 1.
        /// </summary>
        public int IsPrimary { get; set; }
        /// <summary>
        /// Set to exactly 1 whenever the primary currency is used; otherwise it is rounded to
        /// gVar.SysPara.ExchangeRateDP places through gFun.MyRound when loaded from a row or a
        /// combo box.
        /// </summary>
        public decimal ExRate { get; set; }
        /// <summary>
        /// Kept as display text rather than a date; it is null when the database has no rate date
        /// or the primary currency is used.
        /// </summary>
        public string ExRateUpdatedDate { get; set; }
        /// <summary>
        /// Set only by GetUnifiedCurrencyFromDataSet. It is true when a result table held zero or
        /// more than one distinct currency id, so the unified currency fell back to the primary
        /// one.
        /// </summary>
        public bool HasMultiCurrenciesInQuery { get; set; }

        private static MySqlParameter NewOwnerParameter()
        {
            return new MySqlParameter("@owner_id", gVar.gstrOwnerID);
        }

        /// <summary>
        /// Joins the codes of all loaded currencies with the separator from gFun.GetListSeparator;
        /// for example, codes HKD and USD with separator "," give "HKD,USD". It calls
        /// LoadCurrencies(false) first, which reads the database only when the collection is empty.
        /// An exception returns whatever was built so far, which may be empty.
        /// </summary>
        public static async Task<string> GetDataSourceOfCurrencyCodeForValidation()
        {
            string strDataSource = "";
            try
            {
                await CurrencyClass.LoadCurrencies(false);
                string strListSeperator = gFun.GetListSeparator();

                for (int i = 0; i < gVar.colCurrencies.Count; i++)
                {
                    // The separator goes in only before the second and later codes, so the result
                    // has no leading or trailing separator.
                    if (strDataSource.Length > 0)
                    {
                        strDataSource += strListSeperator;
                    }
                    strDataSource += gVar.colCurrencies[i].CurrencyCode;
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return strDataSource;
        }

        /// <summary>
        /// Returns true only when multi-currency purchase is enabled and at least one supplier or
        /// goods purchase currency is neither the primary id nor -1. With the feature off, it
        /// returns false without querying.
        /// </summary>
        public static async Task<bool> IsInUseMCurrencyPurchase()
        {
            bool blnIsUse = false;

            try
            {
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    // Excludes both the primary id and -1 because each of them means no foreign
                    // currency. The "limit 0,1" clause is there because only existence matters.
                    string strSQL1 = "select row_id from customer_supplier where owner_id=@owner_id"
                                     + " and type=" + (int)gVar.CustomerSupplierType.CSUPPLIER
                                     + " and currency_id not in (" + gVar.PrimaryCurrency.CurrencyID.ToString() + "," + (-1).ToString() + ")"
                                     + " limit 0,1";

                    blnIsUse = await MySqlUtil.ExistsAsync(strSQL1, null, null, NewOwnerParameter());

                    // Goods are checked only when no supplier matched, so at most two queries run.
                    if (!blnIsUse)
                    {
                        string strSQL2 = "select goods_id from goods "
                                         + " where owner_id=@owner_id"
                                         + " and currency_id_purchase not in (" + gVar.PrimaryCurrency.CurrencyID.ToString() + "," + (-1).ToString() + ")"
                                         + " limit 0,1";

                        blnIsUse = await MySqlUtil.ExistsAsync(strSQL2, null, null, NewOwnerParameter());
                    }
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return blnIsUse;
        }

        /// <summary>
        /// Sales counterpart of IsInUseMCurrencyPurchase. It checks non-reserved customers, then
        /// tables sb, sq and so, in that order, and returns as soon as one has a row whose currency
        /// is neither primary nor -1. With multi-currency sales off, it returns false.
        /// </summary>
        public static async Task<bool> IsInUseMCurrencySales()
        {
            bool blnIsUse = false;
            string strSQL = "";
            try
            {
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    // strWhere holds both the currency filter and the limit clause, so it has to
                    // be appended last to each query that follows.
                    string strWhere = " and currency_id not in (" + gVar.PrimaryCurrency.CurrencyID.ToString() + "," + (-1).ToString() + ") limit 0,1";

                    // The is_reserved=0 condition means reserved customer rows never count as in
                    // use.
                    strSQL = "select row_id from customer_supplier where owner_id=@owner_id"
                            + " and type=" + (int)gVar.CustomerSupplierType.CCUSTOMER + " and is_reserved=0 "
                            + strWhere;
                    blnIsUse = await MySqlUtil.ExistsAsync(strSQL, null, null, NewOwnerParameter());
                    if (blnIsUse == true)
                    {
                        return blnIsUse;
                    }


                    //檢查報價單
                    strSQL = "select owner_id from sb where owner_id=@owner_id" + strWhere;
                    blnIsUse = await MySqlUtil.ExistsAsync(strSQL, null, null, NewOwnerParameter());
                    if (blnIsUse == true)
                    {
                        return blnIsUse;
                    }


                    //檢查訂單
                    strSQL = "select owner_id from sq where owner_id=@owner_id" + strWhere;
                    blnIsUse = await MySqlUtil.ExistsAsync(strSQL, null, null, NewOwnerParameter());
                    if (blnIsUse == true)
                    {
                        return blnIsUse;
                    }

                    //檢查銷售單
                    strSQL = "select owner_id from so where owner_id=@owner_id" + strWhere;
                    blnIsUse = await MySqlUtil.ExistsAsync(strSQL, null, null, NewOwnerParameter());
                    if (blnIsUse == true)
                    {
                        return blnIsUse;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return blnIsUse;
        }

        /// <summary>
        /// Sets a currency's ex_rate only while it is still 0. It returns the affected-row count
        /// from the update, 1 when no update was needed (the rate is already nonzero or no such row
        /// exists), and -1 if an exception occurs.
        /// </summary>
        public static async Task<int> UpdateExRateIfIsZero(MySqlTransaction tran, int intCurrencyID, decimal decExRate)
        {
            int intResult = -1;
            try
            {
                string strSQL = "select row_id from currency where owner_id=@owner_id"
                                + " and row_id=" + intCurrencyID.ToString()
                                + " and ex_rate=0";
                bool blnHaveToUpdate = await MySqlUtil.ExistsAsync(strSQL, null, null, NewOwnerParameter());
                if (blnHaveToUpdate == true)
                {
                    string strExRate = gFun.StandardSQLNumber(decExRate.ToString());
                    // The update repeats the ex_rate=0 condition, so a rate that became nonzero
                    // after the check is not overwritten. The rate text comes from
                    // gFun.StandardSQLNumber, and the time comes from gFun.GetNowDateTime quoted
                    // by gFun.SngQuote.
                    strSQL = "update currency set ex_rate=" + strExRate
                                    + ",updated_date_ex_rate=" + gFun.SngQuote(gFun.GetNowDateTime())
                                    + " where row_id=" + intCurrencyID.ToString()
                                    + " and owner_id=@owner_id"
                                    + " and ex_rate=0";

                    // This statement runs inside the caller's transaction, so it becomes permanent
                    // only when the caller commits.
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSQL, tran, null, NewOwnerParameter());
                }
                else
                {
                    // A rate that is already set, or an id with no row, counts as success here.
                    intResult = 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }

        /// <summary>
        /// Maps a document category to the matching setting: sales uses EnableMCurrencySales,
        /// purchase uses EnableMCurrencyPurchase, and any other category returns false.
        /// </summary>
        public static bool HasMultiCurrency(int intDocCategory)
        {
            bool blnHas = false;
            try
            {
                if (intDocCategory == gVar.enumDocCategory.SALES)
                {
                    blnHas = gVar.SysPara.EnableMCurrencySales;
                }
                else if (intDocCategory == gVar.enumDocCategory.PURCHASE)
                {
                    blnHas = gVar.SysPara.EnableMCurrencyPurchase;
                }
                else
                {
                    blnHas = false;//表示轉倉是不用輸入幣種的。
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnHas;
        }

        /// <summary>
        /// Sets the visibility of a document form's exchange-rate controls from the category, the
        /// operation type, the user's rights and the selected customer or supplier's currency. The
        /// first matching rule wins: a purchase document for a user who cannot view cost hides the
        /// rate; with multi-currency on and a selection made, the rate shows only for a currency
        /// other than -1 or primary; otherwise the rate is hidden.
        /// </summary>
        public static void SetVisibleCurrency(int intOpType, int intDocCategory
                                        , System.Windows.Controls.Image imgModifyExRate
                                        , System.Windows.Controls.StackPanel spExRateAndEdit
                                        , System.Windows.Controls.StackPanel spWholeExRate
                                        , System.Windows.Controls.ComboBox cboCS
                                        , CurrencyClass moCSCurreny)
        {
            bool blnHasMCurrency = false;
            try
            {
                blnHasMCurrency = CurrencyClass.HasMultiCurrency(intDocCategory);
                // The edit icon is reset to collapsed first, so only the editable branch below can
                // show it.
                imgModifyExRate.Visibility = System.Windows.Visibility.Collapsed;
                // The cost-viewing check comes before the multi-currency check, so it hides the
                // rate even when multi-currency is on. spWholeExRate is not changed in this branch
                // or in the final else, so it keeps its previous visibility.
                if (intDocCategory == gVar.enumDocCategory.PURCHASE && gVar.gUser.CanViewCost() == false)
                {
                    spExRateAndEdit.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (blnHasMCurrency == true && cboCS.SelectedValue != null)
                {
                    spWholeExRate.Visibility = System.Windows.Visibility.Visible;
                    // An id of -1 and the primary id both mean no conversion, so the rate row is
                    // hidden for both.
                    if (moCSCurreny.CurrencyID == -1
                        || moCSCurreny.CurrencyID == gVar.PrimaryCurrency.CurrencyID
                       )
                    {
                        spExRateAndEdit.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        spExRateAndEdit.Visibility = System.Windows.Visibility.Visible;
                        // Editing the rate needs an operation other than view-only, plus either
                        // the EditExRate right or admin status, both checked as integer 1.
                        if (intOpType != gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY
                            && (gVar.gUser.EditExRate == 1
                                || gVar.gUser.IsAdmin == 1))
                        {
                            imgModifyExRate.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }
                else
                {
                    spExRateAndEdit.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns distinct row_id and currency_code pairs of the owner's currencies, ordered by
        /// code, for use with the two DataTable lookups below. It returns null on failure. The
        /// optional connection is passed straight to MySqlUtil.
        /// </summary>
        public static async Task<DataTable> GetDataTableOfAllCurrencyCode(MySqlConnection conn = null)
        {
            DataTable dtbl = null;
            try
            {
                string sql = "select distinct row_id,currency_code from currency where owner_id=@owner_id order by currency_code asc ";
                dtbl = await MySqlUtil.GetDataTableAsync(sql, null, conn, NewOwnerParameter());
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return dtbl;
        }

        /// <summary>
        /// Scans the table rows in order and returns the row_id of the first row whose
        /// currency_code equals the given code exactly, case included. It returns -1 when nothing
        /// matches. A null table, or a null code when rows exist, throws inside the try and also
        /// ends in -1.
        /// </summary>
        public static int GetCurrencyIDFromDataTable(System.Data.DataTable dtbl, string strCurrencyCode)
        {
            int intReturnValue = -1;
            try
            {
                for (int i = 0; i < dtbl.Rows.Count; i++)
                {
                    if (strCurrencyCode.Equals(dtbl.Rows[i]["currency_code"].ToString()))
                    {
                        intReturnValue = int.Parse(dtbl.Rows[i]["row_id"].ToString());
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return intReturnValue;
        }

        /// <summary>
        /// Same scan as GetCurrencyIDFromDataTable with the same exact, case-sensitive match, but
        /// it only reports whether a match exists. It is false for an empty table or on error.
        /// </summary>
        public static bool IsValidCurrencyCodeInDataTable(System.Data.DataTable dtbl, string strCurrencyCode)
        {
            bool blnReturnValue = false;
            try
            {
                for (int i = 0; i < dtbl.Rows.Count; i++)
                {
                    if (strCurrencyCode.Equals(dtbl.Rows[i]["currency_code"].ToString()))
                    {
                        blnReturnValue = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnReturnValue;
        }

        /// <summary>
        /// Reports whether any stored row refers to a real currency id, meaning anything other than
        /// -1. It checks non-reserved customers or suppliers, goods purchase currency, stock_io and
        /// money_io in that order and stops at the first hit. Unlike the IsInUse methods, the
        /// primary currency counts as used here.
        /// </summary>
        public static async Task<bool> HasAnyCurrencyBeingUsed()
        {
            bool blnIsUsing = false;
            string strSQL = "";
            try
            {
                // strWhere starts with "where" so it goes right after the table name, and strLimit
                // is kept separate so it can close each query. The goods query builds its own
                // where clause because it uses a different column.
                string strWhere = " where owner_id=@owner_id and currency_id not in (" + (-1).ToString() + ")";
                string strLimit = " limit 0,1";
                strSQL = "select owner_id from customer_supplier " + strWhere + " and  is_reserved=0" + strLimit;
                blnIsUsing = await MySqlUtil.ExistsAsync(strSQL, null, null, NewOwnerParameter());
                if (blnIsUsing == true)
                {
                    return true;
                }
                //製進貨價有不是用主要幣值
                strSQL = "select owner_id from goods"
                     + " where owner_id=@owner_id"
                     + " and currency_id_purchase!=" + (-1).ToString()
                     + strLimit;
                blnIsUsing = await MySqlUtil.ExistsAsync(strSQL, null, null, NewOwnerParameter());
                if (blnIsUsing == true)
                {
                    return true;
                }
                //製出入倉記錄
                strSQL = "select owner_id from stock_io " + strWhere + strLimit;
                blnIsUsing = await MySqlUtil.ExistsAsync(strSQL, null, null, NewOwnerParameter());
                if (blnIsUsing == true)
                {
                    return true;
                }
                //製出入款記錄
                strSQL = "select owner_id from money_io " + strWhere + strLimit;
                blnIsUsing = await MySqlUtil.ExistsAsync(strSQL, null, null, NewOwnerParameter());
                if (blnIsUsing == true)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnIsUsing;
        }

        public static async Task<bool> IsCurrencyUsed(string strCurrencyID)
        {
            bool blnIsUsing = false;
            string strSQL = "";
            try
            {
                // Here strWhere already ends with the limit clause, so nothing can be appended
                // after it.
                string strWhere = " where owner_id=@owner_id and currency_id=@currency_id"
                                  + " limit 0,1";
                //客戶供應商
                strSQL = "select owner_id from customer_supplier " + strWhere;
                blnIsUsing = await MySqlUtil.ExistsAsync(strSQL, null, null, NewOwnerParameter(), new MySqlParameter("@currency_id", strCurrencyID));
                if (blnIsUsing == true)
                {
                    return true;
                }

                //製進貨價有不是用主要幣值
                strSQL = "select owner_id from goods"
                     + " where owner_id=@owner_id"
                     + " and currency_id_purchase=@currency_id"
                     + " limit 0,1";
                blnIsUsing = await MySqlUtil.ExistsAsync(strSQL, null, null, NewOwnerParameter(), new MySqlParameter("@currency_id", strCurrencyID));
                if (blnIsUsing == true)
                {
                    return true;
                }
                //製出入倉記錄
                strSQL = "select owner_id from stock_io " + strWhere;
                blnIsUsing = await MySqlUtil.ExistsAsync(strSQL, null, null, NewOwnerParameter(), new MySqlParameter("@currency_id", strCurrencyID));
                if (blnIsUsing == true)
                {
                    return true;
                }
                //製出入款記錄
                strSQL = "select owner_id from money_io " + strWhere;
                blnIsUsing = await MySqlUtil.ExistsAsync(strSQL, null, null, NewOwnerParameter(), new MySqlParameter("@currency_id", strCurrencyID));
                if (blnIsUsing == true)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnIsUsing;
        }

        /// <summary>
        /// Builds one batch of semicolon-separated UPDATE statements that replace currency id -1
        /// with the given primary id across goods, customers or suppliers, stock and money records
        /// and the listed document tables. It runs in the caller's transaction and returns true
        /// when the batch result is zero or more; a negative result or an exception returns false.
        /// </summary>
        public static async Task<bool> UpdateOldDataToPrimaryCurrency(MySqlTransaction tran, string strPrimaryCurrencyID)
        {
            bool success = false;
            try
            {
                string sql = "update goods set currency_id_purchase=@primary_currency_id"
                                + " where owner_id=@owner_id"
                                + " and currency_id_purchase=" + (-1).ToString()
                                ;
                // Each statement is followed by a semicolon except the last one, so the batch does
                // not end with an empty statement.
                sql += ";";
                //update customer_supplier
                sql += "update customer_supplier set currency_id=@primary_currency_id"
                           + " where owner_id=@owner_id"
                           + " and currency_id=" + (-1).ToString();
                sql += ";";
                // Every reserved customer or supplier row is moved to the primary currency
                // whatever its current id, not only rows that hold -1.
                sql += "update customer_supplier set currency_id=@primary_currency_id"
                           + " where owner_id=@owner_id"
                           + " and is_reserved>=1";
                sql += ";";

                //update stock_io
                sql += "update stock_io set currency_id=@primary_currency_id"
                         + " where owner_id=@owner_id"
                         + " and currency_id=" + (-1).ToString();
                sql += ";";

                //update money_io
                sql += "update money_io set currency_id=@primary_currency_id"
                          + " where owner_id=@owner_id"
                          + " and currency_id=" + (-1).ToString();
                sql += ";";
                //##update po
                sql += "update po set currency_id=@primary_currency_id"
                            + " where owner_id=@owner_id"
                            + " and currency_id=" + (-1).ToString();
                sql += ";";
                //##update po_detail
                sql += "update po_detail set currency_id=@primary_currency_id"
                            + " where owner_id=@owner_id"
                            + " and currency_id=" + (-1).ToString();
                sql += ";";
                //##update po_detail_merge
                sql += "update po_detail_merge set currency_id=@primary_currency_id"
                            + " where owner_id=@owner_id"
                            + " and currency_id=" + (-1).ToString();
                sql += ";";
                //##update pi
                sql += "update pi set currency_id=@primary_currency_id"
                             + " where owner_id=@owner_id"
                             + " and currency_id=" + (-1).ToString();
                sql += ";";
                // pi has two currency columns, so both are updated: the document currency and the
                // shipping currency.
                sql += "update pi set currency_id_shipping=@primary_currency_id"
                             + " where owner_id=@owner_id"
                             + " and currency_id_shipping=" + (-1).ToString()
                             ;
                sql += ";";
                //##update payment_bill
                sql += "update payment_bill set currency_id=@primary_currency_id"
                            + " where owner_id=@owner_id"
                            + " and currency_id=" + (-1).ToString();
                sql += ";";
                //#update make_payment_vs_receive_items 
                sql += "update make_payment_vs_receive_items set currency_id=@primary_currency_id"
                            + " where owner_id=@owner_id"
                            + " and currency_id=" + (-1).ToString();
                sql += ";";
                //##update sq
                sql += "update sq set currency_id=@primary_currency_id"
                             + " where owner_id=@owner_id"
                             + " and currency_id=" + (-1).ToString();
                sql += ";";
                //##update sq_detail
                sql += "update sq_detail set currency_id=@primary_currency_id"
                            + " where owner_id=@owner_id"
                            + " and currency_id=" + (-1).ToString();
                sql += ";";
                //##update so
                sql += "update so set currency_id=@primary_currency_id"
                            + " where owner_id=@owner_id"
                            + " and currency_id=" + (-1).ToString();
                sql += ";";
                //##update so_detail
                sql += "update so_detail set currency_id=@primary_currency_id"
                           + " where owner_id=@owner_id"
                           + " and currency_id=" + (-1).ToString();
                sql += ";";
                //##update sb
                sql += "update sb set currency_id=@primary_currency_id"
                            + " where owner_id=@owner_id"
                            + " and currency_id=" + (-1).ToString();
                sql += ";";
                //#update receipt
                sql += "update receipt set currency_id=@primary_currency_id"
                         + " where owner_id=@owner_id"
                         + " and currency_id=" + (-1).ToString();
                sql += ";";
                //#update receive_payement_vs_invoice 
                sql += "update receive_payement_vs_invoice set currency_id=@primary_currency_id"
                            + " where owner_id=@owner_id"
                            + " and currency_id=" + (-1).ToString();

                // The owner and primary-id parameters are bound once, and every statement in the
                // batch shares them.
                int intResult = await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null, NewOwnerParameter(), new MySqlParameter("@primary_currency_id", strPrimaryCurrencyID));
                if (intResult < 0)
                {
                    return false;
                }
                else
                {
                    success = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Reduces the currencies found in a result table to one currency on the caller's object.
        /// Exactly one distinct id gives that currency, with -1 replaced by the primary currency.
        /// Zero or several ids give the primary currency and set HasMultiCurrenciesInQuery. The
        /// table needs the columns read by GetAllCurrencyFromDataTable.
        /// </summary>
        public static void GetUnifiedCurrencyFromDataSet(ref CurrencyClass oCurrency, System.Data.DataTable dataTable)
        {
            try
            {
                // The flag is reset first, so a value from an earlier call on the same object does
                // not stay behind.
                oCurrency.HasMultiCurrenciesInQuery = false;
                ObservableCollection<CurrencyClass> coCurrencies = GetAllCurrencyFromDataTable(dataTable);
                if (coCurrencies.Count == 1)
                {
                    if (coCurrencies[0].CurrencyID == -1)
                    {
                        // When the only id is -1, the primary currency's values are shown instead.
                        oCurrency.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                        oCurrency.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                        oCurrency.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                        oCurrency.CurrencyCodeAndSymbol = GetPrimaryCurrencyCodeAndSymbol();
                    }
                    else
                    {
                        oCurrency.CurrencyID = coCurrencies[0].CurrencyID;
                        oCurrency.CurrencySymbol = coCurrencies[0].CurrencySymbol;
                        oCurrency.CurrencyCode = coCurrencies[0].CurrencyCode;
                        oCurrency.CurrencyCodeAndSymbol = coCurrencies[0].CurrencyCodeAndSymbol;
                    }

                }
                else
                {
                    //表示有不同的幣種
                    oCurrency.HasMultiCurrenciesInQuery = true;

                    // This branch also runs for an empty table (count 0), so an empty result is
                    // flagged as multi-currency and shown in the primary currency.
                    oCurrency.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    oCurrency.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    oCurrency.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    oCurrency.CurrencyCodeAndSymbol = GetPrimaryCurrencyCodeAndSymbol();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Upper-cases the input, then looks for an exact match among the codes in
        /// gVar.colCurrencies. For example, "usd" matches a stored "USD", but a stored "Usd" can
        /// never match. It returns false when the collection is empty, for example before
        /// LoadCurrencies has run; a null code throws and also gives false.
        /// </summary>
        public static bool ExistCurrencyCodeInCol(string strCurrencyCode)
        {
            int i;
            bool blnExist = false;
            try
            {
                strCurrencyCode = strCurrencyCode.ToUpper();
                for (i = 0; i < gVar.colCurrencies.Count; i++)
                {
                    if (strCurrencyCode.Equals(gVar.colCurrencies[i].CurrencyCode))
                    {
                        blnExist = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnExist;
        }

        /// <summary>
        /// Uses the same upper-cased exact match as ExistCurrencyCodeInCol, but returns the first
        /// matching currency's id, or -1 when nothing matches or on error.
        /// </summary>
        public static int GetCurrencyIDFromCol(string strCurrencyCode)
        {
            int i;
            int intCurrencyID = -1;
            try
            {
                strCurrencyCode = strCurrencyCode.ToUpper();
                for (i = 0; i < gVar.colCurrencies.Count; i++)
                {
                    if (strCurrencyCode.Equals(gVar.colCurrencies[i].CurrencyCode))
                    {
                        intCurrencyID = gVar.colCurrencies[i].CurrencyID;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intCurrencyID;
        }

        /// <summary>
        /// get all unified currency from table to collection
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public static ObservableCollection<CurrencyClass> GetAllCurrencyFromDataTable(System.Data.DataTable dataTable)
        {
            // Keeps one entry per distinct currency_id, in order of first appearance, taking code,
            // symbol and display text from the first row with that id. The table must have the
            // columns currency_id, currency_code_new, currency_symbol_new and
            // currency_code_and_symbol.
            int i, k;
            int intCurrencyID = 0;
            bool blnNeedInsert = false;
            CurrencyClass newClass = null;
            ObservableCollection<CurrencyClass> coCurrencies = new ObservableCollection<CurrencyClass>();
            try
            {
                coCurrencies.Clear();
                for (i = 0; i < dataTable.Rows.Count; i++)
                {
                    intCurrencyID = int.Parse(dataTable.Rows[i]["currency_id"].ToString());
                    blnNeedInsert = false;
                    for (k = 0; k < coCurrencies.Count; k++)
                    {
                        if (intCurrencyID == coCurrencies[k].CurrencyID)
                        {
                            // A true value here means the id is already in the list, and the check
                            // below then skips adding it.
                            blnNeedInsert = true;
                            break;
                        }
                    }
                    if (blnNeedInsert == false)
                    {
                        newClass = new CurrencyClass();
                        newClass.CurrencyID = intCurrencyID;
                        newClass.CurrencyCode = dataTable.Rows[i]["currency_code_new"].ToString();
                        newClass.CurrencySymbol = dataTable.Rows[i]["currency_symbol_new"].ToString();
                        newClass.CurrencyCodeAndSymbol = dataTable.Rows[i]["currency_code_and_symbol"].ToString();
                        coCurrencies.Add(newClass);
                    }
                }
            }
            catch (Exception ex)
            {
                // If a row fails to parse, the entries collected before it are still returned.
                MessageBox.Show(ex.Message);
            }
            return coCurrencies;
        }

        /// <summary>
        /// Copies the document currency's rate and symbol onto a goods line. When multi-currency is
        /// off for the category, it uses rate 1 and the primary symbol instead.
        /// </summary>
        public static void SetCurrencyToGoodsObject(int intDocCategory, GoodsChoseClass oGoods, CurrencyClass moCSCurreny)
        {
            try
            {
                if (CurrencyClass.HasMultiCurrency(intDocCategory) == true)
                {
                    oGoods.ExRate = moCSCurreny.ExRate;
                    oGoods.CurrencySymbol = moCSCurreny.CurrencySymbol;
                }
                else
                {
                    oGoods.ExRate = decimal.One;
                    oGoods.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                }
                // Purchase documents also copy the symbol into the shipping symbol, so both match.
                if (intDocCategory == gVar.enumDocCategory.PURCHASE)
                {
                    oGoods.CurrencySymbolShipping = oGoods.CurrencySymbol;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the selected customer or supplier's currency code in the TextBlock and returns its
        /// name through strCSName. Both are cleared when nothing is selected. The selected item
        /// must be a CSClass, or the cast throws and a message is shown.
        /// </summary>
        public static void ShowCurrencyCodeOnTextBlock(ComboBox cbo, TextBlock txt, ref string strCSName)
        {
            try
            {
                if (cbo.SelectedItem == null)
                {
                    txt.Text = "";
                    strCSName = "";
                }
                else
                {
                    CSClass newClass = (CSClass)cbo.SelectedItem;
                    txt.Text = newClass.CurrencyCode;
                    strCSName = newClass.name;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads one customer or supplier row, joined to its currency, by id. It returns null when
        /// no row matches, or whatever was built before an exception. An id of -1 maps to the
        /// primary currency with rate 1; any other id takes the joined code and symbol, with the
        /// rate rounded to ExchangeRateDP places.
        /// </summary>
        public static async Task<CurrencyClass> LoadCurrencyOfCustomer(string strCSID)
        {
            CurrencyClass oCSCurreny = null;
            try
            {
                string sql = "select customer_supplier.currency_id,currency.currency_code,currency.currency_symbol,currency.ex_rate ";
                sql += " from customer_supplier ";
                sql += " left join currency on customer_supplier.currency_id=currency.row_id";
                sql += " where customer_supplier.owner_id=@owner_id and customer_supplier.row_id=@cs_id";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        // MySqlCommand.CommandTimeout is in seconds, so this query may run up to
                        // 100 seconds.
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        cmd.Parameters.AddWithValue("@cs_id", strCSID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync() == true)
                            {
                                oCSCurreny = new CurrencyClass();
                                // -1 means the customer or supplier has no currency of its own, so
                                // the primary currency's values are used and its rate is fixed at
                                // 1.
                                if (int.Parse(dr["currency_id"].ToString()) == -1)
                                {
                                    oCSCurreny.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                                    oCSCurreny.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                                    oCSCurreny.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                                    oCSCurreny.CurrencyCodeAndSymbol = CurrencyClass.GetPrimaryCurrencyCodeAndSymbol();
                                    oCSCurreny.IsPrimary = 1;
                                    oCSCurreny.FormatID = gVar.PrimaryCurrency.FormatID;
                                    oCSCurreny.ExRate = decimal.One;
                                    oCSCurreny.ExRateUpdatedDate = null;
                                }
                                else
                                {
                                    oCSCurreny.CurrencyID = int.Parse(dr["currency_id"].ToString());
                                    oCSCurreny.CurrencySymbol = dr["currency_symbol"].ToString();
                                    oCSCurreny.CurrencyCode = dr["currency_code"].ToString();
                                    // The display text is built after the code and symbol are
                                    // assigned, because GetCSCurrencyCodeAndSymbol reads them from
                                    // this object.
                                    oCSCurreny.CurrencyCodeAndSymbol = CurrencyClass.GetCSCurrencyCodeAndSymbol(oCSCurreny);
                                    oCSCurreny.ExRate = gFun.MyRound(decimal.Parse(dr["ex_rate"].ToString()), gVar.SysPara.ExchangeRateDP);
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
            return oCSCurreny;
        }

        /// <summary>
        /// Fills the caller's currency object from the customer or supplier selected in the combo
        /// box. It does this only when the category has multi-currency and something is selected;
        /// with no selection, the object is left unchanged. When multi-currency is off, it sets the
        /// primary currency with rate 1.
        /// </summary>
        public static void GetCSCurrencyFromComboBox(int intDocCategory, System.Windows.Controls.ComboBox cbo, ref CurrencyClass oCSCurreny)
        {
            try
            {
                if (CurrencyClass.HasMultiCurrency(intDocCategory) == true)
                {
                    if (cbo.SelectedItem != null)
                    {
                        decimal decExRate;//ExRate
                        CSClass newClass = (CSClass)cbo.SelectedItem;
                        oCSCurreny.CurrencyID = newClass.CurrencyID;
                        oCSCurreny.CurrencyCode = newClass.CurrencyCode;
                        oCSCurreny.CurrencySymbol = newClass.CurrencySymbol;
                        oCSCurreny.CurrencyCodeAndSymbol = CurrencyClass.GetCSCurrencyCodeAndSymbol(oCSCurreny);
                        oCSCurreny.IsPrimary = newClass.IsPrimary;
                        oCSCurreny.FormatID = newClass.FormatID;
                        // A primary currency always gets rate 1 whatever the selected item holds;
                        // other rates are rounded to ExchangeRateDP places.
                        if (oCSCurreny.IsPrimary == 1)
                        {
                            decExRate = decimal.One;
                        }
                        else
                        {
                            decExRate = newClass.ExRate;
                        }
                        oCSCurreny.ExRate = gFun.MyRound(decExRate, gVar.SysPara.ExchangeRateDP);
                    }
                }
                else
                {
                    oCSCurreny.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    oCSCurreny.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    oCSCurreny.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    oCSCurreny.CurrencyCodeAndSymbol = CurrencyClass.GetPrimaryCurrencyCodeAndSymbol();
                    oCSCurreny.IsPrimary = 1;
                    oCSCurreny.FormatID = gVar.PrimaryCurrency.FormatID;
                    oCSCurreny.ExRate = decimal.One;
                    oCSCurreny.ExRateUpdatedDate = null;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Fills gVar.colCurrencies from the database once, or again when blnNeedRefresh is true,
        /// and updates gVar.PrimaryCurrency along the way. If no row has is_primary=1, the primary
        /// currency keeps the default id -1 and empty code and symbol. When the collection is
        /// already filled and no refresh is asked for, it does nothing.
        /// </summary>
        public static async Task LoadCurrencies(bool blnNeedRefresh = false)
        {
            try
            {
                if ((gVar.colCurrencies.Count <= 0) || (blnNeedRefresh == true))
                {
                    if (gVar.colCurrencies.Count > 0)
                    {
                        // Clearing before reloading keeps the rows from being added twice on
                        // refresh.
                        gVar.colCurrencies.Clear();
                    }

                    //set default value
                    gVar.PrimaryCurrency.CurrencyID = -1;
                    gVar.PrimaryCurrency.CurrencyCode = "";
                    gVar.PrimaryCurrency.CurrencySymbol = "";

                    // Primary rows sort first, then codes in ascending order. date_new is the rate
                    // date as yyyy-mm-dd text, which gFun.StrToDate parses before it is shown as a
                    // short date in the current culture.
                    string sql = "select * ,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d') as date_new from currency "
                                           + " where owner_id = @owner_id order by is_primary desc,currency_code asc";
                    using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                    {
                        using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                        {
                            cmd.CommandTimeout = 100;
                            cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                            using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                            {
                                while (await dr.ReadAsync())
                                {
                                    CurrencyClass newClass = new CurrencyClass();
                                    newClass.CurrencyID = int.Parse(dr["row_id"].ToString());
                                    newClass.IsPrimary = int.Parse(dr["is_primary"].ToString());
                                    newClass.FormatID = int.Parse(dr["format_id"].ToString());
                                    newClass.CurrencyCode = dr["currency_code"].ToString();
                                    newClass.CurrencySymbol = dr["currency_symbol"].ToString();
                                    newClass.CurrencyName = dr["currency_name"].ToString();                                    
                                    if (!(dr["date_new"] is DBNull))
                                    {
                                        newClass.ExRateUpdatedDate = gFun.StrToDate(dr["date_new"].ToString()).ToShortDateString();
                                    }
                                    else
                                    {
                                        newClass.ExRateUpdatedDate = null;
                                    }

                                    // Each row flagged primary overwrites gVar.PrimaryCurrency.
                                    // Primary rows sort first, and if several are flagged, the
                                    // last of them wins.
                                    if (newClass.IsPrimary == 1)
                                    {
                                        gVar.PrimaryCurrency.CurrencyID = newClass.CurrencyID;
                                        gVar.PrimaryCurrency.CurrencyCode = newClass.CurrencyCode;
                                        gVar.PrimaryCurrency.CurrencySymbol = newClass.CurrencySymbol;
                                        // Runs after the code and symbol are assigned, because
                                        // GetPrimaryCurrencyCodeAndSymbol reads them from
                                        // gVar.PrimaryCurrency.
                                        gVar.PrimaryCurrency.CurrencyCodeAndSymbol = CurrencyClass.GetPrimaryCurrencyCodeAndSymbol();
                                    }
                                    gVar.colCurrencies.Add(newClass);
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
        }

        /// <summary>
        /// Returns the primary currency code, or "" when it is null.
        /// </summary>
        public static string GetPrimaryCurrencyCode()
        {
            string strCurrency = "";
            try
            {
                if (gVar.PrimaryCurrency.CurrencyCode != null)
                {
                    strCurrency = gVar.PrimaryCurrency.CurrencyCode;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strCurrency;
        }

        /// <summary>
        /// Returns the primary currency symbol, or "" when it is null.
        /// </summary>
        public static string GetPrimaryCurrencySymbol()
        {
            string strCurrency = "";
            try
            {
                if (gVar.PrimaryCurrency.CurrencySymbol != null)
                {
                    strCurrency = gVar.PrimaryCurrency.CurrencySymbol;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strCurrency;
        }

        /// <summary>
        /// Joins the primary code and symbol with a space. When they are equal, only the code and a
        /// trailing space are kept: "HKD" and "$" give "HKD $", while "EUR" and "EUR" give "EUR ".
        /// A null code throws and returns "".
        /// </summary>
        public static string GetPrimaryCurrencyCodeAndSymbol()
        {
            string strCurrency = "";
            try
            {
                if (gVar.PrimaryCurrency.CurrencyCode.Equals(gVar.PrimaryCurrency.CurrencySymbol))
                {
                    strCurrency = gVar.PrimaryCurrency.CurrencyCode + " ";
                }
                else
                {
                    strCurrency = gVar.PrimaryCurrency.CurrencyCode + " " + gVar.PrimaryCurrency.CurrencySymbol;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strCurrency;
        }

        /// <summary>
        /// Uses the same rule as GetPrimaryCurrencyCodeAndSymbol, but for any code and symbol:
        /// "JPY" and "¥" give "JPY ¥", and equal values give the code with a trailing space.
        /// </summary>
        public static string CombineCurrencyCodeAndSymbol(string strCurrencyCode, string strCurrencySymbol)
        {
            string strResult = "";
            try
            {
                if (strCurrencyCode.Equals(strCurrencySymbol))
                {
                    strResult = strCurrencyCode + " ";
                }
                else
                {
                    strResult = strCurrencyCode + " " + strCurrencySymbol;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        /// <summary>
        /// Print mode is the default. When printing with ShowCurrencySymbolForPrint off, it returns
        /// "". Otherwise it returns the symbol only if it is not blank after trimming, and "" for a
        /// null currency.
        /// </summary>
        public static string GetCSCurrencySymbol(CurrencyClass oCurreny, bool blnIsForPrint = true)
        {
            string strCurrency = "";
            try
            {
                if (blnIsForPrint == true)
                {
                    if (!gVar.SysPara.ShowCurrencySymbolForPrint)
                    {
                        return "";
                    }
                }
                if (oCurreny != null)
                {
                    if (oCurreny.CurrencySymbol != null && oCurreny.CurrencySymbol.Trim().Length > 0)
                    {
                        strCurrency = oCurreny.CurrencySymbol;
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strCurrency;
        }

        /// <summary>
        /// Non-print mode is the default. An empty or null code gives "". A missing symbol, or one
        /// equal to the code, gives the code alone with no trailing space, unlike
        /// CombineCurrencyCodeAndSymbol. Otherwise it gives code, space and symbol. A null currency
        /// object throws and returns "".
        /// </summary>
        public static string GetCSCurrencyCodeAndSymbol(CurrencyClass oCSCurreny, bool blnIsForPrint = false)
        {
            string strCurrency = "";
            try
            {
                if (blnIsForPrint == true)
                {
                    if (!gVar.SysPara.ShowCurrencySymbolForPrint)
                    {
                        return "";
                    }
                }

                if (oCSCurreny.CurrencyCode != null && oCSCurreny.CurrencyCode.Length > 0)
                {
                    if (oCSCurreny.CurrencySymbol == null || oCSCurreny.CurrencySymbol.Length <= 0)
                    {
                        strCurrency = oCSCurreny.CurrencyCode;
                    }
                    else if (oCSCurreny.CurrencyCode.Equals(oCSCurreny.CurrencySymbol))
                    {
                        strCurrency = oCSCurreny.CurrencyCode;
                    }
                    else
                    {
                        strCurrency = oCSCurreny.CurrencyCode + " " + oCSCurreny.CurrencySymbol;
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strCurrency;
        }

        /// <summary>
        /// Reloads only the primary currency into gVar.PrimaryCurrency and leaves
        /// gVar.colCurrencies alone. If no row is flagged primary, the defaults of -1 and empty
        /// strings stay; if several are, the first row the reader returns is used.
        /// </summary>
        public static async Task LoadPrimaryCurrencyFromDB()
        {
            try
            {
                //set default value
                gVar.PrimaryCurrency.CurrencyID = -1;
                gVar.PrimaryCurrency.CurrencyCode = "";
                gVar.PrimaryCurrency.CurrencySymbol = "";
                gVar.PrimaryCurrency.CurrencyName = "";
                String sql = "select *  from currency "
                                       + " where owner_id = @owner_id and is_primary=1 ";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                gVar.PrimaryCurrency.CurrencyID = int.Parse(dr["row_id"].ToString());
                                gVar.PrimaryCurrency.CurrencyCode = dr["currency_code"].ToString();
                                gVar.PrimaryCurrency.CurrencySymbol = dr["currency_symbol"].ToString();
                                gVar.PrimaryCurrency.CurrencyName = dr["currency_name"].ToString();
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

        /// <summary>
        /// Sets a currency's rate without checking its current value, unlike UpdateExRateIfIsZero,
        /// and stamps it with the current local time. No transaction is used. It returns true for
        /// any result of zero or more, so an id that matches no row still gives true.
        /// </summary>
        public static async Task<bool> UpdateDefaultExRateToDB(int intCurrencyID, decimal decExRate)
        {
            bool success = false;
            try
            {
                string sql = "update currency set ex_rate=" + gFun.StandardSQLNumber(decExRate.ToString())
                                + ",updated_date_ex_rate=" + gFun.SngQuote(gFun.FormatDateTime(DateTime.Now, false, false))
                                + " where owner_id=@owner_id"
                                + " and row_id=" + intCurrencyID.ToString();
                int intResult = await MySqlUtil.ExecuteNonQueryAsync(sql, null, null, NewOwnerParameter());
                if (intResult >= 0)
                {
                    success = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Fills the document's currency from a reader row that must have currency_id,
        /// currency_code, currency_symbol, currency_name, is_primary, format_id, ex_rate_new and
        /// date_new. The row is used only when the message's document category has multi-currency
        /// and the id is not -1. Otherwise the primary currency is used with rate 1.
        /// </summary>
        public static void SetCurrencyOfDocByDr(int msgId, MySqlDataReader dr, CurrencyClass moCurreny)
        {
            try
            {
                if (CurrencyClass.HasMultiCurrency(sysFun.GetDocCateogry(msgId)) == true
                           && int.Parse(dr["currency_id"].ToString()) != -1
                           )
                {
                    moCurreny.CurrencyID = int.Parse(dr["currency_id"].ToString());
                    moCurreny.CurrencyCode = dr["currency_code"].ToString();
                    moCurreny.CurrencySymbol = dr["currency_symbol"].ToString();
                    moCurreny.CurrencyCodeAndSymbol = GetCSCurrencyCodeAndSymbol(moCurreny);
                    moCurreny.CurrencyName = dr["currency_name"].ToString();
                    moCurreny.IsPrimary = int.Parse(dr["is_primary"].ToString());
                    moCurreny.FormatID = int.Parse(dr["format_id"].ToString());
                    moCurreny.ExRate = gFun.MyRound(decimal.Parse(dr["ex_rate_new"].ToString()), gVar.SysPara.ExchangeRateDP);                   
                    // The date is cleared first, so it stays null unless date_new holds a
                    // non-empty value, which is then formatted with
                    // gFun.FoarmatDateTimeWithSysFormat.
                    moCurreny.ExRateUpdatedDate = null;
                    if ((!(dr["date_new"] is DBNull)) && dr["date_new"].ToString().Length > 0)
                    {
                        moCurreny.ExRateUpdatedDate = gFun.FoarmatDateTimeWithSysFormat(dr["date_new"].ToString());                       
                    }
                }
                else
                {
                    moCurreny.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    moCurreny.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    moCurreny.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    moCurreny.CurrencyName = gVar.PrimaryCurrency.CurrencyName;
                    // The display text is built after the primary code and symbol are copied,
                    // because GetCSCurrencyCodeAndSymbol reads them from this object.
                    moCurreny.CurrencyCodeAndSymbol = GetCSCurrencyCodeAndSymbol(moCurreny);
                    moCurreny.IsPrimary = 1;
                    moCurreny.FormatID = gVar.PrimaryCurrency.FormatID;
                    moCurreny.ExRate = decimal.One;
                    moCurreny.ExRateUpdatedDate = null;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
