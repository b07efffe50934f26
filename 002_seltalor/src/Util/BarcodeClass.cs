/*
 * Two plain data holders with no behaviour: barcode settings held in public fields, and the batch,
 * expiry and GTIN values of a GS1 code.
 */
using System;


namespace seltalor.Util
{
    public class BarcodeClass
    {
        public int prefix_type;
        public int len_of_barcode;
        public string fixed_prefix;
        public int max_number;
    }
    public class GS1Class
    {
        public string  BatchNo { get; set; }
        public string  DisplayedExpirationDate { get; set; }
        public DateTime  ExpirationDate { get; set; }
        public string GTIN { get; set; }

    }
}
