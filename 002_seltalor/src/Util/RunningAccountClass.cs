/*
 * Plain data row for a running-account listing: voucher identity and date, income, expense and
 * balance, and currency labels. It has no behaviour and no change notification.
 */
namespace seltalor.Util
{
    class RunningAccountClass
    {
        /// <summary>
        /// Row SN
        /// </summary>
        public string SN { get; set; }
        /// <summary>
        /// Business date
        /// </summary>
        public string VoucherDate { get; set; }
        /// <summary>
        /// This is an int flag rather than a bool, stored as given.
        /// </summary>
        public int IsVisibleCurrency { get; set; }
        /// <summary>
        /// 货币标识
        /// </summary>
        public string CurrencySymbol { get; set; }
        public string CurrencySymbolIncome { get; set; }
        public string CurrencySymbolExpense { get; set; }
        public string CurrencySymbolBalance { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencySymbolAndCode { get; set; }

        /// <summary>
        /// type of vouchers:sales,purchasing etc.
        /// </summary>
        public int VoucherType { get; set; }
        public int VoucherID { get; set; }
        public string PaymentType { get; set; }
        public string Income { get; set; }
        public string Expense { get; set; }
        /// <summary>
        /// DueAdded is the only amount held as decimal. Income, Expense and Balance are text, so
        /// they are not summed or checked against each other here.
        /// </summary>
        public decimal DueAdded { get; set; }
        public string Balance { get; set; }
        public string Brief { get; set; }
        public string VoucherNo { get; set; }
        public string RelatedUnit { get; set; }
        public string Remark { get; set; }

        /// <summary>
        /// 摘要
        /// </summary>
        public string Desc { get; set; }
    }
}
