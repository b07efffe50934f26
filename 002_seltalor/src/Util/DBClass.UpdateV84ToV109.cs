/*
 * Brings a MySQL schema up to a given version by running guarded migration steps, one method per
 * version threshold. Each UpdateVnn method acts only when the stored version passed in is below
 * its own threshold. It probes the live schema with MySqlUtil.ExistsAsync on the supplied
 * transaction and appends only the statements still needed to one semicolon-separated batch
 * string. It then sends that batch in a single MySqlUtil.ExecuteNonQueryAsync call. A method
 * returns true when it had nothing to do or the batch ran, and false on a negative execute result
 * or an exception. GetUsername reads the login user from the configured connection string.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MySqlConnector;

namespace seltalor.Util
{
    partial class DBClass
    {
        /// <summary>
        /// Adds three sys_para unit flags, renames legacy currency columns, widens
        /// common_currency.currency_name, and reloads common_currency when it holds fewer than 100
        /// rows. It acts only when intVersionNo &lt; 84; for 84 or above it returns true without
        /// touching the database.
        /// </summary>
        public static async Task<bool> UpdateV84(int intVersionNo, MySqlTransaction tran)
        {
            // Stays false unless the try block reaches its end, so any exception yields false.
            bool success = false;
            // Statements are collected here, each ending in ';', so the whole batch goes to the
            // server as one multi-statement command.
            string sqlBatch = "";
            string strCount;

            try
            {
                if (intVersionNo < 84)
                {
                    // Each ADD is guarded by a column probe. A rerun against a database that
                    // already has the column, for example after an earlier partial upgrade, skips
                    // that statement instead of failing on a duplicate column. MySQL commits DDL
                    // implicitly, so a later rollback of the transaction does not undo ALTERs that
                    // already ran.
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'default_large_unit_sales'", tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD default_large_unit_sales TINYINT NOT NULL DEFAULT '1'; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'default_large_unit_purchase'", tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD default_large_unit_purchase TINYINT NOT NULL DEFAULT '1'; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'default_large_unit_inventory'", tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD default_large_unit_inventory TINYINT NOT NULL DEFAULT '1'; ";
                    }

                    // A rename is queued only when the old column exists and the new one does not.
                    // If the rename already happened, the old name is gone and nothing is queued.
                    // If both names exist, the table is left as it is.
                    if (await MySqlUtil.ExistsAsync("show columns from common_currency like 'number_format_id'", tran))
                    {
                        if (!await MySqlUtil.ExistsAsync("show columns from common_currency like 'format_id'", tran))
                        {
                            sqlBatch += "ALTER TABLE common_currency CHANGE COLUMN number_format_id format_id TINYINT(4) NULL DEFAULT '0';";
                        }
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from currency like 'number_format_id'", tran))
                    {
                        if (!await MySqlUtil.ExistsAsync("show columns from currency like 'format_id'", tran))
                        {
                            sqlBatch += "ALTER TABLE currency CHANGE COLUMN number_format_id format_id TINYINT(4) NULL DEFAULT '0';";
                        }
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from currency like 'updated_date'", tran))
                    {
                        if (!await MySqlUtil.ExistsAsync("show columns from currency like 'updated_date_ex_rate'", tran))
                        {
                            sqlBatch += "ALTER TABLE currency CHANGE COLUMN updated_date updated_date_ex_rate DATETIME NULL DEFAULT NULL;";
                        }
                    }
                    if (await MySqlUtil.ExistsAsync("show columns from currency like 'latest_exchange_Rate'", tran))
                    {
                        if (!await MySqlUtil.ExistsAsync("show columns from currency like 'ex_rate'", tran))
                        {
                            sqlBatch += "ALTER TABLE currency CHANGE COLUMN latest_exchange_Rate ex_rate DECIMAL(16, 6) NOT NULL DEFAULT '1';";
                        }
                    }

                    // This statement is not guarded. Running it again only reapplies the same
                    // definition, but the common_currency.currency_name column must exist for the
                    // batch to succeed.
                    sqlBatch += "ALTER TABLE common_currency CHANGE COLUMN currency_name currency_name VARCHAR(100) NOT NULL;";

                    // An empty batch skips the round trip to the server.
                    if (sqlBatch.Length > 0)
                    {
                        // A negative return from MySqlUtil.ExecuteNonQueryAsync counts as failure.
                        // This path returns false directly and shows no message box.
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            return false;
                        }
                    }

                    // The count comes back as a string. The reload below runs only after the
                    // schema batch above, so the common_currency columns have their updated
                    // definitions by then.
                    strCount = await MySqlUtil.GetSingleValueAsync("SELECT count(*) FROM common_currency", tran);
                    // If fewer than 100 rows exist, the table is emptied and refilled. For
                    // example, 30 rows leads to a delete and reload, while 150 rows are kept
                    // untouched. A null or empty result skips the reload. A non-numeric string
                    // makes int.Parse throw, which the catch turns into false.
                    if (strCount != null && strCount.Length > 0 && int.Parse(strCount) < 100)
                    {
                        // The delete must come before InsertCommonCurrencyData so the reload does
                        // not add on top of the old rows. A failure in either step returns false.
                        if (await MySqlUtil.ExecuteNonQueryAsync("delete from common_currency ", tran) < 0)
                        {
                            return false;
                        }
                        if (!await InsertCommonCurrencyData(tran))
                        {
                            return false;
                        }
                    }
                }

                success = true;
            }
            catch (Exception ex)
            {
                // Shows the exception text to the user and falls through with success still false.
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Redefines the created-time column of many tables, and the login and trial-start columns
        /// of two others, as DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP. It acts only when
        /// intVersionNo &lt; 85.
        /// </summary>
        public static async Task<bool> UpdateV85(int intVersionNo, MySqlTransaction tran)
        {
            bool success = false;
            string sqlBatch = "";

            try
            {
                if (intVersionNo < 85)
                {
                    // None of these statements is guarded. Every listed table and column must
                    // already exist, or the batch fails and the method returns false. Existing
                    // values are converted to DATETIME by the server as part of each CHANGE.
                    sqlBatch += "ALTER TABLE customer_exclusive_price CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE customer_supplier CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE expense CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE goods CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE goods_transfer CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE income CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE internal_stockin CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE internal_stockout CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE log_login CHANGE login_datetime login_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE money_io CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE owner CHANGE trial_begin_date trial_begin_date DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE payment_bill CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE pi CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE po CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE receipt CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE sb CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE so CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE sq CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE stock_count CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE stock_io CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE user CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE voucher_no CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE receive_payement_vs_invoice CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE employee CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";
                    sqlBatch += "ALTER TABLE make_payment_vs_receive_items CHANGE created_datetime created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;";

                    // The batch is always non-empty in this method, so the execute always runs
                    // when the version check passes.
                    if (sqlBatch.Length > 0)
                    {
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            return false;
                        }
                    }
                }

                success = true;
            }
            catch (Exception ex)
            {
                // Any failure in the batch lands here, and the method returns false after showing
                // the message.
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Adds user permission flags, links from stock_io and sb to sales orders, adjustment
        /// amounts, print sort order and several sys_para feature switches. It acts only when
        /// intVersionNo &lt; 95.
        /// </summary>
        public static async Task<bool> UpdateV95(int intVersionNo, MySqlTransaction tran)
        {
            bool success = false;
            string sqlBatch = "";
            // Holds the default for the sys_para feature switches below, chosen from the
            // online-trial flag.
            int intDefault;

            try
            {
                if (intVersionNo < 95)
                {
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sales_details_view'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD sales_details_view TINYINT NOT NULL DEFAULT '1';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sales_details_export'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD sales_details_export TINYINT NOT NULL DEFAULT '1';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'can_recalculate_cost'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD can_recalculate_cost TINYINT NOT NULL DEFAULT '0';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from stock_io like 'soid'", tran))
                    {
                        // The AFTER clause requires stock_io.sa_id_freight to exist. The column is
                        // placed before the index statement below because that index refers to it
                        // and the batch runs in order.
                        sqlBatch += "ALTER TABLE stock_io ADD soid INT NOT NULL DEFAULT -1 AFTER sa_id_freight;";
                    }

                    // The probe matches the index by its key name. A fresh database therefore gets
                    // both the new column and its index in the same batch.
                    if (!await MySqlUtil.ExistsAsync("show index from stock_io where Key_name='soid'", tran))
                    {
                        sqlBatch += "ALTER TABLE stock_io ADD INDEX soid(soid asc);";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'is_from_multiple_so'", tran))
                    {
                        // AFTER soid requires sb to already have a soid column. Nothing in this
                        // method adds it.
                        sqlBatch += "ALTER TABLE sb ADD is_from_multiple_so TINYINT NOT NULL DEFAULT 0 AFTER soid;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'so_follow_up_view'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD so_follow_up_view TINYINT NOT NULL DEFAULT '1';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'so_follow_up_export'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD so_follow_up_export TINYINT NOT NULL DEFAULT '1';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sq like 'adjustment'", tran))
                    {
                        // The adjustment columns are inserted after total_amount and default to
                        // zero, so existing quotation, order and bill rows keep their totals
                        // unchanged.
                        sqlBatch += "ALTER TABLE sq ADD adjustment DECIMAL(22, 6) NOT NULL DEFAULT '0' AFTER total_amount;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from so like 'adjustment'", tran))
                    {
                        sqlBatch += "ALTER TABLE so ADD adjustment DECIMAL(22, 6) NOT NULL DEFAULT '0' AFTER total_amount;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'adjustment'", tran))
                    {
                        sqlBatch += "ALTER TABLE sb ADD adjustment DECIMAL(22, 6) NOT NULL DEFAULT '0' AFTER total_amount;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para_print like 'sort_id'", tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para_print ADD sort_id int NOT NULL DEFAULT '0';";
                    }

                    // Online-trial installs get 0 for the four enabled_* switches below, and all
                    // others get 1. For example, with gblnIsUsingOnlineTrial true the statement
                    // becomes "... enabled_brand int NOT NULL DEFAULT 0;". The default applies
                    // only when the column is first created.
                    intDefault = (gVar.gblnIsUsingOnlineTrial == true) ? 0 : 1;
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_brand'", tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_brand int NOT NULL DEFAULT " + intDefault.ToString() + ";";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_model'", tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_model int NOT NULL DEFAULT " + intDefault.ToString() + ";";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_spec'", tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_spec int NOT NULL DEFAULT " + intDefault.ToString() + ";";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_other_fees_sales'", tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_other_fees_sales int NOT NULL DEFAULT " + intDefault.ToString() + ";";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'print_dn'", tran))
                    {
                        // print_dn always defaults to 1, regardless of the trial flag.
                        sqlBatch += "ALTER TABLE sys_para ADD print_dn int NOT NULL DEFAULT 1;";
                    }

                    // These two CHANGE statements are unguarded and keep each column's name. They
                    // only reset type, nullability and default, so both columns must already exist
                    // in sys_para.
                    sqlBatch += "ALTER TABLE sys_para CHANGE COLUMN enabled_multiple_spec enabled_multiple_spec TINYINT(4) NOT NULL DEFAULT 0;";
                    sqlBatch += "ALTER TABLE sys_para CHANGE COLUMN print_sb_when_inv_enabled print_sb_when_inv_enabled TINYINT(4) NOT NULL DEFAULT 0;";

                    if (sqlBatch.Length > 0)
                    {
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            return false;
                        }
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

        /// <summary>
        /// Adds inventory tracking, sales price and summary permissions, a delivery status table
        /// with its permissions, links from stock_io to order detail rows, and sort columns. It
        /// also widens several text columns. It acts only when intVersionNo &lt; 103.
        /// </summary>
        public static async Task<bool> UpdateV103(int intVersionNo, MySqlTransaction tran)
        {
            bool success = false;
            string sqlBatch = "";

            try
            {
                if (intVersionNo < 103)
                {
                    if (!await MySqlUtil.ExistsAsync("show columns from goods like 'track_inventory'", tran))
                    {
                        // Existing goods rows get track_inventory 1 through the column default.
                        sqlBatch += "ALTER TABLE goods ADD track_inventory TINYINT NOT NULL DEFAULT '1' AFTER category_id;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'edit_sales_prices'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD edit_sales_prices TINYINT NOT NULL DEFAULT '1';";
                    }

                    // Unguarded redefinition of user.username as VARCHAR(254) NOT NULL. Values
                    // already stored must fit this definition for the change to succeed.
                    sqlBatch += "ALTER TABLE user CHANGE COLUMN username username VARCHAR(254) NOT NULL;";

                    // The three detail tables get the same discount_rate definition, DECIMAL(16,6)
                    // with default 100.00. The change is unguarded, so the column must exist in
                    // each table.
                    sqlBatch += "ALTER TABLE stock_io CHANGE COLUMN discount_rate discount_rate DECIMAL(16, 6) NOT NULL DEFAULT '100.00';";
                    sqlBatch += "ALTER TABLE sq_detail CHANGE COLUMN discount_rate discount_rate DECIMAL(16, 6) NOT NULL DEFAULT '100.00';";
                    sqlBatch += "ALTER TABLE so_detail CHANGE COLUMN discount_rate discount_rate DECIMAL(16, 6) NOT NULL DEFAULT '100.00';";

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'so_summary_view'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD so_summary_view TINYINT NOT NULL DEFAULT '1';";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sq_summary_view'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD sq_summary_view TINYINT NOT NULL DEFAULT '1';";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sb_summary_view'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD sb_summary_view TINYINT NOT NULL DEFAULT '1';";
                    }
                    int intDefault;
                    // This default is the reverse of the one in UpdateV95: online-trial installs
                    // get 1 for enabled_delivery_status, and others get 0. It applies only if the
                    // column is created here.
                    if (gVar.gblnIsUsingOnlineTrial == true)
                    {
                        intDefault = 1;
                    }
                    else
                    {
                        intDefault = 0;
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_delivery_status'", tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_delivery_status TINYINT NOT NULL DEFAULT " + intDefault.ToString() + ";";
                    }
                    if (!await MySqlUtil.ExistsAsync("show tables like 'delivery_status'", tran))
                    {
                        // A three-statement block is queued only when the table is missing. The
                        // primary key is added before the MODIFY because MySQL accepts
                        // AUTO_INCREMENT only on an indexed column, so swapping the two lines
                        // would fail.
                        sqlBatch += @"
                    CREATE TABLE delivery_status (
                        owner_id int(11) NOT NULL DEFAULT '-1',
                        row_id int(11) NOT NULL,
                        note varchar(100) NOT NULL
                    ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
                    ALTER TABLE delivery_status ADD PRIMARY KEY(row_id);
                    ALTER TABLE delivery_status MODIFY row_id int(11) NOT NULL AUTO_INCREMENT;
                ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'delivery_status_id'", tran))
                    {
                        // -1 is the default for rows with no delivery status chosen. This matches
                        // the -1 defaults used for the other link columns in this file.
                        sqlBatch += "ALTER TABLE sb ADD delivery_status_id int NOT NULL DEFAULT '-1';";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'delivery_methods_view'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD delivery_methods_view TINYINT NOT NULL DEFAULT '1';";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'delivery_methods_add'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD delivery_methods_add TINYINT NOT NULL DEFAULT '1';";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'delivery_methods_edit'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD delivery_methods_edit TINYINT NOT NULL DEFAULT '0';";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'delivery_methods_delete'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD delivery_methods_delete TINYINT NOT NULL DEFAULT '0';";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'delivery_status_view'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD delivery_status_view TINYINT NOT NULL DEFAULT '1';";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'delivery_status_add'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD delivery_status_add TINYINT NOT NULL DEFAULT '0';";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'delivery_status_edit'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD delivery_status_edit TINYINT NOT NULL DEFAULT '0';";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'delivery_status_delete'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD delivery_status_delete TINYINT NOT NULL DEFAULT '0';";
                    }
                    // MySQL CHANGE restates the whole column definition. Any attribute not written
                    // here, such as a previous default, is not kept.
                    sqlBatch += "ALTER TABLE delivery_way CHANGE COLUMN note note VARCHAR(100) NOT NULL;";

                    sqlBatch += "ALTER TABLE payment_terms CHANGE COLUMN note note VARCHAR(100) NOT NULL;";

                    // Both description columns become nullable utf8 VARCHAR(1000) with NULL as
                    // default.
                    sqlBatch += "ALTER TABLE receipt CHANGE description description VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch += "ALTER TABLE payment_bill CHANGE description description VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";

                    if (!await MySqlUtil.ExistsAsync("show columns from stock_io like 'row_id_of_so_detail'", tran))
                    {
                        // AFTER soid relies on stock_io.soid, which UpdateV95 adds. Each following
                        // link column is positioned after the one queued just before it, so these
                        // statements must stay in this order within the batch.
                        sqlBatch += "ALTER TABLE stock_io ADD row_id_of_so_detail INT NOT NULL DEFAULT -1 AFTER soid;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from stock_io like 'poid'", tran))
                    {
                        sqlBatch += "ALTER TABLE stock_io ADD poid INT NOT NULL DEFAULT -1 AFTER row_id_of_so_detail;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from stock_io like 'row_id_of_po_detail'", tran))
                    {
                        sqlBatch += "ALTER TABLE stock_io ADD row_id_of_po_detail INT NOT NULL DEFAULT -1 AFTER poid;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from stock_io like 'is_updated_soid'", tran))
                    {
                        // The is_updated_* flags start at 0 for every existing stock_io row.
                        sqlBatch += "ALTER TABLE stock_io ADD is_updated_soid TINYINT NOT NULL DEFAULT 0;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from stock_io like 'is_updated_poid'", tran))
                    {
                        sqlBatch += "ALTER TABLE stock_io ADD is_updated_poid TINYINT NOT NULL DEFAULT 0;";
                    }
                    // The sort_id columns default to 0, so existing rows all share one sort value
                    // until something sets them.
                    if (!await MySqlUtil.ExistsAsync("show columns from stock_io like 'sort_id'", tran))
                    {
                        sqlBatch += "ALTER TABLE stock_io ADD sort_id INT NOT NULL DEFAULT 0;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from sq_detail like 'sort_id'", tran))
                    {
                        sqlBatch += "ALTER TABLE sq_detail ADD sort_id INT NOT NULL DEFAULT 0;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from so_detail like 'sort_id'", tran))
                    {
                        sqlBatch += "ALTER TABLE so_detail ADD sort_id INT NOT NULL DEFAULT 0;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from po_detail like 'sort_id'", tran))
                    {
                        sqlBatch += "ALTER TABLE po_detail ADD sort_id INT NOT NULL DEFAULT 0;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from po_detail_merge like 'sort_id'", tran))
                    {
                        sqlBatch += "ALTER TABLE po_detail_merge ADD sort_id INT NOT NULL DEFAULT 0;";
                    }

                    // The batch here can hold the multi-line CREATE TABLE text. It still goes out
                    // as one command together with the single-line ALTERs.
                    if (sqlBatch.Length > 0)
                    {
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            return false;
                        }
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

        /// <summary>
        /// Adds negative-quantity and price-update switches, owner fields, barcode permissions and
        /// barcode format settings. It also changes the currency symbol column to utf8mb4. It acts
        /// only when intVersionNo &lt; 109.
        /// </summary>
        public static async Task<bool> UpdateV109(int intVersionNo, MySqlTransaction tran)
        {
            bool success = false;
            string sqlBatch = "";

            try
            {
                if (intVersionNo < 109)
                {
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'allow_minus_qty_qtn'", tran))
                    {
                        // Negative quantity is off by default for quotations and sales orders (0)
                        // and on for invoices (1).
                        sqlBatch += "ALTER TABLE sys_para ADD allow_minus_qty_qtn TINYINT NOT NULL DEFAULT 0;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'allow_minus_qty_so'", tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD allow_minus_qty_so TINYINT NOT NULL DEFAULT 0;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'allow_minus_qty_inv'", tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD allow_minus_qty_inv TINYINT NOT NULL DEFAULT 1;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'auto_update_pp'", tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD auto_update_pp TINYINT NOT NULL DEFAULT 1;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from owner like 'is_from_ms_store'", tran))
                    {
                        // The AFTER remark and AFTER owner_name clauses need those owner columns
                        // to exist.
                        sqlBatch += "ALTER TABLE owner ADD is_from_ms_store TINYINT NOT NULL DEFAULT 0 AFTER remark;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'barcode_auto_gen'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD barcode_auto_gen TINYINT NOT NULL DEFAULT '1';";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'barcode_print'", tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD barcode_print TINYINT NOT NULL DEFAULT '1';";
                    }
                    // The three max_barcode columns take their defaults on existing rows: length
                    // 13, prefix type 0 and fixed prefix '0000'.
                    if (!await MySqlUtil.ExistsAsync("show columns from max_barcode like 'len_of_barcode'", tran))
                    {
                        sqlBatch += "ALTER TABLE max_barcode ADD len_of_barcode TINYINT NOT NULL DEFAULT '13';";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from max_barcode like 'prefix_type'", tran))
                    {
                        sqlBatch += "ALTER TABLE max_barcode ADD prefix_type TINYINT NOT NULL DEFAULT '0';";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from max_barcode like 'fixed_prefix'", tran))
                    {
                        sqlBatch += "ALTER TABLE max_barcode ADD fixed_prefix VARCHAR(4) NOT NULL DEFAULT '0000';";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from owner like 'server_id'", tran))
                    {
                        sqlBatch += "ALTER TABLE owner ADD server_id TINYINT NOT NULL DEFAULT '1' AFTER owner_name;";
                    }
                    // MODIFY replaces the whole definition. Because no NOT NULL or DEFAULT is
                    // given, currency_symbol becomes nullable with no explicit default. utf8mb4
                    // stores characters that need four bytes, which utf8 in MySQL does not.
                    sqlBatch += "ALTER TABLE common_currency MODIFY currency_symbol VARCHAR(5) CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;";
                    // This sys_para probe is independent of the auto_update_pp one above, so each
                    // of the two columns is added only if it is missing.
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'auto_update_purchase_price'", tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD auto_update_purchase_price TINYINT NOT NULL DEFAULT 1;";
                    }

                    // The batch is never empty at this point, because the currency_symbol
                    // statement is always appended.
                    if (sqlBatch.Length > 0)
                    {
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            return false;
                        }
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

        /// <summary>
        /// Parses the connection string from MySqlUtil.GetConnectionStr with
        /// MySqlConnectionStringBuilder and returns its UserID. If reading or parsing throws, it
        /// shows the message and returns an empty string. It runs no query and needs no open
        /// connection.
        /// </summary>
        private static string GetUsername()
        {
            string dbName = "";
            try
            {
                string connStr = MySqlUtil.GetConnectionStr();
                var tt = new MySqlConnectionStringBuilder(connStr);
                // The builder holds the parsed keys. UserID returns the user name field of the
                // connection string, which comes back empty if the key is absent.
                dbName = tt.UserID;
            }
            catch (Exception ex)
            {
                // Parse errors, such as an unknown key in the connection string, are reported
                // here. The empty initial value is what gets returned in that case.
                MessageBox.Show(ex.Message);
            }

            return dbName;
        }
    }
}
