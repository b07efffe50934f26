/*
 * Holds one statement row for display, every amount and goods value as ready-made text. Plain
 * properties are filled once before the row is shown. Only the four IsVisibleCurrencyFor* values
 * go through private fields so that a bound view redraws when they change afterwards.
 */
using System.ComponentModel;

namespace seltalor.Util
{
    /// <summary>
    /// One line of a customer or supplier statement: a voucher (GoodsCode null) or, when goods
    /// details are shown, one goods line of it. Amounts are held as formatted text. The
    /// IsVisibleCurrencyFor* flags (1 shows the currency symbol) are set after the lines are
    /// shown, so they raise PropertyChanged.
    /// </summary>
    public class StatementItemClass : INotifyPropertyChanged
    {
        /// <summary>
        /// Plain auto-properties raise no change notice, so a change made after binding does not
        /// show until the list is rebound.
        /// </summary>
        public string SN { get; set; }
        public string VoucherDate { get; set; }
        public string VoucherNo { get; set; }
        public string VoucherTypeID { get; set; }
        public string VoucherTypeName { get; set; }
        public string Desc { get; set; }
        public string CustomerPONO { get; set; }

        /// <summary>
        /// Debit, Credit and Balance arrive already formatted and are shown as they are. They must
        /// be parsed back before any sum is made from them.
        /// </summary>
        public string Debit { get; set; }
        public string Credit { get; set; }
        public string Balance { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }
        public string CurrencyCodeAndSymbol { get; set; }

        /// <summary>
        /// Every goods property from here to UDF5 is filled only for goods lines. On a voucher line
        /// they stay null.
        /// </summary>
        public string GoodsCode { get; set; }
        public string Barcode { get; set; }
        public string BrandName { get; set; }
        public string GoodsName { get; set; }
        public string Model { get; set; }
        public string Spec { get; set; }
        public string Category { get; set; }
        public string UnitName { get; set; }
        public string Qty { get; set; }
        public string UnitPrice { get; set; }
        public string DiplayedPrice { get; set; }
        public string AfterTaxPrice { get; set; }
        public string Amount { get; set; }
        public string DiplayedAmount { get; set; }
        public string AfterTaxAmount { get; set; }
        public string TaxRate { get; set; }
        public string Tax { get; set; }
        public string Remark { get; set; }
        public string UDF1 { get; set; }
        public string UDF2 { get; set; }
        public string UDF3 { get; set; }
        public string UDF4 { get; set; }
        public string UDF5 { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// One backing int per currency flag. Each starts at 0 until a setter runs.
        /// </summary>
        private int mintIsVisibleCurrencyForDebit, mintIsVisibleCurrencyForCredit, mintIsVisibleCurrencyForBalance, mintIsVisibleCurrencyForPrice;

        public int IsVisibleCurrencyForDebit
        {
            get { return mintIsVisibleCurrencyForDebit; }
            // The event fires on every set, even when the value is unchanged. The name string must
            // match the property name exactly, or bindings will not refresh.
            set { mintIsVisibleCurrencyForDebit = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleCurrencyForDebit")); }
        }

        public int IsVisibleCurrencyForCredit
        {
            get { return mintIsVisibleCurrencyForCredit; }
            set { mintIsVisibleCurrencyForCredit = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleCurrencyForCredit")); }
        }

        public int IsVisibleCurrencyForBalance
        {
            get { return mintIsVisibleCurrencyForBalance; }
            set { mintIsVisibleCurrencyForBalance = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleCurrencyForBalance")); }
        }

        public int IsVisibleCurrencyForPrice
        {
            get { return mintIsVisibleCurrencyForPrice; }
            set { mintIsVisibleCurrencyForPrice = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleCurrencyForPrice")); }
        }
    }
}
