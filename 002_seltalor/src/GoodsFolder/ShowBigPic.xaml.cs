/*
 * Shows one goods item's large picture from the goods_pic table in a window titled with the item's
 * base info. Callers construct the window and await InitAsync with the goods ID before showing it.
 * InitAsync runs LoadDataAsync, which sizes the window, sets upload-button visibility, fetches the
 * title text and then the picture. The upload button opens a dialog and reloads the picture when
 * the shared gVar.NeedRefreshPic flag comes back set.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// ShowBigPic.xaml 的交互逻辑
    /// </summary>
    public partial class ShowBigPic : Window
    {
        /// <summary>
        /// Set by InitAsync and read by the loader and the upload handler, so InitAsync must run
        /// first.
        /// </summary>
        private string mstrGoodsID = "";
        /// <summary>
        /// Base info text, used as the window title and passed on to the upload dialog.
        /// </summary>
        private string mstrGoodsInfo = "";

        public ShowBigPic()
        {
            InitializeComponent();
        }

        public async Task InitAsync(string strGoodsID)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                mstrGoodsID = strGoodsID;
                await LoadDataAsync();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private async Task LoadDataAsync()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                InitCtrls();

                mstrGoodsInfo = await GoodsClass.GetProductBaseInfo(mstrGoodsID, false);
                this.Title = mstrGoodsInfo;

                await LoadPic(mstrGoodsID);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void InitCtrls()
        {
            // Caps the height at 100 px below the primary screen height so a tall image does not
            // push the window off screen.
            this.MaxHeight = SystemParameters.PrimaryScreenHeight - 100;

            // Upload is offered when either the goods-edit flag or the admin flag equals 1; any
            // other values hide the button.
            if (gVar.gUser.GoodsEdit == 1 || gVar.gUser.IsAdmin == 1)
            {
                btnUpload.Visibility = Visibility.Visible;
            }
            else
            {
                btnUpload.Visibility = Visibility.Collapsed;
            }
        }

        private async Task LoadPic(string strGoodsID)
        {
            string sql;

            try
            {
                // Only the first returned row is read; with no row the image is left as it was.
                sql = "select big_pic from goods_pic where goods_id=@goods_id";

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (var cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                        using (var dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                // A NULL blob shows an empty 500 by 500 square instead of a
                                // picture.
                                if (!(dr["big_pic"] is System.DBNull))
                                {
                                    byte[] bPic = (byte[])dr["big_pic"];

                                    gFun.ShowPicFromByteArray(this.imgPic, bPic);
                                }
                                else
                                {
                                    this.imgPic.Width = 500;
                                    this.imgPic.Height = this.imgPic.Width;
                                    this.imgPic.Source = null;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs even after an error; WPF applies a startup location only if it is set
                // before the window is shown.
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        private async void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleared first so that only the dialog can set it, which makes it mean a new
                // upload happened.
                gVar.NeedRefreshPic = false;
                UploadPicsWindow oWindow = new UploadPicsWindow();
                oWindow.Owner = Window.GetWindow(this);
                await oWindow.InitAsync(mstrGoodsID, mstrGoodsInfo);
                // Blocks until the upload window closes, so the flag is checked only after that.
                oWindow.ShowDialog();
                if (gVar.NeedRefreshPic)
                {
                    await LoadPic(mstrGoodsID);
                    gVar.NeedRefreshPic = false;
                    // Flags other goods views to refresh their pictures too.
                    gVar.NeedRefreshGoods_Goods = true;
                    gVar.NeedRefreshGoods_Popup = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
