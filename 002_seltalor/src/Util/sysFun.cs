/*
 * Static helpers for a WPF app backed by MySQL. They build SQL WHERE fragments for goods keyword
 * searches, run small queries and updates scoped to the current owner (contacts, departments,
 * addresses, row cloning), read values out of DataTables, and adjust WPF controls such as grid
 * column styles, combo boxes and check boxes in a visual tree. Search fragments turn goods columns
 * on or off from flags in gVar.SysPara, and most queries filter on gVar.gstrOwnerID. Most methods
 * catch exceptions, show the message in a MessageBox and return a default such as "", false, null
 * or "-1". GetDataTableCustomerSupplierAddress, CloneTableRow and the grid-style setters instead
 * let errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Data;
using System.Collections.ObjectModel;
using MySqlConnector;
using System.Threading.Tasks;

namespace seltalor.Util
{
    internal partial class sysFun
    {
        /// <summary>
        /// Returns a condition to insert into a document list/filter SQL.
        /// It filters documents whose LINES contain goods matching the given keyword string.
        /// </summary>
        /// <param name="docType">Document type</param>
        /// <param name="goodsKeywords">Free-text keyword(s)</param>
        public static string GetDocGoodsSearchCondition(int docType, string goodsKeywords)
        {
            // The condition stays empty unless the docType is supported, the keyword is non-empty
            // and the final concatenation runs. A caller can therefore append the result to its
            // SQL whatever it holds.
            string sCondition = "";
            string sTable = "";
            string sDetailTable = "";
            string sKey = "";
            string sLineKey = "";
            
            try
            {
                // A null or empty keyword means no goods filter. Returning "" leaves the caller's
                // SQL unchanged.
                if (goodsKeywords == null || goodsKeywords.Length == 0)
                    return "";

                // Each supported docType maps to a header table name and its key, plus a line
                // table and the line column that points back to the header. Types 3 and 12 both
                // use stock_io, whose lines link to the header through voucher_id. Any other
                // docType returns "" and adds no filter.
                switch (docType)
                {
                    case 5:
                        sTable = "sq"; sKey = "sqid";
                        sDetailTable = "sq_detail"; sLineKey = "sqid";
                        break;
                    case 2:
                        sTable = "so"; sKey = "soid";
                        sDetailTable = "so_detail"; sLineKey = "soid";
                        break;
                    case 3:
                        sTable = "sb"; sKey = "sbid";
                        sDetailTable = "stock_io"; sLineKey = "voucher_id";
                        break;
                    case 10:
                        sTable = "po"; sKey = "poid";
                        sDetailTable = "po_detail"; sLineKey = "poid";
                        break;
                    case 12:
                        sTable = "pi"; sDetailTable = "stock_io"; sKey = "piid";
                        sLineKey = "voucher_id";
                        break;
                    default:
                        return "";
                }

                // The same LIKE operand from gFun.SqlLike is reused for every goods column below,
                // so all columns are tested against one keyword pattern.
                string like = gFun.SqlLike(goodsKeywords);

                // Build OR-set against goods fields used by your app
                string goodsOr = @"
                    g.goods_name LIKE " + like + @"
                    OR g.goods_code LIKE " + like;

                // Each optional goods column is OR-ed in only when its system parameter is on, so
                // a column disabled in settings is not searched. Name and code are always
                // searched.
                if (gVar.SysPara.EnabledBarcode)
                    goodsOr += " OR g.barcode LIKE " + like;

                if (gVar.SysPara.enabledGs1DatabarExpandedComposite)
                {
                    // If ParseGS1 recognises the keyword, the parsed GTIN is also matched against
                    // g.barcode. This happens independently of EnabledBarcode. A null parse result
                    // adds nothing.
                    var gs1 = ParseGS1(goodsKeywords);
                    if (gs1 != null)
                    {
                        goodsOr += " OR g.barcode LIKE " + gFun.SqlLike(gs1.GTIN);
                    }
                }


                if (gVar.SysPara.EnabledModel)
                    goodsOr += " OR g.model LIKE " + like;

                if (gVar.SysPara.EnabledSpec)
                    goodsOr += " OR g.spec LIKE " + like;

                // EXISTS semantics in MySQL via IN(...)
                sCondition = sCondition + @"
                    AND " + sTable + "." + sKey + @" IN (
                        SELECT DISTINCT line." + sLineKey + @"
                        FROM " + sDetailTable + @" AS line
                        INNER JOIN goods g ON g.goods_id = line.goods_id
                        WHERE line.owner_id = " + sTable + @".owner_id
                          AND line." + sLineKey + @" = " + sTable + @"." + sKey + @"
                          AND (
                              " + goodsOr + @"
                          )
                    )";
            }
            catch (Exception ex)
            {
                // An exception shows its message and falls through to the return. sCondition is
                // only assigned in the last step, so it is normally still empty and the caller
                // gets no filter.
                System.Windows.MessageBox.Show(ex.Message);
            }

            // The fragment starts with AND and names the header table directly, so the caller's
            // query must expose that table under the same name. For docType 2 it reads "AND
            // so.soid IN (SELECT DISTINCT line.soid FROM so_detail AS line INNER JOIN goods g ...
            // WHERE line.owner_id = so.owner_id AND line.soid = so.soid AND (...))". A document is
            // kept when at least one of its lines has a goods row that matches.
            return sCondition;
        }

        /// <summary>
        /// Returns true only for msgId 10 or 11, and only when the local ini section
        /// pos_receipt_page_size holds 1 under the key GetPosIniFieldName gives. A missing key
        /// reads as 0, which gives false.
        /// </summary>
        public static bool IsUsingPosReceiptPageSize(int msgId)
        {
            if(msgId == 10 || msgId == 11)
            {
                if(gVar.giniLocal.ReadInt("pos_receipt_page_size", GetPosIniFieldName(msgId), 0) == 1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps 11 to the key "return" and every other id, including 10, to "sales".
        /// </summary>
        public static string GetPosIniFieldName(int msgId)
        {
            if( msgId == 11)
            {
                return "return";
            }
            return "sales";
        }

        /// <summary>
        /// Chooses one of two fixed display names from gVar.gblnIsInstalledInternationalSW. The
        /// result is null only if reading that flag throws.
        /// </summary>
        public static string GetAppName()
        {
            string appName = null;
            try
            {
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    appName = "jalleTia System";
                }
                else
                {
                    appName = "示例进销存";
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return appName;
        }

        /// <summary>
        /// Makes the contact row's tel and fax equal the given values and reports whether that went
        /// through.
        /// </summary>
        public static async Task<bool> UpdateCustomerTelFax(string strCustomerID, string strContactID, string strTel, string strFax)
        {
            bool blnSuccess = false;
            try
            {

                // The update is skipped when a row with this owner, customer, contact id and the
                // exact same tel and fax already exists. Otherwise the update runs, and any
                // non-negative affected count counts as success, including 0 when no contact row
                // matches the ids.
                if( await MySqlUtil.ExistsAsync("select row_id from customer_supplier_contact  where owner_id=@owner_id and customer_supplier_id=@customer_supplier_id and row_id=@row_id and tel=@tel and fax=@fax", null, null,
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                    new MySqlParameter("@customer_supplier_id", strCustomerID),
                    new MySqlParameter("@row_id", strContactID),
                    new MySqlParameter("@tel", strTel),
                    new MySqlParameter("@fax", strFax)))
                {
                    blnSuccess = true;
                }
                else
                {
                    if (await MySqlUtil.ExecuteNonQueryAsync("update customer_supplier_contact set  tel=@tel ,fax=@fax where owner_id=@owner_id and customer_supplier_id=@customer_supplier_id and row_id=@row_id", null, null,
                        new MySqlParameter("@tel", strTel),
                        new MySqlParameter("@fax", strFax),
                        new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                        new MySqlParameter("@customer_supplier_id", strCustomerID),
                        new MySqlParameter("@row_id", strContactID)) >= 0)
                    {
                        blnSuccess = true;
                    }
                }
               
            }
            catch (Exception ex)
            {
                // A database error shows its message and leaves the result false.
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnSuccess;
        }

        /// <summary>
        /// Loads every address row of customer_supplier entries of the given type for the current
        /// owner, ordered by customer id and then address_id. Only customer_supplier_addr columns
        /// are returned; the join is used only to filter by type.
        /// </summary>
        public static async Task<DataTable> GetDataTableCustomerSupplierAddress(MySqlConnection conn, int type)
        {
            DataTable dt = new DataTable();

            try
            {
                string sql = @"SELECT customer_supplier_addr.* 
                       FROM customer_supplier_addr 
                       INNER JOIN customer_supplier 
                           ON customer_supplier.row_id = customer_supplier_addr.customer_supplier_id
                       WHERE customer_supplier_addr.owner_id = @owner_id
                       AND customer_supplier.type = @type
                       ORDER BY customer_supplier_addr.customer_supplier_id,
                                customer_supplier_addr.address_id";

                MySqlParameter[] P =
                {
            new MySqlParameter("@owner_id", gVar.gstrOwnerID),
            new MySqlParameter("@type", type)
        };
                // The caller's connection is passed through so the query can run on it.
                dt =  await MySqlUtil.GetDataTableAsync(sql, null, conn, P);
            }
            catch
            {
                // Exceptions are rethrown unchanged, so unlike most helpers here the caller must
                // handle them.
                throw;
            }

            return dt;
        }


        /// <summary>
        /// Reports whether a department id is still referenced by employee, internal_stockin or
        /// internal_stockout rows of the current owner. It checks those tables in that order and
        /// stops at the first match.
        /// </summary>
        public static async Task<bool> IsUsingDept(string strDeptID)
        {
            bool blnExisted = false;
            try
            {
                // Each query is limited to one row, because only existence matters.
                blnExisted = await MySqlUtil.ExistsAsync("select owner_id from employee where  dept_id=@dept_id and owner_id=@owner_id limit 0,1 ", null, null,
                    new MySqlParameter("@dept_id", strDeptID), new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                if (blnExisted)
                {
                    return blnExisted;
                }
                blnExisted = await MySqlUtil.ExistsAsync("select owner_id from internal_stockin where  dept_id=@dept_id and owner_id=@owner_id limit 0,1 ", null, null,
                    new MySqlParameter("@dept_id", strDeptID), new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                if (blnExisted)
                {
                    return blnExisted;
                }
                blnExisted = await MySqlUtil.ExistsAsync("select owner_id from internal_stockout where  dept_id=@dept_id and owner_id=@owner_id limit 0,1 ", null, null,
                    new MySqlParameter("@dept_id", strDeptID), new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                if (blnExisted)
                {
                    return blnExisted;
                }
            }
            catch (Exception ex)
            {
                // On a query error the message is shown and false is returned. Any earlier true
                // result would already have returned.
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnExisted;
        }
        /// <summary>
        /// Fills the combo with valid departments of the current owner, sorted by name, through
        /// cboLoadFromDB. Errors show a message and leave the combo as cboLoadFromDB left it.
        /// </summary>
        public static async Task cboLoadDept(System.Windows.Controls.ComboBox cbo)
        {
            try
            {
                string sql = "select distinct dept_id,dept_name from dept where owner_id=" + gVar.gstrOwnerID + " and is_valid=1 order by dept_name";
                await cboLoadFromDB(cbo, sql);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Returns the dept_id for a department name and creates the department when it is missing.
        /// An empty name, or a null name caught as an exception, returns "-1". When the insert
        /// affects no rows, the empty lookup result is returned.
        /// </summary>
        public static async Task<string> GetDeptID(string strDeptName, MySqlTransaction tran=null)
        {
            string strId = "-1";
            try
            {
                // Reading Length on a null name throws. The catch below shows the message and the
                // method returns "-1".
                if (strDeptName.Length <= 0)
                {
                    return strId;
                }

                strId =  await MySqlUtil.GetSingleValueAsync("select dept_id from dept where dept_name=@dept_name and owner_id=@owner_id", tran, null,
                    new MySqlParameter("@dept_name", strDeptName), new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                if (strId == null || strId.Length <= 0)
                {
                    if (await MySqlUtil.ExecuteNonQueryAsync("insert into dept(owner_id,dept_name) values(@owner_id,@dept_name)", tran, null,
                        new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@dept_name", strDeptName)) > 0)
                    {
                        // After the insert, the new id is taken as the largest dept_id for this
                        // owner, which assumes the new row has the highest id. Passing tran lets
                        // this read see the row inserted in the same transaction.
                        strId = await MySqlUtil.GetSingleValueAsync("SELECT max(dept_id) as maxid from dept  where owner_id=@owner_id", tran, null,
                            new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return strId;
        }

        /// <summary>
        /// Returns true only when the app is not an online trial and the license company name
        /// contains one fixed text. A null license or a null company name gives false.
        /// </summary>
        public static bool IsDefaultExportGoodsByNPOI()
        {
            bool blnYes = false;
            try
            {
                if (!gVar.gblnIsUsingOnlineTrial && gVar.gLicense != null && gVar.gLicense.CompanyName != null && gVar.gLicense.CompanyName.Contains("LORRETOR GROUP"))
                {
                    blnYes = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnYes;
        }

        /// <summary>
        /// Shows a save dialog for an .xlsx file, suggesting strFileName, and returns the chosen
        /// path. It returns null when the user cancels or an error occurs.
        /// </summary>
        public static string SaveAsExcel(string strFileName, string strTitle = null)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
                if (strTitle == null)
                {
                    // A null title falls back to a localised text looked up by key.
                    strTitle = gFun.ReadTextFromLanguage("30317");
                }
                saveFileDialog1.Title = strTitle;
                saveFileDialog1.FileName = strFileName;
                saveFileDialog1.DefaultExt = ".xlsx";
                saveFileDialog1.Filter = "Excel|*.xlsx";
                var dialog = saveFileDialog1.ShowDialog();
                // ShowDialog returns bool?, so it is compared with true. Both false and null mean
                // no file was chosen.
                if (dialog == true)
                {
                    return saveFileDialog1.FileName;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return null;
        }

        //GS1  update expiry date


        public static void UpdateExpirationDate(ObservableCollection<InitialClass> mlstInitial, int intSN, GS1Class oGS1)
        {
            try
            {
                // Copies the GS1 expiration date onto the first item whose SN equals intSN and
                // then stops. Later items with the same SN, or a list with no match, are left
                // unchanged.
                for (int i = 0; i < mlstInitial.Count; i++)
                {
                    if (mlstInitial[i].SN == intSN)
                    {
                        mlstInitial[i].ExpirationDate = oGS1.ExpirationDate;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A null list, or a null oGS1 once a match is found, throws; the message is shown
                // here.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds " and (...)" with OR-ed LIKE tests on goods columns. The caller's query must
        /// include goods, plus brand when EnabledBrand is on, plus goods_detail when that term is
        /// requested.
        /// </summary>
        public static string GetWhereGoodsSearch(string strKeywords, bool blnNeedSearchGoodsDetails = false)
        {
            string strWhere = "";
            try
            {
                // Opens the parenthesis that is closed after all optional terms. Name, code and
                // remark are always searched. With keyword X and only barcode enabled the result
                // is " and (goods.goods_name like X or goods.goods_code like X or goods.remark
                // like X or goods.barcode like X)".
                strWhere = " and (goods.goods_name like " + gFun.SqlLike(strKeywords) + " or goods.goods_code like " + gFun.SqlLike(strKeywords) + " or goods.remark like " + gFun.SqlLike(strKeywords);
                if (gVar.SysPara.EnabledBarcode)
                {
                    strWhere = strWhere + " or goods.barcode like " + gFun.SqlLike(strKeywords);
                }
                if (gVar.SysPara.EnabledModel)
                {
                    strWhere = strWhere + " or goods.model like " + gFun.SqlLike(strKeywords);
                }
                if (gVar.SysPara.EnabledSpec)
                {
                    strWhere = strWhere + " or goods.spec like " + gFun.SqlLike(strKeywords);
                }
                // Brand names are matched through the brand table, so the query must join brand
                // whenever this flag is on.
                if (gVar.SysPara.EnabledBrand)
                {
                    strWhere = strWhere + " or brand.brand_name like " + gFun.SqlLike(strKeywords);
                }
                //udf
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    // A udf column is searched only when both the master UDF flag and that
                    // column's own flag are on.
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        strWhere = strWhere + " or goods.udf1 like " + gFun.SqlLike(strKeywords);
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        strWhere = strWhere + " or goods.udf2 like " + gFun.SqlLike(strKeywords);
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        strWhere = strWhere + " or goods.udf3 like " + gFun.SqlLike(strKeywords);
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        strWhere = strWhere + " or goods.udf4 like " + gFun.SqlLike(strKeywords);
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        strWhere = strWhere + " or goods.udf5 like " + gFun.SqlLike(strKeywords);
                    }
                }

                //GS1
                if (gVar.SysPara.enabledGs1DatabarExpandedComposite)
                {
                    // A keyword that ParseGS1 recognises also matches goods.barcode by its GTIN,
                    // even when EnabledBarcode is off.
                    GS1Class oGs = sysFun.ParseGS1(strKeywords);
                    if (oGs != null)
                    {
                        strWhere = strWhere + " or goods.barcode like " + gFun.SqlLike(oGs.GTIN);
                    }

                }

                //goods_detail
                if (gVar.SysPara.EnabledGoodsDetails && blnNeedSearchGoodsDetails)
                {
                    // goods_detail is searched only when the system flag and the caller's argument
                    // are both true. Callers whose query lacks that table can leave the argument
                    // false.
                    strWhere = strWhere + " or goods_detail.detail like " + gFun.SqlLike(strKeywords);
                }
                strWhere = strWhere + ")";
            }
            catch (Exception ex)
            {
                // On error the text built so far is returned as it is.
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strWhere;
        }
        /// <summary>
        /// Joins the distinct goods_id values in first-seen order. For rows 5,3,5 it returns "5,3",
        /// or "(5,3)" with brackets for an IN list. An empty table returns "" without brackets, so
        /// callers can check for emptiness.
        /// </summary>
        public static string GetAllGoodsIDsInDataTable(DataTable dt, bool blnWithBrackets)
        {
            string strIDs = "";
            try
            {
                // Field<int> requires goods_id to hold a non-null Int32. Any other value throws,
                // and the method returns "".
                List<int> idList = dt.AsEnumerable()
                    .Select(row => row.Field<int>("goods_id"))
                    .Distinct()
                    .ToList();

                strIDs = string.Join(",", idList);
                if (blnWithBrackets && idList.Count > 0)
                {
                    strIDs = "(" + strIDs + ")";
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strIDs;
        }
        /// <summary>
        /// Returns the detail text of the first row whose goods_id equals strGoodsID as a number,
        /// or "" when no row matches.
        /// </summary>
        public static string GetCurrentGoodsDetail(DataTable dtbl, string strGoodsID)
        {
            string strDes = "";
            try
            {
                // Both sides are parsed as int, so "007" matches 7. A non-numeric id, or a null
                // cell, shows a message and returns "" or the detail found so far.
                int intGoodsId = int.Parse(strGoodsID);
                for (int i = 0; i < dtbl.Rows.Count; i++)
                {
                    if (intGoodsId == int.Parse(dtbl.Rows[i]["goods_id"].ToString()))
                    {
                        strDes = dtbl.Rows[i]["detail"].ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strDes;
        }

        /// <summary>
        /// Unlike GetAllGoodsIDsInDataTable, this keeps duplicates, uses each cell's string form
        /// and adds no brackets. Rows 5,3,5 give "5,3,5".
        /// </summary>
        public static string GetAllGoodsIDFromDataTable(DataTable dtbl)
        {
            string strIds = "";
            try
            {
                for (int i = 0; i < dtbl.Rows.Count; i++)
                {
                    // A comma goes before every id except the first, so there is no leading or
                    // trailing separator.
                    if (strIds.Length > 0)
                    {
                        strIds = strIds + ",";
                    }
                    strIds = strIds + dtbl.Rows[i]["goods_id"].ToString();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strIds;
        }

        /// <summary>
        /// Online grading is allowed unless gVar.gblnIsFromMSStore is set.
        /// </summary>
        public static bool AllowOnlineGrade()
        {
            if (!gVar.gblnIsFromMSStore)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a comma-separated list of column names for strTableName,
        /// excluding the primary key column strFieldNameOfKey.
        /// </summary>
        public static async Task<string> GetAllFiledNameExceptKey(string strTableName, string strFiledNameOfKey)
        {
            // Column names come back in table order, each wrapped in backticks and joined by
            // commas. A table with columns id, name and code and key id gives "`name`,`code`".
            var cols = new List<string>();

            try
            {
                // Use information_schema to enumerate columns
                var sql =
                    "SELECT COLUMN_NAME " +
                    "FROM information_schema.COLUMNS " +
                    "WHERE table_schema = DATABASE() " +
                    "  AND table_name = @table_name " +
                    "  AND COLUMN_NAME <> @key_name " +
                    "ORDER BY ORDINAL_POSITION";

                // A separate connection is opened and disposed here, so this schema read runs
                // outside any caller transaction.
                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                using (var cmd = new MySqlCommand(sql, conn))
                {
                    // Command timeout in seconds for the schema query.
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@table_name", strTableName);
                    cmd.Parameters.AddWithValue("@key_name", strFiledNameOfKey);
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            // backtick the name defensively
                            cols.Add("`" + Convert.ToString(dr[0]) + "`");
                        }
                    }
                }

                // An unknown table, or one whose only column is the key, returns no rows and so
                // gives "".
                return string.Join(",", cols);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                // Errors return "", which CloneTableRow treats as nothing to clone.
                return "";
            }
        }

        /// <summary>
        /// Clone a row in strTableName where strFileNameOfKey = strId into a new row.
        /// If strFiledNameOfNeedToBeAddedCopyedText is provided, appends '_copy' to that column after clone and returns the new id.
        /// </summary>
        public static async Task<string> CloneTableRow(
            string strTableName,
            string strFileNameOfKey,
            string strId,
            string strFiledNameOfNeedToBeAddedCopyedText = null)
        {
            // strNewId is only filled when a column is to get the _copy suffix. Without
            // strFiledNameOfNeedToBeAddedCopyedText the method returns null even after a
            // successful copy.
            string strNewId = null;
            string strResultId = null;

            try
            {
                // Build column list EXCLUDING the primary key
                var cols = await GetAllFiledNameExceptKey(strTableName, strFileNameOfKey);
                // With no column list there is nothing to copy, so null is returned before any
                // connection is opened.
                if (cols == null || cols.Length <=0) { return null; }

                // The insert, the last-insert-id read and the rename share one connection and
                // transaction. That makes the id refer to this insert, and a failure undoes both
                // statements.
                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        // 1) Clone the row (new auto id will be generated by MySQL)
                        var sbInsert = new System.Text.StringBuilder();

                        // INSERT ... SELECT copies every non-key column of the source row and lets
                        // the database assign the new key. For example "INSERT INTO
                        // t(`name`,`code`) SELECT `name`,`code` FROM t WHERE key=@id". If no row
                        // matches @id, nothing is inserted.
                        sbInsert.Append("INSERT INTO " + strTableName + "(")
                                .Append(cols)
                                .Append(") " )
                                .Append("SELECT ")
                                .Append(cols)
                                .Append(" FROM " + strTableName + " WHERE " + strFileNameOfKey + "=@id" );
                        await MySqlUtil.ExecuteNonQueryAsync(sbInsert.ToString(), tran, null, new MySqlParameter("@id", strId));

                        // 2) Optional: append '_copy' to a text column on the new row
                        if (strFiledNameOfNeedToBeAddedCopyedText != null)
                        {
                            // get the last generated id on this connection
                            strNewId = await MySqlUtil.GetLastInsertIdAsync(tran);

                            var sbUpd = new System.Text.StringBuilder();
                            sbUpd.Append("UPDATE " + strTableName + " SET " + strFiledNameOfNeedToBeAddedCopyedText +
                                                    " = CONCAT(" + strFiledNameOfNeedToBeAddedCopyedText + ", '_copy') " +
                                                    "WHERE " + strFileNameOfKey + " = @new_id");
                            // CONCAT appends the suffix, so "Box" becomes "Box_copy". A NULL
                            // column stays NULL, because MySQL CONCAT returns NULL when any
                            // argument is NULL.
                            await MySqlUtil.ExecuteNonQueryAsync(sbUpd.ToString(), tran, null, new MySqlParameter("@new_id", strNewId));
                        }
                        // The commit happens only after every statement succeeds, and the result
                        // id is set only after the commit.
                        await tran.CommitAsync();
                        strResultId = strNewId;
                    }
                    catch
                    {
                        // Any failure rolls back before rethrowing, so the caller gets the
                        // exception and no partial copy is left.
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }
            catch
            {
                // Connection and SQL errors reach the caller rather than a message box.
                throw;
            }

            return strResultId;
        }

        /// <summary>
        /// Returns strFiledNameOfDst from the first row whose strFiledNameOfID text equals strId
        /// exactly (ordinal, case-sensitive), or "" when none does.
        /// </summary>
        public static string GetDstValueFromDataTable(DataTable dataTable, string strId, string strFiledNameOfID, string strFiledNameOfDst)
        {
            string str = "";
            try
            {
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    if (dataTable.Rows[i][strFiledNameOfID].ToString().Equals(strId))
                    {
                        str = dataTable.Rows[i][strFiledNameOfDst].ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A column name missing from the table shows a message and returns "".
                System.Windows.MessageBox.Show(ex.Message);
            }
            return str;
        }

        //the MaterialDesignDataGrid: set the style for one text column 
        public static void SetGridTextColumnStyle(DataGrid grid, int columnIndex, bool blnNeedSetBold, bool blnNeedSetForeground = false, System.Windows.Media.Brush foreground = null)
        {
            // Bad arguments throw instead of showing a message. The caller must pass an existing
            // grid and a valid column index.
            if (grid == null)
            {
                throw new ArgumentNullException("grid");
            }
            if (columnIndex < 0 || columnIndex >= grid.Columns.Count)
            {
                throw new ArgumentOutOfRangeException("columnIndex");
            }

            // Only DataGridTextColumn has an ElementStyle for its TextBlock. Any other column type
            // throws InvalidOperationException.
            if (grid.Columns[columnIndex] is DataGridTextColumn textColumn)
            {
                // Set Style
                Style gridText = new Style(typeof(System.Windows.Controls.TextBlock));
                if (blnNeedSetBold)
                {
                    gridText.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
                }

                // The foreground is applied only when it is requested and a brush is given.
                if (blnNeedSetForeground && foreground != null)
                {
                    gridText.Setters.Add(new Setter(TextBlock.ForegroundProperty, foreground));
                }

                // The new style replaces any earlier ElementStyle. Calling with both flags false
                // therefore removes bold or colour set before.
                textColumn.ElementStyle = gridText;
            }
            else
            {
                throw new InvalidOperationException(string.Format("Column {0} is not a DataGridTextColumn and therefore its ElementStyle cannot be set.", columnIndex));
            }
        }



        //the MaterialDesignDataGrid: set the style for one template column 
        public static void SetGridTemplateColumnStyle(DataGrid grid, int columnIndex, bool blnNeedSetBold, bool blnNeedSetForeground = false, System.Windows.Media.Brush foreground = null)
        {
            if (grid == null)
            {
                throw new ArgumentNullException("grid");
            }
            if (columnIndex < 0 || columnIndex >= grid.Columns.Count)
            {
                throw new ArgumentOutOfRangeException("columnIndex");
            }

            // A template column has no ElementStyle, so the style targets DataGridCell and is
            // applied through CellStyle.
            if (grid.Columns[columnIndex] is DataGridTemplateColumn textColumn)
            {
                // Set Style
                Style gridText = new Style(typeof(DataGridCell));
                if (blnNeedSetBold)
                {
                    // TextBlock.FontWeightProperty is the same inherited font-weight property that
                    // Control exposes. Setting it on the cell lets text inside the template
                    // inherit bold.
                    gridText.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
                }

                // Unlike the text-column version, the foreground setter is added even when
                // foreground is null.
                if (blnNeedSetForeground)
                {
                    gridText.Setters.Add(new Setter(DataGridCell.ForegroundProperty, foreground));
                }

                // Replaces any CellStyle the column had. The new style has no BasedOn, so it does
                // not build on another style.
                textColumn.CellStyle = gridText;

            }
            else
            {
                throw new InvalidOperationException(string.Format("Column {0} is not a DataGridTemplateColumn and therefore its CellStyle cannot be set.", columnIndex));
            }
        }

        /// <summary>
        /// Reloads payment terms for the current owner, ordered by note, and then restores the
        /// earlier selection by value.
        /// </summary>
        public static async Task LoadPaymentTerms(System.Windows.Controls.ComboBox cbo)
        {
            string strOldValue = null;
            try
            {
                // The selected value is saved before the reload so it can be put back afterwards.
                // With no earlier selection, nothing is restored.
                if (cbo.SelectedValue != null)
                {
                    strOldValue = cbo.SelectedValue.ToString();
                }
                string sql = "select row_id ,note from payment_terms where owner_id=" + gVar.gstrOwnerID + " order by note asc";
                await cboLoadFromDB(cbo, sql);
                if (strOldValue != null)
                {
                    cbo.SelectedValue = strOldValue;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Walks the visual tree depth first and sets every CheckBox it reaches. It does not
        /// descend into a CheckBox's own children, and only elements present in the visual tree are
        /// visited.
        /// </summary>
        public static void SetAllCheckBoxes(DependencyObject parent, bool blnIsChecked)
        {
            if (parent == null) return;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is CheckBox)
                {
                    CheckBox cbox = child as CheckBox;
                    cbox.IsChecked = blnIsChecked;
                }
                else
                {
                    // Recursively call this function with the child control as parameter
                    SetAllCheckBoxes(child, blnIsChecked);
                }
            }

        }

        /// <summary>
        /// Works like SetAllCheckBoxes but changes only check boxes whose Name contains strName and
        /// whose Tag is null. Any element that fails the test, including a non-matching CheckBox,
        /// is searched recursively.
        /// </summary>
        public static void SetCheckBoxesWithName(DependencyObject parent, bool blnIsChecked, String strName)
        {

            if (parent == null) return;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                // A non-null Tag of any value keeps a check box from being changed. Name.Contains
                // is case-sensitive, and an empty strName matches every name.
                if (child is CheckBox && ((CheckBox)child).Name.Contains(strName) && ((CheckBox)child).Tag == null)
                {
                    CheckBox cbox = child as CheckBox;
                    cbox.IsChecked = blnIsChecked;
                }
                else
                {
                    // Recursively call this function with the child control as parameter
                    SetCheckBoxesWithName(child, blnIsChecked, strName);
                }
            }

        }

        /// <summary>
        /// Clears check boxes whose Name contains Add, Edit, Delete or Import and whose Tag is
        /// null, and leaves the rest as they are. A box named chkGoodsEdit is cleared, while
        /// chkGoodsView keeps its state.
        /// </summary>
        public static void SetCheckBoxesReadOnly(DependencyObject parent)
        {
            if (parent == null) return;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is CheckBox && (((CheckBox)child).Name.Contains("Add") || ((CheckBox)child).Name.Contains("Edit") || ((CheckBox)child).Name.Contains("Delete") || ((CheckBox)child).Name.Contains("Import")) && ((CheckBox)child).Tag == null)
                {
                    ((CheckBox)child).IsChecked = false;
                }
                else
                {
                    // Recursively call this function with the child control as parameter
                    SetCheckBoxesReadOnly(child);
                }
            }

        }

        /// <summary>
        /// Finds which of five text boxes on the destination form holds the custom field whose name
        /// matches the source's. It returns null when the destination id is not 3, 10, 11, 20, 101
        /// or 105, or when no enabled name matches.
        /// </summary>
        public static TextBox FoundMatchTextBoxCustomFiled(
            string strSrcName, //custom field name of src msg
            int intDstMsgID,
            TextBox txt1, TextBox txt2, TextBox txt3, TextBox txt4, TextBox txt5)
        {
            string strDstName1;
            string strDstName2;
            string strDstName3;
            string strDstName4;
            string strDstName5;
            bool blnIsVisible1 = false;
            bool blnIsVisible2 = false;
            bool blnIsVisible3 = false;
            bool blnIsVisible4 = false;
            bool blnIsVisible5 = false;
            // Ids 10, 11 and 20 share the Sb settings. Each case loads the five field names and
            // enable flags of one document kind.
            switch (intDstMsgID)
            {
                case 3:
                    strDstName1 = gVar.SysPara.SoCustomFiledName1;
                    strDstName2 = gVar.SysPara.SoCustomFiledName2;
                    strDstName3 = gVar.SysPara.SoCustomFiledName3;
                    strDstName4 = gVar.SysPara.SoCustomFiledName4;
                    strDstName5 = gVar.SysPara.SoCustomFiledName5;
                    blnIsVisible1 = gVar.SysPara.EnabledSoCustomFiled1;
                    blnIsVisible2 = gVar.SysPara.EnabledSoCustomFiled2;
                    blnIsVisible3 = gVar.SysPara.EnabledSoCustomFiled3;
                    blnIsVisible4 = gVar.SysPara.EnabledSoCustomFiled4;
                    blnIsVisible5 = gVar.SysPara.EnabledSoCustomFiled5;

                    break;
                case 10:
                case 11:
                case 20:
                    strDstName1 = gVar.SysPara.SbCustomFiledName1;
                    strDstName2 = gVar.SysPara.SbCustomFiledName2;
                    strDstName3 = gVar.SysPara.SbCustomFiledName3;
                    strDstName4 = gVar.SysPara.SbCustomFiledName4;
                    strDstName5 = gVar.SysPara.SbCustomFiledName5;
                    blnIsVisible1 = gVar.SysPara.EnabledSbCustomFiled1;
                    blnIsVisible2 = gVar.SysPara.EnabledSbCustomFiled2;
                    blnIsVisible3 = gVar.SysPara.EnabledSbCustomFiled3;
                    blnIsVisible4 = gVar.SysPara.EnabledSbCustomFiled4;
                    blnIsVisible5 = gVar.SysPara.EnabledSbCustomFiled5;
                    break;
                case 101:
                    strDstName1 = gVar.SysPara.PoCustomFiledName1;
                    strDstName2 = gVar.SysPara.PoCustomFiledName2;
                    strDstName3 = gVar.SysPara.PoCustomFiledName3;
                    strDstName4 = gVar.SysPara.PoCustomFiledName4;
                    strDstName5 = gVar.SysPara.PoCustomFiledName5;
                    blnIsVisible1 = gVar.SysPara.EnabledPoCustomFiled1;
                    blnIsVisible2 = gVar.SysPara.EnabledPoCustomFiled2;
                    blnIsVisible3 = gVar.SysPara.EnabledPoCustomFiled3;
                    blnIsVisible4 = gVar.SysPara.EnabledPoCustomFiled4;
                    blnIsVisible5 = gVar.SysPara.EnabledPoCustomFiled5;
                    break;
                case 105:
                    strDstName1 = gVar.SysPara.RiCustomFiledName1;
                    strDstName2 = gVar.SysPara.RiCustomFiledName2;
                    strDstName3 = gVar.SysPara.RiCustomFiledName3;
                    strDstName4 = gVar.SysPara.RiCustomFiledName4;
                    strDstName5 = gVar.SysPara.RiCustomFiledName5;
                    blnIsVisible1 = gVar.SysPara.EnabledRiCustomFiled1;
                    blnIsVisible2 = gVar.SysPara.EnabledRiCustomFiled2;
                    blnIsVisible3 = gVar.SysPara.EnabledRiCustomFiled3;
                    blnIsVisible4 = gVar.SysPara.EnabledRiCustomFiled4;
                    blnIsVisible5 = gVar.SysPara.EnabledRiCustomFiled5;
                    break;
                default:
                    return null;

            }
            // Slots are checked from 1 to 5, and the first enabled slot whose name equals
            // strSrcName wins, so a name used in two slots maps to the lower slot. Disabled slots
            // never match. With slot 2 named "Size" and enabled, strSrcName "Size" returns txt2. A
            // null strSrcName throws.
            if (blnIsVisible1 && strSrcName.Equals(strDstName1))
            {
                return txt1;
            }
            if (blnIsVisible2 && strSrcName.Equals(strDstName2))
            {
                return txt2;
            }
            if (blnIsVisible3 && strSrcName.Equals(strDstName3))
            {
                return txt3;
            }
            if (blnIsVisible4 && strSrcName.Equals(strDstName4))
            {
                return txt4;
            }
            if (blnIsVisible5 && strSrcName.Equals(strDstName5))
            {
                return txt5;
            }
            return null;
        }
        /// <summary>
        /// Uses the same id-to-settings mapping as FoundMatchTextBoxCustomFiled, adds msgId 1 for
        /// the Qtn settings, and returns the values as one object. Unknown ids return null.
        /// </summary>
        private static CustomFiledNameAndVisible GetCustomFiledNameAndVisible(int msgId)
        {
            string strDstName1;
            string strDstName2;
            string strDstName3;
            string strDstName4;
            string strDstName5;
            bool blnIsVisible1 = false;
            bool blnIsVisible2 = false;
            bool blnIsVisible3 = false;
            bool blnIsVisible4 = false;
            bool blnIsVisible5 = false;
            switch (msgId)
            {
                case 1:
                    strDstName1 = gVar.SysPara.QtnCustomFiledName1;
                    strDstName2 = gVar.SysPara.QtnCustomFiledName2;
                    strDstName3 = gVar.SysPara.QtnCustomFiledName3;
                    strDstName4 = gVar.SysPara.QtnCustomFiledName4;
                    strDstName5 = gVar.SysPara.QtnCustomFiledName5;
                    blnIsVisible1 = gVar.SysPara.EnabledQtnCustomFiled1;
                    blnIsVisible2 = gVar.SysPara.EnabledQtnCustomFiled2;
                    blnIsVisible3 = gVar.SysPara.EnabledQtnCustomFiled3;
                    blnIsVisible4 = gVar.SysPara.EnabledQtnCustomFiled4;
                    blnIsVisible5 = gVar.SysPara.EnabledQtnCustomFiled5;

                    break;
                case 3:
                    strDstName1 = gVar.SysPara.SoCustomFiledName1;
                    strDstName2 = gVar.SysPara.SoCustomFiledName2;
                    strDstName3 = gVar.SysPara.SoCustomFiledName3;
                    strDstName4 = gVar.SysPara.SoCustomFiledName4;
                    strDstName5 = gVar.SysPara.SoCustomFiledName5;
                    blnIsVisible1 = gVar.SysPara.EnabledSoCustomFiled1;
                    blnIsVisible2 = gVar.SysPara.EnabledSoCustomFiled2;
                    blnIsVisible3 = gVar.SysPara.EnabledSoCustomFiled3;
                    blnIsVisible4 = gVar.SysPara.EnabledSoCustomFiled4;
                    blnIsVisible5 = gVar.SysPara.EnabledSoCustomFiled5;

                    break;
                case 10:
                case 11:
                case 20:
                    strDstName1 = gVar.SysPara.SbCustomFiledName1;
                    strDstName2 = gVar.SysPara.SbCustomFiledName2;
                    strDstName3 = gVar.SysPara.SbCustomFiledName3;
                    strDstName4 = gVar.SysPara.SbCustomFiledName4;
                    strDstName5 = gVar.SysPara.SbCustomFiledName5;
                    blnIsVisible1 = gVar.SysPara.EnabledSbCustomFiled1;
                    blnIsVisible2 = gVar.SysPara.EnabledSbCustomFiled2;
                    blnIsVisible3 = gVar.SysPara.EnabledSbCustomFiled3;
                    blnIsVisible4 = gVar.SysPara.EnabledSbCustomFiled4;
                    blnIsVisible5 = gVar.SysPara.EnabledSbCustomFiled5;
                    break;
                case 101:
                    strDstName1 = gVar.SysPara.PoCustomFiledName1;
                    strDstName2 = gVar.SysPara.PoCustomFiledName2;
                    strDstName3 = gVar.SysPara.PoCustomFiledName3;
                    strDstName4 = gVar.SysPara.PoCustomFiledName4;
                    strDstName5 = gVar.SysPara.PoCustomFiledName5;
                    blnIsVisible1 = gVar.SysPara.EnabledPoCustomFiled1;
                    blnIsVisible2 = gVar.SysPara.EnabledPoCustomFiled2;
                    blnIsVisible3 = gVar.SysPara.EnabledPoCustomFiled3;
                    blnIsVisible4 = gVar.SysPara.EnabledPoCustomFiled4;
                    blnIsVisible5 = gVar.SysPara.EnabledPoCustomFiled5;
                    break;
                case 105:
                    strDstName1 = gVar.SysPara.RiCustomFiledName1;
                    strDstName2 = gVar.SysPara.RiCustomFiledName2;
                    strDstName3 = gVar.SysPara.RiCustomFiledName3;
                    strDstName4 = gVar.SysPara.RiCustomFiledName4;
                    strDstName5 = gVar.SysPara.RiCustomFiledName5;
                    blnIsVisible1 = gVar.SysPara.EnabledRiCustomFiled1;
                    blnIsVisible2 = gVar.SysPara.EnabledRiCustomFiled2;
                    blnIsVisible3 = gVar.SysPara.EnabledRiCustomFiled3;
                    blnIsVisible4 = gVar.SysPara.EnabledRiCustomFiled4;
                    blnIsVisible5 = gVar.SysPara.EnabledRiCustomFiled5;
                    break;
                default:
                    return null;

            }
            // The values are read from gVar.SysPara at call time, so later changes to the settings
            // do not affect an object already returned.
            return new CustomFiledNameAndVisible
            {
                name1 = strDstName1,
                name2 = strDstName2,
                name3 = strDstName3,
                name4 = strDstName4,
                name5 = strDstName5,
                is_visible1 = blnIsVisible1,
                is_visible2 = blnIsVisible2,
                is_visible3 = blnIsVisible3,
                is_visible4 = blnIsVisible4,
                is_visible5 = blnIsVisible5
            };
        }
    }
}
