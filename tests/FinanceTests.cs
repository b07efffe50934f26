/*
 * Checks FinanceClass on in-memory customer-due and supplier-due grids. CalculateBalanceARAP fills
 * each row's balance text as beginning plus debit minus credit. SumARAP returns the four column
 * totals as decimals, and reads the _pri columns when asked to. Both tests run under en-US so that
 * the thousands comma in the inputs and in the expected text is read and written the same way.
 */
using System.Data;
using System.Globalization;
using System.Threading;
using seltalor.Util;
using Xunit;

namespace seltalor.Tests
{
    // Customer due / supplier due: the balance rule and the total bar (FinanceClass, at 2 amount decimals).
    [Collection("Database")]
    public class FinanceTests
    {
        // Rows as CustomerAR/SupplierAP load them: FORMAT()ed text and an empty balance.
        private static DataTable NewARAPTable(bool blnWithPri)
        {
            // Every column holds text and the balance starts empty, so the code under test must
            // parse the amounts and write formatted text back.
            DataTable dt = new DataTable();
            foreach (string strCol in new[] { "beginning", "debit", "credit", "balance" })
            {
                dt.Columns.Add(strCol, typeof(string));
                // With blnWithPri each column is followed by its _pri twin, so a row runs
                // beginning, beginning_pri, debit, debit_pri, credit, credit_pri, balance,
                // balance_pri.
                if (blnWithPri) dt.Columns.Add(strCol + "_pri", typeof(string));
            }
            return dt;
        }

        private static void WithEnUS(System.Action action)
        {
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            // finally puts the culture back even when an assertion throws.
            try { action(); } finally { Thread.CurrentThread.CurrentCulture = old; }
        }

        [Fact]
        public void CustomerDue_BalanceIsBeginningPlusDebitMinusCredit() => WithEnUS(() =>
        {
            DataTable dt = NewARAPTable(false);
            dt.Rows.Add("1,200.00", "300.00", "500.50", "");
            dt.Rows.Add("0.00", "0.00", "0.00", "");

            FinanceClass.CalculateBalanceARAP(dt, 2);

            // 1,200.00 + 300.00 - 500.50 = 999.50; the all-zero row must still come out as 0.00
            // rather than staying empty.
            Assert.Equal("999.50", dt.Rows[0]["balance"]);
            Assert.Equal("0.00", dt.Rows[1]["balance"]);
            Assert.Equal(new[] { 1200m, 300m, 500.5m, 999.5m }, FinanceClass.SumARAP(dt, false));
        });

        [Fact]
        public void SupplierDue_MultiCurrency_PrimaryBalanceAndTotalsFromPriColumns() => WithEnUS(() =>
        {
            DataTable dt = NewARAPTable(true);
            dt.Rows.Add("100.00", "150.00", "200.00", "300.00", "50.00", "75.00", "", "");
            dt.Rows.Add("10.00", "10.00", "0.00", "0.00", "0.00", "0.00", "", "");

            FinanceClass.CalculateBalanceARAP(dt, 2);

            // Row 0 gives 100 + 200 - 50 = 250 and, from the _pri columns, 150 + 300 - 75 = 375;
            // with row 1 the totals become 160, 300, 75 and 385.
            Assert.Equal("250.00", dt.Rows[0]["balance"]);
            Assert.Equal("375.00", dt.Rows[0]["balance_pri"]);
            Assert.Equal("10.00", dt.Rows[1]["balance_pri"]);
            // several currencies: the total bar sums the primary-currency columns
            Assert.Equal(new[] { 160m, 300m, 75m, 385m }, FinanceClass.SumARAP(dt, true));
        });
    }
}
