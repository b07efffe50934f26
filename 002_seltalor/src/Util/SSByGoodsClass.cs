/*
 * A plain report row per goods item: identity fields, five user-defined fields, the unit, a
 * numeric quantity and an amount.
 */
namespace seltalor.Util
{
    class SSByGoodsClass
    {
        public string SN { get; set; }
        public string GoodsID { get; set; }
        public string GoodsCode { get; set; }
        public string Barcode { get; set; }
        public string BrandName { get; set; }
        public string Category { get; set; }
        public string GoodsName { get; set; }
        public string Model { get; set; }
        public string Spec { get; set; }
        public string Remark { get; set; }
        public string UDF1 { get; set; }
        public string UDF2 { get; set; }
        public string UDF3 { get; set; }
        public string UDF4 { get; set; }
        public string UDF5 { get; set; }
        public string UnitID { get; set; }
        public string UnitName { get; set; }
        /// <summary>
        /// Qty is numeric while Amount is text, so only Qty can be summed without parsing.
        /// </summary>
        public decimal Qty { get; set; }
        public string Amount { get; set; }
    }
}
