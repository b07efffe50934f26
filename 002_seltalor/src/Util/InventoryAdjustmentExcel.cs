/*
 * Holds one spreadsheet row for an inventory adjustment, with the goods code and actual quantity
 * both kept as nullable text.
 */
namespace seltalor.Util
{
    internal class InventoryAdjustmentExcel
    {
        public string? GoodsCode { get; set; }
        public string? ActualQty { get; set; }
    }
}
