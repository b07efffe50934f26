/*
 * Reads customer-specific prices from the first sheet of an Excel workbook through Office interop
 * and writes them into customer_exclusive_price inside one MySQL transaction. Each non-blank row
 * from sheet row 4 down gives a customer number, a goods number, a unit name and a price. These
 * become ids through customer and unit tables loaded before the loop and a goods lookup made per
 * row. Rows with no existing price are appended to batched multi-row INSERTs, one for small-unit
 * and one for big-unit columns, and rows that already exist are appended to a batch of UPDATE
 * statements. Batches are flushed at 500 rows and again after the loop; any stop condition or
 * exception rolls the whole import back, and the finally block releases the Excel COM objects.
 */
using System.Windows;
using MySqlConnector;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using seltalor.Settings;

using System.Runtime.InteropServices;

namespace seltalor.Util
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Returns the value of flag, which is set to true only after every row passed validation
        /// and every final flush succeeded, right before the commit. Validation failures, the
        /// cancel flag, a short batch count or a caught exception leave it false, and the user sees
        /// a message box in those cases except for the cancel flag and a short batch.
        /// </summary>
        public async static Task<bool> ImportCustomerSpecificPriceFromExcelAsync(string strExcelFilePath)
        {
            // The interop references are declared outside the try blocks so the finally block can
            // release whichever of them were created before a failure.
            Microsoft.Office.Interop.Excel.Application xlApp = null;
            Microsoft.Office.Interop.Excel.Workbook xlWorkBook = null;
            Microsoft.Office.Interop.Excel.Worksheet xlWorkSheet = null;
            Microsoft.Office.Interop.Excel.Range xlUsedRange = null;

            // Passed to Workbook.Close in the finally block for every optional argument.
            Object missing = System.Reflection.Missing.Value;

            // cusEPSql holds the pending small-unit INSERT, cusEPBigSql the pending big-unit
            // INSERT, and cusEPUpdateSql pending UPDATEs joined by semicolons; each is empty when
            // nothing is pending, which the code tests with Length.
            string cusEPSql = "";
            string cusEPBigSql = "";
            string cusEPUpdateSql = "";
            string cusEPInsertSql = "";
            string cusEPBigInsertSql = "";

            // flag_stop is set by every stop condition; it skips the final flushes and causes the
            // rollback, while flag is the method's result.
            bool flag = false;
            bool flag_data;
            bool flag_stop = false;

            // count1, count2 and count3 count the rows in cusEPSql, cusEPBigSql and
            // cusEPUpdateSql; a mid-loop flush must report exactly that many affected rows or the
            // import stops.
            int count1 = 0, count2 = 0, count3 = 0;
            string goods_id = null;
            string customer_id = null, customer_type_id = null, uom_id=null;
            string exclusive_price=null;
            // Holds "customer,goods" keys whose INSERT is still buffered. When a later row repeats
            // such a key, both insert buffers are executed first so the existence query can see
            // that row. For example, if sheet rows 5 and 9 both hold new customer 12 and goods 34,
            // row 5 is buffered as an insert; at row 9 the key is found, the inserts run, and row
            // 9 then becomes an UPDATE.
            HashSet<string> pendingKeys = new HashSet<string>();

            // Located by type among the open WPF windows and used only to report progress.
            CustomerSpecificPriceImportWindow importer = null;

            // Set for each row from the second value returned by GetGoodsIDAndIsSmallUnit; true
            // selects the small_unit columns and false the big_unit columns, for both inserts and
            // updates.
            bool IsfirstOrBigUnit = true;

            try
            {
                try
                {
                    // FirstOrDefault compares exact runtime types, so a subclass of the window
                    // would not be found.
                    importer = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.GetType() == typeof(CustomerSpecificPriceImportWindow)) as CustomerSpecificPriceImportWindow;
                    importer.ShowProgressBar(0);

                    xlApp = new Microsoft.Office.Interop.Excel.Application();
                    // Every optional Open argument is passed as Missing so Excel applies its own
                    // defaults.
                    xlWorkBook = xlApp.Workbooks.Open(strExcelFilePath, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                    // Interop sheet indexes start at 1, so this is the first sheet of the
                    // workbook.
                    xlWorkSheet = xlWorkBook.Sheets[1];
                    xlUsedRange = xlWorkSheet.UsedRange;

                    // Only four columns are read, and data starts at sheet row 4, so the first
                    // three rows are never parsed.
                    int maxRow = xlUsedRange.Rows.Count;
                    int maxCol = 4;
                    int firstRow = 4;

                    int i = firstRow;

                    // Used only for the progress bar; for example, maxRow 103 gives 103 - 4 + 1 =
                    // 100 rows.
                    int RowCount = maxRow - firstRow + 1;

                    // Reading the whole block in one COM call is much cheaper than reading cell by
                    // cell. Value on a multi-cell range returns a 1-based two-dimensional array,
                    // so data[i, j] uses the sheet's own row and column numbers.
                    var xlRange = (Microsoft.Office.Interop.Excel.Range)xlWorkSheet.Range[xlWorkSheet.Cells[1, 1], xlWorkSheet.Cells[maxRow, maxCol]];
                    object[,] data = xlRange.Value;

                    // Column lists for the two kinds of INSERT; value tuples are appended after
                    // these prefixes.
                    cusEPInsertSql = "INSERT INTO customer_exclusive_price(owner_id, customer_id, goods_id, small_unit_id, exclusive_price_small_unit, created_by) VALUES ";
                    cusEPBigInsertSql = "INSERT INTO customer_exclusive_price(owner_id, customer_id, goods_id, big_unit_id, exclusive_price_big_unit, created_by) VALUES ";

                    // The bar reaches 20 once the sheet is in memory; the row loop moves it from
                    // 20 to 90, the final flushes to 95 and the commit to 100.
                    importer.ShowProgressBar(20);

                    // The two lookup tables are loaded on this connection before the transaction
                    // starts, and all later queries run on the transaction.
                    using (var mysql_connection = await MySqlUtil.GetOpenConnectionAsync())
                    {
                        // Only customers of the current owner with the special price level are
                        // loaded, so GetCustomerID can match only those customers, and any other
                        // customer number stops the import at that row.
                        DataTable dtCust = await MySqlUtil.GetDataTableAsync("select row_id as customer_id,cs_name as customer_name from customer_supplier " +
                                " where type=" + gVar.CustomerSupplierType.CCUSTOMER + " and price_level_id=" + gVar.enumPriceLevel.PRICE_SPECIAL +
                                " and owner_id=" + gVar.gstrOwnerID, null, mysql_connection);

                        // Unit names of the current owner, searched by GetUnitID to turn column 3
                        // into a unit id.
                        DataTable dtUnitName = await MySqlUtil.GetDataTableAsync("select unit_id,unit_name from unit " +
                            " where owner_id=" + gVar.gstrOwnerID, null, mysql_connection);

                        // Inserts, updates, the goods lookups and the existence checks all share
                        // this transaction, so earlier batches that were already flushed are
                        // undone too when a later row fails.
                        using (var transaction = mysql_connection.BeginTransaction())
                        {
                            try
                            {

                                for (i = firstRow; i <= maxRow; i++)
                                {
                                    // A row whose four cells are all empty or whitespace is
                                    // skipped silently, so blank rows inside the range do not end
                                    // the import.
                                    flag_data = false;
                                    for (int j = 1; j <= maxCol; j++)
                                        if (data[i, j] != null && data[i, j].ToString().Trim().Length > 0)
                                        {
                                            flag_data = true;
                                            break;
                                        }


                                    if (flag_data)
                                    {
                                        // Excel 第二行 編號
                                        if (data[i, 1] == null || data[i, 1].ToString().Trim().Length <= 0)
                                        {
                                            // Each error message adds the sheet row number; break
                                            // leaves the row loop with flag_stop set, so nothing
                                            // from this import is committed.
                                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30110") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                            flag_stop = true;
                                            break;
                                        }

                                        // The customer number from column 1 is matched against
                                        // dtCust; null means no matching customer was loaded.
                                        customer_id = data[i, 1].ToString().Trim();
                                        customer_type_id = GetCustomerID(dtCust, customer_id);
                                        if (customer_type_id == null)
                                        {
                                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30114") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                            flag_stop = true;
                                            break;
                                        }


                                        // Excel 第三行 貨號
                                        if (data[i, 2] == null || data[i, 2].ToString().Trim().Length <= 0)
                                        {
                                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30090") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                            flag_stop = true;
                                            break;
                                        }

                                        // The goods number is resolved only after the unit is
                                        // known, because the goods lookup needs the unit id.
                                        string goodsNo = data[i, 2].ToString().Trim();

                                        // Excel 第四行 單位
                                        if (data[i, 3] == null || data[i, 3].ToString().Length <= 0)
                                        {
                                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30116") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                            flag_stop = true;
                                            break;
                                        }


                                        // The unit name is trimmed before the lookup; a null
                                        // result stops the import with the same message as an
                                        // empty cell.
                                        string strSubj = data[i, 3].ToString().Trim();
                                        uom_id = GetUnitID(dtUnitName, strSubj);

                                        if (uom_id == null)
                                        {
                                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30116") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                            flag_stop = true;
                                            break;
                                        }

                                        // The goods lookup runs inside the transaction and takes
                                        // the unit id as an int, so a unit id that is not an
                                        // integer would make int.Parse throw and reach the
                                        // rollback in the catch block.
                                        goods_id = null;
                                        (goods_id, IsfirstOrBigUnit)=await GetGoodsIDAndIsSmallUnit(transaction,goodsNo, int.Parse(uom_id));

                                        if (goods_id == null)
                                        {
                                            //匯入時，若料號商品不存在，無法匯入
                                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30115") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                            flag_stop = true;
                                            break;
                                        }


                                        // Excel 第五行 專屬價
                                        if (data[i, 4] == null || data[i, 4].ToString().Length <= 0)
                                        {
                                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30118") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                            flag_stop = true;
                                            break;
                                        }

                                        // IsDecimal is the only check on the price, and the
                                        // trimmed text is then put into the SQL as it stands.
                                        exclusive_price = data[i, 4].ToString().Trim();
                                        bool chk_number = gFun.IsDecimal(exclusive_price);
                                        if (!chk_number)
                                        {
                                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30119") + "\n" + gFun.ReadTextFromLanguage("30106") + i.ToString());
                                            flag_stop = true;
                                            break;
                                        }

                                        //取消操作
                                        if (gVar.gblnNeedToCancelImportEP)
                                        {
                                            // The cancel flag is read once per row after
                                            // validation; cancelling rolls back every row of this
                                            // import, including batches that were already
                                            // executed.
                                            flag_stop = true;
                                            break;
                                        }

                                        // One price record exists per owner, customer and goods,
                                        // so the unit is not part of the key.
                                        string pendingKey = customer_type_id + "," + goods_id;
                                        if (pendingKeys.Contains(pendingKey))
                                        {
                                            if (cusEPSql.Length > 0)
                                            {
                                                // Mid-loop flushes require the affected-row count to
                                                // match the buffered row count; break here also
                                                // exits the row loop.
                                                if (await MySqlUtil.ExecuteNonQueryAsync(cusEPSql, transaction) != count1)
                                                {
                                                    flag_stop = true;
                                                    break;
                                                }
                                                count1 = 0;
                                                cusEPSql = "";
                                            }
                                            if (cusEPBigSql.Length > 0)
                                            {
                                                if (await MySqlUtil.ExecuteNonQueryAsync(cusEPBigSql, transaction) != count2)
                                                {
                                                    flag_stop = true;
                                                    break;
                                                }
                                                count2 = 0;
                                                cusEPBigSql = "";
                                            }
                                            // Both insert buffers are now empty, so no key is
                                            // still pending.
                                            pendingKeys.Clear();
                                        }

                                        //檢查此商品及客戶在系統中是否已有專屬價了
                                        string sql;
                                        // Runs inside the transaction, so rows inserted by earlier
                                        // flushes in this import are found.
                                        bool isExist = await MySqlUtil.ExistsAsync("select goods_id from customer_exclusive_price " +
                                            " where owner_id = " + gVar.gstrOwnerID + " and customer_id=" + customer_type_id + " and goods_id=" + goods_id,
                                            transaction);
                                        if (!isExist)
                                        {
                                            
                                            // The key is recorded only for rows that go to an
                                            // insert buffer.
                                            pendingKeys.Add(pendingKey);
                                            if(IsfirstOrBigUnit)
                                            {
                                                count1++;
                                                if (cusEPSql.Length <= 0)
                                                    cusEPSql = cusEPInsertSql;
                                                else
                                                    cusEPSql += ","; //第一行不用加上,
                                                // Values are concatenated without quotes, so each id
                                                // and the price go into the statement as numeric
                                                // literals.
                                                sql = cusEPSql + "(" + gVar.gstrOwnerID + "," + customer_type_id + "," + goods_id + "," + uom_id + ","
                                                + exclusive_price + "," + gVar.gUser.UserID + ")";

                                                cusEPSql = sql;


                                                // Batches hold at most 500 rows; for example, 1,200
                                                // new small-unit rows are sent as 500, 500, and the
                                                // remaining 200 after the loop.
                                                if (count1 >= 500)
                                                {
                                                    if (await MySqlUtil.ExecuteNonQueryAsync(cusEPSql,transaction) != count1)
                                                    {
                                                        //回滾
                                                        flag_stop = true;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        count1 = 0;
                                                        cusEPSql = "";
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Same batching as the small-unit buffer, but it
                                                // writes big_unit_id and exclusive_price_big_unit.
                                                count2++;
                                                if (cusEPBigSql.Length <= 0)
                                                    cusEPBigSql = cusEPBigInsertSql;
                                                else
                                                    cusEPBigSql += ","; //第一行不用加上,
                                                sql = cusEPBigSql + "(" + gVar.gstrOwnerID + "," + customer_type_id + "," + goods_id + "," + uom_id + ","
                                                + exclusive_price + "," + gVar.gUser.UserID + ")";

                                                cusEPBigSql = sql;


                                                if (count2 >= 500)
                                                {
                                                    if (await MySqlUtil.ExecuteNonQueryAsync(cusEPBigSql,transaction) != count2)
                                                    {
                                                        //回滾
                                                        flag_stop = true;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        count2 = 0;
                                                        cusEPBigSql = "";
                                                    }
                                                }

                                            }
                                        }
                                        else
                                        {

                                            // Updates are separate statements joined by semicolons
                                            // and sent as one command, and each is expected to
                                            // affect one row when the count is checked.
                                            count3++;

                                            if (cusEPUpdateSql.Length > 0)
                                                cusEPUpdateSql += ";";


                                            cusEPUpdateSql = cusEPUpdateSql + "update customer_exclusive_price set ";
                                            // Only the pair of unit columns chosen for this row is
                                            // set, so the other unit's price on the record keeps
                                            // its value.
                                            if (IsfirstOrBigUnit)
                                            {
                                                cusEPUpdateSql = cusEPUpdateSql + " small_unit_id=" + uom_id + ",exclusive_price_small_unit=" + exclusive_price;
                                            }
                                            else
                                            {
                                                cusEPUpdateSql = cusEPUpdateSql + " big_unit_id=" + uom_id + ",exclusive_price_big_unit=" + exclusive_price;

                                            }
                                            // Every update also stamps the user and the current
                                            // time, quoted by SngQuote.
                                            cusEPUpdateSql = cusEPUpdateSql + ",modified_by=" + gVar.gUser.UserID +
                                            ",modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime())
                                            + " where owner_id = " + gVar.gstrOwnerID + " and customer_id=" + customer_type_id + " and goods_id=" + goods_id;

                                            // Flushed at 500 statements like the insert buffers; a
                                            // count mismatch stops and rolls back.
                                            if (count3 >= 500)
                                            {
                                                if (await MySqlUtil.ExecuteNonQueryAsync(cusEPUpdateSql,transaction) != count3)
                                                {
                                                    //回滾
                                                    flag_stop = true;
                                                    break;
                                                }
                                                else
                                                {
                                                    count3 = 0;
                                                    cusEPUpdateSql = "";
                                                }
                                            }
                                        }

                                        if (importer != null)
                                        {
                                            // Maps row progress onto 20 to 90; for example, with
                                            // RowCount 100, the 50th row gives 20 + 50 / 100 × 100
                                            // × 0.7 = 55.
                                            double progress = (20 + (double)(i - firstRow + 1) / (double)RowCount * 100*0.7);
                                                importer.ShowProgressBar(progress);
                                            
                                        }
                                    }
                                }//match the begining fo the for

                                // Final flushes run small-unit inserts, big-unit inserts and then
                                // updates, and only a negative result counts as failure here,
                                // unlike the exact count check used inside the loop.
                                if (!flag_stop && cusEPSql.Length > 0)
                                {

                                    if (await MySqlUtil.ExecuteNonQueryAsync(cusEPSql,transaction) < 0)
                                        flag_stop = true;

                                }

                                if (!flag_stop && cusEPBigSql.Length > 0)
                                {

                                    if (await MySqlUtil.ExecuteNonQueryAsync(cusEPBigSql,transaction) < 0)
                                        flag_stop = true;

                                }


                                if (!flag_stop && cusEPUpdateSql.Length > 0)
                                {

                                    if (await MySqlUtil.ExecuteNonQueryAsync(cusEPUpdateSql,transaction) < 0)
                                        flag_stop = true;

                                }

                                // Reached only when no stop condition was hit during the loop or
                                // the final flushes.
                                if (!flag_stop)
                                {
                                    importer.ShowProgressBar(95);

                                    flag = true;
                                }


                                // The commit or rollback decision rests only on flag, so every
                                // path that sets flag_stop ends in a rollback.
                                if (flag == true)
                                    await transaction.CommitAsync();
                                else
                                    await transaction.RollbackAsync();
                            }
                            catch (Exception er)
                            {
                                // Rolls back, then rethrows so the outer catch shows the error
                                // text.
                                var re = er;
                                await transaction.RollbackAsync();
                                throw;
                            }
                        }
                    }

                    // The success message and the 100 mark appear only after the commit.
                    if (flag == true)
                    {
                        importer.ShowProgressBar(100);
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30314"));
                    }

                    // Drops the reference to the array read from the sheet.
                    data = null;
                }
                catch (Exception ex)
                {
                    // Catches both rethrown database errors and Excel or lookup failures, shows
                    // the text, and lets the method return flag.
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
            finally
            {

                // COM references are released from the most dependent object up to the
                // application, and each is tested for null because a failure can occur before it
                // is assigned.
                if (xlUsedRange != null)
                {
                    Marshal.ReleaseComObject(xlUsedRange);
                    xlUsedRange = null;
                }

                if (xlWorkSheet != null)
                {
                    Marshal.ReleaseComObject(xlWorkSheet);
                    xlWorkSheet = null;
                }

                if (xlWorkBook != null)
                {
                    // The workbook is closed before its reference is released, with Missing for
                    // every Close argument.
                    xlWorkBook.Close(missing, missing, missing);
                    Marshal.ReleaseComObject(xlWorkBook);
                }

                if (xlApp != null)
                {
                    // The Excel application object is passed to KillProcess rather than released
                    // here.
                    KillProcess(xlApp);
                }

            }

            // Reached after the finally block on both the success path and the caught-error path.
            return flag;
        }
    }
}
