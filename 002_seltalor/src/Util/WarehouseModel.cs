/*
 * Holds a warehouse's ID and name plus an IsReserved flag.
 */
namespace seltalor.Util
{
    public class WarehouseModel
    {
        public string WarehouseID { get; set; }
        public string WarehouseName { get; set; }
        public bool IsReserved { get; set; }
    }
}
