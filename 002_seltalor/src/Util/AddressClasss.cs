namespace seltalor.Util
{
    /// <summary>
    /// One row of the address or contact grid of the customer / supplier setup windows.
    /// IsDefault is cleared in place on the other rows, so it raises PropertyChanged.
    /// </summary>
    public class AddressClasss : System.ComponentModel.INotifyPropertyChanged
    {
        private bool mblnIsDefault;

        public int SN { get; set; }
        public int AddrID { get; set; }
        public string Address { get; set; }
        public string RouteID { get; set; }
        public string Contact { get; set; }
        public string Mobile { get; set; }
        public string Tel { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Remark { get; set; }
        public bool IsNewAdded { get; set; }
        public bool IsVisibleDeleteBtn { get; set; }

        public bool IsDefault
        {
            get { return mblnIsDefault; }
            set
            {
                mblnIsDefault = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsDefault"));
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
