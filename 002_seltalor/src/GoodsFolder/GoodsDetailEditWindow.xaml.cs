/*
 * Edits the free-text detail of one goods item and saves it to goods_detail. The caller passes the
 * goods ID, a description shown in txtGoodsInfo, and the current detail text. Saving checks
 * whether a row exists for that goods ID, then updates it or inserts one with the current owner
 * ID, using query parameters throughout.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MySqlConnector;
using seltalor.Util;

namespace seltalor.GoodsFolder
{
    public partial class GoodsDetailEditWindow : Window
    {
        private string mstrGoodsID;
        private string mstrGoodsInfo;
        private string mstrDetail;

        public GoodsDetailEditWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Despite the name, this runs synchronously. Call it before showing the window, because
        /// btnSave_Click uses the stored goods ID.
        /// </summary>
        public void InitAsync(string strGoodsID, string strGoodsInfo, string strDetail)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                mstrGoodsID = strGoodsID;
                mstrGoodsInfo = strGoodsInfo;
                mstrDetail = strDetail;
                txtGoodsInfo.Text = mstrGoodsInfo;
                txtDetail.Text = mstrDetail;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Fits the window to the primary screen height minus 100 device-independent units.
            this.Height = SystemParameters.PrimaryScreenHeight - 100;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string strDetail;
            string strSql;

            try
            {
                // The text is trimmed, so leading and trailing whitespace is never stored.
                strDetail = txtDetail.Text.Trim();
                strSql = "select goods_id " +
                    " from goods_detail where goods_id=@goods_id";
                if (await MySqlUtil.ExistsAsync(strSql, null, null,
                    new MySqlParameter("@goods_id", mstrGoodsID)))
                {
                    strSql = "update goods_detail set " +
                        "detail=@detail" +
                        " where goods_id=@goods_id";
                }
                else
                {
                    strSql = "insert into goods_detail(goods_id,owner_id,detail) " +
                            "values(@goods_id,@owner_id,@detail)";
                }
                // Any non-negative count, including zero, counts as saved. The update statement
                // ignores @owner_id; only the insert uses it.
                if (await MySqlUtil.ExecuteNonQueryAsync(strSql, null, null,
                    new MySqlParameter("@goods_id", mstrGoodsID),
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                    new MySqlParameter("@detail", strDetail)) >= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    // Tells ShowBigPicMultiPics that the detail changed so it can reload.
                    ShowBigPicMultiPics.SetFlagRefreshDetail(true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
