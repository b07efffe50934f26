/*
 * Holds one sales-order line offered for purchasing, for display in a bound list. Only
 * UnpurchasedQty, ThisTimePurchaseQTY, VisibleOfBtnUseInventory, UseInventoryQTY and IsChecked
 * raise PropertyChanged; the other properties are plain, so a later change to them does not
 * refresh the view. The static UpdatePurchaedQtyForSO works on GoodsChoseClass rows instead. For
 * each row linked to a so_detail line it recomputes purchased_qty from po_detail, then writes all
 * the updates in one batch inside the caller's transaction.
 */
using MySqlConnector;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace seltalor.Util
{
    public class PurchaseToSOClass: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public string RowIDOfSODetail { get; set; }
        public string SN { get; set; }
        public string GoodsID { get; set; }
        public string GoodsCode { get; set; }
        public string Barcode { get; set; }
        public string BrandName { get; set; }
        public string Category { get; set; }
        public string GoodsName { get; set; }
        public string Model { get; set; }
        public string Spec { get; set; }
        public string Remark { get; set; }
        public string UDF1 { get; set; }
        public string UDF2 { get; set; }
        public string UDF3 { get; set; }
        public string UDF4 { get; set; }
        public string UDF5 { get; set; }

        public string UnitID { get; set; }
        public string UnitName { get; set; }

        public bool IsSmallUnit { get; set; }
        public string SmallUnitID { get; set; }
        public string SmallUnitName { get; set; }
        public int EnabledDoubleUnits { get; set; }

        public string BigUnitID { get; set; }
        public string BigUnitName { get; set; }

        public decimal ConversionRate { get; set; }

        public string GoodsRemark { get; set; }
        public int PurchaseStatusID { get; set; }
        public string PurchaseStatusNote { get; set; }
        public string StatusColor { get; set; }
        public decimal OrderQty { get; set; }
        public string Inventory { get; set; }
        public decimal PurchasedQty { get; set; }
        public decimal PurchasePrice { get; set; }
        public decimal PurchasePriceBigUnit { get; set; }

        public string SONo { get; set; }
        public DateTime ShipDate { get; set; }
        public string CustomerName { get; set; }
        
        /// <summary>
        /// Each backing field below pairs with a property whose setter raises PropertyChanged on
        /// every assignment, even when the value is the same. The string passed must match the
        /// property name exactly, or bindings will not refresh.
        /// </summary>
        private decimal mdecUnpurchasedQty;
        public Decimal UnpurchasedQty { get {return mdecUnpurchasedQty; }
            set { 
                mdecUnpurchasedQty=value;
                // Raise the PropertyChanged event, passing the name of the property whose value has changed.
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("UnpurchasedQty"));
            } }

        private string mstrThisTimePurchaseQTY;
        public string ThisTimePurchaseQTY { get { return mstrThisTimePurchaseQTY; }
            set { 
                mstrThisTimePurchaseQTY=value;
                // Raise the PropertyChanged event, passing the name of the property whose value has changed.
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ThisTimePurchaseQTY"));
            } }

        private int mintVisibleOfBtnUseInventory;
        public int VisibleOfBtnUseInventory { get { return mintVisibleOfBtnUseInventory; }
            set { 
                mintVisibleOfBtnUseInventory=value;
                // Raise the PropertyChanged event, passing the name of the property whose value has changed.
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("VisibleOfBtnUseInventory"));
            } }

        private decimal mdecUseInventoryQTY;
        public decimal UseInventoryQTY
        {
            get { return mdecUseInventoryQTY; }
            set
            {
                mdecUseInventoryQTY = value;
                // Raise the PropertyChanged event, passing the name of the property whose value has changed.
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("UseInventoryQTY"));
            }
        }

        private bool mblnIsChecked;
        public bool IsChecked
        {
            get { return mblnIsChecked; }
            set
            {
                mblnIsChecked = value;
                // Raise the PropertyChanged event, passing the name of the property whose value has changed.
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }

        /// <summary>
        /// The caller owns tran and must commit or roll it back; this method does neither. Because
        /// the reads run in that transaction, po_detail rows written earlier in it are counted. The
        /// method returns 1 when no row qualifies, the batch result otherwise, and -1 after an
        /// exception.
        /// </summary>
        public static async Task<int> UpdatePurchaedQtyForSO(MySqlTransaction tran,System.Collections.ObjectModel.ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            int intResult = 1;
            string strSqlBatch = "";
            string strTotalPurchasedSmallUnit;
            string strTotalPurchasedBigUnit;
            try
            {
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    // Only rows with a goods id and a so_detail row id other than -1 are updated.
                    // A non-numeric row id makes int.Parse throw, which aborts the whole batch.
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].RowIDOfSODetail != null && int.Parse(mcolGoodsChose[intI].RowIDOfSODetail) != -1)
                    {
                        string strValue;
                        // With double units, purchases are summed separately per unit. An empty
                        // result means no po_detail rows, which counts as 0. The totals are then
                        // expressed in whichever unit the sales-order line itself uses.
                        if (mcolGoodsChose[intI].EnabledDoubleUnits)
                        {
                            strTotalPurchasedSmallUnit = await MySqlUtil.GetSingleValueAsync("select sum(qty) as total from po_detail  where row_id_of_so_detail=" + mcolGoodsChose[intI].RowIDOfSODetail +" and unit_id=@unit_id",  tran, null, new MySqlParameter("@unit_id", mcolGoodsChose[intI].SmallUnitID));
                            if (strTotalPurchasedSmallUnit == null || strTotalPurchasedSmallUnit.Length<=0)
                            {
                                strTotalPurchasedSmallUnit = "0";
                            }
                            strTotalPurchasedBigUnit = await MySqlUtil.GetSingleValueAsync("select sum(qty) as total from po_detail  where row_id_of_so_detail=" + mcolGoodsChose[intI].RowIDOfSODetail + " and unit_id=@unit_id", tran, null, new MySqlParameter("@unit_id", mcolGoodsChose[intI].BigUnitID));
                            if (strTotalPurchasedBigUnit == null || strTotalPurchasedBigUnit.Length <= 0)
                            {
                                strTotalPurchasedBigUnit = "0";
                            }
                            string strRecordBigFlag = await MySqlUtil.GetSingleValueAsync("select unit_id from so_detail where row_id=" + mcolGoodsChose[intI].RowIDOfSODetail, tran);
                            if (strRecordBigFlag.Equals(mcolGoodsChose[intI].SmallUnitID))
                            {
                                // The order line is in the small unit, so big-unit purchases are
                                // converted into it: with rate 12, 2 big plus 5 small gives 2×12+5
                                // = 29, rounded to QtyDP places.
                                strValue = gFun.MyRound((decimal.Parse(strTotalPurchasedBigUnit) * mcolGoodsChose[intI].UnitConversionRate) + decimal.Parse(strTotalPurchasedSmallUnit), gVar.SysPara.QtyDP).ToString();
                            }else
                            {
                                // The order line is in the big unit, so small-unit purchases are
                                // divided down: with rate 12, 2 big plus 6 small gives 2 + 6/12 =
                                // 2.5, rounded to QtyDP places.
                                decimal decTmp;
                                if (mcolGoodsChose[intI].UnitConversionRate!= Decimal.Zero)
                                {
                                    decTmp = gFun.MyRound((decimal.Parse(strTotalPurchasedBigUnit) + decimal.Parse(strTotalPurchasedSmallUnit) / mcolGoodsChose[intI].UnitConversionRate), gVar.SysPara.QtyDP);
                                }
                                else
                                {
                                    decTmp = gFun.MyRound((decimal.Parse(strTotalPurchasedBigUnit) + decimal.Parse(strTotalPurchasedSmallUnit) / mcolGoodsChose[intI].UnitConversionRate), gVar.SysPara.QtyDP);

                                }
                                strValue = decTmp.ToString();
                            }
                        }
                        else
                        {
                            // Single-unit goods simply sum every po_detail qty for the line, and 0
                            // is used when there are none.
                            strValue = await MySqlUtil.GetSingleValueAsync("select sum(qty) as total from po_detail  where row_id_of_so_detail=" + mcolGoodsChose[intI].RowIDOfSODetail, tran);
                            if (strValue == null || strValue.Length<=0)
                            {
                                strValue = "0";
                            }
                        }

                        // The updates are joined with ";" into one command, so the database is
                        // written once, after all reads, at the end of the loop.
                        if (strSqlBatch.Length > 0)
                        {
                            strSqlBatch = strSqlBatch + ";";
                        }
                        strSqlBatch = strSqlBatch + "update so_detail set purchased_qty=" +
                                     gFun.StandardSQLNumber(strValue) +
                                     " where row_id=" + mcolGoodsChose[intI].RowIDOfSODetail;

                    }

                }
               
                if (strSqlBatch.Length > 0)
                {
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlBatch, tran);
                    if (intResult < 0)
                    {
                        return intResult; 
                    }
                }
                return  intResult;
            }
            catch (System.Exception ex)
            {
                // Any failure, including a parse error, yields -1 and a message box; statements
                // not yet executed are not sent.
                intResult = -1;
                System.Windows.MessageBox.Show(ex.Message);
            }
            return intResult;
        }

    }
}
