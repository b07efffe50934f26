/*
 * Brings a MySQL database's schema up through internal versions 30, 32 and 35, one async step per
 * version. Each step takes the caller's transaction and the stored version number, and does
 * nothing unless that number is below its own threshold. A step asks MySqlUtil.ExistsAsync about
 * columns and tables, appends only the missing DDL and backfill statements to one semicolon-joined
 * string, then sends that whole string in a single ExecuteNonQueryAsync call on the same
 * transaction. All probes run before the batch executes, so they see the schema as it was when the
 * step began. Only UpdateV35 writes a new number into db_version.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using MySqlConnector;

namespace seltalor.Util
{
    partial class DBClass
    {
        //Version30=2019-02-14 Start        
        static private async System.Threading.Tasks.Task<bool> UpdateV30(MySqlTransaction tran, int intVersionNo)
        {
            // Stays false unless the try block runs to its end, so both an exception and a
            // negative execute result make the step report false.
            bool success = false;
            // Collects every statement for this step so they reach the server in one round trip.
            string sqlBatch = "";
            // Overwritten below from the international-install flag before any statement uses it.
            String strDefaultValue = "0";

            try
            {
                // A database already at 30 or above skips the block and still returns true; for
                // example, intVersionNo 32 returns true with no SQL sent. Inside the block the
                // category_name CHANGE is appended without a probe, because redefining a column to
                // the same definition can be repeated, while ADD would fail on an existing column.
                if (intVersionNo < 30)
                {
                    //category_name need to change to 100 length
                    sqlBatch += "ALTER TABLE goods_category CHANGE category_name category_name VARCHAR(100) CHARACTER SET utf8 COLLATE utf8_general_ci NOT NULL;";

                    //employee related_user_id
                    if (!await MySqlUtil.ExistsAsync("show columns from employee like 'related_user_id'", tran))
                    {
                        // Existing employee rows get -1, the same default this file gives the
                        // other id columns it adds.
                        sqlBatch += "ALTER TABLE employee ADD related_user_id INT NOT NULL DEFAULT '-1';";
                    }

                    //payment terms
                    if (!await MySqlUtil.ExistsAsync("show tables like 'payment_terms'", tran))
                    {
                        // The table is created without a key first; the next two statements add
                        // the primary key and then auto-increment, an order MySQL requires because
                        // AUTO_INCREMENT is allowed only on a key column.
                        sqlBatch += "CREATE TABLE payment_terms( owner_id int(11) NOT NULL, row_id int(11) NOT NULL, note varchar(50) NOT NULL) ENGINE = InnoDB DEFAULT CHARSET = utf8;";
                        sqlBatch += "ALTER TABLE payment_terms ADD PRIMARY KEY(row_id);";
                        sqlBatch += "ALTER TABLE payment_terms MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1;";
                    }

                    //SO customer_po_no
                    if (!await MySqlUtil.ExistsAsync("show columns from so like 'customer_po_no'", tran))
                    {
                        // Added to so and, just below, to sb, each behind its own probe, so a
                        // table that already has the column is left as it is.
                        sqlBatch += "ALTER TABLE so ADD customer_po_no VARCHAR(30) NULL DEFAULT NULL;";
                    }

                    //SO payment_tearms
                    if (!await MySqlUtil.ExistsAsync("show columns from so like 'payment_tearms_id'", tran))
                    {
                        // The probe and the ALTER spell the column payment_tearms_id the same way,
                        // so the check matches the column this line creates.
                        sqlBatch += "ALTER TABLE so ADD payment_tearms_id INT NOT NULL DEFAULT '-1';";
                    }

                    //SB customer_po_no
                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'customer_po_no'", tran))
                    {
                        sqlBatch += "ALTER TABLE sb ADD customer_po_no VARCHAR(30) NULL DEFAULT NULL;";
                    }

                    //SB payment_tearms
                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'payment_tearms_id'", tran))
                    {
                        sqlBatch += "ALTER TABLE sb ADD payment_tearms_id INT NOT NULL DEFAULT '-1';";
                    }

                    //============================================
                    if (gVar.gblnIsInstalledInternationalSW)
                    {
                        // The flag picks one default for the three sys_para switches below; the
                        // existing sys_para rows take that value when the columns are added.
                        strDefaultValue = "1";
                    }
                    else
                    {
                        strDefaultValue = "0";
                    }

                    //sys_para enabled_invoice
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_invoice'", tran))
                    {
                        // The default is passed through gFun.SngQuote before it is spliced into
                        // the DEFAULT clause, so the column default is built from the flag chosen
                        // above.
                        sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD enabled_invoice TINYINT NOT NULL DEFAULT " + gFun.SngQuote(strDefaultValue) + ";";
                    }

                    //sys_para enabled_customer_po_no
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_customer_po_no'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD enabled_customer_po_no TINYINT NOT NULL DEFAULT " + gFun.SngQuote(strDefaultValue) + ";";
                    }

                    //sys_para enabled_payment_terms
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_payment_terms'", tran))
                    {
                        sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD enabled_payment_terms TINYINT NOT NULL DEFAULT " + gFun.SngQuote(strDefaultValue) + ";";
                    }

                    //owner bank_account
                    if (!await MySqlUtil.ExistsAsync("show columns from owner like 'bank_account'", tran))
                    {
                        sqlBatch += "ALTER TABLE owner ADD bank_account VARCHAR(300) NULL DEFAULT NULL;";
                    }

                    //sq-------------------------
                    if (!await MySqlUtil.ExistsAsync("show columns from sq like 'customer_contact_id'", tran))
                    {
                        // AFTER customer_address_id only places the column; it needs
                        // customer_address_id to exist in sq.
                        sqlBatch += "ALTER TABLE sq ADD customer_contact_id INT NOT NULL DEFAULT '-1' AFTER customer_address_id;";
                    }

                    //sb custeomer_address_id has error, it is custeomer  , we need to change custeomer to customer
                    if (await MySqlUtil.ExistsAsync("show columns from sb like 'custeomer_address_id'", tran))
                    {
                        // Unlike the other probes, this one runs the statement only when the
                        // column is present. Because it is appended before the backfill further
                        // down, sb already has customer_address_id when that backfill runs in the
                        // same batch.
                        sqlBatch += "ALTER TABLE sb CHANGE custeomer_address_id customer_address_id INT(11) NULL DEFAULT NULL;";
                    }

                    //so----------------------
                    if (!await MySqlUtil.ExistsAsync("show columns from so like 'customer_contact_id'", tran))
                    {
                        // Like sq, the new so column is placed after customer_address_id.
                        sqlBatch += "ALTER TABLE so ADD customer_contact_id INT NOT NULL DEFAULT '-1' AFTER customer_address_id;";
                    }

                    //sb-------------------    
                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'customer_contact_id'", tran))
                    {
                        // Added before the contact-table block so the sb backfill later in the
                        // batch has a column to write.
                        sqlBatch += "ALTER TABLE sb ADD customer_contact_id INT NOT NULL DEFAULT '-1';";
                    }

                    //customer_supplier_contact
                    if (!await MySqlUtil.ExistsAsync("show tables like 'customer_supplier_contact'", tran))
                    {
                        // The whole block, including the copy and the three updates, runs only
                        // when the contact table is missing, so the data migration happens once.
                        sqlBatch += "CREATE TABLE customer_supplier_contact( row_id int(11) NOT NULL, customer_supplier_id int(11) NOT NULL, owner_id int(11) NOT NULL, contact varchar(30) DEFAULT NULL, mobile varchar(30) DEFAULT NULL, tel varchar(30) DEFAULT NULL, fax varchar(30) DEFAULT NULL, wechat varchar(30) DEFAULT NULL, email varchar(50) DEFAULT NULL, remark varchar(100) DEFAULT NULL, is_default int(11) NOT NULL DEFAULT 0) ENGINE = InnoDB DEFAULT CHARSET = utf8;";
                        // Same key-then-auto-increment order as for payment_terms.
                        sqlBatch += "ALTER TABLE customer_supplier_contact ADD PRIMARY KEY(row_id);";
                        sqlBatch += "ALTER TABLE customer_supplier_contact MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1;";
                        //copy old customer_supplier_addr data into new table customer_supplier_contact
                        sqlBatch += "insert into customer_supplier_contact(row_id,owner_id,customer_supplier_id,contact,mobile,tel,wechat,email,remark,is_default) select address_id,owner_id,customer_supplier_id,contact,mobile,tel,wechat,email,remark,is_default from customer_supplier_addr;";
                        //update customer_contact_id
                        sqlBatch += "update sq set customer_contact_id=customer_address_id;";
                        // Contact rows reuse each address_id as their row_id, so setting
                        // customer_contact_id to customer_address_id points a document at the
                        // contact copied from its old address row. For example, an sq row with
                        // customer_address_id 7 gets customer_contact_id 7, which is the contact
                        // whose row_id came from address 7.
                        sqlBatch += "update so set customer_contact_id=customer_address_id;";
                        // This relies on the earlier statements in the same batch that rename sb's
                        // column and add sb.customer_contact_id.
                        sqlBatch += "update sb set customer_contact_id=customer_address_id;";
                    }

                    //------customer_supplier_addr fax---------
                    if (!await MySqlUtil.ExistsAsync("show columns from customer_supplier_addr like 'fax'", tran))
                    {
                        // Appended after the copy above, so in the batch that creates the contact
                        // table the insert runs before customer_supplier_addr has a fax column.
                        sqlBatch += "ALTER TABLE customer_supplier_addr ADD fax VARCHAR(30) NULL DEFAULT NULL;";
                    }

                    // Sends the batch only when something was appended.
                    if (sqlBatch.Length > 0)
                    {
                        // A negative count is treated as failure; errors thrown by the server go
                        // to the catch block instead.
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            // Returns without showing a message, unlike the exception path.
                            return false;
                        }
                    }
                }

                // Also reached when the version guard skipped the block.
                success = true;
            }
            catch (Exception ex)
            {
                // Shows the error to the user and lets the method return false; the caller decides
                // what to do with the transaction.
                MessageBox.Show(ex.Message);
            }

            // Holds true only when the try block finished.
            return success;
        }

        //Version30=2019-02-14 End



        //Version32=2019-02-19 Start  
        static public async System.Threading.Tasks.Task<bool> UpdateV32(MySqlTransaction tran, int intVersionNo)
        {
            // Same result pattern as UpdateV30: false unless the try block completes.
            bool success = false;
            // Starts empty; unlike UpdateV30, this step may append nothing at all.
            string sqlBatch = "";
            

            try
            {
                // Runs only for databases below version 32; UpdateV30's guard does not stop this
                // one, so a version 29 database runs both.
                if (intVersionNo < 32)
                {

                    //sys_para auto_check_new_version_when_startup
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'auto_check_new_version_when_startup'", tran))
                    {
                        // This flag and the next two default to enabled for existing sys_para
                        // rows.
                        sqlBatch += "ALTER TABLE sys_para ADD auto_check_new_version_when_startup TINYINT NOT NULL DEFAULT '1';";
                    }

                    //sys_para show_upgrade_btn_on_about
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'show_upgrade_btn_on_about'", tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD show_upgrade_btn_on_about TINYINT NOT NULL DEFAULT '1';";
                    }


                    //sys_para print_sb_when_inv_enabled
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'print_sb_when_inv_enabled'", tran))
                    {
                        sqlBatch += "ALTER TABLE sys_para ADD print_sb_when_inv_enabled TINYINT NOT NULL DEFAULT '1';";
                    }

                    //po_detail
                    if (!await MySqlUtil.ExistsAsync("show columns from po_detail like 'is_small_unit'", tran))
                    {
                        // New rows default to is_small_unit 1.
                        sqlBatch += "ALTER TABLE po_detail ADD is_small_unit TINYINT NOT NULL DEFAULT '1';";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from po_detail like 'qty_small_unit'", tran))
                    {
                        // Holds the quantity converted into the goods' small unit.
                        sqlBatch += "ALTER TABLE po_detail ADD qty_small_unit DECIMAL(16,6) NOT NULL DEFAULT '0';";
                    }
                    if (!await MySqlUtil.ExistsAsync("show columns from po_detail like 'rec_qty_small_unit'", tran))
                    {
                        // The backfill statements sit inside this probe, so they run only in the
                        // batch that adds rec_qty_small_unit. That keeps the migration from
                        // running again.
                        sqlBatch += "ALTER TABLE po_detail ADD rec_qty_small_unit DECIMAL(16,6) NOT NULL DEFAULT '0';";
                        // Lines whose unit_id is the goods' small unit copy qty and rec_qty
                        // unchanged and are flagged 1.
                        sqlBatch += "update po_detail  inner join goods on po_detail.goods_id=goods.goods_id and po_detail.unit_id=goods.small_unit_id  set po_detail.qty_small_unit=po_detail.qty, po_detail.rec_qty_small_unit=po_detail.rec_qty, po_detail.is_small_unit=1;";
                        // Lines in the big unit are multiplied by unit_conversion_rate and flagged
                        // 0; for example, qty 3 with rate 12 gives qty_small_unit 36. Lines that
                        // match neither unit keep the defaults of 0 quantities and flag 1.
                        sqlBatch += "update po_detail  inner join goods on po_detail.goods_id=goods.goods_id and po_detail.unit_id=goods.big_unit_id  set po_detail.qty_small_unit=po_detail.qty*goods.unit_conversion_rate, po_detail.rec_qty_small_unit=po_detail.rec_qty*goods.unit_conversion_rate, po_detail.is_small_unit=0;";
                    }
                    

                    //po_detail_merge
                    if (!await MySqlUtil.ExistsAsync("show columns from po_detail_merge like 'is_small_unit'", tran))
                    {
                        // po_detail_merge gets the same three columns and backfill as po_detail.
                        sqlBatch += "ALTER TABLE po_detail_merge ADD is_small_unit TINYINT NOT NULL DEFAULT '1';";
                    }
                    // Converted quantity column for the merged lines.
                    if (!await MySqlUtil.ExistsAsync("show columns from po_detail_merge like 'qty_small_unit'", tran))
                    {
                        sqlBatch += "ALTER TABLE po_detail_merge ADD qty_small_unit DECIMAL(16,6) NOT NULL DEFAULT '0';";
                    }
                    // Again, the backfill is tied to the rec_qty_small_unit probe.
                    if (!await MySqlUtil.ExistsAsync("show columns from po_detail_merge like 'rec_qty_small_unit'", tran))
                    {
                        sqlBatch += "ALTER TABLE po_detail_merge ADD rec_qty_small_unit DECIMAL(16,6) NOT NULL DEFAULT '0';";
                        // Small-unit lines are copied as they are and flagged 1.
                        sqlBatch += "update po_detail_merge  inner join goods on po_detail_merge.goods_id=goods.goods_id and po_detail_merge.unit_id=goods.small_unit_id  set po_detail_merge.qty_small_unit=po_detail_merge.qty, po_detail_merge.rec_qty_small_unit=po_detail_merge.rec_qty, po_detail_merge.is_small_unit=1;";
                        // Big-unit lines are scaled by unit_conversion_rate, the same rule as for
                        // po_detail.
                        sqlBatch += "update po_detail_merge  inner join goods on po_detail_merge.goods_id=goods.goods_id and po_detail_merge.unit_id=goods.big_unit_id  set po_detail_merge.qty_small_unit=po_detail_merge.qty*goods.unit_conversion_rate, po_detail_merge.rec_qty_small_unit=po_detail_merge.rec_qty*goods.unit_conversion_rate, po_detail_merge.is_small_unit=0;";
                    }


                    // An up-to-date schema leaves the batch empty, and then nothing is sent.
                    if (sqlBatch.Length > 0)
                    {
                        // A negative result counts as failure.
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            // Returns false without a message.
                            return false;
                        }
                    }
                }

                // Also reached when the guard skipped the block or when the batch was empty.
                success = true;
            }
            catch (Exception ex)
            {
                // Same error display as UpdateV30.
                MessageBox.Show(ex.Message);
            }

            // The caller sees false for both a failed execute and an exception.
            return success;
        }
        //Version32=2019-02-19 End


        //35
        static public async System.Threading.Tasks.Task<bool> UpdateV35(MySqlTransaction tran, int intVersionNo)
        {
            // Becomes true only when the try block completes.
            bool success = false;
            // Collects this step's statements, which always end with the version update.
            string sqlBatch = "";
            // A number spliced directly into the DEFAULT clause, unlike the quoted string in
            // UpdateV30.
            int intDefault = 0;

            try
            {
                // Databases at version 35 or above skip everything, including the version update.
                if (intVersionNo < 35)
                {

                    //customer_supplier
                    if (!await MySqlUtil.ExistsAsync("show columns from customer_supplier like 'payment_terms_id'", tran))
                    {
                        // customer_supplier gets the column spelled payment_terms_id, not the
                        // sb/so spelling payment_tearms_id.
                        sqlBatch += "ALTER TABLE customer_supplier ADD payment_terms_id INT NOT NULL DEFAULT '-1';";
                    }

                    // Widens tel to 100 characters in both tables without a probe, because a
                    // CHANGE can be repeated. This statement needs the customer_supplier_contact
                    // table created by UpdateV30.
                    sqlBatch += "ALTER TABLE customer_supplier_contact CHANGE tel tel VARCHAR(100) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch += "ALTER TABLE customer_supplier_addr CHANGE tel tel VARCHAR(100) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";

                    // Rows with owner_id -1 are removed before row_id is redefined on the next
                    // line.
                    sqlBatch += "delete from delivery_way where owner_id=-1;";
                    // Setting AUTO_INCREMENT to 1 lets InnoDB move the counter to one past the
                    // highest remaining row_id.
                    sqlBatch += "ALTER TABLE delivery_way MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1;";

                    //owner - add fax
                    if (!await MySqlUtil.ExistsAsync("show columns from owner like 'fax'", tran))
                    {
                        // Placed after tel; this needs owner.tel to exist.
                        sqlBatch += "ALTER TABLE owner ADD fax VARCHAR(30) NULL DEFAULT NULL AFTER tel;";
                    }

                    // sb - add subtotal and  tax_rate, tax, shipping
                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'subtotal'", tran))
                    {
                        // Seeded from total_amount only in the batch that adds the column, so
                        // older bills read as subtotal equal to total with zero tax and shipping.
                        // For example, total_amount 100 gives subtotal 100, tax 0, shipping 0.
                        sqlBatch += "ALTER TABLE sb ADD subtotal DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER total_qty;";
                        sqlBatch += "UPDATE sb SET subtotal = total_amount;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'tax_rate'", tran))
                    {
                        // AFTER subtotal works on a fresh database because the subtotal ADD comes
                        // earlier in the same batch.
                        sqlBatch += "ALTER TABLE sb ADD tax_rate DECIMAL(10,2) UNSIGNED NOT NULL DEFAULT '0' AFTER subtotal;";                        
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'tax'", tran))
                    {
                        // Tax amount column, placed after tax_rate.
                        sqlBatch += "ALTER TABLE sb ADD tax DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER tax_rate;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'shipping'", tran))
                    {
                        // Shipping column, placed after tax, which completes the chain subtotal,
                        // tax_rate, tax, shipping.
                        sqlBatch += "ALTER TABLE sb ADD shipping DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER tax;";
                    }

                    // so - add subtotal and  tax_rate, tax, shipping
                    if (!await MySqlUtil.ExistsAsync("show columns from so like 'subtotal'", tran))
                    {
                        // so anchors its subtotal after total_shiped_qty, because sb uses
                        // total_qty instead.
                        sqlBatch += "ALTER TABLE so ADD subtotal DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER total_shiped_qty;";
                        sqlBatch += "UPDATE so SET subtotal = total_amount;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from so like 'tax_rate'", tran))
                    {
                        // Same unsigned rate definition as for sb.
                        sqlBatch += "ALTER TABLE so ADD tax_rate DECIMAL(10,2) UNSIGNED NOT NULL DEFAULT '0' AFTER subtotal;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from so like 'tax'", tran))
                    {
                        // Placed after tax_rate, as for sb.
                        sqlBatch += "ALTER TABLE so ADD tax DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER tax_rate;";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from so like 'shipping'", tran))
                    {
                        // Completes the same column chain on so.
                        sqlBatch += "ALTER TABLE so ADD shipping DECIMAL(22,6) NOT NULL DEFAULT '0' AFTER tax;";
                    }

                    //============================================
                    if (gVar.gblnIsInstalledInternationalSW)
                    {
                        // The international-install flag turns the two sales switches on by
                        // default for existing rows.
                        intDefault = 1;
                    }
                    else
                    {
                        intDefault = 0;
                    }

                    //sys_para enabled_sales_tax
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_sales_tax'", tran))
                    {
                        // intDefault.ToString() gives "1" or "0", so the clause reads, for
                        // example, DEFAULT 1.
                        sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD enabled_sales_tax TINYINT NOT NULL DEFAULT " + intDefault.ToString() + ";";
                    }

                    //sys_para enabled_sales_shipping
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_sales_shipping'", tran))
                    {
                        // Uses the same default as enabled_sales_tax.
                        sqlBatch = sqlBatch + "ALTER TABLE sys_para ADD enabled_sales_shipping TINYINT NOT NULL DEFAULT " + intDefault.ToString() + ";";
                    }

                    //sb add invoice_no
                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'invoice_no'", tran))
                    {
                        // The invoice number is placed after voucher_no and copied from it once,
                        // so existing bills start with invoice_no equal to their voucher_no.
                        sqlBatch += "ALTER TABLE sb ADD invoice_no VARCHAR(30) NULL DEFAULT NULL AFTER voucher_no;";
                        //copy voucher_no to invoice_no
                        sqlBatch += "UPDATE sb SET invoice_no = voucher_no;";
                    }

                    //voucher_no_start_letter add invoice
                    if (!await MySqlUtil.ExistsAsync("show columns from voucher_no_start_letter like 'invoice'", tran))
                    {
                        // Existing rows get INV as the invoice prefix.
                        sqlBatch += "ALTER TABLE voucher_no_start_letter ADD invoice VARCHAR(5) NOT NULL DEFAULT 'INV' AFTER sale_bill_return;";
                    }

                    //change internal version to 35
                    sqlBatch = sqlBatch + "UPDATE db_version SET version_no=35, modified_datetime=" + gFun.SngQuote(gFun.FormatDate(DateTime.Now)) + " WHERE owner_id=-1;";


                    // The version update is always appended, so inside the guarded block the batch
                    // is never empty. The version only changes to 35 when this batch executes, and
                    // the timestamp comes from DateTime.Now through gFun.FormatDate.
                    if (!string.IsNullOrEmpty(sqlBatch))
                    {
                        // Runs the schema changes and the version update together in one call on
                        // the caller's transaction.
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            // Returns false without a message, as in the earlier steps.
                            return false;
                        }
                    }

                }

                // Also reached when the guard skipped the block.
                success = true;
            }
            catch (Exception ex)
            {
                // Shows the error message and lets the method return false.
                MessageBox.Show(ex.Message);
            }

            // True only when the try block completed.
            return success;
        }
    }
}
