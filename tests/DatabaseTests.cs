using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AnimatedWindow.Utils;
using MySqlConnector;
using seltalor.Util;
using Xunit;

namespace seltalor.Tests
{
    /// <summary>
    /// The shipped schema and the program's data access (MySqlUtil) against the test database, and
    /// the INI settings file. MySqlUtil is used with a connection given by the test: building its own
    /// connection (GetConnectionStr) reads gVar, which holds a WPF type and cannot load under Mono.
    /// </summary>
    [Collection("Database")]
    public class DatabaseTests : IDisposable
    {
        private const int TEST_OWNER_ID = -990001;
        private readonly string mTempDir = Path.Combine(Path.GetTempPath(), "db_test_" + Guid.NewGuid().ToString("N"));

        public DatabaseTests()
        {
            Directory.CreateDirectory(mTempDir);
        }

        public void Dispose()
        {
            Directory.Delete(mTempDir, true);
        }

        private static async Task<MySqlConnection> OpenAsync()
        {
            var conn = new MySqlConnection(TestDb.ConnectionString);
            await conn.OpenAsync();
            return conn;
        }

        // A file of the repo, found from this source file's place (the build output may be outside the repo).
        internal static string RepoFile(string relativePath, [CallerFilePath] string strThisFile = "")
        {
            return Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(strThisFile)), relativePath);
        }

        [Fact]
        public async Task Schema_HasEveryTableAtVersion133WithSharedRows()
        {
            using (var conn = await OpenAsync())
            {
                Assert.Equal("133", await MySqlUtil.GetSingleValueAsync("select version_no from db_version where owner_id=-1", null, conn));

                DataTable dtblTables = await MySqlUtil.GetDataTableAsync("show tables", null, conn);
                var tables = dtblTables.Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
                string[] expected = {
                    "brand", "common_currency", "cost_log", "currency", "customer_category", "customer_exclusive_price",
                    "customer_price_level", "customer_supplier", "customer_supplier_addr", "customer_supplier_contact",
                    "db_version", "delivery_status", "delivery_way", "dept", "employee", "expense", "expense_category",
                    "field", "goods", "goods_batch_no", "goods_category", "goods_detail", "goods_group", "goods_initial",
                    "goods_inventory_alert", "goods_pic", "goods_position", "goods_spec", "goods_spec_type", "goods_transfer",
                    "income", "income_category", "internal_stockin", "internal_stockout", "invoice_type", "license_plate_no",
                    "log_login", "make_payment_vs_receive_items", "max_barcode", "max_cs_code", "max_employee_code",
                    "max_goods_code", "money_io", "owner", "payment_bill", "payment_terms", "pi", "po", "po_detail",
                    "po_detail_merge", "po_status", "receipt", "receive_payement_vs_invoice", "role", "route", "rows_each_page",
                    "sb", "settlement_account", "so", "so_detail", "sq", "sq_detail", "sq_status", "status_def", "stock_count",
                    "stock_io", "supplier_category", "sys_para", "sys_para_print", "unit", "user", "voucher_no",
                    "voucher_no_counter", "voucher_no_start_letter", "warehouse", "warehouse_pic" };
                Assert.Empty(expected.Except(tables));

                Assert.Equal("2", await MySqlUtil.GetSingleValueAsync("select count(*) from invoice_type where owner_id=-1", null, conn));
                Assert.Equal("3", await MySqlUtil.GetSingleValueAsync("select count(*) from sq_status where owner_id=-1", null, conn));
                // the business-field list: the ids of sysFun.cboLoadField in its order
                Assert.Equal("1,2,3,4,5,6,7,8,9,10,0", await MySqlUtil.GetSingleValueAsync("select group_concat(field_id order by sort_id) from field", null, conn));
                Assert.True(await MySqlUtil.ExistsAsync("select row_id from common_currency where owner_id=-1 and currency_code='USD'", null, conn));
            }
        }

        [Fact]
        public async Task MySqlUtil_WritesAndReadsInATransaction()
        {
            using (var conn = await OpenAsync())
            using (var tran = await conn.BeginTransactionAsync())
            {
                int intRows = await MySqlUtil.ExecuteNonQueryAsync("insert into unit(owner_id,unit_name) values(@owner_id,@unit_name)", tran, null,
                    new MySqlParameter("@owner_id", TEST_OWNER_ID), new MySqlParameter("@unit_name", "box"));
                Assert.Equal(1, intRows);

                Assert.Equal("box", await MySqlUtil.GetSingleValueAsync("select unit_name from unit where owner_id=@owner_id", tran, null,
                    new MySqlParameter("@owner_id", TEST_OWNER_ID)));
                DataTable dtbl = await MySqlUtil.GetDataTableAsync("select unit_id,unit_name from unit where owner_id=@owner_id", tran, null,
                    new MySqlParameter("@owner_id", TEST_OWNER_ID));
                Assert.Single(dtbl.Rows);
                Assert.Equal("box", dtbl.Rows[0]["unit_name"].ToString());

                await tran.RollbackAsync();
                Assert.False(await MySqlUtil.ExistsAsync("select unit_id from unit where owner_id=" + TEST_OWNER_ID, null, conn));
                Assert.Null(await MySqlUtil.GetSingleValueAsync("select unit_name from unit where owner_id=" + TEST_OWNER_ID, null, conn));
            }
        }

        [Fact]
        public async Task MySqlUtil_StatementErrorReachesCaller()
        {
            using (var conn = await OpenAsync())
            {
                await Assert.ThrowsAsync<MySqlException>(() => MySqlUtil.ExecuteNonQueryAsync("insert into unit(no_such_column) values(1)", null, conn));
                await Assert.ThrowsAsync<MySqlException>(() => MySqlUtil.GetDataTableAsync("select * from no_such_table", null, conn));
                await Assert.ThrowsAsync<MySqlException>(() => MySqlUtil.GetSingleValueAsync("select no_such_column from unit", null, conn));
            }
        }

        [Fact]
        public async Task Schema_RejectsASecondDocumentWithTheSameNumberForTheOwner()
        {
            using (var conn = await OpenAsync())
            using (var tran = await conn.BeginTransactionAsync())
            {
                string sql = "insert into sb(owner_id,customer_id,voucher_no,voucher_date) values(@owner_id,1,'SB-0001',now())";
                await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null, new MySqlParameter("@owner_id", TEST_OWNER_ID));
                await Assert.ThrowsAsync<MySqlException>(() => MySqlUtil.ExecuteNonQueryAsync(sql, tran, null, new MySqlParameter("@owner_id", TEST_OWNER_ID)));
                await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null, new MySqlParameter("@owner_id", TEST_OWNER_ID - 1));
                await tran.RollbackAsync();
            }
        }

        [Fact]
        public void IniFile_RewritingOneKeyKeepsTheRestOfTheShippedFile()
        {
            // LoadMySqlIniConfig rewrites PSW encrypted in the file copied from OtherConfig\Local.
            string strPath = Path.Combine(mTempDir, "mysql.ini");
            File.Copy(RepoFile(Path.Combine("002_seltalor", "OtherConfig", "Local", "mysql.ini")), strPath);
            var ini = new IniFile(strPath);
            string strServer = ini.ReadString("mysql", "DbServer", "");
            Assert.NotEqual("", strServer);
            Assert.True(ini.ReadInt("mysql", "Port", 0) > 0);
            Assert.NotEqual("", ini.ReadString("mysql", "Username", ""));
            Assert.NotEqual("", ini.ReadString("MYSQL", "dbname", ""));
            Assert.Equal("none", ini.ReadString("mysql", "Missing", "none"));

            ini.WriteString("mysql", "PSW", "encrypted-value");
            ini.WriteInt("other", "flag", 1);

            Assert.Equal("encrypted-value", ini.ReadString("mysql", "PSW", ""));
            Assert.Equal(strServer, ini.ReadString("mysql", "DbServer", ""));
            Assert.Equal(1, ini.ReadInt("other", "flag", 0));
            Assert.Single(File.ReadAllLines(strPath), l => l.StartsWith("PSW="));
        }
    }
}
