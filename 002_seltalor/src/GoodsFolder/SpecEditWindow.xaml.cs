/*
 * Modal dialog that adds a value to a type or renames an existing value in goods_spec. InitAsync
 * must run before ShowDialog, because it sets the mode (1 for add, 2 for rename) and the IDs that
 * the save uses. Saving trims the name, rejects an empty name or one already used in the same
 * type, writes the row, and sets the refresh flags that the calling window reads after the dialog
 * closes.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Windows;

namespace seltalor.GoodsFolder
{
    public partial class SpecEditWindow : Window
    {
        /// <summary>
        /// -1 until InitAsync runs; with any value other than 1 or 2, a save matches neither branch
        /// and does nothing.
        /// </summary>
        private int mintOpType = -1;
        private string mstrCurTypeID;

        public SpecEditWindow()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Stores the mode and type ID and shows the type name; in mode 2 it also keeps the value
        /// ID and the current name, which the save compares against.
        /// </summary>
        public void InitAsync(int intOpType, string strTypeID, string strTypeName,
            string strSpecID = null, string strSpecName = null)
        {
            mintOpType = intOpType;
            mstrCurTypeID = strTypeID;
            txtAttribute.Text = strTypeName;
            if (mintOpType == 1)
            {
                Title = gFun.ReadTextFromLanguage("10064");//新增规格
            }
            else if (mintOpType == 2)
            {
                mstrCurSpecID = strSpecID;
                mstrOldstrSpecName = strSpecName;
                Title = gFun.ReadTextFromLanguage("10254");//修改规格
                txtName.Text = strSpecName;
            }
        }

        private string mstrCurSpecID;
        private string mstrOldstrSpecName;
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strName = null;
                // Add mode: on success the name box is cleared and the dialog stays open for the
                // next entry.
                if (mintOpType == 1)
                {
                    strName = txtName.Text.Trim().ToString();
                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30012")); //请输入规格
                        return;
                    }
                    // The duplicate check is per type: the same name may exist under a different
                    // spec_type_id.
                    if (await MySqlUtil.ExistsAsync("select * from goods_spec where spec_type_id=@spec_type_id and spec_name=@spec_name", null, null,
                        new MySqlParameter("@spec_type_id", mstrCurTypeID), new MySqlParameter("@spec_name", strName)))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30013")); //该记录已存在
                        return;
                    }
                    if (await MySqlUtil.ExecuteNonQueryAsync("insert into goods_spec(spec_type_id,spec_name,owner_id) values(@spec_type_id,@spec_name,@owner_id)", null, null,
                        new MySqlParameter("@spec_type_id", mstrCurTypeID), new MySqlParameter("@spec_name", strName),
                        new MySqlParameter("@owner_id", gVar.gstrOwnerID)) > 0)
                    {
                        gVar.NeedRefreshSpec_MultiSpec = true;
                        gVar.NeedRefreshSpec_GoodsEdit = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                        txtName.Text = "";
                    }
                }
                else if (mintOpType == 2)
                {
                    strName = txtName.Text.Trim().ToString();
                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30012")); //请输入规格
                        return;
                    }
                    // An unchanged name shows a message and skips the database.
                    if (mstrOldstrSpecName.CompareTo(strName) == 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30055"));
                        return;
                    }
                    // The spec_id!=@spec_id condition excludes the row being renamed, so only
                    // another value of the same type with that name counts as a duplicate.
                    if (await MySqlUtil.ExistsAsync("select * from goods_spec where spec_type_id=@spec_type_id and spec_name=@spec_name and spec_id!=@spec_id", null, null,
                        new MySqlParameter("@spec_type_id", mstrCurTypeID), new MySqlParameter("@spec_name", strName),
                        new MySqlParameter("@spec_id", mstrCurSpecID)))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30013")); //该记录已存在
                        return;
                    }
                    if (await MySqlUtil.ExecuteNonQueryAsync("update goods_spec set spec_name=@spec_name where spec_id=@spec_id", null, null,
                        new MySqlParameter("@spec_name", strName), new MySqlParameter("@spec_id", mstrCurSpecID)) > 0)
                    {
                        gVar.NeedRefreshSpec_MultiSpec = true;
                        gVar.NeedRefreshSpec_GoodsEdit = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
