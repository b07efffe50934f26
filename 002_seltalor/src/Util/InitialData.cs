namespace seltalor.Util
{
    /// <summary>
    /// Opening stock of an imported goods item in one warehouse, with its minimum stock when the
    /// inventory alert is on (EnabledInventoryAlert 1).
    /// </summary>
    class InitialData
    {
        public string WarehouseID { get; set; }
        public string WarehouseName { get; set; }
        public string InitialQTY { get; set; }
        public string InitialCost { get; set; }
        public string MinQty { get; set; }
        public int EnabledInventoryAlert { get; set; }
    }
}
