namespace seltalor.Util
{
    /// <summary>
    /// Shipped quantity of one SO line, summed from the sales bills made from it.
    /// </summary>
    class UpdateShipQtyClass
    {
        public string SOID { get; set; }
        public string RowIDOfSoDetail { get; set; }
        public string GoodsID { get; set; }
        public string UnitID { get; set; }
        public string ShippedQty { get; set; }
    }
}
