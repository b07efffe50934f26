/*
 * A plain data row for an inventory report: goods identity, single or double units with their
 * conversion rate, total stock in each unit, unit cost and cost amount.
 */
namespace seltalor.Util
{
    class InventoryReportClass
    {
        public string SN { get; set; }
        public string GoodsID { get; set; }
        public string GoodsCode { get; set; }
        public string Barcode { get; set; }
        public string BrandName { get; set; }
        public string GoodsName { get; set; }
        public string Model { get; set; }
        public string Spec { get; set; }
        public string CategoryName { get; set; }
        public string SmallUnitID { get; set; }
        public string SmallUnitName { get; set; }
        public bool EnabledDoubleUnits { get; set; }
        public string BigUnitID { get; set; }
        public string BigUnitName { get; set; }
        public decimal UnitConversionRate { get; set; }
        /// <summary>
        /// Stock totals, cost and amount are held as text, unlike the numeric conversion rate, so
        /// they are shown as given.
        /// </summary>
        public string TotalInventorySmallUnit { get; set; }
        public string TotalInventoryBigUnit { get; set; }
        public string UnitCost { get; set; }
        public string CostAmount { get; set; }
    }
}
