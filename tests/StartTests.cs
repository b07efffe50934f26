/*
 * Tests the startup path without any window. HttpHelper.VerifyPC is called against a local
 * LicenceServer started in this process, and against a port with nothing listening. Both calls
 * must come back as RESULT_REFUSED with an inactive licence object. The trial test runs
 * TrialClass.BuildDataWhenRegisterTrial on its own connection, then runs the login window's own
 * query text for the new user and counts the seed rows tied to the new owner.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MySqlConnector;
using seltalor.Util;
using Xunit;

namespace seltalor.Tests
{
    /// <summary>
    /// The licence client (HttpHelper.VerifyPC, VerifyPCNew's work without gVar) against the refusing
    /// stand-in, and the rows of a new trial company (TrialClass, on the test's connection).
    /// </summary>
    [Collection("Database")]
    public class StartTests
    {
        private static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port; the listener is stopped at once so
            // the number can be handed to the server or left with nothing listening.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void VerifyPC_AgainstRefusingServer_GivesRefusalAndLicenceNotActivated()
        {
            int port = FreePort();
            // The server runs on a background thread so it cannot keep the test process alive, and
            // the sleep gives it time to start listening before the request.
            new Thread(() => LicenceServer.Program.Main(new[] { port.ToString() })) { IsBackground = true }.Start();
            Thread.Sleep(500);
            TextWriter oldOut = Console.Out;
            StringWriter serverLog = new StringWriter();
            // Console output goes to a synchronized writer because the server thread writes its
            // log while the test thread waits.
            Console.SetOut(TextWriter.Synchronized(serverLog));
            LicenseClass license = null;
            // Starts true so that the assertion below proves VerifyPC set it to false.
            bool blnIsExpired = true;
            int intCode;
            try
            {
                intCode = HttpHelper.VerifyPC("http://127.0.0.1:" + port + "/", ref license, ref blnIsExpired);
                // The short wait lets the server finish logging before Console output is restored.
                Thread.Sleep(200);
            }
            finally
            {
                Console.SetOut(oldOut);
            }

            // the request reached the stand-in, which logs its request line
            Assert.Contains("POST /verify", serverLog.ToString());
            // StartupWindow: 1 verified, -1 close, -2/-4 licensed login; anything else is the online-trial branch.
            Assert.Equal(HttpHelper.RESULT_REFUSED, intCode);
            Assert.False(blnIsExpired);
            Assert.NotNull(license);
            Assert.Equal(0, license.IsActived);
            Assert.Equal(0, license.OfflineAuth);
        }

        [Fact]
        public void VerifyPC_WithNoServerListening_IsRefusal()
        {
            LicenseClass license = null;
            bool blnIsExpired = false;

            // Nothing listens on the fresh port, so the connection fails; license must still be
            // filled, since the next line reads it without a null check.
            Assert.Equal(HttpHelper.RESULT_REFUSED, HttpHelper.VerifyPC("http://127.0.0.1:" + FreePort() + "/", ref license, ref blnIsExpired));
            Assert.Equal(0, license.IsActived);
        }

        [Fact]
        public async Task TrialCompany_AdminFoundByLoginQuery()
        {
            // A random suffix keeps the owner name and username unique in the shared database, so
            // reruns never find earlier trial rows.
            string strSuffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            string strUsername = "admin" + strSuffix + "@example.com";
            // LoginWindow.btnLogin_Click's query, read from its source
            string strLoginCode = File.ReadAllText(DatabaseTests.RepoFile(Path.Combine("002_seltalor", "src", "LoginWindow.xaml.cs")));
            // Captures the source from the select user.user_id literal up to the statement's
            // semicolon; the next line joins the contents of its quoted pieces, which rebuilds the
            // query only while it is made purely of string literals.
            Match mSql = Regex.Match(strLoginCode, "string strSql = (\"select user\\.user_id[^;]*);");
            Assert.True(mSql.Success);
            string strSql = string.Concat(Regex.Matches(mSql.Groups[1].Value, "\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));

            using (MySqlConnection conn = new MySqlConnection(TestDb.ConnectionString))
            {
                await conn.OpenAsync();
                Assert.True(await TrialClass.BuildDataWhenRegisterTrial(conn, "Trial Co " + strSuffix, "Ann", strUsername, "secret1", 1, false));

                // The new owner_id is looked up by the company name given at registration.
                string strOwnerID = await MySqlUtil.GetSingleValueAsync("select owner_id from owner where owner_name=@owner_name", null, conn, new MySqlParameter("@owner_name", "Trial Co " + strSuffix));
                using (MySqlCommand cmd = new MySqlCommand(strSql, conn))
                {
                    cmd.Parameters.AddWithValue("@username", strUsername);
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        // Exactly one row must come back for the new username.
                        Assert.True(await dr.ReadAsync());
                        Assert.Equal("secret1", dr["psw"].ToString());
                        Assert.Equal(strOwnerID, dr["owner_id"].ToString());
                        Assert.Equal("1", dr["is_admin"].ToString());
                        Assert.Equal("0", dr["forbid_login"].ToString());
                        Assert.False(await dr.ReadAsync());
                    }
                }

                // Builds a new parameter for each query rather than sharing one object between
                // commands.
                MySqlParameter Owner() => new MySqlParameter("@owner_id", strOwnerID);
                Assert.Equal("1", await MySqlUtil.GetSingleValueAsync("select count(*) from sys_para where owner_id=@owner_id", null, conn, Owner()));
                Assert.Equal("1", await MySqlUtil.GetSingleValueAsync("select count(*) from currency where owner_id=@owner_id and is_primary=1", null, conn, Owner()));
                Assert.Equal("1", await MySqlUtil.GetSingleValueAsync("select count(*) from warehouse where owner_id=@owner_id and is_reserved=1", null, conn, Owner()));
                // Two type-1 rows reserved as 1 or 2.
                Assert.Equal("2", await MySqlUtil.GetSingleValueAsync("select count(*) from customer_supplier where owner_id=@owner_id and type=1 and is_reserved in (1,2)", null, conn, Owner()));
                // the goods lists need the root category and the uncategorised one; documents need the admin as employee
                Assert.Equal("2", await MySqlUtil.GetSingleValueAsync("select count(*) from goods_category where owner_id=@owner_id and level in (0,1)", null, conn, Owner()));
                // The admin is also the owner's only employee.
                Assert.Equal("1", await MySqlUtil.GetSingleValueAsync("select count(*) from employee where owner_id=@owner_id", null, conn, Owner()));
                // the five custom price levels that the system parameters enable and name
                Assert.Equal("5", await MySqlUtil.GetSingleValueAsync("select count(*) from customer_price_level where owner_id=@owner_id and price_level_id between 4 and 8 and is_reserved=0 and is_enabled=0", null, conn, Owner()));
            }
        }
    }
}
