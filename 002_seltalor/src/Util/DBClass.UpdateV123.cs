/*
 * Brings a MySQL schema up to version 1.2.3 when the stored version number is below 123, and does
 * nothing otherwise. It first queues a fix-up of sb.delivery_status_id. It then probes dozens of
 * columns across sys_para, sq, so, sb, po, pi and user with SHOW COLUMNS through
 * MySqlUtil.ExistsAsync on the caller's transaction. For each column that is absent it appends an
 * ALTER TABLE statement to one semicolon-joined string, and runs that string in a single
 * MySqlUtil.ExecuteNonQueryAsync call. No statement runs until every probe has finished, so a
 * failing probe leaves the schema as it was. The result is a bool, and any exception is reported
 * in a message box and turns into false.
 */
using System;
using System.Data.Sql;
using System.Windows;
using MySqlConnector;
using System.Threading.Tasks;

namespace seltalor.Util
{
    partial class DBClass
    {
        #region MySQL
        /// <summary>
        /// Returns true when intVersionNo is 123 or more, or when the batch ran with a non-negative
        /// result. Returns false on a negative result or on any exception. Every probe and the
        /// final batch go through the same tran, so the caller must pass a transaction whose
        /// connection is open and usable for both reads and DDL. Because MySQL commits implicitly
        /// around ALTER TABLE, the column changes here do not wait for the caller to commit tran.
        /// </summary>
        private static async Task<bool> UpdateV123(int intVersionNo, MySqlTransaction tran)
        {
            // Starts false and is set true only when the whole try body completes. An early return
            // or the catch both leave the method reporting false.
            bool blnSuccess = false;

            // Accumulates every queued statement as one string; an empty string means nothing is
            // queued yet. Each append first checks Length and adds " ;" only when something is
            // already there, so statements are separated but the batch never begins with a
            // separator. For example, "A" followed by "B" becomes "A ;B".
            string sqlBatch = "";

            // The try covers both the probing phase and the final execution, so an error from any
            // ExistsAsync call or from the batch itself lands in the same catch.
            try
            {
                // Version gate. A caller passing 122 gets the whole upgrade, and 123 or higher
                // skips straight to the success flag. The comparison is strict, so a database
                // already marked 123 is never touched again by this method.
                if (intVersionNo < 123)
                {
                    //v1.2.3
                    if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                    // This statement has no existence check. Restating the same column definition
                    // can be run again without error, so it is queued on every pass below 123 and,
                    // after the UPDATE before it, is always the second statement in the batch. The
                    // DEFAULT of -1 only covers later inserts that leave the column out; it does
                    // not rewrite stored rows. The UPDATE sets rows already holding NULL to -1
                    // first, so they no longer conflict with the new NOT NULL in any SQL mode.
                    sqlBatch += "UPDATE sb SET delivery_status_id = '-1' WHERE delivery_status_id IS NULL ;";
                    sqlBatch += "ALTER TABLE sb CHANGE COLUMN delivery_status_id delivery_status_id INT NOT NULL DEFAULT '-1'";

                    // Each probe runs immediately on tran and only decides whether to queue a
                    // statement. The schema it sees is the one before the batch, since nothing
                    // queued has run yet. This works here because no probed column is one that an
                    // earlier queued statement creates.
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_qtn_custom_fields'", tran))
                    {
                        // On this path the batch already holds the UPDATE and the column change,
                        // so the separator is added. The text then reads "... DEFAULT '-1' ;ALTER
                        // TABLE sys_para ADD enabled_qtn_custom_fields ...".
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        // Existing sys_para rows receive 0 in the new column, because MySQL fills
                        // a newly added NOT NULL column with its default. The quoted '0' is
                        // converted by MySQL to the TINYINT value 0.
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_qtn_custom_fields TINYINT NOT NULL DEFAULT '0' ";
                    }

                    // The five numbered flag columns follow the same probe-then-queue pattern as
                    // the group flag above. Each one is checked on its own, so a database that
                    // already has, say, enabled_qtn_custom_field1 and field2 gets ALTERs only for
                    // field3 through field5.
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_qtn_custom_field1'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_qtn_custom_field1 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_qtn_custom_field2'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_qtn_custom_field2 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_qtn_custom_field3'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_qtn_custom_field3 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_qtn_custom_field4'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_qtn_custom_field4 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_qtn_custom_field5'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_qtn_custom_field5 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    // The five name columns are nullable VARCHAR(30) with no default, so every
                    // existing sys_para row holds NULL in them after the upgrade.
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'qtn_custom_field_name1'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD qtn_custom_field_name1 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'qtn_custom_field_name2'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD qtn_custom_field_name2 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'qtn_custom_field_name3'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD qtn_custom_field_name3 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'qtn_custom_field_name4'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD qtn_custom_field_name4 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'qtn_custom_field_name5'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD qtn_custom_field_name5 VARCHAR(30) NULL ";
                    }

                    // Five nullable VARCHAR(100) value columns are added to sq, one probe each.
                    // These are wider than the 30-character name columns in sys_para, and existing
                    // sq rows get NULL.
                    if (!await MySqlUtil.ExistsAsync("show columns from sq like 'custom_field1'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sq ADD custom_field1 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sq like 'custom_field2'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sq ADD custom_field2 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sq like 'custom_field3'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sq ADD custom_field3 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sq like 'custom_field4'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sq ADD custom_field4 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sq like 'custom_field5'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sq ADD custom_field5 VARCHAR(100) NULL ";
                    }

                    // payment_terms_id is added to three tables (sq, po, pi), each with its own
                    // probe. Each statement uses AFTER to place the column, which requires the
                    // named anchor column to already exist in that table; otherwise MySQL rejects
                    // that statement when the batch runs.
                    if (!await MySqlUtil.ExistsAsync("show columns from sq like 'payment_terms_id'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        // NOT NULL DEFAULT -1 means every existing sq row is filled with -1 when
                        // the column is created, matching the -1 used for delivery_status_id
                        // above.
                        sqlBatch += "ALTER TABLE sq ADD payment_terms_id int NOT NULL DEFAULT -1 after customer_contact_id";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from po like 'payment_terms_id'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        // Positioned after supplier_id in po; the pi statement below uses the same
                        // anchor column name in its own table.
                        sqlBatch += "ALTER TABLE po ADD payment_terms_id int NOT NULL DEFAULT -1 after supplier_id";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from pi like 'payment_terms_id'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE pi ADD payment_terms_id int NOT NULL DEFAULT -1 after supplier_id";
                    }

                    // The so group repeats the layout used for qtn: one group flag, five numbered
                    // flags and five name columns in sys_para. These are followed by five value
                    // columns on the so table. Only the prefix changes, so a new column must be
                    // added with the prefix of the matching group.
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_so_custom_fields'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_so_custom_fields TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_so_custom_field1'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_so_custom_field1 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_so_custom_field2'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_so_custom_field2 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_so_custom_field3'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_so_custom_field3 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_so_custom_field4'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_so_custom_field4 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_so_custom_field5'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_so_custom_field5 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'so_custom_field_name1'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD so_custom_field_name1 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'so_custom_field_name2'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD so_custom_field_name2 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'so_custom_field_name3'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD so_custom_field_name3 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'so_custom_field_name4'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD so_custom_field_name4 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'so_custom_field_name5'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD so_custom_field_name5 VARCHAR(30) NULL ";
                    }

                    // Value columns for so, each nullable VARCHAR(100), probed and queued
                    // independently like the sq ones.
                    if (!await MySqlUtil.ExistsAsync("show columns from so like 'custom_field1'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE so ADD custom_field1 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from so like 'custom_field2'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE so ADD custom_field2 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from so like 'custom_field3'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE so ADD custom_field3 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from so like 'custom_field4'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE so ADD custom_field4 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from so like 'custom_field5'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE so ADD custom_field5 VARCHAR(100) NULL ";
                    }

                    // The sb group repeats the same eleven sys_para columns with an sb prefix.
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_sb_custom_fields'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_sb_custom_fields TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_sb_custom_field1'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_sb_custom_field1 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_sb_custom_field2'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_sb_custom_field2 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_sb_custom_field3'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_sb_custom_field3 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_sb_custom_field4'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_sb_custom_field4 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_sb_custom_field5'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_sb_custom_field5 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'sb_custom_field_name1'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD sb_custom_field_name1 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'sb_custom_field_name2'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD sb_custom_field_name2 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'sb_custom_field_name3'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD sb_custom_field_name3 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'sb_custom_field_name4'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD sb_custom_field_name4 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'sb_custom_field_name5'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD sb_custom_field_name5 VARCHAR(30) NULL ";
                    }

                    // Value columns for sb. The same table also receives the delivery_status_id
                    // change queued at the start of the batch.
                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'custom_field1'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sb ADD custom_field1 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'custom_field2'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sb ADD custom_field2 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'custom_field3'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sb ADD custom_field3 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'custom_field4'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sb ADD custom_field4 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sb like 'custom_field5'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sb ADD custom_field5 VARCHAR(100) NULL ";
                    }

                    // The po group repeats the same eleven sys_para columns with a po prefix.
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_po_custom_fields'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_po_custom_fields TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_po_custom_field1'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_po_custom_field1 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_po_custom_field2'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_po_custom_field2 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_po_custom_field3'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_po_custom_field3 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_po_custom_field4'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_po_custom_field4 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_po_custom_field5'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_po_custom_field5 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'po_custom_field_name1'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD po_custom_field_name1 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'po_custom_field_name2'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD po_custom_field_name2 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'po_custom_field_name3'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD po_custom_field_name3 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'po_custom_field_name4'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD po_custom_field_name4 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'po_custom_field_name5'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD po_custom_field_name5 VARCHAR(30) NULL ";
                    }

                    // Value columns for po. They are queued after po's payment_terms_id, so on a
                    // first upgrade that column is added first.
                    if (!await MySqlUtil.ExistsAsync("show columns from po like 'custom_field1'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE po ADD custom_field1 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from po like 'custom_field2'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE po ADD custom_field2 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from po like 'custom_field3'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE po ADD custom_field3 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from po like 'custom_field4'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE po ADD custom_field4 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from po like 'custom_field5'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE po ADD custom_field5 VARCHAR(100) NULL ";
                    }

                    // This group uses the ri prefix in sys_para, while its five value columns
                    // further down are added to the pi table.
                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_ri_custom_fields'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_ri_custom_fields TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_ri_custom_field1'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_ri_custom_field1 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_ri_custom_field2'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_ri_custom_field2 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_ri_custom_field3'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_ri_custom_field3 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_ri_custom_field4'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_ri_custom_field4 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'enabled_ri_custom_field5'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD enabled_ri_custom_field5 TINYINT NOT NULL DEFAULT '0' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'ri_custom_field_name1'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD ri_custom_field_name1 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'ri_custom_field_name2'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD ri_custom_field_name2 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'ri_custom_field_name3'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD ri_custom_field_name3 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'ri_custom_field_name4'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD ri_custom_field_name4 VARCHAR(30) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from sys_para like 'ri_custom_field_name5'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE sys_para ADD ri_custom_field_name5 VARCHAR(30) NULL ";
                    }

                    // Value columns for pi, each nullable VARCHAR(100).
                    if (!await MySqlUtil.ExistsAsync("show columns from pi like 'custom_field1'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE pi ADD custom_field1 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from pi like 'custom_field2'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE pi ADD custom_field2 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from pi like 'custom_field3'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE pi ADD custom_field3 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from pi like 'custom_field4'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE pi ADD custom_field4 VARCHAR(100) NULL ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from pi like 'custom_field5'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE pi ADD custom_field5 VARCHAR(100) NULL ";
                    }

                    // Six columns are added to user. Existing user rows get 0 here and 1 in the
                    // five other columns below, because each new NOT NULL column is filled with
                    // its DEFAULT.
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'purchase_details_view'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        // AFTER pi_print requires pi_print to already exist in user when the batch
                        // runs.
                        sqlBatch += "ALTER TABLE user ADD purchase_details_view TINYINT NOT NULL DEFAULT '0' AFTER pi_print";
                    }

                    // The order of these two blocks matters. If purchase_details_view is also
                    // missing, its ALTER is queued just before this one and has run by the time
                    // this statement references it with AFTER. Swapping the blocks would make this
                    // ALTER name a column that does not exist yet on a first upgrade.
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'purchase_details_export'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE user ADD purchase_details_export TINYINT NOT NULL DEFAULT '1' AFTER purchase_details_view";
                    }

