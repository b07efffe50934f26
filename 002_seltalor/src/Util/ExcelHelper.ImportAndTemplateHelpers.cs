using seltalor.Sale;
using MaterialDesignThemes.Wpf;
using MySqlConnector;
using NPOI.HSSF.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using NPOI.SS.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.Runtime.InteropServices;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using Range = Microsoft.Office.Interop.Excel.Range;
using XlSearchDirection = Microsoft.Office.Interop.Excel.XlSearchDirection;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        #region Import specific price part

        /// <summary>
        /// Case-insensitive lookup. Returns the first matching id, or null when the name is empty,
        /// nothing matches, or an error was shown.
        /// </summary>
        private static string GetCustomerID(DataTable dtbl, string strCustomerName)
        {
            string tempCheckResult = null;
            try
            {
                if (!string.IsNullOrEmpty(strCustomerName))
                {
                    for (int i = 0; i < dtbl.Rows.Count; i++)
                    {
                        if (dtbl.Rows[i]["customer_name"].ToString().ToLower().Equals(strCustomerName.ToLower()))
                        {
                            tempCheckResult = dtbl.Rows[i]["customer_id"].ToString();
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return tempCheckResult;
        }

        /// <summary>
        /// Case-insensitive lookup. Returns the first matching id, or null when the name is empty,
        /// nothing matches, or an error was shown.
        /// </summary>
        private static string GetUnitID(DataTable dtbl, string strUnitName)
        {
            string tempCheckResult = null;
            try
            {
                if (!string.IsNullOrEmpty(strUnitName))
                {
                    for (int i = 0; i < dtbl.Rows.Count; i++)
                    {
                        if (dtbl.Rows[i]["unit_name"].ToString().ToLower().Equals(strUnitName.ToLower()))
                        {
                            tempCheckResult = dtbl.Rows[i]["unit_id"].ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return tempCheckResult;
        }

        /// <summary>
        /// Returns (null, true) when the code is empty, no goods matches, or the query fails.
        /// </summary>
        private static async Task<(string, bool)> GetGoodsIDAndIsSmallUnit(MySqlTransaction tran, string strGoodsCode, int intUnitID)
        {
            string tempCheckResult = null;
            bool blnIsSmallUnit = true;
            try
            {
                if (!string.IsNullOrEmpty(strGoodsCode))
                {
                    string strSQL = "select goods_id,enabled_double_units,big_unit_id from goods where goods_code=@goods_code and owner_id=" + gVar.gstrOwnerID;
                    using (MySqlCommand cmd = new MySqlCommand(strSQL, tran.Connection, tran))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@goods_code", strGoodsCode);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                tempCheckResult = dr["goods_id"].ToString();
                                blnIsSmallUnit = true;
                                // A price is for the big unit only when double units are on both
                                // system-wide and for this goods and the given unit is the goods'
                                // big unit. Every other case, including a goods that is not found,
                                // counts as the small unit.
                                if (gVar.SysPara.EnabledDoubleUnits && int.Parse(dr["enabled_double_units"].ToString()) == 1 && int.Parse(dr["big_unit_id"].ToString()) == intUnitID)
                                {
                                    blnIsSmallUnit = false;
                                }
                            }
                        }
                    }//using (MySqlCommand cmd = new MySqlCommand(strSQL, tran.Connection, tran))

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return (tempCheckResult, blnIsSmallUnit);
        }

#if OUT_OF_BUILD // body written for another schema (ExcelReader, tables customer/goods_unit/cs_specific_price); the import is ImportCustomerSpecificPriceFromExcelAsync in ExcelHelper.CustomerSpecificPriceImport.cs
        /// <summary>
        /// Imports sheet 0 in a single transaction. Returns false on a template error, a bad row or
        /// an exception, and true on success or when there was nothing to apply.
        /// </summary>
        public async static Task<bool> ImportCustomerSpecificPrice(string strExcelFilePath)//must set the Excel template that define the valid columns
        {
            bool blnResult = false;
            try
            {
                // Only the first MaxAutoComplateItems customers and units, in code order, are
                // loaded. A customer or unit past that limit is not found and the import stops at
                // that row.
                DataTable dtblCustomer = await MySqlUtil.FillDataTableBySQLAndTranAsync("select customer_name,customer_id from customer where owner_id=" + gVar.gstrOwnerID + " and NOT is_cancel ORDER BY customer_code_num,customer_code LIMIT " + gVar.SysPara.MaxAutoComplateItems.ToString());
                DataTable dtblUnit = await MySqlUtil.FillDataTableBySQLAndTranAsync("select unit_name,unit_id from goods_unit where owner_id=" + gVar.gstrOwnerID + " and NOT is_cancel ORDER BY unit_code_num,unit_code LIMIT " + gVar.SysPara.MaxAutoComplateItems.ToString());
                string strDefaultPriceLevel;
                // The level falls back to "1" when price levels are off or when level row 1 gives
                // an empty value.
                if (gVar.SysPara.EnabledPriceLevel == false)
                {
                    strDefaultPriceLevel = "1";
                }
                else
                {
                    strDefaultPriceLevel = await MySqlUtil.ExecuteScalarAsync("select price_level from sale_price_level where row_id=1");
                    if (strDefaultPriceLevel == null || strDefaultPriceLevel.Length == 0)
                    {
                        strDefaultPriceLevel = "1";
                    }
                }
                #region get Template valid columns
                List<string> templateColumnNames = new List<string>();
                templateColumnNames.Add("customer_code");
                templateColumnNames.Add("goods_code");
                templateColumnNames.Add("unit_name");
                templateColumnNames.Add("std_price");
                templateColumnNames.Add("ref_date");
                templateColumnNames.Add("start_date");
                templateColumnNames.Add("end_date");
                templateColumnNames.Add("price_level");
                templateColumnNames.Add("remark");
                templateColumnNames.Add("udf1");
                templateColumnNames.Add("udf2");
                templateColumnNames.Add("udf3");
                templateColumnNames.Add("udf4");
                templateColumnNames.Add("udf5");
                #endregion

                using (var fs = new FileStream(strExcelFilePath, FileMode.Open, FileAccess.Read))
                {
                    // The id is fetched once before the loop and raised only after a successful
                    // insert, so inserted rows take consecutive ids and updates take none. If it
                    // returns 500 and three rows are inserted, they get 500, 501 and 502.
                    int intPriceListIDNow = await MySqlUtil.GetNewUidAsync("cs_specific_price", "price_id");

                    using (var excelReader = new ExcelReader(fs))
                    {
                        if (excelReader.Sheets == null || excelReader.Sheets.Count <= 0)
                        {
                            MessageBox.Show("There is no data to import!");
                            // A file with no sheets is reported but counts as success.
                            return true;
                        }
                        int rowsCount = excelReader.Sheets[0].Rows.Count;
                        #region check template format
                        // The header row is the first row whose first cell, trimmed and in lower
                        // case, is "customer_code". Rows above it are ignored.
                        int intRowWithColumnTitle = -1;
                        //get titile row
                        for (int i = 0; i < rowsCount; i++)
                        {
                            Row row = excelReader.Sheets[0].Rows[i];
                            //check first cell
                            if (row.Cells.Length > 0 && row.Cells[0].Value != null && !string.IsNullOrWhiteSpace(row.Cells[0].Value.ToString()))
                            {
                                string strValue = row.Cells[0].Value.ToString().ToLower().Trim();
                                if (strValue.Equals("customer_code"))
                                {
                                    intRowWithColumnTitle = i;
                                    break;
                                }//if (strValue.Equals("customer_code"))
                            }//if (row.Cells.Length > 0 && !string.IsNullOrWhiteSpace(row.Cells[0].Value.ToString()))
                        }//for (int i = 0; i < rowsCount; i++)
                        if (intRowWithColumnTitle < 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30703"));//this excel template is not correct!
                            return false;
                        }
                        //get title
                        int intNumCells = excelReader.Sheets[0].Rows[intRowWithColumnTitle].Cells.Length;
                        string strErrMsg = string.Empty;
                        // Blank header cells are allowed. Any other header must be one of
                        // templateColumnNames, and the first unknown one stops the import.
                        for (int i = 0; i < intNumCells; i++)
                        {
                            Cell cell = excelReader.Sheets[0].Rows[intRowWithColumnTitle].Cells[i];
                            if (cell.Value != null && !string.IsNullOrWhiteSpace(cell.Value.ToString()))
                            {
                                string strValue = cell.Value.ToString().ToLower().Trim();
                                if (!templateColumnNames.Contains(strValue))
                                {
                                    strErrMsg = string.Format(gFun.ReadTextFromLanguage("30704"), strValue);
                                    break;
                                }
                            }//if (cell.Value != null && !string.IsNullOrWhiteSpace(cell.Value.ToString()))
                        }//for (int i = 0; i < intNumCells; i++)
                        if (strErrMsg.Length > 0)
                        {
                            MessageBox.Show(strErrMsg);
                            return false;
                        }
                        #endregion
                        // At least one row must follow the header row.
                        if (rowsCount <= (intRowWithColumnTitle + 1))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30703"));//this excel template is not correct!
                            return false;
                        }
                        // From here on rowsCount counts data rows only. Data row i sits at sheet
                        // row intRowWithColumnTitle + i, and i is the number shown in row error
                        // messages. With the header at index 2 and 10 rows, i runs 1..7 over rows
                        // 3..9.
                        rowsCount = rowsCount - (intRowWithColumnTitle + 1);
                        int insertRowCount = 0;
                        using (MySqlConnection conn = new MySqlConnection(gdbHelper.ConnectionString))
                        {
                            await conn.OpenAsync();

                            using (MySqlTransaction tran = conn.BeginTransaction())
                            {
                                for (int i = 1; i <= rowsCount; i++)
                                {

                                    // A row with a blank customer_code is skipped entirely: no
                                    // price is written and the goods is not flagged.
                                    string strCustomerCode = excelReader.GetValue(intRowWithColumnTitle + i, "customer_code", "excel", null)?.ToString().Trim();
                                    if (!string.IsNullOrEmpty(strCustomerCode))
                                    {
                                        // The code is turned into a name and the name into an id.
                                        // The name match ignores case, so two customers whose
                                        // names differ only in case both resolve to the first one.
                                        string strCustomerName = StringHelper.GetCustomerNameByCustomerCode(strCustomerCode, dtblCustomer);
                                        if (string.IsNullOrEmpty(strCustomerName))
                                        {
                                            MessageBox.Show(string.Format(gFun.ReadTextFromLanguage("30763"), i.ToString()));
                                            tran.Rollback();
                                            return false;
                                        }
                                        string strCustomerID = GetCustomerID(dtblCustomer, strCustomerName);
                                        if (string.IsNullOrEmpty(strCustomerID))
                                        {
                                            MessageBox.Show(string.Format(gFun.ReadTextFromLanguage("30762"), i.ToString()));
                                            tran.Rollback();
                                            return false;
                                        }

                                        string excelValue(ExcelReader reader, int row, string colKey)
                                            => reader.GetValue(row, colKey, "excel", null)?.ToString()?.Trim();

                                        string strGoodsCode = excelValue(excelReader, intRowWithColumnTitle + i, "goods_code");
                                        string strUnitName = excelValue(excelReader, intRowWithColumnTitle + i, "unit_name");
                                        string strDayRef = excelValue(excelReader, intRowWithColumnTitle + i, "ref_date");
                                        string strDateStart = excelValue(excelReader, intRowWithColumnTitle + i, "start_date");
                                        string strDateEnd = excelValue(excelReader, intRowWithColumnTitle + i, "end_date");
                                        // The ?? only replaces null. A cell whose value trims to
                                        // an empty string is passed on as "" rather than the
                                        // default level.
                                        string strPriceLevel = excelValue(excelReader, intRowWithColumnTitle + i, "price_level") ?? strDefaultPriceLevel;
                                        #region UDF's Reader Building
                                         string strUDF1 = excelValue(excelReader, intRowWithColumnTitle + i, "udf1") ;
                                        string strUDF2 = excelValue(excelReader, intRowWithColumnTitle + i, "udf2") ;
                                        string strUDF3 = excelValue(excelReader, intRowWithColumnTitle + i, "udf3");
                                        string strUDF4 = excelValue(excelReader, intRowWithColumnTitle + i, "udf4") ;
                                        string strUDF5 = excelValue(excelReader, intRowWithColumnTitle + i, "udf5");
                                        #endregion

                                        var stdPriceRaw = excelReader.GetValue(intRowWithColumnTitle + i, "std_price", "excel", null)?.ToString()?.Trim();
                                        // The price is parsed with the invariant culture and
                                        // NumberStyles.Number, so a comma is taken as a thousands
                                        // separator. With 2 decimal places, "1,234.5" becomes
                                        // "1234.50" and "12,5" becomes "125.00". A negative, blank
                                        // or unparsable price is stored as "0".
                                        string strStdPrice = decimal.TryParse(
                                            stdPriceRaw,
                                            NumberStyles.Number,
                                            CultureInfo.InvariantCulture,
                                            out decimal parsed)
                                            ? parsed < 0 ? "0" : parsed.ToString("F" + gVar.SysPara.SmallNumDecimalPlace, CultureInfo.InvariantCulture)
                                            : "0";
                                        (string strGoodsID, bool blnIsSmallUnit) = await GetGoodsIDAndIsSmallUnit(tran, strGoodsCode, int.TryParse(GetUnitID(dtblUnit, strUnitName), out int intUnitID) ? intUnitID : -1);
                                        #region Check GoodsID
                                        if (string.IsNullOrEmpty(strGoodsID))
                                        {
                                            MessageBox.Show(string.Format(gFun.ReadTextFromLanguage("30764"), i.ToString()));
                                            tran.Rollback();
                                            return false;
                                        }
                                        #endregion
                                        string strRemark = excelReader.GetValue(intRowWithColumnTitle + i, "remark", "excel", "")?.ToString()?.Trim();

                                        string strIsSmallUnit;
                                        if (blnIsSmallUnit)
                                        {
                                            strIsSmallUnit = "1";
                                        }
                                        else
                                        {
                                            strIsSmallUnit = "0";
                                        }
                                        // A row counts as existing when owner, customer, goods,
                                        // price level, small-unit flag, start date and end date
                                        // all match. The check runs inside the transaction, so a
                                        // duplicate line later in the same sheet finds the earlier
                                        // line's insert and overwrites it with an update.
                                        if (await MySqlUtil.ExistsAsync("select row_id from cs_specific_price where owner_id=" + gVar.gstrOwnerID
                                            + " and customer_id=" + strCustomerID + " and goods_id=" + strGoodsID + " and price_level=@price_level and is_small_unit=" + strIsSmallUnit
                                            + " and start_date=@start_date and end_date=@end_date", tran, null,
                                            new MySqlParameter("@price_level", strPriceLevel),
                                            new MySqlParameter("@start_date", gFun.FormatSQLDateStr(strDateStart)),
                                            new MySqlParameter("@end_date", gFun.FormatSQLDateStr(strDateEnd))))
                                        {
                                            #region update
                                            string strSQLUpdate = @"update cs_specific_price set std_price=@std_price,ref_date=@ref_date,remark=@remark,udf1=@udf1,udf2=@udf2,udf3=@udf3,udf4=@udf4,udf5=@udf5
                                                                        where customer_id=@customer_id and goods_id=@goods_id and price_level=@price_level and start_date=@start_date 
                                                                        and end_date=@end_date and is_small_unit=@is_small_unit and owner_id=@owner_id";

                                            using (MySqlCommand cmd = new MySqlCommand(strSQLUpdate, tran.Connection, tran))
                                            {
                                                cmd.CommandTimeout = 100;
                                                cmd.Parameters.AddWithValue("@std_price", strStdPrice);
                                                cmd.Parameters.AddWithValue("@ref_date", gFun.FormatSQLDateStr(strDayRef));
                                                cmd.Parameters.AddWithValue("@remark", strRemark);

                                                cmd.Parameters.AddWithValue("@udf1", strUDF1);
                                                cmd.Parameters.AddWithValue("@udf2", strUDF2);
                                                cmd.Parameters.AddWithValue("@udf3", strUDF3);
                                                cmd.Parameters.AddWithValue("@udf4", strUDF4);
                                                cmd.Parameters.AddWithValue("@udf5", strUDF5);

                                                cmd.Parameters.AddWithValue("@customer_id", strCustomerID);
                                                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                                                cmd.Parameters.AddWithValue("@start_date", gFun.FormatSQLDateStr(strDateStart));
                                                cmd.Parameters.AddWithValue("@end_date", gFun.FormatSQLDateStr(strDateEnd));
                                                cmd.Parameters.AddWithValue("@price_level", strPriceLevel);
                                                cmd.Parameters.AddWithValue("@is_small_unit", strIsSmallUnit);
                                                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                                                int intResult = await cmd.ExecuteNonQueryAsync();
                                                if (intResult < 0)
                                                {
                                                    MessageBox.Show(string.Format(gFun.ReadTextFromLanguage("33993"), i.ToString()));
                                                    tran.Rollback();
                                                    return false;
                                                }
                                                else if (intResult > 0)
                                                {
                                                    // Updates are counted together with inserts. The
                                                    // count only decides between commit and rollback at
                                                    // the end.
                                                    insertRowCount++;
                                                }
                                            }//using (MySqlCommand cmd = new MySqlCommand(strSQLUpdate, tran.Connection, tran))
                                            #endregion
                                        }//if (await MySqlUtil.ExistsAsync("select row_id from cs_specific_price where owner_id=" + gVar.gstrOwnerID
                                        else
                                        {
                                            #region insert when specific price not exists
                                            // Imported prices are always per customer; the
                                            // customer group id is fixed at 0.
                                            string strSQLInsert = @"INSERT INTO cs_specific_price(price_id,owner_id,customer_id,customer_custom_group_id,goods_id,std_price,start_date,end_date,price_level,ref_date,remark,is_small_unit,udf1,udf2,udf3,udf4,udf5)
                                                                        VALUES(@price_id,@owner_id,@customer_id,0,@goods_id,@std_price,@start_date,@end_date,@price_level,@ref_date,@remark,@is_small_unit,@udf1,@udf2,@udf3,@udf4,@udf5)";
                                            using (MySqlCommand cmd = new MySqlCommand(strSQLInsert, tran.Connection, tran))
                                            {
                                                cmd.CommandTimeout = 100;
                                                cmd.Parameters.AddWithValue("@price_id", intPriceListIDNow);
                                                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                                                cmd.Parameters.AddWithValue("@customer_id", strCustomerID);
                                                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                                                cmd.Parameters.AddWithValue("@std_price", strStdPrice);
                                                cmd.Parameters.AddWithValue("@start_date", gFun.FormatSQLDateStr(strDateStart));
                                                cmd.Parameters.AddWithValue("@end_date", gFun.FormatSQLDateStr(strDateEnd));
                                                cmd.Parameters.AddWithValue("@price_level", strPriceLevel);
                                                cmd.Parameters.AddWithValue("@ref_date", gFun.FormatSQLDateStr(strDayRef));
                                                cmd.Parameters.AddWithValue("@remark", strRemark);
                                                cmd.Parameters.AddWithValue("@is_small_unit", strIsSmallUnit);

                                                cmd.Parameters.AddWithValue("@udf1", strUDF1);
                                                cmd.Parameters.AddWithValue("@udf2", strUDF2);
                                                cmd.Parameters.AddWithValue("@udf3", strUDF3);
                                                cmd.Parameters.AddWithValue("@udf4", strUDF4);
                                                cmd.Parameters.AddWithValue("@udf5", strUDF5);


                                                int intResult = await cmd.ExecuteNonQueryAsync();
                                                if (intResult < 0)
                                                {
                                                    MessageBox.Show(string.Format(gFun.ReadTextFromLanguage("33991"), i.ToString()));
                                                    tran.Rollback();
                                                    return false;
                                                }
                                                else if (intResult > 0)
                                                {
                                                    intPriceListIDNow += 1;
                                                    insertRowCount++;
                                                }
                                            }//using (MySqlCommand cmd = new MySqlCommand(strSQLInsert, tran.Connection, tran))
                                            #endregion
                                        }
                                        #region mark the  goods_id is_specific
                                        // The goods is flagged for every imported row, whether the
                                        // price row was updated or inserted.
                                        var strSQLU = "update goods set is_specific=1 where goods_id=@goods_id  and owner_id=@owner_id";
                                        using (MySqlCommand cmdU = new MySqlCommand(strSQLU, tran.Connection, tran))
                                        {
                                            cmdU.CommandTimeout = 100;
                                            cmdU.Parameters.AddWithValue("@goods_id", strGoodsID);
                                            cmdU.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                                            int intResultU = await cmdU.ExecuteNonQueryAsync();
                                            if (intResultU < 0)
                                            {
                                                MessageBox.Show(string.Format(gFun.ReadTextFromLanguage("TBA"), i.ToString()));
                                                tran.Rollback();
                                                return false;
                                            }
                                        }
                                        #endregion
                                    }//if (!string.IsNullOrEmpty(strCustomerCode))
                                }//for (int i = 1; i <= rowsCount; i++)

                                // If no row was affected, everything is rolled back, including the
                                // is_specific flags set above, and the method still returns true.
                                if (insertRowCount <= 0)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30078")); tran.Rollback(); return true;
                                }
                                else
                                {
                                    //handle reset price network
                                    string strResult = gFun.ResetCustomerSpecificPrice();
                                    // A non-null result is error text. The whole import is rolled
                                    // back and the method still returns true.
                                    if (strResult != null)
                                    {
                                        MessageBox.Show(gFun.ReadTextFromLanguage("34113") + ":" + "\n" + strResult); tran.Rollback(); return true;
                                    }

                                }

                                // This is the only commit. Every earlier return rolls the
                                // transaction back, so an import is applied either completely or
                                // not at all.
                                tran.Commit();
                                blnResult = true;
                            }//using (MySqlTransaction tran = conn.BeginTransaction())
                        }//using (MySqlConnection conn = new MySqlConnection(gdbHelper.ConnectionString))
                    }//using (var excelReader = new ExcelReader(fs))
                }//using (var fs = new FileStream(strExcelFilePath, FileMode.Open, FileAccess.Read))
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }
#endif

        #endregion

        #region save customer supplier contact part

        /// <summary>
        /// The five strings are ';'-lists read in parallel by position. A missing part counts as
        /// empty.
        /// </summary>
        private async static Task<int> SaveCSContact(MySqlTransaction tran, string strCustomerSupplierID, string strContact, string strTel, string strFax, string strEmail, string strRemark)
        {
            int intResult = -1;
            try
            {
                int i = 0;
                while (true)
                {
                    string strCurContact = gFun.SeparateStr(strContact, i, ';');
                    if (strCurContact == null)
                    {
                        strCurContact = "";
                    }
                    string strCurTel = gFun.SeparateStr(strTel, i, ';');
                    if (strCurTel == null)
                    {
                        strCurTel = "";
                    }
                    string strCurFax = gFun.SeparateStr(strFax, i, ';');
                    if (strCurFax == null)
                    {
                        strCurFax = "";
                    }

                    string strCurEmail = gFun.SeparateStr(strEmail, i, ';');
                    if (strCurEmail == null)
                    {
                        strCurEmail = "";
                    }

                    string strCurRemark = gFun.SeparateStr(strRemark, i, ';');
                    if (strCurRemark == null)
                    {
                        strCurRemark = "";
                    }

                    // The first position where all five parts are empty ends the loop, so later
                    // parts are never saved. All-empty input inserts nothing and still returns 1.
                    if ((string.IsNullOrEmpty(strCurContact) && string.IsNullOrEmpty(strCurTel) &&
                        string.IsNullOrEmpty(strCurFax) && string.IsNullOrEmpty(strCurEmail) && string.IsNullOrEmpty(strCurRemark)))
                    {
                        break;
                    }
                    int intIsDefault;
                    // Only the first entry is marked default. If that entry already exists it is
                    // skipped, and no later entry takes its place as default.
                    if (i == 0)
                    {
                        intIsDefault = 1;
                    }
                    else
                    {
                        intIsDefault = 0;
                    }

                    // An entry already stored with identical values is skipped, so calling this
                    // again with the same input adds no duplicates.
                    if (!await MySqlUtil.ExistsAsync("select row_id from customer_supplier_contact where owner_id=" + gVar.gstrOwnerID + " and customer_supplier_id=" + strCustomerSupplierID
                        + " and contact=@contact and tel=@tel and fax=@fax and email=@email and remark=@remark", tran, null,
                        new MySqlParameter("@contact", strCurContact), new MySqlParameter("@tel", strCurTel), new MySqlParameter("@fax", strCurFax),
                        new MySqlParameter("@email", strCurEmail), new MySqlParameter("@remark", strCurRemark)))
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync("insert into customer_supplier_contact(customer_supplier_id,owner_id,contact,tel,fax,email,remark,is_default) "
                            + "value(" + strCustomerSupplierID + "," + gVar.gstrOwnerID + ",@contact,@tel,@fax,@email,@remark," + intIsDefault.ToString() + ")", tran, null,
                            new MySqlParameter("@contact", strCurContact), new MySqlParameter("@tel", strCurTel), new MySqlParameter("@fax", strCurFax),
                            new MySqlParameter("@email", strCurEmail), new MySqlParameter("@remark", strCurRemark));
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }//if (!await MySqlUtil.ExistsAsync("select row_id from customer_supplier_contact where
                    i++;
                }//while (true)

                // Returns 1 when every needed insert succeeded, and -1 when an insert failed or an
                // exception was shown.
                intResult = 1;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }

        #endregion

        #region save customer address part

        /// <summary>
        /// Addresses and route names are ';'-lists matched by position. The first entry is the
        /// default. Returns 1 on success and -1 on failure.
        /// </summary>
        private async static Task<int> SaveCustomerAddr(MySqlTransaction tran, string strCustomerID, string strAddr, string strRoute)
        {
            int intResult = -1;
            try
            {
                int i = 0;
                int intRounteID = -1;
                while (true)
                {
                    string strCurAddr = gFun.SeparateStr(strAddr, i, ';');
                    if (strCurAddr == null)
                    {
                        strCurAddr = "";
                    }
                    // The route id is reset for each entry. -1 means no route, used when picking
                    // is off, the route string is empty, or this position has no route name.
                    intRounteID = -1;
                    if (gVar.SysPara.EnabledPicking && !string.IsNullOrEmpty(strRoute))
                    {
                        string strCurRouteName = gFun.SeparateStr(strRoute, i, ';');
                        if (!string.IsNullOrEmpty(strCurRouteName))
                        {
                            intRounteID = Int32.Parse(await sysFun.GetRouteIDFromText(strCurRouteName));
                        }
                    }

                    // The loop ends only when both address and route are missing, so an entry with
                    // a route but no address is still saved, with an empty address.
                    if ((string.IsNullOrEmpty(strCurAddr) && intRounteID <= 0))
                    {
                        break;
                    }
                    int intIsDefault;
                    if (i == 0)
                    {
                        intIsDefault = 1;
                    }
                    else
                    {
                        intIsDefault = 0;
                    }

                    // Duplicates are judged by address alone. An address already stored for this
                    // customer is skipped even if its route differs.
                    if (!await MySqlUtil.ExistsAsync("select owner_id from customer_supplier_addr where owner_id=" + gVar.gstrOwnerID + " and customer_supplier_id=" + strCustomerID
                        + " and address=@address", tran, null, new MySqlParameter("@address", strCurAddr)))
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync("insert into customer_supplier_addr(customer_supplier_id,owner_id,address,is_default,route_id) value("
                            + strCustomerID + "," + gVar.gstrOwnerID + ",@address," + intIsDefault.ToString() + "," + intRounteID.ToString() + ")", tran, null,
                            new MySqlParameter("@address", strCurAddr));
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }//if (!await MySqlUtil.ExistsAsync("select owner_id from customer_supplier_addr where
                    i++;
                }//while (true)
                intResult = 1;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }

        #endregion


        #region save customer supplier address part

        /// <summary>
        /// Inserts exactly one row without a duplicate check. Returns the affected row count, or -1
        /// after a shown exception.
        /// </summary>
        private async static Task<int> SaveCustomerSupplierAddr(MySqlTransaction tran, string strCustomerSupplierID, string strContact, string strTel, string strFax,
            string strEmail, string strAddr, string strRemark)
        {
            int intResult = -1;
            try
            {
                string strSQL = @"INSERT INTO customer_supplier_addr
                        (customer_supplier_id, owner_id, contact, tel, fax, email, address, remark)
                       VALUES
                        (@customer_supplier_id, @owner_id, @contact, @tel, @fax, @email, @address, @remark)";
                using (MySqlCommand cmd = new MySqlCommand(strSQL, tran.Connection, tran))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@customer_supplier_id", strCustomerSupplierID);
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    cmd.Parameters.AddWithValue("@contact", strContact);
                    cmd.Parameters.AddWithValue("@tel", strTel);
                    cmd.Parameters.AddWithValue("@fax", strFax);
                    cmd.Parameters.AddWithValue("@email", strEmail);
                    cmd.Parameters.AddWithValue("@address", strAddr);
                    cmd.Parameters.AddWithValue("@remark", strRemark);
                    intResult = await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }

        #endregion

        /// <summary>
        /// Returns the path of the working copy, or null when the sample is missing or an exception
        /// was shown.
        /// </summary>
        private static string GetNewTempalteFilePath(int msgId, string strPrintTemplateFileName)
        {
            string strFilePath;
            string strFullFilePath = null;
            string strSampleFilePath;
            string strResultFilePath = null;
            try
            {
                #region generate template files
                strFilePath = sysFun.GetTempDir();  //def c:\temp\;
                if (!Directory.Exists(strFilePath))
                {
                    Directory.CreateDirectory(strFilePath);
                }

                // The name must contain a dot; without one Substring throws and the method returns
                // null. "pick.xls" becomes "pick_<time>.xls" in the temp folder.
                string tempFileName = strPrintTemplateFileName.Substring(0, strPrintTemplateFileName.LastIndexOf(".")) + "_" + gFun.GetCurTimeStr(true, true);
                string tempFileExtension = gFun.SeparateStr(strPrintTemplateFileName, 1, '.');

                string strNewFileName = tempFileName + "." + tempFileExtension;
                strFullFilePath = strFilePath + strNewFileName;  //def c:\temp\xxxx_xxxx_xls

                strFilePath = sysFun.GetLocalDir();
                if (!Directory.Exists(strFilePath))
                {
                    Directory.CreateDirectory(strFilePath);
                }
                strFilePath += GetPrintTemplateFolderName(true, msgId) + "\\";  //def POSData\print\
                if (!Directory.Exists(strFilePath))
                {
                    Directory.CreateDirectory(strFilePath);
                }
                strFilePath += strPrintTemplateFileName;
                // The local template is created from the bundled sample only when it is missing.
                // After that it is reused as is, so local edits persist and translation runs only
                // once, at copy time.
                if (!File.Exists(strFilePath))  //local path of customer template
                {
                    strSampleFilePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName(false, msgId) + "\\" + strPrintTemplateFileName;
                    if (!File.Exists(strSampleFilePath))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30104") + "\n" + strPrintTemplateFileName);
                        return null;
                    }

                    File.Copy(strSampleFilePath, strFilePath, true);
                    if (!IsFixedTemplate(msgId) && msgId != 212)//fixed templates and template 212 need no translation.
                    {
                        ExcelTranslateClass.TranslateCustomTempalte(msgId, strFilePath);
                    }
                }

                // Callers always get a timestamped copy, so filling it never alters the local
                // template. The copy overwrites any file of the same name.
                File.Copy(strFilePath, strFullFilePath, true);
                strResultFilePath = strFullFilePath;
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResultFilePath;
        }

        #region Common Part

        /// <summary>
        /// for vertically,this method return start row no of dataGrid
        /// </summary>
        /// <param name="oSheet"></param>
        /// <param name="strFieldNameToFind"></param>
        /// <returns></returns>
        public static int GetStartRowNoOfDataGrid(Worksheet oSheet, string strFieldNameToFind, bool blnShowMsg = true)
        {
            int intResult = -1;
            try
            {
                // Find returns the first match. Arguments left as Type.Missing take the settings
                // Excel last used for Find, so a match may be partial or whole depending on
                // earlier searches.
                Range rng = oSheet.Cells.Find(strFieldNameToFind, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSearchDirection.xlNext, Type.Missing, Type.Missing, Type.Missing);
                if (rng != null)
                {
                    intResult = rng.Row;
                }

                // Returns -1 when the field is not found, with a message unless blnShowMsg is
                // false.
                if (intResult <= 0)
                {
                    if (blnShowMsg)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("10997") + "\n" + strFieldNameToFind);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }

        /// <summary>
        ///  [udf1] to [udf5]  handle column visible
        /// </summary>
        /// <param name="oSheet"></param>
        /// <param name="blnExtraCondition"></param>
        /// <param name="blnIsVisibleExtraCondition"></param>
        private static void UDFColumnVisible(Worksheet oSheet, bool blnExtraCondition = false, bool blnIsVisibleExtraCondition = true)
        {
            try
            {
                bool blnTempVisible;
                if (blnExtraCondition)
                {
                    blnTempVisible = gVar.SysPara.EnabledGoodsUDF1 && blnIsVisibleExtraCondition;
                }
                else
                {
                    blnTempVisible = gVar.SysPara.EnabledGoodsUDF1;
                }
                ColumnVisible(oSheet, FIELD_UDF1, blnTempVisible);

                if (blnExtraCondition)
                {
                    blnTempVisible = gVar.SysPara.EnabledGoodsUDF2 && blnIsVisibleExtraCondition;
                }
                else
                {
                    blnTempVisible = gVar.SysPara.EnabledGoodsUDF2;
                }
                ColumnVisible(oSheet, FIELD_UDF2, blnTempVisible);

                if (blnExtraCondition)
                {
                    blnTempVisible = gVar.SysPara.EnabledGoodsUDF3 && blnIsVisibleExtraCondition;
                }
                else
                {
                    blnTempVisible = gVar.SysPara.EnabledGoodsUDF3;
                }
                ColumnVisible(oSheet, FIELD_UDF3, blnTempVisible);

                if (blnExtraCondition)
                {
                    blnTempVisible = gVar.SysPara.EnabledGoodsUDF4 && blnIsVisibleExtraCondition;
                }
                else
                {
                    blnTempVisible = gVar.SysPara.EnabledGoodsUDF4;
                }
                ColumnVisible(oSheet, FIELD_UDF4, blnTempVisible);

                if (blnExtraCondition)
                {
                    blnTempVisible = gVar.SysPara.EnabledGoodsUDF5 && blnIsVisibleExtraCondition;
                }
                else
                {
                    blnTempVisible = gVar.SysPara.EnabledGoodsUDF5;
                }
                ColumnVisible(oSheet, FIELD_UDF5, blnTempVisible);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// the value of udf( udf refers to any [udf1] to [udf5])
        /// </summary>
        /// <param name="oSheet"></param>
        private static void UpdateUDFTitle(Worksheet oSheet)
        {
            int i;
            string strField1;
            string strTitle;

            bool blnIsEnabled = false;
            try
            {
                // Nothing is changed unless the overall UDF switch and the individual UDF flag are
                // both on.
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    for (i = 1; i <= 5; i++)
                    {
                        switch (i)
                        {
                            case 1:
                                strField1 = FIELD_UDF1;
                                strTitle = gVar.SysPara.GoodsUDFName1;
                                blnIsEnabled = gVar.SysPara.EnabledGoodsUDF1;
                                break;
                            case 2:
                                strField1 = FIELD_UDF2;
                                strTitle = gVar.SysPara.GoodsUDFName2;
                                blnIsEnabled = gVar.SysPara.EnabledGoodsUDF2;
                                break;
                            case 3:
                                strField1 = FIELD_UDF3;
                                strTitle = gVar.SysPara.GoodsUDFName3;
                                blnIsEnabled = gVar.SysPara.EnabledGoodsUDF3;
                                break;
                            case 4:
                                strField1 = FIELD_UDF4;
                                strTitle = gVar.SysPara.GoodsUDFName4;
                                blnIsEnabled = gVar.SysPara.EnabledGoodsUDF4;
                                break;

                            default:
                                strField1 = FIELD_UDF5;
                                strTitle = gVar.SysPara.GoodsUDFName5;
                                blnIsEnabled = gVar.SysPara.EnabledGoodsUDF5;
                                break;
                        }//switch (i)

                        // The title goes in the cell directly above the field marker. A marker in
                        // row 1 would point to row 0; the exception that follows is shown and the
                        // remaining UDF titles are skipped.
                        if (blnIsEnabled)
                        {
                            Range rngField1 = oSheet.Cells.Find(strField1, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSearchDirection.xlNext, Type.Missing, Type.Missing, Type.Missing);
                            if (rngField1 != null)
                            {
                                strField1 = NumberToExcelColLetter(rngField1.Column);  //contains only letter
                                oSheet.Cells[rngField1.Row - 1, rngField1.Column].Value2 = strTitle;
                            }
                        }//if (blnIsEnabled)
                    }//for (i = 1; i <= 5; i++)
                }//if (gVar.SysPara.EnabledGoodsUDF)
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void CheckIfSetAutoRowHeight(int msgId, Worksheet oSheet, int intRow)
        {
            try
            {
                // A missing setting reads as 1, so auto-fit is on for a msgId unless configured
                // otherwise.
                if (gVar.giniLocal.ReadInt("auto_fit_row_height", msgId.ToString(), 1) == 1)
                {
                    SetAutoRowHeight(oSheet, intRow);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SetAutoRowHeight(Worksheet oSheet, int intRow)
        {
            try
            {
                // AutoFit runs first because it recalculates the height. The 3 points of padding
                // are added afterwards so the fit does not replace them.
                oSheet.Rows[intRow].AutoFit();
                var oRowFrom = oSheet.Rows[intRow];
                oRowFrom.RowHeight += 3;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

#if OUT_OF_BUILD // body written for another library (PRPH_NPOI, bllMsg, FileOpr); the picking list is PrintPicking in ExcelHelper.PickingPrint.cs
        public async static Task<bool> PrintPicking(Picking oUC, int intPrintType, DataTable dataTable, string strDateFrom, string strDateTo,
            string strRoute, string strLicensePlateNo,string strTotalChecked, string strTotalQty, string strTotalAmount, string strSaveFilePath = null)
        {
            bool blnResult = false;

            try
            {
                using (var prph = new PRPH_NPOI(
                    msgId: bllMsg.PrintPackingSheet_Qty,      // 模板代号
                    needPickQty: true,      // 检拣列是否需要数量
                    withSpecifications: false    //不打印规格
                ))
                {
                    prph.Begin();
                    #region Prepare Excel file
                    string strFilePath;
                    // Without the template the method returns false before anything is filled; the
                    // using block still disposes prph.
                    if (FileOpr.ifExistsTemplate(bllMsg.PrintPackingSheet_Qty))
                    {
                        strFilePath = from.Packing_Print_Template;
                    }
                    else
                    {
                        return false;
                    }

                    #endregion

                    #region Replace General Info
                    prph.ReplaceProductCode<int>("wh_id", oUC.getValue("warehouse.value"));
                    prph.ReplaceProductCode<DateTime>("print_date", DateTime.Now);

                    // The dates are parsed with the current culture. A string that does not parse
                    // throws, the message is shown, and the method returns false.
                    prph.ReplaceProductCode<DateTime>("date_from", DateTime.Parse(strDateFrom));
                    prph.ReplaceProductCode<DateTime>("date_to", DateTime.Parse(strDateTo));
                    prph.ReplaceProductCode<int>("route_id",oUC.getValue("route.value"));
                    prph.ReplaceProductCode<string>("license_plate_no", strLicensePlateNo);
                    prph.ReplaceProductCode<string>("operator", gVar.gstrCurOperID);

                    #endregion
                    string[] codeColumnNames = new string[] { "wh_id", "route_id", "operator", "goods_code" };
                    prph.SetProductCodeValuesInPriority(codeColumnNames);
                    var startIndex = prph.FindProductIndex();
                    #region Replace sum_row
                    var lastIndex = prph.FindProductIndex(false);

                    var checkAmountColumns = new List<string>();

                    // Every column whose name starts with "qty_check_amount" gets its total from
                    // the record value "sum_<column name>".
                    foreach (DataColumn col in dataTable.Columns)
                    {
                        if (col.ColumnName.StartsWith("qty_check_amount"))
                            checkAmountColumns.Add(col.ColumnName);
                    }
                    var columnIndex = prph.GetMergedColumnRanges();

                    // The totals are written into the merged cell of each such column on every row
                    // from the first to the last product index. A null total leaves the cell
                    // unchanged.
                    for (int row = startIndex; row <= lastIndex; row++)
                    {
                        foreach (var columnName in checkAmountColumns)
                        {
                            var (_, merge) = prph.getMergedPosition(columnIndex.checkAmountColumnsIndex[columnName], row);
                            var val = prph.SafeGetRecordValue<string>("sum_" + columnName);
                            if (val != null) prph.setMergedPositionValue(val, merge);
                        }
                    }
                    #endregion

                    prph.SetRecordValues(dataTable);

                    // Any print type other than PRINT_TYPE_RECORD is also exported to PDF.
                    blnResult = await prph.End(from.Packing_Print_Thead_Color, exportToPdf: intPrintType == from.PRINT_TYPE_RECORD ? false : true);                    
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnResult;
        }
#endif

        private static bool IsCode(string strCode)
        {
            // True when both brackets appear anywhere, in any order, so "]x[" also counts. A null
            // argument throws, since nothing here catches it.
            if (strCode.Contains("[") && strCode.Contains("]"))
            {
                return true;
            }
            return false;
        }

        #endregion
    }

    
}
