/*
 * Carries one freight entry as four string properties with no behaviour.
 */
namespace seltalor.Util
{
    class FreightClass
    {
        public string SN { set; get; }
        public string Name { set; get; }
        public string SAID { get; set; }
        public string TrakingNo { get; set; }
    }
}
