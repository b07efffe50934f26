/*
 * Plain report row: serial number, description, and an amount held as text.
 */
namespace seltalor.Util
{
    class NetProfitClass
    {
        public string SN { get; set; }
        public string Desc { get; set; }
        public string Amount { get; set; }
    }
}
