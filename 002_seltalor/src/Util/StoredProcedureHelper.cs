/*
 * Runs two MySQL stored procedures that take the same parameter set and returns their result rows
 * as a DataTable. Each call gets an open connection from MySqlUtil and always scopes the query to
 * gVar.gstrOwnerID. It maps each null or empty filter to DBNull so that the procedure receives SQL
 * NULL. Failures are shown in a message box and the table is returned as it stands, so callers
 * cannot tell an error from an empty result.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using MySqlConnector;

namespace seltalor.Util
{
    public class StoredProcedureHelper
    {

        // 重新计算指定ID列表的库存数量（加权平均单价）方法1：传null，表示重算所有商品
        public static async Task<DataTable> CalcInventoryQtySU(
   string? strWarehouseID = null,
   string? strVoucherDate = null,
   string? strGoodsIds = null,   // 新增参数
   int? intIsValid = null,
   int? intDecimals = null)
        {
            DataTable dt = new DataTable();
            try
            {
                // The connection's lifetime is left to MySqlUtil; only the command and adapter are
                // disposed in this method.
                var conn = await MySqlUtil.GetOpenConnectionAsync();
                using var cmd = new MySqlCommand("calc_inventory_qty_su", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                // CommandTimeout is in seconds, so the procedure may run for up to 100 seconds.
                cmd.CommandTimeout = 100;

                // int.Parse throws on a non-numeric owner ID. That happens before Fill, so the
                // catch below shows the message and an empty table comes back.
                cmd.Parameters.AddWithValue("@p_owner_id", int.Parse(gVar.gstrOwnerID));
                // A non-empty warehouse ID must parse as an int; both null and "" become NULL.
                cmd.Parameters.AddWithValue("@p_warehouse_id",
                    string.IsNullOrEmpty(strWarehouseID) ? DBNull.Value : (object)int.Parse(strWarehouseID));
                cmd.Parameters.AddWithValue("@p_voucher_date",
                    string.IsNullOrEmpty(strVoucherDate) ? DBNull.Value : (object)strVoucherDate);

                // 新增：商品ID列表（传 null 或空 => 表示所有商品）
                cmd.Parameters.AddWithValue("@p_goods_ids",
                    string.IsNullOrEmpty(strGoodsIds) ? DBNull.Value : (object)strGoodsIds);

                // Unlike the string filters, 0 is passed through as 0; only a missing value
                // becomes NULL.
                cmd.Parameters.AddWithValue("@p_is_valid", intIsValid.HasValue ? (object)intIsValid.Value : DBNull.Value);
                // Decimals default to 2: null gives 2, and 4 gives 4.
                cmd.Parameters.AddWithValue("@p_decimals", intDecimals ?? 2);

                using (var adapter = new MySqlDataAdapter(cmd))
                {
                    // Fill runs the procedure and loads its first result set into dt.
                    adapter.Fill(dt);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Takes the same parameters with the same NULL mapping and defaults as CalcInventoryQtySU,
        /// but calls calc_purchase_in_transit_qty.
        /// </summary>
        public static async Task<DataTable> CalcPurchaseInTransitQtySU(
string? strWarehouseID = null,
string? strVoucherDate = null,
string? strGoodsIds = null,   // 新增参数
int? intIsValid = null,
int? intDecimals = null)
        {
            DataTable dt = new DataTable();
            try
            {
                var conn = await MySqlUtil.GetOpenConnectionAsync();
                using var cmd = new MySqlCommand("calc_purchase_in_transit_qty", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 100;

                cmd.Parameters.AddWithValue("@p_owner_id", int.Parse(gVar.gstrOwnerID));
                cmd.Parameters.AddWithValue("@p_warehouse_id",
                    string.IsNullOrEmpty(strWarehouseID) ? DBNull.Value : (object)int.Parse(strWarehouseID));
                cmd.Parameters.AddWithValue("@p_voucher_date",
                    string.IsNullOrEmpty(strVoucherDate) ? DBNull.Value : (object)strVoucherDate);

                // 新增：商品ID列表（传 null 或空 => 表示所有商品）
                cmd.Parameters.AddWithValue("@p_goods_ids",
                    string.IsNullOrEmpty(strGoodsIds) ? DBNull.Value : (object)strGoodsIds);

                cmd.Parameters.AddWithValue("@p_is_valid", intIsValid.HasValue ? (object)intIsValid.Value : DBNull.Value);
                cmd.Parameters.AddWithValue("@p_decimals", intDecimals ?? 2);

                using (var adapter = new MySqlDataAdapter(cmd))
                {
                    adapter.Fill(dt);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return dt;
        }
    }
}
