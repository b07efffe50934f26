/*
 * Static helpers on the shared sysFun class that fill global lookup lists, raise customer refresh
 * flags, filter a customer/supplier ComboBox as the user types, and produce next codes for
 * employees, goods, customers and suppliers. The code generators read a per-owner maximum from a
 * max_* table, build a candidate, and probe the live table until an unused code is found; the
 * employee and goods generators then write the chosen number back. Customer/supplier codes are
 * split into two calls: GetNewCSCodePreview only computes a suggestion, and SyncCSCodeMaxNo raises
 * the stored maximum inside the caller's save transaction. Shared state lives in gVar, and
 * database work goes through MySqlUtil. Almost every method catches its own exceptions, shows the
 * message, and returns its default value (null, false or an empty result).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySqlConnector;
using System.Net.Http;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using AutoUpdaterDotNET;
using seltalor;
namespace seltalor.Util
{
    partial class sysFun
    {
        /// <summary>
        /// Rebuilds four global lookup lists from scratch. Each list is cleared first, so calling
        /// this again does not duplicate entries. Any entries added before an exception stay in
        /// place.
        /// </summary>
        public static void LoadIDText()
        {
            try
            {
                gVar.lstSalesOrderStatus.Clear();
                // The leading entry has a null id and null text, giving bound controls a blank
                // choice ahead of the real statuses.
                gVar.lstSalesOrderStatus.Add(new IDTextClass() { id = null, text = null });
                // Each id is the enum's integer value written as a string, paired with text read
                // from the language resources, so the bound SelectedValue is a string.
                gVar.lstSalesOrderStatus.Add(new IDTextClass() { id = ((int)EnumSalesOrderStatus.OPEN).ToString(), text = gFun.ReadTextFromLanguage("10552") });
                gVar.lstSalesOrderStatus.Add(new IDTextClass() { id = ((int)EnumSalesOrderStatus.UNFINISHED).ToString(), text = gFun.ReadTextFromLanguage("10553") });
                gVar.lstSalesOrderStatus.Add(new IDTextClass() { id = ((int)EnumSalesOrderStatus.WIP).ToString(), text = gFun.ReadTextFromLanguage("10554") });
                gVar.lstSalesOrderStatus.Add(new IDTextClass() { id = ((int)EnumSalesOrderStatus.CLOSE).ToString(), text = gFun.ReadTextFromLanguage("10555") });

                gVar.lstQtnStatus.Clear();
                gVar.lstQtnStatus.Add(new IDTextClass() { id = null, text = null });
                gVar.lstQtnStatus.Add(new IDTextClass() { id = ((int)QtnStatus.Opening).ToString(), text = gFun.ReadTextFromLanguage("10568") });
                gVar.lstQtnStatus.Add(new IDTextClass() { id = ((int)QtnStatus.Closed).ToString(), text = gFun.ReadTextFromLanguage("10570") });

                gVar.lstPOStatus.Clear();
                gVar.lstPOStatus.Add(new IDTextClass() { id = null, text = null });
                // The PO list reuses the sales order status enum values but reads its own language
                // texts.
                gVar.lstPOStatus.Add(new IDTextClass() { id = ((int)EnumSalesOrderStatus.OPEN).ToString(), text = gFun.ReadTextFromLanguage("10573") });
                gVar.lstPOStatus.Add(new IDTextClass() { id = ((int)EnumSalesOrderStatus.UNFINISHED).ToString(), text = gFun.ReadTextFromLanguage("10574") });
                gVar.lstPOStatus.Add(new IDTextClass() { id = ((int)EnumSalesOrderStatus.WIP).ToString(), text = gFun.ReadTextFromLanguage("10575") });
                gVar.lstPOStatus.Add(new IDTextClass() { id = ((int)EnumSalesOrderStatus.CLOSE).ToString(), text = gFun.ReadTextFromLanguage("10576") });

                gVar.lstRowsPerPage.Clear();
                // Rows-per-page choices use the same numeric string for id and text: six sizes
                // from 10 to 500.
                gVar.lstRowsPerPage.Add(new IDTextClass() { id =  "10", text = "10"});
                gVar.lstRowsPerPage.Add(new IDTextClass() { id =  "20", text = "20"});
                gVar.lstRowsPerPage.Add(new IDTextClass() { id =  "50", text = "50"});
                gVar.lstRowsPerPage.Add(new IDTextClass() { id =  "100", text = "100" });
                gVar.lstRowsPerPage.Add(new IDTextClass() { id =  "200", text = "200"});
                gVar.lstRowsPerPage.Add(new IDTextClass() { id =  "500", text = "500"});
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        // 如果指定blnNeedRefresh 为true, 则重新刷新数据
        public static void SetFlagOfCustomer(bool blnNeedRefresh)
        {
            // Sets every customer-related reload/refresh flag to the same value. Passing true
            // marks all customer views as stale; passing false clears them all at once.
            try
            {
                gVar.NeedReloadCustomerComboBox = blnNeedRefresh;
                gVar.NeedReloadCustomerGrid = blnNeedRefresh;
                gVar.NeedRefreshCustomer_Customer = blnNeedRefresh;
                gVar.NeedRefreshCustomer_Qtn = blnNeedRefresh;
                gVar.NeedRefreshCustomer_SO = blnNeedRefresh;
                gVar.NeedRefreshCustomer_SO_FOLLOW_UP = blnNeedRefresh;
                gVar.NeedRefreshCustomer_Invoice = blnNeedRefresh;
                gVar.NeedRefreshCustomer_SalesReturn = blnNeedRefresh;
                gVar.NeedRefreshCustomer_CustomerStatement = blnNeedRefresh;
                gVar.NeedRefreshCustomer_CustomerDue = blnNeedRefresh;
                gVar.NeedRefreshCustomer_GrossProfit = blnNeedRefresh;
                gVar.NeedRefreshCustomer_ReceivePayment = blnNeedRefresh;
                gVar.NeedRefreshCustomer_ExclusivePrice = blnNeedRefresh;
                gVar.NeedRefreshCustomer_QtnList = blnNeedRefresh;
                gVar.NeedRefreshCustomer_SOList = blnNeedRefresh;
                gVar.NeedRefreshCustomer_InvoiceList = blnNeedRefresh;
                gVar.NeedRefreshCustomer_SalesQtyReport = blnNeedRefresh;
                gVar.NeedRefreshCustomer_Sold = blnNeedRefresh;
                gVar.NeedRefreshCustomer_ReceivePaymentQuery = blnNeedRefresh;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //comboBox支持动态重新加载数据,并搜索关键字,通常没有按上下键与Enter的content=null, 则表示还恢复原始数据
        public static void SearchCustomerSupplierOnComboBox(object sender,KeyEventArgs e, ObservableCollection<CSClass> colCS)
        {
            // KeyUp/KeyDown-style handler. It decides whether the key should trigger a search
            // (blnContinue) and then either restores the full colCS list or replaces ItemsSource
            // with a filtered copy. colCS itself is never modified.
            string strKeyword;
            bool blnContinue=false;
            try
            {
                ComboBox cbo = sender as ComboBox;
                // The keyword is lower-cased here, and each field is lower-cased before
                // comparison, so matching ignores case.
                strKeyword = cbo.Text.Trim().ToLower();
                if (e.Key == Key.Down)
                {
                    // Down on an empty box that has no items is treated as a request to show the
                    // full list. The dropdown opens and processing continues into the restore
                    // branch.
                    if ((strKeyword == null || strKeyword.Length <= 0) && cbo.Items.Count <= 0)
                    {
                        if (!cbo.IsDropDownOpen)
                        {
                            cbo.IsDropDownOpen = true;
                        }
                        blnContinue = true;
                    }
                    else
                    {
                        // Otherwise Down only steps into an open list: it selects the first item
                        // when nothing is selected yet, and no re-filtering happens.
                        if (cbo.IsDropDownOpen && cbo.SelectedItem == null && cbo.Items.Count > 0)
                        {
                            cbo.SelectedIndex = 0;
                        }
                    }
                }
                else
                {
                    // Keys that do not change the text (arrows, modifiers, paging, Tab, Escape,
                    // F1–F24 via the enum range) leave blnContinue false. Navigation therefore
                    // never re-filters the list.
                    if (e.Key == Key.Up || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.Escape || e.Key == Key.NumLock || e.Key == Key.Insert ||
                        e.Key == Key.Next || e.Key == Key.Prior || e.Key == Key.Tab || e.Key == Key.Capital || e.Key == Key.LeftShift || e.Key == Key.RightShift ||
                        e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.LeftAlt || e.Key == Key.RightAlt ||
                        (e.Key >= Key.F1) && (e.Key <= Key.F24))
                    {
                    }
                    else
                    {
                        blnContinue = true;
                    }
                }
                if (blnContinue)
                {
                    // Once a key triggers a search, marking it handled stops the ComboBox's own
                    // processing of that key.
                    e.Handled = true; //如果改内容,随即变化列表,会经常出问题
                    // 不搜索数据
                    if (strKeyword == null || strKeyword.Length <= 0)
                    {
                        // An empty keyword restores the full list. The source is swapped only when
                        // the item count differs, which means a filtered list is showing; setting
                        // it to null first forces the rebind.
                        if (cbo.Items.Count != colCS.Count)
                        {
                            cbo.ItemsSource = null;
                            cbo.ItemsSource = colCS;
                        }
                        // Enter on an empty box just opens the dropdown over the full list.
                        if (e.Key == Key.Return)
                        {
                            if (!cbo.IsDropDownOpen)
                            {
                                cbo.IsDropDownOpen = true;
                            }
                        }
                    }
                    else
                    {
                        // A fresh collection is built on every qualifying keystroke. Assigning it
                        // to ItemsSource leaves the caller's collection untouched.
                        ObservableCollection<CSClass> colFilter = new ObservableCollection<CSClass>();
                        colFilter.Clear();
                        foreach (CSClass mCS in colCS)
                        {
                            // Entries whose name, code or contact text is null are skipped
                            // entirely, even if another field would match.
                            if (mCS!=null && mCS.name!=null && mCS.code!=null && mCS.contact_combanation!=null)
                            {
                                // Matching uses substring search on name, contact phones, code,
                                // and the combined "name (code)" text. For example, keyword "c00"
                                // matches code "C001".
                                if ( (mCS.name.ToLower().Contains(strKeyword)) || (mCS.contact_combanation.ToLower().Contains(strKeyword)) || (mCS.code.ToLower().Contains(strKeyword)) || mCS.code_and_name.ToLower().Contains(strKeyword))
                                {
                                    colFilter.Add(mCS);
                                }
                            }
                        }
                        cbo.ItemsSource = colFilter;
                        if (e.Key == Key.Return)
                        {
                            // Enter with exactly one match selects it and closes the dropdown.
                            // With zero or several matches, Enter only opens the list for the user
                            // to choose.
                            if (colFilter.Count == 1)
                            {
                                cbo.SelectedIndex = 0;
                                cbo.IsDropDownOpen = false;
                            }
                            else
                            {
                                if (!cbo.IsDropDownOpen)
                                {
                                    cbo.IsDropDownOpen = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                        // Ignored keys are left unhandled, so the ComboBox performs its normal
                        // navigation for them.
                        e.Handled = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Returns the next free employee code for the current owner, or null if anything fails.
        /// The optional transaction is passed to every query, so the probe and the counter write
        /// can join the caller's save.
        /// </summary>
        public static async Task<string> GetNewEmployeeCode(MySqlTransaction tran = null)
        {
            string strNewCode = null;
            bool blnExistedData = true;
            try
            {
                string sql = " select max(max_number) as max_number from max_employee_code "
                    + " where owner_id=" + gVar.gstrOwnerID;

                string strMaxNumber = await MySqlUtil.GetSingleValueAsync(sql, tran);
                // No counter row, or a NULL maximum, means the search starts at 1. The flag
                // records that an insert, not an update, is needed later.
                if ((strMaxNumber == null) || (strMaxNumber.Length <= 0))
                {
                    strMaxNumber = "1";
                    blnExistedData = false;
                }
                // A non-numeric stored value makes int.Parse throw. The exception is caught below
                // and the method returns null.
                int intMax = int.Parse(strMaxNumber);
                if (intMax <= 0)
                {
                    intMax = 1;
                }

                string strNewNumber;
                while (true)
                {
                    // Numbers below 1000 are padded to three digits and larger ones are used as
                    // is. For example, 7 becomes "007" and 1234 becomes "1234".
                    if (intMax <= 999)
                    {
                        strNewNumber = intMax.ToString("000");
                    }
                    else
                    {
                        strNewNumber = intMax.ToString();
                    }
                    sql = "select code from employee where code= " + gFun.SngQuote(strNewNumber) + " and owner_id=" + gVar.gstrOwnerID;
                    sql = sql + " limit 0,1 ";
                    // Starting from the stored number itself, each candidate is tried until no
                    // employee has that code. For example, stored 5 with "005" taken and "006"
                    // free yields "006" and stores 6.
                    if (!(await MySqlUtil.ExistsAsync(sql, tran)))
                    {
                        break;
                    }
                    intMax = intMax + 1;
                }
                // The counter is written only when the free number differs from the stored text.
                // If there was no row and "001" is free, "1" equals "1" and no row is inserted.
                if (string.Compare(strMaxNumber, intMax.ToString()) != 0)// 不一致
                {
                    if (blnExistedData)
                    {
                        sql = "update max_employee_code set max_number=" + intMax.ToString() + " where owner_id=" + gVar.gstrOwnerID;
                    }
                    else
                    {
                        sql = "insert into  max_employee_code(owner_id,max_number) values(" + gVar.gstrOwnerID + "," + intMax.ToString() + ")";
                    }
                    await MySqlUtil.ExecuteNonQueryAsync(sql, tran);

                }
                // strNewNumber is always assigned, because the loop body runs at least once before
                // it can break.
                strNewCode = strNewNumber;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strNewCode;
        }
        //新的产品编号,支持纯数字,带前缀和后缀
        public static async Task<string> GetNewGoodsCode()
        {
            // Produces the next goods code on a single connection. The starting number comes from
            // max_goods_code and from the shape of the most recently added goods_code, chosen by
            // highest goods_id. Candidates are probed until free, and the chosen number is written
            // back.
            string strNewCode = null;
            bool blnExistedData = true;
            try
            {
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    //1. 取之前保留的最大数值
                    string sql = "select max(max_number) from max_goods_code ";
                    sql = sql + " where owner_id=" + gVar.gstrOwnerID;
                    string strMaxNumber = await MySqlUtil.GetSingleValueAsync(sql,null,conn);
                    // A missing counter behaves like a stored value of 1, and the flag switches
                    // the later write to an insert.
                    if (( strMaxNumber == null) || (strMaxNumber.Length <= 0))
                    {
                        strMaxNumber = "1";
                        blnExistedData = false;
                    }

                    long intMaxNumInDB = long.Parse(strMaxNumber);

                    //读最近的编号
                    string strStartLetters = "";
                    bool blnUseOwnRuleNotNumber = false;
                    bool blnUseOwnRuleNumber = false;
                    sql = "select goods_code from goods where owner_id=" + gVar.gstrOwnerID;
                    sql = sql + " order by goods_id desc limit 0,1";
                    string strRecentCode = await MySqlUtil.GetSingleValueAsync(sql,null,conn);
                    // When the part before the first '-' is an integer, codes follow the plain
                    // numeric scheme and start from the stored counter. Otherwise a non-empty
                    // recent code selects one of the two user-rule branches below.
                    if (gFun.IsInt(gFun.SeparateStr(strRecentCode, 0, '-')))
                    {
                        blnUseOwnRuleNotNumber = false;
                        blnUseOwnRuleNumber = false;
                    }
                    else
                    {
                        if((strRecentCode != null) && (strRecentCode.Length > 0))
                        {
                            if(!gFun.IsInt(strRecentCode))
                            {
                                blnUseOwnRuleNotNumber = true;
                            }
                            else
                            {
                                blnUseOwnRuleNumber = true;
                            }
                        }      
                    }
                    long intMax;
                    if (blnUseOwnRuleNotNumber)
                    {
                        // 1: 读数字部分,并非简单找-后面什么,也有不含-的
                        string strNumPart = "";
                        string strOneChar;
                        // When the last character is not a digit, there is no prefix and no
                        // numeric part, so the start becomes the stored counter plus one.
                        if(!gFun.IsInt(strRecentCode.Substring(strRecentCode.Length-1,1)))//最后一位必须是整数,否则一定是按编号规则编制的. 比如 text1  text1-b等
                        {
                            strStartLetters = "";
                        }
                        else
                        {
                            // Scans backwards over trailing digits. For "AB12", strNumPart becomes
                            // "12" and strStartLetters becomes "AB" (everything up to and
                            // including the last non-digit).
                            for (int i=strRecentCode.Length-1; i>=0 ;i--)
                            {
                                strOneChar = strRecentCode.Substring(i,1);
                                if(gFun.IsInt(strOneChar))
                                {
                                    strNumPart = strOneChar + strNumPart;
                                }
                                else
                                {
                                    strStartLetters = strRecentCode.Substring(0,i+1);  
                                    break;
                                }
                            }  
                        }
                        

                        if(strNumPart.Length>0)
                        {
                            // Continues the recent code's numbering. For "AB12" this gives 13.
                            intMax = long.Parse(strNumPart) + 1;
                        }
                        else
                        {
                            intMax = long.Parse(strMaxNumber) + 1;
                        }
             
                        // The stored counter acts as a floor, so the number never falls below what
                        // was already handed out.
                        if(intMax <intMaxNumInDB)//若比数据库里的小, 则取数据库里的值
                        {
                            intMax = intMaxNumInDB;
                        }
                    }
                    else if (blnUseOwnRuleNumber)
                    {
                        // An all-integer recent code continues from that code plus one, again
                        // raised to the stored counter when lower.
                        strMaxNumber = strRecentCode;
                        intMax = long.Parse(strMaxNumber) + 1;
                        if (intMax < intMaxNumInDB)
                        {
                            intMax = intMaxNumInDB;
                        }
                    }
                    else
                    {
                        // Plain numeric scheme: the search starts at the stored counter itself,
                        // with values below 1 raised to 1.
                        intMax = intMaxNumInDB;
                        if (intMax <= 0)
                        {
                            intMax = 1;
                        }
                    }
                    string strNewNumber;
                    while (true)
                    {
                        // Numbers below 10000 are padded to four digits before the prefix is
                        // added. For example, "AB12" leads to candidate "AB0013".
                        if (intMax <= 9999)
                        {
                            strNewNumber = intMax.ToString("0000");
                        }
                        else
                        {
                            strNewNumber = intMax.ToString();
                        }
                        if (strStartLetters.Length > 0)
                        {
                            strNewNumber = strStartLetters + strNewNumber;
                        }
                        // A candidate counts as taken if a code equals it, or if a code's part
                        // before its first '-' equals it. With this rule, "AB0013-b" also blocks
                        // "AB0013".
                        sql = "select goods_code from goods where (goods_code= " + gFun.SngQuote(strNewNumber) + " or SUBSTRING_INDEX(goods_code," + gFun.SngQuote("-") + ",1)=" + gFun.SngQuote(strNewNumber) + ") and owner_id=" + gVar.gstrOwnerID ;

                        sql = sql + " limit 0,1 ";
                        if (!( await MySqlUtil.ExistsAsync(sql,null,conn) ))
                        {
                            break;
                        }
                        intMax = intMax + 1;
                    }
                    // The counter is written only when the chosen number differs from the stored
                    // one. A missing row with 1 free therefore inserts nothing.
                    if (intMax != intMaxNumInDB)// 不一致
                    {
                        if (blnExistedData)
                        {
                            sql = "update  max_goods_code set max_number=" + intMax.ToString() + " where owner_id=" + gVar.gstrOwnerID;
                        }
                        else
                        {
                            sql = "insert into  max_goods_code(owner_id,max_number) values(" + gVar.gstrOwnerID + "," + intMax.ToString() + ")";
                        }
                        await MySqlUtil.ExecuteNonQueryAsync(sql,null,conn);

                    }
                    strNewCode = strNewNumber;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strNewCode;
        }
        //获取子货品的格式化字符串,位数与总数的位数相同
        public static string GetFormatStrOfSubGoodsCode(int intTotal)
        {
            // Builds a zero-only format string with as many zeros as the total has characters. For
            // example, 25 gives "00", 150 gives "000", and 0 gives "0".
            string strFormatStr = "";
            try
            {
                for (int i = 0; i < intTotal.ToString().Length; i++)
                {
                    strFormatStr = strFormatStr + "0";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strFormatStr;
        }
        // 只读取max_cs_code的最大数, 预览新编号
        public static async Task<string> GetNewCSCodePreview(bool blnIsCustomer)
        {
            // Computes a suggested customer or supplier code without writing anything: the stored
            // per-type maximum plus one (or 1 when none), prefixed with the non-numeric head of
            // the latest ordinary code of that type. It does not check whether the suggestion is
            // already taken.
            string strNewCode = null;
            string strPrefix = "";
            string strType;
            try
            {
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    string  sql;
                    if (blnIsCustomer)
                    {
                        // Customers and suppliers keep separate maxima in the same per-owner row.
                        // strType selects the matching rows in customer_supplier.
                        sql = "SELECT MAX(customer_max_number) FROM max_cs_code WHERE owner_id=" + gVar.gstrOwnerID;
                        strType = ((int)gVar.CustomerSupplierType.CCUSTOMER).ToString();
                    }
                    else
                    {
                        sql = "SELECT MAX(supplier_max_number) FROM max_cs_code WHERE owner_id=" + gVar.gstrOwnerID;
                        strType = ((int)gVar.CustomerSupplierType.CSUPPLIER).ToString();
                    }

                    string srMaxNumber = await MySqlUtil.GetSingleValueAsync(sql, null,conn);
                    long intMax;
                    if (string.IsNullOrEmpty(srMaxNumber))
                    {
                        intMax = 1;
                    }
                    else
                    {
                        intMax = long.Parse(srMaxNumber) + 1;
                    }

                    // Only non-reserved rows of this type are considered, and the one with the
                    // highest row_id supplies the prefix.
                    sql = "SELECT cs_code  FROM customer_supplier WHERE owner_id=" + gVar.gstrOwnerID + " AND type=" + strType 
                        + " AND is_reserved=" + ((int)(gVar.CS_Reserved_Type.NONE)).ToString()
                        +" ORDER BY row_id DESC LIMIT 1";
                    string srRecentCode = await MySqlUtil.GetSingleValueAsync(sql, null, conn);
                    if(!string.IsNullOrEmpty(srRecentCode))
                    {
                        // Steps back over trailing digits. For "C-0041", k stops at '-' and the
                        // prefix is "C-". An all-digit code leaves k at -1 and gives no prefix.
                        int k = srRecentCode.Length - 1;
                        while (k >= 0 && char.IsDigit(srRecentCode[k])) k--;
                        if (k >= 0)
                        {
                            strPrefix = srRecentCode.Substring(0, k + 1);
                        }
                    }
                    string strNewNumber;
                    // Values up to 999 are zero-padded to three digits. For example, max 41 and
                    // recent "C-0041" give "C-042".
                    if (intMax <= 999)
                    {
                        strNewNumber= strPrefix + intMax.ToString("D3");
                    }
                    else
                    {
                        strNewNumber = strPrefix+ intMax.ToString();
                    }
                    strNewCode = strNewNumber;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strNewCode;
        }
        //保存前再更新,保证编号唯一性   更新 max_cs_code 
        public static async Task<bool> SyncCSCodeMaxNo(MySqlTransaction tran, bool blnIsCustomer, string csCode)
        {
            // Raises the stored customer or supplier maximum to the number at the end of csCode,
            // inside the caller's transaction. It returns true when the update ran or was not
            // needed, and false for an empty code or on error.
            bool success = false;
            if (string.IsNullOrEmpty(csCode)) return false;
            try
            {
                long intCodeNo = 0;
                string sbNum = "";
                int i = csCode.Length - 1;
                // Collects the trailing digit run. "C-042" yields "042", which becomes 42. A run
                // too long for a long makes Parse throw, which is caught and gives false.
                while (i >= 0 && char.IsDigit(csCode[i]))
                {
                    sbNum = csCode[i] + sbNum;
                    i--;
                }
                if (!string.IsNullOrEmpty(sbNum))
                {
                    intCodeNo = long.Parse(sbNum);
                }
                // Codes without trailing digits, or with only zeros, leave the counter untouched
                // and still report success.
                if (intCodeNo <= 0) return true; // 没数字就不用更新 max_number

                string sql;
                if (blnIsCustomer)
                {
                    // The guard on the current value means the maximum only ever increases. If no
                    // row exists for the owner, the statement updates nothing.
                    sql = @"
                        UPDATE max_cs_code
                        SET customer_max_number = @new_no
                        WHERE owner_id = @owner_id
                        AND customer_max_number < @new_no;";
                }
                else
                {
                    sql = @"
                    UPDATE max_cs_code
                    SET supplier_max_number = @new_no
                    WHERE owner_id = @owner_id
                    AND supplier_max_number < @new_no;";
                }
                // The number and owner id are sent as parameters, and the statement runs on the
                // caller's transaction.
                await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null,
                    new MySqlParameter("@new_no", intCodeNo),
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }
        //判断编号是否存在   客户或供应商编号是否已经存在，strRowID指编辑时的该客户或供应商编号
        public static async Task<bool> ExistCSCode(bool blnIsCustomer, string strCode, bool blnIsEdit = false, string strRowID = null)
        {
            // Reports whether another customer or supplier of the same type already uses strCode
            // for this owner. It returns false on error.
            bool blnExist = false;
            try
            {
                List<MySqlParameter> lstParams = new List<MySqlParameter>();
                string sql = "select cs_code from customer_supplier where cs_code=@cs_code and owner_id=" + gVar.gstrOwnerID;
                lstParams.Add(new MySqlParameter("@cs_code", strCode));
                if (blnIsCustomer)
                {
                    sql = sql + " and type=" + ((int)gVar.CustomerSupplierType.CCUSTOMER).ToString();
                }
                else
                {
                    sql = sql + " and type=" + ((int)gVar.CustomerSupplierType.CSUPPLIER).ToString();
                }
                // When editing, the record's own row is excluded, so keeping an unchanged code
                // does not count as a duplicate.
                if (blnIsEdit)
                {
                    sql = sql + " and row_id !=@row_id";
                    lstParams.Add(new MySqlParameter("@row_id", strRowID));
                }
                blnExist = await MySqlUtil.ExistsAsync(sql, null, null, lstParams.ToArray());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnExist;
        }
        //获得当前的所有客户或供应商的编号、名称
        public static async Task<DataTable> GetDataTableOfAllCS(MySqlConnection conn, int intCSType)//intCSType=1为客户,2为供应商
        {
            // Returns the distinct code/name pairs of one type on the given connection, or null if
            // the query fails.
            DataTable  dtblMax =null;
            try
            {
                dtblMax = await MySqlUtil.GetDataTableAsync("select distinct cs_code,cs_name from customer_supplier "
                    + " where owner_id=" + gVar.gstrOwnerID + " and type=" + intCSType.ToString(),null,conn);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return dtblMax;
        }
        //判断客户或供应商编号是否已经被使用 dtblCS指所有的客户或供应商编号DataTable, stfCSCode指欲保存的编号或姓名 ,cs_code/cs_name对应所有客户或供应商编号和姓名的字段名称
        public static bool ExistCSCodeOrName(DataTable dtblCS, string strCSCode, string strCSName)
        {
            // Linear scan over the preloaded table. It returns true as soon as either the code or
            // the name equals a row's value exactly, with case-sensitive comparison. A failure
            // inside the loop is reported and false is returned.
            bool blnExist = false;
            try
            {
                for (int i = 0; i < dtblCS.Rows.Count; i++)
                {
                    if ((strCSCode.Equals(dtblCS.Rows[i]["cs_code"].ToString())))
                    {
                        blnExist = true;
                        break;
                    }
                    if ((strCSName.Equals(dtblCS.Rows[i]["cs_name"].ToString())))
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
        public static void OpenAgreement()
        {
            string srURL = null;
            try
            {
                // Chooses the agreement page by whether the international edition is installed.
                // Process.Start hands the URL to the system's default handler.
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    srURL = "http://www.shop-vendor.example/agreement/license_en.html";
                }
                else
                {
                    srURL = "http://www.shop-vendor.example/agreement/license.html";
                }
                System.Diagnostics.Process.Start(srURL);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public static void BuyNow()
        {
            string srURL = null;
            try
            {
                // During an online trial, the purchase page follows the installed edition.
                // Otherwise it follows the license's edition type.
                if (gVar.gblnIsUsingOnlineTrial)
                {
                    if (gVar.gblnIsInstalledInternationalSW)
                    {
                        srURL = "http://www.shop-vendor.example/index.php?option=com_k2&view=item&layout=item&id=21&Itemid=629";
                    }
                    else
                    {
                        srURL = "http://www.shop-vendor.example/index.php?option=com_k2&view=item&layout=item&id=12&Itemid=625";
                    }
                }
                else
                {
                    if (gVar.gLicense != null)
                    {
                        // Only the two international edition types map to the international page.
                        // Every other licensed edition gets the other page.
                        if (gVar.gLicense.EditionType == (int)gVar.LicenseType.INT_SW_PRO || gVar.gLicense.EditionType == (int)gVar.LicenseType.INT_SW_ADVANCED)
                        {
                            srURL = "http://www.shop-vendor.example/index.php?option=com_k2&view=item&layout=item&id=21&Itemid=629"; //国际版
                        }
                        else
                        {
                            srURL = "http://www.shop-vendor.example/index.php?option=com_k2&view=item&layout=item&id=12&Itemid=625";//标准简体中文版
                        }
                    }
                    else
                    {
                        // Without a loaded license, the international page is used.
                        srURL = "http://www.shop-vendor.example/index.php?option=com_k2&view=item&layout=item&id=21&Itemid=629";//国际版时
                    }
                }
                System.Diagnostics.Process.Start(srURL);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //加载客户的,按 reserved的优先,cs_name排序
        public static async Task cboLoadCustomer(ComboBox cbo, bool blnShowReservedCustomer, bool blnOnlyForExclusivePrice = false,bool blnAddEmptyItem = true, string strKeyword=null)
        {
            // Reloads the customer ComboBox from the database and then restores the previously
            // selected value. Only active customers of the current owner are included, with
            // optional filters for reserved customers, special price level, and a name keyword.
            string strOldValue = null;
            try
            {
                if (cbo.SelectedValue != null)
                {
                    strOldValue = cbo.SelectedValue.ToString();
                }
                // Columns are aliased to customer_id and customer_name for cboLoadFromDB to bind.
                string sqlSelect = "select row_id as customer_id,cs_name as customer_name " +
                        " from customer_supplier where owner_id=" + gVar.gstrOwnerID + " and type=" + ((int)gVar.CustomerSupplierType.CCUSTOMER).ToString() +
                        " and status_id=" + ((int)gVar.YesNo.Yes).ToString();
                if (!blnShowReservedCustomer)
                {
                    sqlSelect = sqlSelect + " and is_reserved=" + ((int)gVar.CS_Reserved_Type.NONE).ToString();
                }
                if(blnOnlyForExclusivePrice)
                {
                    sqlSelect = sqlSelect + " and price_level_id=" + ((int)gVar.enumPriceLevel.PRICE_SPECIAL).ToString();
                }
                if (strKeyword != null && strKeyword.Length>0)
                {
                    sqlSelect = sqlSelect + " and cs_name " + gFun.SqlLike(strKeyword);
                }
                // Reserved customers sort ahead of ordinary ones, and each group is sorted by
                // name.
                sqlSelect = sqlSelect + " order by is_reserved desc,cs_name asc ";
                await cboLoadFromDB(cbo, sqlSelect, blnAddEmptyItem);

                // The old selection is captured before the reload and reapplied by value
                // afterwards, so a refresh keeps the user's choice when it is still listed.
                if (strOldValue != null)
                {
                    cbo.SelectedValue = strOldValue;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //加载客户到内存中,或者客户控件需要自己刷新时
        // 将客户或供应商连接数据库存入全局Collection中备查
        public static async Task<bool> LoadCSToCollectionFromDB(bool blnIsCustomer, bool blnReloadData)
        {
            // Fills gVar.gcolCustomers or gVar.gcolSuppliers with active records of the current
            // owner. Without blnReloadData, an already non-empty collection is kept and the method
            // returns true immediately.
            bool blnSuccess = false;
            bool blnIsMCurrency = false;
            try
            {
                if (blnIsCustomer)
                {
                    // Reserved customers are prepared on every customer call, including calls that
                    // return early from the cache.
                    await LoadReservedCustomer();  //就绪预定义的客户

                    if (blnReloadData == false)
                    {
                        if (gVar.gcolCustomers.Count > 0)
                        {
                            return true;
                        }
                    }
                    //清空重新加载
                    gVar.gcolCustomers.Clear();
                }
                else
                {
                    if (blnReloadData == false)
                    {
                        if (gVar.gcolSuppliers.Count > 0)
                        {
                            return true;
                        }
                    }
                    //清空重新加载
                    gVar.gcolSuppliers.Clear();

                }
                // discount_rate_percentage is divided by 100 in SQL. For example, 15 is read as
                // 0.15.
                string sql = "select customer_supplier.row_id,cs_name,cs_code,price_level_id,price_level_for_not_set,discount_rate_percentage/100 as discount_rate,payment_terms_id,delivery_way_id,is_reserved,customer_supplier.currency_id";
                if (blnIsCustomer)
                {
                    blnIsMCurrency = gVar.SysPara.EnableMCurrencySales;
                    // Phone numbers are concatenated with '|' into one searchable string per
                    // record. Customers take them from contact rows, and suppliers take them from
                    // address rows.
                    sql = sql + ",(SELECT GROUP_CONCAT(customer_supplier_contact.tel SEPARATOR '|')  from customer_supplier_contact where  customer_supplier.row_id = customer_supplier_contact.customer_supplier_id  GROUP BY customer_supplier_contact.customer_supplier_id) as contact_combination ";
                }
                else
                {
                    blnIsMCurrency = gVar.SysPara.EnableMCurrencyPurchase;
                    sql = sql + ",(SELECT GROUP_CONCAT(customer_supplier_addr.tel SEPARATOR '|')  from customer_supplier_addr where  customer_supplier.row_id = customer_supplier_addr.customer_supplier_id  GROUP BY customer_supplier_addr.customer_supplier_id) as contact_combination ";
                }
                // When multi-currency is enabled for sales or purchases, currency columns are
                // added and joined with a left join, so records without a matching currency row
                // are still returned.
                if (blnIsMCurrency)
                {
                    sql = sql + ",currency.currency_code,currency.currency_symbol,currency.format_id,currency.is_primary,currency.ex_rate";
                }
                sql = sql + " from customer_supplier ";
                if (blnIsMCurrency)
                {
                    sql = sql + " left join currency on customer_supplier.currency_id=currency.row_id ";
                }
                sql = sql + " where customer_supplier.owner_id=" + gVar.gstrOwnerID + " and customer_supplier.status_id=" + ((int)gVar.YesNo.Yes).ToString();
                if (blnIsCustomer)
                {
                    sql = sql + " and type=" + ((int)gVar.CustomerSupplierType.CCUSTOMER).ToString();
                    // Reserved customers are excluded here because they are loaded separately.
                    // Suppliers are not filtered by is_reserved.
                    sql = sql + " and is_reserved=" + ((int)gVar.CS_Reserved_Type.NONE).ToString();
                }
                else
                {
                    sql = sql + " and type=" + ((int)gVar.CustomerSupplierType.CSUPPLIER).ToString();
                }
                sql = sql + " order by is_reserved desc,cs_name asc ";
             
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand com = new MySqlCommand(sql, conn))
                    {
                        // Allows up to 100 seconds for the query.
                        com.CommandTimeout = 100;
                        using (MySqlDataReader dr = await com.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                CSClass mCS = new CSClass();
                                mCS.id = dr["row_id"].ToString();
                                // is_reserved is set to 0 for every loaded record, regardless of
                                // the column value.
                                mCS.is_reserved = 0;
                                // NULL columns come back as empty strings through ToString, so
                                // int.Parse throws. That fails the whole load and clears the
                                // collection.
                                mCS.payment_terms_id = int.Parse(dr["payment_terms_id"].ToString());
                                mCS.delivery_way_id = int.Parse(dr["delivery_way_id"].ToString());
                                mCS.code = dr["cs_code"].ToString();
                                mCS.name = dr["cs_name"].ToString();
                                mCS.contact_combanation = dr["contact_combination"].ToString();
                                mCS.code_and_name = mCS.name;
                                if (mCS.code != null)
                                {
                                    // The combined text reads "Name (Code)". Because a NULL code
                                    // yields an empty string rather than null, the parentheses are
                                    // appended even for an empty code.
                                    mCS.code_and_name = mCS.code_and_name + " (" + mCS.code + ")";
                                }
                                mCS.CurrencyID = int.Parse(dr["currency_id"].ToString());
                                // A currency id of -1, or multi-currency being off, makes the
                                // record use the primary currency with a rate of 1.
                                if (blnIsMCurrency && mCS.CurrencyID != -1)
                                {
                                    mCS.CurrencyCode = dr["currency_code"].ToString();
                                    mCS.CurrencySymbol = dr["currency_symbol"].ToString();
                                    mCS.IsPrimary = int.Parse(dr["is_primary"].ToString());
                                    mCS.FormatID = int.Parse(dr["format_id"].ToString());
                                    decimal decEx;
                                    // The primary currency always has a rate of 1. Other rates are
                                    // rounded to the configured exchange-rate decimal places.
                                    if (mCS.IsPrimary == (int)gVar.YesNo.Yes)
                                    {
                                        decEx = 1;
                                    }
                                    else
                                    {
                                        decEx = decimal.Parse(dr["ex_rate"].ToString());
                                    }
                                    mCS.ExRate = gFun.MyRound(decEx, gVar.SysPara.ExchangeRateDP);
                                }
                                else
                                {
                                    mCS.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                                    mCS.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                                    mCS.IsPrimary = (int)gVar.YesNo.Yes;
                                    mCS.FormatID = gVar.PrimaryCurrency.FormatID;
                                    mCS.ExRate = 1;
                                }
                                if (blnIsCustomer)
                                {
                                    mCS.price_level_id = int.Parse(dr["price_level_id"].ToString());
                                    mCS.price_level_for_not_set = int.Parse(dr["price_level_for_not_set"].ToString());
                                    // Price level and discount are read only for customers, with
                                    // the discount rounded to 2 decimal places.
                                    mCS.discount_rate = gFun.MyRound(decimal.Parse(dr["discount_rate"].ToString()), 2);
                                    gVar.gcolCustomers.Add(mCS);
                                }
                                else
                                {
                                    gVar.gcolSuppliers.Add(mCS);
                                }
                            }
                        }
                    }
                }
                if (blnIsCustomer)
                {
                    // A successful reload clears the matching stale flag, so callers that check it
                    // will not reload again.
                    gVar.NeedReloadCustomerComboBox = false;// 重新加载客户或供应商了, 将值取消
                }
                else
                {
                    gVar.NeedReloadSupplier = false;// 重新加载客户或供应商了, 将值取消          
                }
                blnSuccess = true;
            }
            catch (Exception ex)
            {
                // On failure, the partly filled collection is emptied so that no incomplete list
                // is cached.
                if (blnIsCustomer)
                {
                    gVar.gcolCustomers.Clear();
                }
                else
                {
                    gVar.gcolSuppliers.Clear();
                }
                MessageBox.Show(ex.Message);
            }
            return blnSuccess;
        }
    }
}
