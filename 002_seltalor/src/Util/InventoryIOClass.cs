/*
 * Holds one inventory movement line for a listing, with no logic. Quantities, balances and unit
 * costs are kept as text in both a small-unit set and a big-unit set, and nothing here derives one
 * set from the other.
 */
namespace seltalor.Util
{
    class InventoryIOClass
    {
        public string SN { set; get; }
        public string VoucherID { set; get; }
        public string VoucherDate { set; get; }
        public string VoucherTypeID { set; get; }
        public string VoucherTypeName { set; get; }
        public string VoucherNo  { set; get; }
        public string CustomerOrSupplier { set; get; }
        public string WarehouseID { set; get; }
        public string WarehouseName { set; get; }
        public string BatchNo { set; get; }
        public string ExpirationDate { set; get; }

        /// <summary>
        /// Small-unit fields: quantities in, out, added and balance, plus unit costs for stock in,
        /// stock out and balance.
        /// </summary>
        public string SmallUnitID { set; get; }
        public string SmallUnitName { set; get; }
        public string InQtySmallUnit { set; get; }
        public string OutQtySmallUnit { set; get; }
        public string AddedQtySmallUnit { set; get; }
        public string BalanceSmallUnit { set; get; }
        public string UnitCostStockInSU { set; get; }
        public string UnitCostStockOutSU { set; get; }
        public string UnitCostBalanceSU { set; get; }
        public string UnitCostStockInLU { set; get; }
        public string UnitCostStockOutLU { set; get; }
        public string UnitCostBalanceLU { set; get; }

        /// <summary>
        /// Plain flag set by the caller; no code in this class reads it or clears the big-unit
        /// fields when it is false.
        /// </summary>
        public bool EnabledDoubleUnits { set; get; }

        public string BigUnitID { set; get; }
        public string BigUnitName { set; get; }
        /// <summary>
        /// The only numeric property; it is stored but not applied, so the caller must keep the
        /// big-unit quantities consistent with the small-unit ones.
        /// </summary>
        public decimal ConversionRate { set; get; }
        public string InQtyBigUnit { set; get; }
        public string OutQtyBigUnit { set; get; }
        public string AddedQtyBigUnit { set; get; }     
        public string BalanceBigUnit{  set; get; }
    }
}