                    // Anchored after sq_print; the so and sb export columns below likewise anchor
                    // on so_ship and sb_print, which must already exist in user.
                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sq_list_export'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE user ADD sq_list_export TINYINT NOT NULL DEFAULT '1' AFTER sq_print";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'goods_modify_in_batch'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        // Without an AFTER clause, MySQL appends this column as the last column of
                        // user.
                        sqlBatch += "ALTER TABLE user ADD goods_modify_in_batch TINYINT NOT NULL DEFAULT '1' ";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'so_list_export'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE user ADD so_list_export TINYINT NOT NULL DEFAULT '1' AFTER so_ship";
                    }

                    if (!await MySqlUtil.ExistsAsync("show columns from user like 'sb_list_export'", tran))
                    {
                        if (sqlBatch.Length > 0) { sqlBatch += " ;"; }
                        sqlBatch += "ALTER TABLE user ADD sb_list_export TINYINT NOT NULL DEFAULT '1' AFTER sb_print";
                    }

                    // Sends the whole batch only when something was queued; an empty string would
                    // otherwise be sent as a command with no statements.
                    if (sqlBatch.Length > 0)
                    {
                        // All queued statements travel in one command and run in the order they
                        // were appended. If one raises an error, the exception reaches the catch
                        // below, and statements before it have already been applied because of
                        // MySQL's implicit commits around DDL. A negative return value is treated
                        // as failure.
                        if (await MySqlUtil.ExecuteNonQueryAsync(sqlBatch, tran) < 0)
                        {
                            // Leaves without setting blnSuccess and without a message box. Unlike
                            // the exception path, the caller gets false with no visible
                            // explanation.
                            return false;
                        }
                    }
                }

                // Reached either when the version gate skipped the upgrade or when the batch
                // returned a non-negative result.
                blnSuccess = true;
            }
            catch (Exception ex)
            {
                // MessageBox.Show is modal, so the method waits here until the message is
                // dismissed and then returns false. No further detail of the failure is passed
                // back to the caller beyond the bool.
                MessageBox.Show(ex.Message);
            }

            // This is false after the catch and true after a normal pass through the try; the
            // early return above bypasses it.
            return blnSuccess;
        }
        #endregion
    }
}
