/*
 * Bindable, cloneable row holding one entry's warehouse, goods, batch, expiration date, unit,
 * quantity, unit cost and amount. Setters of the properties backed by fields raise PropertyChanged
 * with the property's name so bound views refresh. The plain auto-properties raise nothing. Clone
 * gives a detached copy that can be edited without firing the original's handlers.
 */
using System;
using System.ComponentModel;

namespace seltalor.Util
{
    [Serializable()]
    public class InitialClass : INotifyPropertyChanged, ICloneable
    {
        #region properties
        /// <summary>
        /// SN and RowID are auto-properties, so changing them does not notify bound views.
        /// </summary>
        public int SN { get; set; }
        public int RowID { get; set; }
        private int mintRowNo;
        public int RowNo//property to show stock#
        {
            get { return mintRowNo; }
            set
            {
                mintRowNo = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("RowNo"));
                }
            }
        }
        /// <summary>
        /// These auto-properties, through PrimaryCurrencySymbol, also raise no change notification,
        /// so a bound view only sees new values when it reads them again.
        /// </summary>
        public string WarehouseID { get; set; }
        public string WarehouseName { get; set; }
        public string GoodsID { get; set; }
        public bool IsVisibleRemoveBtn { get; set; }
        public string PrimaryCurrencyCode { get; set; }
        public string PrimaryCurrencySymbol { get; set; }
        private int mintNumberForShowing;
        public int NumberForShowing
        {
            get { return mintNumberForShowing; }
            set
            {
                mintNumberForShowing = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("NumberForShowing"));
                }
            }
        }
        private bool mblnIsVisible;
        public bool IsVisible
        {
            get { return mblnIsVisible; }
            set
            {
                mblnIsVisible = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsVisible"));
                }
            }
        }
        private string mstrBatchNo;//only for import
        public string BatchNo
        {
            get { return mstrBatchNo; }
            set
            {
                mstrBatchNo = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("BatchNo"));
                }
            }
        }
        private DateTime mdateExpirationDate;//for query use,otherwise will query error in database
        /// <summary>
        /// ExpirationDate and DisplayedExpirationDate are set independently; neither setter updates
        /// the other.
        /// </summary>
        public DateTime ExpirationDate
        {
            get { return mdateExpirationDate; }
            set
            {
                mdateExpirationDate = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ExpirationDate"));
                }
            }
        }
        private string mstrDisplayedExpirationDate;//for show,otherwise will show 12:00 AM
        public string DisplayedExpirationDate
        {
            get { return mstrDisplayedExpirationDate; }
            set
            {
                mstrDisplayedExpirationDate = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("DisplayedExpirationDate"));
                }
            }
        }
        private string mstrUnitName;
        public string UnitName
        {
            get { return mstrUnitName; }
            set
            {
                mstrUnitName = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("UnitName"));
                }
            }
        }
        private string mstrInitialQty;
        /// <summary>
        /// Quantity, cost and amount are kept as strings and never parsed here. Amount is not
        /// computed from InitialQty and UnitCost by this class.
        /// </summary>
        public string InitialQty
        {
            get { return mstrInitialQty; }
            set
            {
                mstrInitialQty = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("InitialQty"));
                }
            }
        }
        private string mstrUnitCost;
        public string UnitCost
        {
            get { return mstrUnitCost; }
            set
            {
                mstrUnitCost = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("UnitCost"));
                }
            }
        }
        private string mstrAmount;
        public string Amount
        {
            get { return mstrAmount; }
            set
            {
                mstrAmount = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Amount"));
                }
            }
        }
        #endregion

        /// <summary>
        /// Raised only by the setters of the field-backed properties. It is null while nothing
        /// subscribes, hence the null checks before each raise.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public object Clone()
        {
            // MemberwiseClone copies every field, including the event's delegate list.
            InitialClass copy = (InitialClass)this.MemberwiseClone();
            // Clearing the event keeps handlers subscribed to the original from firing when the
            // copy changes.
            copy.PropertyChanged = null;
            return copy;
        }
    }
}
