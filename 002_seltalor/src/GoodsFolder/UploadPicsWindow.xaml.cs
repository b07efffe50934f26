/*
 * Edits the pictures of one goods record in a WPF window with up to sixteen thumbnail slots.
 * InitAsync sets the slot count and window size and shows or hides Save by user rights. It then
 * fills the goods text and loads the stored thumbnails into mcolImage. Each mcolImage entry tracks
 * whether its slot holds a picture, whether the slot must be written, and which local file it came
 * from. Picking files fills free slots, while the remove icons and the Clear button reset slots;
 * none of this touches the database. btnSave_Click then writes only the flagged slots, as small
 * and big blobs, to the goods_pic row inside one transaction.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace seltalor.GoodsFolder
{
    public partial class UploadPicsWindow : Window
    {
        string mstrGoodsID = null;
        /// <summary>
        /// Text shown in txtGoodsInfo; when null or empty, InitAsync reads the base info for the
        /// goods key instead.
        /// </summary>
        string mstrGoodsInfo = null;
        /// <summary>
        /// One entry per picture slot. Index i belongs to the controls tagged i+1 and to the
        /// columns small_pic/big_pic (index 0) or small_picN/big_picN with N = i+1.
        /// LoadAllSmallPics rebuilds it, the click handlers and RemovePic change entries in place,
        /// and btnSave_Click reads it.
        /// </summary>
        ObservableCollection<ImageForUpload> mcolImage = new ObservableCollection<ImageForUpload>();
        /// <summary>
        /// Slot count, 16 or 1, set by InitCtrls. It stays 0 until then, so LoadAllSmallPics would
        /// build no slots if it ran first.
        /// </summary>
        int mintMaxPics;

        /// <summary>
        /// State of one slot. A picture loaded from the database has IsImageTaken true,
        /// NeedToUpload false and no FilePath. A picked file sets all three. A removed picture has
        /// NeedToUpload true and FilePath null, which the save turns into empty columns.
        /// </summary>
        public class ImageForUpload
        {
            public bool NeedToUpload { get; set; }
            public bool IsImageTaken { get; set; }
            public byte[] arraySmallPic;
            public byte[] arrayBigPic;
            public string FilePath { get; set; }
        }

        public UploadPicsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Prepares the window for one goods record; callers await it after construction. InitCtrls
        /// runs before LoadAllSmallPics so mintMaxPics is known when the slots are built. Errors
        /// are shown in a message box and not rethrown, and the finally block resets the wait
        /// cursor on every path.
        /// </summary>
        public async Task InitAsync(string strGoodsID, string strGoodsInfo)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                mstrGoodsID = strGoodsID;
                mstrGoodsInfo = strGoodsInfo;
                InitCtrls();
                Permission();


                if (!string.IsNullOrEmpty(mstrGoodsInfo))
                {
                    txtGoodsInfo.Text = mstrGoodsInfo;
                }
                else
                {
                    // No text was passed in, so the base info is fetched for the goods key.
                    txtGoodsInfo.Text = await GoodsClass.GetProductBaseInfo(mstrGoodsID);
                }
                await LoadAllSmallPics(mstrGoodsID);
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Rebuilds mcolImage with exactly mintMaxPics slots and shows the stored thumbnails. Only
        /// the small_pic columns are read. The query lists all 16 columns even in single-picture
        /// mode, where the loop reads just the first.
        /// </summary>
        private async System.Threading.Tasks.Task LoadAllSmallPics(string strGoodsID)
        {
            //2020-3-22
            try
            {
                mcolImage.Clear();

                string sql = "select " +
                            "small_pic,small_pic2,small_pic3,small_pic4,small_pic5,small_pic6,small_pic7,small_pic8, " +
                            "small_pic9,small_pic10,small_pic11,small_pic12,small_pic13,small_pic14,small_pic15,small_pic16 " +
                            "from goods_pic " +
                            " where goods_id=@goods_id";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        // Timeout in seconds, as ADO.NET commands count it.
                        cmd.CommandTimeout = 100;
                        _ = cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            // At most one row is read; a goods key with no row goes to the else
                            // branch.
                            if (await dr.ReadAsync())
                            {
                                for (int i = 1; i <= mintMaxPics; i++)
                                {
                                    ImageForUpload img = new ImageForUpload();
                                    img.FilePath = null;
                                    img.NeedToUpload = false;
                                    string sqlField;
                                    // Slot 1 maps to small_pic without a suffix; slot 3 maps to
                                    // small_pic3.
                                    if (i == 1)
                                    {
                                        sqlField = "small_pic";
                                    }
                                    else
                                    {
                                        sqlField = "small_pic" + i.ToString();
                                    }
                                    // Fetched before the null check because both branches set its
                                    // visibility.
                                    Image imgRm = GetRemoveImageFromTag(i);

                                    // A non-null column marks the slot taken, draws its bytes into
                                    // the slot's small image and shows the remove icon.
                                    if (dr[sqlField] is not System.DBNull)
                                    {
                                        img.IsImageTaken = true;
                                        gFun.ShowPicFromByteArray(GetSmallImageFromTag(i), (byte[])dr[sqlField]);
                                        imgRm.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        // An empty column leaves the slot free, so
                                        // GetAvailableImage can fill it later.
                                        img.IsImageTaken = false;
                                        imgRm.Visibility = Visibility.Hidden;
                                    }
                                    mcolImage.Add(img);
                                }
                            }
                            else
                            {
                                //////////////  新产品，无数据记录  ///////////////
                                for (int i = 1; i <= mintMaxPics; i++)
                                {
                                    // Every slot starts free with its remove icon hidden;
                                    // btnSave_Click inserts the missing row before it runs any
                                    // update.
                                    ImageForUpload img = new ImageForUpload();
                                    img.FilePath = null;
                                    img.NeedToUpload = false;
                                    img.IsImageTaken = false;
                                    mcolImage.Add(img);

                                    Image imgRm = GetRemoveImageFromTag(i);
                                    imgRm.Visibility = Visibility.Hidden;
                                }
                            }

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets mintMaxPics and the window size from the multi-picture system setting. With the
        /// setting off, panels 2 to 16 and the clear button are collapsed, so only slot 1 can be
        /// reached.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                int sngWidth;
                int sngHeight;

                if (gVar.SysPara.EnabledMultiProductPic)
                {
                    mintMaxPics = 16;
                    sngWidth = 1070;
                    sngHeight = 450;
                }
                else
                {
                    mintMaxPics = 1;
                    sngWidth = 500;
                    sngHeight = 300;

                    spPic2.Visibility = Visibility.Collapsed;
                    spPic3.Visibility = Visibility.Collapsed;
                    spPic4.Visibility = Visibility.Collapsed;
                    spPic5.Visibility = Visibility.Collapsed;
                    spPic6.Visibility = Visibility.Collapsed;
                    spPic7.Visibility = Visibility.Collapsed;
                    spPic8.Visibility = Visibility.Collapsed;
                    spPic9.Visibility = Visibility.Collapsed;
                    spPic10.Visibility = Visibility.Collapsed;
                    spPic11.Visibility = Visibility.Collapsed;
                    spPic12.Visibility = Visibility.Collapsed;
                    spPic13.Visibility = Visibility.Collapsed;
                    spPic14.Visibility = Visibility.Collapsed;
                    spPic15.Visibility = Visibility.Collapsed;
                    spPic16.Visibility = Visibility.Collapsed;

                    btnClear.Visibility = Visibility.Collapsed;
                }

                Width = sngWidth;
                Height = sngHeight;
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Save is visible only when the user's admin, goods-add or goods-edit flag equals 1.
        /// Without it, slots can still be changed in the window but not written.
        /// </summary>
        private void Permission()
        {
            //2020-3-22
            try
            {
                //超级用户、销售经理:增加或编辑，操作员：增加*****************************************2019-2-23
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsAdd == 1 || gVar.gUser.GoodsEdit == 1)
                {
                    btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    btnSave.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes every flagged slot in one transaction. It first makes sure a goods_pic row
        /// exists, then updates the small and big columns of each slot whose NeedToUpload is set.
        /// Unflagged slots are left as they are in the database. The button is disabled while this
        /// runs and re-enabled in finally. Flags are not cleared after a commit, so saving again
        /// rewrites the same columns.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //2020-3-26
            bool blnNeedToSave = false;
            // Becomes true only when the transaction commits; it drives the refresh flags and the
            // success message.
            bool success = false;
            try
            {                
                Mouse.OverrideCursor = Cursors.Wait;
                btnSave.IsEnabled = false;
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    // 使用 try 块来启动事务
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            bool blnFailed = false;

                            // ******************************先插入一条记录  *************************************************** 2020-3-2
                            string sql = "select goods_id from goods_pic where goods_id=@goods_id";
                            // The update statements need an existing row, so when the goods key
                            // has none, one is inserted with the owner key.
                            if (!(await MySqlUtil.ExistsAsync(sql, tran, null, new MySqlParameter("@goods_id", mstrGoodsID))))
                            {
                                sql = "insert into goods_pic(goods_id,owner_id) " +
                                "values(@goods_id,@owner_id)";

                                // A negative affected-row count is treated as failure, and the
                                // slot loop then does not run.
                                if (await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null, new MySqlParameter("@goods_id", mstrGoodsID), new MySqlParameter("@owner_id", gVar.gstrOwnerID)) < 0)
                                {
                                    blnFailed = true;
                                };
                            }

                            // The loop ends as soon as blnFailed turns true.
                            for (int i = 0; !blnFailed && i < mcolImage.Count; i++)
                            {
                                if (mcolImage[i].NeedToUpload == true)
                                {
                                    // *******************     开始执行更新数据   ***************************************
                                    blnNeedToSave = true;

                                    byte[] arraySmallPic = null;
                                    byte[] arrayBigPic = null;

                                    // A path means a newly picked file, and both sizes are built
                                    // from it. No path (a removed picture) leaves both arrays
                                    // null.
                                    if (!string.IsNullOrEmpty(mcolImage[i].FilePath))
                                    {
                                        // The using block disposes the System.Drawing image, which
                                        // releases the file it was loaded from.
                                        using (System.Drawing.Image imgTemp = System.Drawing.Image.FromFile(mcolImage[i].FilePath))
                                        {
                                            arrayBigPic = gFun.GetPicData(imgTemp, mcolImage[i].FilePath);
                                            // The call with false yields the array for the small
                                            // column; the call without that argument yields the
                                            // one for the big column.
                                            arraySmallPic = gFun.GetPicData(imgTemp, mcolImage[i].FilePath, false);
                                        }
                                    }

                                    string strSQLPicFieldName;
                                    string strSQLBigPicFieldName;

                                    // Index 0 uses the unsuffixed names; index 4 gives small_pic5
                                    // and big_pic5. The names come only from the loop index.
                                    if (i == 0)
                                    {
                                        strSQLPicFieldName = "small_pic";
                                        strSQLBigPicFieldName = "big_pic";
                                    }
                                    else
                                    {
                                        strSQLPicFieldName = "small_pic" + (i + 1).ToString();
                                        strSQLBigPicFieldName = "big_pic" + (i + 1).ToString();
                                    }

                                    sql = "update goods_pic set " + strSQLPicFieldName + "=@small_pic," + strSQLBigPicFieldName + "=@big_pic " +
                                       " where goods_id=@goods_id";

                                    using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                                    {
                                        cmd.CommandTimeout = 100;
                                        // Null arrays are sent as DBNull, so a removed picture
                                        // empties both of its columns.
                                        _ = cmd.Parameters.Add("@small_pic", MySqlDbType.LongBlob).Value = ((object)arraySmallPic) ?? System.DBNull.Value; ;
                                        _ = cmd.Parameters.Add("@big_pic", MySqlDbType.LongBlob).Value = ((object)arrayBigPic) ?? System.DBNull.Value;
                                        _ = cmd.Parameters.Add("@goods_id", MySqlDbType.Int32).Value = mstrGoodsID;
                                        // A negative count marks failure and leaves the loop, and
                                        // the transaction is then rolled back.
                                        if (await cmd.ExecuteNonQueryAsync() < 0)
                                        {
                                            blnFailed = true;
                                            break;
                                        };
                                    }
                                }
                            }
                            // The commit happens only when every statement succeeded. Otherwise
                            // all changes, including a newly inserted row, are rolled back.
                            success = !blnFailed;

                            // 要进行事务成功的标记，
                            // 如果不在 try 块的结尾调用 CommitAsync 方法，
                            // 事务也不会提交！
                            if (success)
                            {
                                await tran.CommitAsync();
                            }
                            else
                            {
                                await tran.RollbackAsync();
                            }

                        }
                        catch
                        {
                            // Any exception rolls back and is rethrown, so the outer catch reports
                            // it and success stays false.
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                _ = MessageBox.Show(ex.Message);
            }
            finally
            {
                // On success, three shared refresh flags on gVar are set and a localized
                // confirmation is shown.
                if (success == true)
                {
                    //2020-3-26
                    gVar.NeedRefreshPic = true;
                    gVar.NeedRefreshGoods_Goods = true;
                    gVar.NeedRefreshGoods_SelectGoods = true;

                    _ = MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                }
                // No flagged slot means no column was updated. This message then also follows the
                // success message when the commit went through, or the error message when an
                // exception came before any slot was reached.
                if (blnNeedToSave == false)
                {
                    _ = MessageBox.Show(gFun.ReadTextFromLanguage("11052"));
                }

                Mouse.OverrideCursor = null;
                btnSave.IsEnabled = true;
            }

        }

        private void Remove(int intSN)
        {

        }

        /// <summary>
        /// Asks for a yes/no confirmation built from two localized texts and the slot tag; on yes,
        /// it passes the tag as an int to Remove. A missing Tag makes ToString throw, and the catch
        /// reports it.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ****************************   2020-3-21
            try
            {
                string itag = (sender as Image).Tag.ToString();

                if (itag == null) return;
                if (MessageBox.Show(gFun.ReadTextFromLanguage("10694")
                    + "\n" + gFun.ReadTextFromLanguage("30089") + itag, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Remove(int.Parse(itag));
                }
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Finds the first free slot at or after the given tag and returns its small image. It
        /// returns null when every slot from there to the end is taken and never wraps back to
        /// earlier slots. Example: with slots 3 and 4 taken, tag 3 returns imgSmallPic5. The scan
        /// stops at mcolImage.Count, so in single-picture mode only slot 1 can be returned.
        /// </summary>
        private Image GetAvailableImage(int intCurTag)
        {
            int i;
            Image imgAvailable = null;//保证函数无论任何情况下都能返回一个值
            try
            {
                for (i = intCurTag - 1; i < mcolImage.Count; i++)
                {
                    if (mcolImage[i].IsImageTaken == false)
                    {
                        // List index i belongs to tag i+1.
                        switch (i + 1)
                        {
                            case 1:
                                imgAvailable = imgSmallPic1;
                                break;
                            case 2:
                                imgAvailable = imgSmallPic2;
                                break;
                            case 3:
                                imgAvailable = imgSmallPic3;
                                break;
                            case 4:
                                imgAvailable = imgSmallPic4;
                                break;
                            case 5:
                                imgAvailable = imgSmallPic5;
                                break;
                            case 6:
                                imgAvailable = imgSmallPic6;
                                break;
                            case 7:
                                imgAvailable = imgSmallPic7;
                                break;
                            case 8:
                                imgAvailable = imgSmallPic8;
                                break;
                            case 9:
                                imgAvailable = imgSmallPic9;
                                break;
                            case 10:
                                imgAvailable = imgSmallPic10;
                                break;
                            case 11:
                                imgAvailable = imgSmallPic11;
                                break;
                            case 12:
                                imgAvailable = imgSmallPic12;
                                break;
                            case 13:
                                imgAvailable = imgSmallPic13;
                                break;
                            case 14:
                                imgAvailable = imgSmallPic14;
                                break;
                            case 15:
                                imgAvailable = imgSmallPic15;
                                break;
                            case 16:
                                imgAvailable = imgSmallPic16;
                                break;
                        }
                        // Stops at the first free slot found.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message);
            }
            return imgAvailable;
        }

        /// <summary>
        /// Maps tags 1 to 16 to the slot's small image; any other tag returns null.
        /// </summary>
        private Image GetSmallImageFromTag(int intTag)
        {
            Image imgSmall = null;//判空操作
            try
            {
                switch (intTag)
                {
                    case 1:
                        imgSmall = imgSmallPic1;
                        break;
                    case 2:
                        imgSmall = imgSmallPic2;
                        break;
                    case 3:
                        imgSmall = imgSmallPic3;
                        break;
                    case 4:
                        imgSmall = imgSmallPic4;
                        break;
                    case 5:
                        imgSmall = imgSmallPic5;
                        break;
                    case 6:
                        imgSmall = imgSmallPic6;
                        break;
                    case 7:
                        imgSmall = imgSmallPic7;
                        break;
                    case 8:
                        imgSmall = imgSmallPic8;
                        break;
                    case 9:
                        imgSmall = imgSmallPic9;
                        break;
                    case 10:
                        imgSmall = imgSmallPic10;
                        break;
                    case 11:
                        imgSmall = imgSmallPic11;
                        break;
                    case 12:
                        imgSmall = imgSmallPic12;
                        break;
                    case 13:
                        imgSmall = imgSmallPic13;
                        break;
                    case 14:
                        imgSmall = imgSmallPic14;
                        break;
                    case 15:
                        imgSmall = imgSmallPic15;
                        break;
                    case 16:
                        imgSmall = imgSmallPic16;
                        break;
                }
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message);
            }
            return imgSmall;
        }

        /// <summary>
        /// Same mapping for the remove icons. Callers use the result without a null check, so they
        /// must pass tags 1 to 16.
        /// </summary>
        private Image GetRemoveImageFromTag(int intTag)
        {
            Image imgRemove = null;
            try
            {
                switch (intTag)
                {
                    case 1:
                        imgRemove = imgRemovePic1;
                        break;
                    case 2:
                        imgRemove = imgRemovePic2;
                        break;
                    case 3:
                        imgRemove = imgRemovePic3;
                        break;
                    case 4:
                        imgRemove = imgRemovePic4;
                        break;
                    case 5:
                        imgRemove = imgRemovePic5;
                        break;
                    case 6:
                        imgRemove = imgRemovePic6;
                        break;
                    case 7:
                        imgRemove = imgRemovePic7;
                        break;
                    case 8:
                        imgRemove = imgRemovePic8;
                        break;
                    case 9:
                        imgRemove = imgRemovePic9;
                        break;
                    case 10:
                        imgRemove = imgRemovePic10;
                        break;
                    case 11:
                        imgRemove = imgRemovePic11;
                        break;
                    case 12:
                        imgRemove = imgRemovePic12;
                        break;
                    case 13:
                        imgRemove = imgRemovePic13;
                        break;
                    case 14:
                        imgRemove = imgRemovePic14;
                        break;
                    case 15:
                        imgRemove = imgRemovePic15;
                        break;
                    case 16:
                        imgRemove = imgRemovePic16;
                        break;
                }
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message);
            }
            return imgRemove;
        }

        /// <summary>
        /// Lets the user pick jpg, jpeg or png files and places them in free slots, starting at the
        /// clicked one. Each file gets only a preview and a stored path here. The file is read
        /// again for upload in btnSave_Click.
        /// </summary>
        private void imgPic_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The clicked image's Tag holds its slot number.
                int intCurTag = int.Parse((sender as Image).Tag.ToString());

                int i;
                int n;
                int intAvailableTag;
                Image imgSmall;

                Microsoft.Win32.OpenFileDialog dlg = new()
                {
                    Multiselect = true,
                    Filter = gFun.ReadTextFromLanguage("10007") + "|*.jpg;*.jpeg;*.png"
                };

                if (dlg.ShowDialog() == true)
                {
                    string[] arrFilePath = dlg.FileNames;

                    n = arrFilePath.Length;
                    // Single-picture mode takes only the first selected file.
                    if (gVar.SysPara.EnabledMultiProductPic == false)
                    {
                        n = 1;
                    }
                    for (i = 0; i < n; i++)
                    {
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.UriSource = new Uri(arrFilePath[i]);

                        // Decoding at 100 pixels wide keeps the preview small in memory; with only
                        // the width set, the height follows the aspect ratio.
                        image.DecodePixelWidth = 100;
                        image.EndInit();

                        // In single-picture mode, slot 1 is freed first so the new file replaces
                        // the current one. In multi mode, a taken clicked slot is skipped and the
                        // file goes to the next free slot.
                        if (gVar.SysPara.EnabledMultiProductPic == false)
                        {
                            mcolImage[i].IsImageTaken = false;
                        }
                        imgSmall = GetAvailableImage(intCurTag);
                        // With no free slot left, the remaining files are dropped. Example:
                        // clicking slot 14 with slots 14 to 16 free and five files selected fills
                        // three slots.
                        if (imgSmall == null) break;

                        imgSmall.Source = image;
                        // The slot index comes from the found image's tag, which can differ from
                        // the clicked tag.
                        intAvailableTag = Convert.ToInt32(imgSmall.Tag.ToString()) - 1;
                        mcolImage[intAvailableTag].IsImageTaken = true;
                        mcolImage[intAvailableTag].FilePath = arrFilePath[i];
                        mcolImage[intAvailableTag].NeedToUpload = true;

                        Image imgRemove = GetRemoveImageFromTag(int.Parse(imgSmall.Tag.ToString()));
                        imgRemove.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets one slot to the AddPic resource, hides its remove icon and flags it for upload
        /// with no path, so the next save writes nulls to both of its columns. The database is not
        /// touched until then.
        /// </summary>
        private void RemovePic(int intTag)
        {
            //2020-3-23***
            try
            {
                Image imgSmall = GetSmallImageFromTag(intTag);

                imgSmall.Source = (System.Windows.Media.ImageSource)Resources["AddPic"];
                mcolImage[intTag - 1].NeedToUpload = true;
                mcolImage[intTag - 1].FilePath = null;
                mcolImage[intTag - 1].IsImageTaken = false;

                Image imgRemove = GetRemoveImageFromTag(intTag);
                imgRemove.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Clears the slot at once, without the confirmation used by imgRemove_MouseLeftButtonDown.
        /// </summary>
        private void imgRemovePic_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //2020-3-23
            try
            {
                int intCurTag = int.Parse((sender as Image).Tag.ToString());
                RemovePic(intCurTag);
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// After confirmation, runs RemovePic on every slot up to mintMaxPics and flags all of
        /// them, so the next save empties each slot's columns. This button is collapsed in
        /// single-picture mode.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show(gFun.ReadTextFromLanguage("11053"), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    for (int intTag = 1; intTag <= mintMaxPics; intTag++)
                    {
                        RemovePic(intTag);
                    }
                }

            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message);
            }
        }
    }
}
