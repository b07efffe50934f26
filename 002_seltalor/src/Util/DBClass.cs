/*
 * Brings the MySQL schema up to the structure this build expects, inside one transaction, by
 * reading the stored schema version and running a fixed chain of per-version upgrade steps.
 * UpdateDBStructure reads the version from db_version, and if it is below the target it hands that
 * stored number and one shared MySqlTransaction to each UpdateVn method in ascending order,
 * stopping at the first one that returns false. Every step receives the stored number rather than
 * a running version; UpdateV6 uses it to decide whether it applies, returning true untouched when
 * it is 6 or above. UpdateV6 probes for missing tables and columns, joins the needed DDL into one
 * semicolon-separated batch, and executes it on the shared transaction. Errors reach the user
 * through MessageBox and come back to callers as false.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MySqlConnector;

namespace seltalor.Util
{
    partial class DBClass
    {
        /// <summary>
        /// Returns true when the schema is already at the target or every upgrade step succeeded
        /// and was committed. Returns false when the version row is missing or empty, a step fails,
        /// or any exception occurs. A caller may pass an open connection to have the work run on
        /// it, and that connection is left open afterwards; with no argument the method opens and
        /// disposes its own.
        /// </summary>
        public static async Task<bool> UpdateDBStructure(MySqlConnection conn = null)
        {
            // Stays false until the whole chain succeeds or no upgrade is needed, so every early
            // exit and every caught exception reports false.
            bool success = false;
            string str = null;
            int intVersionNo;
            // useConn is whichever connection the work runs on; needDispose records ownership so
            // the finally block closes only a connection this method opened, never the caller's.
            MySqlConnection useConn = null;
            bool needDispose = false;
            try
            {
                if(conn != null)
                {
                    useConn = conn;
                }
                else
                {
                    // Opened here only when the caller gave none; needDispose is set right after
                    // so the finally block releases it even if the version read below throws.
                    useConn = await MySqlUtil.GetOpenConnectionAsync();
                    needDispose = true;
                }

                // Set before the read so gVar.DBVersion holds 1 if the version cannot be read or
                // parsed; it is overwritten only after a successful parse. It reflects the version
                // as read, before any upgrade step runs.
                gVar.DBVersion = 1;
                // Reads the version row kept under owner_id -1; no transaction has begun yet, so
                // the query runs directly on useConn.
                string sql = $"select version_no from db_version where owner_id=-1";
                str = await MySqlUtil.GetSingleValueAsync(sql, null, useConn);
                // A null or empty result means there is no usable version row, and the method
                // gives up with false without upgrading; the finally block still disposes an owned
                // connection.
                if (str != null && str.Length > 0)
                {
                    // int.Parse throws FormatException on non-numeric text, which lands in the
                    // outer catch: the message is shown, false is returned, and gVar.DBVersion is
                    // left at 1.
                    intVersionNo = int.Parse(str);
                    gVar.DBVersion = intVersionNo;
                }
                else
                {
                    return false;
                }

                // Target schema version. If the stored number is already this or higher, no
                // transaction is opened and the method reports success.
                int intNewVersionNum = 133; //每次升级数据库结构的时候增加1

                // Example: a stored 133 goes straight to success = true below; a stored 100 opens
                // a transaction and runs the whole chain.
                if (intVersionNo < intNewVersionNum)
                {
                    // One transaction spans all upgrade steps; the using block disposes it on
                    // every path, after the explicit commit or rollback below.
                    using (var tran = useConn.BeginTransaction())
                    {
                        try
                        {
                            // Each step gets the stored version, not an updated one, plus the same
                            // transaction. The first false stops the chain, so later steps never
                            // run after an earlier one has failed.
                            success = await UpdateV6(tran, intVersionNo);
                            if (success)
                            {
                                success = await UpdateV14(tran, intVersionNo);
                                if(success)
                                {
                                    success = await UpdateV27(tran, intVersionNo);
                                    if (success)
                                    {
                                        success = await UpdateV28(tran, intVersionNo);
                                        if (success)
                                        {
                                            success = await UpdateV30(tran, intVersionNo);
                                            if (success)
                                            {
                                                success = await UpdateV32(tran, intVersionNo);
                                                if (success)
                                                {
                                                    success = await UpdateV35(tran, intVersionNo);
                                                    if (success)
                                                    {
                                                        success = await UpdateV40(tran, intVersionNo);
                                                        if (success)
                                                        {
                                                            // From here on the steps take the version first and
                                                            // the transaction second; each call has to match
                                                            // that method's own signature, and swapping the two
                                                            // arguments does not compile because their types
                                                            // differ.
                                                            success = await UpdateV45(intVersionNo, tran);
                                                            if (success)
                                                            {
                                                                success = await UpdateV51(intVersionNo, tran);
                                                                if (success)
                                                                {
                                                                    success = await UpdateV58(intVersionNo, tran);
                                                                    if (success)
                                                                    {
                                                                        success = await UpdateV60(intVersionNo, tran);
                                                                        if(success)
                                                                        {
                                                                            success = await UpdateV62(intVersionNo, tran);
                                                                            if (success)
                                                                            {
                                                                                success = await UpdateV67(intVersionNo, tran);
                                                                                if (success)
                                                                                {
                                                                                    success = await UpdateV69(intVersionNo, tran);
                                                                                    if (success)
                                                                                    {
                                                                                        success = await UpdateV74(intVersionNo, tran);
                                                                                        if (success)
                                                                                        {
                                                                                            success = await UpdateV76(intVersionNo, tran);
                                                                                            if (success)
                                                                                            {
                                                                                                success = await UpdateV78(intVersionNo, tran);
                                                                                                if (success)
                                                                                                {
                                                                                                    success = await UpdateV81(intVersionNo, tran);
                                                                                                    if(success)
                                                                                                    {
                                                                                                        success = await UpdateV84(intVersionNo, tran);
                                                                                                        if (success)
                                                                                                        {
                                                                                                            success = await UpdateV85(intVersionNo, tran);
                                                                                                            if(success)
                                                                                                            {
                                                                                                                success = await UpdateV95(intVersionNo, tran);
                                                                                                                if (success)
                                                                                                                {
                                                                                                                    success = await UpdateV103(intVersionNo, tran);
                                                                                                                    if (success)
                                                                                                                    {
                                                                                                                        success = await UpdateV109(intVersionNo, tran);
                                                                                                                        if (success)
                                                                                                                        {
                                                                                                                            success = await UpdateV114(intVersionNo, tran);
                                                                                                                            if(success)
                                                                                                                            {
                                                                                                                                success = await UpdateV115(intVersionNo, tran);
                                                                                                                                if (success)
                                                                                                                                {
                                                                                                                                    success = await UpdateV118(intVersionNo, tran);
                                                                                                                                    if (success)
                                                                                                                                    {
                                                                                                                                        success = await UpdateV123(intVersionNo, tran);
                                                                                                                                        if (success)
                                                                                                                                        {
                                                                                                                                            success = await UpdateV124(intVersionNo, tran);
                                                                                                                                            if (success)
                                                                                                                                            {
                                                                                                                                                success = await UpdateV125(intVersionNo, tran);
                                                                                                                                                if (success)
                                                                                                                                                {
                                                                                                                                                    success = await UpdateV126(intVersionNo, tran);
                                                                                                                                                    if (success)
                                                                                                                                                    {
                                                                                                                                                        success = await UpdateV129(intVersionNo, tran);
                                                                                                                                                        if (success)
                                                                                                                                                        {
                                                                                                                                                            success = await UpdateV130(intVersionNo, tran);
                                                                                                                                                            if (success)
                                                                                                                                                            {
                                                                                                                                                                success = await UpdateV131(intVersionNo, tran);
                                                                                                                                                                if (success)
                                                                                                                                                                {
                                                                                                                                                                    // Last step in the chain; its number equals
                                                                                                                                                                    // intNewVersionNum above.
                                                                                                                                                                    success = await UpdateV133(intVersionNo, tran);
                                                                                                                                                                    if (success)
                                                                                                                                                                    {
                                                                                                                                                                        success = true;
                                                                                                                                                                    }
                                                                                                                                                                }
                                                                                                                                                            }
                                                                                                                                                        }
                                                                                                                                                    }
                                                                                                                                                }
                                                                                                                                            }
                                                                                                                                        }
                                                                                                                                    }
                                                                                                                                }
                                                                                                                            }
                                                                                                                        }
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Commit only when every step returned true. A false from any step,
                            // including one that caught its own exception and showed a message,
                            // rolls the whole transaction back.
                            if (success)
                            {
                                await tran.CommitAsync();
                            }
                            else
                            {
                                await tran.RollbackAsync();
                            }
                        }
                        catch
                        {
                            // An exception escaped a step: roll back, then rethrow so the outer
                            // catch shows the message. success is already false, so the method
                            // returns false.
                            success = false;
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
                else
                {
                    // Schema already at or above the target: nothing to do, which counts as
                    // success.
                    success = true;
                }
            }
            catch (Exception ex)
            {
                // Failures from opening the connection, reading the version, or a rethrown
                // transaction error all end here; the message is shown on screen and success is
                // still false.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Dispose only a connection opened above; a caller-supplied connection stays open
                // for the caller.
                if (needDispose && useConn != null)
                {
                    useConn.Dispose();
                }
            }
            return success;
        }

        /// <summary>
        /// Applies the version 6 changes when the stored version is below 6: goods_transfer and
        /// stock_count tables, internal_stockin and internal_stockout tables, their prefix columns
        /// in voucher_no_start_letter, new stock_io quantity columns, user flag columns, dimension
        /// columns on so_detail and po_detail, and type changes to several existing columns.
        /// Additions are guarded by existence checks, so a database that already has some of them
        /// only gets the rest. Returns true when the stored version is 6 or more or when the batch
        /// runs without a negative result; any exception is shown and turns into false.
        /// </summary>
        public static async Task<bool> UpdateV6(MySqlTransaction tran, int intVersionNo)
        {
            bool success = false;
            // Collects every statement as semicolon-terminated SQL so the whole version runs as a
            // single command on the transaction; empty means nothing to run.
            String sqlBatch = "";

            try
            {
                // Example: a stored version of 5 runs everything below; 6 or more skips to success
                // = true with no queries at all.
                if (intVersionNo < 6)
                {
                    // SHOW TABLES LIKE returns a row when the table exists, so ExistsAsync being
                    // false means the creation statements are needed. The probe runs on tran, the
                    // same transaction the batch uses.
                    string sql = $"show tables like 'goods_transfer'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        // The table is created without a key; the next two statements add the
                        // primary key and then make row_id AUTO_INCREMENT. That order matters
                        // because MySQL accepts an AUTO_INCREMENT column only when it is indexed.
                        sqlBatch += "CREATE TABLE IF NOT EXISTS goods_transfer (row_id int(11) NOT NULL,owner_id int(11) NOT NULL," +
                             "entity_id int(11) NOT NULL DEFAULT '0',warehouse_id_from int(11) NOT NULL,warehouse_id_to int(11) NOT NULL," +
                             "handled_by_id_from int(11) NOT NULL DEFAULT '-1',handled_by_id_to int(11) NOT NULL DEFAULT '-1'," +
                             "voucher_no varchar(30) NOT NULL,voucher_date datetime NOT NULL,description varchar(50) DEFAULT NULL," +
                             "total_qty decimal(16, 6) NOT NULL DEFAULT '0',created_by int(11) NOT NULL,created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP," +
                             "modified_by int(11) DEFAULT NULL,modified_datetime datetime DEFAULT NULL) ENGINE = InnoDB AUTO_INCREMENT = 1 DEFAULT CHARSET = utf8 COMMENT = '调拨单';";
                        sqlBatch += "ALTER TABLE goods_transfer ADD PRIMARY KEY(row_id);";
                        sqlBatch += "ALTER TABLE goods_transfer MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1;";
                    }
                    sql = $"show tables like 'stock_count'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "CREATE TABLE IF NOT EXISTS stock_count (row_id int(11) NOT NULL,owner_id int(11) NOT NULL," +
                             "entity_id int(11) NOT NULL DEFAULT '0',warehouse_id int(11) NOT NULL,voucher_no varchar(30) NOT NULL," +
                             "voucher_date datetime NOT NULL,description varchar(50) DEFAULT NULL,total_qty decimal(16, 6) NOT NULL DEFAULT '0'," +
                             "total_amount decimal(16, 6) NOT NULL DEFAULT '0',created_by int(11) NOT NULL,created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP," +
                             "modified_by int(11) DEFAULT NULL,modified_datetime datetime DEFAULT NULL) ENGINE = InnoDB AUTO_INCREMENT = 1 DEFAULT CHARSET = utf8 COMMENT = '盘点单';";
                        sqlBatch += "ALTER TABLE stock_count ADD PRIMARY KEY(row_id);";
                        sqlBatch += "ALTER TABLE stock_count MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT = 1;";
                    }
                    // Each new voucher type gets a prefix column with a NOT NULL default, so
                    // existing rows in voucher_no_start_letter receive that prefix when the column
                    // is added.
                    sql = $"show columns from voucher_no_start_letter like 'goods_transfer'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE voucher_no_start_letter ADD goods_transfer VARCHAR(5) NOT NULL DEFAULT 'DBD' COMMENT '调拨单';";
                    }
                    sql = $"show columns from voucher_no_start_letter like 'stock_count'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE voucher_no_start_letter ADD stock_count VARCHAR(5) NOT NULL DEFAULT 'PDD' COMMENT '盘点单';";
                    }
                    // Both stock_io columns go AFTER qty, each inserted directly behind it, so the
                    // later one ends up first: the final order is qty, qty_inventory,
                    // qty_stock_count. Both default to 0, which fills existing rows.
                    sql = $"show columns from stock_io like 'qty_stock_count'";
                    if(!await MySqlUtil.ExistsAsync(sql,tran))
                    {
                        sqlBatch += "ALTER TABLE stock_io ADD qty_stock_count DECIMAL(16, 6) NOT NULL DEFAULT '0' COMMENT '盘点库存' AFTER qty;";
                    }
                    sql = $"show columns from stock_io like 'qty_inventory'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE stock_io ADD qty_inventory DECIMAL(16, 6) NOT NULL DEFAULT '0' COMMENT '系统库存' AFTER qty;";
                    }
                    // Added without a check because a CHANGE that keeps the same name and
                    // definition can be run again; it makes voucher_date nullable.
                    sqlBatch += "ALTER TABLE stock_io CHANGE voucher_date voucher_date DATETIME NULL DEFAULT NULL COMMENT '单据日期';";

                    // AFTER stock_count_export is a precondition: if that column is absent, this
                    // statement fails and the whole batch fails with it.
                    sql = $"show columns from user like 'stock_statistics_view'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD stock_statistics_view TINYINT NOT NULL DEFAULT '1' AFTER stock_count_export;";
                    }
                    // These four all go AFTER customer_statement_export, each pushed in directly
                    // behind it, so when all are added in one run the order becomes
                    // customer_statement_export, supplier_due_export, supplier_due_view,
                    // customer_due_export, customer_due_view. They default to 0, while
                    // stock_statistics_view defaults to 1, so existing users get that first flag
                    // set and these four cleared.
                    sql = $"show columns from user like 'customer_due_view'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD customer_due_view TINYINT NOT NULL DEFAULT '0' AFTER customer_statement_export;";
                    }
                    sql = $"show columns from user like 'customer_due_export'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD customer_due_export TINYINT NOT NULL DEFAULT '0' AFTER customer_statement_export;";
                    }
                    sql = $"show columns from user like 'supplier_due_view'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD supplier_due_view TINYINT NOT NULL DEFAULT '0' AFTER customer_statement_export;";
                    }
                    sql = $"show columns from user like 'supplier_due_export'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE user ADD supplier_due_export TINYINT NOT NULL DEFAULT '0' AFTER customer_statement_export;";
                    }

                    // Same AFTER remark pattern for so_detail and po_detail: added in the order
                    // length, width, height, they end up as remark, height, width, length. The
                    // columns are nullable with no default, so existing detail rows hold NULL.
                    sql = $"show columns from so_detail like 'length'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE so_detail ADD length DECIMAL(16, 6) NULL AFTER remark;";
                    }
                    sql = $"show columns from so_detail like 'width'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE so_detail ADD width DECIMAL(16, 6) NULL AFTER remark;";
                    }
                    sql = $"show columns from so_detail like 'height'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE so_detail ADD height DECIMAL(16, 6) NULL AFTER remark;";
                    }

                    sql = $"show columns from po_detail like 'length'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE po_detail ADD length DECIMAL(16, 6) NULL AFTER remark;";
                    }
                    sql = $"show columns from po_detail like 'width'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE po_detail ADD width DECIMAL(16, 6) NULL AFTER remark;";
                    }
                    sql = $"show columns from po_detail like 'height'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE po_detail ADD height DECIMAL(16, 6) NULL AFTER remark;";
                    }

                    // These MODIFY statements run unguarded for any stored version below 6;
                    // restating a column's full definition can be repeated, and it sets remark to
                    // VARCHAR(200) utf8 on all four tables.
                    sqlBatch += "ALTER TABLE goods MODIFY remark VARCHAR(200) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch += "ALTER TABLE so_detail MODIFY remark VARCHAR(200) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch += "ALTER TABLE stock_io MODIFY remark VARCHAR(200) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";
                    sqlBatch += "ALTER TABLE po_detail MODIFY remark VARCHAR(200) CHARACTER SET utf8 COLLATE utf8_general_ci NULL DEFAULT NULL;";

                    // MODIFY COLUMN with AFTER both retypes these columns as DATE NOT NULL and
                    // positions each behind the named column.
                    sqlBatch += "ALTER TABLE sb MODIFY COLUMN voucher_date DATE NOT NULL AFTER voucher_no;";
                    sqlBatch += "ALTER TABLE owner MODIFY COLUMN trial_begin_date DATE NOT NULL AFTER remark;";
                    sqlBatch += "ALTER TABLE pi MODIFY COLUMN voucher_date DATE NOT NULL AFTER voucher_no;";

                    // Unlike goods_transfer, these two tables use date for voucher_date and carry
                    // a single handled_by column; the key and AUTO_INCREMENT follow the same
                    // two-step order.
                    sql = $"show tables like 'internal_stockin'";
                    if(!await MySqlUtil.ExistsAsync(sql,tran))
                    {
                        sqlBatch += "CREATE TABLE IF NOT EXISTS internal_stockin(row_id int(11) NOT NULL COMMENT '公司部门入库单id',owner_id int(11) NOT NULL,entity_id int(11) NOT NULL DEFAULT '0',handled_by int(11) NOT NULL DEFAULT '-1' COMMENT '经手人',voucher_no varchar(30) NOT NULL,voucher_date date NOT NULL,description varchar(50) DEFAULT NULL,total_qty decimal(16,6) NOT NULL DEFAULT '0',created_by int(11) NOT NULL,created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,modified_by int(11) DEFAULT NULL,modified_datetime datetime DEFAULT NULL) ENGINE=InnoDB DEFAULT CHARSET=utf8;";
                        sqlBatch += "ALTER TABLE internal_stockin ADD PRIMARY KEY(row_id);";
                        sqlBatch += "ALTER TABLE internal_stockin MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT=1;";
                    }
                    sql = $"show tables like 'internal_stockout'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "CREATE TABLE IF NOT EXISTS internal_stockout(row_id int(11) NOT NULL COMMENT '员工内部出库单id',owner_id int(11) NOT NULL,entity_id int(11) NOT NULL DEFAULT '0',handled_by int(11) NOT NULL DEFAULT '-1' COMMENT '经手人',voucher_no varchar(30) NOT NULL,voucher_date date NOT NULL,description varchar(50) DEFAULT NULL,total_qty decimal(16,6) NOT NULL DEFAULT '0',created_by int(11) NOT NULL,created_datetime datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,modified_by int(11) DEFAULT NULL,modified_datetime datetime DEFAULT NULL) ENGINE=InnoDB DEFAULT CHARSET=utf8;";
                        sqlBatch += "ALTER TABLE internal_stockout ADD PRIMARY KEY(row_id);";
                        sqlBatch += "ALTER TABLE internal_stockout MODIFY row_id int(11) NOT NULL AUTO_INCREMENT,AUTO_INCREMENT=1;";
                    }
                    // Same default-prefix pattern as the goods_transfer and stock_count columns
                    // above; both defaults here use all five characters the VARCHAR(5) column
                    // allows.
                    sql = $"show columns from voucher_no_start_letter like 'internal_stockin'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE voucher_no_start_letter ADD internal_stockin VARCHAR(5) NOT NULL DEFAULT 'NBRKD' COMMENT '内部入库单';";
                    }
                    sql = $"show columns from voucher_no_start_letter like 'internal_stockout'";
                    if (!await MySqlUtil.ExistsAsync(sql, tran))
                    {
                        sqlBatch += "ALTER TABLE voucher_no_start_letter ADD internal_stockout VARCHAR(5) NOT NULL DEFAULT 'LYWPD' COMMENT '内部出库单';";
                    }


                    // Sends the accumulated statements in one call on tran; they run in the order
                    // appended, so each CREATE precedes its own key changes.
                    if (!string.IsNullOrEmpty(sqlBatch))
                    {
                        int result = await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran);
                        // A negative count from ExecuteNonQueryAsync is taken as failure and stops
                        // the upgrade chain; an error that surfaces as an exception is caught
                        // below instead.
                        if (result < 0)
                        {
                            return false;
                        }
                    }
                }
                // Reached when the stored version was 6 or more or the batch ran; either way the
                // caller moves on to the next step.
                success = true;
            }
            catch (Exception ex)
            {
                // Exceptions are shown here and not rethrown, so UpdateDBStructure receives false
                // and rolls back through its normal path rather than its catch block.
                MessageBox.Show(ex.Message);
            }
            return success;
        }
    }
}
