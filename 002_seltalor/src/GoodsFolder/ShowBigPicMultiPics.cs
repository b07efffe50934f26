/*
 * Shows one product's pictures in a window: up to sixteen thumbnails from its goods_pic row, one
 * large picture area, and the product's description text from goods_detail. InitAsync runs the
 * setup in order: base info for the title, a fresh 16-slot cache, LoadAllPics for the thumbnails
 * and the first large picture, the description, and then the permission check that shows or hides
 * the editing buttons. The selection is a 1-based tag from 1 to 16 held in mintCurTag, kept
 * between mintMinTag and mintMaxTag, which are the lowest and highest thumbnails that hold a
 * picture. Clicking a border, or the back and forward images, moves the tag and calls ShowBigPic,
 * which queries the database only when the cache slot at tag minus 1 is not yet loaded. The upload
 * and edit buttons open modal dialogs and reload their part of the window afterwards when a
 * refresh flag was set while the dialog was open.
 */
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using seltalor.Util;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// ShowBigPicMultiPics.xaml 的交互逻辑
    /// </summary>
    public partial class ShowBigPicMultiPics : Window
    {
        /// <summary>
        /// Goods id passed to InitAsync; every later query and both dialogs use it.
        /// </summary>
        string mstrGoodsID;
        string mstrGoodsInfo;

        /// <summary>
        /// Tag (1 to 16) of the picture currently selected, or 0 when nothing is selected. The
        /// border click handler sets it directly, and the back and forward handlers step it by one.
        /// </summary>
        int mintCurTag;
        /// <summary>
        /// Highest thumbnail tag that held a picture on the last load. LoadAllPics only writes it
        /// when a picture is found, so a load that finds no pictures leaves the previous value in
        /// place.
        /// </summary>
        int mintMaxTag;
        /// <summary>
        /// Lowest thumbnail tag that held a picture, or 0 when none did. LoadAllPics resets it to 0
        /// before it scans the columns.
        /// </summary>
        int mintMinTag;
        /// <summary>
        /// Static, so a single value is shared by every instance of this window and can be set from
        /// outside through the public static setters below.
        /// </summary>
        static Boolean mblnNeedRefreshPics = false;
        static Boolean mblnNeedRefreshDetail = false;

        /// <summary>
        /// Cache of large pictures with one slot per tag; slot intTag - 1 belongs to tag intTag, so
        /// slot 0 holds tag 1. InitColBigPic must fill it before ShowBigPic or UpdateColBigPic
        /// index into it.
        /// </summary>
        private ObservableCollection<BigPicClass> mcolBigPic = new ObservableCollection<BigPicClass>();

        public ShowBigPicMultiPics()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets a wait cursor for the whole setup. The finally block restores it even when an
        /// exception is caught and shown in a message box.
        /// </summary>
        public async Task InitAsync(string strGoodsID)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                mstrGoodsID = strGoodsID;

                mstrGoodsInfo = await GoodsClass.GetProductBaseInfo(mstrGoodsID);
                Title = mstrGoodsInfo;
                txtGoodsInfo.Text = mstrGoodsInfo;

                // The cache is rebuilt before LoadAllPics because LoadAllPics writes the first
                // large picture into slot 0.
                InitColBigPic();
                await LoadAllPics(mstrGoodsID);
                // ShowProductDetail is async void and is not awaited, so the description may
                // appear after the finally block has already restored the cursor.
                ShowProductDetail(mstrGoodsID);

                Permission();
            }
            catch (Exception ec)
            {
                MessageBox.Show(ec.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Sizes the window to the primary screen height minus 100 device-independent pixels;
            // on a 1080-pixel-high screen the window becomes 980 high.
            this.Height = SystemParameters.PrimaryScreenHeight - 100;
        }
        /// <summary>
        /// Stores a large picture at a zero-based cache index and marks that slot loaded, so later
        /// ShowBigPic calls for the same tag skip the database. An index outside 0 to 15 throws,
        /// and the catch shows the message.
        /// </summary>
        private void UpdateColBigPic(byte[] arrayBigPic, int intIndex) 
        {
            try
            {
                mcolBigPic[intIndex].arrayBigPic = arrayBigPic;
                mcolBigPic[intIndex].IsLoaded = true;

            }
            catch (Exception ec)
            {
                MessageBox.Show(ec.Message);
            }
        }
        /// <summary>
        /// Clears the cache and adds 16 empty slots with ids 1 to 16, all marked not loaded.
        /// Calling it drops every cached picture, so the next view of each tag queries again.
        /// </summary>
        private void InitColBigPic() 
        {
            try
            {
                mcolBigPic.Clear();
                for(int i = 1;i <= 16; i++)
                {
                    BigPicClass temp = new BigPicClass();
                    temp.id = i;
                    temp.IsLoaded = false;
                    mcolBigPic.Add(temp);
                }
            }
            catch (Exception ec)
            {
                MessageBox.Show(ec.Message);
            }
        }
        //增加了对权限的检查：可上传图片、修改描述
        private void Permission()
        {
            // Either flag equal to 1 shows both the upload and the edit-description buttons; any
            // other pair of values collapses both.
            try
            {
                //显示操作区域
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsEdit == 1)
                {
                    btnUploadPic.Visibility = Visibility.Visible;
                    btnEditProductDetail.Visibility = Visibility.Visible;
                }
                else
                {
                    btnUploadPic.Visibility = Visibility.Collapsed;
                    btnEditProductDetail.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ec)
            {
                MessageBox.Show(ec.Message);
            }
        }
        /// <summary>
        /// Sets the shared static flag mblnNeedRefreshPics for every instance of this window.
        /// </summary>
        public static void SetFlagRefreshPics(Boolean blnNeedRefresh)
        {
            mblnNeedRefreshPics = blnNeedRefresh;
        }
        /// <summary>
        /// Sets the shared static flag that btnEditProductDetail_Click checks after its dialog
        /// closes to decide whether to reload the description.
        /// </summary>
        public static void SetFlagRefreshDetail(Boolean blnNeedRefresh)
        {
            mblnNeedRefreshDetail = blnNeedRefresh;
        }
        /// <summary>
        /// Loads the description for the goods id into txtProductDetail. The goods id is bound as a
        /// parameter, and any exception ends in a message box.
        /// </summary>
        private async void ShowProductDetail(string strGoodsID)
        {
            try
            {
                string strSql = "select detail from goods_detail where goods_id=@goods_id";
                txtProductDetail.Text = await MySqlUtil.GetSingleValueAsync(strSql, null, null, new MySqlParameter("@goods_id", strGoodsID));
            }
            catch (System.Exception ec)
            {
                MessageBox.Show(ec.Message);
            }
        }

        /// <summary>
        /// Searches upward from intCurTag to mintMaxTag for the first thumbnail whose Source is set
        /// and returns it, or null if none is found. Example: pictures at 2 and 5 and intCurTag 3
        /// give image 3 (empty), image 4 (empty), then image 5, which is returned.
        /// </summary>
        private Image GetNextAvailableSmallImage(int intCurTag)
        {
            int i;
            Image oImage = null;

            try
            {
                // When intCurTag is greater than mintMaxTag the loop never runs and null is
                // returned. A value outside 1 to 16 matches no case and keeps the image chosen in
                // the previous pass.
                for (i = intCurTag; i <= mintMaxTag; i++)
                {
                    switch (i)
                    {
                        case 1:
                            oImage = imgSmallPic1;
                            break;
                        case 2:
                            oImage = imgSmallPic2;
                            break;
                        case 3:
                            oImage = imgSmallPic3;
                            break;
                        case 4:
                            oImage = imgSmallPic4;
                            break;
                        case 5:
                            oImage = imgSmallPic5;
                            break;
                        case 6:
                            oImage = imgSmallPic6;
                            break;
                        case 7:
                            oImage = imgSmallPic7;
                            break;
                        case 8:
                            oImage = imgSmallPic8;
                            break;
                        case 9:
                            oImage = imgSmallPic9;
                            break;
                        case 10:
                            oImage = imgSmallPic10;
                            break;
                        case 11:
                            oImage = imgSmallPic11;
                            break;
                        case 12:
                            oImage = imgSmallPic12;
                            break;
                        case 13:
                            oImage = imgSmallPic13;
                            break;
                        case 14:
                            oImage = imgSmallPic14;
                            break;
                        case 15:
                            oImage = imgSmallPic15;
                            break;
                        case 16:
                            oImage = imgSmallPic16;
                            break;
                    }
                    if (oImage != null)
                    {
                        if (oImage.Source != null)
                        {
                            break;
                        }
                    }
                }

                // The loop can also end without a break, and then oImage is the last empty
                // thumbnail it checked; this check turns that case into null.
                if (oImage != null)
                {
                    if (oImage.Source == null)
                    {
                        oImage = null;
                    }
                }
            }
            catch (System.Exception ec)
            {
                MessageBox.Show(ec.Message);
            }

            return oImage;
        }
        /// <summary>
        /// Mirror of GetNextAvailableSmallImage. It searches downward from intCurTag to mintMinTag
        /// and returns the first thumbnail with a Source. Example: pictures at 2 and 5 and
        /// intCurTag 4 give image 4 (empty), image 3 (empty), then image 2.
        /// </summary>
        private Image GetPrevAvailableSmallImage(int intCurTag)
        {
            int i;
            Image oImage = null;

            try
            {
                // When intCurTag is below mintMinTag, for example mintMinTag 3 and intCurTag 2,
                // the loop does not run and null is returned.
                for (i = intCurTag; i >= mintMinTag; i--)
                {
                    switch (i)
                    {
                        case 1:
                            oImage = imgSmallPic1;
                            break;
                        case 2:
                            oImage = imgSmallPic2;
                            break;
                        case 3:
                            oImage = imgSmallPic3;
                            break;
                        case 4:
                            oImage = imgSmallPic4;
                            break;
                        case 5:
                            oImage = imgSmallPic5;
                            break;
                        case 6:
                            oImage = imgSmallPic6;
                            break;
                        case 7:
                            oImage = imgSmallPic7;
                            break;
                        case 8:
                            oImage = imgSmallPic8;
                            break;
                        case 9:
                            oImage = imgSmallPic9;
                            break;
                        case 10:
                            oImage = imgSmallPic10;
                            break;
                        case 11:
                            oImage = imgSmallPic11;
                            break;
                        case 12:
                            oImage = imgSmallPic12;
                            break;
                        case 13:
                            oImage = imgSmallPic13;
                            break;
                        case 14:
                            oImage = imgSmallPic14;
                            break;
                        case 15:
                            oImage = imgSmallPic15;
                            break;
                        case 16:
                            oImage = imgSmallPic16;
                            break;
                    }

                    if (oImage != null)
                    {
                        if (oImage.Source != null)
                        {
                            break;
                        }
                    }
                }

                // The same fallback as the upward search: if no break happened, the last empty
                // image checked is replaced by null.
                if (oImage != null)
                {
                    if (oImage.Source == null)
                    {
                        oImage = null;
                    }
                }
            }
            catch (System.Exception ec)
            {
                MessageBox.Show(ec.Message);
            }
            return oImage;
        }
        /// <summary>
        /// Reads the goods_pic row in a single query. It fills the thumbnails, records the lowest
        /// and highest tags that have a picture and the picture count, shows the first large
        /// picture, and then sets the visibility of the borders and the navigation panel from that
        /// count.
        /// </summary>
        private async Task LoadAllPics(string strGoodsID)
        {
            int intTotalPics = 0;
            string strFieldName;
            int i;
            Image oImage = null;
            Border oBorder = null;

            //先构造SQL
            string sql;

            try
            {
                //先初始化，用于记录范围
                mintMinTag = 0;

                // The first thumbnail column has no numeric suffix (small_pic, then small_pic2 to
                // small_pic16). Only big_pic is fetched here, because the other large pictures are
                // read one at a time in ShowBigPic.
                sql = "select small_pic,small_pic2,small_pic3,small_pic4,small_pic5,small_pic6,small_pic7,small_pic8,small_pic9,small_pic10,small_pic11,small_pic12,small_pic13,small_pic14,small_pic15,small_pic16,big_pic  from goods_pic where goods_id=@goods_id";

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@goods_id", strGoodsID);

                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                // With no big_pic the selection stays 0, and the first thumbnail
                                // that has a picture is shown after the reader is closed.
                                if (dr["big_pic"] is DBNull)
                                {
                                    imgBigPic.Source = null;
                                    mintCurTag = 0;
                                }
                                else
                                {
                                    // A stored big_pic selects tag 1, is displayed at once and
                                    // goes into cache slot 0, so tag 1 later loads without another
                                    // query.
                                    mintCurTag = 1;
                                    gFun.ShowPicFromByteArray(imgBigPic, (byte[])dr["big_pic"]);
                                    UpdateColBigPic((byte[])dr["big_pic"],0);
                                    ChangeBorderBrush(mintCurTag);
                                }

                                // Each pass maps i to the column name and to the matching
                                // thumbnail and border. If no row is returned this loop never runs
                                // and intTotalPics stays 0.
                                for (i = 1; i <= 16; i++)
                                {
                                    if (i == 1)
                                    {
                                        strFieldName = "small_pic";
                                    }
                                    else
                                    {
                                        strFieldName = "small_pic" + i.ToString();
                                    }

                                    switch (i)
                                    {
                                        case 1:
                                            oImage = imgSmallPic1;
                                            oBorder = bd1;
                                            break;
                                        case 2:
                                            oImage = imgSmallPic2;
                                            oBorder = bd2;
                                            break;
                                        case 3:
                                            oImage = imgSmallPic3;
                                            oBorder = bd3;
                                            break;
                                        case 4:
                                            oImage = imgSmallPic4;
                                            oBorder = bd4;
                                            break;
                                        case 5:
                                            oImage = imgSmallPic5;
                                            oBorder = bd5;
                                            break;
                                        case 6:
                                            oImage = imgSmallPic6;
                                            oBorder = bd6;
                                            break;
                                        case 7:
                                            oImage = imgSmallPic7;
                                            oBorder = bd7;
                                            break;
                                        case 8:
                                            oImage = imgSmallPic8;
                                            oBorder = bd8;
                                            break;
                                        case 9:
                                            oImage = imgSmallPic9;
                                            oBorder = bd9;
                                            break;
                                        case 10:
                                            oImage = imgSmallPic10;
                                            oBorder = bd10;
                                            break;
                                        case 11:
                                            oImage = imgSmallPic11;
                                            oBorder = bd11;
                                            break;
                                        case 12:
                                            oImage = imgSmallPic12;
                                            oBorder = bd12;
                                            break;
                                        case 13:
                                            oImage = imgSmallPic13;
                                            oBorder = bd13;
                                            break;
                                        case 14:
                                            oImage = imgSmallPic14;
                                            oBorder = bd14;
                                            break;
                                        case 15:
                                            oImage = imgSmallPic15;
                                            oBorder = bd15;
                                            break;
                                        case 16:
                                            oImage = imgSmallPic16;
                                            oBorder = bd16;
                                            break;
                                    }

                                    // An empty column clears its thumbnail and hides its border.
                                    // GetNext/GetPrevAvailableSmallImage rely on this null Source
                                    // to skip tags that have no picture.
                                    if (dr[strFieldName] is DBNull)
                                    {
                                        oImage.Source = null;
                                        oBorder.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        //有图片的话，总数加1
                                        intTotalPics = intTotalPics + 1;

                                        // Only the first picture found sets mintMinTag, and each
                                        // later one overwrites mintMaxTag. Example: pictures in
                                        // columns 3, 7 and 9 give min 3, max 9 and a total of 3.
                                        if (mintMinTag == 0)
                                        {
                                            mintMinTag = i;
                                        }

                                        //记录最大值
                                        mintMaxTag = i;

                                        oBorder.Visibility = Visibility.Visible;
                                        gFun.ShowPicFromByteArray(oImage, (byte[])dr[strFieldName]);
                                    }
                                }
                            }
                        }
                    }

                }

                // Example: no big_pic and thumbnails at 3 and 7 give mintCurTag 3. ShowCurPic(3,
                // true) then finds image 3 and loads big_pic3 through ShowBigPic.
                if (mintCurTag == 0)
                {
                    mintCurTag = mintMinTag;
                    if (mintCurTag > 0)
                    {
                        //有图片的话，显示第一张
                        await ShowCurPic(mintCurTag, true);
                    }
                }

                //无图片的话，全部隐藏
                if (intTotalPics == 0)
                {
                    // When no row was read, the column loop never ran, so this block is what hides
                    // all sixteen borders in that case.
                    bd1.Visibility = Visibility.Collapsed;
                    bd2.Visibility = Visibility.Collapsed;
                    bd3.Visibility = Visibility.Collapsed;
                    bd4.Visibility = Visibility.Collapsed;
                    bd5.Visibility = Visibility.Collapsed;
                    bd6.Visibility = Visibility.Collapsed;
                    bd7.Visibility = Visibility.Collapsed;
                    bd8.Visibility = Visibility.Collapsed;
                    bd9.Visibility = Visibility.Collapsed;
                    bd10.Visibility = Visibility.Collapsed;
                    bd11.Visibility = Visibility.Collapsed;
                    bd12.Visibility = Visibility.Collapsed;
                    bd13.Visibility = Visibility.Collapsed;
                    bd14.Visibility = Visibility.Collapsed;
                    bd15.Visibility = Visibility.Collapsed;
                    bd16.Visibility = Visibility.Collapsed;

                }

                //只有一张图片的话，就隐藏左右按钮
                if (intTotalPics <= 1)
                {
                    // The back and forward controls are in spPicOP, so they are hidden when there
                    // is at most one picture to step through.
                    spPicOP.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spPicOP.Visibility = Visibility.Visible;
                }
            }
            catch (System.Exception ec)
            {
                MessageBox.Show(ec.Message);
            }
        }
        /// <summary>
        /// Opens the description editor as a modal dialog and then reloads the description from the
        /// database if the shared detail flag is true.
        /// </summary>
        private void btnEditProductDetail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing the flag first means that only a true value set while the dialog is
                // open, or an earlier one that was never cleared, triggers the reload.
                seltalor.GoodsFolder.ShowBigPicMultiPics.SetFlagRefreshDetail(false);

                GoodsDetailEditWindow oWindow = new GoodsDetailEditWindow();
                // InitAsync is not awaited, so ShowDialog can start before the editor's own
                // initialization has finished.
                oWindow.InitAsync(mstrGoodsID, mstrGoodsInfo, txtProductDetail.Text);

                oWindow.ShowDialog();

                //刷新商品描述
                if (mblnNeedRefreshDetail)
                {
                    // ShowDialog blocks until the editor closes, so this check runs only after
                    // editing is done.
                    ShowProductDetail(mstrGoodsID);
                }
            }
            catch(Exception ec)
            {
                MessageBox.Show(ec.Message);
            }
        }
        private void imgSmallPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Highlights the border with tag intTag with a blue, 2-pixel outline and gives the other
        /// fifteen a gray, 1-pixel outline. A tag of 0 or one above 16 leaves every border gray.
        /// </summary>
        private void ChangeBorderBrush(int intTag)
        {
            try
            {
                int i;

                System.Drawing.Color myColor;

                myColor = System.Drawing.Color.Gray;
                // The System.Drawing colors are copied channel by channel into the WPF Color type
                // that SolidColorBrush requires.
                Brush shalowBrush = new SolidColorBrush(Color.FromArgb(myColor.A, myColor.R, myColor.G, myColor.B));

                myColor = System.Drawing.Color.Blue;
                Brush deepBrush = new SolidColorBrush(Color.FromArgb(myColor.A, myColor.R, myColor.G, myColor.B));

                // Both brushes are created once and shared by all sixteen borders in this call.
                for (i = 1; i <= 16; i++)
                {
                    if (i == intTag)
                    {
                        GetBolder(i).BorderBrush = deepBrush;
                        GetBolder(i).BorderThickness = new Thickness(2);
                    }
                    else
                    {
                        GetBolder(i).BorderBrush = shalowBrush;
                        GetBolder(i).BorderThickness = new Thickness(1);
                    }
                }
            }
            catch (System.Exception ec)
            {
                MessageBox.Show(ec.Message);
            }
        }
        /// <summary>
        /// Maps a tag from 1 to 16 to the border with the same number; any other value returns
        /// null.
        /// </summary>
        private Border GetBolder(int intTag)
        {

            Border oBorder = null;
            try
            {

                switch (intTag)
                {
                    case 1:
                        oBorder = bd1; break;
                    case 2:
                        oBorder = bd2; break;
                    case 3:
                        oBorder = bd3; break;
                    case 4:
                        oBorder = bd4; break;
                    case 5:
                        oBorder = bd5; break;
                    case 6:
                        oBorder = bd6; break;
                    case 7:
                        oBorder = bd7; break;
                    case 8:
                        oBorder = bd8; break;
                    case 9:
                        oBorder = bd9; break;
                    case 10:
                        oBorder = bd10; break;
                    case 11:
                        oBorder = bd11; break;
                    case 12:
                        oBorder = bd12; break;
                    case 13:
                        oBorder = bd13; break;
                    case 14:
                        oBorder = bd14; break;
                    case 15:
                        oBorder = bd15; break;
                    case 16:
                        oBorder = bd16; break;
                    default:
                        return null;
                }
            }
            catch (System.Exception ec)
            {
                MessageBox.Show(ec.Message);
            }
            return oBorder;
        }
        /// <summary>
        /// Handles a click on a thumbnail border. The border's Tag must parse as an integer from 1
        /// to 16; a Tag that does not parse throws, and the catch shows the message.
        /// </summary>
        private async void bd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                int rowIndex = Int32.Parse(((Border)sender).Tag.ToString());
                // The selection is set straight to the clicked tag with no check against
                // mintMinTag and mintMaxTag, because only borders that hold a picture are visible.
                mintCurTag = rowIndex;

                ChangeBorderBrush(rowIndex);

                //刷新图片
                await ShowBigPic(rowIndex);
            }
            catch(Exception ec)
            {
                MessageBox.Show(ec.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Steps the selection back by one and asks ShowCurPic to search downward from there. The
        /// return inside try still runs the finally block, so the cursor is restored at the first
        /// picture as well.
        /// </summary>
        private async void imgBackword_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (mintCurTag <= mintMinTag)
                {
                    return;
                }

                mintCurTag = mintCurTag - 1;

                // ShowCurPic does not write the tag it finds back into mintCurTag. Example:
                // pictures at 2 and 5 with the selection at 5 give mintCurTag 4 while picture 2 is
                // shown.
                await ShowCurPic(mintCurTag,false);
            }
            catch(Exception ec)
            {
                MessageBox.Show(ec.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Drops the cache reference, releasing the cached picture arrays once the window is
        /// closed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            mcolBigPic = null;
        }

        /// <summary>
        /// Steps the selection forward by one and searches upward from there. It does nothing once
        /// mintCurTag reaches mintMaxTag.
        /// </summary>
        private async void imgForword_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (mintCurTag >= mintMaxTag)
                {
                    return;
                }
                mintCurTag = mintCurTag + 1;

                await ShowCurPic(mintCurTag,true);
            }
            catch(Exception ec)
            {
                MessageBox.Show(ec.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Shows the nearest thumbnail that has a picture, searching from intTag in the chosen
        /// direction. Tags outside mintMinTag to mintMaxTag are ignored, and when no thumbnail is
        /// found the large picture and the border highlight stay unchanged.
        /// </summary>
        private async Task ShowCurPic(int intTag, Boolean blnForward)
        {

            Image oImage;

            try
            {
                if (intTag > mintMaxTag)
                {
                    return;
                }

                if (intTag < mintMinTag)
                {
                    return;
                }

                // True searches toward higher tags and false toward lower ones, so stepping over
                // empty slots moves in the same direction as the click.
                if (blnForward)
                {
                    oImage = GetNextAvailableSmallImage(intTag);
                }
                else
                {
                    oImage = GetPrevAvailableSmallImage(intTag);
                }

                if (oImage != null)
                {
                    //获取实际的tag
                    Int32 intNewTag = Int32.Parse(oImage.Tag.ToString());
                    // The tag comes from the Tag property of the thumbnail that was found, so this
                    // relies on each imgSmallPicN having N as its Tag.
                    await ShowBigPic(intNewTag);

                    // The highlight moves only after the large picture has been shown, and it goes
                    // to the tag found, not to intTag.
                    ChangeBorderBrush(intNewTag);
                }
            }
            catch (System.Exception ec)
            {
                MessageBox.Show(ec.Message);
            }
        }
        /// <summary>
        /// Shows the large picture for a tag from 1 to 16. It uses the cache when the slot is
        /// loaded and otherwise reads the single matching big_pic column and caches it; any other
        /// tag returns without a change.
        /// </summary>
        private async Task ShowBigPic(Int32 intTag)
        {

            //先构造SQL
            string sql;

            string strFiledName;

            try
            {

                // As with the thumbnails, tag 1 maps to big_pic with no suffix and tag N maps to
                // big_picN. The column name is always one of these literals, and the goods id is
                // bound as a parameter.
                switch (intTag)
                {
                    case 1:
                        strFiledName = "big_pic";
                        break;
                    case 2:
                        strFiledName = "big_pic2";
                        break;
                    case 3:
                        strFiledName = "big_pic3";
                        break;
                    case 4:
                        strFiledName = "big_pic4";
                        break;
                    case 5:
                        strFiledName = "big_pic5";
                        break;
                    case 6:
                        strFiledName = "big_pic6";
                        break;
                    case 7:
                        strFiledName = "big_pic7";
                        break;
                    case 8:
                        strFiledName = "big_pic8";
                        break;
                    case 9:
                        strFiledName = "big_pic9";
                        break;
                    case 10:
                        strFiledName = "big_pic10";
                        break;
                    case 11:
                        strFiledName = "big_pic11";
                        break;
                    case 12:
                        strFiledName = "big_pic12";
                        break;
                    case 13:
                        strFiledName = "big_pic13";
                        break;
                    case 14:
                        strFiledName = "big_pic14";
                        break;
                    case 15:
                        strFiledName = "big_pic15";
                        break;
                    case 16:
                        strFiledName = "big_pic16";
                        break;
                    default:
                        return;
                }

                // A cache hit returns here before a connection is opened. Example: tag 1 after
                // LoadAllPics found big_pic is served from slot 0.
                if (mcolBigPic[intTag-1].IsLoaded)
                {
                    gFun.ShowPicFromByteArray(imgBigPic, mcolBigPic[intTag - 1].arrayBigPic);
                    return;
                }

                sql = "select " + strFiledName + " from goods_pic where goods_id=@goods_id";

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@goods_id", mstrGoodsID);

                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                // An empty column clears the large picture but leaves the slot
                                // unloaded, so viewing that tag again queries the database again.
                                // If no row is returned, the current picture stays on screen.
                                if (!(dr[strFiledName] is DBNull))
                                {
                                    byte[] arrayBigPic;
                                    arrayBigPic = (byte[])dr[strFiledName];
                                    gFun.ShowPicFromByteArray(imgBigPic, arrayBigPic);

                                    UpdateColBigPic(arrayBigPic, intTag - 1);
                                }
                                else
                                {
                                    //没有图片
                                    imgBigPic.Source = null;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ec)
            {
                MessageBox.Show(ec.Message);
            }
        }
        /// <summary>
        /// Opens the upload dialog modally and, when the shared gVar.NeedRefreshPic flag is true
        /// after it closes, rebuilds this window's pictures and raises the two goods refresh flags.
        /// </summary>
        private async void btnUploadPic_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing the global flag first makes only a true value set during the dialog
                // count as a request to reload.
                gVar.NeedRefreshPic = false;

                UploadPicsWindow oWindow = new UploadPicsWindow();
                // Unlike the description editor, the upload window's InitAsync is awaited before
                // the dialog is shown.
                await oWindow.InitAsync(mstrGoodsID, mstrGoodsInfo);
                oWindow.ShowDialog();

                if (gVar.NeedRefreshPic)
                {
                    // The cache is rebuilt empty so every large picture is read again, then
                    // LoadAllPics refreshes the thumbnails and cache slot 0.
                    InitColBigPic();
                    await LoadAllPics(mstrGoodsID);
                    // The flag is cleared again after the reload, and the two goods flags are set
                    // so that other views reading them can refresh their own data.
                    gVar.NeedRefreshPic = false;
                    gVar.NeedRefreshGoods_Goods = true;
                    gVar.NeedRefreshGoods_Popup = true;
                }
            }
            catch (System.Exception ec)
            {
                MessageBox.Show(ec.Message);
            }
        }

        /// <summary>
        /// One cache slot. id holds 1 to 16 as set by InitColBigPic, IsLoaded is true only after
        /// UpdateColBigPic has stored a picture, and arrayBigPic holds the raw image bytes passed
        /// to gFun.ShowPicFromByteArray.
        /// </summary>
        public class BigPicClass
        {
            public int id;
            public bool IsLoaded;
            public byte[] arrayBigPic;
        }
    }
}
