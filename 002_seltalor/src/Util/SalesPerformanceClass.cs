/*
 * Plain record of one employee's sales amount and currency symbol, all held as strings.
 */
namespace seltalor.Util
{
    class SalesPerformanceClass
    {
        public string SN { get; set; }
        public string EmployeeID { get; set; }
        public string EmployeeName { get; set; }
        public string CurrencySymbol { get; set; }
        public string SalesAmount { get; set; }
    }
}
