/*
 * Loads the line items of a stored document from MySQL into an observable list of GoodsChoseClass
 * rows, and provides helpers used around that list. The loader maps msgId to a detail table, key
 * column and filter. It grows the SELECT column by column and join by join from gVar.SysPara
 * switches, then formats each row's quantities, prices and amounts. Last, it applies currency to
 * each row and recomputes displayed prices once over the whole list. The other methods deep-copy
 * objects by binary serialization, join IDs into comma lists, and fill or cache currency data in
 * gVar.dtCurrencies, which IsCurrencySymbol loads on demand. They also check warehouse selection
 * and gate features on trial and license flags.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Windows.Controls;
using MySqlConnector;
using System.Windows;

namespace seltalor.Util
{
    partial class sysFun
    {

        /// <summary>
        /// Returns true only when every row has been read and post-processed. Any exception shows
        /// its message and returns false, leaving whatever rows were already added in
        /// mcolGoodsChose. An msgId with no matching table also returns false, but only after both
        /// collections have been cleared. blnIsReturn only changes the sign of quantities for msgId
        /// 10 and 105. blnIsFromSO only matters for msgId 101, where it adds the SO join and SO
        /// columns.
        /// </summary>
        public static async Task<bool> LoadDocDetailsFromDB(int msgId, int intOpType, string strDocID, CurrencyClass moCSCurreny, ObservableCollection<GoodsChoseClass> mcolGoodsChose, ObservableCollection<GoodsChoseClass> mcolGoodsRemove, bool blnIsReturn = false, bool blnIsFromSO = false)
        {
            bool success = false;
            try
            {
                // Running 1-based sequence number, raised before each row is handed to
                // SetGoodsBaseInfoFromDR, so the first row gets 1.
                int intSN = 0;
                string strTable = "";
                string strPk = "";
                // Appended after the key and owner conditions in the WHERE clause, so every
                // fragment assigned below must begin with " and".
                string strWhereSQLForAll = "";

                // Both lists are emptied first, so the caller's lists are left empty even when
                // msgId is unsupported or the query fails before any row is read.
                mcolGoodsChose.Clear();
                mcolGoodsRemove.Clear();

                // Computed once and used in two places: it adds batch columns to the SELECT and a
                // goods_batch_no join. That join names stock_io columns, so it only fits msgIds
                // that read stock_io.
                bool blnNeedShowBatchNo = NeedShowBatchNo(msgId);
                int intDocCategory = GetDocCateogry(msgId);

                // Chooses the detail table and the key column compared with @doc_id. Several
                // msgIds share a table and differ only in the extra filter.
                switch (msgId)
                {
                    case 1:
                        strTable = "sq_detail";
                        strPk = "sqid";
                        break;

                    case 6:
                        strTable = "sq_detail";
                        strPk = "sqid";
                        break;

                    case 3:
                        strTable = "so_detail";
                        strPk = "soid";
                        break;

                    case 14:
                        strTable = "so_detail";
                        strPk = "soid";
                        // Keeps only lines not yet fully shipped; abs compares magnitudes so
                        // negative quantities work too. Example: order_qty -5, shipped_qty -2
                        // gives 2 < 5, so the line is kept.
                        strWhereSQLForAll = " and abs(so_detail.shipped_qty)<abs(so_detail.order_qty)";
                        break;

                    case 10:
                        strTable = "stock_io";
                        strPk = "voucher_id";
                        // The voucher type IDs are concatenated as numbers into an IN list, so
                        // only invoice and return rows of stock_io are read for this document.
                        strWhereSQLForAll = " and stock_io.voucher_type_id in (" + gVar.VoucherType.Invoice + "," + gVar.VoucherType.Return + ")";
                        break;

                    case 101:
                        strTable = "po_detail";
                        strPk = "poid";
                        break;

                    case 108:
                        strTable = "po_detail";
                        strPk = "poid";
                        // Keeps only PO lines still awaiting receipt. Example: qty 10 with rec_qty
                        // 10 is dropped; with rec_qty 3 it is kept.
                        strWhereSQLForAll = " and po_detail.rec_qty<po_detail.qty";
                        break;

                    case 105:
                        strTable = "stock_io";
                        strPk = "voucher_id";
                        strWhereSQLForAll = " and stock_io.voucher_type_id in (" + gVar.VoucherType.Purchase + "," + gVar.VoucherType.PurchaseReturn + ")";
                        break;

                    //其它出库单
                    case 356:
                        strTable = "stock_io";
                        strPk = "voucher_id";
                        strWhereSQLForAll = " and stock_io.voucher_type_id=" + gVar.VoucherType.StockOutInternal;
                        break;

                    //其它入库
                    case 354:
                        strTable = "stock_io";
                        strPk = "voucher_id";
                        strWhereSQLForAll = " and stock_io.voucher_type_id=" + gVar.VoucherType.StockInInternal;
                        break;

                    default:
                        // Unsupported msgIds stop here, before any SQL is built or run.
                        return false;
                }


                string strGetSQL;
                // DISTINCT over strTable.* plus joined columns. Later code reads detail columns
                // such as qty, unit_price, amount and warehouse_id straight from strTable.*, so
                // those must exist in the chosen table.
                strGetSQL = "select distinct " + strTable + ".* ";
                //商品信息
                strGetSQL += ",goods_code,goods_name,model,spec,brand.brand_name,goods_category.category_name,small_unit_id,enabled_double_units,retail_price,goods.track_inventory";
                //单位
                strGetSQL += ",unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name";
                //条码
                if (gVar.SysPara.EnabledBarcode)
                {
                    strGetSQL += ",barcode";
                }

                //双单位
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    // These columns come from the unit_b alias, which is joined further down under
                    // the same EnabledDoubleUnits switch. Both must stay under the same condition
                    // or the query fails.
                    strGetSQL += " ,unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name,unit_conversion_rate ";
                }

                //批号
                if (gVar.SysPara.EnabledBatchNo)
                {
                    strGetSQL += ",goods.enabled_batch_no";
                    // batch_no and the expiration columns come from goods_batch_no, which is
                    // joined only when blnNeedShowBatchNo is true, matching this test.
                    if (blnNeedShowBatchNo)
                    {
                        //单据里是否有批号
                        strGetSQL += ",goods_batch_no.batch_no";
                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            //有效日期
                            strGetSQL += ",goods_batch_no.expiration_date,goods_batch_no.displayed_expiration_date";
                        }

                    }
                }

                //UDF
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        strGetSQL += ",goods.udf1 as goods_udf1";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        strGetSQL += ",goods.udf2 as goods_udf2";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        strGetSQL += ",goods.udf3 as goods_udf3";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        strGetSQL += ",goods.udf4 as goods_udf4";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        strGetSQL += ",goods.udf5 as goods_udf5";
                    }
                }



                // so_no needs the so join added for msgId 10 and 14, and po_no needs the po join
                // added for 108 and 105. The column and join branches must stay paired.
                if (msgId == 10 || msgId == 14)
                {
                    //显示关联的SO单号
                    strGetSQL += " ,so.voucher_no as so_no ";
                }
                else if (msgId == 108 || msgId == 105)
                {
                    //显示关联的PO单号
                    strGetSQL += ",po.voucher_no as po_no";
                }


                // Adds columns only some document categories use. Category 1 may read limit
                // prices, and category 2 may read freight or source-SO data.
                switch (intDocCategory)
                {
                    case 1:
                        //让客户指定了最低售价
                        if (gVar.SysPara.EnabledMinPrice)
                        {
                            //指定设置的最小金额
                            strGetSQL += ",limit_price";
                            if (gVar.SysPara.EnabledDoubleUnits)
                            {
                                strGetSQL += ",limit_price_big_unit";
                            }
                        }
                        break;

                    case 2:
                        // The freight and shipping-currency columns selected here are read back in
                        // the row loop under exactly this condition, so the two tests must match.
                        if (msgId == 105 && gVar.SysPara.EnabledShippingInPurchasing)//采购入库时，包含采购运费
                        {
                            strGetSQL += ",shipping_company_id,tracking_no,unit_price_freight,amount_freight,paid_freight,sa_id_freight";

                            if (gVar.SysPara.EnableMCurrencyPurchase)
                            {//可以使用多币种

                                strGetSQL += ",currency_id_shipping,ex_rate_shipping";
                            }

                        }
                        else if (msgId == 101 & blnIsFromSO)//从特定的SO转采购时
                        {
                            //不同在GoodsChose里加一个专门的属性:OrderQty
                            strGetSQL += ",so.voucher_no as so_no,so_detail.order_qty as OrderQty ,DATE_FORMAT(so_detail.ship_date,'%Y-%m-%d') as SoShipDate";
                        }
                        break;

                    default:
                        break;
                }


                // The joins are LEFT joins, but the WHERE clause tests goods.owner_id. Because of
                // that, detail rows without a matching goods row are still excluded from the
                // result.
                strGetSQL = strGetSQL + " from " + strTable +
                  " left join goods on " + strTable + ".goods_id=goods.goods_id " +
                  " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id " +
                  " left join brand on brand.brand_id=goods.brand_id " +
                  " left join goods_category on goods_category.category_id=goods.category_id ";

                //双单位
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    strGetSQL += " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id ";
                }

                if (msgId == 10)
                {
                    strGetSQL += " left join so on so.soid=stock_io.soid ";
                }
                else if (msgId == 14)
                {
                    strGetSQL += " left join so on so.soid=so_detail.soid ";
                }
                else if (msgId == 101 & blnIsFromSO)//从特定的SO转采购时
                {
                    strGetSQL += " left join so_detail on po_detail.row_id_of_so_detail=so_detail.row_id " +
                                " left join so on so.soid=so_detail.soid ";
                }
                else if (msgId == 108)
                {
                    strGetSQL += " left join po on po.poid=po_detail.poid ";
                }
                else if (msgId == 105)
                {
                    strGetSQL += " left join po on po.poid=stock_io.poid ";
                }

                if (blnNeedShowBatchNo)
                {
                    strGetSQL += " left join goods_batch_no on goods_batch_no.goods_id=stock_io.goods_id and goods_batch_no.batch_id=stock_io.batch_id ";
                }

                // Fetched once before the loop and passed into SetGoodsBaseInfoFromDR for every
                // row, not looked up per row.
                int intMaxLengthQty = GetMaxLengthQty();
                int intMaxLengthPrice = GetMaxLengthPrice();
                int intMaxLengthAmount = GetMaxLengthAmount();

                // Document ID and owner ID go in as parameters. Ordering by sort_id and then
                // row_id keeps lines in their saved order, with row_id breaking ties.
                strGetSQL = strGetSQL + " where " + strTable + "." + strPk + "=@doc_id and goods.owner_id = @owner_id" + strWhereSQLForAll +
                    " order by  " + strTable + ".sort_id," + strTable + ".row_id";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(strGetSQL, conn))
                    {
                        // Allows up to 100 seconds for the query instead of the default command
                        // timeout.
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@doc_id", strDocID);
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                GoodsChoseClass objGoodsChose = new GoodsChoseClass();
                                intSN = intSN + 1;
                                // row_id of the detail table becomes DetailID. For msgId 14 and
                                // 108 that same row_id also becomes the link to the source SO or
                                // PO line.
                                objGoodsChose.DetailID = dr["row_id"].ToString();
                                SetGoodsBaseInfoFromDR
                                (intDocCategory, msgId, objGoodsChose, dr, intOpType, intSN, intMaxLengthQty, intMaxLengthPrice, intMaxLengthAmount, false);

                                string strQTY;
                                decimal decSignQty;
                                // Chooses which stored column becomes the line quantity, and fills
                                // source-document links per msgId. Every branch assigns strQTY,
                                // which is applied after the switch.
                                switch (msgId)
                                {
                                    //ref1 不同单据的数量在这里
                                    case 1:
                                        strQTY = gFun.Thousands(decimal.Parse(dr["qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                                        break;
                                    case 6:
                                        strQTY = gFun.Thousands(decimal.Parse(dr["qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                                        if (gVar.SysPara.SeparateShipDateSO)//SO的明细增加了交货日期
                                        {
                                            // With separate SO ship dates, this msgId sets each
                                            // line's ship date to the current time rather than to
                                            // a stored value.
                                            objGoodsChose.ShipDate = System.DateTime.Now;
                                        }
                                        break;
                                    case 3:
                                        // The quantity comes from order_qty, and the shipped
                                        // quantity and ship_date are shown alongside it.
                                        strQTY = gFun.Thousands(decimal.Parse(dr["order_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                                        objGoodsChose.ShippedQTY = gFun.Thousands(decimal.Parse(dr["shipped_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                                        objGoodsChose.ShipDate = System.DateTime.Parse(dr["ship_date"].ToString());

                                        // ShippedQTY is a formatted string parsed back here.
                                        // decimal.Parse uses NumberStyles.Number by default, which
                                        // accepts group separators. Example: shipped 3 on an
                                        // enabled line hides its remove control.
                                        if (decimal.Parse(objGoodsChose.ShippedQTY) > 0
                                            && objGoodsChose.IsEnabled == true)
                                        {
                                            objGoodsChose.IsVisibleRemove = false;
                                        }
                                        break;
                                    case 14:
                                        objGoodsChose.OrderQTY = gFun.Thousands(decimal.Parse(dr["order_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                                        objGoodsChose.ShippedQTY = gFun.Thousands(decimal.Parse(dr["shipped_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                                        // The remaining quantity becomes the line quantity.
                                        // Example: order_qty 10, shipped_qty 4 gives UnShippedQTY
                                        // 6 and QTY 6.
                                        objGoodsChose.UnShippedQTY = gFun.Thousands(decimal.Parse(dr["order_qty"].ToString()) - decimal.Parse(dr["shipped_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                                        strQTY = objGoodsChose.UnShippedQTY;

                                        // The default warehouse is picked with code 10 and with
                                        // the rows loaded so far passed in.
                                        objGoodsChose.WarehouseID = WarehouseUtil.GetDefaultWarehouseID(10, mcolGoodsChose).ToString();

                                        objGoodsChose.SOID = dr["soid"].ToString();
                                        if (!(dr["so_no"] is DBNull))
                                        {
                                            objGoodsChose.SONo = dr["so_no"].ToString();
                                        }
                                        objGoodsChose.RowIDOfSODetail = dr["row_id"].ToString();
                                        break;
                                    case 10:
                                        // Rounded first. A return forces the quantity negative;
                                        // otherwise the stored sign is flipped. Examples: stored 3
                                        // as a return gives -3; stored -3 as a return stays -3;
                                        // stored -3 as a non-return gives 3.
                                        decSignQty = gFun.MyRound(decimal.Parse(dr["qty"].ToString()), gVar.SysPara.QtyDP);
                                        if (blnIsReturn)
                                        {
                                            decSignQty = -Math.Abs(decSignQty);
                                        }
                                        else
                                        {//纠正已经存在的负数错误
                                            decSignQty = -decSignQty;
                                        }
                                        strQTY = gFun.Thousands(decSignQty, gVar.SysPara.QtyDP);
                                        objGoodsChose.WarehouseID = dr["warehouse_id"].ToString();
                                        objGoodsChose.SOID = dr["soid"].ToString();
                                        if (!(dr["so_no"] is DBNull))
                                        {
                                            objGoodsChose.SONo = dr["so_no"].ToString();
                                        }
                                        objGoodsChose.RowIDOfSODetail = dr["row_id_of_so_detail"].ToString();
                                        break;

                                    case 105:
                                        // Uses the magnitude and then prefixes a minus sign for
                                        // returns. Example: stored -5 gives "5", and "-5" when
                                        // blnIsReturn is true.
                                        strQTY = gFun.Thousands(Math.Abs(decimal.Parse(dr["qty"].ToString())), gVar.SysPara.QtyDP).ToString();
                                        if (blnIsReturn)
                                        {
                                            strQTY = "-" + strQTY;
                                        }
                                        objGoodsChose.WarehouseID = dr["warehouse_id"].ToString();
                                        objGoodsChose.POID = dr["poid"].ToString();
                                        objGoodsChose.RowIDOfPODetail = dr["row_id_of_po_detail"].ToString();

                                        if (!(dr["po_no"] is DBNull))
                                        {
                                            objGoodsChose.PONo = dr["po_no"].ToString();
                                        }

                                        break;
                                    case 101:
                                        objGoodsChose.WarehouseID = dr["warehouse_id"].ToString();
                                        strQTY = gFun.Thousands(decimal.Parse(dr["qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                                        objGoodsChose.ShippedQTY = gFun.Thousands(decimal.Parse(dr["rec_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                                        objGoodsChose.UnShippedQTY = gFun.Thousands(decimal.Parse(dr["qty"].ToString()) - decimal.Parse(dr["rec_qty"].ToString()), gVar.SysPara.QtyDP).ToString();

                                        if (blnIsFromSO)
                                        {
                                            objGoodsChose.SONo = dr["so_no"].ToString();
                                            // A DBNull OrderQTY turns into an empty string through
                                            // ToString, so a missing source quantity leaves
                                            // OrderQTY unset instead of failing decimal.Parse.
                                            if (dr["OrderQTY"].ToString().Length > 0)
                                            {
                                                objGoodsChose.OrderQTY = gFun.Thousands(decimal.Parse(dr["OrderQTY"].ToString()), gVar.SysPara.QtyDP).ToString();
                                            }
                                            if (dr["SoShipDate"] is DBNull == false)
                                            {
                                                objGoodsChose.ShipDate = System.DateTime.Parse(dr["SoShipDate"].ToString());
                                            }
                                        }

                                        // Read whether or not blnIsFromSO is set, so po_detail.*
                                        // must carry row_id_of_so_detail for this msgId.
                                        objGoodsChose.RowIDOfSODetail = dr["row_id_of_so_detail"].ToString();
                                        break;
                                    case 108:
                                        // The remaining quantity becomes the line quantity.
                                        // Example: qty 10, rec_qty 3 gives OrderQTY 10, ShippedQTY
                                        // 3, UnShippedQTY 7 and QTY 7.
                                        objGoodsChose.OrderQTY = gFun.Thousands(decimal.Parse(dr["qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                                        objGoodsChose.ShippedQTY = gFun.Thousands(decimal.Parse(dr["rec_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                                        objGoodsChose.UnShippedQTY = gFun.Thousands(decimal.Parse(dr["qty"].ToString()) - decimal.Parse(dr["rec_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                                        strQTY = objGoodsChose.UnShippedQTY;


                                        objGoodsChose.WarehouseID = dr["warehouse_id"].ToString();
                                        // An empty or negative warehouse is replaced by the
                                        // default chosen with code 105. A non-numeric value makes
                                        // int.Parse throw, which ends the whole load.
                                        if (string.IsNullOrEmpty(objGoodsChose.WarehouseID) || int.Parse(objGoodsChose.WarehouseID) < 0)
                                        {//无仓库则取默认的入库仓库
                                            objGoodsChose.WarehouseID = WarehouseUtil.GetDefaultWarehouseID(105, mcolGoodsChose).ToString();
                                        }
                                        objGoodsChose.POID = dr["poid"].ToString();
                                        // The table here is po_detail, so its own row_id is the PO
                                        // line link.
                                        objGoodsChose.RowIDOfPODetail = dr["row_id"].ToString();
                                        if (!(dr["po_no"] is DBNull))
                                        {
                                            objGoodsChose.PONo = dr["po_no"].ToString();
                                        }

                                        break;
                                    default:
                                        // Reached by the internal stock-in and stock-out msgIds.
                                        // The quantity is stored as its magnitude. Example: -4
                                        // becomes 4.
                                        strQTY = gFun.Thousands(Math.Abs(decimal.Parse(dr["qty"].ToString())), gVar.SysPara.QtyDP).ToString();
                                        objGoodsChose.WarehouseID = dr["warehouse_id"].ToString();
                                        break;
                                }

                                // Every switch branch has set strQTY by this point. Amount
                                // calculations further on parse this QTY back to a decimal.
                                objGoodsChose.QTY = strQTY;
                                // For msgId 356 this unit price is later overwritten by the stock
                                // cost.
                                objGoodsChose.UnitPrice = gFun.Thousands(decimal.Parse(dr["unit_price"].ToString()), gVar.SysPara.PriceDP).ToString();

                                // Reads batch fields only when the batch join was added. An empty
                                // batch_id or batch_no becomes an empty string rather than null.
                                if (blnNeedShowBatchNo)
                                {
                                    objGoodsChose.BatchID = dr["batch_id"].ToString();
                                    objGoodsChose.BatchNo = dr["batch_no"].ToString();
                                    objGoodsChose.EnabledBatchNo = int.Parse(dr["enabled_batch_no"].ToString()) == 1;
                                    if (objGoodsChose.EnabledBatchNo == true)
                                    {
                                        if (gVar.SysPara.EnabledExpirationDate)
                                        {
                                            if (!(dr["expiration_date"] is DBNull))
                                            {
                                                objGoodsChose.ExpirationDate = Convert.ToDateTime(dr["expiration_date"].ToString());
                                            }

                                            // Read even when expiration_date is DBNull, in which
                                            // case the displayed date becomes an empty string.
                                            objGoodsChose.DisplayedExpirationDate = dr["displayed_expiration_date"].ToString();
                                        }
                                    }
                                }

                                switch (intDocCategory)
                                {
                                    // The discount rate is a percentage and Off is its complement.
                                    // Example: discount_rate 85 gives DiscountRate 85 and Off 15,
                                    // both formatted with 6 as the second argument.
                                    case 1:
                                        decimal decDiscountRate = decimal.Parse(dr["discount_rate"].ToString());
                                        //以前可能存储不规范
                                        if (decDiscountRate == 100.0M)
                                        {
                                            decDiscountRate = 100.0M;
                                        }
                                        objGoodsChose.DiscountRate = gFun.FormatDiscountRate(decDiscountRate, 6);
                                        objGoodsChose.Off = gFun.FormatDiscountRate(100 - decDiscountRate, 6);

                                        objGoodsChose.DiscPrice = gFun.Thousands(decimal.Parse(dr["price_after_discount"].ToString()), gVar.SysPara.PriceDP).ToString();
                                        objGoodsChose.TaxRate = gFun.Thousands(decimal.Parse(dr["tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString();
                                        objGoodsChose.Tax = gFun.Thousands(decimal.Parse(dr["tax"].ToString()), gVar.SysPara.AmountDP).ToString();
                                        objGoodsChose.TaxedPrice = gFun.Thousands(decimal.Parse(dr["taxed_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                                        objGoodsChose.TaxedDiscPrice = gFun.Thousands(decimal.Parse(dr["taxed_disc_price"].ToString()), gVar.SysPara.PriceDP).ToString();


                                        // For msgId 14 the stored amounts belong to the full
                                        // order, so they are recomputed from price times the
                                        // remaining QTY. Example: DiscPrice 2.50 and QTY 6 give
                                        // Amount 15.00.
                                        if (msgId == 14)//如果是从so里面转，则需要根据原单上订单的数量
                                        {
                                            objGoodsChose.Amount = gFun.Thousands(decimal.Parse(objGoodsChose.DiscPrice) * decimal.Parse(objGoodsChose.QTY), gVar.SysPara.AmountDP).ToString();
                                            objGoodsChose.TaxedAmount = gFun.Thousands(decimal.Parse(objGoodsChose.TaxedPrice) * decimal.Parse(objGoodsChose.QTY), gVar.SysPara.AmountDP).ToString();
                                        }
                                        else
                                        {
                                            objGoodsChose.Amount = gFun.Thousands(decimal.Parse(dr["amount"].ToString()), gVar.SysPara.AmountDP).ToString();
                                            objGoodsChose.TaxedAmount = gFun.Thousands(decimal.Parse(dr["taxed_amount"].ToString()), gVar.SysPara.AmountDP).ToString();
                                        }

                                        break;

                                    // This category carries no discount, so the rate is fixed at
                                    // 100 and Off at 0. The discounted prices are copied from the
                                    // undiscounted ones.
                                    case 2:
                                        //进销存没有折扣
                                        objGoodsChose.DiscountRate = "100";
                                        objGoodsChose.Off = "0";
                                        objGoodsChose.DiscPrice = objGoodsChose.UnitPrice;

                                        objGoodsChose.TaxRate = gFun.Thousands(decimal.Parse(dr["tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString();
                                        objGoodsChose.Tax = gFun.Thousands(decimal.Parse(dr["tax"].ToString()), gVar.SysPara.AmountDP).ToString();
                                        objGoodsChose.TaxedPrice = gFun.Thousands(decimal.Parse(dr["taxed_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                                        objGoodsChose.TaxedDiscPrice = objGoodsChose.TaxedPrice;

                                        // For msgId 108, amounts follow the remaining quantity,
                                        // not the stored one. Example: UnitPrice 4 and QTY 7 give
                                        // Amount 28.
                                        if (msgId == 108)//如果是从po里面转，则需要根据原单上订单的数量
                                        {
                                            objGoodsChose.Amount = gFun.Thousands(decimal.Parse(objGoodsChose.UnitPrice) * decimal.Parse(objGoodsChose.QTY), gVar.SysPara.AmountDP).ToString();
                                            objGoodsChose.TaxedAmount = gFun.Thousands(decimal.Parse(objGoodsChose.TaxedPrice) * decimal.Parse(objGoodsChose.QTY), gVar.SysPara.AmountDP).ToString();
                                        }
                                        else
                                        {
                                            objGoodsChose.Amount = gFun.Thousands(decimal.Parse(dr["amount"].ToString()), gVar.SysPara.AmountDP).ToString();
                                            objGoodsChose.TaxedAmount = gFun.Thousands(decimal.Parse(dr["taxed_amount"].ToString()), gVar.SysPara.AmountDP).ToString();
                                        }

                                        // Freight values are read only when these columns were
                                        // selected in the SELECT under the same condition.
                                        if (msgId == 105 && gVar.SysPara.EnabledShippingInPurchasing)//采购入库时，包含采购运费
                                        {
                                            objGoodsChose.UnitPriceFreight = gFun.Thousands(decimal.Parse(dr["unit_price_freight"].ToString()), gVar.SysPara.PriceDP);
                                            objGoodsChose.AmountFreight = gFun.Thousands(decimal.Parse(dr["amount_freight"].ToString()), gVar.SysPara.AmountDP);
                                            objGoodsChose.ShippingCompanyID = dr["shipping_company_id"].ToString();
                                            objGoodsChose.TrackingNo = dr["tracking_no"].ToString();
                                            objGoodsChose.PaidFreight = gFun.Thousands(decimal.Parse(dr["paid_freight"].ToString()), gVar.SysPara.AmountDP);
                                            objGoodsChose.SAIDFreight = dr["sa_id_freight"].ToString();
                                            if (gVar.SysPara.EnableMCurrencyPurchase)
                                            {
                                                // With multi-currency purchasing, the stored
                                                // shipping currency and rate are used. Otherwise the
                                                // primary currency with rate "1" is assumed.
                                                objGoodsChose.CurrencyIDShipping = int.Parse(dr["currency_id_shipping"].ToString());
                                                objGoodsChose.ExRateShipping = gFun.MyRound(decimal.Parse(dr["ex_rate_shipping"].ToString()), gVar.SysPara.ExchangeRateDP).ToString();

                                            }
                                            else
                                            {
                                                objGoodsChose.CurrencyIDShipping = gVar.PrimaryCurrency.CurrencyID;
                                                objGoodsChose.ExRateShipping = "1";
                                            }

                                        }
                                        break;

                                    // Stored amounts are kept as read, with no discount applied.
                                    case 3:
                                        //进销存没有折扣
                                        objGoodsChose.DiscountRate = "100";
                                        objGoodsChose.Off = "0";
                                        objGoodsChose.DiscPrice = objGoodsChose.UnitPrice;
                                        objGoodsChose.Amount = gFun.Thousands(decimal.Parse(dr["amount"].ToString()), gVar.SysPara.AmountDP).ToString();

                                        // For msgId 356, price and amount come from average cost
                                        // per small unit, scaled for big units. Example: cost 2
                                        // and conversion rate 12 give 24 per big unit; QTY 3 gives
                                        // Amount 72.
                                        if (msgId == 356)
                                        {//金额来自成本
                                            decimal decCost = decimal.Parse(dr["avg_unit_cost_su"].ToString());
                                            if (objGoodsChose.UsingSmallUnit == false)
                                            {
                                                decCost = decCost * objGoodsChose.UnitConversionRate;
                                            }

                                            objGoodsChose.UnitPrice = gFun.Thousands(decCost, gVar.SysPara.UnitCostDP).ToString();
                                            objGoodsChose.Amount = gFun.Thousands(decCost * decimal.Parse(objGoodsChose.QTY), gVar.SysPara.AmountDP).ToString();
                                        }

                                        break;

                                    default:
                                        break;
                                }

                                // Currency is applied after all amounts are final, so it sees the
                                // values computed above.
                                CurrencyClass.SetCurrencyToGoodsObject(intDocCategory, objGoodsChose, moCSCurreny);

                                // The row is added only after all fields are set, so observers of
                                // the collection see complete rows.
                                mcolGoodsChose.Add(objGoodsChose);
                            }
                        }
                    }
                }


                //这个函数，是在把所有记录加载到明显数值列表之后，重新计算明显值。
                //不用每加载一条明显值，就计算一次。
                //如果里面的rpid等为0或者null是没办法读取数据的，如采购单读取是否含税的字段是rpid，此时在报表里返回0则肯定错误。
                if (intDocCategory == 1 || intDocCategory == 2)
                {
                    // Runs once after all rows are loaded instead of per row. The tax-inclusive
                    // flag is read by msgId and document ID, and drives the displayed
                    // recomputation of every row.
                    int intIsTaxInclusive = await DispalyedPriceClass.GetIsTaxInclusiveFromDB(msgId, strDocID);

                    DispalyedPriceClass.UpdateAllDisplayedDataFromRealData(mcolGoodsChose, intIsTaxInclusive, intDocCategory);
                }

                success = true;
            }
            catch (Exception ex)
            {
                // Failures are shown to the user and the method returns false, leaving the
                // collections as far as they got.
                MessageBox.Show(ex.Message);
            }
            return success;
        }


        //深拷贝
        public static ObservableCollection<GoodsChoseClass> CopymcolGoodsChose(ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            // Deep copy by serializing the whole collection to memory and deserializing it back.
            // Every type in the graph must be marked serializable. On any error the message is
            // shown and null is returned. The 100-byte capacity is only an initial size; the
            // stream grows as needed.
            try
            {
                // Clone the whole collection 
                MemoryStream ms = new MemoryStream(100);
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, mcolGoodsChose);
                // The stream must be rewound after writing, or deserialization would start at the
                // end and read nothing.
                ms.Position = 0;
                return (ObservableCollection<GoodsChoseClass>)bf.Deserialize(ms);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }


        //深拷贝商品属性
        public static GoodsClass CopyGoods(GoodsClass oGoods)
        {
            // Same serialize-and-deserialize round trip as the collection copy, for one goods
            // object. It returns null on failure after showing the message.
            try
            {
                // Clone the whole object 
                MemoryStream ms = new MemoryStream(100);
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, oGoods);
                ms.Position = 0;
                return (GoodsClass)bf.Deserialize(ms);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }


        /// <summary>
        /// Joins non-null GoodsIDs with commas and no spaces. Example: IDs 5, null, 9 give "5,9";
        /// an empty collection gives "".
        /// </summary>
        public static string GetAllGoodsIDFromCollection(ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            int i;
            string ss = "";
            try
            {
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        // The separator goes in only once something has been written, so the
                        // result never starts with a comma.
                        if (ss.Length > 0)
                        {
                            ss += ",";
                        }

                        ss += mcolGoodsChose[i].GoodsID;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            };
            return ss;
        }


        //将币种加载到选择列表里
        public static async Task cboLoadCurrency(ComboBox cbo, bool blnAddVoidItem, string strDefaultCurrency = null)
        {
            // Builds the currency list query and hands it to cboLoadFromDB. The display text is
            // code, symbol, a dash and name, ordered by code.
            try
            {
                string strGetSQL;
                // concat_ws joins with spaces and skips NULL parts. Example: code USD, symbol $,
                // name Dollar give "USD $ - Dollar".
                strGetSQL = "select distinct row_id,concat_ws(' ',currency_code,currency_symbol,'-',currency_name) as text,currency_code,currency_symbol,ex_rate from currency "
                + " where owner_id=" + gVar.gstrOwnerID
                 + " order by currency_code asc ";

                await cboLoadFromDB(cbo, strGetSQL, blnAddVoidItem);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            };
        }


        public static async Task LoadAllCurrencySymbol(bool blnReload = false)
        {
            // Loads the distinct non-empty currency symbols for the owner into the shared
            // gVar.dtCurrencies. While that table is non-null, later calls do nothing, whatever
            // blnReload is.
            try
            {
                if (gVar.dtCurrencies == null)
                {
                    string strSQL;
                    strSQL = "select distinct currency_symbol from currency "
                        + " where owner_id=@owner_id"
                        + " and length(currency_symbol)>0";

                    gVar.dtCurrencies = await MySqlUtil.GetDataTableAsync(strSQL, null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            };
        }



        public static async Task<bool> IsCurrencySymbol(string str)
        {
            bool blnYes = false;
            try
            {
                // Null, empty and longer-than-5-character inputs return false before the symbol
                // cache is touched. Example: "USD$$$" has length 6 and is rejected.
                if (str == null)
                {
                    return false;
                }

                if (str.Length <= 0)
                {
                    return false;
                }

                if (str.Length > 5)
                {
                    return false;
                }

                // Loads the shared symbol table on first use, so callers need not call
                // LoadAllCurrencySymbol first.
                if (gVar.dtCurrencies == null)
                {
                    await LoadAllCurrencySymbol();
                }


                for (int i = 0; i < gVar.dtCurrencies.Rows.Count; i++)
                {
                    // string.Equals(string) is an ordinal, case-sensitive comparison, so only an
                    // exact symbol match counts.
                    if (str.Equals(gVar.dtCurrencies.Rows[i]["currency_symbol"].ToString()))
                    {
                        blnYes = true;

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            };

            return blnYes;
        }


        //采购入库前检查的-验证所有商品行是否已经选择出库仓库or入仓库
        public static bool IsAllWarehouseSelected(ObservableCollection<GoodsChoseClass> mcolGoodsChose, bool blnShowMsg = true)
        {
            // Rows with a null GoodsID are skipped. The first goods row with an empty or null
            // WarehouseID stops the check, optionally showing two language texts plus that row's
            // SN. True is returned only when all goods rows have a warehouse.
            bool blnYes = false;
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        if (mcolGoodsChose[i].WarehouseID == null || mcolGoodsChose[i].WarehouseID.Length <= 0)
                        {
                            if (blnShowMsg)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30052") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].SN);
                            }


                            return false;
                        }
                    }
                }
                blnYes = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            };
            return blnYes;
        }

        //是否可以使用库存预警功能..后续还可以增加除试用，软件版本类型之外的控制方法
        public static bool CanUseInventoryAlert()
        {
            // The system parameter must be on. Then an online trial always allows the feature, and
            // otherwise the license must be edition 5 or have CanUseInventoryAlert set to 1.
            bool blnYes = false;
            try
            {
                if (gVar.SysPara.EnabledInventoryAlert == false)
                {
                    return false;
                }

                if (gVar.gblnIsUsingOnlineTrial)
                {
                    blnYes = true;
                }
                else
                {//否则根据版本类型来进行判断
                    if (gVar.gLicense.EditionType == 5 || gVar.gLicense.CanUseInventoryAlert == 1)
                    {
                        blnYes = true;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnYes;
        }


        //是否可以使用含税价功能..后续还可以增加除试用，软件版本类型之外的控制方法
        public static bool CanUseTaxedPrice()
        {
            // Same gating as the inventory alert check: the parameter must be on, a trial allows
            // it, and otherwise edition 5 or the license's CanUseTaxedPrice flag of 1 is needed.
            bool blnYes = false;
            try
            {
                if (gVar.SysPara.EnabledSalesTaxedPrice == false)
                {
                    return false;
                }

                if (gVar.gblnIsUsingOnlineTrial)
                {
                    blnYes = true;
                }
                else
                {//否则根据版本类型来进行判断
                    if (gVar.gLicense.EditionType == 5 || gVar.gLicense.CanUseTaxedPrice == 1)
                    {
                        blnYes = true;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnYes;
        }

        //是否可以使用条码功能。
        public static bool CanUseBarcode()
        {
            // Stricter than the other checks: a trial allows barcodes only while it has not
            // expired, and a licensed install needs edition 5, with no per-feature flag.
            bool blnYes = false;
            try
            {
                if (gVar.SysPara.EnabledBarcode == false)
                {
                    return false;
                }

                if (gVar.gblnIsUsingOnlineTrial)
                {
                    if (gVar.gblnHasExpired == false)
                    {
                        blnYes = true;
                    }
                }
                else
                {//否则根据版本类型来进行判断
                    if (gVar.gLicense.EditionType == 5)
                    {
                        blnYes = true;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnYes;
        }

        //销售开单名称
        public static string GetSBName()
        {
            // Picks one of two language text IDs depending on whether the international build is
            // installed. It returns "" if reading the text throws.
            string strYes = "";
            try
            {
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    strYes = gFun.ReadTextFromLanguage("10820");
                }
                else
                {
                    strYes = gFun.ReadTextFromLanguage("20414");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strYes;
        }

        /// <summary>
        /// Runs inside the caller's transaction and joins the distinct sbid values for this rpid
        /// and owner with commas. Example: rows 12 and 15 give "12,15". No rows give "". On error
        /// the message is shown and whatever was built so far is returned.
        /// </summary>
        public static async Task<string> GetAllSbidFromRpid(MySqlTransaction tran, string strRpid)
        {
            string allSbid = "";
            try
            {
                DataTable dtAllRows = await MySqlUtil.GetDataTableAsync("select distinct sbid "
                                        + " from receive_payement_vs_invoice "
                                        + " where owner_id=@owner_id and rpid=@rpid", tran, null,
                                        new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                        new MySqlParameter("@rpid", strRpid));

                if (dtAllRows.Rows.Count == 0)
                {
                    return "";
                }

                for (int j = 0; j < dtAllRows.Rows.Count; j++)
                {
                    if (j > 0)
                    {
                        allSbid += ",";

                    }
                    allSbid += dtAllRows.Rows[j]["sbid"].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            };

            return allSbid;

        }
    }
}
