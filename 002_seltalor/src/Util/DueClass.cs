/*
 * Holds six text properties for one customer or supplier due record, with no logic of its own.
 */
namespace seltalor.Util
{
    class DueClass
    {
        public string SN { set; get; }
        public string CustomerSupplierID { set; get; }
        public string CustomerSupplierName { set; get; }
        public string DueInitial { set; get; }
        public string DueAdded { set; get; }
        public string DueEnd { set; get; }
    
    }
}
