/*
 * Loads per-owner delivery statuses and barcode numbering settings from MySQL into the shared gVar
 * state. The delivery-status table is cached across calls and bound to a WPF combo box. It is
 * reloaded only on request, when missing or empty, or when its row count no longer matches the
 * database. Both methods catch every exception and show its message in a message box instead of
 * propagating it.
 */
using System;
using System.Data;
using System.Windows.Controls;

namespace seltalor.Util
{
    partial class sysFun
    {
        public static async System.Threading.Tasks.Task cboLoadDeliveryStatus(int msgId, ComboBox cbo, bool blnRefershData = false)
        {
            // 运送状态
            String strOldValue = null;
            try
            {
                // When the feature is disabled, the combo box is left untouched.
                if (gVar.SysPara.EnabledDeliveryStatus == true)
                {// 启用了运送状态功能
                    if (blnRefershData == false)
                    {
                        if (gVar.dtblDeliveryStatus != null)
                        {
                            string _tblNum = await MySqlUtil.GetSingleValueAsync("select count(*) from delivery_status " +
                                                                 " where owner_id = @owner_id", null, null,
                                                                 new MySqlConnector.MySqlParameter("@owner_id", gVar.gstrOwnerID));
                            // A null or empty count result is treated as zero rows.
                            if (_tblNum == null || _tblNum.Length <= 0)
                            {
                                _tblNum = "0";
                            }
                            // The cache holds one extra blank row at index 0, so one is subtracted
                            // before comparing. For example, 5 database rows give 6 cached rows,
                            // and 6 - 1 = 5 means no reload.
                            if (gVar.dtblDeliveryStatus.Rows.Count - 1 != int.Parse(_tblNum))
                            {
                                blnRefershData = true;
                            }
                        }
                    }
                    if (blnRefershData == true || gVar.dtblDeliveryStatus == null || gVar.dtblDeliveryStatus.Rows.Count <= 0)
                    {
                        if (gVar.dtblDeliveryStatus != null)
                        {
                            gVar.dtblDeliveryStatus = null;
                        }
                        // Remember the current selection before ItemsSource is replaced, so it can
                        // be restored afterwards.
                        if (cbo.SelectedValue != null)
                        {
                            strOldValue = cbo.SelectedValue.ToString();
                        }
                        gVar.dtblDeliveryStatus = await MySqlUtil.GetDataTableAsync("select distinct row_id,note from delivery_status " +
                                                             " where owner_id=@owner_id order by row_id ", null, null,
                                                             new MySqlConnector.MySqlParameter("@owner_id", gVar.gstrOwnerID));
                        // 加入 空值                       
                        DataRow dr = gVar.dtblDeliveryStatus.NewRow();
                        // The blank row gives the combo box an empty choice, and it is the reason
                        // the count check subtracts one.
                        gVar.dtblDeliveryStatus.Rows.InsertAt(dr, 0);
                    }
                    cbo.ItemsSource = gVar.dtblDeliveryStatus.DefaultView;

                    if (strOldValue != null)
                    {
                        cbo.SelectedValue = strOldValue;
                    }
                    else
                    {
                        // With no previous selection, the saved value for this message id and user
                        // under DELIVERY_STATUS is used, with "-1" as the default.
                        cbo.SelectedValue = sysFun.ReadIniByMsgIDAndUser(msgId, "DELIVERY_STATUS", "-1");
                    }
                }
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show(exc.Message);
            }
        }

        public static async System.Threading.Tasks.Task LoadBarcodeParameters()
        {
            try
            {
                // Created only once, and its fields are then overwritten in place on each load.
                if (gVar.BarcodePara == null)
                {
                    gVar.BarcodePara = new BarcodeClass();
                }
                string sql = "select *  from max_barcode where owner_id=@owner_id";
                using (MySqlConnector.MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlConnector.MySqlCommand cmd = new MySqlConnector.MySqlCommand(sql, conn))
                    {
                        // CommandTimeout is in seconds.
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        using (MySqlConnector.MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            // Only the first matching row is read; if there is none, the earlier
                            // values stay unchanged.
                            if (await dr.ReadAsync())
                            {
                                // A NULL column becomes an empty string here, and int.Parse then
                                // throws, so the exception is shown by the catch below.
                                gVar.BarcodePara.prefix_type = int.Parse(dr["prefix_type"].ToString());
                                gVar.BarcodePara.len_of_barcode = int.Parse(dr["len_of_barcode"].ToString());
                                gVar.BarcodePara.max_number = int.Parse(dr["max_number"].ToString());
                                gVar.BarcodePara.fixed_prefix = dr["fixed_prefix"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show(exc.Message);
            }
        }
    }
}
