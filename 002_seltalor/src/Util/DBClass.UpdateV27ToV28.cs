/*
 * Brings a MySQL database schema up to versions 27 and 28 by creating tables, adding columns and
 * redefining column types. Each method checks the current schema with MySqlUtil.ExistsAsync inside
 * the caller's transaction. It collects the missing DDL, plus a set of unconditional column
 * redefinitions, into one semicolon-separated string and sends it in a single
 * MySqlUtil.ExecuteNonQueryAsync call. All checks run before the batch executes, so they see the
 * old schema, and later statements in a batch may rely on columns created earlier in it. UpdateV28
 * places a stock_io column after pisition_id, which UpdateV27 adds, so version 27 has to be
 * applied first.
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
        /// Does nothing and returns true when intVersionNo is already 27 or higher. Otherwise it
        /// builds and runs the version 27 batch. It returns false when the batch call reports a
        /// negative result or when any step throws.
        /// </summary>
        public static async Task<bool> UpdateV27(MySqlTransaction tran, int intVersionNo) 
        {
            // Stays false unless the method reaches the end of the try block, so every exception
            // path returns false.
            bool success = false;
            // Accumulates every statement for one round trip. Each piece ends with a semicolon so
            // the pieces join into a valid multi-statement command.
            string sqlBatch  = "";
            try
            {
                // Guards the whole upgrade. A database reporting version 27 skips straight to
                // success, even if some of these changes are absent from its schema.
                if (intVersionNo < 27)
                {
                    //补丁1231
                    if (!await MySqlUtil.ExistsAsync("show columns from rows_each_page like 'rows_of_show'", tran))
                    {
                        // Adding the column with a default fills existing rows with 20 only for a
                        // moment. The next statement overwrites that value.
                        sqlBatch += "ALTER TABLE `rows_each_page` ADD `rows_of_show` INT UNSIGNED NULL DEFAULT '20';";
                        // Must follow the ALTER in the same batch because it reads the new column.
                        // Each existing row's rows_of_show becomes a copy of its rows value, so a
                        // row with rows = 50 gets 50 rather than the default 20.
                        sqlBatch += "UPDATE `rows_each_page` SET `rows_of_show` = `rows`;";
                        // Adds an owner_id -1 row with 500 in both counts, but only when no row
                        // already has rows_of_show = 500. Reruns therefore do not stack duplicate
                        // 500 rows.
                        sqlBatch += "INSERT INTO `rows_each_page` (`owner_id`, `id`, `rows`, `rows_of_show`) SELECT '-1', NULL, '500', '500' WHERE NOT EXISTS (SELECT 1 FROM rows_each_page WHERE rows_of_show=500);";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sq like 'subtotal'", tran))
                    {
                        // Placed after total_qty. The UPDATE that follows seeds every existing
                        // quote's subtotal from its total_amount, so old rows start with subtotal
                        // equal to total.
                        sqlBatch += "ALTER TABLE sq ADD subtotal DECIMAL(16,6) NOT NULL DEFAULT '0' AFTER total_qty;";
                        sqlBatch += "UPDATE sq SET subtotal = total_amount;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sq like 'other_fees'", tran))
                    {
                        // Positioned after subtotal. If subtotal was missing, its ALTER was
                        // appended earlier in this same batch, so the column exists by the time
                        // this statement runs.
                        sqlBatch += "ALTER TABLE `sq` ADD `other_fees` DECIMAL(16,6) NOT NULL DEFAULT '0' AFTER `subtotal`;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sq like 'tax'", tran))
                    {
                        // Relies on tax_rate already existing, because the check only looks for
                        // tax.
                        sqlBatch += "ALTER TABLE `sq` ADD `tax` DECIMAL(16,6) NOT NULL DEFAULT '0' AFTER `tax_rate`;";
                    }

                    // Appended on every run below version 27. Redefining a column to the type it
                    // already has leaves it unchanged, so repeating this is harmless.
                    sqlBatch += "ALTER TABLE `sq` CHANGE `tax_rate` `tax_rate` DECIMAL(10,2) UNSIGNED NOT NULL DEFAULT '0';";

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sa_view'", tran))
                    {
                        // The sa_ columns chain their positions: sa_add goes after sa_view,
                        // sa_edit after sa_add, and sa_delete after sa_edit. Their append order
                        // must stay the same for a database missing all four. sa_view defaults to
                        // 1 and the other three to 0.
                        sqlBatch += "ALTER TABLE `user` ADD `sa_view` TINYINT(4) NOT NULL DEFAULT '1' AFTER `ep_export`;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sa_add'", tran))
                    {
                        sqlBatch += "ALTER TABLE `user` ADD `sa_add` TINYINT(4) NOT NULL DEFAULT '0' AFTER `sa_view`;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sa_edit'", tran))
                    {
                        sqlBatch += "ALTER TABLE `user` ADD `sa_edit` TINYINT(4) NOT NULL DEFAULT '0' AFTER `sa_add`;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sa_delete'", tran))
                    {
                        sqlBatch += "ALTER TABLE `user` ADD `sa_delete` TINYINT(4) NOT NULL DEFAULT '0' AFTER `sa_edit`;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show tables like 'max_cs_code'", tran))
                    {
                        // Only the table's existence is checked, so an existing max_cs_code keeps
                        // whatever columns it already has.
                        sqlBatch += "CREATE TABLE IF NOT EXISTS max_cs_code (row_id int(11) NOT NULL,owner_id int(11) NOT NULL,customer_max_number int(11) NOT NULL DEFAULT '0',supplier_max_number int(11) NOT NULL DEFAULT '0') ENGINE = InnoDB AUTO_INCREMENT = 1 DEFAULT CHARSET = utf8;";
                        // MySQL only allows AUTO_INCREMENT on an indexed column. The primary key
                        // therefore has to be added before the MODIFY on the next line.
                        sqlBatch += "ALTER TABLE max_cs_code ADD PRIMARY KEY(row_id);";
                        sqlBatch += "ALTER TABLE max_cs_code MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1;";
                    }

                    //无影响的修改
                    sqlBatch += "ALTER TABLE customer_supplier_addr CHANGE remark remark VARCHAR(100) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";

                    if (!await MySqlUtil.ExistsAsync("show columns from customer_supplier like 'cs_code'", tran))
                    {
                        // Needs cs_name to exist for the AFTER clause. Existing customers and
                        // suppliers get NULL codes.
                        sqlBatch += "ALTER TABLE customer_supplier ADD cs_code VARCHAR(30) NULL DEFAULT NULL AFTER cs_name;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'stock_statistics_export'", tran))
                    {
                        // Placed after stock_statistics_view, which this batch does not create, so
                        // that column must already be present.
                        sqlBatch += "ALTER TABLE user ADD stock_statistics_export TINYINT NOT NULL DEFAULT '1' AFTER stock_statistics_view;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'stock_in_out_summary_report_view'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD stock_in_out_summary_report_view TINYINT NOT NULL DEFAULT '1';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'stock_in_out_summary_report_export'", tran))
                    {
                        //补丁1230
                        sqlBatch += "ALTER TABLE user ADD stock_in_out_summary_report_export TINYINT NOT NULL DEFAULT '1';";
                    }

                    //补丁1231
                    sqlBatch += "ALTER TABLE user MODIFY COLUMN goods_export tinyint(4) NOT NULL DEFAULT 0 ,MODIFY COLUMN customer_export tinyint(4) NOT NULL DEFAULT 0 ,MODIFY COLUMN supplier_export tinyint(4) NOT NULL DEFAULT 0;";

                    if (!await MySqlUtil.ExistsAsync("show columns from owner like 'restricted_qty_of_goods'", tran))
                    {
                        // A new column with a default fills existing owner rows with that value.
                        // Each current owner ends up with 200 goods, 2 users and 1 warehouse in
                        // these three columns.
                        sqlBatch += "ALTER TABLE owner ADD COLUMN restricted_qty_of_goods int NULL DEFAULT 200;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from owner like 'restricted_qty_of_user'", tran))
                    {
                        sqlBatch += "ALTER TABLE owner ADD COLUMN restricted_qty_of_user int NULL DEFAULT 2;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from owner like 'restricted_qty_of_warehouse'", tran))
                    {
                        sqlBatch += "ALTER TABLE owner ADD COLUMN restricted_qty_of_warehouse int NULL DEFAULT 1;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_multiple_spec'", tran))
                    {
                        // Existing sys_para rows get 1 here, while rows added later without a
                        // value also get 1.
                        sqlBatch += "ALTER TABLE sys_para ADD COLUMN enabled_multiple_spec TINYINT(4) NOT NULL DEFAULT 1;";
                    }

                    //更改total_amount、subtotal、paid等金额字段的小数位数为6
                    sqlBatch += "ALTER TABLE customer_supplier CHANGE discount_rate_percentage discount_rate_percentage DECIMAL(5,2) NOT NULL DEFAULT '100' COMMENT '单位：百分比';";
                    // The money columns move to DECIMAL(22,6): 16 integer digits and 6 decimals.
                    // For example, 1234567890123456.123456 fits, while the earlier DECIMAL(16,6)
                    // stops at 10 integer digits. These statements run on every upgrade below
                    // version 27.
                    sqlBatch += "ALTER TABLE customer_supplier CHANGE initial_due initial_due DECIMAL(22,6) NOT NULL DEFAULT '0' COMMENT '初始应收款';";
                    sqlBatch += "ALTER TABLE expense CHANGE total_amount total_amount DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE goods CHANGE initial_amount initial_amount DECIMAL(22,6) NOT NULL DEFAULT '0' COMMENT '初始总金额';";
                    sqlBatch += "ALTER TABLE goods_initial CHANGE initial_amount initial_amount DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE income CHANGE total_amount total_amount DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE money_io CHANGE amount amount DECIMAL(22,6) NOT NULL DEFAULT '0' COMMENT '金额';";
                    sqlBatch += "ALTER TABLE money_io CHANGE paid paid DECIMAL(22,6) NOT NULL DEFAULT '0' COMMENT '本次已收/已付';";
                    sqlBatch += "ALTER TABLE money_io CHANGE due_added due_added DECIMAL(22,6) NOT NULL COMMENT '应收/应付增加';";
                    sqlBatch += "ALTER TABLE payment_bill CHANGE total_amount total_amount DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE pi CHANGE total_amount total_amount DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE pi CHANGE total_amount_after_discount total_amount_after_discount DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE pi CHANGE discount_rate_for_whole discount_rate_for_whole DECIMAL(10,2) NOT NULL DEFAULT '100';";
                    sqlBatch += "ALTER TABLE pi CHANGE this_payment this_payment DECIMAL(22,6) NOT NULL DEFAULT '0' COMMENT '本次付款';";
                    sqlBatch += "ALTER TABLE po CHANGE total_amount total_amount DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE po CHANGE total_amount_after_discount total_amount_after_discount DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE po CHANGE discount_rate_for_whole discount_rate_for_whole DECIMAL(10,2) NOT NULL DEFAULT '100';";
                    sqlBatch += "ALTER TABLE po CHANGE deposit deposit DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE po_detail CHANGE amount amount DECIMAL(22,6) NOT NULL COMMENT '金额';";
                    sqlBatch += "ALTER TABLE po_detail_merge CHANGE amount amount DECIMAL(22,6) NOT NULL COMMENT '金额';";
                    sqlBatch += "ALTER TABLE receipt CHANGE total_amount total_amount DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE sb CHANGE total_amount total_amount DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE sb CHANGE total_amount_after_discount total_amount_after_discount DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE sb CHANGE discount_rate_for_whole discount_rate_for_whole DECIMAL(10,2) NOT NULL DEFAULT '100';";
                    sqlBatch += "ALTER TABLE sb CHANGE this_collection this_collection DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE so CHANGE total_amount total_amount DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE so CHANGE total_amount_after_discount total_amount_after_discount DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE so CHANGE discount_rate_for_whole discount_rate_for_whole DECIMAL(10,2) NULL DEFAULT '100';";
                    sqlBatch += "ALTER TABLE so CHANGE deposit deposit DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE so_detail CHANGE discount_rate discount_rate DECIMAL(10,2) NULL DEFAULT '100';";
                    sqlBatch += "ALTER TABLE so_detail CHANGE amount amount DECIMAL(22,6) NOT NULL DEFAULT '0' COMMENT '金额';";
                    // The sq columns tax, subtotal and other_fees may have been added earlier in
                    // this same batch as DECIMAL(16,6). These statements widen them to
                    // DECIMAL(22,6) right after, so new and old databases end with the same type.
                    sqlBatch += "ALTER TABLE sq CHANGE tax tax DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE sq CHANGE subtotal subtotal DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE sq CHANGE other_fees other_fees DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE sq CHANGE total_amount total_amount DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE sq CHANGE total_amount_after_discount total_amount_after_discount DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE sq CHANGE discount_rate_for_whole discount_rate_for_whole DECIMAL(10,2) NULL DEFAULT '100';";
                    sqlBatch += "ALTER TABLE sq_detail CHANGE amount amount DECIMAL(22,6) NOT NULL COMMENT '金额';";
                    sqlBatch += "ALTER TABLE stock_count CHANGE total_amount total_amount DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    sqlBatch += "ALTER TABLE stock_io CHANGE amount amount DECIMAL(22,6) NOT NULL DEFAULT '0' COMMENT '金额';";

                    //补丁1239
                    if (!await MySqlUtil.ExistsAsync("show tables like 'goods_batch_no'", tran))
                    {
                        // Builds the batch table with a plain row id. The key and auto-increment
                        // follow on the next two lines in the order MySQL requires.
                        sqlBatch += "CREATE TABLE goods_batch_no ( batch_id int(11) NOT NULL, owner_id int(11) NOT NULL, goods_id int(11) NOT NULL, batch_no varchar(50) DEFAULT NULL, production_date date DEFAULT NULL, shelf_life int(11) DEFAULT NULL, unit_id tinyint(4) NOT NULL DEFAULT 0, expiration_date date DEFAULT NULL, warning_days int(11) DEFAULT NULL) ENGINE = InnoDB DEFAULT CHARSET = utf8;";
                        sqlBatch += "ALTER TABLE goods_batch_no ADD PRIMARY KEY(batch_id);";
                        sqlBatch += "ALTER TABLE goods_batch_no MODIFY batch_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from goods_initial like 'batch_id'", tran))
                    {
                        // Existing opening-stock rows get -1 in batch_id. The same default is used
                        // for stock_io below.
                        sqlBatch += "ALTER TABLE goods_initial ADD batch_id INT NOT NULL DEFAULT -1;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from stock_io like 'batch_id'", tran))
                    {
                        sqlBatch += "ALTER TABLE stock_io ADD batch_id INT NOT NULL DEFAULT -1;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_batch_no'", tran))
                    {
                        // Needs enabled_double_units to exist in sys_para, which this batch does
                        // not add.
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_batch_no TINYINT(4) NOT NULL DEFAULT 0 AFTER enabled_double_units;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from goods like 'enabled_batch_no'", tran))
                    {
                        sqlBatch += "ALTER TABLE goods ADD enabled_batch_no TINYINT(4) NOT NULL DEFAULT 0;";
                    }


                    //补丁1243
                    if (!await MySqlUtil.ExistsAsync("show tables like 'goods_position'", tran))
                    {
                        // Created with the same three-step pattern: table, then primary key, then
                        // auto-increment on that key.
                        sqlBatch += "CREATE TABLE goods_position(position_id int(11) NOT NULL,position varchar(50) DEFAULT NULL,owner_id int(11) NOT NULL,warehouse_id int(11) NOT NULL,floor_no int(11) NOT NULL,status_id tinyint(4) NOT NULL DEFAULT 0,remark varchar(50) DEFAULT NULL) ENGINE = InnoDB DEFAULT CHARSET = utf8;";
                        sqlBatch += "ALTER TABLE goods_position ADD PRIMARY KEY(position_id);";
                        sqlBatch += "ALTER TABLE goods_position MODIFY position_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show tables like 'warehouse_pic'", tran))
                    {
                        // warehouse_id is the primary key with no auto-increment. Rows must be
                        // inserted with an explicit warehouse id, and there can be at most one
                        // picture row per id.
                        sqlBatch += "CREATE TABLE warehouse_pic(warehouse_id int(11) NOT NULL,owner_id int(11) NOT NULL,small_pic mediumblob DEFAULT NULL,big_pic mediumblob DEFAULT NULL) ENGINE = InnoDB DEFAULT CHARSET = utf8;";
                        sqlBatch += "ALTER TABLE warehouse_pic ADD PRIMARY KEY(warehouse_id);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from stock_io like 'pisition_id'", tran))
                    {
                        // UpdateV28 positions unit_price_freight after this pisition_id column, so
                        // this column must exist before that method runs.
                        sqlBatch += "ALTER TABLE stock_io ADD pisition_id INT NOT NULL DEFAULT -1;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'batch_no_list_view'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD batch_no_list_view TINYINT NOT NULL DEFAULT 1;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'batch_no_list_export'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD batch_no_list_export TINYINT NOT NULL DEFAULT 1;";
                    }


                    //补丁1245
                    //18248 - 新建数据表 - max_employee_code（员工最大编号）
                    if (!await MySqlUtil.ExistsAsync("show tables like 'max_employee_code'", tran))
                    {
                        // Follows the same create, key, auto-increment sequence as max_cs_code,
                        // with a single max_number counter.
                        sqlBatch += "CREATE TABLE IF NOT EXISTS max_employee_code (row_id int(11) NOT NULL,owner_id int(11) NOT NULL,max_number int(11) NOT NULL DEFAULT '0') ENGINE = InnoDB AUTO_INCREMENT = 1 DEFAULT CHARSET = utf8;";
                        sqlBatch += "ALTER TABLE max_employee_code ADD PRIMARY KEY(row_id);";
                        sqlBatch += "ALTER TABLE max_employee_code MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1;";
                    }
                    //18249 - 新建数据表 - employee（员工）
                    bool employeeTableExists = await MySqlUtil.ExistsAsync("show tables like 'employee'", tran);
                    // The result of the check is kept in employeeTableExists because the
                    // related_user_id check below needs to know whether the table predates this
                    // batch.
                    if (!employeeTableExists)
                    {
                        // The new table already includes related_user_id, so a freshly created
                        // employee table never needs the later ADD.
                        sqlBatch += "CREATE TABLE employee ( row_id int(11) NOT NULL, owner_id int(11) NOT NULL, code varchar(30) DEFAULT NULL, fullname varchar(50) NOT NULL, dept_id int(11) NOT NULL DEFAULT -1, mobile varchar(30) DEFAULT NULL, email varchar(100) DEFAULT NULL, remark varchar(100) DEFAULT NULL, on_job tinyint(3) NOT NULL DEFAULT 1, is_salesperson tinyint(3) UNSIGNED NOT NULL DEFAULT 1, is_buyer tinyint(3) UNSIGNED NOT NULL DEFAULT 1, is_payer tinyint(3) UNSIGNED NOT NULL DEFAULT 1, is_payee tinyint(3) UNSIGNED NOT NULL DEFAULT 1, related_user_id int(11) NOT NULL DEFAULT -1, created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP) ENGINE = InnoDB DEFAULT CHARSET = utf8;";
                        sqlBatch += "ALTER TABLE employee ADD PRIMARY KEY(row_id);";
                        // Auto-increment is set before the copy. Explicit row_id values inserted
                        // next move InnoDB's counter past the highest copied id, so new employees
                        // do not collide with the copied ones.
                        sqlBatch += "ALTER TABLE employee MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1;";
                        // Seeds one employee per existing user, reusing user_id both as row_id and
                        // as related_user_id. This links each seeded employee back to its user.
                        sqlBatch += "INSERT INTO employee(row_id,owner_id,fullname,on_job,mobile,related_user_id) SELECT user_id,owner_id,fullname,on_job,mobile,user_id FROM user;";
                        // Must run after the copy. Users with on_job = 0 are removed from user but
                        // survive as employee rows.
                        sqlBatch += "DELETE FROM user WHERE on_job=0;";
                    }
                    // Only probes related_user_id when the table existed before this batch. For a
                    // table created in the same batch, the probe would still see no column and
                    // append a duplicate ADD.
                    if (employeeTableExists && !await MySqlUtil.ExistsAsync("show columns from employee like 'related_user_id'", tran))
                    {
                        sqlBatch += "ALTER TABLE employee ADD related_user_id INT NOT NULL DEFAULT -1 AFTER is_payee;";
                    }

                    //18251 - 更改数据表 - user（登录用户）
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'employee_view'", tran))
                    {
                        // Viewing employees defaults to 1 for existing users, while add, edit and
                        // delete below default to 0.
                        sqlBatch += "ALTER TABLE user ADD employee_view TINYINT NOT NULL DEFAULT 1;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'employee_add'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD employee_add TINYINT NOT NULL DEFAULT 0;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'employee_edit'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD employee_edit TINYINT NOT NULL DEFAULT 0;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'employee_delete'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD employee_delete TINYINT NOT NULL DEFAULT 0;";
                    }

                    //18252 - 新建数据表 - dept（部门）
                    if (!await MySqlUtil.ExistsAsync("show tables like 'dept'", tran))
                    {
                        // The department table uses the same table, key, auto-increment order.
                        // dept_id matches the employee.dept_id default of -1 only by convention in
                        // the data, not by a foreign key.
                        sqlBatch += "CREATE TABLE dept (dept_id int(11) NOT NULL,dept_name varchar(50) DEFAULT NULL,owner_id int(11) NOT NULL) ENGINE = InnoDB DEFAULT CHARSET = utf8;";
                        sqlBatch += "ALTER TABLE dept ADD PRIMARY KEY(dept_id);";
                        sqlBatch += "ALTER TABLE dept MODIFY dept_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1;";
                    }

                    // Widens category and goods names to 200 characters on every upgrade below
                    // version 27. Existing values keep their content.
                    sqlBatch += "ALTER TABLE goods_category CHANGE category_name category_name VARCHAR(200) CHARACTER SET utf8 COLLATE utf8_general_ci NOT NULL;";
                    sqlBatch += "ALTER TABLE goods CHANGE goods_name goods_name VARCHAR(200) CHARACTER SET utf8 COLLATE utf8_general_ci NOT NULL;";

                    // Skips the database call when nothing was appended.
                    if (sqlBatch.Length > 0)
                    {
                        // Runs the whole batch in the caller's transaction. MySQL commits CREATE
                        // and ALTER statements implicitly, so statements that already ran are not
                        // undone if the transaction is later rolled back.
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            // A negative result from MySqlUtil.ExecuteNonQueryAsync counts as
                            // failure. It returns false without showing a message, unlike the
                            // exception path.
                            return false;
                        }
                    }
                }
                // Reached both when the batch ran and when the version gate skipped all work.
                success = true;
            }
            catch (Exception ex)
            {
                // Any exception, whether from a schema check or from the batch, is shown to the
                // user and converted into a false result.
                MessageBox.Show(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Applies the version 28 freight changes the same way UpdateV27 applies its changes. It
        /// returns true when intVersionNo is already 28 or higher, and false on a negative batch
        /// result or an exception.
        /// </summary>
        public static async Task<bool> UpdateV28(MySqlTransaction tran, int intVersionNo)
        {
            bool success = false;
            string sqlBatch = "";
            try
            {
                // Only databases below version 28 get these changes. The first stock_io ALTER
                // depends on pisition_id from the version 27 step.
                if (intVersionNo < 28)
                {

                    //补丁1236
                    //运费功能
                    if (!await MySqlUtil.ExistsAsync("show columns from stock_io like 'unit_price_freight'", tran))
                    {
                        // Unit freight uses DECIMAL(16,6) while the freight totals below use
                        // DECIMAL(22,6). Existing movements start with 0 freight.
                        sqlBatch += "ALTER TABLE stock_io ADD unit_price_freight DECIMAL(16,6) NOT NULL DEFAULT '0' AFTER pisition_id;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from stock_io like 'amount_freight'", tran))
                    {
                        // Chained after unit_price_freight. If both are missing, the earlier ALTER
                        // in this batch creates the anchor column first.
                        sqlBatch += "ALTER TABLE stock_io ADD amount_freight DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER unit_price_freight;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from stock_io like 'shipping_company_id'", tran))
                    {
                        sqlBatch += "ALTER TABLE stock_io ADD shipping_company_id INT NOT NULL DEFAULT '-1';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from stock_io like 'tracking_no'", tran))
                    {
                        // Requires shipping_company_id, which is either already present or added
                        // just above in the same batch.
                        sqlBatch += "ALTER TABLE stock_io ADD tracking_no VARCHAR(50) NULL DEFAULT NULL AFTER shipping_company_id;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from stock_io like 'paid_freight'", tran))
                    {
                        sqlBatch += "ALTER TABLE stock_io ADD paid_freight DECIMAL(22,6) NOT NULL DEFAULT '0';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from stock_io like 'sa_id_freight'", tran))
                    {
                        sqlBatch += "ALTER TABLE stock_io ADD sa_id_freight INT NOT NULL DEFAULT '-1';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from pi like 'total_freight'", tran))
                    {
                        // The pi freight columns chain as this_payment, then total_freight, then
                        // paid_freight, then total. Their append order matters when several are
                        // missing.
                        sqlBatch += "ALTER TABLE pi ADD total_freight DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER this_payment;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from pi like 'paid_freight'", tran))
                    {
                        sqlBatch += "ALTER TABLE pi ADD paid_freight DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER total_freight;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from pi like 'total'", tran))
                    {
                        // The following UPDATE seeds total from total_amount_after_discount. With
                        // freight still 0, an invoice with a discounted amount of 950 gets total
                        // 950.
                        sqlBatch += "ALTER TABLE pi ADD total DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER paid_freight;";
                        sqlBatch += "UPDATE pi SET total = total_amount_after_discount;";

                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_freight'", tran))
                    {
                        // Freight stays off by default for existing settings rows.
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_freight TINYINT NOT NULL DEFAULT '0';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from customer_supplier like 'is_shipping_company'", tran))
                    {
                        sqlBatch += "ALTER TABLE customer_supplier ADD is_shipping_company TINYINT NOT NULL DEFAULT '0';";
                    }
                    // Widens addresses to 300 characters on every upgrade below version 28.
                    sqlBatch += "ALTER TABLE customer_supplier_addr CHANGE address address VARCHAR(300) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";


                    // Skips the database call when nothing was appended.
                    if (sqlBatch.Length > 0)
                    {
                        // Sends the freight batch in one call inside the caller's transaction. A
                        // negative result returns false without a message.
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            return false;
                        }
                    }
                }
                // Reached both after a successful batch and when the version gate skipped
                // everything.
                success = true;
            }
            catch (Exception ex)
            {
                // Shows the exception text and leaves success false, so the caller receives false.
                MessageBox.Show(ex.Message);
            }
            return success;
        }
    }
}
