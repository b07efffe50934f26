/*
 * Brings the MySQL schema up to version 14 by adding permission columns to user, option columns to
 * sys_para, and new columns and tables for the so, po and sq records. Each change is guarded by a
 * "show columns" or "show tables" check against the live schema, so a rerun skips whatever already
 * exists. The chosen statements are appended to one string, and that string is sent in a single
 * call on the caller's transaction. The result is true when the stored version is already 14 or
 * higher, or when the batch runs without a negative result. It is false after a negative result or
 * a caught exception.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace seltalor.Util
{
    partial class DBClass
    {
        /// <summary>
        /// intVersionNo is the version the database is at now, and all work is gated on it being
        /// below 14. Every existence check runs before any statement executes, so the checks all
        /// see the schema as it stood before this step.
        /// </summary>
        static public async Task<bool> UpdateV14(MySqlConnector.MySqlTransaction tran, int intVersionNo)
        { 
            // This stays false until the end of the try block is reached, so an exception at any
            // point makes the method return false.
            bool status_op = false;
            // Each appended statement ends with a semicolon, so the concatenation forms one
            // multi-statement batch.
            string sqlBatch = "";

            try
            {
                // For example, 13 runs the checks and the batch, while 14 or 15 skips straight to
                // returning true without touching the database.
                if (intVersionNo < 14)
                {
                    // Only the view column is checked for this group of five. If it exists, none
                    // of the five are added, so the group is treated as present or absent as a
                    // whole.
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'internal_stockin_view'", tran))
                    {
                        // Existing users receive view, add and print set to 1, and edit and delete
                        // set to 0.
                        sqlBatch += "ALTER TABLE user ADD internal_stockin_view TINYINT NOT NULL DEFAULT '1';";
                        sqlBatch += "ALTER TABLE user ADD internal_stockin_add TINYINT NOT NULL DEFAULT '1';";
                        sqlBatch += "ALTER TABLE user ADD internal_stockin_edit TINYINT NOT NULL DEFAULT '0';";
                        sqlBatch += "ALTER TABLE user ADD internal_stockin_delete TINYINT NOT NULL DEFAULT '0';";
                        sqlBatch += "ALTER TABLE user ADD internal_stockin_print TINYINT NOT NULL DEFAULT '1';";
                    }

                    // This uses the same single-sentinel pattern as the stockin group, with the
                    // same 1/1/0/0/1 defaults.
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'internal_stockout_view'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD internal_stockout_view TINYINT NOT NULL DEFAULT '1';";
                        sqlBatch += "ALTER TABLE user ADD internal_stockout_add TINYINT NOT NULL DEFAULT '1';";
                        sqlBatch += "ALTER TABLE user ADD internal_stockout_edit TINYINT NOT NULL DEFAULT '0';";
                        sqlBatch += "ALTER TABLE user ADD internal_stockout_delete TINYINT NOT NULL DEFAULT '0';";
                        sqlBatch += "ALTER TABLE user ADD internal_stockout_print TINYINT NOT NULL DEFAULT '1';";
                    }

                    // The two company_info columns are keyed on the view column alone, giving view
                    // 1 and edit 0.
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'company_info_view'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD company_info_view TINYINT NOT NULL DEFAULT '1';";
                        sqlBatch += "ALTER TABLE user ADD company_info_edit TINYINT NOT NULL DEFAULT '0';";
                    }

                    // The voucher_start_letters pair is keyed on the view column, with the same
                    // 1/0 defaults.
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'voucher_start_letters_view'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD voucher_start_letters_view TINYINT NOT NULL DEFAULT '1';";
                        sqlBatch += "ALTER TABLE user ADD voucher_start_letters_edit TINYINT NOT NULL DEFAULT '0';";
                    }
                    // Unlike the statements around it, this one has no existence guard, so it is
                    // appended on every run of this branch. It redefines the column under its own
                    // name with a default of -1.
                    sqlBatch += "ALTER TABLE money_io CHANGE customer_supplier_id customer_supplier_id INT(11) NOT NULL DEFAULT -1;";

                    // The backfill sits inside the guard, so it runs only in the same batch that
                    // creates the column and never overwrites values set later.
                    if (!await MySqlUtil.ExistsAsync("show columns from voucher_no_start_letter like 'is_included_time'", tran))
                    {
                        sqlBatch += "ALTER TABLE voucher_no_start_letter ADD is_included_time TINYINT NOT NULL DEFAULT '0';";
                        // When gVar.gblnIsUsingOnlineTrial is true, existing rows keep the column
                        // default of 0. Otherwise every existing row is set to 1.
                        if (!gVar.gblnIsUsingOnlineTrial)
                        {
                            sqlBatch += "UPDATE voucher_no_start_letter SET is_included_time = 1;";
                        }
                    }

                    // From here on, most user permission columns are checked one by one, so a
                    // database missing only some of them receives just those.
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sales_statistics_by_goods_view'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD sales_statistics_by_goods_view TINYINT NOT NULL DEFAULT '0';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sales_statistics_by_goods_export'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD sales_statistics_by_goods_export TINYINT NOT NULL DEFAULT '0';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sales_performance_view'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD sales_performance_view TINYINT NOT NULL DEFAULT '0';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sales_performance_export'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD sales_performance_export TINYINT NOT NULL DEFAULT '0';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'running_account_view'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD running_account_view TINYINT NOT NULL DEFAULT '0';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'running_account_export'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD running_account_export TINYINT NOT NULL DEFAULT '0';";
                    }

                    // The new sys_para option defaults to 0 for the existing row or rows.
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'so_separate_ship_date'", tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD so_separate_ship_date TINYINT NOT NULL DEFAULT '0';";
                    }

                    // The ALTER is appended before the UPDATE, so the column exists by the time
                    // the backfill runs within the batch.
                    if (!await MySqlUtil.ExistsAsync("show columns from so_detail like 'ship_date'", tran))
                    {
                        sqlBatch += "ALTER TABLE so_detail ADD ship_date DATE NULL DEFAULT NULL;";
                        // Each detail row copies ship_date from its so row matched on soid.
                        // Because of the inner join, detail rows with no matching so row keep
                        // NULL.
                        sqlBatch += "UPDATE so_detail sd INNER JOIN so s ON s.soid = sd.soid SET sd.ship_date = s.ship_date;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from so_detail like 'purchased_qty'", tran))
                    {
                        // The AFTER clause needs order_qty to exist. New rows default to 0.
                        sqlBatch += "ALTER TABLE so_detail ADD purchased_qty DECIMAL(16,6) NOT NULL DEFAULT '0' AFTER order_qty;";
                    }

                    // This is placed after purchased_qty. If both are missing, the earlier append
                    // adds purchased_qty first in the same batch, so the position is valid.
                    if (!await MySqlUtil.ExistsAsync("show columns from so_detail like 'use_inventory_qty'", tran))
                    {
                        sqlBatch += "ALTER TABLE so_detail ADD use_inventory_qty DECIMAL(16,6) NOT NULL DEFAULT '0' AFTER purchased_qty;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from po_detail like 'row_id_of_so_detail'", tran))
                    {
                        // Existing po_detail rows receive -1 in this new column.
                        sqlBatch += "ALTER TABLE po_detail ADD row_id_of_so_detail INT NOT NULL DEFAULT '-1';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from po like 'is_from_so'", tran))
                    {
                        // The AFTER clause places the column next to is_return, which must already
                        // exist on po.
                        sqlBatch += "ALTER TABLE po ADD is_from_so TINYINT NOT NULL DEFAULT '0' AFTER is_return;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'purchase_adviser_view'", tran))
                    {
                        // purchase_adviser_view defaults to 1 and the edit column below defaults
                        // to 0.
                        sqlBatch += "ALTER TABLE user ADD purchase_adviser_view TINYINT NOT NULL DEFAULT '1';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'purchase_adviser_edit'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD purchase_adviser_edit TINYINT NOT NULL DEFAULT '0';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sq_view'", tran))
                    {
                        // The sq permissions default to 1 for view, add, edit and print, and 0 for
                        // delete.
                        sqlBatch += "ALTER TABLE user ADD sq_view TINYINT NOT NULL DEFAULT '1';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sq_add'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD sq_add TINYINT NOT NULL DEFAULT '1';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sq_edit'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD sq_edit TINYINT NOT NULL DEFAULT '1';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sq_delete'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD sq_delete TINYINT NOT NULL DEFAULT '0';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sq_print'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD sq_print TINYINT NOT NULL DEFAULT '1';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from voucher_no_start_letter like 'sq'", tran))
                    {
                        // Existing rows receive the fixed default text, which is at most the
                        // VARCHAR(5) limit.
                        sqlBatch += "ALTER TABLE voucher_no_start_letter ADD sq VARCHAR(5) NOT NULL DEFAULT 'BJD';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show tables like 'sq'", tran))
                    {
                        // The sq header table has sqid as an auto-increment key. Its status_id
                        // defaults to 0, which matches the first row seeded into sq_status below.
                        sqlBatch += @"CREATE TABLE sq ( sqid int(11) NOT NULL AUTO_INCREMENT, owner_id int(11) NOT NULL, entity_id int(11) NOT NULL DEFAULT '0', customer_id int(11) NOT NULL, customer_address_id int(11) DEFAULT NULL, delivery_way_id INT NOT NULL DEFAULT '-1', included_tax TINYINT NOT NULL DEFAULT '0', tax_rate TINYINT UNSIGNED NOT NULL DEFAULT '0', invoice_type TINYINT NOT NULL DEFAULT '-1', sales_id int(11) DEFAULT NULL, voucher_no varchar(30) NOT NULL, voucher_date date NOT NULL, description varchar(100) DEFAULT NULL, total_qty decimal(16,6) NOT NULL DEFAULT '0', total_amount decimal(16,6) NOT NULL DEFAULT '0', total_amount_after_discount decimal(16,6) NOT NULL, discount_rate_for_whole decimal(10,2) DEFAULT '100', status_id int(11) NOT NULL DEFAULT '0', created_by int(11) DEFAULT NULL, created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP, modified_by int(11) DEFAULT NULL, modified_datetime datetime DEFAULT NULL, approved_by int(11) DEFAULT NULL, approved_datetime datetime DEFAULT NULL, PRIMARY KEY (sqid)) ENGINE=InnoDB DEFAULT CHARSET=utf8 COMMENT='报价单';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show tables like 'sq_detail'", tran))
                    {
                        // Detail rows carry an sqid column pointing at their header. The statement
                        // declares no foreign key, so the link is not enforced by the database.
                        sqlBatch += @"CREATE TABLE sq_detail ( row_id int(11) NOT NULL AUTO_INCREMENT, sqid int(11) NOT NULL, owner_id int(11) NOT NULL, goods_id int(11) NOT NULL, unit_id int(11) NOT NULL, qty decimal(16,6) NOT NULL DEFAULT '0', unit_price decimal(16,6) NOT NULL, discount_rate decimal(10,2) NOT NULL, price_after_discount decimal(16,6) NOT NULL DEFAULT '0', amount decimal(16,6) NOT NULL, remark varchar(200) DEFAULT NULL, height decimal(16,6) DEFAULT NULL, width decimal(16,6) DEFAULT NULL, length decimal(16,6) DEFAULT NULL, PRIMARY KEY(row_id)) ENGINE=InnoDB DEFAULT CHARSET=utf8 COMMENT='报价单详情';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show tables like 'invoice_type'", tran))
                    {
                        // The seed INSERT is inside the same guard as the CREATE, so the two rows
                        // go in only when the table is new. A rerun therefore cannot collide with
                        // the id primary key.
                        sqlBatch += @"CREATE TABLE invoice_type( owner_id int(11) NOT NULL DEFAULT '-1', id int(11) NOT NULL, note varchar(30) NOT NULL, PRIMARY KEY(id));INSERT INTO invoice_type VALUES(-1,1,'普通发票'),(-1,2,'专用发票');";
                    }

                    if (!await MySqlUtil.ExistsAsync("show tables like 'delivery_way'", tran))
                    {
                        // delivery_way is created empty, while sq.delivery_way_id defaults to -1
                        // for rows without a choice.
                        sqlBatch += @"CREATE TABLE delivery_way( owner_id int(11) NOT NULL DEFAULT '-1', row_id int(11) NOT NULL AUTO_INCREMENT, note varchar(30) NOT NULL, PRIMARY KEY(row_id));";
                    }

                    if (!await MySqlUtil.ExistsAsync("show tables like 'sq_status'", tran))
                    {
                        // The table is seeded with status ids 0, 1 and 10, each with a colour
                        // name. The seeding happens only on creation, for the same reason as
                        // invoice_type.
                        sqlBatch += @"CREATE TABLE sq_status( owner_id int(11) NOT NULL DEFAULT '-1', status_id int(11) NOT NULL, status_name varchar(30) NOT NULL, Color varchar(10) NOT NULL, PRIMARY KEY(status_id));INSERT INTO sq_status VALUES(-1,0,'报价中','Black'),(-1,1,'已成交','Green'),(-1,10,'已取消','Red');";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_barcode'", tran))
                    {
                        // This is an int flag rather than TINYINT and defaults to 0.
                        // enabled_goods_location below follows the same shape.
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_barcode int NOT NULL DEFAULT '0';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_goods_location'", tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_goods_location int NOT NULL DEFAULT '0';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from goods like 'created_datetime'", tran))
                    {
                        // The column is NOT NULL with a CURRENT_TIMESTAMP default, so existing
                        // goods rows take the default when the column is added.
                        sqlBatch += "ALTER TABLE goods ADD created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show tables like 'po_detail_merge'", tran))
                    {
                        // Each row links to a po through poid and to a warehouse, goods item and
                        // unit. It has order and received quantities, both defaulting to 0.
                        sqlBatch += @"CREATE TABLE po_detail_merge ( row_id int(11) NOT NULL AUTO_INCREMENT, poid int(11) NOT NULL, owner_id int(11) NOT NULL, warehouse_id int(11) NOT NULL, goods_id int(11) NOT NULL, unit_id int(11) NOT NULL COMMENT '单位', qty decimal(16,6) NOT NULL DEFAULT '0' COMMENT '订单数量', rec_qty decimal(16,6) NOT NULL DEFAULT '0' COMMENT '收货数量', unit_price decimal(16,6) NOT NULL COMMENT '单价', amount decimal(16,6) NOT NULL COMMENT '金额', remark varchar(200) DEFAULT NULL, height decimal(16,6) DEFAULT NULL, width decimal(16,6) DEFAULT NULL, length decimal(16,6) DEFAULT NULL, PRIMARY KEY (row_id)) ENGINE=InnoDB DEFAULT CHARSET=utf8 AUTO_INCREMENT=1;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'ep_view'", tran))
                    {
                        // The ep columns are int rather than TINYINT: view defaults to 1, and
                        // edit, delete and export default to 0.
                        sqlBatch += "ALTER TABLE user ADD ep_view int NOT NULL DEFAULT '1';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'ep_edit'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD ep_edit int NOT NULL DEFAULT '0';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'ep_delete'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD ep_delete int NOT NULL DEFAULT '0';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'ep_export'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD ep_export int NOT NULL DEFAULT '0';";
                    }

                    // The batch is sent only when at least one statement was appended.
                    if (!string.IsNullOrEmpty(sqlBatch))
                    {
                        // A negative return from the batch is treated as failure, and the method
                        // returns false without a message.
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            return false;
                        }
                    }
                }

                // This is reached either when the version was already 14 or higher, or when the
                // batch completed without a negative result.
                status_op = true;
            }
            catch (Exception ex)
            {
                // The exception is shown to the user and not rethrown, so the caller only sees
                // false.
                System.Windows.MessageBox.Show(ex.Message);
            }

            // This returns true only on the paths that reached the assignment inside the try
            // block.
            return status_op;
        }
    }
}
