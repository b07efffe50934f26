/*
 * Pairs an SOID with its decimal total shipped quantity; holds data only.
 */
namespace seltalor.Util
{
    class TotalShipQtyClass
    {
        public string SOID { get; set; }
        public decimal TotalShippedQty { get; set; }
    }
}
