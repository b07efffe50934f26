/*
 * Brings the MySQL schema up to the version 81 layout inside the caller's transaction, but only
 * when the stored version number is below 81. Most column, index and table changes are guarded by
 * a SHOW COLUMNS, SHOW INDEX or SHOW TABLES probe through MySqlUtil.ExistsAsync, so a partly
 * upgraded database gets only the steps it still lacks. The work runs in a fixed order: a first
 * batch of ALTER statements, then creation and seeding of common_currency, then creation and
 * seeding of currency, then a second batch that adds currency and exchange-rate columns to the
 * trading tables. A negative count from MySqlUtil.ExecuteNonQueryAsync ends the method with false
 * at once, and an exception is shown in a message box and also yields false. The method never
 * commits or rolls back tran itself; it only passes it to every call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MySqlConnector;
using System.Data;

namespace seltalor.Util
{
    internal partial class DBClass
    {
        /// <summary>
        /// Returns true when every stage finishes, or when intVersionNo is already 81 or higher, in
        /// which case no statement is sent. Returns false when a batch or CREATE TABLE reports a
        /// negative count, when InsertCommonCurrencyData returns false, or when anything throws.
        /// Every probe, statement and seeding call receives the same tran, and they run one after
        /// another in the order written.
        /// </summary>
        public static async Task<bool> UpdateV81(int intVersionNo, MySqlTransaction tran)
        {
            // Stays false unless the try block reaches its end. The early returns and the catch
            // bypass it, so it only carries the result of the normal path, which includes the skip
            // when the version is already current.
            bool blnRes = false;
            // Collects ALTER statements into one string so that each of the two batch stages sends
            // its statements in a single ExecuteNonQueryAsync call. Because it starts empty, the
            // Length checks can tell whether anything was queued.
            string  sqlBatch = "";
            try
            {
                // This is the version gate. For example, a stored version of 80 enters the block
                // and runs every stage, while 81 or 95 skips straight to setting blnRes, so the
                // method returns true without touching the schema.
                if (intVersionNo < 81)
                {
                  
                    // Each probe asks MySQL for matching column rows, and the ALTER is queued only
                    // when the probe finds none, because adding a column that already exists
                    // raises a duplicate-column error. The four unit_* permission columns on user
                    // default to 1 for view and add and to 0 for edit and delete, and every
                    // existing user row receives that default.
                    string sql = "show columns from user like 'unit_view'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD unit_view TINYINT NOT NULL DEFAULT '1';";
                    }
                    sql = "show columns from user like 'unit_add'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD unit_add TINYINT NOT NULL DEFAULT '1'; ";
                    }
                    sql = "show columns from user like 'unit_edit'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD unit_edit TINYINT NOT NULL DEFAULT '0';";
                    }
                    sql = "show columns from user like 'unit_delete'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD unit_delete TINYINT NOT NULL DEFAULT '0'; ";
                    }
                    sql = "show columns from sb like 'deposit_deduction'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        // The AFTER clause needs discount_rate_for_whole to exist in sb, and in pi
                        // for the next statement, or MySQL fails the statement. Existing rows
                        // receive 0 as their deposit_deduction.
                        sqlBatch += "ALTER TABLE sb ADD deposit_deduction DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER discount_rate_for_whole; ";
                    }
                    sql = "show columns from pi like 'deposit_deduction'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE pi ADD deposit_deduction DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER discount_rate_for_whole; ";
                    }
                    // Index drops use the opposite guard. They are queued only when SHOW INDEX
                    // finds the named key, since dropping an index that does not exist is an error
                    // in MySQL.
                    sql = "show index from goods where Key_name='goods_name'";
                    if (await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE goods DROP INDEX goods_name; ";
                    }
                    sql = "show index from goods where Key_name='model'";
                    if (await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE goods DROP INDEX model; ";
                    }
                    sql = "show index from goods where Key_name='spec'";
                    if (await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE goods DROP INDEX spec; ";
                    }
                    sql = "show index from customer_supplier where Key_name='cs_name'";
                    if (await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE customer_supplier DROP INDEX cs_name; ";
                    }
                    sql = "show index from goods_batch_no where Key_name='batch_no'";
                    if (await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE goods_batch_no DROP INDEX batch_no; ";
                    }
                    // The same voucher_no index drop applies to these eleven tables. The names
                    // come from this fixed array and are spliced into both the probe and the
                    // ALTER, so adding a table here adds one probe and at most one DROP INDEX.
                    string[] arrTables = { "pi", "po", "receipt", "sb", "so", "sq", "stock_count",
                        "internal_stockin","internal_stockout","goods_transfer","income"};
                    foreach (string t in arrTables)
                    {
                        sql = "show index from " + t + " where Key_name='voucher_no'";
                        if (await MySqlUtil.ExistsAsync(sql, tran))
                        {
                            sqlBatch += "ALTER TABLE " + t + " DROP INDEX voucher_no; ";
                        }
                    }
                    // invoice_no on sb, ship_date on so and username on user are dropped under the
                    // same drop-only-if-present guard.
                    sql = "show index from sb where Key_name='invoice_no'";
                    if (await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE sb DROP INDEX invoice_no; ";
                    }
                    sql = "show index from so where Key_name='ship_date'";
                    if (await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE so DROP INDEX ship_date; ";
                    }
                    sql = "show index from user where Key_name='username'";
                    if (await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE user DROP INDEX username; ";
                    }
                    // po_detail and po_detail_merge gain a goods_id index only when no key of that
                    // name exists yet, which mirrors the column guards.
                    sql = "show index from po_detail where Key_name='goods_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE po_detail ADD INDEX goods_id(goods_id); ";
                    }
                    sql = "show index from po_detail_merge where Key_name='goods_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE po_detail_merge ADD INDEX goods_id(goods_id); ";
                    }
                    // enabled_prohibit_non_order_item starts as 1 on every existing sys_para row.
                    sql = "show columns from sys_para like 'enabled_prohibit_non_order_item'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_prohibit_non_order_item TINYINT NOT NULL DEFAULT '1'; ";
                    }

                    // These three CHANGE COLUMN statements have no guard and are appended every
                    // time. As a result, whenever the version is below 81 the first batch is never
                    // empty and always executes. They redefine goods_name as a nullable
                    // VARCHAR(500) and spec and model as nullable VARCHAR(200). They come later in
                    // the string than the DROP INDEX statements for the same columns, so within
                    // the batch the drops are sent first.
                    sqlBatch += "ALTER TABLE goods CHANGE COLUMN goods_name goods_name VARCHAR(500) NULL DEFAULT NULL; ";
                    sqlBatch += "ALTER TABLE goods CHANGE COLUMN spec spec VARCHAR(200) NULL DEFAULT NULL; ";
                    sqlBatch += "ALTER TABLE goods CHANGE COLUMN model model VARCHAR(200) NULL DEFAULT NULL; ";

                    // The default for both multicurrency switches depends on
                    // gVar.gblnIsUsingOnlineTrial: true gives 1 and false gives 0. The int is
                    // concatenated straight into the DDL; for example, a trial run produces
                    // "DEFAULT 1; ".
                    int intDefaultValue = gVar.gblnIsUsingOnlineTrial ? 1 : 0;
                    sql = "show columns from sys_para like 'enabled_multicurrency_purchase'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_multicurrency_purchase TINYINT NOT NULL DEFAULT " + intDefaultValue + "; ";
                    }
                    sql = "show columns from sys_para like 'enabled_multicurrency_sales'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_multicurrency_sales TINYINT NOT NULL DEFAULT " + intDefaultValue + "; ";
                    }
                    // is_tax_inclusive_for_items_sales_price defaults to 0, and
                    // show_currency_symbol_for_print further down defaults to 1, for the sys_para
                    // rows already present.
                    sql = "show columns from sys_para like 'is_tax_inclusive_for_items_sales_price'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD is_tax_inclusive_for_items_sales_price TINYINT NOT NULL DEFAULT 0; ";
                    }
                    sql = "show columns from sys_para like 'ex_rate_decimal_places'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        // ex_rate_decimal_places defaults to 6 and is placed after
                        // tax_rate_decimal_places, so that column has to exist in sys_para for the
                        // statement to succeed.
                        sqlBatch += "ALTER TABLE sys_para ADD ex_rate_decimal_places TINYINT NOT NULL DEFAULT '6' AFTER tax_rate_decimal_places; ";
                    }

                    sql = "show columns from sys_para like 'show_currency_symbol_for_print'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD show_currency_symbol_for_print TINYINT NOT NULL DEFAULT 1; ";
                    }


                    // The first batch goes out as one multi-statement string. Every piece queued
                    // above ends in its own semicolon, so the pieces need no separator between
                    // them.
                    if (sqlBatch.Length > 0)
                    {
                        int intData = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        // A negative count is treated as failure and ends the upgrade without a
                        // message. The later stages, including both currency tables, are then not
                        // attempted.
                        if (intData < 0)
                        {
                            return false;
                        }

                    }
                    // common_currency is created only when SHOW TABLES finds no such table.
                    // currency_code carries a unique key, so each code can appear only once in
                    // this table, whatever its owner_id.
                    sql = "show tables like 'common_currency'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sql = @"
                            CREATE TABLE common_currency (
                            row_id INT NOT NULL AUTO_INCREMENT,
                            owner_id INT NOT NULL,
                            currency_code VARCHAR(3) NOT NULL,
                            currency_symbol VARCHAR(5),
                            currency_name VARCHAR(100) NOT NULL,
                            format_id TINYINT DEFAULT 0,
                            PRIMARY KEY(row_id),
                            UNIQUE KEY currency_code_UNIQUE (currency_code)
                            )";
                        // The CREATE result is checked before seeding. InsertCommonCurrencyData
                        // runs only right after the table was created in this call, so this method
                        // does not seed a common_currency table that already existed.
                        int intUpdateCOunt = await MySqlUtil.ExecuteNonQueryAsync(sql, tran);
                        if (intUpdateCOunt < 0)
                        {
                            return false;
                        }
                        // A false result from the seeding helper ends the upgrade with false,
                        // leaving the currency table and the second batch unprocessed.
                        if (!await InsertCommonCurrencyData(tran))
                        {
                            return false;
                        }
                    }
                    // Unlike common_currency, currency has no unique key on currency_code, so the
                    // same code can be stored once per owner. is_primary and ex_rate default to 0,
                    // and updated_date_ex_rate starts as NULL.
                    sql = "show tables like 'currency'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sql = " CREATE TABLE currency ( row_id INT NOT NULL AUTO_INCREMENT,owner_id INT NOT NULL,currency_code VARCHAR(3) NOT NULL,currency_symbol VARCHAR(5) NULL,currency_name VARCHAR(30) NOT NULL,format_id TINYINT(4) NULL DEFAULT 0,is_primary TINYINT(4) NULL DEFAULT 0,ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '0',updated_date_ex_rate datetime NULL, PRIMARY KEY(row_id))";
                        int intUpdateCOunt = await MySqlUtil.ExecuteNonQueryAsync(sql, tran);
                        if (intUpdateCOunt < 0)
                        {
                            return false;
                        }

                        // Starter rows are inserted only when all three conditions hold: the table
                        // was just created, the program is not in online trial mode, and
                        // gVar.gLicense.EditionType equals 5. In every other case currency is left
                        // empty here.
                        if (!gVar.gblnIsUsingOnlineTrial)
                        {
                            if (gVar.gLicense.EditionType == 5)
                            {
                                // One INSERT is built for all owners. Each owner row contributes
                                // two tuples, a USD row with symbol $ and a CNY row with symbol ¥,
                                // both with format_id 0, while is_primary, ex_rate and
                                // updated_date_ex_rate take their column defaults.
                                sql = "select owner_id from owner";
                                DataTable dtOwner = await MySqlUtil.GetDataTableAsync(sql, tran);
                                sql = "INSERT INTO currency(owner_id,currency_code,currency_symbol,currency_name,format_id) VALUES ";
                                for (int i = 0; i < dtOwner.Rows.Count; i++)
                                {
                                    // Each owner_id value is read back as text and placed directly
                                    // into the tuple string. For owner ids 3 and 7 the loop
                                    // produces VALUES
                                    // (3,'USD',...),(3,'CNY',...),(7,'USD',...),(7,'CNY',...),
                                    // which inserts four rows in one statement.
                                    string strOwnerId = dtOwner.Rows[i]["owner_id"].ToString();
                                    // A comma goes before every owner's pair except the first, so
                                    // the list never starts or ends with a comma.
                                    if (i > 0)
                                    {
                                        sql += ",";
                                    }
                                    sql += "(" + strOwnerId + ",'USD','$','US Dollar',0),(" + strOwnerId + ",'CNY','¥','Chinese Yuan Renminbi',0)";
                                }
                                // With no owner rows the statement would stop at VALUES with
                                // nothing after it, which MySQL rejects. Execution is therefore
                                // skipped and the upgrade continues.
                                if (dtOwner.Rows.Count > 0)
                                {
                                    // A negative count from this insert ends the upgrade before
                                    // the second batch stage.
                                    intUpdateCOunt = await MySqlUtil.ExecuteNonQueryAsync(sql, tran);
                                    if (intUpdateCOunt < 0)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }

                    // Cleared so that the second stage starts empty; the first batch has already
                    // been sent and must not be resent along with the new statements.
                    sqlBatch = "";

                    // From here on the separator is written before a statement rather than after
                    // it. A semicolon is added only when sqlBatch already holds something, so
                    // three queued statements A, B and C become A;B;C with no leading or trailing
                    // semicolon. Any new block added to this stage needs the same check.
                    sql = "show columns from customer_supplier like 'currency_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        // Throughout this stage every currency_id column is INT NOT NULL DEFAULT
                        // -1 and every ex_rate column is DECIMAL(16,6) NOT NULL DEFAULT 1, so rows
                        // that existed before the upgrade end up with -1 and 1. initial_ex_rate
                        // follows the same rate default and is placed after initial_due.
                        sqlBatch += "ALTER TABLE customer_supplier ADD currency_id INT NOT NULL DEFAULT '-1' after description";
                    }
                    sql = "show columns from customer_supplier like 'initial_ex_rate'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE customer_supplier ADD initial_ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '1' after initial_due";
                    }

                    // Order inside this batch matters. ex_rate is declared AFTER currency_id, so
                    // when both are missing the currency_id statement must come first in the
                    // string, or MySQL cannot find the column to position ex_rate after. The same
                    // pairing holds for the _shipping columns, for the goods purchase columns and
                    // for every currency_id/ex_rate pair below.
                    sql = "show columns from stock_io like 'currency_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE stock_io ADD currency_id INT NOT NULL DEFAULT '-1' after is_small_unit ";
                    }
                    sql = "show columns from stock_io like 'ex_rate'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE stock_io ADD ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id";
                    }

                    // stock_io gets a second currency and rate pair, placed after
                    // unit_price_freight and kept separate from its main currency_id and ex_rate.
                    sql = "show columns from stock_io like 'currency_id_shipping'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE stock_io ADD currency_id_shipping INT NOT NULL DEFAULT '-1' after unit_price_freight ";
                    }
                    sql = "show columns from stock_io like 'ex_rate_shipping'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE stock_io ADD ex_rate_shipping DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id_shipping";
                    }

                    // pi receives currency_id_shipping after status_id here and its main
                    // currency_id after total_qty further down. The two pairs are independent,
                    // except that each rate column needs its own currency column to exist first.
                    sql = "show columns from pi like 'currency_id_shipping'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE pi ADD currency_id_shipping INT NOT NULL DEFAULT '-1' after status_id ";
                    }
                    sql = "show columns from pi like 'ex_rate_shipping'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE pi ADD ex_rate_shipping DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id_shipping";
                    }
                    // money_io places its currency pair after voucher_date, which must already
                    // exist in that table.
                    sql = "show columns from money_io like 'currency_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE money_io ADD currency_id INT NOT NULL DEFAULT '-1' after voucher_date ";
                    }
                    sql = "show columns from money_io like 'ex_rate'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE money_io ADD ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id";
                    }
                    // ex_rate_edit and currency_view default to 1, while currency_add,
                    // currency_edit and currency_delete default to 0, so existing users start with
                    // exactly those permission values.
                    sql = "show columns from user like 'ex_rate_edit'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE user ADD ex_rate_edit TINYINT NOT NULL DEFAULT 1";
                    }

                    sql = "show columns from user like 'currency_view'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE user ADD currency_view TINYINT NOT NULL DEFAULT 1";
                    }
                    sql = "show columns from user like 'currency_add'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE user ADD currency_add TINYINT NOT NULL DEFAULT 0";
                    }
                    sql = "show columns from user like 'currency_edit'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE user ADD currency_edit TINYINT NOT NULL DEFAULT 0";
                    }
                    sql = "show columns from user like 'currency_delete'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE user ADD currency_delete TINYINT NOT NULL DEFAULT 0";
                    }
                    // goods gains a purchase currency, a rate and an update time.
                    // currency_id_purchase follows grade_id and updated_datetime_purchase follows
                    // purchase_price, so both of those columns must exist in goods, and the new
                    // datetime column defaults to CURRENT_TIMESTAMP.
                    sql = "show columns from goods like 'currency_id_purchase'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE goods ADD currency_id_purchase INT NOT NULL DEFAULT '-1' after grade_id ";
                    }

                    sql = "show columns from goods like 'ex_rate_purchase'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE goods ADD ex_rate_purchase DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id_purchase";
                    }
                    sql = "show columns from goods like 'updated_datetime_purchase'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE goods ADD updated_datetime_purchase DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP after purchase_price";
                    }

                    // The purchase order header and its two detail tables each get a currency_id
                    // and ex_rate pair. The header places it after status_id, and po_detail and
                    // po_detail_merge place it after rec_qty.
                    sql = "show columns from po like 'currency_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE po ADD currency_id INT NOT NULL DEFAULT '-1' after status_id";
                    }
                    sql = "show columns from po like 'ex_rate'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE po ADD ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id";
                    }

                    sql = "show columns from po_detail like 'currency_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE po_detail ADD currency_id INT NOT NULL DEFAULT '-1' after rec_qty ";
                    }

                    sql = "show columns from po_detail like 'ex_rate'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE po_detail ADD ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id";
                    }

                    sql = "show columns from po_detail_merge like 'currency_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE po_detail_merge ADD currency_id INT NOT NULL DEFAULT '-1' after rec_qty ";
                    }

                    sql = "show columns from po_detail_merge like 'ex_rate'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE po_detail_merge ADD ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id";
                    }

                    // The remaining tables follow the same pattern with different anchor columns:
                    // pi, sq and sb after total_qty, so after total_shiped_qty, sq_detail after
                    // qty and so_detail after shipped_qty.
                    sql = "show columns from pi like 'currency_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE pi ADD currency_id INT NOT NULL DEFAULT '-1' after total_qty";
                    }
                    sql = "show columns from pi like 'ex_rate'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE pi ADD ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id";
                    }
                    // Payment and receipt tables anchor their pair after description
                    // (payment_bill, receipt) or after the linked id column (piid for
                    // make_payment_vs_receive_items, sbid for receive_payement_vs_invoice).
                    sql = "show columns from payment_bill like 'currency_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE payment_bill ADD currency_id INT NOT NULL DEFAULT '-1' after description ";
                    }
                    sql = "show columns from payment_bill like 'ex_rate'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE payment_bill ADD ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id";
                    }
                    sql = "show columns from make_payment_vs_receive_items like 'currency_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE make_payment_vs_receive_items ADD currency_id INT NOT NULL DEFAULT '-1' after piid ";
                    }
                    sql = "show columns from make_payment_vs_receive_items like 'ex_rate'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE make_payment_vs_receive_items ADD ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id";
                    }

                    sql = "show columns from sq like 'currency_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE sq ADD currency_id INT NOT NULL DEFAULT '-1' after total_qty";
                    }
                    sql = "show columns from sq like 'ex_rate'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE sq ADD ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id";
                    }

                    sql = "show columns from sq_detail like 'currency_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE sq_detail ADD currency_id INT NOT NULL DEFAULT '-1' after qty";
                    }
                    sql = "show columns from sq_detail like 'ex_rate'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE sq_detail ADD ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id";
                    }
                    sql = "show columns from so like 'currency_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE so ADD currency_id INT NOT NULL DEFAULT '-1' after total_shiped_qty";
                    }
                    sql = "show columns from so like 'ex_rate'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE so ADD ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id";
                    }

                    sql = "show columns from so_detail like 'currency_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE so_detail ADD currency_id INT NOT NULL DEFAULT '-1' after shipped_qty";
                    }
                    sql = "show columns from so_detail like 'ex_rate'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE so_detail ADD ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id";
                    }

                    sql = "show columns from sb like 'currency_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE sb ADD currency_id INT NOT NULL DEFAULT '-1' after total_qty";
                    }
                    sql = "show columns from sb like 'ex_rate'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE sb ADD ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id";
                    }

                    sql = "show columns from receipt like 'currency_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE receipt ADD currency_id INT NOT NULL DEFAULT '-1' after description ";
                    }
                    sql = "show columns from receipt like 'ex_rate'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE receipt ADD ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id";
                    }
                    sql = "show columns from receive_payement_vs_invoice like 'currency_id'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE receive_payement_vs_invoice ADD currency_id INT NOT NULL DEFAULT '-1' after sbid ";
                    }
                    sql = "show columns from receive_payement_vs_invoice like 'ex_rate'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        if (sqlBatch.Length > 0)
                        {
                            sqlBatch += ";";
                        }
                        sqlBatch += "ALTER TABLE receive_payement_vs_invoice ADD ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '1' after currency_id";
                    }


                    // The second batch runs only when at least one of its columns was missing. On
                    // a database that already has all of them, nothing is sent and the method
                    // still succeeds.
                    if (sqlBatch.Length > 0)
                    {
                        // Sent as one call, like the first batch. If this count is negative the
                        // method returns false, even though the first batch and both currency
                        // tables have already been processed by then.
                        int intData = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (intData < 0)
                        {
                            return false;
                        }

                    }
                }

                // Reached after all stages succeed, or directly when the version gate skipped the
                // whole block.
                blnRes = true;
            }
            catch (Exception ex)
            {
                // An exception from a probe, a statement or the seeding has its message shown in a
                // WPF message box and is turned into a false result. The exception is not
                // rethrown.
                MessageBox.Show(ex.Message);
                return false;

            }
            // Only the normal path reaches this return, so the value here is always true.
            return blnRes;
        }
    }
}
