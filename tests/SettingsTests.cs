using System;
using System.Threading.Tasks;
using MySqlConnector;
using seltalor.Util;
using Xunit;

namespace seltalor.Tests
{
    /// <summary>
    /// Settings screens are WPF; these go through the WPF-free helpers their jobs rely on.
    /// </summary>
    public class SettingsTests
    {
        // Printer setup: the A4/POS paper choice of sales (10) and returns (11) is kept under its own key.
        [Fact]
        public void PrinterSetup_PaperChoiceKeyPerDocument()
        {
            Assert.Equal("sales", sysFun.GetPosIniFieldName(10));
            Assert.Equal("return", sysFun.GetPosIniFieldName(11));
        }

        // Database settings: the password saved to mysql.ini comes back unchanged, and its stored form
        // is longer than 10 characters, so LoadMySqlIniConfig takes it as encrypted, not as plain text.
        [Fact]
        public void DbSettings_SavedPasswordReadsBack()
        {
            string strStored = EncryptClass.DESEncrypt("seltalor", "KEY_HERE", "IV__HERE");

            Assert.True(strStored.Length > 10);
            Assert.NotEqual("seltalor", strStored);
            Assert.Equal("seltalor", EncryptClass.DESDecrypt(strStored, "KEY_HERE", "IV__HERE"));
        }

        // Database settings: after saving, the cached values are dropped so the next connection re-reads the INI.
        [Fact]
        public void DbSettings_ClearConnectionStrDropsCachedValues()
        {
            MySqlUtil.DBSever = "db.example";
            MySqlUtil.Port = "3306";
            MySqlUtil.Username = "u";
            MySqlUtil.Password = "p";
            MySqlUtil.DBName = "d";

            MySqlUtil.ClearConnectionStr();

            Assert.Null(MySqlUtil.DBSever);
            Assert.Null(MySqlUtil.Port);
            Assert.Null(MySqlUtil.Username);
            Assert.Null(MySqlUtil.Password);
            Assert.Null(MySqlUtil.DBName);
        }

        // Customer-specific prices: the unsaved-change flag is the MD5 of the rows' text, so any edit changes it.
        [Fact]
        public void CustomerSpecificPrice_ChangeFlagFollowsText()
        {
            string strFlag = EncryptClass.GetMd5("1|12.50|", 32);

            Assert.Equal(32, strFlag.Length);
            Assert.Equal(strFlag, EncryptClass.GetMd5("1|12.50|", 32));
            Assert.NotEqual(strFlag, EncryptClass.GetMd5("1|12.60|", 32));
        }

        // Routes: a rename is keyed by row_id (the route table has no id column).
        [Fact]
        public async Task DeliveryRoute_RenameByRowId()
        {
            using (MySqlConnection conn = new MySqlConnection(TestDb.ConnectionString))
            {
                await conn.OpenAsync();
                int intOwnerID = new Random().Next(800000, 900000);
                await MySqlUtil.ExecuteNonQueryAsync("insert into route(owner_id,note) values(@owner_id,@note)", null, conn,
                    new MySqlParameter("@owner_id", intOwnerID), new MySqlParameter("@note", "north"));
                string strRowID = await MySqlUtil.GetSingleValueAsync("select row_id from route where owner_id=@owner_id", null, conn,
                    new MySqlParameter("@owner_id", intOwnerID));

                int intRows = await MySqlUtil.ExecuteNonQueryAsync("update route set note=@note where row_id=@id", null, conn,
                    new MySqlParameter("@note", "north-east"), new MySqlParameter("@id", strRowID));

                Assert.Equal(1, intRows);
                Assert.Equal("north-east", await MySqlUtil.GetSingleValueAsync("select note from route where row_id=@id", null, conn,
                    new MySqlParameter("@id", strRowID)));
                await MySqlUtil.ExecuteNonQueryAsync("delete from route where owner_id=@owner_id", null, conn,
                    new MySqlParameter("@owner_id", intOwnerID));
            }
        }
    }
}
