/*
 * Adds or edits one row of the warehouse table through a dialog. The caller builds the window,
 * awaits InitAsync with mode 1 (add) or 2 (edit), and then shows it. InitAsync stores the mode
 * that btnSave_Click branches on. In edit mode it also loads the row into the text boxes and
 * remembers the row's ID and original name. Saving requires a non-empty trimmed name that no other
 * warehouse of the current owner uses, then inserts or updates and sets gVar.NeedRefreshWarehouse
 * so the opener knows to reload. Load and save errors are caught and shown in a message box.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using seltalor.Util;
using MySqlConnector;

namespace seltalor.Settings
{
    public partial class WarehouseEditWindow : Window
    {
        /// <summary>
        /// ID of the warehouse being edited. It is set only in edit mode by InitAsync and is the
        /// key of the UPDATE.
        /// </summary>
        string mstrCurWarehouseID = null;
        /// <summary>
        /// Name as loaded from the database, so saving can skip the uniqueness query when the name
        /// has not changed.
        /// </summary>
        string mstrCurWarehouseName = null;

        /// <summary>
        /// 1 means add and 2 means edit. It stays -1 until InitAsync runs, and then saving does
        /// nothing because neither branch matches.
        /// </summary>
        int mintOpType = -1;

        public WarehouseEditWindow()
        {
            try
            {
                // Errors from building the XAML are shown instead of being thrown out of the
                // constructor.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Must be awaited before ShowDialog so the title, checkbox and fields are filled before
        /// the window appears. In add mode the checkbox is hidden because the insert does not write
        /// is_valid, so a new row takes the table's default.
        /// </summary>
        public async Task InitAsync(int intOpType, string strCurWarehouseID = null)
        {
            mintOpType = intOpType;
            if (mintOpType == 1)
            {
                // 增加
                Title = gFun.ReadTextFromLanguage("30010");
                this.chkInvalid.Visibility = Visibility.Collapsed;
            }
            else if (mintOpType == 2)
            {
                // 编辑
                Title = gFun.ReadTextFromLanguage("30011");
                mstrCurWarehouseID = strCurWarehouseID;
                // Loaded here rather than in a Loaded handler so the caller's await covers the
                // database read.
                await LoadCurWarehouseInfo(strCurWarehouseID);
            }
        }

        /// <summary>
        /// Reads only the first matching row. If no row matches, the fields stay empty and no
        /// message is shown.
        /// </summary>
        private async Task LoadCurWarehouseInfo(string strWarehouseID)
        {
            try
            {
                string sql = "select * from warehouse where warehouse_id=@warehouse_id";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    // Timeout in seconds for this query.
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@warehouse_id", strWarehouseID);
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            // A NULL in is_reserved or is_valid becomes an empty string, and
                            // int.Parse then throws into the catch below, leaving the text boxes
                            // after that point unfilled.
                            if (int.Parse(dr["is_reserved"].ToString()) == 1)
                            {
                                // 系统保留的  默认仓库
                                this.chkInvalid.IsChecked = false;
                                // A reserved warehouse cannot be disabled here: the box is cleared
                                // and hidden, so a later save writes is_valid=1.
                                this.chkInvalid.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                this.chkInvalid.Visibility = Visibility.Visible;
                                // The checkbox means disabled, so it is the inverse of is_valid: 1
                                // leaves it unchecked and any other value checks it.
                                if (int.Parse(dr["is_valid"].ToString()) == 1)
                                {
                                    this.chkInvalid.IsChecked = false;
                                }
                                else
                                {
                                    this.chkInvalid.IsChecked = true;
                                }
                            }

                            this.txtName.Text = dr["warehouse_name"].ToString();
                            this.mstrCurWarehouseName = dr["warehouse_name"].ToString();
                            this.txtContact.Text = dr["contact"].ToString();
                            this.txtTel.Text = dr["tel"].ToString();
                            this.txtAddr.Text = dr["address"].ToString();
                            this.txtRemark.Text = dr["remark"].ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// In add mode the dialog stays open after a successful insert and clears its fields, so
        /// another warehouse can be entered. In edit mode it stays open with the saved values still
        /// shown.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strValid;
                string strWarehouseName = null;
                // Optional fields are only trimmed, so empty input is stored as an empty string,
                // not NULL.
                string strContact = this.txtContact.Text.Trim().ToString();
                string strTel = this.txtTel.Text.Trim().ToString();
                string strAddr = this.txtAddr.Text.Trim().ToString();
                string strRemark = this.txtRemark.Text.Trim().ToString();

                #region 判断字段数据是否合法
                if (mintOpType == 1)
                {
                    strWarehouseName = this.txtName.Text.Trim().ToString();
                    // An empty name stops the save with a message before any database call.
                    if (strWarehouseName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30012"));
                        return;
                    }
                    // Names must be unique per owner. A row with the same owner_id and
                    // warehouse_name blocks the insert.
                    if (await MySqlUtil.ExistsAsync("select * from warehouse where owner_id=@owner_id and warehouse_name=@warehouse_name", null, null,
                        new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                        new MySqlParameter("@warehouse_name", strWarehouseName)))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30300"));
                        return;
                    }
                    // warehouse_id is not supplied, so the database generates it. Any affected-row
                    // count above zero counts as success.
                    if (await MySqlUtil.ExecuteNonQueryAsync("insert into warehouse(owner_id,warehouse_name,contact,tel,address,remark) values(@owner_id,@warehouse_name,@contact,@tel,@address,@remark)", null, null,
                        new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                        new MySqlParameter("@warehouse_name", strWarehouseName),
                        new MySqlParameter("@contact", strContact),
                        new MySqlParameter("@tel", strTel),
                        new MySqlParameter("@address", strAddr),
                        new MySqlParameter("@remark", strRemark)) > 0)
                    {
                        // Read by the opening window after ShowDialog returns to decide whether to
                        // reload its list.
                        gVar.NeedRefreshWarehouse = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));

                        // After clearing, pressing save again stops at the empty-name check
                        // instead of inserting again.
                        this.txtName.Text = "";
                        this.txtContact.Text = "";
                        this.txtTel.Text = "";
                        this.txtAddr.Text = "";
                        this.txtRemark.Text = "";
                    }
                }
                else if (mintOpType == 2)
                {
                    strWarehouseName = this.txtName.Text.Trim().ToString();
                    if (strWarehouseName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30301"));
                        return;
                    }
                    // When the name is unchanged the check is skipped, because the row would match
                    // itself. string.Equals is ordinal and case-sensitive, so a case-only rename
                    // still runs the query, and whether that finds this same row depends on the
                    // column's collation.
                    if (!strWarehouseName.Equals(mstrCurWarehouseName))
                    {
                        if (await MySqlUtil.ExistsAsync("select * from warehouse where owner_id=@owner_id and warehouse_name=@warehouse_name", null, null,
                            new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                            new MySqlParameter("@warehouse_name", strWarehouseName)))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30300"));
                            return;
                        }
                    }

                    // IsChecked is a nullable bool, so only false maps to "1". Checked, or an
                    // indeterminate null, writes "0".
                    if (this.chkInvalid.IsChecked == false)
                    {
                        strValid = "1";
                    }
                    else
                    {
                        strValid = "0";
                    }
                    // strValid can only be "1" or "0" and is placed in the SQL text, while every
                    // other value goes as a parameter. If no row is affected, no message appears
                    // and the refresh flag is left as it was.
                    if (await MySqlUtil.ExecuteNonQueryAsync("update warehouse set warehouse_name=@warehouse_name,contact=@contact,tel=@tel,address=@address,remark=@remark,is_valid=" + strValid + " where warehouse_id=@warehouse_id", null, null,
                        new MySqlParameter("@warehouse_name", strWarehouseName),
                        new MySqlParameter("@contact", strContact),
                        new MySqlParameter("@tel", strTel),
                        new MySqlParameter("@address", strAddr),
                        new MySqlParameter("@remark", strRemark),
                        new MySqlParameter("@warehouse_id", mstrCurWarehouseID)) > 0)
                    {
                        gVar.NeedRefreshWarehouse = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }
                }

                #endregion
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
    }
}
