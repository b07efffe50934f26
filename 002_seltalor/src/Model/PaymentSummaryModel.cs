/*
 * Carries one currency's total payment, plus its ID, code, symbol and exchange rate, with the
 * amount and rate kept as strings.
 */
namespace seltalor.Model
{
    public class PaymentSummaryModel
    {
        public int CurrencyID { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }
        public string ExchangeRate { get; set; }
        public string TotalPayment { get; set; }
    }
}
