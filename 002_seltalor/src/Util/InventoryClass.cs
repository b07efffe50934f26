/*
 * Computes stock figures for goods from MySQL, always limited to the owner in gVar.gstrOwnerID. It
 * returns the on-hand quantity in the small (base) unit as opening balance plus summed stock
 * movements, the quantity still due on purchase lines, and the latest unit cost, each as a
 * DataTable keyed by goods_id. UpdateFiledValueBetweenTwoDataTables merges such a table into
 * another by goods id as formatted text. ReadInventory and ConvertToLargeUnit build the display
 * text for one item, optionally split into large plus small units. The two ...ForChoseGoods
 * methods fill the stock text of selection rows and skip rows whose figure is still current for
 * their warehouse. Methods that accept tran or conn prefer the transaction's connection, then
 * conn, and only otherwise open their own. Most methods show errors in a message box and return an
 * empty table, null or blank text instead of throwing.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace seltalor.Util
{
    class InventoryClass
    {
        /// <summary>
        /// Returns one row per matching goods item with goods_id and inventory_qty_su, where
        /// inventory_qty_su is SUM(goods_initial.initial_qty) + SUM(stock_io.qty_small_unit)
        /// rounded to QtyDP decimals. The goods and category lists must arrive already
        /// parenthesised, e.g. "(3,7)". strAllBatchID is a bare comma list that is wrapped here.
        /// strWhereInitial and strWhereStockIO are raw SQL appended to the two subqueries, so they
        /// must start with AND. strNeedTrackInventory defaults to "1"; untracked goods are included
        /// only if it is passed as null or empty.
        /// </summary>
        public static async Task<DataTable> GetInventoryQtyInBaseUnit(string strWarehouseID = null, string strGoodsIDsWithBrackets = null,
            string strAllBatchID = null,string strWhereInitial = null, string strWhereStockIO = null, string strVoucherDate = null,
            string strAllCategoryIDWithBrackets=null,string strIsValid = null,string strNeedTrackInventory = "1",
            MySqlTransaction tran = null, MySqlConnection conn = null)
        {
            DataTable dt = new DataTable();

            MySqlConnection useConn = null;
            bool needDispose = false;
            try
            {
                // The transaction's own connection takes priority over conn, so the query runs
                // where the transaction lives. Only when neither is supplied is a connection
                // opened here, and needDispose records that.
                if (tran != null)
                {
                    useConn = tran.Connection;
                }
                else if (conn != null)
                {
                    useConn = conn;
                }
                else
                {
                    useConn = await MySqlUtil.GetOpenConnectionAsync();
                    needDispose = true;
                }
         
                string strOwnerID = gVar.gstrOwnerID;
                List<MySqlParameter> parameters = new List<MySqlParameter>();
                parameters.Add(new MySqlParameter("@owner_id", strOwnerID));
                string strWhereGoodsIDForGoodsInitial = "";
                string strWhereGoodsIDForGoods = "";
                // The outer query needs the goods-qualified column. The subqueries each read a
                // single table, so they use the bare goods_id form; stock_io reuses it because
                // that table also has goods_id.
                if(strGoodsIDsWithBrackets != null && strGoodsIDsWithBrackets.Length > 0)
                {
                    strWhereGoodsIDForGoods = " AND goods.goods_id IN " + strGoodsIDsWithBrackets; 
                    strWhereGoodsIDForGoodsInitial = " AND goods_id IN " + strGoodsIDsWithBrackets;
                }
                string strWhereCategory = "";
                if(strAllCategoryIDWithBrackets != null && strAllCategoryIDWithBrackets.Length > 0)
                {
                    strWhereCategory = " AND goods.category_id IN " + strAllCategoryIDWithBrackets;
                }

                // The warehouse filter goes into both subqueries, but the voucher-date cut-off
                // below applies only to stock_io. Opening balances therefore count in full
                // whatever date is given.
                string strWhereWarehouseIDForGoodsInitial = strWarehouseID != null ? " AND goods_initial.warehouse_id = @warehouse_id" : "";
                string strWhereWarehouseIDForStockIO = strWarehouseID != null ? " AND stock_io.warehouse_id = @warehouse_id" : "";
                if (strWarehouseID != null)
                {
                    parameters.Add(new MySqlParameter("@warehouse_id", strWarehouseID));
                }

                string strWhereVoucherDate = strVoucherDate != null ? " AND stock_io.voucher_date <= @voucher_date" : "";
                if (strVoucherDate != null)
                {
                    parameters.Add(new MySqlParameter("@voucher_date", strVoucherDate));
                }

                // A null or empty strIsValid adds no validity filter, so both valid and invalid
                // goods are returned.
                string strWhereIsValid = strIsValid != null && strIsValid.Length > 0 ?  " AND goods.is_valid = @is_valid" : "" ;
                if (strWhereIsValid.Length > 0)
                {
                    parameters.Add(new MySqlParameter("@is_valid", strIsValid));
                }

                string strWhereNeedTrackInventory = strNeedTrackInventory != null && strNeedTrackInventory.Length > 0 ? " AND goods.track_inventory = @track_inventory" : "";
                if (strWhereNeedTrackInventory.Length > 0)
                {
                    parameters.Add(new MySqlParameter("@track_inventory", strNeedTrackInventory));
                }

                string strWhereBatchID = "";
                if (strAllBatchID != null && strAllBatchID.Length > 0)
                {
                    // Example: "12,15" becomes " and batch_id in (12,15)", which is applied to
                    // both the opening-balance and the movement subquery.
                    strWhereBatchID = " and batch_id in (" + strAllBatchID + ")";
                }

                string strWhereInitial_ = "";
                if (strWhereInitial != null && strWhereInitial.Length > 0)
                {
                    strWhereInitial_ = strWhereInitial;
                }

                string strWhereIO = "";
                if (strWhereStockIO != null && strWhereStockIO.Length > 0)
                {
                    strWhereIO = strWhereStockIO;
                }
                // Both subqueries are LEFT JOINed to goods and wrapped in COALESCE, so an item
                // with no opening rows and no movements still appears with 0. Example: opening
                // balance 10 with movements +5 and -3 gives 12. The stock_io sum has no is_valid
                // condition unless strWhereStockIO supplies one.
                string strSql = "SELECT goods.goods_id, " +
                    "ROUND(COALESCE(init_tbl.total_init, 0) + " +
                    "COALESCE(tbl_io.total_io, 0), " + gVar.SysPara.QtyDP.ToString() + ") " +
                    "AS inventory_qty_su " +
                    "FROM goods " +
                    "LEFT JOIN " +
                    "(SELECT goods_id, SUM(initial_qty) AS total_init " +
                    "FROM goods_initial WHERE owner_id = @owner_id" +
                    strWhereGoodsIDForGoodsInitial +
                    strWhereWarehouseIDForGoodsInitial +
                    strWhereBatchID +
                    strWhereInitial_ +
                    " GROUP BY goods_id) " +
                    "AS init_tbl " +
                    "ON init_tbl.goods_id = goods.goods_id " +
                    "LEFT JOIN " +
                    "(SELECT goods_id, SUM(qty_small_unit) AS total_io " +
                    "FROM stock_io WHERE owner_id = @owner_id" +
                    strWhereGoodsIDForGoodsInitial +
                    strWhereWarehouseIDForStockIO +
                    strWhereVoucherDate +
                    strWhereBatchID +
                strWhereIO +
                    " GROUP BY goods_id) " +
                    "AS tbl_io ON tbl_io.goods_id = goods.goods_id " +
                    "WHERE goods.owner_id = @owner_id"
                    + strWhereNeedTrackInventory
                    + strWhereIsValid
                    + strWhereGoodsIDForGoods
                    + strWhereCategory;
                // Both tran and the chosen connection are passed, so the query takes part in the
                // caller's transaction when there is one.
                dt = await MySqlUtil.GetDataTableAsync(strSql, tran, useConn, parameters.ToArray());
            }
            catch (Exception ex)
            {
                // On failure the message is shown and the empty DataTable created at the start is
                // returned, so callers see zero rows rather than an exception.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // 仅释放当前方法创建的连接
                if (needDispose && useConn != null)
                    useConn.Dispose();
            }
            return dt;
        }


        /// <summary>
        /// Returns goods_id and in_transit_qty_su for every goods item with track_inventory = 1,
        /// and this filter cannot be switched off. For each po_detail line the remaining quantity
        /// is qty_small_unit minus rec_qty_small_unit, floored at 0 by GREATEST, then summed per
        /// goods item and rounded to QtyDP. Example: a line ordering 10 with 4 received and a line
        /// ordering 5 with 8 received give 6 + 0 = 6, so over-receipt on one line does not reduce
        /// another. No transaction or connection is passed on.
        /// </summary>
        public static async Task<DataTable> GetPurchaseInTransitQtyInBaseUnit(string strWarehouseID = null, string strGoodsIDsWithBrackets = null,
          string strVoucherDate = null, string strAllCategoryIDWithBrackets = null, string strIsValid = null)
        {
            DataTable dt = new DataTable();
            try
            {
                string strSql;
                string strOwnerID = gVar.gstrOwnerID;
                List<MySqlParameter> parameters = new List<MySqlParameter>();
                parameters.Add(new MySqlParameter("@owner_id", strOwnerID));
                string strWhereGoodsIDForGoods = "";
                if (strGoodsIDsWithBrackets != null && strGoodsIDsWithBrackets.Length>0)
                {
                    strWhereGoodsIDForGoods = " AND goods.goods_id IN " + strGoodsIDsWithBrackets;
                }
                string strWhereCategory = "";
                if (strAllCategoryIDWithBrackets != null && strAllCategoryIDWithBrackets.Length>0)
                {
                    strWhereCategory = " AND goods.category_id IN " + strAllCategoryIDWithBrackets;
                }
                string strWhereWarehouseIDForPODetail = strWarehouseID != null ? " AND po_detail.warehouse_id = @warehouse_id" : "";
                if (strWarehouseID != null)
                {
                    parameters.Add(new MySqlParameter("@warehouse_id", strWarehouseID));
                }

                string strWhereDate = strVoucherDate != null ? " AND po.voucher_date <= @voucher_date" : "";
                if (strVoucherDate != null)
                {
                    parameters.Add(new MySqlParameter("@voucher_date", strVoucherDate));
                }

                // Any non-null strIsValid adds the is_valid filter, even an empty one.
                string strWhereIsValid = strIsValid != null ? " AND goods.is_valid = @is_valid" : "";
                if (strIsValid != null)
                {
                    parameters.Add(new MySqlParameter("@is_valid", strIsValid));
                }

                strSql = "SELECT goods.goods_id,"+
                "ROUND(COALESCE(pd.total_qty_left, 0),"+gVar.SysPara.QtyDP.ToString()+") AS in_transit_qty_su" +
                "  FROM goods  " +
                " LEFT JOIN ( SELECT po_detail.goods_id, SUM(GREATEST(po_detail.qty_small_unit -"
                  + " po_detail.rec_qty_small_unit,0)) AS total_qty_left  FROM po_detail";
                // The po table is joined only when a date cut-off is needed, because the voucher
                // date is read from po. Without a date, every po_detail line of the owner counts.
                if(strWhereDate.Length > 0)
                {
                    strSql += " LEFT JOIN po ON po.poid = po_detail.poid ";
                }
                // The warehouse and date limits apply inside the subquery. Goods with no matching
                // lines come out as 0 through the LEFT JOIN and COALESCE.
                strSql += " WHERE po_detail.owner_id = @owner_id"
                    + strWhereWarehouseIDForPODetail
                    + strWhereDate
                  + " GROUP BY po_detail.goods_id" +
                ") AS pd ON goods.goods_id = pd.goods_id  WHERE goods.owner_id = @owner_id"
                + " AND goods.track_inventory = 1 "
                + strWhereIsValid
                + strWhereGoodsIDForGoods
                + strWhereCategory;
                // No transaction or connection is supplied, so this query never joins a caller's
                // transaction.
                dt = await MySqlUtil.GetDataTableAsync(strSql, null, null, parameters.ToArray());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Returns goods_id and unit_cost for every tracked goods item. The cost is the
        /// avg_unit_cost_su of the stock_io row with the latest voucher_date inside the warehouse
        /// and date limits, or goods.initial_unit_cost when no such row exists, rounded to
        /// UnitCostDP decimals. Example: movements with costs 3.1 at an earlier date and 3.4 at a
        /// later one yield 3.4, and an item with no movements yields its initial cost.
        /// </summary>
        public static async Task<DataTable> GetLatestUnitCostInBaseUnit(string strWarehouseID = null, string strGoodsIDsWithBrackets = null,
          string strVoucherDate = null, string strAllCategoryIDWithBrackets = null, string strIsValid = null)
        {
            // Starts as null, so on failure this method returns null rather than an empty table.
            // Callers must check before reading Rows.
            DataTable dt = null;
            try
            {
                string strOwnerID = gVar.gstrOwnerID;
                List<MySqlParameter> parameters = new List<MySqlParameter>();
                parameters.Add(new MySqlParameter("@owner_id", strOwnerID));
                string strWhereGoodsIDForGoods = "";
                if (strGoodsIDsWithBrackets != null && strGoodsIDsWithBrackets.Length > 0)
                {
                    strWhereGoodsIDForGoods = " AND goods.goods_id IN " + strGoodsIDsWithBrackets;
                }
                string strWhereCategory = "";
                if (strAllCategoryIDWithBrackets != null && strAllCategoryIDWithBrackets.Length > 0)
                {
                    strWhereCategory = " AND goods.category_id IN " + strAllCategoryIDWithBrackets;
                }
                string strWhereWarehouseIDForStockIO = strWarehouseID != null ? " AND stock_io.warehouse_id = @warehouse_id" : "";
                if (strWarehouseID != null)
                {
                    parameters.Add(new MySqlParameter("@warehouse_id", strWarehouseID));
                }

                string strWhereDate = strVoucherDate != null ? " AND stock_io.voucher_date <= @voucher_date" : "";
                if (strVoucherDate != null)
                {
                    parameters.Add(new MySqlParameter("@voucher_date", strVoucherDate));
                }

                // As in the in-transit query, any non-null strIsValid, empty included, adds the
                // filter.
                string strWhereIsValid = strIsValid != null ? " AND goods.is_valid = @is_valid" : "";
                if (strIsValid != null)
                {
                    parameters.Add(new MySqlParameter("@is_valid", strIsValid));
                }

                // The cost comes from a correlated subquery run once per goods row, and the
                // warehouse and date fragments are spliced into it so the latest row is picked
                // only within those limits.
                string strSql = "SELECT goods.goods_id,"+
                " round(IFNULL((SELECT stock_io.avg_unit_cost_su " +
                " FROM stock_io " +
                " WHERE stock_io.owner_id = @owner_id" +
                "  AND stock_io.goods_id = goods.goods_id " +
                strWhereWarehouseIDForStockIO+
                strWhereDate+
                " ORDER BY stock_io.voucher_date DESC LIMIT 1), " +
                "goods.initial_unit_cost),"+gVar.SysPara.UnitCostDP.ToString()+") as unit_cost" +
                " from goods " +
                " WHERE " +
                " goods.owner_id = @owner_id" +
                " AND goods.track_inventory = 1 "+
                strWhereIsValid +
                strWhereGoodsIDForGoods + 
                strWhereCategory;
                dt = await MySqlUtil.GetDataTableAsync(strSql, null, null, parameters.ToArray());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Copies one or two columns from dtFrom into dtToBeUpdated, matching rows on the integer
        /// column strFiledNameID. Values are written as text, either through gFun.Thousands with
        /// the given decimals or by plain conversion, so the target columns must accept strings.
        /// The target table is changed in place. Target rows whose id has no match in dtFrom are
        /// left as they were.
        /// </summary>
        public static void UpdateFiledValueBetweenTwoDataTables(ref DataTable dtToBeUpdated, DataTable dtFrom, string strFiledNameID,
            string strFiledNameOfFrom_1, string strFiledNameToBeUpdated_1,
            bool blnNeedFormatNumber_1 = false, int intDP_1 = 2,
            bool blnNeedToSetNAIfDonotNeedTrackInventory_1 = false,
            string strFiledNameOfFrom_2 = null,string strFiledNameToBeUpdated_2 = null,
            bool blnNeedFormatNumber_2 = false, int intDP_2 = 2)
        {
            string strFormattedNumber;
            // Builds a lookup from id to a single value, or to a (value1, value2) tuple when a
            // second source column is named. Source rows with a null id are dropped. The id column
            // must be typed int for Field<int>, and a duplicate id makes ToDictionary throw.
            var dictFrom = dtFrom.AsEnumerable()
                .Where(row => !row.IsNull(strFiledNameID)) // 过滤掉 DBNull
                .ToDictionary(
                row => row.Field<int>(strFiledNameID),
                row => {
                    if(strFiledNameOfFrom_2 != null && strFiledNameOfFrom_2.Length > 0)
                    {
                    // 两个都有，返回 Tuple
                    return Tuple.Create(row[strFiledNameOfFrom_1], row[strFiledNameOfFrom_2]);
                    }
                    else
                    {
                        return row[strFiledNameOfFrom_1];
                    }
                } 
            );
            foreach (DataRow dr in dtToBeUpdated.Rows)
            {
                // Target rows are not filtered for null ids, so every target row must hold a
                // non-null integer id or Field<int> throws.
                int goodsId = dr.Field<int>(strFiledNameID);
                // When requested and the table has a track_inventory column, a row whose value
                // parses to 0 gets "N/A" in each named target column and skips the lookup. A value
                // that does not parse falls through to the normal copy.
                if (blnNeedToSetNAIfDonotNeedTrackInventory_1 && dr.Table.Columns.Contains("track_inventory"))
                {
                    int needTrackInventory;
                    if (int.TryParse(dr["track_inventory"]?.ToString(), out needTrackInventory))
                    {
                        if (needTrackInventory == 0)
                        { 
                            dr[strFiledNameToBeUpdated_1] = "N/A";
                            if (!string.IsNullOrEmpty(strFiledNameToBeUpdated_2))
                            {
                                dr[strFiledNameToBeUpdated_2] = "N/A";

                            }
                            continue; // 跳过这一行
                        }
                    }
                }
                if (dictFrom.TryGetValue(goodsId, out var inventoryObj))
                {
                    // The dictionary's value type is object, so a type test tells the two-value
                    // case apart. Tuple.Create on two row indexer results produces Tuple<object,
                    // object>.
                    object val1 = inventoryObj;
                    object val2 = null;
                    // 判断是否是两个值
                    if (inventoryObj is Tuple<object, object> tuple)
                    {
                        val1 = tuple.Item1;
                        val2 = tuple.Item2;
                    }

                    // A DBNull value is not null and passes this test. Convert.ToString turns it
                    // into an empty string, while Convert.ToDecimal throws for it when formatting
                    // is requested.
                    if (val1 != null)
                    {
                        if (blnNeedFormatNumber_1)
                        {
                            strFormattedNumber = gFun.Thousands(System.Convert.ToDecimal(val1), intDP_1);
                        }
                        else
                        {
                            strFormattedNumber = System.Convert.ToString(val1);
                        }
                        dr[strFiledNameToBeUpdated_1] = strFormattedNumber;
                    }
                    // The second target is written only when a target name is given and the source
                    // supplied a second value. Naming a second target without a second source
                    // column writes nothing to it.
                    if (strFiledNameToBeUpdated_2 != null && strFiledNameToBeUpdated_2.Length>0
                        && val2 != null)
                    {
                        if (blnNeedFormatNumber_2)
                        {
                            strFormattedNumber = gFun.Thousands(System.Convert.ToDecimal(val2), intDP_2);
                        }
                        else
                        {
                            strFormattedNumber = System.Convert.ToString(val2);
                        }
                        dr[strFiledNameToBeUpdated_2] = strFormattedNumber;
                    }
                }
            }
        }

        /// <summary>
        /// Returns one goods item's on-hand quantity as display text: opening balance plus valid
        /// stock movements, optionally limited by warehouse, batch and end voucher date. The text
        /// is formatted to QtyDP decimals, or split into large and small units when
        /// blnIsUsingSmallUnit is false. A null strGoodsID returns null at once, and an error also
        /// leaves null. When no valid goods row matches, a zero quantity is formatted.
        /// </summary>
        public static async Task<string> ReadInventory(string strGoodsID, string strWarehouseID = null,
             bool blnIsUsingSmallUnit = true, string strEndDate = null, string strWhereForStockIO = null, string strBatchID = null,
             MySqlTransaction tran = null, MySqlConnection conn = null)
        {
            string strSmallUnitName = "";
            string strLargeUnitName = "";
            decimal decInventorySU = 0;
            decimal decConversionRate = 1;
            string strResult = null;          
            MySqlConnection useConn = null;
            bool needDispose = false;
            try
            {
                if (strGoodsID == null)
                {
                    return strResult;
                }

                // Same connection choice as GetInventoryQtyInBaseUnit: transaction first, then
                // conn, else a connection opened here and disposed in finally.
                if (tran != null)
                {
                    useConn = tran.Connection;
                }
                else if (conn != null)
                {
                    useConn = conn;
                }
                else
                {
                    useConn = await MySqlUtil.GetOpenConnectionAsync();
                    needDispose = true;
                }
                // MySQL does the summing and formatting itself. FORMAT rounds to QtyDP using the
                // locale from gFun.GetMySQLLocale(), and decimal.Parse below reads that text back
                // with the current culture's rules.
                string strSql = "select distinct goods.owner_id,goods.goods_id ,FORMAT(ifnull((select sum(goods_initial.initial_qty) from goods_initial  where  goods_initial.goods_id=goods.goods_id   and  goods_initial.owner_id=@owner_id";
                // Warehouse and batch conditions are added to both subqueries, so the opening
                // balance and the movements cover the same scope.
                if (strWarehouseID != null)
                {
                    strSql = strSql + " and warehouse_id=@warehouse_id";
                }
                if(strBatchID != null)
                {
                    strSql = strSql + " and batch_id=@batch_id";
                }
                // Only stock_io rows with is_valid = 1 are summed, and only these movements are
                // limited by the end date.
                strSql = strSql + " ),0) +ifnull((select sum(stock_io.qty_small_unit) from stock_io where stock_io.is_valid=1 and stock_io.goods_id=goods.goods_id  and  stock_io.owner_id=@owner_id";
                if (strWarehouseID != null)
                {
                    strSql = strSql + " and warehouse_id=@warehouse_id";
                }
                if (strBatchID != null)
                {
                    strSql = strSql + " and batch_id=@batch_id";
                }
                if (strEndDate != null)
                {
                    strSql = strSql + " and voucher_date<=@end_date";
                }
                // This is raw SQL placed inside the stock_io subquery before it closes, so it must
                // begin with AND.
                if(strWhereForStockIO != null)
                {
                    strSql += strWhereForStockIO;
                }
                strSql = strSql + "),0) ,"  + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ")  as  inventory_qty_su ";
                if (blnIsUsingSmallUnit == false)
                {
                    // Unit names and the conversion rate are fetched only for large-unit display,
                    // together with the two unit joins below.
                    strSql = strSql + ",goods.unit_conversion_rate,unit_s.unit_name as small_unit_name,unit_b.unit_name as large_unit_name ";
                }
                strSql = strSql + " from goods ";
                if (blnIsUsingSmallUnit == false)
                {
                    strSql = strSql + " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id  left join unit as unit_b on unit_b.unit_id=goods.big_unit_id ";
                }
                // Only valid goods are read. GROUP BY goods_id with the single @goods_id filter
                // yields at most one row.
                strSql = strSql + " where goods.owner_id=@owner_id and goods.is_valid =1  and goods_id =@goods_id group by goods.goods_id ";

                using (MySqlCommand cmd = new MySqlCommand(strSql, useConn))
                {
                    // CommandTimeout is in seconds.
                    cmd.CommandTimeout = 100;
                    // MySqlConnector requires a command on a connection with an open transaction
                    // to carry that transaction, so tran is attached explicitly.
                    if (tran != null)
                    {
                        cmd.Transaction = tran;
                    }
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                    if (strWarehouseID != null)
                    {
                        cmd.Parameters.AddWithValue("@warehouse_id", strWarehouseID);
                    }
                    if (strBatchID != null)
                    {
                        cmd.Parameters.AddWithValue("@batch_id", strBatchID);
                    }
                    if (strEndDate != null)
                    {
                        cmd.Parameters.AddWithValue("@end_date", strEndDate);
                    }
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            // The parsed quantity is rounded again to QtyDP with gFun.MyRound
                            // before display.
                            decInventorySU = gFun.MyRound(decimal.Parse(dr["inventory_qty_su"].ToString()), gVar.SysPara.QtyDP);
                            if (blnIsUsingSmallUnit == false)
                            {
                                // The rate is the number of small units per large unit, rounded to
                                // ConversationRateDP decimals. It defaults to 1 when small units
                                // are shown.
                                decConversionRate = gFun.MyRound(decimal.Parse(dr["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                                strSmallUnitName = dr["small_unit_name"].ToString();
                                strLargeUnitName = dr["large_unit_name"].ToString();
                            }
                        }
                    }
                }

                // Small-unit display formats the number alone, with no unit name added.
                if(blnIsUsingSmallUnit)
                {
                    strResult = gFun.Thousands(decInventorySU, gVar.SysPara.QtyDP);
                }
                else
                {
                    //按大单位显示
                    strResult = ConvertToLargeUnit(decInventorySU, decConversionRate, strSmallUnitName, strLargeUnitName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // 仅释放当前方法创建的连接
                if (needDispose && useConn != null)
                    useConn.Dispose();
            }
            return strResult;
        }

        /// <summary>
        /// Splits a small-unit quantity into whole large units and a small-unit remainder, using
        /// decConvertionRate small units per large unit. Example: with rate 12, 27 gives 2 large
        /// and 3 small, written with " + " between the parts, and 24 gives only the 2 large. A zero
        /// rate returns an empty string.
        /// </summary>
        public static string ConvertToLargeUnit(decimal decQtySU, decimal decConvertionRate, string strSmallUnitName, string strLargeUnitName)
        {
            string strResult = "";
            try
            {
                if (decConvertionRate != 0)
                {
                    decimal decDecimalPart;
                    // The cast truncates toward zero, and decimal % keeps the sign of the
                    // dividend. So -27 with rate 12 gives -2 large and -3 small.
                    int intIntegerPart = (int)(decQtySU / decConvertionRate);//大单位数
                    decDecimalPart = decQtySU % decConvertionRate;//小单位数
                    // An exact multiple, positive or negative, shows only the large-unit count.
                    if (decDecimalPart == 0)
                    {
                        strResult = gFun.Thousands((decimal)intIntegerPart, gVar.SysPara.QtyDP) + " " + strLargeUnitName;

                    }
                    else if (decDecimalPart > 0)
                    {
                        strResult = gFun.Thousands((decimal)intIntegerPart, gVar.SysPara.QtyDP) + " " + strLargeUnitName
                            + " + " + gFun.Thousands(decDecimalPart, gVar.SysPara.QtyDP).ToString()
                            + " " + strSmallUnitName;

                    }
                    else
                    {
                        //负数
                        if (intIntegerPart != 0)
                        {
                            // For a negative remainder the parts are joined by a space with no
                            // plus sign. Example: -5 with rate 12 has a large part of 0, which is
                            // dropped, so only "-5" and the small unit name remain.
                            strResult = gFun.Thousands((decimal)intIntegerPart, gVar.SysPara.QtyDP) + " " + strLargeUnitName + " ";

                        }
                        strResult = strResult + gFun.Thousands(decDecimalPart, gVar.SysPara.QtyDP).ToString()
                            + " " + strSmallUnitName;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        /// <summary>
        /// Reports whether colWarehouse already holds strWarehouseID, comparing as integers so "07"
        /// and "7" match. A non-numeric ID shows a message and returns false.
        /// </summary>
        private static bool ExistWarehouseID(ObservableCollection<WarehouseModel> colWarehouse, string strWarehouseID)
        {
            int i;
            bool ret = false;
            try
            {
                int intWarehouseID = int.Parse(strWarehouseID);
                for (i = 0; i < colWarehouse.Count; i++)
                {
                    if (int.Parse(colWarehouse[i].WarehouseID) == intWarehouseID)
                    {
                        ret = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Fills Inventory, InventorySmallUnit and BatchNoInventory on the selection rows in place,
        /// one warehouse at a time. It first gathers each distinct warehouse used by tracked rows.
        /// For each warehouse it then lists the goods ids (and batch ids) that need reading, runs
        /// one on-hand query for all of them, and writes the results to every row with that goods
        /// item and warehouse. With blnNeedRefreshInventory false, a row is read only when its
        /// figure is missing or was read for a different warehouse.
        /// </summary>
        public static async Task ReadAllInventoryForChoseGoods(ObservableCollection<GoodsChoseClass> mcolGoodsChose, bool blnNeedRefreshInventory, 
            string strWhereInitial = null, string strWhereStockIO = null, MySqlTransaction tran = null, MySqlConnection conn = null)
        {
            string strAllGoodsIDs = "";
            string strAllGoodsIDForBatchNo = "";
            string strAllBatchID = "";
            ObservableCollection<WarehouseModel> colWarehouse = new ObservableCollection<WarehouseModel>();

            int i;
            string strExpirationDate, strWarehouseID;
            bool blnNeedReadInventory, blnNeedReadInventoryForBatchNo;
            DataTable dt = null;
            // The wait cursor covers the whole run and is cleared in finally.
            Mouse.OverrideCursor = Cursors.Wait;
            MySqlConnection useConn = null;
            bool needDispose = false;
            try
            {
                // The chosen connection is passed to every per-warehouse query, so they all share
                // one connection and the caller's transaction.
                if (tran != null)
                {
                    useConn = tran.Connection;
                }
                else if (conn != null)
                {
                    useConn = conn;
                }
                else
                {
                    useConn = await MySqlUtil.GetOpenConnectionAsync();
                    needDispose = true;
                }
                //找出有仓库的商品,以及所有仓库，用于后面按仓库读取
                for (int intG = 0; intG < mcolGoodsChose.Count; intG++)
                {
                    if (mcolGoodsChose[intG].GoodsID != null)
                    {
                        if (mcolGoodsChose[intG].WarehouseID != null)
                        {
                            // ExistWarehouseID keeps each warehouse once, so a warehouse used by
                            // many rows is queried only once. Rows that do not track inventory
                            // never add a warehouse.
                            if (!ExistWarehouseID(colWarehouse, mcolGoodsChose[intG].WarehouseID))
                            {

                                if (mcolGoodsChose[intG].TrackInventory == 1)
                                {
                                    WarehouseModel md = new WarehouseModel();
                                    md.WarehouseID = mcolGoodsChose[intG].WarehouseID;
                                    md.WarehouseName = mcolGoodsChose[intG].WarehouseName;
                                    colWarehouse.Add(md);
                                }
                            }
                        }
                    }
                }

                //按仓库获取库存
                for (int intW = 0; intW < colWarehouse.Count; intW++)
                {
                    strWarehouseID = colWarehouse[intW].WarehouseID;
                    strAllGoodsIDs = "";
                    strAllGoodsIDForBatchNo = "";
                    strAllBatchID = "";
                    for (int intG = 0; intG < mcolGoodsChose.Count; intG++)
                    {
                        // Only tracked rows of the current warehouse are considered. IDs are
                        // compared as integers, so they must be numeric or int.Parse throws into
                        // the catch.
                        if (mcolGoodsChose[intG].GoodsID != null && mcolGoodsChose[intG].WarehouseID != null && mcolGoodsChose[intG].TrackInventory == 1
                            && int.Parse(mcolGoodsChose[intG].WarehouseID) == int.Parse(strWarehouseID))
                        {
                            if (blnNeedRefreshInventory)
                            {
                                blnNeedReadInventory = true;
                            }
                            else
                            {
                                blnNeedReadInventory = false;//默认不需要读取
                                if (mcolGoodsChose[intG].Inventory == null)
                                {
                                    blnNeedReadInventory = true;
                                }
                                else if (mcolGoodsChose[intG].WarehouseID != mcolGoodsChose[intG].WarehouseIDForInventory)
                                {
                                    blnNeedReadInventory = true;
                                }
                            }

                            if (blnNeedReadInventory)
                            {
                                // Example: goods 5 and 9 needing a read build "5,9", which is
                                // later wrapped as "(5,9)" for the IN list.
                                if (strAllGoodsIDs.Length > 0)
                                {
                                    strAllGoodsIDs = strAllGoodsIDs + ",";
                                }
                                strAllGoodsIDs = strAllGoodsIDs + mcolGoodsChose[intG].GoodsID;
                            }
                            blnNeedReadInventoryForBatchNo = false;
                            // A batch figure is read only when batch numbers are enabled
                            // system-wide and on the goods item, and the row carries a batch
                            // number.
                            if (gVar.SysPara.EnabledBatchNo && mcolGoodsChose[intG].EnabledBatchNo && mcolGoodsChose[intG].BatchNo != null)
                            {
                                if (blnNeedRefreshInventory)
                                {
                                    blnNeedReadInventoryForBatchNo = true;
                                }
                                else
                                {
                                    blnNeedReadInventoryForBatchNo = false;//默认不需要读取
                                    if (mcolGoodsChose[intG].BatchNoInventory == null)
                                    {
                                        blnNeedReadInventoryForBatchNo = true;
                                    }
                                    else if (mcolGoodsChose[intG].WarehouseID != mcolGoodsChose[intG].WarehouseIDForInventory)
                                    {
                                        blnNeedReadInventoryForBatchNo = true;
                                    }
                                }
                                if (blnNeedReadInventoryForBatchNo)
                                {
                                    if (strAllGoodsIDForBatchNo.Length > 0)
                                    {
                                        strAllGoodsIDForBatchNo = strAllGoodsIDForBatchNo + ",";
                                    }
                                    strAllGoodsIDForBatchNo = strAllGoodsIDForBatchNo + mcolGoodsChose[intG].GoodsID;
                                    if (strAllBatchID.Length > 0)
                                    {
                                        strAllBatchID = strAllBatchID + ",";
                                    }
                                    // A row with a batch number but no BatchID gets one from
                                    // sysFun.GetOrCreateBatchId inside tran. The expiration date
                                    // is passed only when expiration dates are enabled, and the ID
                                    // is stored on the row for later reads.
                                    if (mcolGoodsChose[intG].BatchID == null)
                                    {
                                        if (gVar.SysPara.EnabledExpirationDate)
                                        {
                                            strExpirationDate = gFun.FormatDate(mcolGoodsChose[intG].ExpirationDate);
                                        }
                                        else
                                        {
                                            strExpirationDate = "";
                                        }

                                        mcolGoodsChose[intG].BatchID = await sysFun.GetOrCreateBatchId(tran, mcolGoodsChose[intG].GoodsID, mcolGoodsChose[intG].BatchNo,
                                            true, strExpirationDate, mcolGoodsChose[intG].DisplayedExpirationDate);
                                        // If no batch ID is obtained the whole method returns at
                                        // once, leaving later warehouses unread; finally still
                                        // disposes an owned connection and resets the cursor.
                                        if (mcolGoodsChose[intG].BatchID == null)
                                        {
                                            return;
                                        }
                                    }
                                    // Batch IDs are appended in step with the batch goods list,
                                    // one per batch row, so the same ID can repeat. The loop below
                                    // removes repeats with Distinct.
                                    strAllBatchID = strAllBatchID + mcolGoodsChose[intG].BatchID;
                                }
                            }
                        }
                    }

                    // A warehouse with no goods needing a read issues no query.
                    if (strAllGoodsIDs.Length > 0)
                    {
                        strAllGoodsIDs = "(" + strAllGoodsIDs + ")";
                        if (strAllGoodsIDForBatchNo.Length > 0)
                        {
                            strAllGoodsIDForBatchNo = "(" + strAllGoodsIDForBatchNo + ")";
                        }

                        if (strAllGoodsIDs.Length > 0)
                        {
                            // The caller's extra SQL filters reach this on-hand query, and
                            // track_inventory is fixed to "1".
                            dt = await InventoryClass.GetInventoryQtyInBaseUnit(strWarehouseID, strAllGoodsIDs, null, strWhereInitial, strWhereStockIO,
                                 null,null,null,"1",tran,useConn);//获取所有商品的库存

                            if (dt.Rows.Count > 0)
                            {
                                //逐条更新到 DataGrid 中
                                for (i = 0; i < dt.Rows.Count; i++)
                                {
                                    // Each result row is applied to every selection row with that
                                    // goods item and warehouse, so repeated lines of one item all
                                    // get the same figure.
                                    int intGoodsID = int.Parse(dt.Rows[i]["goods_id"].ToString());
                                    for (int intG = 0; intG < mcolGoodsChose.Count; intG++)
                                    {
                                        if (mcolGoodsChose[intG].GoodsID != null && int.Parse(mcolGoodsChose[intG].GoodsID) == intGoodsID
                                            && mcolGoodsChose[intG].WarehouseID != null && int.Parse(mcolGoodsChose[intG].WarehouseID) == int.Parse(strWarehouseID))
                                        {
                                            decimal dec = decimal.Parse(dt.Rows[i]["inventory_qty_su"].ToString());
                                            // InventorySmallUnit keeps the plain base-unit number.
                                            // Inventory holds the text in the row's chosen unit.
                                            mcolGoodsChose[intG].InventorySmallUnit = dec.ToString();
                                            if (mcolGoodsChose[intG].UsingSmallUnit)
                                            {
                                                mcolGoodsChose[intG].Inventory = gFun.Thousands(dec, gVar.SysPara.QtyDP);
                                            }
                                            else
                                            {
                                                mcolGoodsChose[intG].Inventory = ConvertToLargeUnit(dec, mcolGoodsChose[intG].UnitConversionRate,
                                                    mcolGoodsChose[intG].SmallUnitName, mcolGoodsChose[intG].BigUnitName);
                                            }
                                            // Recording which warehouse the figure belongs to lets
                                            // a later call with blnNeedRefreshInventory false skip
                                            // this row until its warehouse changes.
                                            mcolGoodsChose[intG].WarehouseIDForInventory = strWarehouseID;
                                        }
                                    }
                                }
                            }
                            if (gVar.SysPara.EnabledBatchNo & strAllGoodsIDForBatchNo.Length > 0 && strAllBatchID.Length > 0)
                            {
                                // Each listed batch is read on its own, so a line gets only its
                                // own batch's figure.
                                foreach (string strBatchID in strAllBatchID.Split(',').Distinct())
                                {
                                // Example: batch IDs "4,4,6" query batch 4 once and batch 6 once,
                                // each over the goods list of all batch rows. Goods without that
                                // batch come back as 0, but only rows whose BatchID text equals
                                // the queried ID take the value. The caller's extra filters are
                                // not applied here.
                                dt = await InventoryClass.GetInventoryQtyInBaseUnit(strWarehouseID, strAllGoodsIDForBatchNo, strBatchID, 
                                    null,null,null,null,null,"1", tran,useConn);//获取所有商品的批次库存
                                if (dt.Rows.Count > 0)
                                {
                                    //逐条更新到 DataGrid 中
                                    for (i = 0; i < dt.Rows.Count; i++)
                                    {
                                        int intGoodsID = int.Parse(dt.Rows[i]["goods_id"].ToString());
                                        for (int intG = 0; intG < mcolGoodsChose.Count; intG++)
                                        {
                                            if (mcolGoodsChose[intG].GoodsID != null && int.Parse(mcolGoodsChose[intG].GoodsID) == intGoodsID
                                                && mcolGoodsChose[intG].WarehouseID != null && int.Parse(mcolGoodsChose[intG].WarehouseID) == int.Parse(strWarehouseID)
                                                && mcolGoodsChose[intG].BatchID?.ToString() == strBatchID)
                                            {
                                                decimal dec = decimal.Parse(dt.Rows[i]["inventory_qty_su"].ToString());
                                                if (mcolGoodsChose[intG].UsingSmallUnit)
                                                {
                                                    mcolGoodsChose[intG].BatchNoInventory = gFun.Thousands(dec, gVar.SysPara.QtyDP);
                                                }
                                                else
                                                {
                                                    mcolGoodsChose[intG].BatchNoInventory = ConvertToLargeUnit(dec, mcolGoodsChose[intG].UnitConversionRate,
                                                            mcolGoodsChose[intG].SmallUnitName, mcolGoodsChose[intG].BigUnitName);
                                                }
                                                mcolGoodsChose[intG].WarehouseIDForInventory = strWarehouseID;
                                            }
                                        }
                                    }
                                }
                                }

                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are shown and swallowed, so rows processed before the failure keep their
                // new figures.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // 仅释放当前方法创建的连接
                if (needDispose && useConn != null)
                    useConn.Dispose();
                // Reset in finally so neither an error nor the early return leaves the wait cursor
                // in place.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Refreshes one selection row. It reads the on-hand text through ReadInventory for the
        /// row's warehouse and unit choice, and the batch figure when batches apply, then records
        /// the warehouse the figures belong to. blnNeefRefreshData defaults to true, which forces
        /// both reads; with false a figure is read only when missing or taken from another
        /// warehouse. No transaction or connection is passed, so each read opens its own.
        /// </summary>
        public static async Task ReadInventoryForChoseGoods(GoodsChoseClass oGoods, bool blnNeefRefreshData = true)
        {
             bool blnNeedReadInventory = false;
            bool blnNeedReadBatchNoInventory = false;
            try
            {
                if (oGoods.TrackInventory ==1)
                {
                    if (oGoods.Inventory == null)
                    {
                        blnNeedReadInventory = true;
                    }
                    else if (oGoods.WarehouseIDForInventory != oGoods.WarehouseID)
                    {
                        blnNeedReadInventory = true;
                    }
                    if (blnNeedReadInventory || blnNeefRefreshData)
                    {
                        oGoods.Inventory = await InventoryClass.ReadInventory(oGoods.GoodsID, oGoods.WarehouseID, oGoods.UsingSmallUnit);
                    }
                }
                else
                {
                    // Untracked goods show "N/A", and the batch read below is skipped for them.
                    oGoods.Inventory = "N/A";
                }
                
                if(oGoods.TrackInventory == 1)
                {
                    // The batch read applies when the row has either a batch ID or a batch number.
                    if (gVar.SysPara.EnabledBatchNo & (oGoods.BatchID != null || oGoods.BatchNo != null))
                    {
                        if (oGoods.BatchNoInventory == null)
                        {
                            blnNeedReadBatchNoInventory = true;
                        }
                        else if (oGoods.WarehouseIDForInventory != oGoods.WarehouseID)
                        {
                            blnNeedReadBatchNoInventory = true;
                        }

                        if (blnNeedReadBatchNoInventory | blnNeefRefreshData)//读取批次库存
                        {
                            // A batch number without an ID is resolved through sysFun.GetBatchID
                            // and stored on the row before the read.
                            if (oGoods.BatchID == null && oGoods.BatchNo != null)
                            {
                                oGoods.BatchID = await sysFun.GetBatchID(oGoods.GoodsID, oGoods.BatchNo);
                            }
                            oGoods.BatchNoInventory = await InventoryClass.ReadInventory(oGoods.GoodsID, oGoods.WarehouseID, oGoods.UsingSmallUnit, null, null, oGoods.BatchID);
                        }
                    }
                }

                // The warehouse is stamped after both reads, so the checks above always compare
                // against the warehouse of the previous read.
                if (oGoods.WarehouseIDForInventory != oGoods.WarehouseID)
                {
                    oGoods.WarehouseIDForInventory = oGoods.WarehouseID;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }
}
