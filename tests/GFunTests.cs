/*
 * Runs gFun's SQL text helpers against a live MariaDB through Scalar and compares what the server
 * returns with the input. Quoting, LIKE escaping and number text are therefore judged by how the
 * server itself parses them. The rounding test needs no database and ties MyRound and Thousands to
 * the same away-from-zero result.
 */
using System.Globalization;
using System.Threading;
using MySqlConnector;
using seltalor.Util;
using Xunit;

namespace seltalor.Tests
{
    /// <summary>
    /// The SQL text rules every job's SQL rests on (gFun.SngQuote, SqlLike, StandardSQLNumber),
    /// checked against MariaDB, and the rounding of MyRound/Thousands.
    /// </summary>
    public class GFunTests
    {
        /// <summary>
        /// Opens a fresh connection for each query and returns the first column of the first row as
        /// invariant text, so results compare as plain strings.
        /// </summary>
        private static string Scalar(string sql)
        {
            using (var conn = new MySqlConnection(TestDb.ConnectionString))
            {
                conn.Open();
                using (var cmd = new MySqlCommand(sql, conn))
                {
                    return System.Convert.ToString(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
                }
            }
        }

        [Theory]
        [InlineData(@"C:\temp\a'b\")]
        [InlineData("")]
        public void SngQuote_ValueWithQuoteAndBackslashSurvivesRoundTrip(string strValue)
        {
            // A quote and a trailing backslash are the characters that could end the literal
            // early; the empty string checks the shortest literal.
            Assert.Equal(strValue, Scalar("select " + gFun.SngQuote(strValue)));
        }

        [Fact]
        public void SqlLike_MatchesKeywordLiterally()
        {
            // % and _ in the keyword are plain characters, not wildcards
            Assert.Equal("1", Scalar("select 'x 50% off' like " + gFun.SqlLike("50%")));
            // The subject lacks the percent sign, so a match here would mean % had acted as a
            // wildcard.
            Assert.Equal("0", Scalar("select 'x 50 pieces off' like " + gFun.SqlLike("50%")));
            Assert.Equal("0", Scalar("select 'a-b' like " + gFun.SqlLike("a_b")));
            Assert.Equal("1", Scalar("select 'x a_b y' like " + gFun.SqlLike("a_b")));
            // In the subject literal each doubled backslash reads as one and '' as a quote, so the
            // subject is dir C:\temp\o'k, and the keyword must match it through both kinds of
            // escaping.
            Assert.Equal("1", Scalar(@"select 'dir C:\\temp\\o''k' like " + gFun.SqlLike(@"C:\temp\o'k")));
            Assert.Equal("0", Scalar(@"select 'dir C:temp' like " + gFun.SqlLike(@"C:\temp")));
        }

        [Theory]
        [InlineData("de-DE", -1234567.5)]
        public void StandardSQLNumber_CultureTextIsReadBackByMariaDB(string strCulture, double dblValue)
        {
            CultureInfo oldCulture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(strCulture);
                decimal decValue = (decimal)dblValue;
                // de-DE swaps the group and decimal marks, so Thousands gives culture text that
                // StandardSQLNumber must turn into a number MariaDB casts back to -1234567.500.
                string strSql = gFun.StandardSQLNumber(gFun.Thousands(decValue, 3));
                Assert.Equal(decValue.ToString("0.000", CultureInfo.InvariantCulture), Scalar("select cast(" + strSql + " as decimal(18,3))"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = oldCulture;
            }
        }

        [Fact]
        public void MyRoundAndThousands_NegativeHalfRoundsAwayFromZero()
        {
            CultureInfo oldCulture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                Assert.Equal(-3m, gFun.MyRound(-2.5m, 0));
                // Halves go away from zero: -2.5 becomes -3 and -1.125 becomes -1.13, where
                // banker's rounding would give -2 and -1.12.
                Assert.Equal(-1.13m, gFun.MyRound(-1.125m, 2));
                Assert.Equal("-3", gFun.Thousands(-2.5m, 0));
                Assert.Equal("-1,234.57", gFun.Thousands(-1234.565m, 2));
                Assert.Equal(decimal.Parse(gFun.Thousands(-1234.565m, 2)), gFun.MyRound(-1234.565m, 2));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = oldCulture;
            }
        }
    }
}
