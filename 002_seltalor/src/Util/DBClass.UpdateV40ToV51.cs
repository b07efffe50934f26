/*
 * Brings the MySQL schema up to versions 40, 45 and 51 by adding missing columns, tables and
 * indexes, widening some columns and backfilling new columns from existing data. Each UpdateVxx
 * method compares the stored version number with its target and does nothing once it has been
 * reached. Otherwise it probes the live schema with MySqlUtil.ExistsAsync and appends only the
 * statements that are still needed to one semicolon-separated batch, which it runs once on the
 * caller's transaction. UpdateV45 runs its batch early when it adds the stock_count total columns,
 * because UpdateTableStockCount reads and writes those columns and fills them from stock_io.
 * Errors are shown in a message box and reported as false; UpdateV40 takes the transaction first,
 * while the other two take the version number first.
 */
using MySqlConnector;
using System;
using System.Data;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;
using System.Threading.Tasks;
using System.Windows;

namespace seltalor.Util
{
    partial class DBClass
    {
        /// <summary>
        /// Migration to version 40: adds the inventory-alert settings and table, the tax columns on
        /// quote, order and stock lines, the order/bill fee columns and the taxed subtotals. It
        /// returns true when nothing is needed or the batch runs, and false when the batch reports
        /// a negative result or anything throws.
        /// </summary>
        public static async Task<bool> UpdateV40(MySqlTransaction tran, int intVersionNo)
        {
            // Collects every statement for this step so that one ExecuteNonQueryAsync call runs
            // them all, in the order they were appended.
            string sqlBatch = "";
            try
            {
                // A database already at version 40 or later is left untouched and counts as
                // success.
                if (intVersionNo >= 40) return true;
                // Each probe returns true when SHOW COLUMNS finds the column. Only missing columns
                // are added, so running this step again after a partial run does not fail on a
                // duplicate column. All probes see the schema as it was before the batch runs.
                if (await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_whole_discount_purchase'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD enabled_whole_discount_purchase TINYINT NOT NULL DEFAULT '1';";
                }

                // Default for the new sys_para.enabled_inventory_alert column. It follows the
                // license: CanUseInventoryAlert == 1 gives "DEFAULT 1", and any other value gives
                // "DEFAULT 0".
                int intDefault = 0;
                if (gVar.gLicense.CanUseInventoryAlert == 1)
                {
                    intDefault = 1;
                }
                if (await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_inventory_alert'", tran) == false)
                {
                    // The default is only used when the column is created. Existing sys_para rows
                    // take it at that moment, and later license changes do not touch the stored
                    // value.
                    sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD enabled_inventory_alert INT NOT NULL DEFAULT " + intDefault.ToString() + ";";
                }
                if (await MySqlUtil.ExistsAsync("show columns from goods like 'enabled_inventory_alert'", tran) == false)
                {
                    // The per-item switch on goods defaults to 1, so existing goods take part in
                    // inventory alerts once the feature is on.
                    sqlBatch = sqlBatch + "ALTER TABLE goods ADD enabled_inventory_alert INT NOT NULL DEFAULT '1';";
                }
                if (await MySqlUtil.ExistsAsync("show tables like 'goods_inventory_alert'", tran) == false)
                {
                    // The table is created without a key, then row_id becomes the primary key, and
                    // only then is row_id made AUTO_INCREMENT. MySQL requires an auto-increment
                    // column to be indexed, so the MODIFY must come after the ADD PRIMARY KEY.
                    sqlBatch = sqlBatch + "CREATE TABLE goods_inventory_alert ( row_id INT(11) NOT NULL, owner_id INT(11) NOT NULL, warehouse_id INT(11) NOT NULL, goods_id INT(11) NOT NULL, min_qty_small_unit DECIMAL(16,6) NOT NULL DEFAULT 0 ) ENGINE=InnoDB DEFAULT CHARSET=utf8;";
                    sqlBatch = sqlBatch + "ALTER TABLE goods_inventory_alert ADD PRIMARY KEY(row_id);";
                    sqlBatch = sqlBatch + "ALTER TABLE goods_inventory_alert MODIFY row_id INT(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT=1;";

                }
                // Not guarded by a probe. The column is redefined on every pass below version 40,
                // and repeating the same definition leaves the column unchanged.
                sqlBatch = sqlBatch + "ALTER TABLE customer_supplier CHANGE cs_name cs_name VARCHAR(100) CHARACTER SET utf8 COLLATE utf8_general_ci NOT NULL;";


                if (await MySqlUtil.ExistsAsync("show columns from sq like 'shipping'", tran) == false)
                {
                    // AFTER subtotal places shipping right behind subtotal. A taxed_subtotal added
                    // later in this batch with the same AFTER clause ends up between them.
                    sqlBatch = sqlBatch + "ALTER TABLE sq ADD shipping DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER subtotal;";
                }


                if (await MySqlUtil.ExistsAsync("show columns from so like 'sqid'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE so ADD sqid INT NOT NULL DEFAULT '-1';";
                }

                // The AFTER shipping clause requires so to already have a shipping column when the
                // batch runs. The same holds for sb below.
                if (await MySqlUtil.ExistsAsync("show columns from so like 'other_fees'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE so ADD other_fees DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER shipping;";
                }

                if (await MySqlUtil.ExistsAsync("show columns from sb like 'other_fees'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE sb ADD other_fees DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER shipping;";
                }

                // The three tax columns chain their positions: tax goes AFTER tax_rate and
                // taxed_price AFTER tax. The ALTER for tax_rate must therefore run before the one
                // for tax, which the append order guarantees.
                if (await MySqlUtil.ExistsAsync("show columns from sq_detail like 'tax_rate'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE sq_detail ADD tax_rate DECIMAL(10,2) NOT NULL DEFAULT '0' AFTER unit_price;";
                }

                if (await MySqlUtil.ExistsAsync("show columns from sq_detail like 'tax'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE sq_detail ADD tax DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER tax_rate;";
                }

                if (await MySqlUtil.ExistsAsync("show columns from sq_detail like 'taxed_price'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE sq_detail ADD taxed_price DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER tax;";
                    // Backfills existing lines so the taxed price equals the untaxed one, for
                    // example unit_price 12.5 gives taxed_price 12.5. It runs only when the column
                    // is new, so a rerun does not overwrite values entered since.
                    sqlBatch = sqlBatch + "UPDATE sq_detail SET taxed_price = unit_price;";
                }
                if (await MySqlUtil.ExistsAsync("show columns from sq_detail like 'taxed_disc_price'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE sq_detail ADD taxed_disc_price DECIMAL(16,6) NOT NULL DEFAULT '0' AFTER price_after_discount;";
                    // Same backfill for the discounted price. Existing lines start with
                    // taxed_disc_price equal to price_after_discount.
                    sqlBatch = sqlBatch + "UPDATE sq_detail SET taxed_disc_price = price_after_discount;";
                }
                if (await MySqlUtil.ExistsAsync("show columns from sq_detail like 'taxed_amount'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE sq_detail ADD taxed_amount DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER amount;";
                    // Existing lines get taxed_amount equal to amount, so totals on older
                    // documents keep their values.
                    sqlBatch = sqlBatch + "UPDATE sq_detail SET taxed_amount = amount;";
                }


                // The same five tax columns and backfills as for sq_detail, applied to so_detail.
                if (await MySqlUtil.ExistsAsync("show columns from so_detail like 'tax_rate'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE so_detail ADD tax_rate DECIMAL(10,2) NOT NULL DEFAULT '0' AFTER unit_price;";
                }

                if (await MySqlUtil.ExistsAsync("show columns from so_detail like 'tax'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE so_detail ADD tax DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER tax_rate;";
                }

                if (await MySqlUtil.ExistsAsync("show columns from so_detail like 'taxed_price'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE so_detail ADD taxed_price DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER tax;";
                    sqlBatch = sqlBatch + "UPDATE so_detail SET taxed_price = unit_price;";
                }
                if (await MySqlUtil.ExistsAsync("show columns from so_detail like 'taxed_disc_price'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE so_detail ADD taxed_disc_price DECIMAL(16,6) NOT NULL DEFAULT '0' AFTER price_after_discount;";
                    sqlBatch = sqlBatch + "UPDATE so_detail SET taxed_disc_price = price_after_discount;";
                }
                if (await MySqlUtil.ExistsAsync("show columns from so_detail like 'taxed_amount'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE so_detail ADD taxed_amount DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER amount;";
                    sqlBatch = sqlBatch + "UPDATE so_detail SET taxed_amount = amount;";
                }

                // The same five tax columns and backfills, applied to stock_io.
                if (await MySqlUtil.ExistsAsync("show columns from stock_io like 'tax_rate'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE stock_io ADD tax_rate DECIMAL(10,2) NOT NULL DEFAULT '0' AFTER unit_price;";
                }

                if (await MySqlUtil.ExistsAsync("show columns from stock_io like 'tax'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE stock_io ADD tax DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER tax_rate;";
                }

                if (await MySqlUtil.ExistsAsync("show columns from stock_io like 'taxed_price'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE stock_io ADD taxed_price DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER tax;";
                    sqlBatch = sqlBatch + "UPDATE stock_io SET taxed_price = unit_price;";
                }
                if (await MySqlUtil.ExistsAsync("show columns from stock_io like 'taxed_disc_price'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE stock_io ADD taxed_disc_price DECIMAL(16,6) NOT NULL DEFAULT '0' AFTER price_after_discount;";
                    sqlBatch = sqlBatch + "UPDATE stock_io SET taxed_disc_price = price_after_discount;";
                }
                if (await MySqlUtil.ExistsAsync("show columns from stock_io like 'taxed_amount'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE stock_io ADD taxed_amount DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER amount;";
                    sqlBatch = sqlBatch + "UPDATE stock_io SET taxed_amount = amount;";
                }


                // Global tax settings: taxed prices start off (0), changing the tax rate while
                // billing starts allowed (1), and the default tax rate starts at 0.
                if (await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_taxed_price'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD enabled_taxed_price INT NOT NULL DEFAULT '0';";
                }

                if (await MySqlUtil.ExistsAsync("show columns from sys_para like 'can_modify_tax_rate_when_billing'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD can_modify_tax_rate_when_billing INT NOT NULL DEFAULT '1';";
                }

                if (await MySqlUtil.ExistsAsync("show columns from sys_para like 'tax_rate'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD tax_rate DECIMAL(10,2) NOT NULL DEFAULT '0';";
                }


                if (await MySqlUtil.ExistsAsync("show columns from sq like 'taxed_subtotal'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE sq ADD taxed_subtotal DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER subtotal;";
                    // Backfills the header total from columns already on sq, for example subtotal
                    // 100 and tax 6 give taxed_subtotal 106. It runs only when the column is new.
                    sqlBatch = sqlBatch + "UPDATE sq SET taxed_subtotal = subtotal + tax;";
                }
                if (await MySqlUtil.ExistsAsync("show columns from so like 'taxed_subtotal'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE so ADD taxed_subtotal DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER subtotal;";
                    // Same backfill for so headers: taxed_subtotal = subtotal + tax.
                    sqlBatch = sqlBatch + "UPDATE so SET taxed_subtotal = subtotal + tax;";
                }

                if (await MySqlUtil.ExistsAsync("show columns from sb like 'taxed_subtotal'", tran) == false)
                {
                    sqlBatch = sqlBatch + "ALTER TABLE sb ADD taxed_subtotal DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER subtotal;";
                    // Same backfill for sb headers: taxed_subtotal = subtotal + tax.
                    sqlBatch = sqlBatch + "UPDATE sb SET taxed_subtotal = subtotal + tax;";
                }
                // Unguarded like the customer_supplier change above: contact fields in both tables
                // become nullable VARCHAR(512) on every pass below version 40.
                sqlBatch = sqlBatch + "ALTER TABLE customer_supplier_addr CHANGE contact contact VARCHAR(512) NULL DEFAULT NULL;";
                sqlBatch = sqlBatch + "ALTER TABLE customer_supplier_contact CHANGE contact contact VARCHAR(512) NULL DEFAULT NULL;";

                if (sqlBatch.Length > 0)
                {
                    // A negative value from MySqlUtil.ExecuteNonQueryAsync is treated as failure.
                    // Zero affected rows still counts as success. In MySQL, ALTER and CREATE TABLE
                    // commit implicitly, so statements that already ran stay applied even if the
                    // step later reports false.
                    if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (System.Exception ex)
            {
                // The message is shown to the user and the step reports false. Ending the
                // transaction is left to the caller.
                MessageBox.Show(ex.Message);
                return false;
            }


        }


        /// <summary>
        /// 更新表 stock_count的stock_count记录
        /// </summary>
        public static async Task<bool> UpdateTableStockCount(MySqlTransaction tran)
        {
            // Recalculates total_inventory and total_count on every stock_count document by
            // summing its stock_io lines of voucher type StockCount, matched by owner_id and
            // voucher_id. The result stays false unless every document is processed without a
            // failed update or an exception.
            bool success = false;
            bool blnFound = false;
            // The initial "0" values are only placeholders. They are written to the database only
            // after a row has been found, which replaces them with that document's sums.
            string strTotalInventory = "0";
            string strTotalCount = "0";
            string strDocumentID, strOwnerID;
            try
            {
                String strSQL;
                DataTable dt = new DataTable();
                // Lists every stock-count document, ordered by owner and id. Each document is then
                // handled one at a time with its own query and update.
                strSQL = "select owner_id,row_id from stock_count order by owner_id,row_id ";
                dt = await MySqlUtil.GetDataTableAsync(strSQL, tran);
                foreach (DataRow rsMaster in dt.Rows)
                {
                    // Reset for each document so that a match from the previous document does not
                    // trigger an update for this one.
                    blnFound = false;
                    strDocumentID = rsMaster["row_id"].ToString();
                    strOwnerID = rsMaster["owner_id"].ToString();
                    // SUM always returns one row. For a document with no matching stock_io lines,
                    // both sums are NULL, which the DBNull check below detects.
                    strSQL = "select sum(qty_inventory) as total_inventory,sum(qty_stock_count) as total_count " +
                                       " from stock_io " +
                                       " where owner_id=@owner_id" +
                                       " and voucher_id=@voucher_id and voucher_type_id=@voucher_type_id";
                    

                        // The command is bound to the caller's connection and transaction, so it
                        // sees columns and data changed earlier in the same transaction.
                        using (MySqlCommand command = new MySqlCommand(strSQL, tran.Connection, tran))
                        {
                        // Allows 100 seconds per document query, because it aggregates over
                        // stock_io.
                        command.CommandTimeout = 100;
                        command.Parameters.AddWithValue("@owner_id", strOwnerID);
                        command.Parameters.AddWithValue("@voucher_id", strDocumentID);
                        // The enum is cast to its integer value to match the numeric
                        // voucher_type_id column.
                        command.Parameters.AddWithValue("@voucher_type_id", (int)gVar.VoucherType.StockCount);
                            using (MySqlDataReader dataReader = await command.ExecuteReaderAsync())
                            {
                                // Only total_inventory is tested for NULL. A document without
                                // lines is skipped and keeps its current totals, which are 0 when
                                // the columns were just added.
                                if (await dataReader.ReadAsync() && dataReader["total_inventory"] != DBNull.Value)
                                {
                                    blnFound = true;
                                    strTotalInventory = dataReader["total_inventory"].ToString();
                                    strTotalCount= dataReader["total_count"].ToString();
                                }
                            }
                        }
                    if (blnFound == true)
                    {
                        // The row is matched on owner_id and row_id together, the same pair used
                        // to find its stock_io lines.
                        strSQL = "update stock_count set total_inventory=@total_inventory ,total_count=@total_count where owner_id=@owner_id and row_id=@row_id";
                        if (await MySqlUtil.ExecuteNonQueryAsync(strSQL, tran, null,
                                new MySqlParameter("@total_inventory", strTotalInventory),
                                new MySqlParameter("@total_count", strTotalCount),
                                new MySqlParameter("@owner_id", strOwnerID),
                                new MySqlParameter("@row_id", strDocumentID)) < 0)
                        {
                            // Returns immediately, leaving the documents already processed in this
                            // call updated.
                            return false;
                        }
                    }
                }
                success = true;
            }
            catch (System.Exception ex)
            {
                // Shows the error and leaves success false, so the caller sees a failed step.
                System.Windows.MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Migration to version 45. It adds delivery routes, delivery ways and dates, picking
        /// settings, route permissions, stock-count totals and license plates. It returns true when
        /// the version is already 45 or more, or when every batch succeeds.
        /// </summary>
        public static async Task<bool> UpdateV45(int intVersionNo, MySqlTransaction tran)
        {

            bool success = false;
            // Set when either stock_count total column is missing, meaning the new columns must be
            // filled from stock_io after they are created.
            bool blnNeedUpdateTotalInventory = false;
            string sqlBatch = "";
            try
            {

                // Below 45 the migration runs; otherwise control falls straight through to
                // success.
                if (intVersionNo < 45)
                {
                    //--------------客户送货地址增加线路对应------------
                    if (await MySqlUtil.ExistsAsync("show columns from customer_supplier_addr like 'route_id'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE customer_supplier_addr ADD route_id INT NOT NULL DEFAULT '-1' AFTER address;";
                    }
                    if (await MySqlUtil.ExistsAsync("show tables like 'route'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "CREATE TABLE route ( owner_id int(11) NOT NULL DEFAULT -1, row_id int(11) NOT NULL, note varchar(100) NOT NULL) ENGINE = InnoDB DEFAULT CHARSET = utf8;";
                        sqlBatch = sqlBatch + "ALTER TABLE route ADD PRIMARY KEY(row_id);";
                        sqlBatch = sqlBatch + "ALTER TABLE route MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1;";
                    }

                    if (await MySqlUtil.ExistsAsync("show columns from route like 'id'", tran) == true)
                    {
                        // Renames an older id column on route to row_id, the column name used by
                        // the route table created above.
                        sqlBatch = sqlBatch + "ALTER TABLE route CHANGE id row_id INT(11) NOT NULL AUTO_INCREMENT;";
                    }

                    if (await MySqlUtil.ExistsAsync("show columns from sb like 'delivery_date'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE sb ADD delivery_date DATE NULL DEFAULT NULL AFTER voucher_date;";
                        // Backfills delivery dates for existing bills. MySQL DAYOFWEEK returns 7
                        // for Saturday, so a Saturday bill is set for Monday (two days later), and
                        // any other day for the next day. For example, a Friday bill is set for
                        // Saturday.
                        sqlBatch = sqlBatch + "update sb set delivery_date=DATE_ADD(voucher_date,INTERVAL 1 DAY) where dayofweek(voucher_date)!=7;";
                        sqlBatch = sqlBatch + "update sb set delivery_date=DATE_ADD(voucher_date,INTERVAL 2 DAY) where dayofweek(voucher_date)=7;";
                    }

                    if (await MySqlUtil.ExistsAsync("show columns from so like 'delivery_way_id'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE so ADD delivery_way_id INT NOT NULL DEFAULT '-1';";
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from sb like 'delivery_way_id'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE sb ADD delivery_way_id INT NOT NULL DEFAULT '-1';";
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from sq like 'delivery_way_id'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE sq ADD delivery_way_id INT NOT NULL DEFAULT '-1';";
                        // Existing quotes copy delivery_type_id into the new delivery_way_id, so
                        // their delivery method carries over.
                        sqlBatch = sqlBatch + "update sq set delivery_way_id=delivery_type_id;";
                    }
                    

                    if (await MySqlUtil.ExistsAsync("show columns from customer_supplier like 'delivery_way_id'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE customer_supplier ADD delivery_way_id INT NOT NULL DEFAULT '-1';";
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from sb like 'status_id'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE sb ADD status_id TINYINT UNSIGNED NOT NULL DEFAULT '0';";
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_picking'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD enabled_picking TINYINT NOT NULL DEFAULT '0';";
                    }

                    if (await MySqlUtil.ExistsAsync("show columns from user like 'route_view'", tran) == false)
                    {
                        // Route permissions for existing users: viewing is allowed by default,
                        // while adding, editing and deleting are not.
                        sqlBatch = sqlBatch + "ALTER TABLE user ADD route_view TINYINT UNSIGNED NOT NULL DEFAULT '1';";
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from user like 'route_add'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE user ADD route_add TINYINT UNSIGNED NOT NULL DEFAULT '0';";
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from user like 'route_edit'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE user ADD route_edit TINYINT UNSIGNED NOT NULL DEFAULT '0';";
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from user like 'route_delete'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE user ADD route_delete TINYINT UNSIGNED NOT NULL DEFAULT '0';";
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from sb like 'route_id'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE sb ADD route_id INT NOT NULL DEFAULT '-1';";
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_delivery_way'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD enabled_delivery_way TINYINT NOT NULL DEFAULT '1';";
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_delivery_date_on_invoice'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD enabled_delivery_date_on_invoice TINYINT NOT NULL DEFAULT '0';";
                    }
                    // Either missing total column sets the flag. Both columns are added in the
                    // same batch before the recalculation.
                    if (await MySqlUtil.ExistsAsync("show columns from stock_count like 'total_inventory'", tran) == false)
                    {
                        blnNeedUpdateTotalInventory = true;
                        sqlBatch = sqlBatch + "ALTER TABLE stock_count ADD total_inventory DECIMAL(16,6) NOT NULL DEFAULT '0' AFTER description;";
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from stock_count like 'total_count'", tran) == false)
                    {
                        blnNeedUpdateTotalInventory = true;
                        sqlBatch = sqlBatch + "ALTER TABLE stock_count ADD total_count DECIMAL(16,6) NOT NULL DEFAULT '0' AFTER total_inventory;";
                    }
                    if (blnNeedUpdateTotalInventory)
                    {
                        // The batch must run before UpdateTableStockCount, because that method
                        // updates total_inventory and total_count, which must already exist. The
                        // batch is then cleared so these statements are not run a second time at
                        // the end.
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                        // Fills the new totals inside the same transaction. A failure there stops
                        // the whole step.
                        if (await UpdateTableStockCount(tran) == false)
                        {
                            return false;
                        }
                    }
                    if (await MySqlUtil.ExistsAsync("show tables like 'delivery_way'", tran) == false)
                    {
                        // Renames delivery_type to delivery_way only when the new name is absent
                        // and the old one exists. It runs at once so that the delivery_way probe
                        // that follows sees the renamed table.
                        if (await MySqlUtil.ExistsAsync("show tables like 'delivery_type'", tran) == true)
                        {
                            sqlBatch = sqlBatch + "rename table delivery_type to delivery_way;";
                            if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                            {
                                return false;
                            }
                            sqlBatch = "";
                        }
                    }


                    // Renames a legacy id column on delivery_way to row_id, keeping it as the
                    // auto-increment column.
                    if (await MySqlUtil.ExistsAsync("show columns from delivery_way like 'id'", tran) == true)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE delivery_way CHANGE id row_id INT(11) NOT NULL AUTO_INCREMENT;";
                    }

                    if (await MySqlUtil.ExistsAsync("show tables like 'license_plate_no'", tran) == false)
                    {
                        // Same pattern as route: plain table, then a primary key, then
                        // AUTO_INCREMENT on row_id.
                        sqlBatch = sqlBatch + "CREATE TABLE license_plate_no ( owner_id int(11) NOT NULL DEFAULT -1, row_id int(11) NOT NULL, plate_no varchar(50) NOT NULL) ENGINE = InnoDB DEFAULT CHARSET = utf8;";
                        sqlBatch = sqlBatch + "ALTER TABLE license_plate_no ADD PRIMARY KEY(row_id);";
                        sqlBatch = sqlBatch + "ALTER TABLE license_plate_no MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1;";
                    }
                    //------ remark 变长 ---
                    sqlBatch = sqlBatch + "ALTER TABLE goods CHANGE remark remark VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";

                    if (sqlBatch.Length > 0)
                    {
                        // Runs the statements collected since the last flush, including the
                        // unconditional widening of goods.remark.
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            return false;
                        }
                    }
                }
                // Also reached when intVersionNo is 45 or more and nothing was done.
                success = true;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Migration to version 51. It adds statement links on receipts, amount totals on internal
        /// stock moves, customer/supplier lookup indexes, picking and batch-receipt permissions,
        /// and voucher-number formatting options. Like UpdateV45, it is skipped once version 51 is
        /// reached.
        /// </summary>
        public static async Task<bool> UpdateV51(int intVersionNo, MySqlTransaction tran)
        {
            bool success = false;
            string strVal = "";
            string sqlBatch = "";
            try
            {
                if (intVersionNo < 51)
                {
                    // --- 收款单增加对帐单号字段
                    if (await MySqlUtil.ExistsAsync("show columns from receipt like 'from_doc_type'", tran) == false)
                    {
                        // from_doc_type and from_doc_id default to -1 for existing receipts.
                        // from_doc_id is placed AFTER from_doc_type, so the statement adding
                        // from_doc_type must come first in the batch.
                        sqlBatch = sqlBatch + "ALTER TABLE receipt ADD from_doc_type INT NOT NULL DEFAULT '-1' AFTER total_amount;";
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from receipt like 'from_doc_id'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE receipt ADD from_doc_id INT NOT NULL DEFAULT '-1' AFTER from_doc_type;";
                    }

                    if (await MySqlUtil.ExistsAsync("show columns from sys_para like 'is_sub_warehouse_alert'", tran) == false)
                    {
                        // Sub-warehouse alerts default to on (1) for the existing settings row or
                        // rows.
                        sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD is_sub_warehouse_alert int NOT NULL DEFAULT 1;";
                    }


                    if (await MySqlUtil.ExistsAsync("show columns from internal_stockout like 'total_amount'", tran) == false)
                    {
                        // The same total_amount column is added to both internal stock-out and
                        // stock-in headers, right after total_qty.
                        sqlBatch = sqlBatch + "ALTER TABLE internal_stockout ADD total_amount DECIMAL(22, 6) NOT NULL DEFAULT '0' AFTER total_qty;";
                    }

                    if (await MySqlUtil.ExistsAsync("show columns from internal_stockin like 'total_amount'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE internal_stockin ADD total_amount DECIMAL(22, 6) NOT NULL DEFAULT '0' AFTER total_qty;";
                    }
                    // The probe looks for an index named customer_supplier_id, the same name the
                    // ALTER gives it. A rerun therefore finds the index and does not add it twice.
                    if (await MySqlUtil.ExistsAsync("show index from customer_supplier_addr where Key_name='customer_supplier_id'", tran) == false)
                    {

                        sqlBatch = sqlBatch + "ALTER TABLE customer_supplier_addr ADD INDEX customer_supplier_id(customer_supplier_id asc);";
                    }

                    if (await MySqlUtil.ExistsAsync("show index from customer_supplier_contact where Key_name='customer_supplier_id'", tran) == false)
                    {

                        sqlBatch = sqlBatch + "ALTER TABLE customer_supplier_contact ADD INDEX customer_supplier_id(customer_supplier_id asc);";
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from user like 'picking_view'", tran) == false)
                    {
                        // Picking view and print permissions, and receiving money in batch, are
                        // all granted by default to existing users.
                        sqlBatch = sqlBatch + "ALTER TABLE user ADD picking_view TINYINT UNSIGNED NOT NULL DEFAULT '1';";
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from user like 'picking_print'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE user ADD picking_print TINYINT UNSIGNED NOT NULL DEFAULT '1';";
                    }

                    if (await MySqlUtil.ExistsAsync("show columns from user like 'receive_money_in_batch'", tran) == false)
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE user ADD receive_money_in_batch TINYINT NOT NULL DEFAULT '1';";
                    }

                    //------ 单号相关
                    int intVal;
                    // intVal only carries each column's default into the SQL text, for example
                    // intVal = 2 gives "DEFAULT 2" for number_of_digits_for_the_year.
                    if (await MySqlUtil.ExistsAsync("show columns from voucher_no_start_letter like 'number_of_digits_for_the_year'", tran) == false)
                    {
                        intVal = 2;
                        sqlBatch = sqlBatch + "ALTER TABLE voucher_no_start_letter ADD number_of_digits_for_the_year TINYINT NOT NULL DEFAULT " + intVal.ToString() + ";";
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from voucher_no_start_letter like 'include_month_and_day'", tran) == false)
                    {
                        intVal = 0;
                        sqlBatch = sqlBatch + "ALTER TABLE voucher_no_start_letter ADD include_month_and_day TINYINT NOT NULL DEFAULT " + intVal.ToString() + ";";
                    }

                    if (await MySqlUtil.ExistsAsync("show columns from voucher_no_start_letter like 'include_separator_sign'", tran) == false)
                    {
                        intVal = 0;
                        sqlBatch = sqlBatch + "ALTER TABLE voucher_no_start_letter ADD include_separator_sign TINYINT NOT NULL DEFAULT " + intVal.ToString() + ";";
                    }

                    if (await MySqlUtil.ExistsAsync("show columns from voucher_no_start_letter like 'separator_sign'", tran) == false)
                    {
                        strVal = "";
                        // The default literal for separator_sign is produced by gFun.SngQuote from
                        // strVal, rather than written directly into the statement.
                        sqlBatch = sqlBatch + "ALTER TABLE voucher_no_start_letter ADD separator_sign VARCHAR(5) NOT NULL DEFAULT " + gFun.SngQuote(strVal) + ";";
                    }

                    if (await MySqlUtil.ExistsAsync("show columns from voucher_no_start_letter like 'min_num_of_digits_for_sn'", tran) == false)
                    {
                        intVal = 4;
                        // Voucher serial numbers get a default minimum of 4 digits.
                        sqlBatch = sqlBatch + "ALTER TABLE voucher_no_start_letter ADD min_num_of_digits_for_sn TINYINT NOT NULL DEFAULT " + intVal.ToString() + ";";
                    }
                    if (sqlBatch.Length > 0)
                    {
                        // Every statement collected for version 51 runs in one call on the
                        // caller's transaction. A negative result stops the step with false.
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            return false;
                        }
                    }
                }
                success = true;
            }
            catch (System.Exception ex)
            {
                // The error is shown and success stays false, so the caller can stop the upgrade
                // sequence.
                System.Windows.MessageBox.Show(ex.Message);
            }
            return success;
        }

    }
}
