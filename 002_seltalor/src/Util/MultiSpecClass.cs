/*
 * Holds one row of goods data per spec combination in a WPF-bindable, serializable class, and
 * builds three lists of distinct specs for the application's shared resources. SpecSourceClass
 * stores prices, codes, unit and currency labels, pictures and user-defined fields, mostly as
 * text. Most of its setters raise PropertyChanged so that bound views refresh. MultiSpecClass is a
 * SpecID/SpecValue pair. Its static load methods take a collection of SpecSourceClass rows and
 * refill the collections kept in Application.Current.Resources under fixed keys, adding one entry
 * per distinct spec ID of slot 1, 2 or 3. Each resource entry must already exist with the
 * collection type its loader casts to.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;


namespace seltalor.Util
{
    /// <summary>
    /// One row carries up to three spec slots plus the goods data for that combination. The class
    /// is serializable, but the backing field of its PropertyChanged event is excluded, so handlers
    /// attached by bindings are not carried into a serialized copy.
    /// </summary>
    [Serializable]
    public class SpecSourceClass : INotifyPropertyChanged
    {
        /// <summary>
        /// SN, Index, the dual-unit flag and the picture flag start at 0, and mintCanEdit defaults
        /// to 0 as well. The class only stores these values; callers assign them.
        /// </summary>
        private int mintSN = 0;
        private int mintIndex = 0;
        private int mintCanEdit;
        private int mintEnabledDualUnits = 0;
        /// <summary>
        /// Every price is held as text rather than as a number, so any parsing or formatting
        /// happens wherever the value is set or read. Each price has a matching LU-suffixed field,
        /// and setting one of the pair does not change the other.
        /// </summary>
        private string mstrPurchasePrice;
        private string mstrPurchasePriceInPrimaryCurrency;
        private string mstrRetailPrice;
        private string mstrWholeSalePrice;
        private string mstrCustomPrice1;
        private string mstrCustomPrice2;
        private string mstrCustomPrice3;
        private string mstrCustomPrice4;
        private string mstrCustomPrice5;
        private string mstrPurchasePriceLU;
        private string mstrPurchasePriceLUInPrimaryCurrency;
        private string mstrRetailPriceLU;
        private string mstrWholeSalePriceLU;
        private string mstrCustomPrice1LU;
        private string mstrCustomPrice2LU;
        private string mstrCustomPrice3LU;
        private string mstrCustomPrice4LU;
        private string mstrCustomPrice5LU;
        private string mstrLimitPrice;
        private string mstrLimitPriceLU;
        private string mstrGoodsCode;
        private string mstrBarcode;
        private string mstrGoodsID;
        private string mstrRemark;
        private string mstrMinStock;
        private string mstrUdf1;
        private string mstrUdf2;
        private string mstrUdf3;
        private string mstrUdf4;
        private string mstrUdf5;
        private string mstrInitialTotalQty;
        private string mstrAvgUnitCost;
        private string mstrGoodsAllLocation;

        /// <summary>
        /// Currency labels shown next to prices. The primary-currency group and the
        /// purchase-currency group are set independently.
        /// </summary>
        private string mstrPrimaryCurrencySymbol;
        private string mstrPrimaryCurrencyCode;
        private string mstrPrimaryCurrencyCodeAndSymbol;
        private string mstrCurrencySymbolPurchase;
        private string mstrCurrencyCodePurchase;
        private string mstrCurrencyCodeAndSymbolPurchase;
        private string mstrSmallUnitName;
        private string mstrLargeUnitName;

        /// <summary>
        /// Picture data is kept as raw byte arrays. ExistedPic is a separate int that the class
        /// never derives from these arrays.
        /// </summary>
        private byte[] mbytesPicSmall;
        private byte[] mbytesPicBig;
        private int mintExistedPic = 0;
        /// <summary>
        /// These four flags are plain auto-properties that raise no PropertyChanged, so a later
        /// change is not pushed to anything bound to them.
        /// </summary>
        public bool NeedToSavePic { get; set; }
        public bool CanViewCost { get; set; }
        public bool IsEnabledLimitPrice { get; set; }
        public bool IsEnabledSalesPrices { get; set; }

        private int mintVisiblePurchasePriceInPrimaryCurrency = 0;

        /// <summary>
        /// Every notifying setter follows this pattern: store the value, then raise PropertyChanged
        /// with the literal property name. The event fires even when the new value equals the old
        /// one. The string must match the property name exactly, or bindings will not refresh, so
        /// renaming a property means updating the literal too.
        /// </summary>
        public string SmallUnitName
        {
            get
            {
                return this.mstrSmallUnitName;
            }
            set
            {
                this.mstrSmallUnitName = value;
                // Raising the event only when a handler is attached is required, because invoking
                // a null delegate throws NullReferenceException.
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SmallUnitName"));
            }
        }
        public string LargeUnitName
        {
            get
            {
                return this.mstrLargeUnitName;
            }
            set
            {
                this.mstrLargeUnitName = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("LargeUnitName"));
            }
        }
        public string PrimaryCurrencySymbol
        {
            get
            {
                return this.mstrPrimaryCurrencySymbol;
            }
            set
            {
                this.mstrPrimaryCurrencySymbol = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PrimaryCurrencySymbol"));
            }
        }
        public string CurrencySymbolPurchase
        {
            get
            {
                return this.mstrCurrencySymbolPurchase;
            }
            set
            {
                this.mstrCurrencySymbolPurchase = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CurrencySymbolPurchase"));
            }
        }
        public string PrimaryCurrencyCode
        {
            get
            {
                return this.mstrPrimaryCurrencyCode;
            }
            set
            {
                this.mstrPrimaryCurrencyCode = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PrimaryCurrencyCode"));
            }
        }
        public string CurrencyCodePurchase
        {
            get
            {
                return this.mstrCurrencyCodePurchase;
            }
            set
            {
                this.mstrCurrencyCodePurchase = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrencyCodePurchase"));
            }
        }
        public string PrimaryCurrencyCodeAndSymbol
        {
            get
            {
                return this.mstrPrimaryCurrencyCodeAndSymbol;
            }
            set
            {
                this.mstrPrimaryCurrencyCodeAndSymbol = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PrimaryCurrencyCodeAndSymbol"));
            }
        }
        public string CurrencyCodeAndSymbolPurchase
        {
            get
            {
                return this.mstrCurrencyCodeAndSymbolPurchase;
            }
            set
            {
                this.mstrCurrencyCodeAndSymbolPurchase = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrencyCodeAndSymbolPurchase"));
            }
        }

        /// <summary>
        /// The backing field is initialised to an empty collection, so a new instance never returns
        /// null here unless null is assigned. Replacing the collection raises colInitial, while
        /// adding to or removing from the existing collection is reported by the collection's own
        /// CollectionChanged.
        /// </summary>
        public ObservableCollection<InitialClass> colInitial
        {
            get
            {
                return this.mcolInitial;
            }
            set
            {
                this.mcolInitial = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("colInitial"));
            }
        }
        /// <summary>
        /// This is an int, not a bool, and is stored exactly as given. Assigning the picture arrays
        /// does not update it.
        /// </summary>
        public int ExistedPic
        {
            get
            {
                return this.mintExistedPic;
            }
            set
            {
                this.mintExistedPic = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ExistedPic"));
            }
        }
        /// <summary>
        /// This int is stored and announced like the other flags, with no link to the purchase
        /// price fields.
        /// </summary>
        public int VisiblePurchasePriceInPrimaryCurrency
        {
            get
            {
                return this.mintVisiblePurchasePriceInPrimaryCurrency;
            }
            set
            {
                this.mintVisiblePurchasePriceInPrimaryCurrency = value;
                if(this.PropertyChanged!=null)
                    PropertyChanged(this,new PropertyChangedEventArgs("VisiblePurchasePriceInPrimaryCurrency"));
            }
        }
        public int EnabledDualUnits
        {
            get
            {
                return this.mintEnabledDualUnits;
            }
            set
            {
                this.mintEnabledDualUnits = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("EnabledDualUnits"));
            }
        }
        public int CanEdit
        {
            get
            {
                return this.mintCanEdit;
            }
            set
            {
                this.mintCanEdit = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CanEdit"));
            }
        }
        /// <summary>
        /// The quantity and cost are text and are never computed from colInitial here. Callers must
        /// keep them consistent.
        /// </summary>
        public string InitialTotalQty
        {
            get
            {
                return this.mstrInitialTotalQty;
            }
            set
            {
                this.mstrInitialTotalQty = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("InitialTotalQty"));
            }
        }
        public string AvgUnitCost
        {
            get
            {
                return this.mstrAvgUnitCost;
            }
            set
            {
                this.mstrAvgUnitCost = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("AvgUnitCost"));
            }
        }
        public string GoodsAllLocation
        {
            get
            {
                return this.mstrGoodsAllLocation;
            }
            set
            {
                this.mstrGoodsAllLocation = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("GoodsAllLocation"));
            }
        }

        /// <summary>
        /// The setter stores the array reference it receives. Writing into that array later raises
        /// no notification; only assigning a new array does.
        /// </summary>
        public byte[] bytesPicSmall
        {
            get
            {
                return this.mbytesPicSmall;
            }
            set
            {
                this.mbytesPicSmall = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("bytesPicSmall"));
            }
        }
        public byte[] bytesPicBig 
        {
            get
            {
                return this.mbytesPicBig;
            }
            set
            {
                this.mbytesPicBig = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("bytesPicBig"));
            }
        }
        /// <summary>
        /// Index and SN are both plain ints with notification, and nothing in this class keeps them
        /// unique or in sequence.
        /// </summary>
        public int Index 
        {
            get
            {
                return this.mintIndex;
            }
            set
            {
                this.mintIndex = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Index"));
            }
        }
        public int SN
        {
            get
            {
                return this.mintSN;
            }
            set
            {
                this.mintSN = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SN"));
            }
        }
        /// <summary>
        /// Three spec slots, each with a type ID, type name, spec ID and value. These are
        /// auto-properties without notification. The LoadSpec methods read SpecIDn and SpecValuen
        /// of one slot and skip rows whose SpecIDn is null.
        /// </summary>
        public string SpecTypeID1 { get; set; }
        public string SpecTypeName1 { get; set; }
        public string SpecID1 { get; set; }
        public string SpecValue1 { get; set; }
        public string SpecTypeID2 { get; set; }
        public string SpecTypeName2 { get; set; }
        public string SpecID2 { get; set; }
        public string SpecValue2 { get; set; }
        public string SpecTypeID3 { get; set; }
        public string SpecTypeName3 { get; set; }
        public string SpecID3 { get; set; }
        public string SpecValue3 { get; set; }

        /// <summary>
        /// The identifying values GoodsID, Barcode and GoodsCode are free text. The class never
        /// checks them for format or uniqueness.
        /// </summary>
        public string GoodsID { 
            get {
                return this.mstrGoodsID;
            } 
            set {
                this.mstrGoodsID = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("GoodsID"));
            } 
        }
        public string Barcode { 
            get {
                return this.mstrBarcode;
            }
            set {
                this.mstrBarcode = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Barcode"));
            }
        }
        public string GoodsCode { 
            get {
                return this.mstrGoodsCode;
            }
            set {
                this.mstrGoodsCode = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("GoodsCode"));
            }
        }
        /// <summary>
        /// PurchasePrice and PurchasePriceInPrimaryCurrency are separate fields. Setting one never
        /// converts or updates the other, so callers must set both.
        /// </summary>
        public string PurchasePrice { 
            get {
                return this.mstrPurchasePrice;
            }
            set {
                this.mstrPurchasePrice = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PurchasePrice"));
            }
        }
        public string PurchasePriceInPrimaryCurrency
        {
            get
            {
                return this.mstrPurchasePriceInPrimaryCurrency;
            }
            set
            {
                this.mstrPurchasePriceInPrimaryCurrency = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PurchasePriceInPrimaryCurrency"));
            }
        }

        /// <summary>
        /// The limit price pair follows the same pattern as the other prices. IsEnabledLimitPrice
        /// is stored separately and does not gate these setters.
        /// </summary>
        public string LimitPrice
        {
            get
            {
                return this.mstrLimitPrice;
            }
            set
            {
                this.mstrLimitPrice = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("LimitPrice"));
            }
        }
        public string LimitPriceLU
        {
            get
            {
                return this.mstrLimitPriceLU;
            }
            set
            {
                this.mstrLimitPriceLU = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("LimitPriceLU"));
            }
        }

        public string RetailPrice 
        { 
            get
            {
                return this.mstrRetailPrice;
            } 
            set
            {
                this.mstrRetailPrice = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("RetailPrice"));
            }
        }
        /// <summary>
        /// This is the same notify-on-set pattern as above, written on fewer lines.
        /// </summary>
        public string WholeSalePrice { get {return this.mstrWholeSalePrice;} set{

            this.mstrWholeSalePrice = value;
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("WholeSalePrice"));
            } }
        public string CustomPrice1 { get {return this.mstrCustomPrice1;} set 
        {
            this.mstrCustomPrice1 = value;
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("CustomPrice1"));
            
        } }
        public string CustomPrice2 { get {return this.mstrCustomPrice2;} set 
        {
            this.mstrCustomPrice2 = value;
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("CustomPrice2"));
        } }
        public string CustomPrice3 { get {return this.mstrCustomPrice3;} set 
        {
            this.mstrCustomPrice3 = value;
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("CustomPrice3"));
        } }
        public string CustomPrice4 { get {return this.mstrCustomPrice4;} set
        {
            this.mstrCustomPrice4 = value;
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("CustomPrice4"));
        } }
        public string CustomPrice5 { get {return this.mstrCustomPrice5;} set 
        {
            this.mstrCustomPrice5 = value;
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("CustomPrice5"));
        } }

        /// <summary>
        /// This is the LU counterpart of PurchasePriceInPrimaryCurrency, also independent of
        /// PurchasePriceLU.
        /// </summary>
        public string PurchasePriceLUInPrimaryCurrency
        {
            get
            {
                return this.mstrPurchasePriceLUInPrimaryCurrency;
            }
            set
            {
                this.mstrPurchasePriceLUInPrimaryCurrency = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PurchasePriceLUInPrimaryCurrency"));
            }
        }

        public string PurchasePriceLU
        {
            get
            {
                return this.mstrPurchasePriceLU;
            }
            set
            {
                this.mstrPurchasePriceLU = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PurchasePriceLU"));
            }
        }
        public string RetailPriceLU
        {
            get
            {
                return this.mstrRetailPriceLU;
            }
            set
            {
                this.mstrRetailPriceLU = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("RetailPriceLU"));
            }
        }
        public string WholeSalePriceLU
        {
            get
            {
                return this.mstrWholeSalePriceLU;
            }
            set
            {
                this.mstrWholeSalePriceLU = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("WholeSalePriceLU"));
            }
        }
        public string CustomPrice1LU
        {
            get
            {
                return this.mstrCustomPrice1LU;
            }
            set
            {
                this.mstrCustomPrice1LU = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CustomPrice1LU"));
            }
        }
        public string CustomPrice2LU
        {
            get
            {
                return this.mstrCustomPrice2LU;
            }
            set
            {
                this.mstrCustomPrice2LU = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CustomPrice2LU"));
            }
        }
        public string CustomPrice3LU
        {
            get
            {
                return this.mstrCustomPrice3LU;
            }
            set
            {
                this.mstrCustomPrice3LU = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CustomPrice3LU"));
            }
        }
        public string CustomPrice4LU
        {
            get
            {
                return this.mstrCustomPrice4LU;
            }
            set
            {
                this.mstrCustomPrice4LU = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CustomPrice4LU"));
            }
        }
        public string CustomPrice5LU
        {
            get
            {
                return this.mstrCustomPrice5LU;
            }
            set
            {
                this.mstrCustomPrice5LU = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CustomPrice5LU"));
            }
        }
        /// <summary>
        /// MinStock is text like the prices, so a blank or non-numeric value is accepted as given.
        /// </summary>
        public string MinStock
        {
            get
            {
                return mstrMinStock;
            }
            set
            {
                this.mstrMinStock = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("MinStock"));
            }
        }
        public string Remark
        {
            get
            {
                return mstrRemark;
            }
            set
            {
                this.mstrRemark = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Remark"));
            }
        }
        /// <summary>
        /// Five free-text user-defined fields, each notifying under its own name.
        /// </summary>
        public string Udf1
        {
            get
            {
                return this.mstrUdf1;
            }
            set
            {
                this.mstrUdf1 = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Udf1"));
            }
        }
        public string Udf2
        {
            get
            {
                return this.mstrUdf2;
            }
            set
            {
                this.mstrUdf2 = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Udf2"));
            }
        }
        public string Udf3
        {
            get
            {
                return this.mstrUdf3;
            }
            set
            {
                this.mstrUdf3 = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Udf3"));
            }
        }
        public string Udf4
        {
            get
            {
                return this.mstrUdf4;
            }
            set
            {
                this.mstrUdf4 = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Udf4"));
            }
        }
        public string Udf5
        {
            get
            {
                return this.mstrUdf5;
            }
            set
            {
                this.mstrUdf5 = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Udf5"));
            }
        }

        /// <summary>
        /// The field: target puts NonSerialized on the compiler-generated delegate field behind the
        /// event, because the attribute cannot apply to the event itself.
        /// </summary>
        [field: NonSerialized()]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Although declared last, this initializer runs when an instance is constructed, before
        /// any property can be read.
        /// </summary>
        private ObservableCollection<InitialClass> mcolInitial = new ObservableCollection<InitialClass>();
    }
    /// <summary>
    /// This empty subclass gives the slot-1 list a concrete type for the loader's as-cast. A
    /// resource of any other type under that key yields null.
    /// </summary>
    public class MultiSpec1Collection : System.Collections.ObjectModel.ObservableCollection<MultiSpecClass>
    {
        
    }
    /// <summary>
    /// A single spec entry used in the shared lists. Unlike SpecSourceClass, it is not marked
    /// serializable.
    /// </summary>
    public class MultiSpecClass : INotifyPropertyChanged
    {
        private string mstrSpecID;
        private string mstrSpecValue;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string SpecID
        {
            get
            {
                return this.mstrSpecID;
            }
            set
            {
                this.mstrSpecID = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SpecID"));
            }
        }
        public string SpecValue {
            get
            {
                return this.mstrSpecValue;
            }
            set
            {
                this.mstrSpecValue = value;
                if (this.PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SpecValue"));
            }
        }

        /// <summary>
        /// Rebuilds the slot-1 list from the given rows, keeping the first SpecValue1 seen for each
        /// distinct non-null SpecID1. For example, rows with SpecID1 "a", "b", "a", null produce
        /// two entries, "a" with the value from the first row and "b". The third row is skipped as
        /// a duplicate and the fourth because its ID is null.
        /// </summary>
        public static void LoadSpec1ToAppRes(ObservableCollection<SpecSourceClass> lstSpecSource)
        {
            int i, j;
            bool find = false;
            try
            {
                // If the key is missing or holds another type, the as-cast gives null and the
                // Clear call below throws. The catch then shows the message and nothing is loaded.
                MultiSpec1Collection mscTmp = Application.Current.Resources["KeyMultiSpec1Collection"] as MultiSpec1Collection;
                // The list is cleared first so it reflects only the rows passed in. Because the
                // collection is observable, bound controls see the reset and then each addition.
                mscTmp.Clear();
                for (i = 0; i < lstSpecSource.Count; i++)
                {
                    // Only null is skipped; an empty-string ID is still added as its own entry.
                    if (lstSpecSource[i].SpecID1 != null)
                    {
                        find = false;
                        // This is a linear scan over the entries added so far, with no early exit.
                        // Once find is set, it stays true for the rest of the scan.
                        for (j = 0; j < mscTmp.Count; j++)
                        {
                            // String.Equals(string) compares ordinally and is case-sensitive, so
                            // "A" and "a" become two entries. Every stored SpecID is non-null
                            // because the list was cleared and only non-null IDs are added.
                            if (mscTmp[j].SpecID.Equals(lstSpecSource[i].SpecID1))
                                find = true;
                        }
                        // Only the first row with a given ID sets SpecValue, so later rows with
                        // the same ID but a different value are ignored.
                        if (!find)
                        {
                            MultiSpecClass mscItem = new MultiSpecClass();
                            mscItem.SpecID = lstSpecSource[i].SpecID1;
                            mscItem.SpecValue = lstSpecSource[i].SpecValue1;
                            mscTmp.Add(mscItem);
                        }
                    }
                }
                // This writes the same instance back under its key. The instance was already
                // filled in place.
                Application.Current.Resources["KeyMultiSpec1Collection"] = mscTmp;

            }
            catch (Exception ex)
            {
                // Any exception is shown to the user and then swallowed. Entries added before the
                // failure stay in the collection.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Same steps as the slot-1 loader, using SpecID2/SpecValue2 and the resource under
        /// KeyMultiSpec2Collection, cast to MultiSpec2Collection.
        /// </summary>
        public static void LoadSpec2ToAppRes(ObservableCollection<SpecSourceClass> lstSpecSource)
        {
            int i, j;
            bool find = false;
            try
            {
                MultiSpec2Collection mscTmp = Application.Current.Resources["KeyMultiSpec2Collection"] as MultiSpec2Collection;
                mscTmp.Clear();
                for (i = 0; i < lstSpecSource.Count; i++)
                {
                    if (lstSpecSource[i].SpecID2 != null)
                    {
                        find = false;
                        for (j = 0; j < mscTmp.Count; j++)
                        {
                            if (mscTmp[j].SpecID.Equals(lstSpecSource[i].SpecID2))
                                find = true;
                        }
                        if (!find)
                        {
                            MultiSpecClass mscItem = new MultiSpecClass();
                            mscItem.SpecID = lstSpecSource[i].SpecID2;
                            mscItem.SpecValue = lstSpecSource[i].SpecValue2;
                            mscTmp.Add(mscItem);
                        }
                    }
                }
                Application.Current.Resources["KeyMultiSpec2Collection"] = mscTmp;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Same steps as the slot-1 loader, using SpecID3/SpecValue3 and the resource under
        /// KeyMultiSpec3Collection, cast to MultiSpec3Collection.
        /// </summary>
        public static void LoadSpec3ToAppRes(ObservableCollection<SpecSourceClass> lstSpecSource)
        {
            int i, j;
            bool find = false;
            try
            {
                MultiSpec3Collection mscTmp = Application.Current.Resources["KeyMultiSpec3Collection"] as MultiSpec3Collection;
                mscTmp.Clear();
                for (i = 0; i < lstSpecSource.Count; i++)
                {
                    if (lstSpecSource[i].SpecID3 != null)
                    {
                        find = false;
                        for (j = 0; j < mscTmp.Count; j++)
                        {
                            if (mscTmp[j].SpecID.Equals(lstSpecSource[i].SpecID3))
                                find = true;
                        }
                        if (!find)
                        {
                            MultiSpecClass mscItem = new MultiSpecClass();
                            mscItem.SpecID = lstSpecSource[i].SpecID3;
                            mscItem.SpecValue = lstSpecSource[i].SpecValue3;
                            mscTmp.Add(mscItem);
                        }
                    }
                }
                Application.Current.Resources["KeyMultiSpec3Collection"] = mscTmp;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
