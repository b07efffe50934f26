/*
 * Handles the spec-related parts of the goods editor: converting prices between small and large
 * units, picking, copying and removing each spec row's picture, opening the spec and spec-type
 * dialogs, and showing or hiding panels based on system parameters. Price conversion reads
 * txtConversionRate and writes each price into its paired field in the other unit. Each row's
 * picture state lives in mlstSpecSource, indexed by the integer stored in the grid image's Tag.
 * The picture handlers set bytesPicSmall, bytesPicBig, ExistedPic and NeedToSavePic, and
 * ResetAfterSave clears NeedToSavePic once a save is done. The dialogs signal that a reload is
 * needed through gVar flags, which are cleared before the dialog opens and checked after it
 * closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySqlConnector;
using seltalor.Util;
using System.Linq;
using System.Windows.Markup;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Drawing;
using System.Windows.Media.Imaging;


namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsEdit.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsEdit : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Fills one unit's price boxes from the other's using the conversion rate. When
        /// blnAutoSetBigPrice is true, each small-unit price is multiplied into its LU counterpart.
        /// When it is false, each LU price is divided back into the small-unit box. Every result is
        /// rounded with gFun.MyRound to gVar.SysPara.PriceDP decimal places.
        /// </summary>
        private void AutoSetPrice(Boolean blnAutoSetBigPrice)
        {
            string strConversionRate = null;
            try
            {
                strConversionRate = txtConversionRate.Text.Trim().ToString();
                // An empty conversion rate ends the method with no box changed, so the paired
                // prices can differ until a rate is entered.
                if (strConversionRate.Length <= 0) return;

                string strValue = null;
                decimal decDecimal;

                // Small to large direction. Each source box is read independently, and an empty
                // one is skipped, which leaves its LU box as it was.
                if (blnAutoSetBigPrice)
                {
                    //进货价-单规格
                    strValue = txtPurchasePriceSingleSpecSU.Text.Trim().ToString();
                    if (strValue.Length > 0)
                    {
                        // Example: a rate of 12 and a purchase price of 2.5 give 30, before
                        // rounding to PriceDP places.
                        decDecimal = decimal.Parse(strValue) * decimal.Parse(strConversionRate);
                        // If either text is not a valid decimal, decimal.Parse throws. The catch
                        // below reports it, and the boxes after this one are not updated.
                        txtPurchasePriceSingleSpecLU.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                    }

                    //零售价
                    strValue = txtRetailPrice.Text.Trim().ToString();
                    if (strValue.Length > 0)
                    {
                        decDecimal = decimal.Parse(strValue) * decimal.Parse(strConversionRate);
                        txtRetailPriceLU.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                    }

                    //批发价
                    strValue = txtWholesalePrice.Text.Trim().ToString();
                    if (strValue.Length > 0)
                    {
                        decDecimal = decimal.Parse(strValue) * decimal.Parse(strConversionRate);
                        txtWholesalePriceLU.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                    }

                    //自定义价1
                    strValue = txtCustomPrice1.Text.Trim().ToString();
                    if (strValue.Length > 0)
                    {
                        decDecimal = decimal.Parse(strValue) * decimal.Parse(strConversionRate);
                        txtCustomPrice1LU.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                    }

                    //自定义价2
                    strValue = txtCustomPrice2.Text.Trim().ToString();
                    if (strValue.Length > 0)
                    {
                        decDecimal = decimal.Parse(strValue) * decimal.Parse(strConversionRate);
                        txtCustomPrice2LU.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                    }

                    //自定义价3
                    strValue = txtCustomPrice3.Text.Trim().ToString();
                    if (strValue.Length > 0)
                    {
                        decDecimal = decimal.Parse(strValue) * decimal.Parse(strConversionRate);
                        txtCustomPrice3LU.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                    }

                    //自定义价4
                    strValue = txtCustomPrice4.Text.Trim().ToString();
                    if (strValue.Length > 0)
                    {
                        decDecimal = decimal.Parse(strValue) * decimal.Parse(strConversionRate);
                        txtCustomPrice4LU.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                    }

                    //自定义价5
                    strValue = txtCustomPrice5.Text.Trim().ToString();
                    if (strValue.Length > 0)
                    {
                        decDecimal = decimal.Parse(strValue) * decimal.Parse(strConversionRate);
                        txtCustomPrice5LU.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                    }

                    //最低售价
                    if (gVar.gUser.CanViewMinPrice())
                    {
                        // The minimum price is converted only for users who pass CanViewMinPrice;
                        // for everyone else the paired limit-price box is left untouched.
                        strValue = txtLimitPrice.Text.Trim().ToString();
                        if (strValue.Length > 0)
                        {
                            decDecimal = decimal.Parse(strValue) * decimal.Parse(strConversionRate);
                            txtLimitPriceLU.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                        }
                    }
                }
                else
                {

                    //进货价-单规格
                    strValue = txtPurchasePriceSingleSpecLU.Text.Trim().ToString();
                    // Large to small direction, the mirror of the branch above. It reads the LU
                    // boxes and divides by the rate.
                    if (strValue.Length > 0)
                    {
                        // Example: an LU price of 10 with a rate of 7 gives about 1.4286 before
                        // MyRound applies PriceDP. A rate of 0 makes decimal division throw, which
                        // the catch reports.
                        decDecimal = decimal.Parse(strValue) / decimal.Parse(strConversionRate);
                        txtPurchasePriceSingleSpecSU.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                    }

                    //零售价
                    strValue = txtRetailPriceLU.Text.Trim().ToString();
                    if (strValue.Length > 0)
                    {
                        decDecimal = decimal.Parse(strValue) / decimal.Parse(strConversionRate);
                        txtRetailPrice.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                    }

                    //批发价
                    strValue = txtWholesalePriceLU.Text.Trim().ToString();
                    if (strValue.Length > 0)
                    {
                        decDecimal = decimal.Parse(strValue) / decimal.Parse(strConversionRate);
                        txtWholesalePrice.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                    }

                    //自定义价1
                    strValue = txtCustomPrice1LU.Text.Trim().ToString();
                    if (strValue.Length > 0)
                    {
                        decDecimal = decimal.Parse(strValue) / decimal.Parse(strConversionRate);
                        txtCustomPrice1.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                    }

                    //自定义价2
                    strValue = txtCustomPrice2LU.Text.Trim().ToString();
                    if (strValue.Length > 0)
                    {
                        decDecimal = decimal.Parse(strValue) / decimal.Parse(strConversionRate);
                        txtCustomPrice2.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                    }

                    //自定义价3
                    strValue = txtCustomPrice3LU.Text.Trim().ToString();
                    if (strValue.Length > 0)
                    {
                        decDecimal = decimal.Parse(strValue) / decimal.Parse(strConversionRate);
                        txtCustomPrice3.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                    }

                    //自定义价4
                    strValue = txtCustomPrice4LU.Text.Trim().ToString();
                    if (strValue.Length > 0)
                    {
                        decDecimal = decimal.Parse(strValue) / decimal.Parse(strConversionRate);
                        txtCustomPrice4.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                    }

                    //自定义价5
                    strValue = txtCustomPrice5LU.Text.Trim().ToString();
                    if (strValue.Length > 0)
                    {
                        decDecimal = decimal.Parse(strValue) / decimal.Parse(strConversionRate);
                        txtCustomPrice5.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                    }

                    //最低售价
                    if (gVar.gUser.CanViewMinPrice())
                    {
                        // The same permission gate applies on the way back. The small-unit limit
                        // price is only derived for users allowed to see it.
                        strValue = txtLimitPriceLU.Text.Trim().ToString();
                        if (strValue.Length > 0)
                        {
                            decDecimal = decimal.Parse(strValue) / decimal.Parse(strConversionRate);
                            txtLimitPrice.Text = gFun.MyRound(decDecimal, gVar.SysPara.PriceDP).ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse or divide failure ends up here as a message box. Boxes already written
                // earlier in this call keep their new values.
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCaculateLUPrice_MultiSpecs_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnCaculateSmallUnitPrice_MultiSpecs_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Lets the user choose a jpg, jpeg or png file for the spec row whose image was clicked.
        /// It shows the file as a thumbnail and stores small and large encoded copies in that row's
        /// mlstSpecSource entry.
        /// </summary>
        private void imgPicMSpec_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Drawing.Image oImage = null;

            try
            {
                // When the operation type is 3, picture editing is disabled, so the click is
                // ignored.
                if (mintOpType == 3)
                {
                    return;
                }

                OpenFileDialog oOpenFileDialog = new OpenFileDialog();
                // The filter's label text comes from the language table; the file patterns are
                // fixed to jpg, jpeg and png.
                oOpenFileDialog.Filter = gFun.ReadTextFromLanguage("10007") +"|*.jpg;*.jpeg;*.png";
                // ShowDialog returns true only when a file was picked; cancelling leaves the row's
                // picture data unchanged.
                if (oOpenFileDialog.ShowDialog() == true)
                {
                    String strPicFilePath = oOpenFileDialog.FileName;
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.UriSource = new Uri(strPicFilePath);
                    //bi.DecodePixelWidth is used to avoid the memory leak of WPF.
                    bi.DecodePixelWidth = 60;
                    // This BitmapImage is only the on-screen thumbnail. The stored bytes are made
                    // from the full image loaded below.
                    bi.EndInit();
                    // The clicked control is assumed to be a WPF Image whose Tag holds the row
                    // index; any other sender makes the cast throw into the catch.
                    System.Windows.Controls.Image imgOpenPic = (System.Windows.Controls.Image)sender;
                    imgOpenPic.Source = bi;
                    // The full-size System.Drawing image is loaded so gFun.GetPicData can build
                    // both stored versions from the same source.
                    oImage = System.Drawing.Image.FromFile(strPicFilePath);

                    int intIndex = int.Parse(imgOpenPic.Tag.ToString());
                    // The false and true flags to GetPicData select the small and the big picture
                    // bytes that are kept on the row.
                    mlstSpecSource[intIndex].bytesPicSmall = gFun.GetPicData(oImage, strPicFilePath, false);
                    mlstSpecSource[intIndex].bytesPicBig = gFun.GetPicData(oImage, strPicFilePath, true);
                    // Marking the row dirty and flagging that it has a picture tells the save
                    // logic to write this row's picture. ResetAfterSave clears the dirty flag
                    // afterwards.
                    mlstSpecSource[intIndex].NeedToSavePic = true;
                    mlstSpecSource[intIndex].ExistedPic = 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Image.FromFile keeps the file open until the image is disposed, so disposing
                // here releases it whether or not encoding succeeded.
                if (oImage != null)
                {
                    oImage.Dispose();
                    oImage = null;
                }
            }
        }

        /// <summary>
        /// Called after a successful save, it clears every row's NeedToSavePic so unchanged
        /// pictures are not written again. A null list is simply skipped.
        /// </summary>
        private void ResetAfterSave()
        {
            try
            {
                if (mlstSpecSource != null)
                {
                    for (int i = 0; i < mlstSpecSource.Count; i++)
                    {
                        mlstSpecSource[i].NeedToSavePic = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the stored big picture for one goods ID under the current owner. It returns null
        /// when no row matches, when the column is NULL, or when the query fails, with the failure
        /// shown as a message box.
        /// </summary>
        private async Task<byte[]> GetBigPicFromDB(string strGoodsID)
        {
            byte[] byteBigPic = null;
            String sql;

            try
            {
                // The owner_id filter restricts the lookup to the current owner's pictures. Only
                // the first returned row is read.
                sql = @"select big_pic from goods_pic "
                        + "  where goods_id=@goods_id and owner_id=@owner_id";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        // The ADO.NET CommandTimeout is measured in seconds, which allows a slow
                        // transfer of large picture blobs.
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            //查询内容
                            if (await dr.ReadAsync())
                            {
                                // A NULL big_pic is kept as null instead of being cast, since
                                // casting DBNull to byte[] would throw.
                                if (!(dr["big_pic"] is DBNull))
                                {
                                    byteBigPic = ((byte[])dr["big_pic"]);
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

            return byteBigPic;
        }

        /// <summary>
        /// Right-click copies the picture from the row above into the clicked row. For example,
        /// right-clicking the row with Tag 2 copies row 1's small and big bytes and marks row 2 for
        /// saving.
        /// </summary>
        private async void imgPicMSpec_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {

                if (mintOpType == 3)
                {
                    return;
                }

                System.Windows.Controls.Image oImage = (System.Windows.Controls.Image)sender;
                int intIndex = int.Parse(oImage.Tag.ToString());

                // The first row has no previous row to copy from, so the click is ignored.
                if (intIndex - 1 < 0)
                {
                    return;
                }

                // Nothing is copied unless the previous row has small picture bytes and is flagged
                // as having a picture; a row whose picture was removed has ExistedPic 0.
                if (mlstSpecSource[intIndex - 1].bytesPicSmall == null)
                {
                    return;
                }

                if (mlstSpecSource[intIndex - 1].ExistedPic == 0)
                {
                    return;
                }


                // The small bytes are shared by reference, not cloned. Both rows then point at the
                // same array.
                mlstSpecSource[intIndex].bytesPicSmall = mlstSpecSource[intIndex - 1].bytesPicSmall;
                if (mlstSpecSource[intIndex - 1].bytesPicBig == null)
                {
                    // A previous row may hold only its small bytes, with the big picture still in
                    // the database. It is then fetched by that row's GoodsID. With no GoodsID, the
                    // current row's big bytes are left as they were.
                    if (mlstSpecSource[intIndex - 1].GoodsID != null)
                    {
                        //复制之前如果前一个规格的大图为null，则需要从数据库中重新获取
                        mlstSpecSource[intIndex].bytesPicBig = await GetBigPicFromDB(mlstSpecSource[intIndex - 1].GoodsID);
                    }
                }
                else
                {
                    mlstSpecSource[intIndex].bytesPicBig = mlstSpecSource[intIndex - 1].bytesPicBig;
                }
                
                // These flags are set even if the database fetch returned null, so the row is
                // saved with whatever big bytes it ended up holding.
                mlstSpecSource[intIndex].NeedToSavePic = true;
                mlstSpecSource[intIndex].ExistedPic = 1;

                // Only the small bytes are needed to redraw the clicked grid image.
                gFun.ShowPicFromByteArray(oImage, mlstSpecSource[intIndex].bytesPicSmall);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Clears the picture of the row whose remove icon was clicked and flags the row for
        /// saving, so the save logic can record that it no longer has a picture.
        /// </summary>
        private void imgRemovePicMSpec_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mintOpType == 3)
                {
                    return;
                }

                System.Windows.Controls.Image oImage = (System.Windows.Controls.Image)sender;
                int intIndex = int.Parse(oImage.Tag.ToString());

                // A negative Tag index is ignored. An index past the end of mlstSpecSource throws
                // into the catch.
                if (intIndex < 0) return;
                
                SetEmptyPic(mlstSpecSource[intIndex]);
                // ExistedPic 0 also stops the right-click copy from using this row as a source.
                mlstSpecSource[intIndex].ExistedPic = 0;
                mlstSpecSource[intIndex].NeedToSavePic = true;
                mlstSpecSource[intIndex].bytesPicBig = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets the picture cell of one grid row to the AddPic placeholder resource. It returns
        /// true on success and false after reporting an error.
        /// </summary>
        private Boolean InitPicOnGrid(int intIndex)
        {
            Boolean blnReturn = false;
            try
            {
                // The picture is assumed to sit in the first column, built from a
                // DataGridTemplateColumn.
                DataGridTemplateColumn gridColumn = grdMSpec.Columns[0] as DataGridTemplateColumn; //找到包含Template的Columns
                // GetCellContent returns the realized cell element for that item; the template
                // lookup below needs it as its scope.
                FrameworkElement obj = grdMSpec.Columns[0].GetCellContent(grdMSpec.Items[intIndex]);
                // The named image is looked up inside that row's template instance. If it is not
                // found, the next line throws and the method returns false.
                System.Windows.Controls.Image imgPicMSpec = gridColumn.CellTemplate.FindName("imgPicMSpec", obj) as System.Windows.Controls.Image;

                imgPicMSpec.Source = ((System.Windows.Media.ImageSource)Resources["AddPic"]);
                imgPicMSpec.Visibility = Visibility.Visible;
                blnReturn = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnReturn;
        }

        private void btnAddSpec1_Click(object sender, RoutedEventArgs e)
        {
            AddSpec(sender, 1);
        }

        /// <summary>
        /// Opens the spec editor for one of three spec groups and reloads that group's checkboxes
        /// if the editor reports a change. intButtonNo selects the group panel.
        /// </summary>
        private async void AddSpec(object sender, int intButtonNo)
        {
            try
            {
                // The sender's Tag holds an operation type and a spec ID joined by '-'. Parts 0
                // and 1 are passed to the dialog and to the reload.
                string strTag = (sender as System.Windows.Controls.Image).Tag.ToString();
                string strOpType = gFun.SeparateStr(strTag, 0, '-');
                string strSpecID = gFun.SeparateStr(strTag, 1, '-');

                // The refresh flag is cleared before the modal dialog opens and read after it
                // closes, so only a change made in this dialog triggers a reload.
                gVar.NeedRefreshSpec_GoodsEdit = false;
                SpecEditWindow oSpecEditWindow = new SpecEditWindow
                {
                    Owner = (MainWindow)System.Windows.Window.GetWindow(this)
                };
                oSpecEditWindow.InitAsync(1, strOpType, strSpecID, null, null);
                // ShowDialog blocks until the editor closes, which is why the flag can be checked
                // right after it.
                oSpecEditWindow.ShowDialog();

                if (gVar.NeedRefreshSpec_GoodsEdit)
                {
                    switch (intButtonNo)
                    {
                        case 1:
                            await RefreshSpec(wpCheckBoxGroup1, strOpType, strSpecID);
                            break;
                        case 2:
                            await RefreshSpec(wpCheckBoxGroup2, strOpType, strSpecID);
                            break;
                        case 3:
                            await RefreshSpec(wpCheckBoxGroup3, strOpType, strSpecID);
                            break;
                        // A button number outside 1 to 3 returns without reloading, and the flag
                        // keeps the value the dialog left in it.
                        default:
                            return;
                    }
                    // The flag is cleared again after the reload so a later, unrelated check does
                    // not see a stale request.
                    gVar.NeedRefreshSpec_GoodsEdit = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnAddSpec2_Click(object sender, RoutedEventArgs e)
        {
            AddSpec(sender, 2);
        }

        private void btnAddSpec3_Click(object sender, RoutedEventArgs e)
        {
            AddSpec(sender, 3);
        }

        /// <summary>
        /// Same pattern as AddSpec, but for spec categories. If the category dialog set the flag,
        /// the spec types are reloaded from the database.
        /// </summary>
        private async void btnAddSpecType_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                gVar.NeedRefreshSpecType_GoodsEdit = false;
                SpecCategoryEditWindow oSpecCategoryEditWindow = new SpecCategoryEditWindow
                {
                    Owner = (MainWindow)System.Windows.Window.GetWindow(this)
                };
                oSpecCategoryEditWindow.InitAsync(1, null, null);
                oSpecCategoryEditWindow.ShowDialog();

                if (gVar.NeedRefreshSpecType_GoodsEdit)
                {
                    // The reload is awaited before the flag is cleared.
                    await LoadSpecTypeFromDB(true);
                    gVar.NeedRefreshSpecType_GoodsEdit = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// In both cases the same-unit-cost box and its button are hidden. For operation type 3,
        /// the remove-picture icon is also hidden, matching the picture handlers that ignore clicks
        /// in that mode.
        /// </summary>
        private void SetVisible(int intOpType)
        {
            try
            {
                if (intOpType == 3)
                {
                    imgRemovePic.Visibility = Visibility.Hidden;
                    txtSameUnitCost.Visibility = Visibility.Hidden;
                    btnSameUnitCost_MultiSpecs.Visibility = Visibility.Hidden;
                }
                else
                {
                    txtSameUnitCost.Visibility = Visibility.Hidden;
                    btnSameUnitCost_MultiSpecs.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows or hides the spec panels from the system switches. When specs are disabled
        /// entirely, the whole spec area is hidden and single-spec mode is forced.
        /// </summary>
        private void CheckIfEnableMultipleSpec(int intOpType, Boolean blnIsMulipleSpec = false)
        {
            try
            {
                if (gVar.SysPara.EnabledSpec)
                {
                    spSpec.Visibility = Visibility.Visible;

                    // For operation type 1 with multiple specs disabled, the spec title and
                    // chooser are hidden and single-spec is selected.
                    if (intOpType == 1)
                    {
                        if (!gVar.SysPara.EnabledMultipleSpec)
                        {
                            spSpecTitle.Visibility = Visibility.Hidden;
                            spChooseSpec.Visibility = Visibility.Hidden;
                            rdoSingleSpec.IsChecked = true;
                        }
                    }
                    else
                    {
                        // For other operation types with multiple specs disabled, the title and
                        // chooser are hidden whatever the value of blnIsMulipleSpec, and the radio
                        // selection is left as it is.
                        if (!gVar.SysPara.EnabledMultipleSpec)
                        {
                            if (blnIsMulipleSpec)
                            {
                                spSpecTitle.Visibility = Visibility.Hidden;
                                spChooseSpec.Visibility = Visibility.Hidden;
                                
                            }
                            else
                            {
                                spSpecTitle.Visibility = Visibility.Hidden;
                                spChooseSpec.Visibility = Visibility.Hidden;
                                
                            }
                        }
                    }
                }
                else
                {
                    // Forcing single-spec here keeps InitUdf and the price logic on the
                    // single-spec path when the spec feature is off.
                    spSpec.Visibility = Visibility.Hidden;
                    rdoSingleSpec.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //初始化UI的部分界面是否能看到（显示国际化相关信息）
        private void InitUdf()
        {
            // In single-spec mode, the user-defined field panel starts hidden and is shown only
            // when the UDF feature is enabled. Each of the five fields then appears with its
            // configured name and a colon. In multi-spec mode, the grid's UDF columns are set up
            // instead.
            try
            {
                //初始化自定义属性区域的标题
                spGoodsUDF.Visibility = Visibility.Hidden;

                // The radio's IsChecked is a nullable bool, so it is compared with true, and a
                // null state falls through to the multi-spec branch.
                if (rdoSingleSpec.IsChecked == true)
                {

                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        spGoodsUDF.Visibility = Visibility.Visible;

                        if (gVar.SysPara.EnabledGoodsUDF1)
                        {
                            spUDF1.Visibility = Visibility.Visible;
                            txtCustomProperyTitle1.Text = gVar.SysPara.GoodsUDFName1 + @":";
                        }
                        else
                        {
                            spUDF1.Visibility = Visibility.Hidden;
                        }

                        if (gVar.SysPara.EnabledGoodsUDF2)
                        {
                            spUDF2.Visibility = Visibility.Visible;
                            txtCustomProperyTitle2.Text = gVar.SysPara.GoodsUDFName2 + @":";
                        }
                        else
                        {
                            spUDF2.Visibility = Visibility.Hidden;
                        }

                        if (gVar.SysPara.EnabledGoodsUDF3)
                        {
                            spUDF3.Visibility = Visibility.Visible;
                            txtCustomProperyTitle3.Text = gVar.SysPara.GoodsUDFName3 + @":";
                        }
                        else
                        {
                            spUDF3.Visibility = Visibility.Hidden;
                        }

                        if (gVar.SysPara.EnabledGoodsUDF4)
                        {
                            spUDF4.Visibility = Visibility.Visible;
                            txtCustomProperyTitle4.Text = gVar.SysPara.GoodsUDFName4 + @":";
                        }
                        else
                        {
                            spUDF4.Visibility = Visibility.Hidden;
                        }

                        if (gVar.SysPara.EnabledGoodsUDF5)
                        {
                            spUDF5.Visibility = Visibility.Visible;
                            txtCustomProperyTitle5.Text = gVar.SysPara.GoodsUDFName5 + @":";
                        }
                        else
                        {
                            spUDF5.Visibility = Visibility.Hidden;
                        }
                    }
                }
                else
                {
                    //多规格
                    sysFun.InitGridUdf(grdMSpec, INDEX_UDF1);
                }

            }
            catch (Exception ex)
            {
                // Errors from any step are reported here, and panels already changed keep their
                // new visibility.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
