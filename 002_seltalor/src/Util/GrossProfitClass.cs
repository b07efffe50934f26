/*
 * Holds one line of a gross profit listing: voucher header fields, goods description, unit data,
 * and price, cost and profit figures. It has no logic, so every value, including GrossProfit and
 * GrossProfitRate, must be filled in by the code that builds the list.
 */
namespace seltalor.Util
{
    class GrossProfitClass
    {
        public string SN { set; get; }
        public string VoucherID { set; get; }
        public string VoucherDate { set; get; }
        public string VoucherDate2 { set; get; }
        public string VoucherTypeID { set; get; }
        public string VoucherTypeName { set; get; }
        public string VoucherNo { set; get; }
        public string Sales { set; get; }
        public string Customer { set; get; }
        public string CustomerCode { set; get; }
        public string CreatedBy { set; get; }
    
        /// <summary>
        /// Plain flag set by the caller; nothing in this class reads it or chooses which other
        /// fields are filled from it.
        /// </summary>
        public bool IsVoucherInfo { set; get; }
        public string GoodsID { set; get; }

        public string GoodsCode { set; get; }
        public string Barcode { set; get; }
        public string BrandName { set; get; }
        public string GoodsName { set; get; }
        public string Model { set; get; }
        public string Spec { set; get; }  //规格
        public string UDF1 { set; get; }
        public string UDF2 { set; get; }
        public string UDF3 { set; get; }
        public string UDF4 { set; get; }
        public string UDF5 { set; get; }
        public string Category { set; get; }


        public string UnitID { set; get; }
        public bool IsSmallUnit { set; get; }
        public string UnitName { set; get; }
        /// <summary>
        /// UnitConversionRate is the only numeric property; quantities, prices and amounts below
        /// are kept as text, so whatever format the caller writes is what a bound view shows.
        /// </summary>
        public decimal UnitConversionRate { set; get; }

        /// <summary>
        /// Qty is stored without any link to UnitConversionRate or IsSmallUnit, so the caller must
        /// keep the quantity in the unit named by UnitID and UnitName.
        /// </summary>
        public string Qty { set; get; }
 
        public string UnitPrice { set; get; }
     
        public string UnitCost { set; get; }


        public string Amount { set; get; }
        public string CostAmount { set; get; }

        /// <summary>
        /// GrossProfit and GrossProfitRate are not derived from Amount and CostAmount here; the
        /// filler must keep them consistent.
        /// </summary>
        public string GrossProfit { set; get; }
        public string GrossProfitRate { set; get; }

        public string Tax { set; get; }
        public string Shipping { set; get; }
        public string OtherFees { set; get; }
        public string TotalAmount { set; get; }
        public string TotalDiscAmount { set; get; }

    }
}
