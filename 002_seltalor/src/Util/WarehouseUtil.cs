/*
 * Keeps the current owner's warehouse list in two shared tables on gVar and answers warehouse
 * lookups from them, so LoadWarehousesAsync must run before the combo box loaders and lookup
 * methods, which read gVar.dataTableAllWarehouses (all rows) or gVar.dataTableActiveWarehouses
 * (is_valid=1 rows only). LoadWarehousesAsync also refills the WarehouseSource application
 * resource from the active rows and clears gVar.NeedReloadWarehouse. IsUsed queries several
 * document tables directly. GetDefaultWarehouseID picks a warehouse from the entry rows first,
 * then a per-user ini value, then the reserved warehouse. Each method catches its own exceptions,
 * shows the message in a MessageBox and returns its starting value. GoodsChoseClass is a document
 * line model whose properties with backing fields raise PropertyChanged for bound views.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using MySqlConnector;
using System.Threading.Tasks;

namespace seltalor.Util
{
    /// <summary>
    /// Static helpers over the cached warehouse tables. Apart from LoadWarehousesAsync and IsUsed,
    /// no method here touches the database, so results only change after LoadWarehousesAsync runs
    /// again.
    /// </summary>
    public class WarehouseUtil
    {
        /// <summary>
        /// 加载仓库（不含停用）
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> LoadWarehousesAsync()
        {
            // Set to true only after every step succeeds, so a failed query or parse returns false
            // and leaves gVar.NeedReloadWarehouse as it was.
            bool success = false;
            try
            {
                // Loads every warehouse of gVar.gstrOwnerID, inactive ones included, with active
                // rows first and each group sorted by name. For example, active B and C plus
                // inactive A come back as B, C, A. GetFirstWarehouseID and the name/ID lookups
                // depend on this order.
                gVar.dataTableAllWarehouses = await MySqlUtil.GetDataTableAsync("select warehouse_id,warehouse_name,is_reserved,is_valid from warehouse where owner_id=@owner_id order by is_valid desc,warehouse_name ", null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID));

                // The RowFilter keeps only rows with is_valid=1 and ToTable turns them into a
                // separate table in the same order. This active-only table feeds the combo boxes,
                // the WarehouseSource resource and GetReservedWarehouseID.
                gVar.dataTableActiveWarehouses = new DataView(gVar.dataTableAllWarehouses)
                {
                    RowFilter = "is_valid=1"
                }.ToTable();

                // The `as` cast gives null when the WarehouseSource key holds no
                // WarehouseCollection.
                var warehouses = Application.Current.Resources["WarehouseSource"] as WarehouseCollection;
                if (warehouses != null)
                {
                    // Clearing and refilling the existing instance, rather than creating a new
                    // one, lets anything already bound to it receive ObservableCollection change
                    // notifications.
                    warehouses.Clear();
                }

                // One WarehouseModel is added per active row, in the active table's name order.
                foreach (DataRow row in gVar.dataTableActiveWarehouses.Rows)
                {
                    // is_reserved must read as an integer. 1 sets IsReserved to true and any other
                    // integer sets it to false. A value int.Parse cannot read throws and ends the
                    // load through the catch below.
                    var warehouseModel = new WarehouseModel
                    {
                        WarehouseID = row["warehouse_id"].ToString(),
                        WarehouseName = row["warehouse_name"].ToString(),
                        IsReserved = int.Parse(row["is_reserved"].ToString()) == 1
                    };
                    warehouses.Add(warehouseModel);
                }

                // Stores the same collection back under WarehouseSource.
                Application.Current.Resources["WarehouseSource"] = warehouses;

                success = true;
                // Cleared only after the tables and the resource are rebuilt, so the flag keeps
                // asking for a reload until a load succeeds.
                gVar.NeedReloadWarehouse = false;
            }
            catch (Exception ex)
            {
                // Query, filter or parse errors end up here. The method then returns false, and
                // the shared tables may hold the new data or the earlier data, depending on where
                // the error occurred.
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// 加载仓库（只显示有效的）
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="blnAddVoidItem">是否加入一条空记录</param>
        /// <param name="blnNeedShowDefaultValue">是否默认显示第一个值</param>
        /// <param name="intShowingIndex"></param>
        public static void cboLoadWarehouse(ComboBox cbo, bool blnAddVoidItem = true, bool blnNeedShowDefaultValue = false, int intShowingIndex = 0)
        {
            // Requires LoadWarehousesAsync to have filled gVar.dataTableActiveWarehouses first.
            // Any error is shown in a MessageBox and the combo box keeps its previous items.
            try
            {
                // Works on a copy so the blank row inserted below never reaches the shared active
                // table used by other combo boxes and lookups.
                var dataTableWarehouse = gVar.dataTableActiveWarehouses.Copy();
                if (blnAddVoidItem == true)
                {
                    // NewRow sets no values, so every column of this row is DBNull. Placing it at
                    // index 0 makes an empty choice the first entry.
                    var rowVoid = dataTableWarehouse.NewRow();
                    dataTableWarehouse.Rows.InsertAt(rowVoid, 0);
                }

                // Each item in the combo box is a DataRowView over the copied table, so bindings
                // address the column names warehouse_id and warehouse_name.
                cbo.ItemsSource = dataTableWarehouse.DefaultView;

                // When blnNeedShowDefaultValue is false the selection is left untouched.
                if (blnNeedShowDefaultValue == true)
                {
                    // The requested index is used only when it lies within the item count, and the
                    // count includes the blank row when one was added. For example, two active
                    // warehouses plus the blank row give 3 items: index 2 selects the second
                    // warehouse and index 5 falls back to 0.
                    if (cbo.Items.Count > 0 && intShowingIndex < cbo.Items.Count)
                    {
                        cbo.SelectedIndex = intShowingIndex;
                    }
                    else
                    {
                        // Index 0 is the blank row when blnAddVoidItem is true, otherwise the
                        // first active warehouse in name order.
                        cbo.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported, not rethrown, so callers get no signal that the load
                // failed.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 加载仓库含值ALL
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="intDefalutIndex"></param>
        public static void cboLoadWarehousesWithTextAll(ComboBox cbo, int intDefalutIndex = 0)
        {
            // Builds the same list as cboLoadWarehouse, but with an "all" entry on top instead of
            // a blank row.
            try
            {
                // Copied for the same reason as in cboLoadWarehouse: the extra row must stay out
                // of the shared active table.
                var dataTableWarehouse = gVar.dataTableActiveWarehouses.Copy();
                var rowVoid = dataTableWarehouse.NewRow();
                // warehouse_id 0 marks the "all" entry, and its display text comes from
                // gFun.ReadTextFromLanguage. Code reading the selected value gets 0 rather than a
                // real warehouse ID for this row.
                rowVoid["warehouse_id"] = 0;
                rowVoid["warehouse_name"] = gFun.ReadTextFromLanguage("10061");
                // Inserted at index 0, which shifts each real warehouse down by one: with two
                // active warehouses, index 1 is the first warehouse by name.
                dataTableWarehouse.Rows.InsertAt(rowVoid, 0);

                cbo.ItemsSource = dataTableWarehouse.DefaultView;
                // The default of 0 selects the "all" entry. This index is not range-checked here,
                // so an out-of-range value is handled by the combo box itself or falls into the
                // catch below.
                cbo.SelectedIndex = intDefalutIndex;
            }
            catch (Exception ex)
            {
                // Errors are shown in a MessageBox and the combo box keeps whatever was already
                // set.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 指定仓库是否被使用
        /// </summary>
        /// <param name="strWarehouseID"></param>
        /// <returns></returns>
        public static async Task<bool> IsUsed(string strWarehouseID)
        {
            // Never assigned true. Each matching check returns true directly, so reaching the end
            // means no check matched or a query threw.
            bool isUsed = false;

            try
            {
                //原始
                if (await MySqlUtil.ExistsAsync("select * from goods_initial where initial_amount>0 and warehouse_id= @warehouse_id  limit 0,1", null, null, new MySqlParameter("@warehouse_id", strWarehouseID)))
                {
                    // The first check matches goods_initial rows with a positive initial_amount
                    // for this warehouse. Each check uses limit 0,1, so the database stops after
                    // one row.
                    return true;
                }
                //原始
                if (await MySqlUtil.ExistsAsync("select * from goods_initial where warehouse_id= @warehouse_id limit 0,1", null, null, new MySqlParameter("@warehouse_id", strWarehouseID)))
                {
                    // Any goods_initial row for the warehouse matches here, whatever its amount.
                    return true;
                }

                //采购
                if (await MySqlUtil.ExistsAsync("select * from po_detail where warehouse_id= @warehouse_id limit 0,1", null, null, new MySqlParameter("@warehouse_id", strWarehouseID)))
                {
                    // Purchase detail lines that reference the warehouse count as use.
                    return true;
                }
                //销售
                if (await MySqlUtil.ExistsAsync("select * from so_detail where warehouse_id= @warehouse_id limit 0,1", null, null, new MySqlParameter("@warehouse_id", strWarehouseID)))
                {
                    // Sales detail lines that reference the warehouse count as use.
                    return true;
                }

                //出入库
                if (await MySqlUtil.ExistsAsync("select * from stock_io where warehouse_id= @warehouse_id and is_valid=1 limit 0,1", null, null, new MySqlParameter("@warehouse_id", strWarehouseID)))
                {
                    // Only stock_io rows with is_valid=1 count, so invalid movements alone leave
                    // the warehouse unused. The checks run in order and stop at the first match,
                    // so later queries are not sent once one matches.
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A failed query is shown in a MessageBox and the method returns false, the same
                // result as an unused warehouse.
                MessageBox.Show(ex.Message);
            }

            return isUsed;
        }

        /// <summary>
        /// 获得默认仓库ID＝上次使用的仓库或者默认仓库
        /// </summary>
        /// <param name="msgId"></param>
        /// <param name="mcolGoodsChose"></param>
        /// <returns></returns>
        public static int GetDefaultWarehouseID(int msgId, ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            // -1 stands for no warehouse found and is returned when every source below comes up
            // empty or an error occurs first.
            int intWarehouseID = -1;
            try
            {
                // Scans the rows in order and takes the first row that has a GoodsID and a
                // WarehouseID that gFun.IsInt accepts. For example, rows (GoodsID null,
                // WarehouseID "3") and (GoodsID "10", WarehouseID "5") give 5, because the first
                // row has no GoodsID.
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].WarehouseID != null && gFun.IsInt(mcolGoodsChose[i].WarehouseID))
                    {
                        intWarehouseID = int.Parse(mcolGoodsChose[i].WarehouseID);
                        break;
                    }
                }

                // Only when no entered row supplies a warehouse does the lookup fall back to saved
                // settings.
                if (intWarehouseID == -1)
                {
                    //上次输入的仓库
                    intWarehouseID = int.Parse(sysFun.ReadIniByMsgIDAndUser(msgId, "DEF_WAREHOUSE_ID", "-1"));

                    // The ini lookup uses key DEF_WAREHOUSE_ID for this msgId and user, with "-1"
                    // as the default. A stored value that int.Parse cannot read throws before the
                    // assignment, so the catch leaves -1 as the result.
                    if (intWarehouseID == -1)
                    {
                        //默认仓库
                        string strWarehouseID = GetReservedWarehouseID();
                        // null means no active warehouse is marked reserved, and -1 is then
                        // returned.
                        if (strWarehouseID != null)
                        {
                            // The reserved ID comes from the active table, so it reads as an
                            // integer whenever warehouse_id is numeric.
                            intWarehouseID = int.Parse(strWarehouseID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse or lookup error is shown in a MessageBox and the value found so far is
                // returned.
                MessageBox.Show(ex.Message);
            }

            return intWarehouseID;
        }

        /// <summary>  
        /// 获取保留仓库id 
        /// </summary>  
        /// <returns></returns>  
        public static string GetReservedWarehouseID()
        {
            // Stays null when no active row has is_reserved equal to 1 or the active table is
            // empty.
            string id = null;
            try
            {
                // Only active warehouses are searched, so an inactive warehouse marked reserved is
                // never returned. When several are marked, the first in name order wins.
                foreach (DataRow row in gVar.dataTableActiveWarehouses.Rows)
                {
                    // A row whose is_reserved value int.Parse cannot read throws and ends the scan
                    // through the catch, leaving id null.
                    if (int.Parse(row["is_reserved"].ToString()) == 1)
                    {
                        id = row["warehouse_id"].ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a MessageBox, and the method returns null or the ID already
                // found.
                MessageBox.Show(ex.Message);
            }

            return id;
        }

        /// <summary>  
        /// 指定的仓库id的仓库名  
        /// </summary>  
        /// <param name="warehouseId"></param>
        /// <returns></returns>  
        public static string GetWarehouseNameById(string warehouseId)
        {
            // Despite its name, this local holds the warehouse name. It stays null when no row
            // matches.
            string id = null;
            try
            {
                // Searches all warehouses, inactive ones included, so IDs of inactive warehouses
                // still resolve to a name.
                foreach (DataRow row in gVar.dataTableAllWarehouses.Rows)
                {
                    // Compares text exactly with string.Equals, so "05" does not match a stored 5.
                    // A null warehouseId never matches and gives null.
                    if (row["warehouse_id"].ToString().Equals(warehouseId))
                    {
                        id = row["warehouse_name"].ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a MessageBox and null (or the name already found) is
                // returned.
                MessageBox.Show(ex.Message);
            }

            return id;
        }

        /// <summary>  
        /// 指定仓库名id 
        /// </summary>          
        /// <param name="warehouseName"></param>
        /// <returns></returns>    
        public static string GetWarehouseIDByName(string warehouseName)
        {
            // Stays null when no warehouse has exactly this name.
            string id = null;
            try
            {
                // Searches active and inactive rows in the cached order. If an active and an
                // inactive warehouse share a name, the active one's ID is returned, because active
                // rows come first.
                foreach (DataRow row in gVar.dataTableAllWarehouses.Rows)
                {
                    // The comparison is exact and case-sensitive, with no trimming, so stray
                    // spaces in the input prevent a match.
                    if (row["warehouse_name"].ToString().Equals(warehouseName))
                    {
                        id = row["warehouse_id"].ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a MessageBox and null (or the ID already found) is returned.
                MessageBox.Show(ex.Message);
            }

            return id;
        }

        /// <summary>
        /// 指定仓库id是否存在且有效
        /// </summary>
        /// <param name="strWarehouseID"></param>
        /// <returns></returns>
        public static bool ExistWarehouseID(string strWarehouseID)
        {
            // Stays false unless a row matches, and also when the input cannot be parsed.
            bool isExists = false;
            try
            {
                // The input must be an integer string. null or text such as "abc" throws here, the
                // message is shown, and false is returned.
                var intWarehouseID = int.Parse(strWarehouseID);
                // Searches all warehouses, inactive ones included, and compares numerically, so
                // "007" matches a stored 7.
                foreach (var row in gVar.dataTableAllWarehouses.Rows)
                {
                    // Each row's warehouse_id is re-parsed. A row whose value int.Parse cannot
                    // read ends the search through the catch.
                    if (int.Parse(((DataRow)row)["warehouse_id"].ToString()) == intWarehouseID)
                    {
                        isExists = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a MessageBox and the method returns false.
                MessageBox.Show(ex.Message);
            }

            return isExists;
        }

        /// <summary>  
        /// 获取第1个仓库id 
        /// </summary>  
        /// <returns></returns>  
        public static int GetFirstWarehouseID()
        {
            // -1 is returned when the table has no rows or the first ID cannot be parsed.
            int id = -1;
            try
            {
                // Because rows are ordered active first and then by name, row 0 is the first
                // active warehouse by name. It is an inactive one only when no active warehouse
                // exists.
                if (gVar.dataTableAllWarehouses.Rows.Count > 0)
                {
                    id = int.Parse(gVar.dataTableAllWarehouses.Rows[0]["warehouse_id"].ToString());
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a MessageBox and -1 is returned.
                MessageBox.Show(ex.Message);
            }
            return id;
        }
    }

    /// <summary>
    /// Non-generic subclass that gives ObservableCollection&lt;PaymentModeClass&gt; a plain type
    /// name. It adds no members.
    /// </summary>
    public class PaymentModeCollection : ObservableCollection<PaymentModeClass>
    {
    }

    /// <summary>
    /// Type that LoadWarehousesAsync expects under the WarehouseSource resource key. As an
    /// ObservableCollection it raises change notifications when LoadWarehousesAsync clears and
    /// refills it.
    /// </summary>
    public class WarehouseCollection : ObservableCollection<WarehouseModel>
    {
    }

    /// <summary>
    /// Line model for goods in a document. Properties with a backing field raise PropertyChanged
    /// from their setters, while auto-properties do not, so a bound view sees a later change to an
    /// auto-property only when it reads the value again.
    /// </summary>
    [Serializable]
    public class GoodsChoseClass : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the notifying properties. Most quantities, prices and amounts are
        /// held as text, and this class does no parsing, rounding or validation of them.
        /// </summary>
        private string mstrRowNo, mstrWarehouseID, mstrWarehouseName, mstrInventoryWarehouseFrom, mstrInventoryWarehouseTo;
        private string mstrCurrencySymbol, mstrCurrencySymbolShipping, mstrCurrencyCodeShipping;
        /// <summary>
        /// The only numeric backing field, used by CurrencyIDShipping. It starts at 0 until set.
        /// </summary>
        private int mintCurrencyIDShipping;
        private string mstrExRateShipping;
        private string mstrUnitPrice, mstrUnitPriceFreight, mstrSmallUnitID, mstrSmallUnitName, mstrDiscountRate, mstrOff, mstrDiscPrice, mstrInventory, mstrInventorySmallUnit, mstrBatchNoInventory, mstrBatchNoInventoryWarehouseTo;
        private string mstrGoodsLocation;
        private string mstrDisplayedPrice, mstrDisplayedDiscPrice;
        private string mstrDisplayedAmount;
        private string mstrTaxRate, mstrTax, mstrTaxedPrice, mstrTaxedDiscPrice, mstrTaxedAmount;
        private string mstrLimitPriceSmallUnit, mstrLimitPriceBigUnit;
        private string mstrExclusivePriceSmallUnit, mstrExclusivePriceBigUnit;
        private string mstrUnitID, mstrUnitName, mstrQTY, mstrUnShippedQTY, mstrQTYStockCount, mstrAmount, mstrAmountFreight, mstrShippingCompanyID, mstrTrackingNo, mstrPaidFreight, mstrSAIDFreight;
        private string mstrBatchNo;
        /// <summary>
        /// Defaults to DateTime.MinValue until ExpirationDate is assigned.
        /// </summary>
        private DateTime mdateExpiration;
        private string mstrDisplayedExpirationDate;
        private bool mblnEnabledBatchNo;
        /// <summary>
        /// Defaults to DateTime.MinValue until ShipDate is assigned.
        /// </summary>
        private DateTime mShipDate;
        private bool mblnIsVisibleSAIDFreight;

        /// <summary>
        /// This and the other auto-properties without a backing field raise no PropertyChanged when
        /// assigned.
        /// </summary>
        public int MaxLengthPrice { get; set; }

        public int MaxLengthQty { get; set; }

        public int MaxLengthAmount { get; set; }

        /// <summary>
        /// 客户端临时序列,用于打印
        /// </summary>
        public string SN { get; set; }

        /// <summary>
        /// 用于批次号追踪
        /// </summary>
        public string BatchID { get; set; }

        /// <summary>
        /// detail_id,当transaction_id为0是，该值为负数，用于保持唯一性
        /// 当页面关闭再打开时这里是空白，需要保存时查找数据库，返回真实id以保证和附件的关联
        /// </summary>
        public string DetailID { get; set; }

        /// <summary>
        /// 生成当前采购订单或销售订单的销售订单号,仅用于下载查询
        /// </summary>
        public string SONo { get; set; }

        /// <summary>
        /// 生成当前采购订单或销售订单的销售订ID,用于查询和文档订单记录关联
        /// </summary>
        public string SOID { get; set; }

        /// <summary>
        /// 生成当前采购订单或销售订单的销售订明细表中的行ID,所关联的销售订单明细表中的rowid
        /// </summary>
        public string RowIDOfSODetail { get; set; }

        /// <summary>
        /// 生成当前销售订单或的采购订单的采购订单号,仅用于下载查询
        /// </summary>
        public string PONo { get; set; }

        /// <summary>
        /// 生成当前销售订单或的采购订单的采购订ID,用于查询和文档订单记录关联
        /// </summary>
        public string POID { get; set; }

        /// <summary>
        /// 生成当前销售订单或的采购订单的采购订明细表中的行ID,所关联的的采购订单订单明细表中的rowid
        /// </summary>
        public string RowIDOfPODetail { get; set; }

        /// <summary>
        /// sku中的货品ID,用于关联货品资料
        /// </summary>
        public string GoodsID { get; set; }

        /// <summary>
        /// sku中的货品代码,用于输入时搜索货品
        /// </summary>
        public string GoodsCode { get; set; }

        /// <summary>
        /// sku中的条码,用于输入时搜索货品
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// sku中的品牌名
        /// </summary>
        public string BrandName { get; set; }

        /// <summary>
        /// sku中的中文产品名
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// sku中的货品型号
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// sku中的货品规格
        /// </summary>
        public string Spec { get; set; }

        /// <summary>
        /// sku中的货品分类
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Free-text field with no change notification.
        /// </summary>
        public string Remark { get; set; }

        public string UDF1 { get; set; }

        public string UDF2 { get; set; }

        public string UDF3 { get; set; }

        public string UDF4 { get; set; }

        public string UDF5 { get; set; }

        /// <summary>
        /// 汇率，基于供应商的币别
        /// </summary>
        public decimal ExRate { get; set; }

        /// <summary>
        /// 原币价格是否准备OK
        /// </summary>
        public bool IsReadySalesPriceSUPriCurrency { get; set; }

        /// <summary>
        /// 原币价格是否准备OK
        /// </summary>
        public bool IsReadySalesPriceLUPriCurrency { get; set; }

        /// <summary>
        /// 所有供应商中的最近采购价最低的那个(小单位)原币
        /// </summary>
        public decimal SalesPriceSUPriCurrency { get; set; }

        /// <summary>
        /// 所有供应商中的最近采购价最低的那个(大单位)原币
        /// </summary>
        public decimal SalesPriceLUPriCurrency { get; set; }

        /// <summary>
        /// 设置的是否盘点（0：不盘点 1：盘点）
        /// </summary>
        public int TrackInventory { get; set; }

        /// <summary>
        /// 供应商币别
        /// </summary>
        public string CurrencySymbol
        {
            // Each notifying property follows this pattern: store the value, then raise
            // PropertyChanged with its name as a literal string. The event is raised even when the
            // new value equals the old one.
            get { return mstrCurrencySymbol; }
            set
            {
                mstrCurrencySymbol = value;
                if (PropertyChanged != null)
                {
                    // The literal must match the property name exactly. A renamed property with a
                    // stale string leaves bound views showing the old value.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CurrencySymbol"));
                }
            }
        }

        /// <summary>
        /// 物流币别
        /// </summary>
        public string CurrencySymbolShipping
        {
            get { return mstrCurrencySymbolShipping; }
            set
            {
                mstrCurrencySymbolShipping = value;
                if (PropertyChanged != null)
                {
                    // Setting the shipping currency symbol leaves CurrencyCodeShipping and
                    // CurrencyIDShipping unchanged. Each must be set separately.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CurrencySymbolShipping"));
                }
            }
        }

        /// <summary>
        /// 物流币别
        /// </summary>
        public string CurrencyCodeShipping
        {
            get { return mstrCurrencyCodeShipping; }
            set
            {
                mstrCurrencyCodeShipping = value;
                if (PropertyChanged != null)
                {
                    // Raised on its own, so a view bound to the code refreshes independently of
                    // the symbol.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CurrencyCodeShipping"));
                }
            }
        }

        /// <summary>
        /// sku中的销售单价
        /// </summary>
        public string RetailPrice { get; set; }

        /// <summary>
        /// sku中的批发价
        /// </summary>
        public string WholesalesPrice { get; set; }

        /// <summary>
        /// sku中的供应商上一次的采购价(供应商有优惠率的话需要乘以优惠率)
        /// </summary>
        public string LatestPurchasePriceInSupplierCurrency { get; set; }

        /// <summary>
        /// 大单位对应的销售单价
        /// </summary>
        public string RetailPriceBigUnit { get; set; }

        /// <summary>
        /// 大单位对应的批发价
        /// </summary>
        public string WholesalesPriceBigUnit { get; set; }

        /// <summary>
        /// 启用双单位转换（0：否，1：是）
        /// </summary>
        public bool EnabledDoubleUnits { get; set; }

        /// <summary>
        /// 用于界面的开关单位的小图标显示
        /// </summary>
        public bool IsVisibleForSwitchUnitIcon { get; set; }

        /// <summary>
        /// 大单位ID
        /// </summary>
        public string BigUnitID { get; set; }

        /// <summary>
        /// 大单位名
        /// </summary>
        public string BigUnitName { get; set; }

        /// <summary>
        /// 转换比率 1大单位＝多少小单位
        /// </summary>
        public decimal UnitConversionRate { get; set; }

        /// <summary>
        /// 当前显示的单位的转换明细
        /// </summary>
        public string UnitConversionRateDetail { get; set; }

        /// <summary>
        /// 当前使用的是小单位
        /// </summary>
        public bool UsingSmallUnit { get; set; }

        /// <summary>
        /// 判断是否在客户端显示删除按钮，1是显示，0为默认不显示，权限系统是否有删除权限
        /// </summary>
        public bool IsVisibleRemove { get; set; }

        /// <summary>
        /// 当前输入行是否启用编辑(是否录入的时候只能输入和修改数量,0:可以修改,1:不允许修改数量)
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// 判断当前行的损金额单后.是否有可以更改折扣率的权限
        /// </summary>
        public bool IsEnabledTaxRate { get; set; }

        /// <summary>
        /// 判断当前行的单后.是否有可以更改折扣率的权限
        /// </summary>
        public bool IsEnabledPrice { get; set; }

        /// <summary>
        /// 是否可以删除1代表可以0代表不可以
        /// </summary>
        public int CanDelete { get; set; }

        /// <summary>
        /// 是否是新增
        /// </summary>
        public bool IsNewAdded { get; set; }

        /// <summary>
        /// 是否需要在保存的时候保存
        /// </summary>
        public bool NeedToSave { get; set; }

        /// <summary>
        /// 用于盘点类单据的仓库id
        /// </summary>
        public string WarehouseIDForInventory { get; set; }

        public bool EnabledBatchNo
        {
            get { return mblnEnabledBatchNo; }
            set
            {
                mblnEnabledBatchNo = value;
                if (PropertyChanged != null)
                {
                    // Only stores and announces the flag. Nothing in this class clears BatchNo or
                    // ExpirationDate when it becomes false.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("EnabledBatchNo"));
                }
            }
        }

        public string BatchNo
        {
            get { return mstrBatchNo; }
            set
            {
                mstrBatchNo = value;
                if (PropertyChanged != null)
                {
                    // Stored as given, with no trimming or format check.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("BatchNo"));
                }
            }
        }

        public DateTime ExpirationDate
        {
            get { return mdateExpiration; }
            set
            {
                mdateExpiration = value;
                if (PropertyChanged != null)
                {
                    // Setting ExpirationDate does not update DisplayedExpirationDate. The two must
                    // be set separately to stay in step.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ExpirationDate"));
                }
            }
        }

        public string DisplayedExpirationDate
        {
            get { return mstrDisplayedExpirationDate; }
            set
            {
                mstrDisplayedExpirationDate = value;
                if (PropertyChanged != null)
                {
                    // Text shown in place of the DateTime, kept apart from ExpirationDate.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DisplayedExpirationDate"));
                }
            }
        }

        public DateTime ShipDate
        {
            get { return mShipDate; }
            set
            {
                mShipDate = value;
                if (PropertyChanged != null)
                {
                    // Assigning DateTime.MinValue is accepted like any other date.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ShipDate"));
                }
            }
        }

        public string RowNo
        {
            get { return mstrRowNo; }
            set
            {
                mstrRowNo = value;
                if (PropertyChanged != null)
                {
                    // Row number kept as text. This class does not renumber rows when others are
                    // added or removed.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("RowNo"));
                }
            }
        }

        public string WarehouseID
        {
            get { return mstrWarehouseID; }
            set
            {
                mstrWarehouseID = value;
                if (PropertyChanged != null)
                {
                    // GetDefaultWarehouseID reads this value, together with GoodsID, and uses it
                    // only when gFun.IsInt accepts it.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("WarehouseID"));
                }
            }
        }

        public string WarehouseName
        {
            get { return mstrWarehouseName; }
            set
            {
                mstrWarehouseName = value;
                if (PropertyChanged != null)
                {
                    // Not kept in sync with WarehouseID. Setting one leaves the other unchanged.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("WarehouseName"));
                }
            }
        }

        public string Amount
        {
            get { return mstrAmount; }
            set
            {
                mstrAmount = value;
                if (PropertyChanged != null)
                {
                    // Amount is stored as given. This class does not recompute it from QTY or any
                    // price.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Amount"));
                }
            }
        }

        public string AmountFreight
        {
            get { return mstrAmountFreight; }
            set
            {
                mstrAmountFreight = value;
                if (PropertyChanged != null)
                {
                    // Freight amount held apart from Amount, and not derived from UnitPriceFreight
                    // here.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("AmountFreight"));
                }
            }
        }

        public string ShippingCompanyID
        {
            get { return mstrShippingCompanyID; }
            set
            {
                mstrShippingCompanyID = value;
                if (PropertyChanged != null)
                {
                    // Raised independently of TrackingNo, so the two can be updated in either
                    // order.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ShippingCompanyID"));
                }
            }
        }

        public string TrackingNo
        {
            get { return mstrTrackingNo; }
            set
            {
                mstrTrackingNo = value;
                if (PropertyChanged != null)
                {
                    // Tracking number stored as text exactly as entered.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("TrackingNo"));
                }
            }
        }

        public string PaidFreight
        {
            get { return mstrPaidFreight; }
            set
            {
                mstrPaidFreight = value;
                if (PropertyChanged != null)
                {
                    // Freight value stored as text, with no link to AmountFreight in this class.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("PaidFreight"));
                }
            }
        }

        public string SAIDFreight
        {
            get { return mstrSAIDFreight; }
            set
            {
                mstrSAIDFreight = value;
                if (PropertyChanged != null)
                {
                    // Whether this value is shown is controlled separately by
                    // IsVisibleSAIDFreight.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SAIDFreight"));
                }
            }
        }

        public int CurrencyIDShipping
        {
            get { return mintCurrencyIDShipping; }
            set
            {
                mintCurrencyIDShipping = value;
                if (PropertyChanged != null)
                {
                    // Integer ID for the shipping currency. It starts at 0 until set and is not
                    // linked to CurrencySymbolShipping here.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CurrencyIDShipping"));
                }
            }
        }

        public string ExRateShipping
        {
            get { return mstrExRateShipping; }
            set
            {
                mstrExRateShipping = value;
                if (PropertyChanged != null)
                {
                    // Kept as text, unlike ExRate, so any calculation with it must parse it first.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ExRateShipping"));
                }
            }
        }

        public bool IsVisibleSAIDFreight
        {
            get { return mblnIsVisibleSAIDFreight; }
            set
            {
                mblnIsVisibleSAIDFreight = value;
                if (PropertyChanged != null)
                {
                    // A visibility flag with change notification, so a bound view can show or hide
                    // the freight field after the row is displayed.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsVisibleSAIDFreight"));
                }
            }
        }

        public string QTY
        {
            get { return mstrQTY; }
            set
            {
                mstrQTY = value;
                if (PropertyChanged != null)
                {
                    // Quantity as text. Changing it updates none of Amount, Tax or TaxedAmount
                    // here.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("QTY"));
                }
            }
        }

        /// <summary>
        /// OD计数电子货品计数中用于汇总所有的序列号对应的数据
        /// </summary>
        public string QTYStockCount
        {
            get { return mstrQTYStockCount; }
            set
            {
                mstrQTYStockCount = value;
                if (PropertyChanged != null)
                {
                    // Stored separately from QTY, and setting one leaves the other unchanged.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("QTYStockCount"));
                }
            }
        }

        /// <summary>
        /// 订单量
        /// </summary>
        public string OrderQTY { get; set; }

        /// <summary>
        /// Neither OrderQTY nor ShippedQTY raises PropertyChanged, while UnShippedQTY does. The
        /// unshipped value is stored as given, not computed from the other two.
        /// </summary>
        public string ShippedQTY { get; set; }

        public string UnShippedQTY
        {
            get { return mstrUnShippedQTY; }
            set
            {
                mstrUnShippedQTY = value;
                if (PropertyChanged != null)
                {
                    // The only one of the three order quantities that refreshes bound views on
                    // assignment.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("UnShippedQTY"));
                }
            }
        }

        public string GoodsLocation
        {
            get { return mstrGoodsLocation; }
            set
            {
                mstrGoodsLocation = value;
                if (PropertyChanged != null)
                {
                    // Location text for the goods, stored as given.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("GoodsLocation"));
                }
            }
        }

        public string Inventory
        {
            get { return mstrInventory; }
            set
            {
                mstrInventory = value;
                if (PropertyChanged != null)
                {
                    // Inventory and InventorySmallUnit are independent fields. This class does no
                    // conversion with UnitConversionRate between them.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Inventory"));
                }
            }
        }

        public string InventorySmallUnit
        {
            get { return mstrInventorySmallUnit; }
            set
            {
                mstrInventorySmallUnit = value;
                if (PropertyChanged != null)
                {
                    // Small-unit stock figure as text, set independently of Inventory.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("InventorySmallUnit"));
                }
            }
        }

        public string BatchNoInventory
        {
            get { return mstrBatchNoInventory; }
            set
            {
                mstrBatchNoInventory = value;
                if (PropertyChanged != null)
                {
                    // Batch-level stock for the source side, paired with
                    // BatchNoInventoryWarehouseTo for the destination.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("BatchNoInventory"));
                }
            }
        }

        public string BatchNoInventoryWarehouseTo
        {
            get { return mstrBatchNoInventoryWarehouseTo; }
            set
            {
                mstrBatchNoInventoryWarehouseTo = value;
                if (PropertyChanged != null)
                {
                    // Destination-side batch stock. Neither batch stock value is checked against
                    // QTY here.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("BatchNoInventoryWarehouseTo"));
                }
            }
        }

        public string InventoryWarehouseFrom
        {
            get { return mstrInventoryWarehouseFrom; }
            set
            {
                mstrInventoryWarehouseFrom = value;
                if (PropertyChanged != null)
                {
                    // Source warehouse stock figure, kept as text and set independently of
                    // InventoryWarehouseTo.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("InventoryWarehouseFrom"));
                }
            }
        }

        public string InventoryWarehouseTo
        {
            get { return mstrInventoryWarehouseTo; }
            set
            {
                mstrInventoryWarehouseTo = value;
                if (PropertyChanged != null)
                {
                    // Destination warehouse stock figure, set independently of
                    // InventoryWarehouseFrom.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("InventoryWarehouseTo"));
                }
            }
        }

        public string LimitPriceSmallUnit
        {
            get { return mstrLimitPriceSmallUnit; }
            set
            {
                mstrLimitPriceSmallUnit = value;
                if (PropertyChanged != null)
                {
                    // Limit price for the small unit. This class does not compare it with
                    // UnitPrice.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("LimitPriceSmallUnit"));
                }
            }
        }

        public string LimitPriceBigUnit
        {
            get { return mstrLimitPriceBigUnit; }
            set
            {
                mstrLimitPriceBigUnit = value;
                if (PropertyChanged != null)
                {
                    // Big-unit limit price, not derived from the small-unit value here.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("LimitPriceBigUnit"));
                }
            }
        }

        public string UnitPrice
        {
            get { return mstrUnitPrice; }
            set
            {
                mstrUnitPrice = value;
                if (PropertyChanged != null)
                {
                    // UnitPrice and DisplayedPrice are separate fields, and setting one does not
                    // update the other.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("UnitPrice"));
                }
            }
        }

        public string DisplayedPrice
        {
            get { return mstrDisplayedPrice; }
            set
            {
                mstrDisplayedPrice = value;
                if (PropertyChanged != null)
                {
                    // Display text for the price, held apart from the stored UnitPrice.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DisplayedPrice"));
                }
            }
        }

        public string DisplayedDiscPrice
        {
            get { return mstrDisplayedDiscPrice; }
            set
            {
                mstrDisplayedDiscPrice = value;
                if (PropertyChanged != null)
                {
                    // Display text for the discounted price, independent of DiscPrice.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DisplayedDiscPrice"));
                }
            }
        }

        public string DisplayedAmount
        {
            get { return mstrDisplayedAmount; }
            set
            {
                mstrDisplayedAmount = value;
                if (PropertyChanged != null)
                {
                    // Display text for the amount, independent of Amount.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DisplayedAmount"));
                }
            }
        }

        /// <summary>
        /// 是否显示单价历史价图标
        /// </summary>
        public bool IsVisibleUnitPriceHistoryIcon { get; set; }

        /// <summary>
        /// 是否显示含税历史价图标
        /// </summary>
        public bool IsVisibleTaxInclusivePriceHistoryIcon { get; set; }

        public string TaxRate
        {
            get { return mstrTaxRate; }
            set
            {
                mstrTaxRate = value;
                if (PropertyChanged != null)
                {
                    // Tax fields are plain text. Setting TaxRate does not recompute Tax,
                    // TaxedPrice, TaxedDiscPrice or TaxedAmount.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("TaxRate"));
                }
            }
        }

        public string TaxedPrice
        {
            get { return mstrTaxedPrice; }
            set
            {
                mstrTaxedPrice = value;
                if (PropertyChanged != null)
                {
                    // Stored as given, with no relation to UnitPrice or TaxRate enforced here.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("TaxedPrice"));
                }
            }
        }

        public string TaxedDiscPrice
        {
            get { return mstrTaxedDiscPrice; }
            set
            {
                mstrTaxedDiscPrice = value;
                if (PropertyChanged != null)
                {
                    // Tax-inclusive discounted price, independent of DiscPrice.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("TaxedDiscPrice"));
                }
            }
        }

        public string Tax
        {
            get { return mstrTax; }
            set
            {
                mstrTax = value;
                if (PropertyChanged != null)
                {
                    // Tax value stored as text, not computed from TaxRate and Amount in this
                    // class.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Tax"));
                }
            }
        }

        /// <summary>
        /// 含税金额
        /// </summary>
        public string TaxedAmount
        {
            get { return mstrTaxedAmount; }
            set
            {
                mstrTaxedAmount = value;
                if (PropertyChanged != null)
                {
                    // Each tax field raises its own notification, so updating several of them
                    // raises several events.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("TaxedAmount"));
                }
            }
        }

        public string UnitPriceFreight
        {
            get { return mstrUnitPriceFreight; }
            set
            {
                mstrUnitPriceFreight = value;
                if (PropertyChanged != null)
                {
                    // Freight unit price, not multiplied into AmountFreight here.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("UnitPriceFreight"));
                }
            }
        }

        public string UnitID
        {
            get { return mstrUnitID; }
            set
            {
                mstrUnitID = value;
                if (PropertyChanged != null)
                {
                    // Current unit ID. Switching units means setting UnitID, UnitName and
                    // UsingSmallUnit separately, since none of them updates the others.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("UnitID"));
                }
            }
        }

        public string UnitName
        {
            get { return mstrUnitName; }
            set
            {
                mstrUnitName = value;
                if (PropertyChanged != null)
                {
                    // Unit display name, kept apart from UnitID.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("UnitName"));
                }
            }
        }

        public string SmallUnitID
        {
            get { return mstrSmallUnitID; }
            set
            {
                mstrSmallUnitID = value;
                if (PropertyChanged != null)
                {
                    // Small-unit ID, held apart from BigUnitID and from the current UnitID.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SmallUnitID"));
                }
            }
        }

        public string SmallUnitName
        {
            get { return mstrSmallUnitName; }
            set
            {
                mstrSmallUnitName = value;
                if (PropertyChanged != null)
                {
                    // Small-unit display name, set independently of SmallUnitName's ID.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SmallUnitName"));
                }
            }
        }

        public string DiscountRate
        {
            get { return mstrDiscountRate; }
            set
            {
                mstrDiscountRate = value;
                if (PropertyChanged != null)
                {
                    // DiscountRate, Off and DiscPrice are stored separately, and setting one does
                    // not recompute the others.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DiscountRate"));
                }
            }
        }

        public string Off
        {
            get { return mstrOff; }
            set
            {
                mstrOff = value;
                if (PropertyChanged != null)
                {
                    // Stored as given, with no link to DiscountRate in this class.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Off"));
                }
            }
        }

        public string DiscPrice
        {
            get { return mstrDiscPrice; }
            set
            {
                mstrDiscPrice = value;
                if (PropertyChanged != null)
                {
                    // Discounted price as text, stored as given.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DiscPrice"));
                }
            }
        }

        public string ExclusivePriceSmallUnit
        {
            get { return mstrExclusivePriceSmallUnit; }
            set
            {
                mstrExclusivePriceSmallUnit = value;
                if (PropertyChanged != null)
                {
                    // Small-unit exclusive price. The big-unit value is not derived from it
                    // through UnitConversionRate here.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ExclusivePriceSmallUnit"));
                }
            }
        }

        public string ExclusivePriceBigUnit
        {
            get { return mstrExclusivePriceBigUnit; }
            set
            {
                mstrExclusivePriceBigUnit = value;
                if (PropertyChanged != null)
                {
                    // Big-unit exclusive price, set independently of the small-unit one.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ExclusivePriceBigUnit"));
                }
            }
        }

        /// <summary>
        /// [field: NonSerialized] applies to the event's backing delegate field, so serializing a
        /// row leaves out its subscribers, such as bound views. A deserialized copy starts with no
        /// handlers, and the null checks in the setters keep it working.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
