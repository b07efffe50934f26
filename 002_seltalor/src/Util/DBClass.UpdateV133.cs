/*
 * Brings the MySQL schema to version 133 by dropping older indexes from many tables, adding
 * composite indexes that start with owner_id, and then stamping the version row. UpdateV133 visits
 * the tables in a fixed order. For each table it asks SHOW INDEX, through MySqlUtil.ExistsAsync,
 * whether each old index name exists, gathers the matching DROP statements into one text batch,
 * and sends that batch through MySqlUtil.ExecuteNonQueryAsync. It then queues ADD INDEX statements
 * for any composite index not yet present. Queued additions are sent with the next table's batch,
 * and the last ones go out with the db_version update, all on the caller's transaction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MySqlConnector;
using System.Net.Http;
using System.Threading.Tasks;
using seltalor.Model;
using System.Drawing.Printing;
using System.Net.Mail;

namespace seltalor.Util
{
    partial class DBClass
    {
        /// <summary>
        /// Returns true when intVersionNo is already 133 or more, or when every batch it sends
        /// comes back with a non-negative result. Returns false as soon as any batch result is
        /// negative, or when an exception is caught. The tran argument is passed to every existence
        /// check and every batch, so the caller owns the transaction and decides on commit or
        /// rollback.
        /// </summary>
        public static async Task<bool> UpdateV133(int intVersionNo, MySqlTransaction tran)
        {
            // Starts false so that the exception path, which never assigns it, makes the method
            // return false.
            bool success = false;
            // The only state shared across the whole method: statements pile up here and are
            // cleared only after a batch has been sent. A batch can therefore hold one table's
            // pending ADDs together with the next table's DROPs.
            string sqlBatch = "";
            try
            {
                // Version gate. For example, 132 runs the whole upgrade, while 133 or 140 skips it
                // and goes straight to returning true.
                if (intVersionNo < 133)
                {
                    // The list mixes plain column-style names with older multi-column names, such
                    // as index_soid_type_id. Any of them that is found on stock_io is dropped.
                    // None of them matches the names added below, so a drop never removes an index
                    // this method creates.
                    string[] indexes = { "owner_id", "goods_id", "voucher_date", "created_datetime",
                        "warehouse_id", "voucher_type_id", "voucher_id", "soid",
                        "index_soid_type_id", "index_owner_warehouse_goods_date_cost","index_owner_type_date_wh",
                        "idx_owner_type_date_voucher_soid"};
                    // Each name is looked up separately, so one missing index does not stop the
                    // others from being dropped.
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        // The name is matched against the Key_name column of SHOW INDEX after
                        // passing through gFun.SngQuote. A DROP is queued only for names that
                        // exist, so an absent index never makes the ALTER fail, and a second run
                        // finds nothing left to drop.
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM stock_io WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            // The name goes in backticks and each statement ends with a semicolon,
                            // so several can be joined into one multi-statement command. If
                            // owner_id and goods_id both exist, the batch becomes "ALTER TABLE
                            // stock_io DROP INDEX `owner_id`;ALTER TABLE stock_io DROP INDEX
                            // `goods_id`;".
                            sqlBatch += "ALTER TABLE stock_io DROP INDEX `" + indexName + "`;";
                        }
                    }


                    // Skips the round trip when none of the old indexes exist, so an empty command
                    // is never sent.
                    if (sqlBatch.Length > 0)
                    {

                        // In MySQL every ALTER TABLE commits implicitly, so each batch that runs
                        // stays applied even if a later step returns false. A rerun relies on the
                        // existence checks to skip the work already done.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        // A negative result is the only result treated as failure. The method
                        // returns at once, leaving the rest of the tables untouched and the
                        // version number unchanged.
                        if (result < 0)
                        {
                            return false;
                        }
                        // Cleared so that the next send does not repeat these DROP statements.
                        sqlBatch = "";
                    }

                    // Check and add indexes
                    if (!await MySqlUtil.ExistsAsync("show index from stock_io where Key_name='idx_owner_type_voucher_date_soid'", tran))
                    {
                        // ADD statements are only queued here. They are sent together with sb's
                        // drops at the next ExecuteNonQueryAsync. Each ADD is guarded by a lookup
                        // of its own new name, which makes the step repeatable.
                        sqlBatch += "ALTER TABLE stock_io ADD INDEX idx_owner_type_voucher_date_soid(owner_id,voucher_type_id,voucher_id,voucher_date,soid);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from stock_io where Key_name='idx_owner_warehouse_goods_date'", tran))
                    {
                        sqlBatch += "ALTER TABLE stock_io ADD INDEX idx_owner_warehouse_goods_date(owner_id,warehouse_id,goods_id,voucher_date);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from stock_io where Key_name='idx_owner_type_date_warehouse'", tran))
                    {
                        sqlBatch += "ALTER TABLE stock_io ADD INDEX idx_owner_type_date_warehouse(owner_id,voucher_type_id,voucher_date,warehouse_id);";
                    }


                    // The same local array is pointed at a fresh list for each table. The loop
                    // bound always follows the current array's Length.
                    indexes = new string[] { "owner_id", "customer_id", "voucher_date" };
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        // The table name is written into both the SHOW INDEX check and the DROP,
                        // so each table's indexes are checked and dropped separately.
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM sb WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE sb DROP INDEX `" + indexName + "`;";
                        }
                    }


                    // This send carries stock_io's pending ADDs along with any sb DROPs. If sb has
                    // no old indexes, the batch still holds the missing stock_io additions and
                    // runs. If those additions already exist and sb has none of the names, the
                    // batch is empty and is skipped.
                    if (sqlBatch.Length > 0)
                    {

                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes
                    if (!await MySqlUtil.ExistsAsync("show index from sb where Key_name='idx_owner_valid_date_customer'", tran))
                    {
                        // MySQL can use the leftmost columns of a composite index, so lookups on
                        // owner_id alone are still served by any of these indexes after the single
                        // owner_id index is dropped.
                        sqlBatch += "ALTER TABLE sb ADD INDEX idx_owner_valid_date_customer(owner_id,is_valid,voucher_date,customer_id);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from sb where Key_name='idx_owner_soid'", tran))
                    {
                        sqlBatch += "ALTER TABLE sb ADD INDEX idx_owner_soid(owner_id,soid);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from sb where Key_name='idx_owner_payment_tearms'", tran))
                    {
                        // The spelling "tearms" is used in the lookup name, the new index name and
                        // the column. If only the check or only the ADD were renamed, the check
                        // would miss and the ADD would fail on a duplicate key name.
                        sqlBatch += "ALTER TABLE sb ADD INDEX idx_owner_payment_tearms(owner_id,payment_tearms_id);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from sb where Key_name='idx_owner_salesid'", tran))
                    {
                        sqlBatch += "ALTER TABLE sb ADD INDEX idx_owner_salesid(owner_id,sales_id );";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from sb where Key_name='idx_owner_customer'", tran))
                    {
                        sqlBatch += "ALTER TABLE sb ADD INDEX idx_owner_customer(owner_id,customer_id);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from sb where Key_name='idx_owner_delivery_status'", tran))
                    {
                        sqlBatch += "ALTER TABLE sb ADD INDEX idx_owner_delivery_status(owner_id,delivery_status_id);";
                    }


                    // customer_supplier_addr and customer_supplier_contact use the same two names
                    // to drop, but each gets its own array and its own lookups.
                    indexes = new string[] { "owner_id", "customer_supplier_id" };
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM customer_supplier_addr WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE customer_supplier_addr DROP INDEX `" + indexName + "`;";
                        }
                    }


                    // Sends up to six pending sb additions together with the address table's
                    // drops.
                    if (sqlBatch.Length > 0)
                    {

                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes
                    if (!await MySqlUtil.ExistsAsync("show index from customer_supplier_addr where Key_name='idx_owner_cs_addr'", tran))
                    {
                        // A single index on owner_id, customer_supplier_id and address. It is sent
                        // with the contact table's batch.
                        sqlBatch += "ALTER TABLE customer_supplier_addr ADD INDEX idx_owner_cs_addr(owner_id,customer_supplier_id,address);";
                    }


                    // Identical drop list for the contact table. Its lookups name
                    // customer_supplier_contact, so the results for the address table are not
                    // reused.
                    indexes = new string[] { "owner_id", "customer_supplier_id" };
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM customer_supplier_contact WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE customer_supplier_contact DROP INDEX `" + indexName + "`;";
                        }
                    }


                    if (sqlBatch.Length > 0)
                    {

                        // Runs the pending address-table ADD and any contact-table DROPs in one
                        // command.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes
                    if (!await MySqlUtil.ExistsAsync("show index from customer_supplier_contact where Key_name='idx_owner_cs_contact'", tran))
                    {
                        // Six-column index. It stays queued until sq's drop batch runs.
                        sqlBatch += "ALTER TABLE customer_supplier_contact ADD INDEX idx_owner_cs_contact(owner_id,customer_supplier_id,contact,tel,email,fax);";
                    }



                    // sq, sb and so share the drop list owner_id, customer_id and voucher_date.
                    indexes = new string[] { "owner_id", "customer_id", "voucher_date" };
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM sq WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE sq DROP INDEX `" + indexName + "`;";
                        }
                    }


                    if (sqlBatch.Length > 0)
                    {

                        // Carries the contact-table addition plus any sq drops.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes
                    if (!await MySqlUtil.ExistsAsync("show index from sq where Key_name='idx_owner_date'", tran))
                    {
                        // idx_owner_date is also created on so, po, pi, internal_stockin,
                        // internal_stockout and goods_transfer. MySQL scopes index names to their
                        // table, and every lookup names its table, so each copy is checked and
                        // created on its own.
                        sqlBatch += "ALTER TABLE sq ADD INDEX idx_owner_date(owner_id,voucher_date);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from sq where Key_name='idx_owner_customer'", tran))
                    {
                        sqlBatch += "ALTER TABLE sq ADD INDEX idx_owner_customer(owner_id,customer_id);";
                    }


                    // Detail table of sq. Its old sqid index is replaced by a composite index that
                    // starts with owner_id.
                    indexes = new string[] { "owner_id", "sqid" };
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM sq_detail WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE sq_detail DROP INDEX `" + indexName + "`;";
                        }
                    }


                    if (sqlBatch.Length > 0)
                    {

                        // Sends sq's two pending additions along with any sq_detail drops.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes
                    if (!await MySqlUtil.ExistsAsync("show index from sq_detail where Key_name='idx_owner_sqid'", tran))
                    {
                        // Both sq_detail additions wait for so's drop batch.
                        sqlBatch += "ALTER TABLE sq_detail ADD INDEX idx_owner_sqid(owner_id,sqid);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from sq_detail where Key_name='idx_owner_goods'", tran))
                    {
                        sqlBatch += "ALTER TABLE sq_detail ADD INDEX idx_owner_goods(owner_id,goods_id);";
                    }



                    // Header table of sales orders. It uses the same three names as sb and sq.
                    indexes = new string[] { "owner_id", "customer_id", "voucher_date" };
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM so WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE so DROP INDEX `" + indexName + "`;";
                        }
                    }


                    if (sqlBatch.Length > 0)
                    {

                        // Carries the sq_detail additions.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes
                    if (!await MySqlUtil.ExistsAsync("show index from so where Key_name='idx_owner_date'", tran))
                    {
                        // Queued, and sent with so_detail's drops.
                        sqlBatch += "ALTER TABLE so ADD INDEX idx_owner_date(owner_id,voucher_date);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from so where Key_name='idx_owner_customer'", tran))
                    {
                        sqlBatch += "ALTER TABLE so ADD INDEX idx_owner_customer(owner_id,customer_id);";
                    }



                    // so_detail loses owner_id, soid and goods_id. Each is covered again by the
                    // two composite indexes below.
                    indexes = new string[] { "owner_id", "soid", "goods_id" };
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM so_detail WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE so_detail DROP INDEX `" + indexName + "`;";
                        }
                    }


                    if (sqlBatch.Length > 0)
                    {

                        // Carries so's two pending additions.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes
                    if (!await MySqlUtil.ExistsAsync("show index from so_detail where Key_name='idx_owner_soid'", tran))
                    {
                        // Queued until po's drop batch at 321.
                        sqlBatch += "ALTER TABLE so_detail ADD INDEX idx_owner_soid(owner_id,soid);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from so_detail where Key_name='idx_owner_goods'", tran))
                    {
                        sqlBatch += "ALTER TABLE so_detail ADD INDEX idx_owner_goods(owner_id,goods_id);";
                    }


                    // Kept in its own variable rather than in indexes, because the same list is
                    // needed again for pi. Later reassignments of indexes leave it unchanged.
                    string[] indexesPo = new string[] { "owner_id", "supplier_id", "voucher_date" };

                    for (int i = 0; i < indexesPo.Length; i++)
                    {
                        string indexName = indexesPo[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM po WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE po DROP INDEX `" + indexName + "`;";
                        }
                    }


                    if (sqlBatch.Length > 0)
                    {

                        // Carries so_detail's additions plus any po drops.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes
                    if (!await MySqlUtil.ExistsAsync("show index from po where Key_name='idx_owner_date'", tran))
                    {
                        // Queued, and sent with po_detail's batch.
                        sqlBatch += "ALTER TABLE po ADD INDEX idx_owner_date(owner_id,voucher_date);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from po where Key_name='idx_owner_supplier'", tran))
                    {
                        sqlBatch += "ALTER TABLE po ADD INDEX idx_owner_supplier(owner_id,supplier_id);";
                    }


                    // po_detail drops owner_id, poid and goods_id.
                    indexes = new string[] { "owner_id", "poid", "goods_id" };
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM po_detail WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE po_detail DROP INDEX `" + indexName + "`;";
                        }
                    }


                    if (sqlBatch.Length > 0)
                    {

                        // Carries po's two pending additions.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes

                    if (!await MySqlUtil.ExistsAsync("show index from po_detail where Key_name='idx_owner_poid'", tran))
                    {
                        sqlBatch += "ALTER TABLE po_detail ADD INDEX idx_owner_poid(owner_id,poid);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from po_detail where Key_name='idx_owner_goods_so'", tran))
                    {
                        // The third column, row_id_of_so_detail, extends the owner and goods pair.
                        // The new name, idx_owner_goods_so, is what the lookup checks.
                        sqlBatch += "ALTER TABLE po_detail ADD INDEX idx_owner_goods_so(owner_id,goods_id,row_id_of_so_detail);";
                    }


                    // Reuses indexesPo, so pi is checked for owner_id, supplier_id and
                    // voucher_date, just as po is.
                    for (int i = 0; i < indexesPo.Length; i++)
                    {
                        string indexName = indexesPo[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM pi WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE pi DROP INDEX `" + indexName + "`;";
                        }
                    }


                    if (sqlBatch.Length > 0)
                    {

                        // Carries po_detail's additions plus any pi drops.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes

                    if (!await MySqlUtil.ExistsAsync("show index from pi where Key_name='idx_owner_date'", tran))
                    {
                        // Queued, and sent with internal_stockin's batch.
                        sqlBatch += "ALTER TABLE pi ADD INDEX idx_owner_date(owner_id,voucher_date);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from pi where Key_name='idx_owner_supplier'", tran))
                    {
                        sqlBatch += "ALTER TABLE pi ADD INDEX idx_owner_supplier(owner_id,supplier_id);";
                    }


                    // The same two-name list is repeated for internal_stockin, internal_stockout
                    // and goods_transfer.
                    indexes = new string[] { "owner_id", "voucher_date" };
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM internal_stockin WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE internal_stockin DROP INDEX `" + indexName + "`;";
                        }
                    }


                    if (sqlBatch.Length > 0)
                    {

                        // Carries pi's two pending additions.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes

                    if (!await MySqlUtil.ExistsAsync("show index from internal_stockin where Key_name='idx_owner_date'", tran))
                    {
                        // Waits for internal_stockout's batch.
                        sqlBatch += "ALTER TABLE internal_stockin ADD INDEX idx_owner_date(owner_id,voucher_date);";
                    }


                    indexes = new string[] { "owner_id", "voucher_date" };
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM internal_stockout WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE internal_stockout DROP INDEX `" + indexName + "`;";
                        }
                    }


                    if (sqlBatch.Length > 0)
                    {

                        // Carries internal_stockin's addition.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes

                    if (!await MySqlUtil.ExistsAsync("show index from internal_stockout where Key_name='idx_owner_date'", tran))
                    {
                        // Waits for goods_transfer's batch.
                        sqlBatch += "ALTER TABLE internal_stockout ADD INDEX idx_owner_date(owner_id,voucher_date);";
                    }

                    indexes = new string[] { "owner_id", "voucher_date" };
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM goods_transfer WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE goods_transfer DROP INDEX `" + indexName + "`;";
                        }
                    }


                    if (sqlBatch.Length > 0)
                    {

                        // Carries internal_stockout's addition.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes

                    if (!await MySqlUtil.ExistsAsync("show index from goods_transfer where Key_name='idx_owner_date'", tran))
                    {
                        // Queued, and sent with stock_count's drops.
                        sqlBatch += "ALTER TABLE goods_transfer ADD INDEX idx_owner_date(owner_id,voucher_date);";
                    }
                    // stock_count drops three single-column names that are covered by one
                    // three-column index.
                    indexes = new string[] { "owner_id", "voucher_date", "warehouse_id" };
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM stock_count WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE stock_count DROP INDEX `" + indexName + "`;";
                        }
                    }


                    if (sqlBatch.Length > 0)
                    {

                        // Carries goods_transfer's addition.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes


                    if (!await MySqlUtil.ExistsAsync("show index from stock_count where Key_name='idx_owner_date_warehouse'", tran))
                    {
                        // Queued, and sent with goods' drop batch.
                        sqlBatch += "ALTER TABLE stock_count ADD INDEX idx_owner_date_warehouse(owner_id,voucher_date,warehouse_id);";
                    }


                    // Four names are dropped, but only barcode and category_id get composite
                    // replacements below. No index on goods_code is created in this method.
                    indexes = new string[] { "owner_id", "goods_code", "barcode", "category_id" };
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM goods WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE goods DROP INDEX `" + indexName + "`;";
                        }
                    }


                    if (sqlBatch.Length > 0)
                    {

                        // Carries stock_count's addition.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes



                    if (!await MySqlUtil.ExistsAsync("show index from goods where Key_name='idx_owner_barcode'", tran))
                    {
                        // These two additions are sent with customer_supplier's drops at 575.
                        sqlBatch += "ALTER TABLE goods ADD INDEX idx_owner_barcode(owner_id,barcode);";
                    }
                    if (!await MySqlUtil.ExistsAsync("show index from goods where Key_name='idx_owner_category'", tran))
                    {
                        sqlBatch += "ALTER TABLE goods ADD INDEX idx_owner_category(owner_id,category_id);";
                    }


                    // customer_supplier gets only drops and no ADD step, so nothing is left queued
                    // once its batch has run.
                    indexes = new string[] { "owner_id", "cs_code" };
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM customer_supplier WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE customer_supplier DROP INDEX `" + indexName + "`;";
                        }
                    }


                    if (sqlBatch.Length > 0)
                    {

                        // Carries goods' two additions plus any customer_supplier drops. After the
                        // reset on the next line, money_io starts from an empty batch.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }


                    // money_io's four single-column names are replaced by one four-column index in
                    // the same order, minus nothing.
                    indexes = new string[] { "owner_id", "voucher_date", "customer_supplier_id", "voucher_type_id" };
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM money_io WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE money_io DROP INDEX `" + indexName + "`;";
                        }
                    }


                    if (sqlBatch.Length > 0)
                    {

                        // Sends only money_io drops, because nothing was queued by the step
                        // before.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes

                    if (!await MySqlUtil.ExistsAsync("show index from money_io where Key_name='idx_owner_date_cs_type'", tran))
                    {
                        // Queued, and sent with receipt's batch.
                        sqlBatch += "ALTER TABLE money_io ADD INDEX idx_owner_date_cs_type(owner_id,voucher_date,customer_supplier_id,voucher_type_id);";
                    }
                    // receipt is keyed by customer_id, and payment_bill below is keyed by
                    // supplier_id. Otherwise the pattern is the same.
                    indexes = new string[] { "owner_id", "voucher_date", "customer_id" };
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM receipt WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE receipt DROP INDEX `" + indexName + "`;";
                        }
                    }


                    if (sqlBatch.Length > 0)
                    {

                        // Carries money_io's addition.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes

                    if (!await MySqlUtil.ExistsAsync("show index from receipt where Key_name='idx_owner_date_customer'", tran))
                    {
                        // Waits for payment_bill's batch.
                        sqlBatch += "ALTER TABLE receipt ADD INDEX idx_owner_date_customer(owner_id,voucher_date,customer_id);";
                    }
                    indexes = new string[] { "owner_id", "voucher_date", "supplier_id" };
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        string indexName = indexes[i];
                        if (await MySqlUtil.ExistsAsync("SHOW INDEX FROM payment_bill WHERE Key_name=" + gFun.SngQuote(indexName), tran))
                        {
                            sqlBatch += "ALTER TABLE payment_bill DROP INDEX `" + indexName + "`;";
                        }
                    }


                    if (sqlBatch.Length > 0)
                    {

                        // Carries receipt's addition.
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                        sqlBatch = "";
                    }

                    // Check and add indexes

                    if (!await MySqlUtil.ExistsAsync("show index from payment_bill where Key_name='idx_owner_date_supplier'", tran))
                    {
                        // The last queued addition. It goes out together with the version update
                        // in one final command.
                        sqlBatch += "ALTER TABLE payment_bill ADD INDEX idx_owner_date_supplier(owner_id,voucher_date,supplier_id);";
                    }






                    // Marks the upgrade as done on the db_version row where owner_id is -1. The
                    // current local time is formatted by gFun.FormatDate and quoted. Because it
                    // shares the final command with the last ADD, the version is stamped in the
                    // same send as that addition.
                    sqlBatch += "update db_version set version_no=133 ,modified_datetime=" + gFun.SngQuote(gFun.FormatDate(DateTime.Now)) + " where owner_id=-1;";

                    // Always true at this point, because the version update was just appended.
                    if (sqlBatch.Length > 0)
                    {

                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        if (result < 0)
                        {
                            return false;
                        }
                    }
                }
                // Reached only when the version gate skipped everything or every batch returned a
                // non-negative result.
                success = true;
            }
            catch (Exception ex)
            {
                // Any exception from a lookup or a batch is shown in a message box and not
                // rethrown. success keeps false, so the caller sees the same false as for a
                // negative batch result.
                MessageBox.Show(ex.Message);
            }
            // The single exit for both the normal path and the exception path. Early failures
            // return false directly from inside the try block.
            return success;
        }
    }

}
