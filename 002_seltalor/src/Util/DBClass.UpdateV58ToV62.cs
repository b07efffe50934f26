/*
 * Upgrades a MySQL schema step by step. Each public method builds one string of
 * semicolon-separated SQL statements and runs it through MySqlUtil.ExecuteNonQueryAsync on the
 * caller's transaction, then reports success as a bool. UpdateV58, UpdateV60 and UpdateV62 each
 * compare the stored version number with their own threshold. When the database is already at or
 * past it they run nothing and return true, so a caller can run all three in ascending order from
 * any starting version. Most column, table and index additions are first checked with
 * MySqlUtil.ExistsAsync, so a repeated run appends nothing for them. UpdateV60 ends by calling
 * AddIndexV60, which expects the goods_detail table that UpdateV58 creates, so UpdateV58 has to
 * run first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MySqlConnector;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using MaterialDesignThemes.Wpf;
using System.Windows.Threading;
using System.Security.Cryptography;

using seltalor.Model;
using seltalor.Util;


namespace seltalor.Util
{
    partial class DBClass
    {

        //更新到版本58
        public static async Task<bool> UpdateV58(int intVersionNo, MySqlTransaction tran)
        {
            // Starts false so that a caught exception yields false; only reaching the end of the
            // try block sets it to true.
            bool success = false;
            // Statements are concatenated here and sent in one call, so each appended statement
            // must end with a semicolon or it would run into the next one.
            String sqlBatch = "";

            try
            {
                // At version 58 or later nothing is appended or run and the method returns true,
                // which makes repeated upgrade runs harmless.
                if (intVersionNo < 58)
                {
                    // Appended without a check because a CHANGE to the same definition can be
                    // repeated, so this statement is in every batch built for an older database.
                    sqlBatch = sqlBatch +
                        "ALTER TABLE goods CHANGE min_stock min_stock DECIMAL(16,6) NULL DEFAULT '0';";


                    // intI runs from 2 to 16, which is 15 passes, and each pass adds at most one
                    // small and one big picture column, giving goods_pic the columns small_pic2 to
                    // small_pic16 and big_pic2 to big_pic16.
                    for (int intI = 2; intI <= 16; intI++)
                    {
                        // For intI = 2 this gives small_pic2, and the check sent is show columns
                        // from goods_pic like followed by that name as returned by gFun.SngQuote.
                        String strFileNameSmallPic = "small_pic" + intI.ToString();
                        // Every check runs now, before any statement of the batch executes, so it
                        // sees the schema as it stood when the method was called.
                        if (!await MySqlUtil.ExistsAsync("show columns from goods_pic like " + gFun.SngQuote(strFileNameSmallPic),
                            tran))
                        {

                            sqlBatch = sqlBatch +
                                "ALTER TABLE goods_pic ADD " + strFileNameSmallPic + " MEDIUMBLOB NULL DEFAULT NULL;";
                        }

                        // Same pattern for the big picture column with the same number.
                        String strFiledNameBigPic = "big_pic" + intI.ToString();
                        if (!await MySqlUtil.ExistsAsync("show columns from goods_pic like " + gFun.SngQuote(strFiledNameBigPic),
                            tran))
                        {

                            sqlBatch = sqlBatch +
                                "ALTER TABLE goods_pic ADD " + strFiledNameBigPic + " MEDIUMBLOB NULL DEFAULT NULL;";

                        }

                    }//end for


                    // goods_detail is created only if show tables finds no match; AddIndexV60
                    // later adds an owner_id index to it, so the table must exist before that
                    // pass.
                    if (!await MySqlUtil.ExistsAsync("show tables like 'goods_detail'",
                            tran))
                    {

                        sqlBatch = sqlBatch +
                            "CREATE TABLE goods_detail(" +
                            "goods_id int(11) NOT NULL," +
                            "owner_id int(11) NOT NULL," +
                            "detail varchar(5000) DEFAULT NULL" +
                            ") ENGINE = InnoDB DEFAULT CHARSET = utf8;";
                        // The primary key is added in a separate statement after the CREATE in the
                        // same batch; the order matters because this ALTER targets the table the
                        // previous statement creates. With goods_id as the key there can be at
                        // most one detail row per goods_id.
                        sqlBatch = sqlBatch +
                            "ALTER TABLE goods_detail " +
                                    "ADD PRIMARY KEY(goods_id);";
                    }


                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_sales_limit_price'",
                        tran))
                    {

                        sqlBatch = sqlBatch +
                            "ALTER TABLE sys_para " +
                                    "ADD enabled_sales_limit_price TINYINT NOT NULL DEFAULT '0';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from goods like 'limit_price'",
                        tran))
                    {

                        // AFTER udf_price5 places the new column right after that existing column,
                        // so goods must already have udf_price5.
                        sqlBatch = sqlBatch +
                            "ALTER TABLE goods " +
                                    "ADD limit_price DECIMAL(16,6) NOT NULL DEFAULT '0' AFTER udf_price5;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from goods like 'limit_price_big_unit'",
                        tran))
                    {

                        // Same placement rule, this time after udf_price5_big_unit.
                        sqlBatch = sqlBatch +
                            "ALTER TABLE goods " +
                                    "ADD limit_price_big_unit DECIMAL(16,6) NOT NULL DEFAULT '0' AFTER udf_price5_big_unit;";
                    }

                    // Unconditional like the min_stock change; the column type and default are
                    // restated and existing values are kept.
                    sqlBatch = sqlBatch +
                        "ALTER TABLE goods CHANGE enabled_inventory_alert enabled_inventory_alert INT(11) NOT NULL DEFAULT '1';";



                    //user表
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'allow_below_limit_price_sales'",
                        tran))
                    {

                        // Because the column is NOT NULL with a default, existing users are filled
                        // with 0 when it is added.
                        sqlBatch = sqlBatch +
                            "ALTER TABLE user " +
                                    "ADD allow_below_limit_price_sales TINYINT NOT NULL DEFAULT '0';";
                    }


                    // The default follows the license flag: CanUseInventoryAlert equal to 1 gives
                    // 1, and any other value such as 0 or 2 gives 0. The number is written into
                    // the SQL text as a literal.
                    int intAlertDefault = gVar.gLicense.CanUseInventoryAlert == 1 ? 1 : 0;
                    // This changes only the column default for rows inserted later; existing
                    // sys_para rows keep their stored value.
                    sqlBatch = sqlBatch +
               "ALTER TABLE sys_para CHANGE enabled_inventory_alert enabled_inventory_alert " +
               "TINYINT(11) NOT NULL DEFAULT " + intAlertDefault.ToString() + ";";

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_multi_product_pic'",
                        tran))
                    {

                        sqlBatch = sqlBatch +
                            "ALTER TABLE sys_para " +
                                    "ADD enabled_multi_product_pic TINYINT NOT NULL DEFAULT '0';";
                    }

                    // Key_name is matched exactly, so only an index with the name
                    // customer_supplier_id prevents this addition. AddIndexV60 checks the same two
                    // money_io index names, so after this step it appends nothing for them.
                    if (!await MySqlUtil.ExistsAsync("show index from money_io where Key_name='customer_supplier_id'",
                        tran))
                    {
                        sqlBatch = sqlBatch +
                            "ALTER TABLE money_io " +
                                    "ADD INDEX customer_supplier_id(customer_supplier_id asc);";
                    }

                    if (!await MySqlUtil.ExistsAsync("show index from money_io where Key_name='voucher_date'",
                        tran))
                    {
                        sqlBatch = sqlBatch +
                            "ALTER TABLE money_io " +
                                    "ADD INDEX voucher_date(voucher_date asc);";
                    }


                    // A non-empty batch is sent in one call, and a negative return from
                    // ExecuteNonQueryAsync counts as failure: the method returns false without
                    // showing a message.
                    if (sqlBatch.Length>0)
                    {
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            return false;
                        }
                    }
                }

                // Reached when the batch ran and also when the version check skipped the whole
                // step.
                success = true;
            }
            catch (Exception ex)
            {
                // The exception text is shown to the user and not rethrown, so the caller learns
                // of the failure only through the false result.
                MessageBox.Show(ex.Message);
            }
            return success;
        }


        //更新到版本60
        public static async Task<bool> AddIndexV60(MySqlTransaction tran)
        {
            // Has no version check of its own and is called from UpdateV60. Every index change is
            // checked first, so on an already indexed schema the batch holds only the
            // unconditional goods_code column change.
            String sqlBatch = "";

            bool success = false;
            try
            {
#region unIndex column
                // Each table follows the same pattern: drop the combined index_mult_columns index
                // if it exists, then add single-column indexes named after their columns wherever
                // an index with that name is missing.
                if ((await MySqlUtil.ExistsAsync("show index from goods where Key_name='index_mult_columns'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE goods " +
                                "DROP INDEX index_mult_columns;";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from goods where Key_name='owner_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE goods " +
                                "ADD INDEX owner_id(owner_id);";
                }

                // goods_code is restated as VARCHAR(100) utf8 NOT NULL before its index is added
                // later in the same batch, so the index is built on the new definition.
                sqlBatch = sqlBatch +
                    "ALTER TABLE goods CHANGE goods_code goods_code VARCHAR(100) CHARACTER SET utf8 COLLATE utf8_general_ci NOT NULL;";

                if (!(await MySqlUtil.ExistsAsync("show index from goods where Key_name='goods_code'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE goods " +
                                "ADD INDEX goods_code(goods_code);";
                }

                if (!(await MySqlUtil.ExistsAsync("show index from goods where Key_name='barcode'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE goods " +
                                "ADD INDEX barcode(barcode);";
                }

                if (!(await MySqlUtil.ExistsAsync("show index from goods where Key_name='category_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE goods " +
                                "ADD INDEX category_id(category_id);";
                }




                // customer_supplier gets the same drop-then-add treatment, with owner_id and
                // cs_code indexes.
                if ((await MySqlUtil.ExistsAsync("show index from customer_supplier where Key_name='index_mult_columns'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE customer_supplier " +
                                "DROP INDEX index_mult_columns;";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from customer_supplier where Key_name='owner_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE customer_supplier " +
                                "ADD INDEX owner_id(owner_id);";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from customer_supplier where Key_name='cs_code'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE customer_supplier " +
                                "ADD INDEX cs_code(cs_code);";
                }


                // goods_initial gets owner_id, warehouse_id and goods_id indexes after its
                // combined index is dropped.
                if ((await MySqlUtil.ExistsAsync("show index from goods_initial where Key_name='index_mult_columns'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE goods_initial " +
                                "DROP INDEX index_mult_columns;";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from goods_initial where Key_name='owner_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE goods_initial " +
                                "ADD INDEX owner_id(owner_id);";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from goods_initial where Key_name='warehouse_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE goods_initial " +
                                "ADD INDEX warehouse_id(warehouse_id);";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from goods_initial where Key_name='goods_id'",
                    tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE goods_initial " +
                                "ADD INDEX goods_id(goods_id);";
                }




                // stock_io receives the most indexes: owner_id, goods_id, voucher_date,
                // created_datetime, warehouse_id, voucher_type_id and voucher_id, each checked by
                // its own name.
                if ((await MySqlUtil.ExistsAsync("show index from stock_io where Key_name='index_mult_columns'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE stock_io " +
                                "DROP INDEX index_mult_columns;";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from stock_io where Key_name='owner_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE stock_io " +
                                "ADD INDEX owner_id(owner_id);";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from stock_io where Key_name='goods_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE stock_io " +
                                "ADD INDEX goods_id(goods_id);";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from stock_io where Key_name='voucher_date'",
                  tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE stock_io " +
                                "ADD INDEX voucher_date(voucher_date);";
                }


                if (!(await MySqlUtil.ExistsAsync("show index from stock_io where Key_name='created_datetime'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE stock_io " +
                                "ADD INDEX created_datetime(created_datetime);";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from stock_io where Key_name='warehouse_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE stock_io " +
                                "ADD INDEX warehouse_id(warehouse_id);";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from stock_io where Key_name='voucher_type_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE stock_io " +
                                "ADD INDEX voucher_type_id(voucher_type_id);";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from stock_io where Key_name='voucher_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE stock_io " +
                                "ADD INDEX voucher_id(voucher_id);";
                }



                if ((await MySqlUtil.ExistsAsync("show index from unit where Key_name='index_mult_columns'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE unit " +
                                "DROP INDEX index_mult_columns;";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from unit where Key_name='owner_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE unit " +
                                "ADD INDEX owner_id(owner_id);";
                }


                if ((await MySqlUtil.ExistsAsync("show index from goods_category where Key_name='index_mult_columns'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE goods_category " +
                                "DROP INDEX index_mult_columns;";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from goods_category where Key_name='owner_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE goods_category " +
                                "ADD INDEX owner_id(owner_id);";
                }

                // The index is named level after its column; the name is checked exactly like the
                // others.
                if (!(await MySqlUtil.ExistsAsync("show index from goods_category where Key_name='level'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE goods_category " +
                                "ADD INDEX level(level);";
                }


                if ((await MySqlUtil.ExistsAsync("show index from brand where Key_name='index_mult_columns'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE brand " +
                                "DROP INDEX index_mult_columns;";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from brand where Key_name='owner_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE brand " +
                                "ADD INDEX owner_id(owner_id);";
                }




                if ((await MySqlUtil.ExistsAsync("show index from po_detail where Key_name='index_mult_columns'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE po_detail " +
                                "DROP INDEX index_mult_columns;";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from po_detail where Key_name='owner_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE po_detail " +
                                "ADD INDEX owner_id(owner_id);";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from po_detail where Key_name='poid'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE po_detail " +
                                "ADD INDEX poid(poid);";
                }
                

                // money_io's customer_supplier_id and voucher_date indexes use the names UpdateV58
                // adds, so once that step has run these two checks find them and nothing is
                // appended.
                if ((await MySqlUtil.ExistsAsync("show index from money_io where Key_name='index_mult_columns'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE money_io " +
                                "DROP INDEX index_mult_columns;";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from money_io where Key_name='owner_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE money_io " +
                                "ADD INDEX owner_id(owner_id);";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from money_io where Key_name='customer_supplier_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE money_io " +
                                "ADD INDEX customer_supplier_id(customer_supplier_id);";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from money_io where Key_name='voucher_type_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE money_io " +
                                "ADD INDEX voucher_type_id(voucher_type_id);";
                }
                if (!(await MySqlUtil.ExistsAsync("show index from money_io where Key_name='voucher_date'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE money_io " +
                                "ADD INDEX voucher_date(voucher_date);";
                }

                // income has no combined index to drop; only its owner_id and voucher_date indexes
                // are added when missing.
                if (!(await MySqlUtil.ExistsAsync("show index from income where Key_name='owner_id'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE income " +
                                "ADD INDEX owner_id(owner_id);";
                }

                if (!(await MySqlUtil.ExistsAsync("show index from income where Key_name='voucher_date'",
                   tran)))
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE income " +
                                "ADD INDEX voucher_date(voucher_date);";
                }

                // 37 tables, each of which gets an owner_id index when no index of that name
                // exists. Every listed table must exist and have an owner_id column, or the check
                // or the ALTER fails.
                var noOwnerIdTableList = new[] { 
                "customer_exclusive_price",//销售价格管理
                 "customer_supplier_addr",
                 "customer_supplier_contact",
                 "goods_batch_no",
                 "max_cs_code",
                 "max_goods_code",
                 "payment_bill",
                 "pi",
                 "po",
                 "receipt",
                 "sb",
                 "so",
                 "so_detail",
                 "sq",
                 "sq_detail",
                 "stock_count",
                 "user",
                 "voucher_no",
                 "internal_stockin",
                 "internal_stockout",
                 "goods_transfer",
                 "max_barcode",
                 "max_employee_code",
                 "po_detail_merge",
                 "warehouse",
                 "business_mode",
                 "customer_category",//客户品类
                 "customer_price_level",
                 "delivery_way",
                 "employee",
                 "expense",
                 "expense_category",
                 "goods_detail",
                 "goods_group",
                 "goods_inventory_alert",
                 "goods_spec",
                 "goods_spec_type"
             };


                // Table names go straight into the SQL text, so each entry must be a plain
                // identifier. For user this sends show index from user where Key_name='owner_id'.
                foreach (string tableName in noOwnerIdTableList)
                {
                    if (!(await MySqlUtil.ExistsAsync("show index from " + tableName + " where Key_name='owner_id'",
                        tran)))
                    {
                        sqlBatch = sqlBatch +
                            "ALTER TABLE " + tableName +
                                    " ADD INDEX owner_id(owner_id);";
                    }

                }



#endregion

                // Same execution rule as in UpdateV58: one call for the whole batch, and a
                // negative result means false.
                if (sqlBatch.Length > 0)
                {
                    if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                    {
                        return false;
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



        //更新到版本60
        public static async Task<bool> UpdateV60(int intVersionNo, MySqlTransaction tran)
        {
            // Runs three stages in order: a batch of type changes and data rewrites, then new
            // stock_io columns, then AddIndexV60. If a stage fails the method returns false and
            // the later stages are skipped.
            bool success = false;
            String sqlBatch = "";

            try
            {
                // At version 60 or later every stage is skipped, including the index pass.
                if (intVersionNo < 60)
                {
                    // No type change is issued for stock_io here. Its voucher_date is rewritten in
                    // place by joining the date part of voucher_date and the time part of
                    // created_datetime with one space: a date part D and a creation time of
                    // 14:05:09 give 'D 14:05:09'.
                    sqlBatch = sqlBatch +
                        "update stock_io set voucher_date = CONCAT_WS(' ', date_format(voucher_date, '%Y-%m-%d'), date_format(created_datetime, '%H:%i:%s'));";

                    // For each voucher table the change to DATETIME comes before the UPDATE, so
                    // the column can keep the time the next statement writes.
                    sqlBatch = sqlBatch +
                        "ALTER TABLE sq CHANGE voucher_date voucher_date DATETIME NULL DEFAULT NULL;";

                    // CONCAT_WS skips NULL arguments, so a row whose created_datetime is NULL gets
                    // only the date string and its time is stored as midnight.
                    sqlBatch = sqlBatch +
                        "update sq set voucher_date = CONCAT_WS(' ', date_format(voucher_date, '%Y-%m-%d'), date_format(created_datetime, '%H:%i:%s'));";


                    sqlBatch = sqlBatch +
                        "ALTER TABLE so CHANGE voucher_date voucher_date DATETIME NULL DEFAULT NULL;";

                    sqlBatch = sqlBatch +
                        "update so set voucher_date = CONCAT_WS(' ', date_format(voucher_date, '%Y-%m-%d'), date_format(created_datetime, '%H:%i:%s'));";

                    sqlBatch = sqlBatch +
                        "ALTER TABLE sb CHANGE voucher_date voucher_date DATETIME NULL DEFAULT NULL;";

                    sqlBatch = sqlBatch +
                        "update sb set voucher_date = CONCAT_WS(' ', date_format(voucher_date, '%Y-%m-%d'), date_format(created_datetime, '%H:%i:%s'));";

                    sqlBatch = sqlBatch +
                        "ALTER TABLE po CHANGE voucher_date voucher_date DATETIME NULL DEFAULT NULL;";

                    sqlBatch = sqlBatch +
                        "update po set voucher_date = CONCAT_WS(' ', date_format(voucher_date, '%Y-%m-%d'), date_format(created_datetime, '%H:%i:%s'));";

                    sqlBatch = sqlBatch +
                        "ALTER TABLE pi CHANGE voucher_date voucher_date DATETIME NULL DEFAULT NULL;";

                    sqlBatch = sqlBatch +
                        "update pi set voucher_date = CONCAT_WS(' ', date_format(voucher_date, '%Y-%m-%d'), date_format(created_datetime, '%H:%i:%s'));";

                    sqlBatch = sqlBatch +
                        "ALTER TABLE internal_stockin CHANGE voucher_date voucher_date DATETIME NULL DEFAULT NULL;";

                    sqlBatch = sqlBatch +
                        "update internal_stockin set voucher_date = CONCAT_WS(' ', date_format(voucher_date, '%Y-%m-%d'), date_format(created_datetime, '%H:%i:%s'));";

                    sqlBatch = sqlBatch +
                        "ALTER TABLE internal_stockout CHANGE voucher_date voucher_date DATETIME NULL DEFAULT NULL;";

                    sqlBatch = sqlBatch +
                        "update internal_stockout set voucher_date = CONCAT_WS(' ', date_format(voucher_date, '%Y-%m-%d'), date_format(created_datetime, '%H:%i:%s'));";

                    sqlBatch = sqlBatch +
                        "ALTER TABLE goods_transfer CHANGE voucher_date voucher_date DATETIME NULL DEFAULT NULL;";

                    sqlBatch = sqlBatch +
                        "update goods_transfer set voucher_date = CONCAT_WS(' ', date_format(voucher_date, '%Y-%m-%d'), date_format(created_datetime, '%H:%i:%s'));";

                    // money_io is the last table in this two-step pattern, which also covers sq,
                    // so, sb, po, pi, internal_stockin, internal_stockout and goods_transfer.
                    sqlBatch = sqlBatch +
                        "ALTER TABLE money_io CHANGE voucher_date voucher_date DATETIME NULL DEFAULT NULL;";

                    sqlBatch = sqlBatch +
                        "update money_io set voucher_date = CONCAT_WS(' ', date_format(voucher_date, '%Y-%m-%d'), date_format(created_datetime, '%H:%i:%s'));";


                    // Internal stock-out rows stored with a negative qty become positive, so qty
                    // -5 becomes 5. qty_small_unit is made absolute in the same rows whatever its
                    // own sign, since only qty is tested. The voucher type enters the SQL as the
                    // enum's integer value.
                    sqlBatch = sqlBatch +
                        "update stock_io set qty=abs(qty),qty_small_unit=abs(qty_small_unit)  " +
                        "where voucher_type_id=" + (int)gVar.VoucherType.StockOutInternal + " and qty<0;";


                    // The description columns of five voucher header tables are set to
                    // VARCHAR(500) utf8, nullable.
                    sqlBatch = sqlBatch +
                        "ALTER TABLE sq CHANGE description description VARCHAR(500) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";

                    sqlBatch = sqlBatch +
                        "ALTER TABLE so CHANGE description description VARCHAR(500) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";

                    sqlBatch = sqlBatch +
                        "ALTER TABLE sb CHANGE description description VARCHAR(500) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";

                    sqlBatch = sqlBatch +
                        "ALTER TABLE po CHANGE description description VARCHAR(500) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";

                    sqlBatch = sqlBatch +
                        "ALTER TABLE pi CHANGE description description VARCHAR(500) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";

                    // user.psw becomes VARCHAR(60) utf8, nullable.
                    sqlBatch = sqlBatch +
                        "ALTER TABLE user CHANGE psw psw VARCHAR(60) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";



                    // No length check is needed because every statement above is appended
                    // unconditionally; a negative result ends the method before the column stage.
                    if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                    {
                        return false;
                    }

                    //累计库存成本
                    //stock_io表
                    if (!await MySqlUtil.ExistsAsync(
                      "show columns from stock_io like 'avg_unit_cost_su'"
                      , tran))
                    {

                        // The column checks for this stage run after the first batch has executed.
                        // avg_unit_cost_su is DECIMAL(22,6) with default 0, so existing stock
                        // movements start with a zero average cost.
                        sqlBatch = sqlBatch +
                            "ALTER TABLE stock_io " +
                                    "ADD avg_unit_cost_su " +
                                    "DECIMAL(22, 6) NOT NULL DEFAULT '0';";
                    }

                    //stock_io表
                    if (!await MySqlUtil.ExistsAsync(
                      "show columns from stock_io like 'need_update_purchase_avg_cost'"
                      , tran))
                    {

                        // Both need_update flags default to 1, so every existing stock_io row
                        // starts flagged; is_new defaults to 0.
                        sqlBatch = sqlBatch +
                            "ALTER TABLE stock_io " +
                                    "ADD need_update_purchase_avg_cost " +
                                    "tinyint(4) NOT NULL DEFAULT '1';";
                    }

                    //stock_io表
                    if (!await MySqlUtil.ExistsAsync(
                      "show columns from stock_io like 'need_update_cost_after_now'"
                      , tran))
                    {

                        sqlBatch = sqlBatch +
                            "ALTER TABLE stock_io " +
                                    "ADD need_update_cost_after_now " +
                                    "tinyint(4) NOT NULL DEFAULT '1';";
                    }


                    //stock_io表
                    if (!await MySqlUtil.ExistsAsync("show columns from stock_io like 'is_new'"
                      , tran))
                    {

                        sqlBatch = sqlBatch +
                            "ALTER TABLE stock_io " +
                                    "ADD is_new tinyint(4) NOT NULL DEFAULT '0';";
                    }


                    // A negative result here stops the method before the index pass.
                    if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                    {
                        return false;
                    }

                    // AddIndexV60 runs on the same transaction and shows its own message on an
                    // exception, so its false is passed on without a second message.
                    if (!await AddIndexV60(tran))
                    {
                        return false;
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




        public static async Task<bool> UpdateV62(int intVersionNo, MySqlTransaction tran)
        {
            // Builds one batch of column type changes plus a tax recalculation for some owners,
            // and runs it in one call when the stored version is below 62.
            bool success = false;
            String sqlBatch = "";

            try
            {
                if (intVersionNo < 62)
                {
                    sqlBatch = sqlBatch +
                        "ALTER TABLE customer_supplier CHANGE description description VARCHAR(500) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";


                    // The counters in max_goods_code, max_cs_code and max_barcode become
                    // BIGINT(20) NOT NULL. The two max_cs_code columns and max_barcode also get
                    // default 0; max_goods_code.max_number gets no default.
                    sqlBatch = sqlBatch +
                        "ALTER TABLE max_goods_code CHANGE max_number max_number BIGINT(20) NOT NULL;";

                    sqlBatch = sqlBatch +
                        "ALTER TABLE max_cs_code CHANGE customer_max_number customer_max_number BIGINT(20) NOT NULL DEFAULT '0';";

                    sqlBatch = sqlBatch +
                        "ALTER TABLE max_cs_code CHANGE supplier_max_number supplier_max_number BIGINT(20) NOT NULL DEFAULT '0';";

                    sqlBatch = sqlBatch +
                        "ALTER TABLE max_barcode CHANGE max_number max_number BIGINT(20) NOT NULL DEFAULT '0';";



                    {
                       // Collects every distinct owner_id whose sys_para row has
                       // enabled_taxed_price = 0 into one comma-separated string; GROUP_CONCAT
                       // returns NULL when no row matches.
                       String sql = "select group_concat(DISTINCT owner_id SEPARATOR ',') from sys_para where enabled_taxed_price=0"
                           ;

                       // The raw value passes through gFun.RemoveExtraChar with ',' before use.
                       // The null and length checks below then decide whether any owner qualifies.
                       String ids = gFun.RemoveExtraChar(await MySqlUtil.GetSingleValueAsync(sql, tran), ",");

                        // When no owner qualifies, the three recalculation updates are left out,
                        // while the column changes before and after them still run.
                        if (ids != null && ids.Length > 0)
                        {
                            // Owner ids 3 and 7 arrive as '3,7' and become '(3,7)' for the IN
                            // clauses. For these owners, stock_io, so_detail and sq_detail have
                            // their tax-inclusive columns recomputed, with tax_rate as a
                            // percentage. For example, unit_price 100, price_after_discount 90,
                            // amount 200 and tax_rate 13 give taxed_price 113, taxed_disc_price
                            // 101.7, taxed_amount 226 and tax 26.
                            ids = "(" + ids + ")";
                            //stock_io子表
                            sqlBatch = sqlBatch +
                                "update stock_io set taxed_price=unit_price*(1+tax_rate/100)," +
                                "taxed_disc_price=price_after_discount*(1+tax_rate/100)," +
                                "taxed_amount=amount*(1+tax_rate/100),tax=amount*(tax_rate/100) " +
                                "where owner_id in " +
                                ids + ";";

                            sqlBatch = sqlBatch +
                                "update so_detail set taxed_price=unit_price*(1+tax_rate/100)," +
                                "taxed_disc_price=price_after_discount*(1+tax_rate/100)," +
                                "taxed_amount=amount*(1+tax_rate/100),tax=amount*(tax_rate/100) " +
                                "where owner_id in " +
                                ids + ";";

                            sqlBatch = sqlBatch +
                                "update sq_detail set taxed_price=unit_price*(1+tax_rate/100)," +
                                "taxed_disc_price=price_after_discount*(1+tax_rate/100)," +
                                "taxed_amount=amount*(1+tax_rate/100),tax=amount*(tax_rate/100) " +
                                "where owner_id in " +
                                ids + ";";

                        }

                        
                    }

                    // stock_io.unit_price and discount_rate are restated after the recalculation
                    // in the same batch; discount_rate defaults to 100 for new rows.
                    sqlBatch = sqlBatch +
                        "ALTER TABLE stock_io CHANGE unit_price unit_price DECIMAL(16, 6) NOT NULL DEFAULT '0';";

                    sqlBatch = sqlBatch +
                        "ALTER TABLE stock_io CHANGE discount_rate discount_rate DECIMAL(10, 2) NOT NULL DEFAULT '100';";


                    // NULL conversion rates are set to 1 first because the next statement makes
                    // the column NOT NULL; in the reverse order the ALTER would meet NULL rows.
                    sqlBatch = sqlBatch +
                        "UPDATE goods SET unit_conversion_rate=1 WHERE unit_conversion_rate IS NULL;";

                    sqlBatch = sqlBatch +
                        "ALTER TABLE goods CHANGE unit_conversion_rate unit_conversion_rate DECIMAL(10, 6) NOT NULL DEFAULT '1';";

                    

                    // Always true inside this branch because the first statements are
                    // unconditional; the single call applies everything, and a negative count
                    // yields false.
                    if (sqlBatch.Length > 0)
                    {
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            return false;
                        }
                    }
                }

                // Also reached when the version check skips the step, so an already upgraded
                // database reports success.
                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }

    }
}
