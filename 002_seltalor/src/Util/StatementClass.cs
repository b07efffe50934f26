/*
 * Plain data holder for account statement figures: currency, customer or supplier identity, date
 * range, balances and totals, a year and an array named arrayMonthlyDue, with no logic.
 */
namespace seltalor.Util
{
    class StatementClass
    {
        public string CurrencySymbol { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencyCodeAndSymbol { get; set; }
        public string CSID { get; set; }
        public string CSName { get; set; }
        public string CSCode { get; set; }

        public string DateFrom { get; set; }
        public string DateTo { get; set; }
        public bool ShowDocDetail { get; set; }

        /// <summary>
        /// Balances and totals are strings, so callers format and parse amounts.
        /// </summary>
        public string OpenningBalance { get; set; }
        public string TotalDebit { get; set; }
        public string TotalCredit { get; set; }
        public string ClosingBalance { get; set; }
        public string Year { get; set; }

        public string[] arrayMonthlyDue { get; set; }
    }
}
