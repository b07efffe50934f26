/*
 * Holds one alert row that ties a goods ID to a warehouse, with a unit name and a minimum
 * quantity, in a form that a bound view can watch and that can be copied. Only IsVisible, UnitName
 * and MinQty raise PropertyChanged when set. The other properties are plain auto-properties, so
 * changing them does not notify listeners. Clone builds a new instance member by member and writes
 * the backing fields directly.
 */
using System;

namespace seltalor.Util
{
    [Serializable()]
    public class InventoryAlertClass : System.ComponentModel.INotifyPropertyChanged, System.ICloneable
    {
        public int SN { get; set; }
        public int RowID { get; set; }
        public string WarehouseID { get; set; }
        public string WarehouseName { get; set; }
        public string GoodsID { get; set; }
        public bool IsVisibleRemoveBtn { get; set; }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Backing field for IsVisible. Clone copies it without going through the setter.
        /// </summary>
        private bool mblnIsVisible;
        public bool IsVisible
        {
            get { return mblnIsVisible; }
            set
            {
                mblnIsVisible = value;
                // The event is raised only when a handler is subscribed. The name passed must
                // match the property name exactly, or bound views will not refresh.
                if(PropertyChanged!=null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsVisible"));
                }
            }
        }

        private string mstrUnitName;
        public string UnitName {
            get
            {
                return mstrUnitName;
            }
            set
            {
                mstrUnitName = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("UnitName"));
                }
            }
        }
        /// <summary>
        /// MinQty is stored as text. Whatever is assigned is kept without parsing or range checks.
        /// </summary>
        private string mstrMinQty;
        public string MinQty
        {
            get
            {
                return mstrMinQty;
            }
            set
            {
                mstrMinQty = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("MinQty"));
                }
            }
        }

        /// <summary>
        /// Returns a member-wise copy. The new object starts with no PropertyChanged subscribers,
        /// so listeners on the original do not follow the copy.
        /// </summary>
        public object Clone()
        {
            InventoryAlertClass copy = new InventoryAlertClass();
            copy.SN = this.SN;
            copy.RowID = this.RowID;
            copy.WarehouseID = this.WarehouseID;
            copy.WarehouseName = this.WarehouseName;
            copy.GoodsID = this.GoodsID;
            copy.IsVisibleRemoveBtn = this.IsVisibleRemoveBtn;
            copy.mblnIsVisible = this.mblnIsVisible;
            copy.mstrUnitName = this.mstrUnitName;
            copy.mstrMinQty = this.mstrMinQty;
            return copy;
        }
    }
}
