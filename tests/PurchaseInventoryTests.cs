/*
 * Exercises InventoryClass.UpdateFiledValueBetweenTwoDataTables on two in-memory tables. Rows are
 * matched on goods_id, and decimal qty and cost are copied into the report's text columns at 2
 * decimals.
 */
using System.Data;
using System.Globalization;
using System.Threading;
using seltalor.Util;
using Xunit;

namespace seltalor.Tests
{
    // Inventory jobs through their WPF-free helpers.
    [Collection("Database")]
    public class PurchaseInventoryTests
    {
        // Stock in/out summary: a grouped pass (qty and cost per goods) is merged into the report rows,
        // formatted; goods without movement keep their '0'.
        [Fact]
        public void SummaryMerge_CopiesQtyAndCostPerGoodsAndLeavesOthers()
        {
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            // Invariant culture fixes the output to a comma for thousands and a point for
            // decimals.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                DataTable report = new DataTable();
                report.Columns.Add("goods_id", typeof(int));
                report.Columns.Add("trans_in_qty", typeof(string));
                report.Columns.Add("trans_in_cost", typeof(string));
                report.Rows.Add(1, "0", "0");
                report.Rows.Add(2, "0", "0");

                DataTable pass = new DataTable();
                pass.Columns.Add("goods_id", typeof(int));
                pass.Columns.Add("trans_in_qty", typeof(decimal));
                pass.Columns.Add("trans_in_cost", typeof(decimal));
                pass.Rows.Add(1, 1234.5m, 98.765m);

                // report is passed by ref, and the pass holds only goods 1, so goods 2 has nothing
                // to copy.
                InventoryClass.UpdateFiledValueBetweenTwoDataTables(ref report, pass, "goods_id", "trans_in_qty", "trans_in_qty", true, 2, false,
                    "trans_in_cost", "trans_in_cost", true, 2);

                // 1234.5 is grouped and padded to two decimals, giving 1,234.50.
                Assert.Equal("1,234.50", report.Rows[0]["trans_in_qty"]);
                // 98.765 at 2 decimals gives 98.77, where banker's rounding would have given
                // 98.76.
                Assert.Equal("98.77", report.Rows[0]["trans_in_cost"]);
                Assert.Equal("0", report.Rows[1]["trans_in_qty"]);
                Assert.Equal("0", report.Rows[1]["trans_in_cost"]);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = old;
            }
        }
    }
}
