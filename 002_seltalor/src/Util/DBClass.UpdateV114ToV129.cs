/*
 * Brings a MySQL schema forward one release step per method, and each step is gated on the stored
 * version number. A step does its work only when intVersionNo is below its own number (114, 115,
 * 118, 124, 125, 126 or 129); otherwise it just reports success. Most steps probe the schema with
 * MySqlUtil.ExistsAsync, append only the missing ALTER statements to one SQL string, and send that
 * string as a single command, so a step that partly ran before adds only what is still absent.
 * Every query uses the caller's tran, and none of these methods commits or rolls it back. A
 * negative result returns false silently, while an exception is shown in a message box and also
 * yields false.
 */
using MySqlConnector;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace seltalor.Util
{
    partial class DBClass
    {
        /// <summary>
        /// Re-applies MySqlUtil.Password to the root account that may connect from any host. This
        /// happens only for a non-trial, non-cloud server when GetUsername() returns root. At
        /// version 115 or later, or when any condition fails, nothing changes and the method
        /// returns true.
        /// </summary>
        public static async Task<bool> UpdateV115(int intVersionNo, MySqlTransaction tran)
        {
            bool success = false;

            try
            {
                if (intVersionNo < 115)
                {
                    // The DBSever null test comes before IsCloudDB and GetUsername, and &&
                    // short-circuits, so a null server stops the test before either call runs.
                    if (!gVar.gblnIsUsingOnlineTrial  // 必须是 本地化版本
                        && MySqlUtil.DBSever != null
                        && !sysFun.IsCloudDB(MySqlUtil.DBSever)  // 本地
                        && GetUsername().Equals("root")
                        )
                    {
                        // Only the 'root'@'%' account is altered; if no such row exists in
                        // mysql.user, the step still succeeds without touching any account.
                        if (await MySqlUtil.ExistsAsync("SELECT user, host FROM mysql.user  WHERE user = 'root' AND host = '%'", tran))
                        {
                            // The password is bound as the @password parameter rather than spliced
                            // into the SQL text. A negative result returns false before the expiry
                            // statement is tried.
                            if (await MySqlUtil.ExecuteNonQueryAsync("ALTER USER 'root'@'%' IDENTIFIED BY @password", tran, null, new MySqlParameter("@password", MySqlUtil.Password)) < 0) return false;
                            // FLUSH PRIVILEGES follows in the same command so the server reloads
                            // the changed grant tables.
                            if (await MySqlUtil.ExecuteNonQueryAsync("ALTER user 'root'@'%' PASSWORD EXPIRE NEVER; FLUSH PRIVILEGES", tran) < 0) return false; //确保root账户永不过期 避免navicat连接时被过期提示
                        }
                    }
                }

                // Reached when the version is already 115 or higher, when a guard condition fails,
                // or after both ALTER USER commands succeed.
                success = true;
            }
            catch (Exception ex)
            {
                // Any exception from the queries is shown to the user, and the method falls
                // through to return false.
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Retypes two sys_para columns and makes voucher_date in receipt and payment_bill a NOT
        /// NULL DATETIME. It then gives rows stored at midnight a time of day. No statement here is
        /// guarded by an existence probe, so all seven run whenever the version is below 114.
        /// </summary>
        public static async Task<bool> UpdateV114(int intVersionNo, MySqlTransaction tran)
        {
            bool success = false;
            string sqlBatch = "";

            try
            {
                if (intVersionNo < 114)
                {
                    sqlBatch += "ALTER TABLE sys_para CHANGE COLUMN enabled_freight enabled_freight INT NOT NULL DEFAULT 1;";
                    sqlBatch += "ALTER TABLE sys_para CHANGE COLUMN allow_negative_inventory allow_negative_inventory TINYINT(4) NOT NULL DEFAULT 1;";
                    // This second CHANGE of enabled_freight runs after the first one in the same
                    // batch, so the column ends as TINYINT(4) NOT NULL DEFAULT 0.
                    sqlBatch += "ALTER TABLE sys_para CHANGE COLUMN enabled_freight enabled_freight TINYINT(4) NOT NULL DEFAULT 0;";
                    // The column becomes DATETIME before the UPDATE below runs, since the update
                    // writes a time portion that a DATE column would not keep.
                    sqlBatch += "ALTER TABLE receipt CHANGE COLUMN voucher_date voucher_date DATETIME NOT NULL;";
                    // Only rows whose voucher_date time is exactly 00:00:00 change: they keep
                    // their day and take the time of day from created_datetime. For example, a
                    // voucher at 00:00:00 created at 14:30:15 becomes that same day at 14:30:15.
                    // Rows that already carry another time are left alone.
                    sqlBatch += "UPDATE receipt SET voucher_date = STR_TO_DATE(CONCAT(DATE(voucher_date), ' ', TIME(created_datetime)), '%Y-%m-%d %H:%i:%s') WHERE created_datetime IS NOT NULL AND voucher_date IS NOT NULL AND TIME(voucher_date) = '00:00:00';";
                    sqlBatch += "ALTER TABLE payment_bill CHANGE COLUMN voucher_date voucher_date DATETIME NOT NULL;";
                    // Same midnight-to-creation-time rewrite as for receipt, applied to
                    // payment_bill after its column is retyped.
                    sqlBatch += "UPDATE payment_bill SET voucher_date = STR_TO_DATE(CONCAT(DATE(voucher_date), ' ', TIME(created_datetime)), '%Y-%m-%d %H:%i:%s') WHERE created_datetime IS NOT NULL AND voucher_date IS NOT NULL AND TIME(voucher_date) = '00:00:00';";

                    // sqlBatch always holds the seven statements above at this point, so the
                    // command is always sent.
                    if (!string.IsNullOrEmpty(sqlBatch))
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0) return false;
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
        /// Adds production and expiration dates to goods_batch_no, each as a DATE and a VARCHAR(10)
        /// display form. It replaces sys_para.enabled_lot_no with date-related settings and adds an
        /// import column to user. Each column or index is appended only when its probe finds it
        /// absent.
        /// </summary>
        public static async Task<bool> UpdateV118(int intVersionNo, MySqlTransaction tran)
        {
            bool success = false;
            string sqlBatch = "";

            try
            {
                if (intVersionNo < 118)
                {
                    // All probes run before the batch executes, so they see the schema as it was.
                    // The AFTER chain (unit_id, production_date, displayed_production_date,
                    // expiration_date) still works because the batch statements run in the order
                    // they were appended.
                    if (!await MySqlUtil.ExistsAsync("show columns from goods_batch_no like 'production_date'", tran))
                        sqlBatch += "ALTER TABLE goods_batch_no ADD production_date DATE NULL AFTER unit_id;";

                    // The index probe is separate from the column probe, so a table that has the
                    // column but lacks its index gets only the ADD INDEX.
                    if (!await MySqlUtil.ExistsAsync("show index from goods_batch_no where Key_name='production_date'", tran))
                        sqlBatch += "ALTER TABLE goods_batch_no ADD INDEX production_date(production_date ASC);";

                    if (!await MySqlUtil.ExistsAsync("show columns from goods_batch_no like 'displayed_production_date'", tran))
                        sqlBatch += "ALTER TABLE goods_batch_no ADD displayed_production_date VARCHAR(10) NULL AFTER production_date;";

                    if (!await MySqlUtil.ExistsAsync("show columns from goods_batch_no like 'expiration_date'", tran))
                        sqlBatch += "ALTER TABLE goods_batch_no ADD expiration_date DATE NULL AFTER displayed_production_date;";

                    if (!await MySqlUtil.ExistsAsync("show index from goods_batch_no where Key_name='expiration_date'", tran))
                        sqlBatch += "ALTER TABLE goods_batch_no ADD INDEX expiration_date(expiration_date ASC);";

                    if (!await MySqlUtil.ExistsAsync("show columns from goods_batch_no like 'displayed_expiration_date'", tran))
                        sqlBatch += "ALTER TABLE goods_batch_no ADD displayed_expiration_date VARCHAR(10) NULL AFTER expiration_date;";

                    // This check is positive: the column is dropped only when present, so the DROP
                    // cannot fail on a schema that no longer has it.
                    if (await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_lot_no'", tran))
                        sqlBatch += "ALTER TABLE sys_para DROP COLUMN enabled_lot_no;";

                    // The next five sys_para columns chain with AFTER, each placed after the one
                    // added just before it. Their defaults, such as 4 for displayed_year_length
                    // and '.' for expiration_date_separator, are what existing rows receive.
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_production_date'", tran))
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_production_date TINYINT NOT NULL DEFAULT '0' AFTER enabled_batch_no;";

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_expiration_date'", tran))
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_expiration_date TINYINT NOT NULL DEFAULT '0' AFTER enabled_production_date;";

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_gs1_databar_expanded_composite'", tran))
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_gs1_databar_expanded_composite TINYINT NOT NULL DEFAULT '0' AFTER enabled_expiration_date;";

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'displayed_year_length'", tran))
                        sqlBatch += "ALTER TABLE sys_para ADD displayed_year_length TINYINT NOT NULL DEFAULT '4' AFTER enabled_gs1_databar_expanded_composite;";

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'expiration_date_separator'", tran))
                        sqlBatch += "ALTER TABLE sys_para ADD expiration_date_separator VARCHAR(1) NOT NULL DEFAULT '.' AFTER displayed_year_length;";

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'show_day_of_expiration_date'", tran))
                        sqlBatch += "ALTER TABLE sys_para ADD show_day_of_expiration_date TINYINT NOT NULL DEFAULT '0' AFTER expiration_date_separator;";

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'goods_modify_in_batch_when_import'", tran))
                        sqlBatch += "ALTER TABLE user ADD goods_modify_in_batch_when_import TINYINT NOT NULL DEFAULT '0' AFTER goods_import;";

                    // Skipped when every probe found its target, leaving nothing to send.
                    if (!string.IsNullOrEmpty(sqlBatch))
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0) return false;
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
        /// Adds dept_id to both internal stock tables, is_valid to dept, and several columns to
        /// role, each only when missing. Existing role rows get 1 in each new column except
        /// view_min_price, which gets 0.
        /// </summary>
        public static async Task<bool> UpdateV129(int intVersionNo, MySqlTransaction tran)
        {
            bool success = false;
            string sqlBatch = "";

            try
            {
                if (intVersionNo < 129)
                {
                    // dept_id defaults to -1, so every existing internal_stockin and
                    // internal_stockout row holds -1 in it after the change.
                    if (!await MySqlUtil.ExistsAsync("show columns from internal_stockin like 'dept_id'", tran))
                        sqlBatch += "ALTER TABLE internal_stockin ADD dept_id int NOT NULL DEFAULT '-1';";

                    if (!await MySqlUtil.ExistsAsync("show columns from internal_stockout like 'dept_id'", tran))
                        sqlBatch += "ALTER TABLE internal_stockout ADD dept_id int NOT NULL DEFAULT '-1';";

                    if (!await MySqlUtil.ExistsAsync("show columns from role like 'internal_stock_in_out_details_view'", tran))
                        sqlBatch += "ALTER TABLE role ADD internal_stock_in_out_details_view TINYINT NOT NULL DEFAULT '1';";

                    if (!await MySqlUtil.ExistsAsync("show columns from role like 'internal_stock_in_out_details_export'", tran))
                        sqlBatch += "ALTER TABLE role ADD internal_stock_in_out_details_export TINYINT NOT NULL DEFAULT '1';";

                    if (!await MySqlUtil.ExistsAsync("show columns from dept like 'is_valid'", tran))
                        sqlBatch += "ALTER TABLE dept ADD is_valid TINYINT NOT NULL DEFAULT '1';";

                    if (!await MySqlUtil.ExistsAsync("show columns from role like 'dept_view'", tran))
                        sqlBatch += "ALTER TABLE role ADD dept_view TINYINT NOT NULL DEFAULT '1';";

                    if (!await MySqlUtil.ExistsAsync("show columns from role like 'dept_add'", tran))
                        sqlBatch += "ALTER TABLE role ADD dept_add TINYINT NOT NULL DEFAULT '1';";

                    if (!await MySqlUtil.ExistsAsync("show columns from role like 'dept_edit'", tran))
                        sqlBatch += "ALTER TABLE role ADD dept_edit TINYINT NOT NULL DEFAULT '1';";

                    if (!await MySqlUtil.ExistsAsync("show columns from role like 'dept_delete'", tran))
                        sqlBatch += "ALTER TABLE role ADD dept_delete TINYINT NOT NULL DEFAULT '1';";

                    if (!await MySqlUtil.ExistsAsync("show columns from role like 'view_min_price'", tran))
                        sqlBatch += "ALTER TABLE role ADD view_min_price TINYINT NOT NULL DEFAULT '0';";

                    // Length > 0 is equivalent here to the IsNullOrEmpty checks in the other
                    // steps, because sqlBatch starts as an empty string and is only appended to.
                    if (sqlBatch.Length > 0)
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0) return false;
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
        /// Makes enabled_single_row_discount a NOT NULL TINYINT defaulting to 0. It adds
        /// is_tax_inclusive, with default -1, to the sq, so, sb, po and pi tables where that column
        /// is missing.
        /// </summary>
        public static async Task<bool> UpdateV126(int intVersionNo, MySqlTransaction tran)
        {
            bool success = false;
            string sqlBatch = "";

            try
            {
                if (intVersionNo < 126)
                {
                    // This CHANGE COLUMN is unconditional and starts the batch, so a command is
                    // always sent below 126, even when all five is_tax_inclusive columns already
                    // exist.
                    sqlBatch += "ALTER TABLE sys_para CHANGE COLUMN enabled_single_row_discount enabled_single_row_discount TINYINT NOT NULL DEFAULT 0;";

                    // Existing rows of each table get -1 in the new column.
                    if (!await MySqlUtil.ExistsAsync("show columns from sq like 'is_tax_inclusive'", tran))
                        sqlBatch += "ALTER TABLE sq ADD is_tax_inclusive TINYINT NOT NULL DEFAULT '-1';";

                    if (!await MySqlUtil.ExistsAsync("show columns from so like 'is_tax_inclusive'", tran))
                        sqlBatch += "ALTER TABLE so ADD is_tax_inclusive TINYINT NOT NULL DEFAULT '-1';";

                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'is_tax_inclusive'", tran))
                        sqlBatch += "ALTER TABLE sb ADD is_tax_inclusive TINYINT NOT NULL DEFAULT '-1';";

                    if (!await MySqlUtil.ExistsAsync("show columns from po like 'is_tax_inclusive'", tran))
                        sqlBatch += "ALTER TABLE po ADD is_tax_inclusive TINYINT NOT NULL DEFAULT '-1';";

                    if (!await MySqlUtil.ExistsAsync("show columns from pi like 'is_tax_inclusive'", tran))
                        sqlBatch += "ALTER TABLE pi ADD is_tax_inclusive TINYINT NOT NULL DEFAULT '-1';";

                    if (!string.IsNullOrEmpty(sqlBatch))
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0) return false;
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
        /// Adds sys_para.is_purchase_price_tax_inclusive and indexes on stock_io, sb, goods and
        /// goods_initial. Indexes are probed by Key_name only, so an existing index with that name
        /// is skipped whatever its columns are.
        /// </summary>
        public static async Task<bool> UpdateV125(int intVersionNo, MySqlTransaction tran)
        {
            bool success = false;
            string sqlBatch = "";

            try
            {
                if (intVersionNo < 125)
                {
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'is_purchase_price_tax_inclusive'", tran))
                        sqlBatch += "ALTER TABLE sys_para ADD is_purchase_price_tax_inclusive TINYINT NOT NULL DEFAULT '1';";

                    // Column order in a composite index matters in MySQL: this one serves lookups
                    // that fix owner_id, warehouse_id and goods_id and then filter or sort on
                    // voucher_date.
                    if (!await MySqlUtil.ExistsAsync("show index from stock_io where Key_name='index_owner_warehouse_goods_date_cost'", tran))
                        sqlBatch += "ALTER TABLE stock_io ADD INDEX index_owner_warehouse_goods_date_cost(owner_id,warehouse_id,goods_id,voucher_date,avg_unit_cost_su);";

                    if (!await MySqlUtil.ExistsAsync("show index from stock_io where Key_name='index_soid_type_id'", tran))
                        sqlBatch += "ALTER TABLE stock_io ADD INDEX index_soid_type_id(soid,voucher_type_id,voucher_id);";

                    if (!await MySqlUtil.ExistsAsync("show index from stock_io where Key_name='index_owner_type_date_wh'", tran))
                        sqlBatch += "ALTER TABLE stock_io ADD INDEX index_owner_type_date_wh(owner_id, voucher_type_id, voucher_date,warehouse_id);";

                    if (!await MySqlUtil.ExistsAsync("show index from sb where Key_name='index_sb_owner_valid_date'", tran))
                        sqlBatch += "ALTER TABLE sb ADD INDEX index_sb_owner_valid_date(owner_id, is_valid, voucher_date,sbid);";

                    if (!await MySqlUtil.ExistsAsync("show index from sb where Key_name='sales_id'", tran))
                        sqlBatch += "ALTER TABLE sb ADD INDEX sales_id(sales_id);";

                    if (!await MySqlUtil.ExistsAsync("show index from sb where Key_name='created_by'", tran))
                        sqlBatch += "ALTER TABLE sb ADD INDEX created_by(created_by);";

                    if (!await MySqlUtil.ExistsAsync("show index from goods where Key_name='index_owner_valid_code'", tran))
                        sqlBatch += "ALTER TABLE goods ADD INDEX index_owner_valid_code(owner_id, is_valid, goods_code);";

                    if (!await MySqlUtil.ExistsAsync("show index from goods where Key_name='small_unit_id'", tran))
                        sqlBatch += "ALTER TABLE goods ADD INDEX small_unit_id(small_unit_id);";

                    if (!await MySqlUtil.ExistsAsync("show index from goods where Key_name='big_unit_id'", tran))
                        sqlBatch += "ALTER TABLE goods ADD INDEX big_unit_id(big_unit_id);";

                    if (!await MySqlUtil.ExistsAsync("show index from goods where Key_name='brand_id'", tran))
                        sqlBatch += "ALTER TABLE goods ADD INDEX brand_id(brand_id);";

                    if (!await MySqlUtil.ExistsAsync("show index from goods_initial where Key_name='index_owner_goods_id_warehouse_id'", tran))
                        sqlBatch += "ALTER TABLE goods_initial ADD INDEX index_owner_goods_id_warehouse_id(owner_id, goods_id, warehouse_id);";

                    // Skipped when every column and index already exists.
                    if (!string.IsNullOrEmpty(sqlBatch))
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0) return false;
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
        /// Resets default prefixes in voucher_no_start_letter, adds employee fields, removes the
        /// lot-number table and column, and widens goods udf1 to udf5. When no role table exists,
        /// it also derives one from user. Everything goes into one batch except the role table
        /// copy, which runs at once because later probes read the new table.
        /// </summary>
        public static async Task<bool> UpdateV124(int intVersionNo, MySqlTransaction tran)
        {
            bool success = false;
            string sqlBatch = "";
            try
            {
                if (intVersionNo < 124)
                {
                    // These eight statements are unconditional. Each keeps the column name and
                    // sets VARCHAR(5) NOT NULL with a new default; changing a DEFAULT leaves
                    // values already stored in existing rows as they are.
                    sqlBatch += "ALTER TABLE voucher_no_start_letter CHANGE COLUMN pi pi VARCHAR(5) NOT NULL DEFAULT 'PR' COMMENT '采购入库单';";
                    sqlBatch += "ALTER TABLE voucher_no_start_letter CHANGE COLUMN pi_return pi_return VARCHAR(5) NOT NULL DEFAULT 'RT' COMMENT '采购退货单';";
                    sqlBatch += "ALTER TABLE voucher_no_start_letter CHANGE COLUMN internal_stockin internal_stockin VARCHAR(5) NOT NULL DEFAULT 'IGR' COMMENT '内部入库单';";
                    sqlBatch += "ALTER TABLE voucher_no_start_letter CHANGE COLUMN internal_stockout internal_stockout VARCHAR(5) NOT NULL DEFAULT 'IGI' COMMENT '内部出库单';";
                    sqlBatch += "ALTER TABLE voucher_no_start_letter CHANGE COLUMN receipt receipt VARCHAR(5) NOT NULL DEFAULT 'RCPT' COMMENT '收款单';";
                    sqlBatch += "ALTER TABLE voucher_no_start_letter CHANGE COLUMN payment_bill payment_bill VARCHAR(5) NOT NULL DEFAULT 'PV' COMMENT '付款单';";
                    sqlBatch += "ALTER TABLE voucher_no_start_letter CHANGE COLUMN stock_count stock_count VARCHAR(5) NOT NULL DEFAULT 'IA' COMMENT '盘点单';";
                    sqlBatch += "ALTER TABLE voucher_no_start_letter CHANGE COLUMN goods_transfer goods_transfer VARCHAR(5) NOT NULL DEFAULT 'IT' COMMENT '调拨单';";

                    // The four employee columns are nullable with a NULL default, so existing
                    // employees get NULL in each.
                    if (!await MySqlUtil.ExistsAsync("show columns from employee like 'date_of_birth'", tran))
                        sqlBatch += "ALTER TABLE employee ADD date_of_birth DATETIME NULL DEFAULT NULL;";
                    if (!await MySqlUtil.ExistsAsync("show columns from employee like 'date_of_joining'", tran))
                        sqlBatch += "ALTER TABLE employee ADD date_of_joining DATETIME NULL DEFAULT NULL;";
                    if (!await MySqlUtil.ExistsAsync("show columns from employee like 'date_of_resignation'", tran))
                        sqlBatch += "ALTER TABLE employee ADD date_of_resignation DATETIME NULL DEFAULT NULL;";
                    if (!await MySqlUtil.ExistsAsync("show columns from employee like 'bank_account'", tran))
                        sqlBatch += "ALTER TABLE employee ADD bank_account VARCHAR(200) NULL DEFAULT NULL;";

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_goods_details'", tran))
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_goods_details TINYINT NOT NULL DEFAULT '1';";

                    // Both drops are guarded by positive checks, so they are appended only when
                    // the table or column is present.
                    if (await MySqlUtil.ExistsAsync("show tables like 'goods_lot_no'", tran))
                        sqlBatch += "DROP TABLE goods_lot_no;";

                    if (await MySqlUtil.ExistsAsync("show columns from goods like 'enabled_lot_no'", tran))
                        sqlBatch += "ALTER TABLE goods DROP COLUMN enabled_lot_no;";

                    // One ALTER with five CHANGE clauses makes udf1 through udf5 nullable
                    // VARCHAR(200); udf5 is the only one given no COMMENT.
                    sqlBatch += "ALTER TABLE goods CHANGE COLUMN udf1 udf1 VARCHAR(200) NULL DEFAULT NULL COMMENT '自定义1',CHANGE COLUMN udf2 udf2 VARCHAR(200) NULL DEFAULT NULL COMMENT '自定义2',CHANGE COLUMN udf3 udf3 VARCHAR(200) NULL DEFAULT NULL COMMENT '自定义3',CHANGE COLUMN udf4 udf4 VARCHAR(200) NULL DEFAULT NULL COMMENT '自定义4',CHANGE COLUMN udf5 udf5 VARCHAR(200) NULL DEFAULT NULL;";

                    // The role migration runs only when no role table exists, which also keeps a
                    // rerun from copying users a second time.
                    if (!await MySqlUtil.ExistsAsync("show tables like 'role'", tran))
                    {
                        // CREATE TABLE LIKE copies user's columns and keys, and INSERT SELECT *
                        // copies every user row, so each role row starts with its user's id. This
                        // runs immediately rather than in the batch because the next probe needs
                        // the table to exist.
                        if (await MySqlUtil.ExecuteNonQueryAsync("CREATE TABLE role LIKE user; INSERT INTO role SELECT * FROM user;", tran) < 0) return false;
                        // If user already has role_id, the copy has it too. Dropping it first
                        // frees the name for renaming user_id to role_id, and the batch keeps that
                        // order.
                        if (await MySqlUtil.ExistsAsync("show columns from role like 'role_id'", tran))
                            sqlBatch += "ALTER TABLE role DROP COLUMN role_id;";
                        // user_id is renamed to role_id with AUTO_INCREMENT, so the copied ids
                        // carry over; username and fullname become description and role_name.
                        sqlBatch += "ALTER TABLE role CHANGE COLUMN user_id role_id INT NOT NULL AUTO_INCREMENT,CHANGE COLUMN username description VARCHAR(255) NULL,CHANGE COLUMN fullname role_name VARCHAR(100) NOT NULL;";
                        // Drops the copied columns listed here, leaving role with its id, name,
                        // description and the rest of the columns inherited from user.
                        sqlBatch += "ALTER TABLE role DROP COLUMN is_buyer,DROP COLUMN is_sales_man,DROP COLUMN remark,DROP COLUMN email,DROP COLUMN mobile,DROP COLUMN forbid_login,DROP COLUMN on_job,DROP COLUMN is_admin,DROP COLUMN psw;";

                        // This probe sees user as it was, since the batch has not run yet. When
                        // role_id is missing, it is added with default 0 and filled on the next
                        // line.
                        if (!await MySqlUtil.ExistsAsync("show columns from user like 'role_id'", tran))
                        {
                            sqlBatch += "ALTER TABLE user ADD role_id int NOT NULL DEFAULT '0' AFTER psw;";
                            // Links each user to the role copied from its own row: a user with
                            // user_id 7 gets role_id 7, matching role row 7. Users whose role_id
                            // is already non-zero keep it.
                            sqlBatch += "UPDATE user SET role_id=user_id WHERE role_id=0;";
                        }
                    }

                    // The batch is never empty here, because the voucher prefix and udf statements
                    // are always appended.
                    if (!string.IsNullOrEmpty(sqlBatch))
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0) return false;
                }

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
