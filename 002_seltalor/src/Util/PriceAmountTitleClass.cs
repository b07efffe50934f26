/*
 * Holds two title strings, one for unit price and one for amount.
 */
namespace seltalor.Util
{
    public class PriceAmountTitleClass
    {
        public string TitleOfUnitPrice
        { get; set; }
        public string TitleOfAmount{ get; set; }


    }

}
