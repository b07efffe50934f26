namespace seltalor.Util
{
    /// <summary>
    /// Received quantity of one PO line, in the line's unit and in the small unit.
    /// IsSmallUnit is 1 for goods without double units.
    /// </summary>
    class ShippedQtyClass
    {
        public string GoodsID { get; set; }
        public string RowIDOfPODetail { get; set; }
        public string UnitID { get; set; }
        public string ShippedQty { get; set; }
        public string ShippedQtySmallUnit { get; set; }
        public int IsSmallUnit { get; set; }
    }
}
