/*
 * Holds five numbered pairs of settings, each an int flag and a string name matched by the
 * trailing digit. It has no logic, so every value is set and read by the code that uses it.
 */
namespace seltalor.Util
{
    class GoodsUDF
    {
        public int EnabledUDF1
        {
            get;set;}

        public int EnabledUDF2
        {
            get; set;
        }

        public int EnabledUDF3
        {
            get; set;
        }

        public int EnabledUDF4
        {
            get; set;
        }

        public int EnabledUDF5
        {
            get; set;
        }

        public string UDFName1
        {
            get; set;
        }

        public string UDFName2
        {
            get; set;
        }

        public string UDFName3
        {
            get; set;
        }
        public string UDFName4
        {
            get; set;
        }
        public string UDFName5
        {
            get; set;
        }
    }
}
