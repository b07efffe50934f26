/*
 * Part of the goods edit control that keeps the per-spec price grid in step with the price boxes,
 * filters price keystrokes, opens the category picker and picture file dialog, resolves unit and
 * brand IDs, and writes pictures and initial stock to MySQL. The save helpers take a
 * MySqlTransaction from the caller and run all their SQL on it. They report failure by returning
 * false, or null for ID lookups, after showing any exception text in a message box; they never
 * commit or roll back themselves, so the caller owns the transaction. Shared state lives in form
 * fields such as mlstSpecSource, mlstInitial, mintOpType and the current-category fields.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MySqlConnector;
using System.Text.RegularExpressions;
using seltalor.Util;
using Microsoft.Win32;
using MaterialDesignThemes.Wpf;

namespace seltalor.GoodsFolder
{
    public partial class GoodsEdit : UserControl
    {
        #region "MultiSpecsSamePrice"
        /// <summary>
        /// Copies the trimmed text of the sender box into one price field of every row in
        /// mlstSpecSource, but only when that price's "same" checkbox is on; IsChecked != false
        /// treats an indeterminate (null) box as on. Tags 1–8 and PRICE_TAG_LIMIT_PRICE target the
        /// base-unit fields, and tags 9–16 and 101 target the matching LU fields under the same
        /// checkboxes. PRICE_TAG_LIMIT_PRICE has to differ from every other label here, since C#
        /// rejects duplicate case labels. Unknown tags do nothing. The text is stored as typed,
        /// without any number check.
        /// </summary>
        private void MultiSpecsSamePrice(object sender, int intPriceTag)
        {
            int i;
            string strText;
            decimal decTemp;
            try
            {
                // The cast requires sender to be a TextBox; any other sender raises
                // InvalidCastException, which the catch below shows.
                strText = ((TextBox)sender).Text.Trim().ToString();
                switch (intPriceTag)
                {
                    case 1:
                        // With the box off, only the edited row keeps its own value and nothing is
                        // copied.
                        if (chkPurchasePriceSame.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {
                                mlstSpecSource[i].PurchasePrice = strText;
                                // Conversion to the primary currency runs only when multi-currency
                                // purchase is enabled and both the price and the exchange rate are
                                // non-empty. For example, price "10" with rate "7.2" gives 72,
                                // which gFun.Thousands formats to PriceDP decimals. A value that
                                // decimal.Parse cannot read throws into the catch, leaving rows
                                // before it already updated.
                                if (gVar.SysPara.EnableMCurrencyPurchase == true &&
                                    mlstSpecSource[i].PurchasePrice != null && mlstSpecSource[i].PurchasePrice.Length > 0 &&
                                    txtExRate.Text.Trim().Length > 0)
                                {
                                    decTemp = decimal.Parse(txtExRate.Text);
                                    mlstSpecSource[i].PurchasePriceInPrimaryCurrency =
                                        gFun.Thousands(decimal.Parse(mlstSpecSource[i].PurchasePrice) * decTemp, gVar.SysPara.PriceDP);
                                }
                            }
                        }
                        break;
                    case 2:
                        if (chkRetailPriceSame.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {
                                mlstSpecSource[i].RetailPrice = strText;
                            }
                        }
                        break;
                    case 3:
                        if (chkWholeSalesPriceSame.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {
                                mlstSpecSource[i].WholeSalePrice = strText;
                            }
                        }
                        break;
                    case 4:
                        if (chkCustomPrice1Same.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {

                                mlstSpecSource[i].CustomPrice1 = strText;
                            }
                        }
                        break;
                    case 5:
                        if (chkCustomPrice2Same.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {
                                mlstSpecSource[i].CustomPrice2 = strText;
                            }
                        }
                        break;
                    case 6:
                        if (chkCustomPrice3Same.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {
                                mlstSpecSource[i].CustomPrice3 = strText;
                            }
                        }
                        break;
                    case 7:
                        if (chkCustomPrice4Same.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {
                                mlstSpecSource[i].CustomPrice4 = strText;
                            }
                        }
                        break;
                    case 8:
                        if (chkCustomPrice5Same.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {
                                mlstSpecSource[i].CustomPrice5 = strText;
                            }
                        }
                        break;
                    case PRICE_TAG_LIMIT_PRICE:
                        if (chkSameLimitPrice.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {
                                mlstSpecSource[i].LimitPrice = strText;
                            }
                        }
                        break;
                    // The LU purchase price shares chkPurchasePriceSame with tag 1, so one
                    // checkbox controls both units. The same pairing holds for tags 10–16 and 101.
                    case 9:
                        if (chkPurchasePriceSame.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {
                                mlstSpecSource[i].PurchasePriceLU = strText;
                                // This is the same currency conversion as tag 1, applied to the LU
                                // purchase price and written to its own primary-currency field.
                                if (gVar.SysPara.EnableMCurrencyPurchase == true &&
                                    mlstSpecSource[i].PurchasePriceLU != null && mlstSpecSource[i].PurchasePriceLU.Length > 0 &&
                                    txtExRate.Text.Trim().Length > 0)
                                {
                                    decTemp = decimal.Parse(txtExRate.Text);
                                    mlstSpecSource[i].PurchasePriceLUInPrimaryCurrency =
                                        gFun.Thousands(decimal.Parse(mlstSpecSource[i].PurchasePriceLU) * decTemp, gVar.SysPara.PriceDP);

                                }
                            }
                        }
                        break;
                    case 10:
                        if (chkRetailPriceSame.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {
                                mlstSpecSource[i].RetailPriceLU = strText;
                            }
                        }
                        break;
                    case 11:
                        if (chkWholeSalesPriceSame.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {
                                mlstSpecSource[i].WholeSalePriceLU = strText;
                            }
                        }
                        break;
                    case 12:
                        if (chkCustomPrice1Same.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {

                                mlstSpecSource[i].CustomPrice1LU = strText;
                            }
                        }
                        break;
                    case 13:
                        if (chkCustomPrice2Same.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {
                                mlstSpecSource[i].CustomPrice2LU = strText;
                            }
                        }
                        break;
                    case 14:
                        if (chkCustomPrice3Same.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {
                                mlstSpecSource[i].CustomPrice3LU = strText;
                            }
                        }
                        break;
                    case 15:
                        if (chkCustomPrice4Same.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {
                                mlstSpecSource[i].CustomPrice4LU = strText;
                            }
                        }
                        break;
                    case 16:
                        if (chkCustomPrice5Same.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {
                                mlstSpecSource[i].CustomPrice5LU = strText;
                            }
                        }
                        break;
                    case 101:
                        if (chkSameLimitPrice.IsChecked != false)
                        {
                            for (i = 0; i < mlstSpecSource.Count; i++)
                            {
                                mlstSpecSource[i].LimitPriceLU = strText;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any error is only displayed. No rollback happens, so fields set before the
                // failure keep their new values.
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// When the wholesale box loses focus, its value is pushed to all spec rows through tag 3.
        /// </summary>
        private void txtWholeSalesPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            MultiSpecsSamePrice(sender, 3);
        }
        /// <summary>
        /// Accepts a typed chunk only when it is digits with at most one dot, such as "5", ".5" or
        /// "1.2". Anything else, like "a" or "-", is swallowed by setting Handled. A lone "." is
        /// also rejected when the box already holds a dot, e.g. "3.2". The duplicate check covers
        /// only a chunk that is exactly ".".
        /// </summary>
        private void txtPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex oRegex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            if (oRegex.IsMatch(e.Text))
            {
                if ((e.Text == "." && ((TextBox)sender).Text.Contains(e.Text)))
                {
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Opens the category dialog only for users with goods edit, goods add or admin rights, and
        /// never when mintOpType is 3. After the modal dialog closes, it reads the control's
        /// current-category fields to show the full category path. Both branches leave txtCategory
        /// visible.
        /// </summary>
        private async void btnSelectCategory_Click(object sender, RoutedEventArgs e)
        {
            if (gVar.gUser.GoodsEdit == 1 || gVar.gUser.GoodsAdd == 1 || gVar.gUser.IsAdmin == 1)
            {
                if (mintOpType != 3)
                {
                    GoodsCategoryWindow oWindow = new GoodsCategoryWindow();
                    oWindow.Owner = (MainWindow)Window.GetWindow(this);
                    // Initialization is awaited before ShowDialog, so the window is fully loaded
                    // before it is shown modally.
                    await oWindow.InitAsync(202);
                    oWindow.ShowDialog();
                    // When no category name is set, the text box keeps its previous text.
                    if (mstrCurCategoryName != null)
                    {
                        txtCategory.Text = await GoodsClass.GetCategoryFullPath(mstrCurCategoryID, mstrCurCategoryName, mintCurCategoryLevel);
                        txtCategory.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        txtCategory.Visibility = Visibility.Visible;
                    }
                }
            }
        }
        /// <summary>
        /// Lets the user pick a jpg, jpeg or png file and shows it as a preview decoded to a width
        /// of 100 pixels. The full path goes into imgPic.Tag, and the single-spec save flag is
        /// raised. Cancelling the dialog changes nothing. A file that cannot be decoded raises an
        /// exception that is shown to the user.
        /// </summary>
        private void imgPic_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strFileName;
                OpenFileDialog oDialog = new OpenFileDialog();
                oDialog.Filter = gFun.ReadTextFromLanguage("10007") + "|*.jpg;*.jpeg;*.png";
                if (oDialog.ShowDialog() == true)
                {
                    strFileName = oDialog.FileName;
                    BitmapImage oBitmap = new BitmapImage();
                    oBitmap.BeginInit();
                    oBitmap.UriSource = new Uri(strFileName);
                    oBitmap.DecodePixelWidth = 100;
                    oBitmap.EndInit();
                    imgPic.Source = oBitmap;
                    // Tag holds the file path rather than the image, so the full-size file can be
                    // read again later.
                    imgPic.Tag = strFileName;
                    imgRemovePic.Visibility = Visibility.Visible;
                    if (mblnNeedToSavePicSingleSpec == false)
                    {
                        mblnNeedToSavePicSingleSpec = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// A double-click on the category box raises the button's Click event, so it goes through
        /// the same permission and op-type checks as btnSelectCategory_Click.
        /// </summary>
        private void txtCategory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Dispatcher.Invoke runs the delegate synchronously on the control's thread.
            txtCategory.Dispatcher.Invoke(new Action(() =>
            {
                btnSelectCategory.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }));
        }
        #region "GetID"

        /// <summary>
        /// Returns the unit ID for the combo box. It returns null when the trimmed text is empty. A
        /// selected item's value wins. Otherwise it looks the name up for the current owner, and if
        /// the name is not found it inserts a new unit and returns the highest unit_id for that
        /// owner. This runs on its own connection, outside any save transaction, so an inserted
        /// unit stays even if the caller's save later fails.
        /// </summary>
        private async Task<string> GetUnitID(ComboBox cbo)
        {
            var strId = default(string);
            try
            {
                string strText = cbo.Text.Trim().ToString();
                if (strText.Length <= 0)
                {
                    return null;
                }
                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    if (cbo.SelectedValue != null)
                    {
                        strId = cbo.SelectedValue.ToString();
                    }
                    else
                    {
                        // The unit name is passed as a parameter, while the owner ID is
                        // concatenated into the SQL text.
                        strId = await MySqlUtil.GetSingleValueAsync("select unit_id from unit where unit_name=@unit_name and owner_id=" + gVar.gstrOwnerID, null, conn, new MySqlParameter("@unit_name", strText));
                        if (strId == null || strId.Length <= 0)
                        {
                            if ((await MySqlUtil.ExecuteNonQueryAsync("insert into unit(owner_id,unit_name) values(" + gVar.gstrOwnerID + ",@unit_name)", null, conn, new MySqlParameter("@unit_name", strText))) > 0)
                            {
                                // The max(unit_id) query for this owner is assumed to return the
                                // row just inserted.
                                strId = await MySqlUtil.GetSingleValueAsync("SELECT max(unit_id) as maxid from unit where owner_id=" + gVar.gstrOwnerID, null, conn);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // After an exception, whatever strId held at that point is returned, possibly
                // null.
                MessageBox.Show(ex.Message);
            }
            return strId;
        }
        /// <summary>
        /// Works like GetUnitID, returning null for empty text and the selected value when there is
        /// one. Otherwise it leaves the lookup-by-name to GoodsClass.GetBrandID. No connection is
        /// opened here.
        /// </summary>
        private async Task<string> GetBrandID(ComboBox cbo)
        {
            var strId = default(string);
            try
            {
                string strText = cbo.Text.Trim().ToString();
                if (strText.Length <= 0)
                {
                    return null;
                }
                if (cbo.SelectedValue != null)
                {
                    strId = cbo.SelectedValue.ToString();
                }
                else
                {
                    strId = await GoodsClass.GetBrandID(strText);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strId;
        }
        #endregion
        #region "GetText"
        /// <summary>
        /// Joins the values of the spec slots whose IDs are set, in order 1 to 3, using "/". For
        /// example, with SpecID1 and SpecID3 set to "Red" and "XL" and SpecID2 null, the result is
        /// "Red/XL". With no IDs set the result is "". An out-of-range index is caught and also
        /// returns "".
        /// </summary>
        private string GetMultiSpecText(int intIndex)
        {
            string strGoodsName = "";
            try
            {
                if (mlstSpecSource[intIndex].SpecID1 != null)
                {
                    strGoodsName = mlstSpecSource[intIndex].SpecValue1;
                }
                if (mlstSpecSource[intIndex].SpecID2 != null)
                {
                    // The separator is added only after existing text, so a skipped first slot
                    // leaves no leading slash.
                    if (strGoodsName.Length > 0)
                    {
                        strGoodsName += "/";
                    }
                    strGoodsName += mlstSpecSource[intIndex].SpecValue2;
                }
                if (mlstSpecSource[intIndex].SpecID3 != null)
                {
                    if (strGoodsName.Length > 0)
                    {
                        strGoodsName += "/";
                    }
                    strGoodsName += mlstSpecSource[intIndex].SpecValue3;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strGoodsName;
        }

        /// <summary>
        /// Saves pictures for every spec row flagged NeedToSavePic, inside the caller's
        /// transaction. Each row's goods ID comes either from the row itself or, for rows just
        /// inserted, from dtblAllGoods matched by goods code. The code then decides between insert
        /// and update, and it stops at the first SavePic failure with false. It returns true when
        /// no row needs a picture.
        /// </summary>
        private  async Task<bool> SavePicMSpec(MySqlTransaction tran, DataTable dtblAllGoods)
        {
            bool success = false;
          
            int intI;
            bool blnAddNew;
            int j;
            int intGoodsID;
            string strGoodsID;

            string strAllGoodsID = "";
            DataTable dtblAllGoodsPic = null;
            try
            {
                // In edit mode it loads in one query the goods IDs that already have a goods_pic
                // row, covering all goods in dtblAllGoods. The loop below tests against this table
                // instead of querying once per row. The table is loaded only in this mode.
                if (mintOpType == 2)
                {
                    strAllGoodsID = sysFun.GetAllGoodsIDFromDataTable(dtblAllGoods);
                    dtblAllGoodsPic = await MySqlUtil.GetDataTableAsync("select goods_id from goods_pic where goods_id in (" + strAllGoodsID + ")", tran);              
                }
                for (intI = 0; intI < mlstSpecSource.Count; intI++)
                {
                    if (mlstSpecSource[intI].NeedToSavePic == true)
                    {
                        if (mlstSpecSource[intI].GoodsID != null)
                        {
                            //修改商品，此时已经知道商品ID
                            strGoodsID = mlstSpecSource[intI].GoodsID;
                        }
                        else
                        {
                            //新增商品，此时不知道商品ID
                            strGoodsID = GetGoodsIDFromDataTable(dtblAllGoods, mlstSpecSource[intI].GoodsCode);
                        }

                        if (mintOpType == 1)
                        {
                            //新增商品
                            blnAddNew = true;
                        }
                        else
                        {
                            // Even in edit mode, a spec row without a GoodsID is a newly added
                            // spec, so its picture is inserted.
                            if (mlstSpecSource[intI].GoodsID == null)
                            {
                                //新增商品
                                blnAddNew = true;
                            }
                            else
                            {
                                //修改商品
                                blnAddNew = true;
                                // Insert is the default, and it becomes an update only when the
                                // goods ID appears in the existing picture list. IDs are compared
                                // as integers, so "007" and "7" match.
                                intGoodsID = Int32.Parse(strGoodsID);
                                for (j = 0; j < dtblAllGoodsPic.Rows.Count; j++)
                                {
                                    if (Int32.Parse(dtblAllGoodsPic.Rows[j]["goods_id"].ToString()) == intGoodsID)
                                    {
                                        //存在照片记录
                                        blnAddNew = false;
                                        break;
                                    }
                                }
                            }
                        }
                        // The whole loop aborts on the first failed picture save. Pictures saved
                        // earlier stay on the transaction for the caller to commit or roll back.
                        if (!(await SavePic(tran, mintOpType, strGoodsID, mlstSpecSource[intI].bytesPicSmall, mlstSpecSource[intI].bytesPicBig, blnAddNew)))
                        {
                            return false;
                        }
                    }
                }

                success = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }
        /// <summary>
        /// Writes one goods_pic row, inserting when blnAddNew is true and otherwise updating by
        /// goods_id. Null byte arrays are stored as SQL NULL. owner_id is bound only for the
        /// insert, because only the insert SQL refers to it. intOpType is not read here.
        /// </summary>
        private async Task<bool> SavePic(MySqlTransaction tran, int intOpType, string strGoodsID, byte[] byteArraySmallPic, byte[] byteArrayBigPic, bool blnAddNew)
        {
            bool success = false;

            string strSQL;
            try
            {
                if (blnAddNew == true)
                {
                    strSQL = @"insert into goods_pic
                       (goods_id, owner_id, small_pic, big_pic)
                       values
                       (@goods_id, @owner_id, @small_pic, @big_pic)";
                }
                else
                {
                    strSQL = @"update goods_pic set
                       small_pic = @small_pic,
                       big_pic = @big_pic
                       where goods_id = @goods_id";
                }
                using (var cmd = new MySqlCommand(strSQL, tran.Connection, tran))
                {
                    cmd.CommandTimeout = 100;   //100秒
                    // Convert.ToInt32 throws on a non-numeric or null-to-zero-mismatched ID; the
                    // catch then returns false.
                    cmd.Parameters.Add("@goods_id", MySqlDbType.Int32).Value = Convert.ToInt32(strGoodsID);
                    cmd.Parameters.Add("@small_pic", MySqlDbType.MediumBlob).Value = byteArraySmallPic == null ? DBNull.Value : (object)byteArraySmallPic;
                    cmd.Parameters.Add("@big_pic", MySqlDbType.MediumBlob).Value = byteArrayBigPic == null ? DBNull.Value : (object)byteArrayBigPic;
                    if (blnAddNew == true)
                    {
                        cmd.Parameters.Add("@owner_id", MySqlDbType.Int32).Value = Convert.ToInt32(gVar.gstrOwnerID);
                    }
                    // Any non-negative count counts as success, so an update that matches no row
                    // still returns true.
                    if (await cmd.ExecuteNonQueryAsync() >= 0)
                    {
                        success = true;
                    }
                    else
                    {
                       
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }
        #endregion
        #region "初始数据"
        /// <summary>
        /// Saves a single-spec good's initial stock rows on the caller's transaction in two passes.
        /// The first pass validates every visible row and writes nothing on failure. The second
        /// pass inserts new visible rows, updates stored visible rows and deletes stored hidden
        /// rows. It then writes the quantity and amount totals and their average unit cost to the
        /// goods row, and flags cost recalculation. It returns false on the first validation or SQL
        /// failure.
        /// </summary>
        private async Task<bool> SaveInitialDataSingleSpec(MySqlTransaction tran, string strGoodsID, int intEnableBatchNo)
        {
            bool success = false;
           
            int intI;
            string strSQL;
            string strBatchNo = "";
            string strBatchID = null;
            decimal decTotalQTY = 0;

            string strTemp, strTemp1;
            decimal decUnitCost = 0;
            decimal decTotalAmount = 0;
            try
            {
                decTotalQTY = 0;
                decTotalAmount = 0;
                //先进行有效性检查
                for (intI = 0; intI < mlstInitial.Count; intI++)
                {
                    // Only visible rows are checked. Hidden rows are deleted later, so their
                    // contents are not validated.
                    if (mlstInitial[intI].IsVisible == true)
                    {
                        //初始库存
                        if (mlstInitial[intI].WarehouseID == null)
                        {
                            // This message numbers the row by its SN, while the checks below use
                            // the list position plus one.
                            MessageBox.Show(gFun.ReadTextFromLanguage("30052") + "\n" + gFun.ReadTextFromLanguage("30089") + (mlstInitial[intI].SN).ToString());
                            return false;
                        }
                        //允许输入批次号
                        if (intEnableBatchNo == 1 && gVar.SysPara.EnabledBatchNo == true)
                        {
                            strBatchNo = mlstInitial[intI].BatchNo;
                            if (strBatchNo == null || strBatchNo.Length <= 0)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("10691") + "\n" + gFun.ReadTextFromLanguage("30089") + (intI + 1).ToString());
                                return false;
                            }
                            if(gVar.SysPara.EnabledExpirationDate == true)
                            {
                                strTemp = gFun.FormatDate(mlstInitial[intI].ExpirationDate);
                                strTemp1 = mlstInitial[intI].DisplayedExpirationDate;
                                // When either the formatted or the displayed expiration date has
                                // text, neither may be null. A row with one present and the other
                                // null is rejected.
                                if((strTemp!=null && strTemp.Length >0) || (strTemp1!=null && strTemp1.Length >0 ))
                                {
                                    if(strTemp == null || strTemp1==null)
                                    {
                                        MessageBox.Show(gFun.ReadTextFromLanguage("11688") + "\n" + gFun.ReadTextFromLanguage("10130") + (intI + 1).ToString());
                                        return false;
                                    }
                                }
                            }
                        } 
                    }
                }

                // The writes happen only after the validation pass has checked all rows, so a bad
                // row found in that pass blocks every write.
                for (intI = 0; intI < mlstInitial.Count; intI++)
                {
                    if (mlstInitial[intI].IsVisible == true)
                    {
                        // The batch number is reset for each row, so a row without batches never
                        // carries the previous row's number.
                        strBatchNo = "";
                        //允许输入批次号
                        if (intEnableBatchNo == 1 && gVar.SysPara.EnabledBatchNo == true)
                        {
                            strBatchNo = mlstInitial[intI].BatchNo;
                            if (strBatchNo == null || strBatchNo.Length <= 0)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("10691") + "\n" + gFun.ReadTextFromLanguage("30089") + (intI + 1).ToString());
                                return false;
                            }
                           
                            strTemp = gFun.FormatDate(mlstInitial[intI].ExpirationDate);
                            //获取或插入批次ID
                            strBatchID = await sysFun.GetOrCreateBatchId(tran, strGoodsID, strBatchNo, true, strTemp, mlstInitial[intI].DisplayedExpirationDate);
                            if(strBatchID ==null)
                            {
                                return false;
                            }

                        }

                        decimal decInitialQty;
                        // An empty quantity counts as 0, and any other value is rounded to QtyDP
                        // decimals. The same value is later stored as both initial_qty and
                        // initial_qty_small_unit.
                        if (mlstInitial[intI].InitialQty == null || mlstInitial[intI].InitialQty.Length <= 0)
                        {
                            decInitialQty = 0;
                        }
                        else
                        {
                            decInitialQty = gFun.MyRound(decimal.Parse(mlstInitial[intI].InitialQty), gVar.SysPara.QtyDP);
                        }


                        // A missing or empty value counts as zero here. The value is rounded to the price
                        // decimals.
                        if (mlstInitial[intI].UnitCost == null || mlstInitial[intI].UnitCost.Length <= 0)
                        {
                            decUnitCost = 0;
                        }
                        else
                        {
                            decUnitCost = gFun.MyRound(decimal.Parse(mlstInitial[intI].UnitCost), gVar.SysPara.PriceDP);

                        }
                        decimal decAmount;
                        // An empty amount counts as 0, and any other value is rounded to AmountDP
                        // decimals. The amount is entered, not computed from quantity times cost.
                        if (mlstInitial[intI].Amount == null || mlstInitial[intI].Amount.Length <= 0)
                        {
                            decAmount = 0;
                        }
                        else
                        {
                            decAmount = gFun.MyRound(decimal.Parse(mlstInitial[intI].Amount), gVar.SysPara.AmountDP);
                        }

                        // A RowID of 0 or less marks a row not yet stored, so it is inserted. A
                        // positive RowID is updated in place.
                        if (mlstInitial[intI].RowID <= 0)
                        {

                            strSQL = "insert into goods_initial(owner_id,goods_id,warehouse_id,initial_qty,initial_qty_small_unit,initial_unit_cost,initial_amount";

                            if (intEnableBatchNo == 1 && gVar.SysPara.EnabledBatchNo == true)
                            {
                                strSQL += ",batch_id";
                            }
                            // Values are concatenated into the SQL. Numbers go through
                            // gFun.StandardSQLNumber, while the owner, goods and warehouse IDs are
                            // inserted as they are.
                            strSQL += ") values(" + gVar.gstrOwnerID + "," + strGoodsID + "," + mlstInitial[intI].WarehouseID + "," +
                                gFun.StandardSQLNumber(decInitialQty.ToString()) + "," + gFun.StandardSQLNumber(decInitialQty.ToString()) + "," +
                                gFun.StandardSQLNumber(decUnitCost.ToString()) + "," + gFun.StandardSQLNumber(decAmount.ToString());
                            if (intEnableBatchNo == 1 && gVar.SysPara.EnabledBatchNo == true)
                            {
                                strSQL += "," + strBatchID;
                            }
                            strSQL += ")";
                        }
                        else
                        {
                            strSQL = "update goods_initial set " +
                                " warehouse_id=" + mlstInitial[intI].WarehouseID +
                                ", initial_qty=" + gFun.StandardSQLNumber(decInitialQty.ToString()) +
                                ", initial_qty_small_unit=" + gFun.StandardSQLNumber(decInitialQty.ToString()) +
                                ", initial_unit_cost=" + gFun.StandardSQLNumber(decUnitCost.ToString()) +
                                ", initial_amount=" + gFun.StandardSQLNumber(decAmount.ToString());

                            // The update decides on batch_id using the chkEnableBatchNo checkbox,
                            // whereas the insert uses the intEnableBatchNo argument.
                            if (chkEnableBatchNo.IsChecked == true && gVar.SysPara.EnabledBatchNo == true)
                            {
                                strSQL += ",batch_id=" + strBatchID ;
                            }

                            strSQL += " where owner_id=" + gVar.gstrOwnerID + " and row_id=" + mlstInitial[intI].RowID;
                        }
                        // Only a negative result counts as failure, so an update that hits no row
                        // is accepted.
                        if (await MySqlUtil.ExecuteNonQueryAsync(strSQL, tran) < 0)
                        {
                            return false;
                        }
                        // Only visible rows add to the totals. The per-row unit costs are not
                        // summed, because the average is derived from the totals below.
                        decTotalQTY += decInitialQty;
                        decTotalAmount += decAmount;
                    }
                    else
                    {
                        // A hidden row is deleted only if it was stored before. Hidden rows that
                        // were never saved are simply skipped.
                        if (mlstInitial[intI].RowID > 0)
                        {
                            strSQL = "delete from goods_initial " +
                                " where owner_id=" + gVar.gstrOwnerID + " and goods_id=" + strGoodsID + " and row_id=" + mlstInitial[intI].RowID;
                            if (await MySqlUtil.ExecuteNonQueryAsync(strSQL, tran) < 0)
                            {
                                return false;
                            }
                        }
                    }
                }

                // The average cost is total amount divided by total quantity, without rounding.
                // For example, rows of qty 10 with amount 50 and qty 5 with amount 40 give 90 / 15
                // = 6. A zero total quantity gives a cost of 0 and avoids DivideByZeroException.
                if(decTotalQTY != 0)
                {
                    decUnitCost = decTotalAmount / decTotalQTY;
                }
                else
                {
                    decUnitCost = 0;
                }
                //更新goods表
                strSQL = @"update goods set initial_qty=" + gFun.StandardSQLNumber(decTotalQTY.ToString()) +
                            ",initial_unit_cost=" + gFun.StandardSQLNumber(decUnitCost.ToString()) +
                            ",initial_amount=" + gFun.StandardSQLNumber(decTotalAmount.ToString()) +
                            " where goods_id=" + strGoodsID;
                if (await MySqlUtil.ExecuteNonQueryAsync(strSQL, tran) < 0)
                {
                    return false;
                }
                // The control's current totals are updated only after the goods row write
                // succeeds.
                mdecTotalInitQTY = decTotalQTY;
                mdecTotalInitAmount = decTotalAmount;

                
                // If the totals differ from mdecOldTotalInitAmount or mdecOldTotalInitQTY, the
                // initial-data cost flags are set for this good. Otherwise only the
                // purchase-price-based flag update for the single spec runs.
                if (decTotalAmount != mdecOldTotalInitAmount || decTotalQTY != mdecOldTotalInitQTY)
                {
                    // CostClass expects a parenthesized ID list, here holding one ID, e.g.
                    // "(123)".
                    string strAllGoodsID = "(" + strGoodsID + ")";
                    if (!(await CostClass.UpdateFlagWhenChangeInitialData(tran, strAllGoodsID)))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!(await UpdateFlagOfCostWhenChangePurchasePriceForSingleSpec(tran)))
                    {
                        return false;
                    }
                }
                

                success = true;
            }
            catch (Exception ex)
            {
                // Exceptions, including decimal.Parse on malformed quantity, cost or amount text,
                // are shown and turned into false. Any SQL already run stays on the transaction
                // for the caller to roll back.
                MessageBox.Show(ex.Message);
            }
            return success;
        }
    #endregion
    }
}
