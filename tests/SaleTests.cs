using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using seltalor.Util;
using Xunit;

namespace seltalor.Tests
{
    // Sales jobs through DispalyedPriceClass's gVar-free core (prices and amounts at 2 decimals): the displayed
    // (taxed or untaxed) line figures of quotations, orders and invoices.
    [Collection("Database")]
    public class SaleTests : System.IDisposable
    {
        private readonly CultureInfo mOldCulture = Thread.CurrentThread.CurrentCulture;

        public SaleTests()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = mOldCulture;
        }

        private static GoodsChoseClass OneLine(string strQty, string strPrice, string strDiscPrice, string strAmount, string strTaxRate)
        {
            return new GoodsChoseClass { SN = "1", GoodsID = "5", QTY = strQty, TaxRate = strTaxRate, Off = "0", DiscountRate = "100",
                DisplayedPrice = strPrice, DisplayedDiscPrice = strDiscPrice, DisplayedAmount = strAmount };
        }

        // Switching a document to tax-inclusive keeps the figures shown and backs the tax out; back to exclusive adds it.
        [Fact]
        public void TaxInclusiveSwitch_KeepsShownFiguresAndBacksTaxOut()
        {
            GoodsChoseClass oGoods = OneLine("2", "113", "113", "226", "13");
            DispalyedPriceClass.UpdateRealDataFromDisplayedData(oGoods, 1, 1, 2, 2);
            Assert.Equal("100.00", oGoods.UnitPrice);
            Assert.Equal("200.00", oGoods.Amount);
            Assert.Equal("26.00", oGoods.Tax);
            Assert.Equal("226.00", oGoods.TaxedAmount);

            DispalyedPriceClass.UpdateRealDataFromDisplayedData(oGoods, 0, 1, 2, 2);
            Assert.Equal("113.00", oGoods.UnitPrice);
            Assert.Equal("127.69", oGoods.TaxedPrice);
            Assert.Equal("29.38", oGoods.Tax);
        }

        // A loaded tax-inclusive document shows the taxed figures, a tax-exclusive one the untaxed; blank lines stay blank.
        [Fact]
        public void LoadedDocument_ShowsTaxedOrUntaxedFigures()
        {
            var col = new ObservableCollection<GoodsChoseClass>
            {
                new GoodsChoseClass { SN = "1", GoodsID = "5", UnitPrice = "100.00", DiscPrice = "90.00", Amount = "180.00",
                    TaxedPrice = "113.00", TaxedDiscPrice = "101.70", TaxedAmount = "203.40" },
                new GoodsChoseClass { SN = "2" }
            };
            DispalyedPriceClass.UpdateAllDisplayedDataFromRealData(col, 1, 1);
            Assert.Equal("113.00", col[0].DisplayedPrice);
            Assert.Equal("203.40", col[0].DisplayedAmount);
            Assert.Null(col[1].DisplayedAmount);

            DispalyedPriceClass.UpdateAllDisplayedDataFromRealData(col, 0, 1);
            Assert.Equal("90.00", col[0].DisplayedDiscPrice);
        }

        // The totals check mends a stale line amount but keeps one typed within the price rounding.
        [Fact]
        public void AmountCheck_MendsStaleAmountOnly()
        {
            Assert.Null(DispalyedPriceClass.GetCorrectAmount("33.33", "3", "100", 2, 2));
            Assert.Equal("133.32", DispalyedPriceClass.GetCorrectAmount("33.33", "4", "100", 2, 2));
        }
    }
}
