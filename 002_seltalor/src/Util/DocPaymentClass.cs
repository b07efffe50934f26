/*
 * Holds one document row of a receipt or payment voucher, with amounts and dates kept as
 * display-ready strings. Only SN, Payment and CurrencySymbol raise PropertyChanged, so a bound
 * view refreshes when those change. The other properties change without notice and must be set
 * before the row is shown.
 */
using System.ComponentModel;

namespace seltalor.Util
{
    /// <summary>
    /// One document row (sales bill or receive items) on a receipt or payment voucher.
    /// </summary>
    public class DocPaymentClass : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the three properties that raise PropertyChanged.
        /// </summary>
        private int mintSN;
        private string mstrPayment;
        private string mstrCurrencySymbol;

        public int SN
        {
            get { return mintSN; }
            set
            {
                mintSN = value;
                // The null check skips raising the event when nothing has subscribed, which would
                // otherwise throw NullReferenceException.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SN"));
                }
            }
        }

        public string Date { get; set; }
        public string DocNo { get; set; }
        public string SBID { get; set; }
        public string PIID { get; set; }
        /// <summary>
        /// IsReturn is an int flag, not a bool.
        /// </summary>
        public int IsReturn { get; set; }
        public string RowIDOfVSDoc { get; set; }
        /// <summary>
        /// Amounts are strings, so any arithmetic on them first needs a parse.
        /// </summary>
        public string Amount { get; set; }
        public string AmountReceived { get; set; }
        public string Paid { get; set; }
        public string BalanceDue { get; set; }

        public string Payment
        {
            get { return mstrPayment; }
            set
            {
                mstrPayment = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Payment"));
                }
            }
        }

        public string CurrencySymbol
        {
            get { return mstrCurrencySymbol; }
            set
            {
                mstrCurrencySymbol = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrencySymbol"));
                }
            }
        }

        public bool IsEnabled { get; set; }
        public bool IsNewAdded { get; set; }
        public bool IsVisibleRemoveBtn { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
