/*
 * Brings a MySQL schema forward through versions 67, 69, 74, 76 and 78, and back-fills sales-order
 * links on old invoice rows in stock_io. Each UpdateVnn method takes the stored version number and
 * a shared transaction, and does its work only when that number is below its own target. It probes
 * the live schema with SHOW COLUMNS or SHOW TABLES, collects the needed DDL and DML into one
 * semicolon-separated batch, and runs that batch once on the transaction. Later steps alter
 * columns that earlier ones add (UpdateV78 redefines sb.amount_received from UpdateV74 and
 * pi.amount_paid from UpdateV76), so the steps must run in ascending order. Exceptions are shown
 * in a message box and turned into false, or into -1 for UpdateOldDataSOID.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Printing;
using System.Windows.Controls;
using System.Resources;
using System.Threading.Tasks;
using MySqlConnector;
using System.Management;

namespace seltalor.Util
{
    partial class DBClass
    {
        /// <summary>
        /// Applies the version 67 changes only when intVersionNo is below 67. For a stored 66 every
        /// statement is queued; for 67 or higher it skips to the end and returns true with nothing
        /// executed. Every probe and the final batch run on tran, so it must be the open
        /// transaction shared with the other steps. Returns false when the batch result is negative
        /// or when an exception is caught and shown.
        /// </summary>
        public static async Task<bool> UpdateV67(int intVersionNo, MySqlTransaction tran)
        {
            // Stays false until the whole block completes, so any exception path returns false.
            bool success = false;
            // Statements accumulate here, each ending in a semicolon, so the whole step reaches
            // the server as one multi-statement command.
            string sqlBatch = "";
            try
            {
                if (intVersionNo < 67)
                {
                    //update database to version 67 based on version 66
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'allow_new_row_when_select_same_item'", tran))
                    {
                        // Each ADD is guarded by a probe because adding a column that already
                        // exists fails. This keeps the step rerunnable on a partly upgraded
                        // schema.
                        sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD allow_new_row_when_select_same_item TINYINT NOT NULL DEFAULT '1'; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from owner like 'is_actiaved_ylk_cloud'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE owner ADD is_actiaved_ylk_cloud TINYINT NOT NULL DEFAULT '0' AFTER owner_name; ";
                    }
                    // These CHANGE statements are unguarded and restate tax_rate as DECIMAL(10,4),
                    // so repeating them leaves the same definition. Four decimals let a rate such
                    // as 0.1275 be stored exactly. The statements require each listed table to
                    // have a tax_rate column.
                    sqlBatch = sqlBatch + "ALTER TABLE sq CHANGE tax_rate tax_rate DECIMAL(10,4) NOT NULL DEFAULT '0'; ";
                    sqlBatch = sqlBatch + "ALTER TABLE sq_detail CHANGE tax_rate tax_rate DECIMAL(10,4) NOT NULL DEFAULT '0'; ";
                    sqlBatch = sqlBatch + "ALTER TABLE so CHANGE tax_rate tax_rate DECIMAL(10,4) NOT NULL DEFAULT '0'; ";
                    sqlBatch = sqlBatch + "ALTER TABLE so_detail CHANGE tax_rate tax_rate DECIMAL(10,4) NOT NULL DEFAULT '0'; ";
                    sqlBatch = sqlBatch + "ALTER TABLE sb CHANGE tax_rate tax_rate DECIMAL(10,4) NOT NULL DEFAULT '0'; ";
                    sqlBatch = sqlBatch + "ALTER TABLE stock_io CHANGE tax_rate tax_rate DECIMAL(10,4) NOT NULL DEFAULT '0'; ";
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'tax_rate_decimal_places'", tran))
                    {
                        // AFTER amount_decimal_places needs that column to exist already, or the
                        // ALTER fails.
                        sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD tax_rate_decimal_places TINYINT NOT NULL DEFAULT '2' AFTER amount_decimal_places; ";
                    }
                    sqlBatch = sqlBatch + "ALTER TABLE sys_para CHANGE tax_rate tax_rate DECIMAL(10,4) NOT NULL DEFAULT '0'; ";

                    if (!await MySqlUtil.ExistsAsync("show columns from po_detail like 'tax_rate'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE po_detail ADD tax_rate DECIMAL(10,4) NOT NULL DEFAULT '0' AFTER amount; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from po_detail like 'taxed_price'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE po_detail ADD taxed_price DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER tax_rate; ";
                        // The back-fill sits in the same branch as the ADD, so existing
                        // taxed_price values are not overwritten on a rerun. It must follow the
                        // ADD in the batch because the column does not exist before it. With
                        // tax_rate defaulting to 0, old rows read as untaxed: unit_price 12.5
                        // gives taxed_price 12.5.
                        sqlBatch = sqlBatch + "update po_detail set taxed_price=unit_price; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from po_detail like 'taxed_amount'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE po_detail ADD taxed_amount DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER taxed_price; ";
                        // Same pattern: old line amounts become their taxed amounts, matching the
                        // zero tax rate, and tax keeps its default 0.
                        sqlBatch = sqlBatch + "update po_detail set taxed_amount=amount; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from po_detail like 'tax'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE po_detail ADD tax DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER taxed_amount; ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from po like 'subtotal'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE po ADD subtotal DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER status_id; ";
                        // Seeds subtotal from total_amount, so an old order with total 300 gets
                        // subtotal 300 and tax 0, and 300 + 0 still equals the total.
                        sqlBatch = sqlBatch + "update po set subtotal=total_amount; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from po like 'tax'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE po ADD tax DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER subtotal; ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from pi like 'subtotal'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE pi ADD subtotal DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER total_qty; ";
                        // Same seeding as for po: an existing pi row keeps subtotal equal to
                        // total_amount and tax 0.
                        sqlBatch = sqlBatch + "update pi set subtotal=total_amount; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from pi like 'tax'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE pi ADD tax DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER subtotal; ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from po_detail_merge like 'tax_rate'", tran))
                    {
                        // po_detail_merge receives the same four columns and back-fills as
                        // po_detail, in the same AFTER order. Each AFTER clause names the column
                        // added just before it, so these ADDs must stay in this sequence.
                        sqlBatch = sqlBatch + "ALTER TABLE po_detail_merge ADD tax_rate DECIMAL(10,4) NOT NULL DEFAULT '0' AFTER amount; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from po_detail_merge like 'taxed_price'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE po_detail_merge ADD taxed_price DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER tax_rate; ";
                        sqlBatch = sqlBatch + "update po_detail_merge set taxed_price=unit_price; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from po_detail_merge like 'taxed_amount'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE po_detail_merge ADD taxed_amount DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER taxed_price; ";
                        sqlBatch = sqlBatch + "update po_detail_merge set taxed_amount=amount; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from po_detail_merge like 'tax'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE po_detail_merge ADD tax DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER taxed_amount; ";
                    }

                    // Unconditional: every purchase-return and return row in stock_io is reset to
                    // zero tax, with taxed prices and the taxed amount copied from the untaxed
                    // ones. A rerun therefore overwrites any tax values those rows hold. The two
                    // voucher types are written into the SQL as integers via Convert.ToInt32.
                    sqlBatch = sqlBatch
                        + "update stock_io set tax_rate=0,tax=0,taxed_price=unit_price,taxed_disc_price=unit_price,taxed_amount=amount "
                        + " where voucher_type_id in (" + Convert.ToInt32(gVar.VoucherType.PurchaseReturn).ToString() + "," + Convert.ToInt32(gVar.VoucherType.Return).ToString() + "); ";
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_purchase_tax'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD enabled_purchase_tax TINYINT NOT NULL DEFAULT '1'; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'purchase_tax_rate'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD purchase_tax_rate DECIMAL(10,4) NOT NULL DEFAULT '0'; ";
                    }

                    // An empty batch is not sent. A negative result from ExecuteNonQueryAsync
                    // counts as failure and returns false directly, without a message box.
                    if (sqlBatch.Length > 0)
                    {
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            return false;
                        }
                    }
                }
                // Reached both after a successful batch and when the version was already 67 or
                // higher.
                success = true;
            }
            catch (Exception ex)
            {
                // The exception is only displayed and the method returns false. The transaction is
                // left untouched here.
                MessageBox.Show(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Version 69 step, run when intVersionNo is below 69, so a stored 67 or 68 both execute
        /// it. It adds a nullable logo column to owner if missing, then redefines remark and
        /// description columns on many tables as VARCHAR(1000) utf8.
        /// </summary>
        public static async Task<bool> UpdateV69(int intVersionNo, MySqlTransaction tran)
        {
            string sqlBatch = "";
            bool success = false;
            try
            {
                if (intVersionNo < 69)
                {
                    if (!await MySqlUtil.ExistsAsync("show columns from owner like 'logo'", tran))
                    {
                        // MEDIUMBLOB holds up to about 16 MB of binary data. The NULL default
                        // leaves existing owner rows without a logo.
                        sqlBatch = sqlBatch + "ALTER TABLE owner ADD logo MEDIUMBLOB NULL DEFAULT NULL;";
                    }
                    //update database to version 69 based on version 68
                    sqlBatch = sqlBatch + "ALTER TABLE sq_detail CHANGE remark remark VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    // The widening statements are unguarded CHANGEs that restate the same
                    // definition, so they can run repeatedly. Each needs its table and column to
                    // exist.
                    sqlBatch = sqlBatch + "ALTER TABLE so_detail CHANGE remark remark VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch = sqlBatch + "ALTER TABLE stock_io CHANGE remark remark VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch = sqlBatch + "ALTER TABLE po_detail CHANGE remark remark VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch = sqlBatch + "ALTER TABLE po_detail_merge CHANGE remark remark VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch = sqlBatch + "ALTER TABLE money_io CHANGE remark remark VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch = sqlBatch + "ALTER TABLE customer_supplier_contact CHANGE remark remark VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch = sqlBatch + "ALTER TABLE customer_supplier_addr CHANGE remark remark VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch = sqlBatch + "ALTER TABLE employee CHANGE remark remark VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch = sqlBatch + "ALTER TABLE warehouse CHANGE remark remark VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    // The description columns on the header tables get the same VARCHAR(1000) utf8
                    // definition as the remark columns above.
                    sqlBatch = sqlBatch + "ALTER TABLE sq CHANGE description description VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch = sqlBatch + "ALTER TABLE so CHANGE description description VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch = sqlBatch + "ALTER TABLE sb CHANGE description description VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch = sqlBatch + "ALTER TABLE po CHANGE description description VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch = sqlBatch + "ALTER TABLE pi CHANGE description description VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch = sqlBatch + "ALTER TABLE internal_stockin CHANGE description description VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch = sqlBatch + "ALTER TABLE internal_stockout CHANGE description description VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch = sqlBatch + "ALTER TABLE stock_count CHANGE description description VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch = sqlBatch + "ALTER TABLE goods_transfer CHANGE description description VARCHAR(1000) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";

                    // Here the batch is always non-empty, because the CHANGE statements above are
                    // unconditional.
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
        /// Version 74 step, run when intVersionNo is below 74. It creates sys_para_print and
        /// receive_payement_vs_invoice if missing, makes voucher_date nullable on three tables, and
        /// adds payment columns to receipt. It also adds four payment_terms columns to user and one
        /// column to sys_para.
        /// </summary>
        public static async Task<bool> UpdateV74(int intVersionNo, MySqlTransaction tran)
        {
            bool success = false;
            string sqlBatch = "";
            try
            {
                if (intVersionNo < 74)
                {
                    if (!await MySqlUtil.ExistsAsync("show tables like 'sys_para_print'", tran))
                    {
                        // Guarded by SHOW TABLES because CREATE TABLE without IF NOT EXISTS fails
                        // on an existing table. number_of_rows defaults to 9 and
                        // is_autofit_row_height to 1 for rows inserted without them.
                        sqlBatch = sqlBatch + "CREATE TABLE sys_para_print (row_id INT NOT NULL AUTO_INCREMENT,owner_id INT NOT NULL,msg_id INT NULL,remark VARCHAR(30) NULL,allow_fix_rows TINYINT(4) NULL DEFAULT 0,is_fix_rows TINYINT(4) NULL DEFAULT 0,number_of_rows INT NULL DEFAULT 9,is_insert_blank_rows TINYINT(4) NULL DEFAULT 0,is_autofit_row_height TINYINT(4) NULL DEFAULT 1,PRIMARY KEY(row_id)); ";
                    }
                    // Unguarded redefinitions that leave voucher_date as a nullable DATE and
                    // money_io.brief as VARCHAR(30). Any existing brief value longer than 30
                    // characters may make the ALTER fail or be truncated, depending on the
                    // server's SQL mode.
                    sqlBatch = sqlBatch + "ALTER TABLE sq CHANGE voucher_date voucher_date DATE NULL DEFAULT NULL; ";
                    sqlBatch = sqlBatch + "ALTER TABLE so CHANGE voucher_date voucher_date DATE NULL DEFAULT NULL; ";
                    sqlBatch = sqlBatch + "ALTER TABLE po CHANGE voucher_date voucher_date DATE NULL DEFAULT NULL; ";
                    sqlBatch = sqlBatch + "ALTER TABLE money_io CHANGE COLUMN brief brief VARCHAR(30) NULL; ";
                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'amount_received'", tran))
                    {
                        // amount_received is created here as DECIMAL(16,6); UpdateV78 later
                        // redefines it as DECIMAL(22,6).
                        sqlBatch = sqlBatch + "ALTER TABLE sb ADD amount_received DECIMAL(16, 6) NOT NULL DEFAULT '0' AFTER this_collection; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from receipt like 'payment_mode_id'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE receipt ADD payment_mode_id INT(11) NOT NULL DEFAULT -1 AFTER total_amount; ";
                        // The back-fill joins each receipt to money_io on voucher_id = receipt_id
                        // and the same owner_id, limited to receipt vouchers, and copies
                        // settlement_account_id into payment_mode_id. Receipts with no matching
                        // row keep the default -1.
                        sqlBatch = sqlBatch + "update receipt inner join money_io on money_io.voucher_id=receipt.receipt_id and money_io.owner_id=receipt.owner_id set receipt.payment_mode_id=money_io.settlement_account_id where money_io.voucher_type_id=" + Convert.ToInt32(gVar.VoucherType.Receipt).ToString() + ";";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from receipt like 'row_id_money_io'", tran))
                    {
                        // row_id_money_io starts at -1 for every existing receipt and is not
                        // filled in here.
                        sqlBatch = sqlBatch + "ALTER TABLE receipt ADD row_id_money_io INT(11) NOT NULL DEFAULT -1; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show tables like 'receive_payement_vs_invoice'", tran))
                    {
                        // Indexes on owner_id, rpid, from_doc_type_id and sbid are declared in the
                        // same CREATE. from_doc_type_id, sbid and soid default to -1 when omitted,
                        // and created_datetime is filled by the server.
                        sqlBatch = sqlBatch + "CREATE TABLE receive_payement_vs_invoice (row_id int(11) NOT NULL AUTO_INCREMENT,owner_id int(11) NOT NULL,entity_id int(11) NOT NULL DEFAULT '0',rpid int(30) NOT NULL,from_doc_type_id int(11) NOT NULL DEFAULT '-1',sbid int(11) NOT NULL DEFAULT '-1',payment decimal(22, 6) NOT NULL DEFAULT '0.000000',soid int(11) NOT NULL DEFAULT '-1',created_by int(11) DEFAULT NULL,created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,modified_by int(11) DEFAULT NULL,modified_datetime datetime DEFAULT NULL,PRIMARY KEY(row_id),KEY owner_id (owner_id),KEY rpid (rpid),KEY from_doc_type_id (from_doc_type_id),KEY sbid (sbid)) ENGINE=InnoDB AUTO_INCREMENT=1 DEFAULT CHARSET=utf8; ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'payment_terms_view'", tran))
                    {
                        // payment_terms_view defaults to 1 for existing users, while the add, edit
                        // and delete columns below default to 0.
                        sqlBatch = sqlBatch + "ALTER TABLE user ADD payment_terms_view TINYINT NOT NULL DEFAULT '1'; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'payment_terms_add'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE user ADD payment_terms_add TINYINT NOT NULL DEFAULT '0'; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'payment_terms_edit'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE user ADD payment_terms_edit TINYINT NOT NULL DEFAULT '0'; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'payment_terms_delete'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE user ADD payment_terms_delete TINYINT NOT NULL DEFAULT '0'; ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_purchased_by_so'", tran))
                    {
                        // Existing sys_para rows get 0 for enabled_purchased_by_so.
                        sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD enabled_purchased_by_so TINYINT NOT NULL DEFAULT '0'; ";
                    }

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
        /// Version 76 step, run when intVersionNo is below 76. It follows the pattern UpdateV74
        /// used for receipt: adds pi.amount_paid and pi.status_id, and payment mode, money_io link
        /// and source-document columns to payment_bill. It also creates
        /// make_payment_vs_receive_items if missing.
        /// </summary>
        public static async Task<bool> UpdateV76(int intVersionNo, MySqlTransaction tran)
        {
            bool success = false;
            string sqlBatch = "";
            try
            {
                if (intVersionNo < 76)
                {
                    // Repeats the po.voucher_date redefinition from UpdateV74 unconditionally. It
                    // restates the same definition, so a database that already ran UpdateV74 ends
                    // in the same state.
                    sqlBatch = sqlBatch + "ALTER TABLE po CHANGE voucher_date voucher_date DATE NULL DEFAULT NULL; ";
                    if (!await MySqlUtil.ExistsAsync("show columns from pi like 'amount_paid'", tran))
                    {
                        // AFTER this_payment requires that pi column to exist. status_id below is
                        // placed AFTER amount_paid, so this ADD must come first in the batch when
                        // both columns are new.
                        sqlBatch = sqlBatch + "ALTER TABLE pi ADD amount_paid DECIMAL(22, 6) NOT NULL DEFAULT '0' AFTER this_payment; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from payment_bill like 'payment_mode_id'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE payment_bill ADD payment_mode_id INT(11) NOT NULL DEFAULT -1 AFTER total_amount; ";
                        // Same back-fill as for receipt: payment_bill.payment_id is matched to
                        // money_io.voucher_id within the same owner, limited to payment vouchers.
                        // Unmatched bills keep -1.
                        sqlBatch = sqlBatch + "update payment_bill inner join money_io on money_io.voucher_id=payment_bill.payment_id and money_io.owner_id=payment_bill.owner_id set payment_bill.payment_mode_id=money_io.settlement_account_id where money_io.voucher_type_id=" + Convert.ToInt32(gVar.VoucherType.Payment).ToString() + ";";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from payment_bill like 'row_id_money_io'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE payment_bill ADD row_id_money_io INT(11) NOT NULL DEFAULT -1; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show tables like 'make_payment_vs_receive_items'", tran))
                    {
                        // Created with an index named mpid on payment_id. The defaults follow
                        // receive_payement_vs_invoice, with piid and poid in place of sbid and
                        // soid.
                        sqlBatch = sqlBatch + "CREATE TABLE make_payment_vs_receive_items ( row_id int(11) NOT NULL AUTO_INCREMENT, owner_id int(11) NOT NULL, entity_id int(11) NOT NULL DEFAULT '0', payment_id int(30) NOT NULL, from_doc_type_id int(11) NOT NULL DEFAULT '-1', piid int(11) NOT NULL DEFAULT '-1', payment decimal(22, 6) NOT NULL DEFAULT '0.000000', poid int(11) NOT NULL DEFAULT '-1', created_by int(11) DEFAULT NULL, created_datetime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP, modified_by int(11) DEFAULT NULL, modified_datetime datetime DEFAULT NULL, PRIMARY KEY(row_id), KEY owner_id (owner_id), KEY mpid (payment_id), KEY from_doc_type_id (from_doc_type_id), KEY piid (piid)) ENGINE=InnoDB AUTO_INCREMENT=1 DEFAULT CHARSET=utf8 COMMENT=''; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from payment_bill like 'from_doc_type'", tran))
                    {
                        // from_doc_type and from_doc_id are added to existing bills as -1 and are
                        // not back-filled.
                        sqlBatch = sqlBatch + "ALTER TABLE payment_bill ADD from_doc_type INT(11) NOT NULL DEFAULT -1; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from payment_bill like 'from_doc_id'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE payment_bill ADD from_doc_id INT(11) NOT NULL DEFAULT -1; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from pi like 'status_id'", tran))
                    {
                        // Every existing pi row receives status_id 0.
                        sqlBatch = sqlBatch + "ALTER TABLE pi ADD status_id TINYINT NOT NULL DEFAULT 0 AFTER amount_paid; ";
                    }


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
        /// Version 78 step, run when intVersionNo is below 78. It adds enabled_small_change to
        /// sys_para and actual_paid and small_change to sb, widens money columns on sb and pi to
        /// DECIMAL(22,6), and drops sb.collection_status if present.
        /// </summary>
        public static async Task<bool> UpdateV78(int intVersionNo, MySqlTransaction tran)
        {
            bool success = false;
            string sqlBatch = "";
            try
            {
                if (intVersionNo < 78)
                {
                    sqlBatch = "";

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_small_change'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD enabled_small_change TINYINT NOT NULL DEFAULT '0'; ";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'actual_paid'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE sb ADD actual_paid DECIMAL(22, 6) NOT NULL DEFAULT '0' AFTER this_collection; ";
                        // Copies this_collection into actual_paid for existing rows: 250.00
                        // collected gives actual_paid 250.00, with small_change 0.
                        sqlBatch = sqlBatch + "update sb set actual_paid=this_collection;";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'small_change'", tran))
                    {
                        // Placed AFTER actual_paid, so this ADD must follow the actual_paid ADD in
                        // the batch when both columns are new.
                        sqlBatch = sqlBatch + "ALTER TABLE sb ADD small_change DECIMAL(22, 6) NOT NULL DEFAULT '0' AFTER actual_paid; ";
                    }
                    // These unguarded CHANGEs assume their columns exist: actual_paid and
                    // small_change from just above, amount_received from UpdateV74 and amount_paid
                    // from UpdateV76. Widening DECIMAL(16,6) to DECIMAL(22,6) raises the integer
                    // digits from 10 to 16 and keeps every existing value intact.
                    sqlBatch = sqlBatch + "ALTER TABLE sb CHANGE COLUMN actual_paid actual_paid DECIMAL(22, 6) NOT NULL DEFAULT '0'; ";
                    sqlBatch = sqlBatch + "ALTER TABLE sb CHANGE COLUMN small_change small_change DECIMAL(22, 6) NOT NULL DEFAULT '0'; ";
                    sqlBatch = sqlBatch + "ALTER TABLE sb CHANGE COLUMN amount_received amount_received DECIMAL(22, 6) NOT NULL DEFAULT '0'; ";
                    sqlBatch = sqlBatch + "ALTER TABLE pi CHANGE COLUMN amount_paid amount_paid DECIMAL(22, 6) NOT NULL DEFAULT '0'; ";
                    // Unlike the ADD guards, this condition is positive: the DROP is queued only
                    // when the column is present, since dropping a missing column fails.
                    if (await MySqlUtil.ExistsAsync("show columns from sb like 'collection_status'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE sb DROP COLUMN collection_status; ";
                    }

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
        /// Links old invoice rows in stock_io to their so_detail lines and marks each handled row
        /// with is_updated_soid=1. Returns 1 when the probe finds no pending row, and otherwise the
        /// result of the last update executed. Returns -1 as soon as any update returns a negative
        /// value or an exception is caught.
        /// </summary>
        public static async Task<int> UpdateOldDataSOID(MySqlTransaction tran)
        {
            // Starts at 1 so that the no-work path reports success without executing anything.
            int intResult = 1;
            // Counts statements queued since the last flush, for the 500-statement limit below.
            int intCount = 0;
            DataTable dtAllSB;
            try
            {
                // Probes for any invoice row that still has a positive soid, no so_detail row id
                // and no processed flag; limit 0,1 stops at the first match. After the final
                // update below runs, no row meets these conditions, so a second call returns 1 at
                // once.
                if (await MySqlUtil.ExistsAsync($"select row_id from stock_io " +
                    $" where voucher_type_id={Convert.ToInt32(gVar.VoucherType.Invoice)} " +
                    $" and soid>0 and row_id_of_so_detail<0 and is_updated_soid=0 limit 0,1", tran))
                {
                    // Distinct sbid/soid pairs for non-return sb rows with is_from_multiple_so=0.
                    // Each pair gets its own UPDATE statement.
                    dtAllSB = await MySqlUtil.GetDataTableAsync($" select distinct sbid,soid " +
                        $" from sb " +
                        $" where soid>0 and is_return=0 and is_from_multiple_so=0 ", tran);//一张so对应一张sb      
                    string strAllSQLScript = "";
                    for (int intI = 0; intI < dtAllSB.Rows.Count; intI++)
                    {
                        intCount = intCount + 1;
                        // A semicolon is added only between statements, so the script never begins
                        // with a separator.
                        if (strAllSQLScript.Length > 0)
                        {
                            strAllSQLScript = strAllSQLScript + ";";
                        }
                        string strSBID = dtAllSB.Rows[intI]["sbid"].ToString();
                        string strSOID = dtAllSB.Rows[intI]["soid"].ToString();
                        // For one pair, that invoice's stock_io rows are joined to that order's
                        // so_detail lines by goods_id alone. The join copies the order id and
                        // detail row id and sets the flag. The is_updated_soid=0 condition leaves
                        // already-processed rows untouched.
                        strAllSQLScript = strAllSQLScript + $"update stock_io " +
                            $" inner join so_detail on so_detail.goods_id=stock_io.goods_id " +
                            $" set stock_io.soid=so_detail.soid,stock_io.row_id_of_so_detail=so_detail.row_id " +
                            $",stock_io.is_updated_soid=1 where stock_io.voucher_id=" + strSBID + " and " +
                            $"stock_io.voucher_type_id={Convert.ToInt32(gVar.VoucherType.Invoice)} and " +
                            $"so_detail.soid=" + strSOID + " and stock_io.is_updated_soid=0"; ;
                        // Flushes every 500 statements to bound the script size. With 1,200 pairs
                        // the script runs after the 500th and 1,000th pairs, and the remaining 200
                        // are sent after the loop.
                        if (intCount >= 500)
                        {
                            intResult = await MySqlUtil.ExecuteNonQueryAsync(strAllSQLScript, tran);
                            if (intResult < 0)
                            {
                                return -1;
                            }
                            else
                            {
                                // Reset only after a non-negative result; a failed flush has
                                // already returned -1.
                                intCount = 0;
                                strAllSQLScript = "";
                            }
                        }
                    }//end for
                    // Sends the leftover statements. Skipped when the pair count was zero or an
                    // exact multiple of 500.
                    if (strAllSQLScript.Length > 0)
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(strAllSQLScript, tran);
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }
                    //处理合并发货单的（一张发货单，商品对应多个soid）
                    string strAllSBID = gFun.RemoveExtraChar(await MySqlUtil.GetSingleValueAsync($" select group_concat(distinct sbid separator ',') " +
                        $" from sb " +
                        $" where is_return=0 and is_from_multiple_so=1 ", null), ",");
                    // strAllSBID is the comma list of sbid values with is_from_multiple_so=1,
                    // built by group_concat and passed through gFun.RemoveExtraChar. When it is
                    // null or empty the multi-order pass is skipped.
                    if (strAllSBID != null && strAllSBID.Length > 0)
                    {
                        // Collects the distinct positive soid values already stored on those
                        // invoices' stock_io rows. Both id lists are placed directly into IN
                        // clauses.
                        string strAllSOID = gFun.RemoveExtraChar(await MySqlUtil.GetSingleValueAsync($" select group_concat(distinct soid separator ',') " +
                            $" from stock_io " +
                            $" where voucher_id in ({strAllSBID}) and  " +
                            $" voucher_type_id={Convert.ToInt32(gVar.VoucherType.Invoice)} " +
                            $" and soid>0", null), ",");
                        if (strAllSOID != null && strAllSOID.Length > 0)
                        {
                            // Here both goods_id and soid must match, because one invoice mixes
                            // goods from several orders and only the soid stored on each row tells
                            // which order line it belongs to. Only row_id_of_so_detail and the
                            // flag are set; the existing soid is kept.
                            intResult = await MySqlUtil.ExecuteNonQueryAsync($"update stock_io " +
                                $" inner join so_detail on so_detail.goods_id=stock_io.goods_id " +
                                $" and so_detail.soid=stock_io.soid " +
                                $" set stock_io.row_id_of_so_detail=so_detail.row_id " +
                                $",stock_io.is_updated_soid=1 where stock_io.soid in ({strAllSOID}) and " +
                                $"stock_io.voucher_type_id={Convert.ToInt32(gVar.VoucherType.Invoice)} " +
                                $" and stock_io.row_id_of_so_detail<0 and stock_io.is_updated_soid=0", tran);
                            if (intResult < 0)
                            {
                                return -1;
                            }
                        }
                    }
                    //把没找到匹配相应的SO明细项（这些商品可能完全是非关联订单里的货品，只是混了关联订单的发货单写入的该商品的soid）soid设为-1
                    intResult = await MySqlUtil.ExecuteNonQueryAsync($"update stock_io set soid=-1 " +
                        $" where voucher_type_id={Convert.ToInt32(gVar.VoucherType.Invoice)} " +
                        $" and is_updated_soid=0 and row_id_of_so_detail<0", tran);
                    // Rows still unflagged and without a detail row after both passes get soid -1,
                    // which stops the probe above from matching them again. Their is_updated_soid
                    // stays 0.
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from the probe, a lookup or an update, shows its message
                // and turns the result into -1. No rollback happens here.
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }
    }//class DBClass
}
